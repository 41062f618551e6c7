/*
 * Gives the plugin one process-wide license state through static members that forward to a lazily
 * created singleton. The singleton holds a single ILicenseControl, which is either a
 * LicenseControlLaaS or a LicenseControlLegacy. On first access it probes both kinds, keeps one,
 * and writes a summary of flags and modules into LicenseActivationLog. Activation, refresh,
 * deactivation and changes to the floating path each replace or re-initialise the held control and
 * rebuild that log. They then raise the static Changed event with Unlocked, Locked or Refreshed,
 * depending on whether the license was valid before and after the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
    /// <summary>
    /// Static facade over one private instance; every public member reaches the held control
    /// through Instance, so the first read of any of them triggers license detection.
    /// </summary>
    public class LicenseControl
    {
        /// <summary>
        /// Payload of Changed; Message may be empty, and ChangeStatus tells subscribers whether
        /// features should open, close or just be re-read.
        /// </summary>
        public class LicenseEventArgs : EventArgs
        {
            public string Message { get; set; }
            public LicenseChangeStatus ChangeStatus { get; set; }
        }

        // Message if license status change, e.g. becomes locked or unlocked
        public enum LicenseChangeStatus
        {
            Unlocked,
            Locked,
            Refreshed,
            None
        }

        /// <summary>
        /// Created on first Instance access and never reset; later changes only swap
        /// m_licenseControl inside it.
        /// </summary>
        private static LicenseControl s_instance;
        /// <summary>
        /// After construction this is always assigned, because every branch of InitLaasOrLegacy
        /// ends with a control set; Activate, Deactivate and StoreLicenseKey only replace it with
        /// another non-null control.
        /// </summary>
        private ILicenseControl m_licenseControl;

        // Reacts on license InBetween events, e.g. if license is checked out by another user
        public static event EventHandler<LicenseEventArgs> Changed;

        /// <summary>
        /// Private so the only way in is Instance; detection runs here, but logging waits until
        /// s_instance is set.
        /// </summary>
        private LicenseControl()
        {
            InitLaasOrLegacy();
        }

        /// <summary>
        /// Appends a summary to LicenseActivationLog rather than replacing it, so callers first set
        /// the log header, then append control logs, then call this last. Each line goes both to
        /// the logger and to infoList, which is joined once at the end.
        /// </summary>
        private static void LogLicenseInfo()
        {
            var infoList = new List<string>();
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"License: {User}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Contact: {Contact}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"EndDate: {EndDate}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Creative: {IsCreativeEnabled}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Pro: {IsProEnabled}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Unlimited: {IsUnlimitedEnabled}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Granular: {IsGranularEnabled}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"LicenseViaAnsys: {IsSpaceClaimMelnevexLicense}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Developer: {IsDeveloperEnabled}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"LaaS: {IsLaasLicense}", infoList);
            LicenseControlUtils.LogAndStore(LogLevel.Info, $"Floating: {IsFloating}", infoList);
            foreach (var module in Modules)
                LicenseControlUtils.LogAndStore(LogLevel.Info, $"Module: {module}", infoList);
            // Modules lists Name first, then granular lines with their limits, then game pad and
            // cable support, so the module lines follow the flag lines in the log.
            LicenseActivationLog += "\n" + string.Join("\n", infoList);
        }


        // First check if they are existing license files. 
        // If both exists use the one that is a valid licnense, give priority to LaaS
        private void InitLaasOrLegacy()
        {
            // Probe instance only; its Init result and IsBasicEnabled decide the branch, and it
            // may be kept as the control further down.
            var ControlLegacy = new LicenseControlLegacy();
            var legacyValid = ControlLegacy.Init() && ControlLegacy.IsBasicEnabled;

            var ControlLaaS = new LicenseControlLaaS();
            // LaaS is probed with no explicit key, so it uses whatever key or floating setup it
            // loads itself.
            var laasValid = ControlLaaS.Init((string)null, false) && ControlLaaS.IsBasicEnabled;

            // A valid legacy license is used only when LaaS is not valid; a fresh legacy control
            // is initialised rather than reusing the probe. The LaaS log is written first so the
            // reason LaaS was rejected stays visible above the legacy result.
            if (!laasValid & legacyValid)
            {
                m_licenseControl = new LicenseControlLegacy();
                m_licenseControl.Init(null, false);
                LicenseActivationLog = ControlLaaS.LicenseLog; // Add laas log first
                LicenseActivationLog += "\n" + m_licenseControl.LicenseLog;
                return;
            }
            // Neither kind is valid here; the choice now rests on which license files exist, so a
            // later refresh or activation has the right control to work on.
            if (!laasValid)
            {
                var legacyLicenseFileExist = ControlLegacy.LicenseExist;
                var laasLicenseFileExist = ControlLaaS.LicenseExist;

                // Worked cases for this branch: if only the legacy file exists, legacy is kept; if
                // both files exist, the check below replaces legacy with LaaS; if neither exists,
                // LaaS is used because m_licenseControl is still null.
                if (legacyLicenseFileExist)
                {
                    LicenseActivationLog = ControlLegacy.LicenseLog;
                    m_licenseControl = ControlLegacy; // legacy will take priority until valid laas has been created in CreateLicenseControlsWithDefaultPath
                }

                LicenseActivationLog += "\n" + ControlLaaS.LicenseLog;
                // The null check ensures this branch never leaves the singleton without a control.
                if (laasLicenseFileExist || m_licenseControl == null)
                {
                    m_licenseControl = ControlLaaS;
                }
                return;

            }

            // getting here the license is valid laas
            m_licenseControl = ControlLaaS;
            LicenseActivationLog = ControlLaaS.LicenseLog;
            return;
        }

        /// <summary>
        /// Assigns s_instance before calling LogLicenseInfo; that method reads properties that go
        /// through Instance again, and without the assignment first it would construct again
        /// endlessly.
        /// </summary>
        private static LicenseControl Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new LicenseControl();
                    LogLicenseInfo();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Activates a LaaS license from an id and password. On success the new LaaS control
        /// replaces the current one whatever its kind. On failure the existing control is
        /// re-initialised so its log and status are current, and the call returns false.
        /// </summary>
        public static bool Activate(int licenseId, string activationPassword, out string errorMessage)
        {
            // Read before the log is reset: the first Instance access runs detection, which writes
            // its own log, and the reset on the next line discards that.
            var hadValidLicense = Instance.m_licenseControl?.IsValidLicense ?? false;
            LicenseActivationLog = LicenseControlUtils.LogAndStore(LogLevel.Info, "Activate LaaS license\n");
            LicenseActivationLog += hadValidLicense ? LicenseControlUtils.LogAndStore(LogLevel.Spam, "Had a valid license\n") : LicenseControlUtils.LogAndStore(LogLevel.Spam, "Had no valid license\n");


            var controlLaaS = new LicenseControlLaaS();
            // TryActivate reports success through the out flag and returns the key; the key is
            // only used when success is true.
            var licenseKey = controlLaaS.TryActivate(licenseId, activationPassword, false, out var success);

            if (success)
            {
                errorMessage = "";
                // The activated key is passed to Init directly, so the new control does not depend
                // on reading it back from storage.
                controlLaaS.Init(licenseKey);
                Instance.m_licenseControl = controlLaaS;
                LicenseActivationLog += controlLaaS.LicenseLog;
                // Unlocked when nothing valid was held before, otherwise Refreshed; a failed
                // activation raises no event at all.
                if (!hadValidLicense)
                {
                    OnChanged(controlLaaS, "", LicenseChangeStatus.Unlocked);
                }
                else
                {
                    OnChanged(controlLaaS, "", LicenseChangeStatus.Refreshed);
                }
                
                LogLicenseInfo();
                return true;
            }
            else
            {
                // The error text comes from the failed LaaS control, not from the control that
                // stays active.
                errorMessage = controlLaaS.StatusMessage;
                LicenseActivationLog += controlLaaS.LicenseLog;
                // Re-initialises the control that remains in use, so its LicenseLog reflects the
                // current state before it is appended.
                Instance.m_licenseControl?.Init();
                LicenseActivationLog += Instance.m_licenseControl != null ? "\n" + Instance.m_licenseControl.LicenseLog : "";
                LogLicenseInfo();
                return false;
            }
        }

        /// <summary>
        /// Re-runs detection and then asks the chosen control to refresh. Outcomes: success gives
        /// Unlocked if the license was previously invalid, otherwise Refreshed. Failure gives
        /// Locked with the invalid-license text if it was previously valid, otherwise Refreshed
        /// with no message.
        /// </summary>
        public static bool Refresh()
        {
            LicenseActivationLog = LicenseControlUtils.LogAndStore(LogLevel.Info, "Refresh License\n");
            // Captured before InitLaasOrLegacy replaces the control, so the comparison is against
            // the license as it was before the refresh.
            var hadValidLicense = Instance.m_licenseControl?.IsValidLicense ?? false;
            Instance.InitLaasOrLegacy();        // Replace Instance.m_licenseController not not messing with it if refresh fails
            if (Instance.m_licenseControl?.Refresh() ?? false)
            {
                // Called on both outcomes so the granular ribbon follows the result either way.
                GranularRibbonCapsule.UpdateVisibility();
                LicenseActivationLog += Instance.m_licenseControl != null ? "\n" + Instance.m_licenseControl.LicenseLog : "";

                LogLicenseInfo();
                if (!hadValidLicense)
                {
                    OnChanged(Instance.m_licenseControl, StatusMessage, LicenseChangeStatus.Unlocked);
                }
                else
                {
                    OnChanged(Instance.m_licenseControl, StatusMessage, LicenseChangeStatus.Refreshed);
                }
                return true;
            }
            else
            {
                GranularRibbonCapsule.UpdateVisibility();
                LicenseActivationLog += LicenseControlUtils.LogAndStore(LogLevel.Info, "Refresh Falied\n");
                LogLicenseInfo();
                if (hadValidLicense)
                    OnChanged(Instance.m_licenseControl, Properties.Resources.InvalidLicenseText, LicenseChangeStatus.Locked);
                else
                    OnChanged(Instance.m_licenseControl, "", LicenseChangeStatus.Refreshed);
                return false;
            }
        }

        /// <summary>
        /// Legacy counterpart of the LaaS Activate: the given license text is passed to a new
        /// legacy control, which replaces the current one only if Init succeeds. Failure leaves the
        /// current control in place and re-initialises it, as in the LaaS overload.
        /// </summary>
        public static bool Activate(string license, out string errorMessage)
        {
            var hadValidLicense = Instance.m_licenseControl?.IsValidLicense ?? false;
            errorMessage = "";
            LicenseActivationLog = LicenseControlUtils.LogAndStore(LogLevel.Info, "Activate legacy license\n");
            LicenseActivationLog += hadValidLicense ? LicenseControlUtils.LogAndStore(LogLevel.Spam, "Had a valid license\n") : LicenseControlUtils.LogAndStore(LogLevel.Spam, "Had no valid license\n");
            var controlLegacy = new LicenseControlLegacy();
            // The second argument false matches the probe calls in InitLaasOrLegacy; success here
            // depends on Init alone, unlike detection, which also requires IsBasicEnabled.
            if (controlLegacy.Init(license, false))
            {
                LicenseActivationLog += controlLegacy.LicenseLog;
                Instance.m_licenseControl = controlLegacy;
                if (!hadValidLicense)
                {
                    // StatusMessage still reads the newly assigned control, since m_licenseControl
                    // was set just above.
                    OnChanged(controlLegacy, StatusMessage, LicenseChangeStatus.Unlocked);
                }
                else
                {
                    OnChanged(controlLegacy, StatusMessage, LicenseChangeStatus.Refreshed);
                }
                LogLicenseInfo();
                return true;
            }
            else
            {
                LicenseActivationLog += LicenseControlUtils.LogAndStore(LogLevel.Info, "Activation Falied\n");
                errorMessage = controlLegacy.StatusMessage;
                LicenseActivationLog += controlLegacy.LicenseLog;
                Instance.m_licenseControl?.Init();
                LicenseActivationLog += Instance.m_licenseControl != null ? "\n" + Instance.m_licenseControl.LicenseLog : "";
                LogLicenseInfo();
                return false;
            }
        }

        /// <summary>
        /// Like the other forwarding properties, this reads the held control directly and relies on
        /// it being assigned.
        /// </summary>
        public static string StatusMessage => Instance.m_licenseControl.StatusMessage;

        /// <summary>
        /// Rebuilt by each public operation: they assign a header line, append control logs, and
        /// LogLicenseInfo appends the summary last.
        /// </summary>
        public static string LicenseActivationLog
        {
            get;
            private set;
        }

        /// <summary>
        /// Never negative: the resource value None means no end date and gives int.MaxValue. A
        /// parse failure gives 0, and dates in the past are clamped to 0. TimeSpan.Days truncates,
        /// so an end date 10.7 days ahead yields 10, and one 0.5 days ago yields 0.
        /// </summary>
        public static int DaysLeft
        {
            get
            {
                var daysLeft = 0;
                try
                {
                    // A fixed culture makes parsing independent of the user's regional settings,
                    // so the control's date string must follow that culture's format.
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture("sv-SE");
                    if (!string.Equals(EndDate, global::SelsaTo.Properties.Resources.None, StringComparison.OrdinalIgnoreCase))
                        daysLeft = (DateTime.Parse(EndDate, culture) - DateTime.Now).Days;
                    else
                        daysLeft = int.MaxValue;
                }
                catch (Exception)
                {
                    // A null document is passed, so the message is not tied to any open document.
                    Logger.Info((Document)null, "Could not parse \"{0}\" as a date.", EndDate);
                    daysLeft = 0;
                }

                return Math.Max(0, daysLeft);
            }
        }

        /// <summary>
        /// Raw string from the control; DaysLeft is the parsed form.
        /// </summary>
        public static string EndDate => Instance.m_licenseControl.EndDate;

        public static string User => Instance.m_licenseControl.User;

        // Used by license server
        public static string Contact => Instance.m_licenseControl.Contact;

        // Used by license server
        public static string LicenseKey => Instance.m_licenseControl.LicenseKey;

        // Used by resource dialog
        public static bool IsLaasLicense => Instance.m_licenseControl is LicenseControlLaaS;

        // Used by resource dialog
        public static string InstallationId
        {
            get
            {
                var installationId = "";
                // The runtime is only queried when a control is held; otherwise the result stays
                // empty.
                if (Instance?.m_licenseControl != null)
                    installationId = agx.Runtime.instance()?.readValue("InstallationID");   // Can fail
                // The warning goes to the logger only; the throwaway list means it is not added to
                // LicenseActivationLog.
                if (string.IsNullOrEmpty(installationId))
                    LicenseControlUtils.LogAndStore(LogLevel.Warning, $"Can't read InstallationID from AGX. License type is {(Instance?.m_licenseControl is LicenseControlLegacy ? "Legacy" : Instance?.m_licenseControl is LicenseControlLaaS ? "Laas" : "unknown")}", new List<string>());
                // The runtime call may return null, so null is turned into an empty string for
                // callers.
                return installationId ?? "";
            }
        }

        // Used by ansys launcher to set if license should be consumed for ansys
        // Note that this can be true, but also IsCreativeEnabled = false if a valid standalone SpaceClaim license has been activated.
        // A valid Ansys license (feople can unlock all features) can have IsCreativeEnabled = false if user does not have creative license.
        public static bool IsSpaceClaimMelnevexLicense => IsFloating && Instance.m_licenseControl is LicenseControlLegacy;

        /// <summary>
        /// Reflects the held control only; after a switch between LaaS and legacy this can change
        /// without any floating setting being touched.
        /// </summary>
        public static bool IsFloating => Instance.m_licenseControl.IsFloating;

        /// <summary>
        /// Both the detection in InitLaasOrLegacy and the unlocked status in SetFloatingLicensePath
        /// rely on this flag.
        /// </summary>
        public static bool IsBasicEnabled => Instance.m_licenseControl.IsBasicEnabled;

        // Used to open/close ribbon
        public static bool IsCreativeEnabled => IsBasicEnabled;

        // Used to open/close ribbon, but also for plugin functionality
        public static bool IsProEnabled => Instance.m_licenseControl is LicenseControlLaaS ? (Instance.m_licenseControl as LicenseControlLaaS).IsProEnabled : IsGranularEnabled;

        // Used by ui and save file dialog and file open dialog and input file dialog (isMigi) 
        // Note! That as long as any module except IsCreativeEnabled is not checked for valid license there can be issue when avtivating license the first time, since its not possible to
        // take action in the plugin adding any ribbon, custom file dimensions or load additional win file type.
        public static bool IsUnlimitedEnabled => Instance.m_licenseControl is LicenseControlLaaS ? (Instance.m_licenseControl as LicenseControlLaaS).IsUnlimitedEnabled : IsGranularEnabled;
        /// <summary>
        /// Forwarded unchanged for both license kinds, unlike the Pro and Unlimited flags, which
        /// legacy derives from the granular flag.
        /// </summary>
        public static bool IsDeveloperEnabled => Instance.m_licenseControl.IsDeveloperEnabled;

        // Used to open/close ribbon
        public static bool IsCableSupportEnabled => Instance.m_licenseControl.IsCableSupportEnabled;

        // Used to open/close ribbon
        public static bool IsGamePadSupportEnabled => Instance.m_licenseControl.IsGamePadSupportEnabled;

        // Used to open/close ribbon
        public static bool IsExportPathSupportEnabled => Instance.m_licenseControl.IsExportPathSupportEnabled;

        /// <summary>
        /// Internal and returns false without events when no control is held. On a successful
        /// deactivation it tries a fresh legacy Init and switches to legacy only if that Init
        /// reports success; otherwise the deactivated control stays. Events compare validity before
        /// and after: Locked with the deactivated-by-user text, Unlocked, or Refreshed.
        /// </summary>
        internal static bool Deactivate()
        {
            if (Instance.m_licenseControl != null)
            {
                LicenseActivationLog = LicenseControlUtils.LogAndStore(LogLevel.Info, "Deactivate License\n");
                var hadValidLicense = Instance.m_licenseControl?.IsValidLicense ?? false;
                // The return value is kept for the caller; events are raised even when
                // deactivation fails.
                var success = Instance.m_licenseControl.Deactivate();
                LicenseActivationLog += hadValidLicense ? LicenseControlUtils.LogAndStore(LogLevel.Spam, "Had a valid license\n") : LicenseControlUtils.LogAndStore(LogLevel.Spam, "Had no valid license\n");
                LicenseActivationLog += Instance.m_licenseControl.LicenseLog;
                if (success)
                {
                    var licenseControlLegacy = new LicenseControlLegacy();
                    var res = licenseControlLegacy.Init(); //Without parameter = null, legacy  will use old license it has. However it will also clear license
                    LicenseActivationLog += licenseControlLegacy.LicenseLog;

                    if (res) // Switching to legacy has worked, otherwise just leave noalicense laaslicense
                        Instance.m_licenseControl = licenseControlLegacy;
                }
                else
                {
                    LicenseActivationLog += LicenseControlUtils.LogAndStore(LogLevel.Info, "Deactivate Failed\n");
                }

                // The single & evaluates both sides; a null control makes the left side false, so
                // no Locked event comes from this branch then.
                if (Instance.m_licenseControl?.IsValidLicense == false & hadValidLicense)
                {
                    OnChanged(Instance.m_licenseControl, SelsaTo.Properties.Resources.LicenseDeactivatedByUserText, LicenseChangeStatus.Locked);
                }
                else if ((Instance.m_licenseControl?.IsValidLicense ?? false) && !hadValidLicense)
                {
                    OnChanged(Instance.m_licenseControl, "", LicenseChangeStatus.Unlocked);
                }
                else
                {
                    OnChanged(Instance.m_licenseControl, "", LicenseChangeStatus.Refreshed);
                }

                LogLicenseInfo();
                return success;
            }
            return false;
        }

        /// <summary>
        /// For legacy licenses this flag also stands in for the Pro and Unlimited flags above.
        /// </summary>
        public static bool IsGranularEnabled => Instance.m_licenseControl.IsGranularEnabled;

        /// <summary>
        /// Limits as reported by the control; Modules treats 0 and int.MaxValue as no limit to
        /// show.
        /// </summary>
        public static int MaxNrGranularParticlesEmitted => Instance.m_licenseControl.MaxNrGranularParticlesEmitted;
        public static int MaxNrGranularParticlesInScene => Instance.m_licenseControl.MaxNrGranularParticlesInScene;
        public static int MaxNrGranularNssEmitted => Instance.m_licenseControl.MaxNrGranularNssEmitted;
        public static int MaxNrGranularNssInScene => Instance.m_licenseControl.MaxNrGranularNssInScene;
        public static string Name => Instance.m_licenseControl.Name;

        /// <summary>
        /// The stored floating path is read through the LaaS class, whichever control is currently
        /// held.
        /// </summary>
        public static string GetFloatingLicensePath()
        {
            return LicenseControlLaaS.LoadFloatingLicensePath();
        }

        /// <summary>
        /// Validates and stores a folder holding floating.lfx, then re-runs detection and raises
        /// Changed. It returns true once the path is stored, even if the resulting license is
        /// locked; the message and event carry that outcome. An empty path or a missing file
        /// returns false without touching the license.
        /// </summary>
        public static bool SetFloatingLicensePath(string path, out string message)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                message = "Floating license path is empty";
                return false;
            }

            // Relative input is resolved against the current directory before any existence check.
            path = Path.GetFullPath(path);
            if (File.Exists(path))
            {
                // A path to a file, such as the license file itself, is reduced to its folder, so
                // both forms of input are accepted.
                path = Path.GetDirectoryName(path);
            }

            if (!File.Exists(Path.Combine(path, "floating.lfx")))
            {
                message = "Can't find floating license file 'floating.lfx' in given path " + path;
                return false;
            }

            // Storage failure stops here, before detection, so the active control is unchanged.
            if (!LicenseControlLaaS.SaveFloatingLicensePath(path))
            {
                message = "Can't store floating license path to registry.";
                return false;
            }
            
            // This could potentually change the license control if legacy floating is used
            Instance.InitLaasOrLegacy();

            // Only a LaaS control reports its own status; if detection chose legacy, a fixed
            // failure text is used.
            if (IsLaasLicense)
                message = StatusMessage;
            else message = "Can't activate floating license";

            // Unlocked requires both a floating license and basic features. Any other combination
            // is reported as Locked, even if a non-floating license is valid.
            var changeStatus = IsFloating && IsBasicEnabled ? LicenseChangeStatus.Unlocked : LicenseChangeStatus.Locked;
            OnChanged(Instance.m_licenseControl, message, changeStatus); // Could have moved from legacy to laas or vice versa
            return true;


        }

        /// <summary>
        /// Removes the stored path and closes the network session before re-running detection, so
        /// detection no longer finds that floating setup. Events follow the same before-and-after
        /// comparison as Deactivate.
        /// </summary>
        public static void ClearFloatingLicensePath()
        {
            var hadValidLicense = Instance.m_licenseControl?.IsValidLicense ?? false;
            LicenseControlLaaS.RemoveFloatingLicensePath();
            agx.Runtime.instance().closeNetworkSession();
            // This could potentually change the license control if legacy floating is used
            Instance.InitLaasOrLegacy();

            if (Instance.m_licenseControl?.IsValidLicense == false & hadValidLicense)
            {
                OnChanged(Instance.m_licenseControl, SelsaTo.Properties.Resources.LicenseDeactivatedByUserText, LicenseChangeStatus.Locked);
            }
            else if ((Instance.m_licenseControl?.IsValidLicense ?? false) && !hadValidLicense)
            {
                OnChanged(Instance.m_licenseControl, "Floating deactivated.", LicenseChangeStatus.Unlocked);
            }
            else
            {
                OnChanged(Instance.m_licenseControl, "Floating deactivated.", LicenseChangeStatus.Refreshed);
            }
            LogLicenseInfo();
        }

        /// <summary>
        /// Builds a new list on each read, so callers can modify it freely; the held control's Name
        /// is always the first entry.
        /// </summary>
        public static ICollection<string> Modules
        {
            get
            {
                var list = new List<string>();
                list.Add(Name);

                if (IsGranularEnabled)
                {
                    list.Add(SelsaTo.Properties.Resources.DynamicsForSpaceClaimText + " " + global::SelsaTo.Properties.Resources.GranularRibbonTabText);
                    // The limit lines use a two-space indent so they sit under the granular
                    // heading. Example: 5000 emitted particles adds a line, while 0 or
                    // int.MaxValue adds none.
                    if (MaxNrGranularParticlesEmitted > 0 && MaxNrGranularParticlesEmitted < int.MaxValue)
                        list.Add(string.Format("  The number of emitted Granular Particles is limited to {0}", MaxNrGranularParticlesEmitted));
                    if (MaxNrGranularParticlesInScene > 0 && MaxNrGranularParticlesInScene < int.MaxValue)
                        list.Add(string.Format("  The number of simultaneous Granular Particles in scene is limited to {0}", MaxNrGranularParticlesInScene));
                    if (MaxNrGranularNssEmitted > 0 && MaxNrGranularNssEmitted < int.MaxValue)
                        list.Add(string.Format("  The number of emitted Granular Rigid Bodies is limited to {0}", MaxNrGranularNssEmitted));
                    if (MaxNrGranularNssInScene > 0 && MaxNrGranularNssInScene < int.MaxValue)
                        list.Add(string.Format("  The number of simultaneous Granular Rigid Bodies in scene is limited to {0}", MaxNrGranularNssInScene));
                }

                if (IsGamePadSupportEnabled)
                {
                    list.Add("Game Pad Support");
                }

                if (IsCableSupportEnabled)
                {
                    list.Add("Cable Support");
                }

                return list;
            }
        }


        // Inbetween license has been checked out by another user: maybe it is mostly cosmetic to report.
        // This event is not supposed to set message or status if refresh or activate fails. This is a more general license issues.
        public static void OnChanged(ILicenseControl licenseControl, string message, LicenseChangeStatus changeStatus)
        {
            // The control is passed as the sender, and nothing happens when no handler is
            // attached.
            Changed?.Invoke(licenseControl, new LicenseEventArgs { Message = message, ChangeStatus = changeStatus });
        }

        /// <summary>
        /// Stores the key through the current control; only on success does it remove any key held
        /// by the other kind, so just one kind keeps a stored key. Returns false, removing nothing,
        /// if the store fails.
        /// </summary>
        public static bool StoreLicenseKey(string licenseKey)
        {
            if (Instance?.m_licenseControl?.StoreLicenseKey(licenseKey) == true)
            {
                // Remove any license stored at other place
                if (Instance.m_licenseControl is LicenseControlLegacy)
                {
                    // A throwaway instance is used only to reach the other kind's storage; the
                    // held control is not replaced.
                    var control = new LicenseControlLaaS();
                    control.RemoveLicenseKey();
                }
                else if (Instance.m_licenseControl is LicenseControlLaaS)
                {
                    var control = new LicenseControlLegacy();
                    control.RemoveLicenseKey();
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// Releases the network session only for a floating LaaS license; other kinds need no
        /// action here.
        /// </summary>
        public static void Close()
        {
            if (IsFloating && IsLaasLicense)
            {
                agx.Runtime.instance().closeNetworkSession();
            }
        }
    }
}
