/*
 * Finds, unlocks and validates an AGX license for the add-in, then exposes the resulting feature
 * flags to the rest of the program. Init gathers candidates from a caller-supplied string, the
 * registry, the static conditional text, the host's floating license and an agx.lic file, in that
 * order. For each candidate it calls UnlockLicense and then ValidateUnlockedLicenseData, which
 * reads the unlocked values back from agx.Runtime, and it keeps the first one that passes. The
 * result is held in m_licenseInfo, which every feature property reads. IsValidLicense re-runs a
 * throttled expiry check on each access and raises a Locked change notification when the license
 * has lapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelsaTo.Gui;
using SelsaTo.Properties;
using Application = SpaceClaim.Api.V251.Application;

namespace SelsaTo
{
    /// <summary>
    /// Legacy implementation of ILicenseControl; its state lives in m_licenseInfo, m_activationLog
    /// and the expiry-check throttle time.
    /// </summary>
    internal class LicenseControlLegacy : ILicenseControl
    {
        /// <summary>
        /// Earliest UTC time at which CheckDate parses EndDate again; shared by every CheckDate
        /// call, including those made while validating.
        /// </summary>
        private DateTime m_nextTimeToCheckLicenseDate;

        /// <summary>
        /// Where a candidate license came from; ToString of these names is written into the
        /// activation log when a candidate is found.
        /// </summary>
        private enum LicenseLocation : int
        {
            REGISTRY,
            FLOATING,
            CONDIIONAL,
            FILE,
            STRING,
            NOT_FOUND
        };

        /// <summary>
        /// Registry value name used for reading, storing and deleting the license; every call
        /// passes an empty string as the second argument.
        /// </summary>
        private static string LICENSE_REGISTRY_KEY {   get {   return "LicenseKey";   } }
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled away unless the
        /// LICENSE_PRO symbol is defined; the same holds for the two methods below with their own
        /// symbols.
        /// </summary>
        [System.Diagnostics.Conditional("LICENSE_PRO")]
        void ProLicense()       {  s_licenseText = m_proLicense;  }
        [System.Diagnostics.Conditional("LICENSE_BASIC")]
        void BasicLicense()     {  s_licenseText = m_basicLicense;  }
        [System.Diagnostics.Conditional("LICENSE_DEVELOPER")]
        void DeveloperLicense() {  s_licenseText = m_developerLicense;  }
        /// <summary>
        /// Static, so it is shared by all instances; TryLoadLicense offers it as the CONDIIONAL
        /// candidate when it is not empty.
        /// </summary>
        static string s_licenseText = "";
        
        public LicenseControlLegacy()
        {
            m_nextTimeToCheckLicenseDate = DateTime.UtcNow;
            // Starting ten hours in the past makes the first CheckDate call parse the end date at
            // once instead of waiting for the throttle.
            m_nextTimeToCheckLicenseDate = m_nextTimeToCheckLicenseDate.Subtract(new TimeSpan(10, 0 , 0));
        }

        /// <summary>
        /// Applies the expiry rule to a validation result by clearing its flags in place, and
        /// returns Locked only when this call itself found an unparsable or expired date.
        /// </summary>
        private LicenseControl.LicenseChangeStatus CheckDate(LicenseValidationResult licenseInfo) {
            LicenseControl.LicenseChangeStatus status = LicenseControl.LicenseChangeStatus.None;
            // A result without a basic license or without any end date is marked invalid at once;
            // this path returns None, so callers send no Locked notification.
            if ( !licenseInfo.HaveBasicLicense || licenseInfo.EndDate.Length == 0 ) {
                licenseInfo.HaveBasicLicense = false;
                licenseInfo.ValidLicenseFile = false;
                return status;
            }

            bool dateIsAcceptable = true;
            DateTime now = DateTime.UtcNow;
            // The date is parsed at most once every ten minutes; between checks dateIsAcceptable
            // stays true and the license keeps its flags.
            if (now>m_nextTimeToCheckLicenseDate) {
                m_nextTimeToCheckLicenseDate = now.AddMinutes(10);

                try {
                    // The Swedish culture fixes how EndDate is parsed, with year-month-day
                    // ordering.
                    System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("sv-SE");
                    // An EndDate equal to Resources.None means the license does not expire; this
                    // is how floating licenses pass. Otherwise the local current time must be
                    // before the parsed date.
                    dateIsAcceptable = string.Equals(licenseInfo.EndDate, Resources.None, StringComparison.OrdinalIgnoreCase) || DateTime.Now < DateTime.Parse(licenseInfo.EndDate, cultureInfo);
                }
                catch (Exception) {
                    // An unparsable date invalidates the license file and reports Locked.
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Could not parse \"" + licenseInfo.EndDate + "\" as a date.", m_activationLog);
                    licenseInfo.HaveBasicLicense = false;
                    licenseInfo.ValidLicenseFile = false;
                    status = LicenseControl.LicenseChangeStatus.Locked;
                }
            }

            // The expired case gets a user-facing message built from the product name and the
            // add-license-key hint.
            if ( licenseInfo.HaveBasicLicense && !dateIsAcceptable ) {
                licenseInfo.HaveBasicLicense    = false;
                licenseInfo.ValidLicenseFile    = false;
                licenseInfo.ErrorMessageText    = String.Format(Resources.LicenseExpiredText, AboutViewModel.AssemblyProduct) + "\r\n" + Resources.LicenseAddLicenseKeyText;
                status                          = LicenseControl.LicenseChangeStatus.Locked;
            }
            // HaveBasicLicense ends up as dateIsAcceptable, so it is true after an accepted date
            // and whenever the throttle skipped the parse.
            licenseInfo.HaveBasicLicense = dateIsAcceptable;
            return status;
        }

        public string Name
        { 
            get
            {
                // Each Is*Enabled call goes through IsValidLicense, so reading Name can run the
                // throttled date check several times.
                string name = IsBasicEnabled ? Resources.DynamicsForSpaceClaimText : Resources.InvalidText;
                // Developer takes precedence: a developer license never gets the Granular suffix,
                // even if granular is enabled too.
                if (IsDeveloperEnabled)
                {
                    name += " Developer";
                }
                else if (IsGranularEnabled)
                {
                    name += " " + Resources.GranularRibbonTabText;
                }
                return name;
            }
        }

        public string StatusMessage
        {
            get
            {
                // A non-empty error text always wins over the status message.
                if (!string.IsNullOrEmpty(m_licenseInfo.ErrorMessageText))
                    return m_licenseInfo.ErrorMessageText;

                return m_licenseInfo.StatusMessage;
            }
        }

        public string LicenseLog
        {
            // Activation log entries are joined with newlines, oldest first, because LogAndStore
            // appends.
            get { return string.Join("\n", m_activationLog); }
        }

        public bool LicenseExist { 
            // Reloads candidates from the registry, the conditional text, the host and the license
            // file on every access without unlocking them. Loading still appends entries to the
            // activation log, and any candidate returned counts.
            get { return TryLoadLicense(s_licenseText, false).Any(lic => lic.IsFound); } 
        }

        public bool IsValidLicense {
            get {
                // Each read can re-run the expiry check, so a license that lapses while the
                // program is running turns invalid and raises a Locked notification here.
                var status = CheckDate(m_licenseInfo);
                if (status == LicenseControl.LicenseChangeStatus.Locked)
                    LicenseControl.OnChanged(this, m_licenseInfo.ErrorMessageText, LicenseControl.LicenseChangeStatus.Locked);
                return m_licenseInfo.ValidLicenseFile; 
            }
        }

        public bool Init(string license, bool noLicenseWarningLogs)
        {
            // Only the validity and message fields are reset; the other fields of m_licenseInfo
            // keep the values of the last successful validation until a new candidate passes.
            m_licenseInfo.ErrorMessageText = "";
            m_licenseInfo.StatusMessage = "";
            m_licenseInfo.ValidLicenseFile = false;
            m_licenseInfo.ErrorMessageText = Resources.InvalidLicenseText;
            bool useLicenseWarningLogs = !noLicenseWarningLogs;

            var foundLicenses = new List<License>();
            // A caller-supplied license string is tried before all stored ones; Refresh and
            // Deactivate pass null, so they skip it.
            if (!string.IsNullOrEmpty(license))
            {
                foundLicenses.Add(new License
                {
                    IsFound = true,
                    IsStructured = IsStructuredLicense(license),
                    IsUnlocked = false,
                    LicenseString = license,
                    Location = LicenseLocation.STRING
                });
            }
            // With warning logs disabled, the loaders still record to m_activationLog but do not
            // forward to Logger.
            foundLicenses.AddRange(TryLoadLicense(s_licenseText, useLicenseWarningLogs));

            LicenseValidationResult validationResult;
            var unlockedLicense = new License();
            // The order matters: UnlockLicense loads the candidate into agx.Runtime, and
            // ValidateUnlockedLicenseData reads its values back from there, so validation runs
            // only right after a successful unlock because of the short-circuit.
            foreach (var lic in foundLicenses.Where(l => l.IsFound))
            {
                LicenseControlUtils.LogAndStore(LogLevel.Info, "Found license in " + lic.Location.ToString(), m_activationLog, useLicenseWarningLogs);

                if (UnlockLicense(lic) && ValidateUnlockedLicenseData(lic, useLicenseWarningLogs, out validationResult))
                {
                    // The loop stops at the first candidate whose validation returns true. An
                    // expired license also returns true there, which ends the search, and it is
                    // then rejected by the ValidLicenseFile check below.
                    m_licenseInfo = validationResult;
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "The AGX license is unlocked", m_activationLog, useLicenseWarningLogs);
                    unlockedLicense = lic;
                    break;
                }
            }

            // ValidLicenseFile was cleared at the start, so it is true here only if the accepted
            // candidate passed every check.
            if (!m_licenseInfo.ValidLicenseFile)
            {
                LicenseControlUtils.LogAndStore(LogLevel.Warning, "Failed to unlock AGX license", m_activationLog, useLicenseWarningLogs);
                return false;
            }

            switch (unlockedLicense.Location)
            {
                case LicenseLocation.FLOATING:
                    m_licenseInfo.StatusMessage = Resources.LicenseEnabledBySpaceClaimText;
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Using floating license (retrieved from license server).", m_activationLog, !noLicenseWarningLogs);
                    break;
                case LicenseLocation.REGISTRY:
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Using license from system registry.", m_activationLog, !noLicenseWarningLogs);
                    break;
                case LicenseLocation.FILE:
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Using license from file.", m_activationLog, !noLicenseWarningLogs);
                    break;
                case LicenseLocation.STRING:
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Using the legacy license provided by the user.", m_activationLog, !noLicenseWarningLogs);
                    break;
                case LicenseLocation.CONDIIONAL:
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Using license based on conditional rules (custom logic).", m_activationLog, !noLicenseWarningLogs);
                    break;
                case LicenseLocation.NOT_FOUND:
                default:
                    LicenseControlUtils.LogAndStore(LogLevel.Warning, "No valid license file found.", m_activationLog, !noLicenseWarningLogs);
                    break;
            }

            // A structured license that has been accepted is written to the registry so it is
            // found first next time; accepting a non-structured one, such as the floating license,
            // deletes any stored key instead.
            if (unlockedLicense.IsStructured)
            {
                LicenseControlUtils.LogAndStore(LogLevel.Info, "Store legacy license to registry", m_activationLog);
                if (!RegistryUtils.SetRegistryValue(LICENSE_REGISTRY_KEY, unlockedLicense.LicenseString, ""))
                {
                    m_licenseInfo.ErrorMessageText = Resources.FailedToSaveLicenseToRegistry;
                    LicenseControlUtils.LogAndStore(LogLevel.Warning, m_licenseInfo.ErrorMessageText, m_activationLog, !noLicenseWarningLogs);
                    return false;
                }
            }else{
                RemoveLicenseKey();
            }
            return true;
        }

        /// <summary>
        /// One candidate license; only candidates with IsFound set are tried. IsUnlocked is set to
        /// false everywhere it is assigned in this class.
        /// </summary>
        private class License
        {
            public string LicenseString { get; set; } = "";
            public bool IsUnlocked { get; set; }
            public bool IsFound { get; set; }
            public bool IsStructured { get; set; }
            public LicenseLocation Location { get; set; } = LicenseLocation.NOT_FOUND;
        }

        /// <summary>
        /// A snapshot of what agx.Runtime reported for an unlocked license, plus the messages shown
        /// to the user. ErrorMessageText starts as the generic invalid-license text.
        /// </summary>
        private class LicenseValidationResult
        {
            public bool ValidLicenseFile = false;
            public bool HaveDeveloperLicense = false;
            public bool HaveBasicLicense = false;
            public bool HaveProLicense = false;
            public bool HaveParticlesLicense = false;
            public bool HaveCableLicense = false;
            public bool HaveGranularLicense = false;
            public LicenseLocation Location = LicenseLocation.NOT_FOUND;
            public string EndDate = string.Empty;
            public string User = string.Empty;
            public string Contact = string.Empty;
            public string D4scVersion = string.Empty;
            public string LicenseKey = string.Empty;
            public string StatusMessage = string.Empty;
            public string ErrorMessageText = Resources.InvalidLicenseText;
        }

        private bool ValidateUnlockedLicenseData(License lic, bool useLicenseWarningLogs, out LicenseValidationResult result)
        {
            result = new LicenseValidationResult();
            // Values are read from the runtime's current license, so this must follow a successful
            // unlock of lic.
            result.EndDate = agx.Runtime.instance().readValue("EndDate");
            // For a floating candidate the end date becomes Resources.None, which CheckDate treats
            // as no expiry.
            if (CheckForFloating() && lic.Location == LicenseLocation.FLOATING)
                result.EndDate = Resources.None;
            result.Location = lic.Location;
            result.ValidLicenseFile = true;
            result.User = agx.Runtime.instance().readValue("User");
            result.Contact = agx.Runtime.instance().readValue("Contact");
            result.D4scVersion = agx.Runtime.instance().readValue("Id1");

            // The AgX module is required; without it the license is rejected whatever other
            // modules it has.
            if (result.ValidLicenseFile && !agx.Runtime.instance().isModuleEnabled("AgX"))
            {
                result.ValidLicenseFile = false;
                LicenseControlUtils.LogAndStore(LogLevel.Warning, "The AGX module is not in the license", m_activationLog, useLicenseWarningLogs);
            }

            // On rejection the runtime status and any extended status are logged, and the user
            // text is the invalid-license message plus the status and the contact hint.
            if (!result.ValidLicenseFile)
            {
                result.StatusMessage = agx.Runtime.instance()?.getStatus();
                string errorText = Resources.InvalidLicenseText + ".\n" + result.StatusMessage;
                LicenseControlUtils.LogAndStore(LogLevel.Warning, errorText, m_activationLog, useLicenseWarningLogs);
                // Log the status message from agx to Momentum log
                LicenseControlUtils.LogAndStore(LogLevel.Warning, result.StatusMessage, m_activationLog, useLicenseWarningLogs);

                string extendedStatus = agx.Runtime.instance()?.getExtendedStatus();
                if (!string.IsNullOrEmpty(extendedStatus))
                {
                    LicenseControlUtils.LogAndStore(LogLevel.Warning, extendedStatus, m_activationLog, useLicenseWarningLogs);
                }

                result.ErrorMessageText = errorText + "\r\n\r\n" + Resources.EmailContactText;
                return false;
            }

            // Each product tier maps to one runtime module name.
            result.HaveDeveloperLicense = agx.Runtime.instance().isModuleEnabled("DynamicsDeveloper");
            result.HaveBasicLicense = agx.Runtime.instance().isModuleEnabled("DynamicsBasic");
            result.HaveProLicense = agx.Runtime.instance().isModuleEnabled("DynamicsPro");
            result.HaveParticlesLicense = agx.Runtime.instance().isModuleEnabled("AgX-Particles");
            result.HaveCableLicense = agx.Runtime.instance().isModuleEnabled("AgX-Cable");
            result.HaveGranularLicense = agx.Runtime.instance().isModuleEnabled("DynamicsGranular");

            // Pro implies basic, and basic then implies pro, so after these two steps both flags
            // are true or both are false.
            if (result.HaveProLicense)
                result.HaveBasicLicense = true;

            if (result.HaveBasicLicense)
            {
                result.HaveProLicense = true;
                result.LicenseKey = agx.Runtime.instance().readValue("License");
            }

            // A developer license also forces basic and pro on. Missing particle or cable modules
            // are only logged, although IsCableSupportEnabled still depends on HaveCableLicense.
            if (result.HaveDeveloperLicense)
            {
                Logger.InfoUser(null, "DraneMex license: Developer features enabled.");

                LicenseControlUtils.LogAndStore(LogLevel.Info, "Developer features enabled.", m_activationLog, useLicenseWarningLogs);
                if (!result.HaveParticlesLicense)
                {
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Developer license found, but without AgX-Particles.", m_activationLog, useLicenseWarningLogs);
                }
                if (!result.HaveCableLicense)
                {
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Developer license found, but without AgX-Cable, disabling cable support.", m_activationLog, useLicenseWarningLogs);
                }
                result.HaveBasicLicense = true;
                result.HaveProLicense = true;
            }

            // Reaching this point with no basic module means the license has AgX but no product
            // tier, so it is rejected.
            if (!result.HaveBasicLicense)
            {
                string errorText = Resources.InvalidLicenseText;
                LicenseControlUtils.LogAndStore(LogLevel.Warning, errorText, m_activationLog, useLicenseWarningLogs);
                LicenseControlUtils.LogAndStore(LogLevel.Warning, "The license is missing the basic and/or pro module", m_activationLog, useLicenseWarningLogs);
                // Log the status message from agx to Momentum log
                LicenseControlUtils.LogAndStore(LogLevel.Warning, agx.Runtime.instance()?.getStatus(), m_activationLog, useLicenseWarningLogs);
                // Get any additional status information
                string extendedStatus = agx.Runtime.instance()?.getExtendedStatus();
                if (!string.IsNullOrEmpty(extendedStatus))
                {
                    LicenseControlUtils.LogAndStore(LogLevel.Warning, extendedStatus, m_activationLog, useLicenseWarningLogs);
                }
                result.ErrorMessageText = errorText + "\r\n\r\n" + Resources.EmailContactText;
                result.ValidLicenseFile = false;
                return false;
            }

            // An empty version string passes this check; a mismatch clears every tier flag and
            // uses the version error as the user message.
            if (!LicenseControlUtils.CheckLicenseVersion(result.D4scVersion, out string statusMessage))
            {
                result.ErrorMessageText = statusMessage;
                LicenseControlUtils.LogAndStore(LogLevel.Warning, result.ErrorMessageText, m_activationLog, useLicenseWarningLogs);
                result.ValidLicenseFile = false;
                result.HaveDeveloperLicense = false;
                result.HaveBasicLicense = false;
                result.HaveProLicense = false;
                return false;
            }

            // The returned status is ignored here. Expiry only clears flags on result, and because
            // of the throttle this may not parse the date at all.
            CheckDate(result);
            return true;
        }

        public bool Refresh()
        {
            LicenseControlUtils.LogAndStore(LogLevel.Info, "Refresh legacy license", m_activationLog);
            // A silent re-initialisation: no user string, and the activation log is still filled.
            return Init(null, true);
        }

        public agx.UniqueIdVector GetHardwareIDs()
        {
            // Hardware identifiers come straight from agx.Runtime.
            return agx.Runtime.instance().getUniqueIds();
        }

        /// <summary>
        /// When the host reports the Melnevex license this always returns true; otherwise it depends
        /// on where the last validated license came from.
        /// </summary>
        private bool CheckForFloating()
        {
            if (Application.CheckLicense("Melnevex"))
                return 
                    LicenseLocation.FLOATING == LicenseLocation.FLOATING;
            else
                return 
                    LicenseLocation.FLOATING == m_licenseInfo.Location;
        }

        /// <summary>
        /// A structured license is one containing both "Key {" and "License"; only these can be
        /// unlocked directly and stored in the registry.
        /// </summary>
        private bool IsStructuredLicense(string licenseStr)
        {
            return licenseStr != null && licenseStr.Contains("Key {") && licenseStr.Contains("License");
        }

        // Try loading all different licenses
        private List<License> TryLoadLicense(string conditionalLicenseText, bool useLicenseWarningLogs)
        {
            // Candidates are added in priority order: registry, deprecated registry key,
            // conditional text, floating, file.
            var licenses = new List<License>(4);

            { // Try load legacy system registry licnese
                // This read also moves the value from the 32-bit to the 64-bit registry view. The
                // log line below is written whenever the value exists, even if it is empty.
                var legacyLocation = RegistryUtils.GetAndMigrateRegistryValue_32_to_64(LICENSE_REGISTRY_KEY, "");
                if (legacyLocation != null)
                {
                    var legacyLicense = (string)legacyLocation;
                    if (!string.IsNullOrEmpty(legacyLicense))
                    {
                        licenses.Add(new License
                        {
                            LicenseString = legacyLicense,
                            IsFound = true,
                            IsUnlocked = false,
                            Location = LicenseLocation.REGISTRY,
                            IsStructured = IsStructuredLicense(legacyLicense)
                        });
                    }
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Found legacy license from registry key (not unlocked).", m_activationLog, useLicenseWarningLogs);
                }

                // A second lookup migrates the value from the older product key; it is added only
                // if it differs from the first candidate's string, so the same license found in
                // both places is tried once.
                var licenseDeprecated = RegistryUtils.GetAndMigrateRegistryValue_Dynamics_to_Momentum(LICENSE_REGISTRY_KEY, "");
                if ((licenseDeprecated as string) != null)
                {
                    string localLicence = licenseDeprecated as string;
                    if (!string.IsNullOrEmpty(localLicence))
                    {
                        var firstLicense = licenses.FirstOrDefault()?.LicenseString;
                        if (localLicence != firstLicense)
                        {
                            licenses.Add(new License
                            {
                                LicenseString = localLicence,
                                IsFound = true,
                                IsUnlocked = false,
                                Location = LicenseLocation.REGISTRY,
                                IsStructured = IsStructuredLicense(localLicence)
                            });
                            LicenseControlUtils.LogAndStore(LogLevel.Info, "Found legacy license from deprecated registry key (not unlocked).", m_activationLog, useLicenseWarningLogs);
                        }
                    }
                }
            }

            // The static conditional text, when set, is offered after the registry licenses.
            if (!string.IsNullOrEmpty(conditionalLicenseText))
            {
                licenses.Add(new License
                {
                    LicenseString = conditionalLicenseText,
                    IsFound = true,
                    IsUnlocked = false,
                    Location = LicenseLocation.CONDIIONAL,
                    IsStructured = IsStructuredLicense(conditionalLicenseText)
                });
                LicenseControlUtils.LogAndStore(LogLevel.Info, "Found conditional license text (not unlocked).", m_activationLog, useLicenseWarningLogs);
            }

            // Check if we find an Melnevex license integrated into SpaceClaim
            if (CheckForFloating())
            {
                // A floating candidate is added whenever CheckForFloating reports true. Its string
                // is m_floatingLicense, and this log line ignores the warning-log switch.
                licenses.Add(new License
                {
                    LicenseString = m_floatingLicense,
                    IsFound = true,
                    IsUnlocked = false,
                    Location = LicenseLocation.FLOATING,
                    IsStructured = IsStructuredLicense(m_floatingLicense)
                });
                LicenseControlUtils.LogAndStore(LogLevel.Info, "Found Melnevex license in SpaceClaim license.", m_activationLog);
            }

            // Try load license from file
            string licenseFilePath = agxIO.Environment.instance().getFilePath().find("agx.lic");
            // agx.lic is looked up through the AGX file-path search; a read failure is logged at
            // Info level and the file is skipped.
            if (!string.IsNullOrEmpty(licenseFilePath))
            {
                try
                {
                    var license = System.IO.File.ReadAllText(licenseFilePath);
                    licenses.Add(new License
                    {
                        LicenseString = license,
                        IsFound = true,
                        IsUnlocked = false,
                        Location = LicenseLocation.FILE,
                        IsStructured = IsStructuredLicense(license)
                    });
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Found AGX license file (not unlocked): " + licenseFilePath, m_activationLog, useLicenseWarningLogs);
                }
                catch (Exception ex)
                {
                    LicenseControlUtils.LogAndStore(LogLevel.Info, "Failed to read AGX license file: " + ex.Message, m_activationLog, useLicenseWarningLogs);
                }
            }

            return licenses;
        }

        private bool UnlockLicense(License license)
        {
            // A structured license is unlocked directly. A non-structured one is accepted only as
            // a floating candidate while floating is available, through verifyAndUnlock.
            if (license.IsStructured)
            {
                return agx.Runtime.instance().unlock(license.LicenseString);
            }
            else
            {
                // Setting legacy license as a registry value is not supported. It needs to be a struct.
                // So we have to rely on verifyAndUnlock() for a legacy floating license through SpaceClaim.
                return (CheckForFloating() && license.Location == LicenseLocation.FLOATING && agx.Runtime.instance().verifyAndUnlock(license.LicenseString));
            }
        }

        public bool Deactivate()
        {
            LicenseControlUtils.LogAndStore(LogLevel.Info, "Deactivating Legacy license", m_activationLog);
            RemoveLicenseKey();
            // The stored key is removed before the runtime is cleared, so the Init that follows
            // cannot find and unlock the same registry license again.
            agx.Runtime.instance().clear();
            Init(null, true);
            // Reports true whatever the re-initialisation returned.
            return true;
        }

        public bool StoreLicenseKey(string licenseKey)
        {
            // Writes the key only; it is not unlocked or validated until the next Init.
            if (!RegistryUtils.SetRegistryValue(LICENSE_REGISTRY_KEY, licenseKey, ""))
            {
                return false;
            }
            return true;
        }

        public void RemoveLicenseKey()
        {
            // Deletes the same registry value that TryLoadLicense reads and Init writes.
            RegistryUtils.DeleteRegistryValue(LICENSE_REGISTRY_KEY, "");
        }

        public bool IsFloating
        {
            get
            {
                // Based on the location recorded at the last successful validation.
                return LicenseLocation.FLOATING == m_licenseInfo.Location;
            }
        }
        /// <summary>
        /// A floating license counts as basic even if its basic flag has been cleared.
        /// </summary>
        public bool IsBasicEnabled { get { return IsValidLicense && (m_licenseInfo.HaveBasicLicense || IsFloating); } }
        public bool IsDeveloperEnabled { get { return IsValidLicense && m_licenseInfo.HaveDeveloperLicense; } }

        /// <summary>
        /// Cable support needs both a developer license and the cable module.
        /// </summary>
        public bool IsCableSupportEnabled { get { return IsDeveloperEnabled && m_licenseInfo.HaveCableLicense; } }

        public bool IsGamePadSupportEnabled { get { return false; } }

        public bool IsExportPathSupportEnabled { get { return IsDeveloperEnabled; } }

        /// <summary>
        /// Developer licenses imply granular; otherwise the granular module is needed.
        /// </summary>
        public bool IsGranularEnabled { get { return IsValidLicense && (IsDeveloperEnabled || m_licenseInfo.HaveGranularLicense); } }

        /// <summary>
        /// Granular limits are all-or-nothing: no limit when granular is enabled, and zero
        /// otherwise.
        /// </summary>
        public int MaxNrGranularParticlesEmitted { get { return IsGranularEnabled ? Int32.MaxValue : 0; } }

        public int MaxNrGranularParticlesInScene { get { return IsGranularEnabled ? Int32.MaxValue : 0; } }

        public int MaxNrGranularNssEmitted { get { return IsGranularEnabled ? Int32.MaxValue : 0; } }

        public int MaxNrGranularNssInScene { get { return IsGranularEnabled ? Int32.MaxValue : 0; } }

        public string User { get { return m_licenseInfo.User; } }
        public string EndDate { get { return m_licenseInfo.EndDate; } }
        public string Contact { get { return m_licenseInfo.Contact; } }
        public string LicenseKey { get { return m_licenseInfo.LicenseKey; } }

        #region private variables and constructors
        /// <summary>
        /// The current validation state; Init replaces it with a new result when a candidate
        /// passes, and CheckDate changes it in place.
        /// </summary>
        private LicenseValidationResult m_licenseInfo = new LicenseValidationResult();

        private string m_proLicense = "";
        private string m_basicLicense = "";
        private string m_developerLicense = "";

        /// <summary>
        /// License string offered as the FLOATING candidate; whether it counts as structured
        /// depends on IsStructuredLicense.
        /// </summary>
        private string m_floatingLicense = "<FLOATING_LICENSE_PLACEHOLDER>";

        /// <summary>
        /// Accumulated activation messages shown through LicenseLog; nothing here ever clears it.
        /// </summary>
        private List<string> m_activationLog = new List<string>();
        #endregion
    }
}
