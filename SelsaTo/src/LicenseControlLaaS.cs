/*
 * Manages a service-based license through the agx.Runtime singleton. Init first tries a floating
 * license, whose folder path is kept in the registry and must contain floating.lfx; otherwise it
 * loads an encrypted license string that is either passed in or read from the registry, and writes
 * back a refreshed copy when the runtime renews it. TryActivate and Deactivate ask the runtime to
 * activate or release a license, and Refresh reruns Init with a forced refresh. The read-only
 * properties query the runtime's loaded license for modules and numeric keys and derive layered
 * tier flags, where Unlimited implies Pro and Pro implies Creative. Every step appends to one
 * in-memory activation log exposed by LicenseLog, and StatusMessage holds the latest user-facing
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SpaceClaim.Api.V251;
using agx;

namespace SelsaTo
{
  internal class LicenseControlLaaS : ILicenseControl
  {
    #region LICENSE_CONTROL

    /// <summary>
    /// Registry value name for the encrypted license string, used by LoadLicense, StoreLicenseKey,
    /// RemoveLicenseKey and the non-floating branch of Deactivate.
    /// </summary>
    static string LICENSE_REGISTRY_KEY
    { get { return "LicenseKeyLaas"; } }

    /// <summary>
    /// Registry value name for the folder that holds floating.lfx. It is read by
    /// LoadFloatingLicensePath and written by SaveFloatingLicensePath only after the file is found
    /// in that folder.
    /// </summary>
    static string FLOATING_LICENSE_PATH_REGISTRY_KEY
    { get { return "FloatingLicensePath"; } }

    /// <summary>
    /// Receives entries from LicenseControlUtils.LogAndStore during Init, activation and even
    /// property reads. It is never cleared, so each repeated read of a tier property that hits a
    /// warning adds the same line again.
    /// </summary>
    List<string> m_activationLog = new List<string>();


    public LicenseControlLaaS()
    { }

    /// <summary>
    /// Static check that needs no instance. A seat count is read only when the shared
    /// LicenseControl reports a floating service license: it opens a network session at the stored
    /// path and parses AvailableSeats, returning 0 when that value is empty or not numeric. Any
    /// other license type returns int.MaxValue, so a seat comparison against it always passes.
    /// </summary>
    static public int GetAvailableNetworkAvailableSeats()
    {
      if(LicenseControl.IsFloating && LicenseControl.IsLaasLicense)
      {
        // Open a floating license session.
        agx.Runtime.instance().openNetworkSession(LoadFloatingLicensePath());
        if(int.TryParse(agx.Runtime.instance().readValue("AvailableSeats"), out int license_seats))
          return license_seats;

        return 0;
      }
      else
      {
        // No license check, assume infinite seats.
        return int.MaxValue;
      }
    }

    /// <summary>
    /// Overload that never forces the runtime to refresh the license.
    /// </summary>
    public bool Init(string license, bool noLicenseWarningLogs)
    {
      return Init( license, noLicenseWarningLogs, false);
    }
    /// <summary>
    /// Floating is tried before any license string. The key path runs three steps in order: load
    /// into the runtime, store a refreshed copy if one was produced, then check the version. The
    /// result is true only when the license is accepted and any refreshed copy was written to the
    /// registry.
    /// </summary>
    public bool Init(string license, bool noLicenseWarningLogs, bool forceRefresh)
    {
      // Clear status.
      StatusMessage = "";

      // A working floating session takes priority, and the license argument is ignored on this
      // branch.
      if(TryOpenFloatingLicense(noLicenseWarningLogs))
      {
        // License controlled by a floating licencse reader.
        LicenseKey = "FLOATING";
        EndDate = agx.Runtime.instance().readValue("EndDate");
        User = agx.Runtime.instance().readValue("User");
        Contact = agx.Runtime.instance().readValue("Contact");

        string messageForUserOnOldMomVersion;
        // Id1 goes to the version check. If it is rejected, the session opened by
        // TryOpenFloatingLicense is closed before returning false.
        if(!LicenseControlUtils.CheckLicenseVersion(agx.Runtime.instance().readValue("Id1"), out messageForUserOnOldMomVersion))
        {
          StatusMessage = messageForUserOnOldMomVersion;
          LicenseControlUtils.LogAndStore(LogLevel.Warning, messageForUserOnOldMomVersion, m_activationLog, !noLicenseWarningLogs);
          agx.Runtime.instance().closeNetworkSession();
          return false;
        }

        // IsCreativeEnabled is also true for Pro and Unlimited licenses, so only licenses below
        // Creative are turned away. Seat counts are read before the session closes so the message
        // can show them, for example "Available 0 of 5."
        if(!IsCreativeEnabled)
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, "LaaS floating license is not valid.", m_activationLog, !noLicenseWarningLogs);
          string numTotalSeats = agx.Runtime.instance().readValue("NumTotalSeats");
          string availableSeats = agx.Runtime.instance().readValue("AvailableSeats");
          LicenseControlUtils.LogAndStore(LogLevel.Info, "Floating License (available " + availableSeats + " of " + numTotalSeats + ")", m_activationLog, !noLicenseWarningLogs);
          agx.Runtime.instance().closeNetworkSession();
          StatusMessage = "LaaS floating license is not valid. \nCreative/Pro/Unlimited is not available. Available " + availableSeats + " of " + numTotalSeats + ".";
          return false;
        }

        StatusMessage = string.Format(Properties.Resources.LicenseActivatedText, DateTime.Now, Environment.NewLine);
        LicenseControlUtils.LogAndStore(LogLevel.Info, "LaaS floating license is initiated.", m_activationLog, !noLicenseWarningLogs);
        return true; // Success
      }

      // A null or empty argument means the stored key is used; Refresh relies on this by passing
      // null.
      if(string.IsNullOrEmpty(license))
      {
        // Load the license from registry.
        license = LoadLicense();
        if(string.IsNullOrEmpty(license))
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, "Can't read LaaS license from the registry.", m_activationLog, !noLicenseWarningLogs);
          // StatusMessage was emptied at the start, so this join leaves it beginning with a
          // newline before the invalid-license text.
          StatusMessage = string.Join("\n", StatusMessage, Properties.Resources.InvalidLicenseText);
          return false;
        }
        else
        {
          LicenseControlUtils.LogAndStore(LogLevel.Info, "Found LaaS license in the registry.", m_activationLog, !noLicenseWarningLogs);
        }
      }

      // forceRefresh passes straight through to the runtime, and only Refresh sets it to true. On
      // failure the status is appended to StatusMessage and logged twice: once gated by the flag,
      // and once with true regardless of it.
      if(!Runtime.instance().loadLicenseString(license, forceRefresh))
      {
        StatusMessage = string.Join("\n", StatusMessage, agx.Runtime.instance().getStatus());
        LicenseControlUtils.LogAndStore(LogLevel.Warning, StatusMessage, m_activationLog, !noLicenseWarningLogs);
        LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getStatus(), m_activationLog, true);
        if(!string.IsNullOrEmpty(agx.Runtime.instance().getExtendedStatus()))
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, agx.Runtime.instance().getExtendedStatus(), m_activationLog, !noLicenseWarningLogs);
        }
        return false;
      }

      LicenseControlUtils.LogAndStore(LogLevel.Info, "LaaS license is loaded.", m_activationLog, !noLicenseWarningLogs);
      LicenseControlUtils.LogAndStore(LogLevel.Info, "LaaS license ID " + agx.Runtime.instance().readValue("LicenseID") + ".", m_activationLog, !noLicenseWarningLogs);

      // Clears any text left by a failed floating attempt, because TryOpenFloatingLicense writes
      // StatusMessage when it fails.
      StatusMessage = "";
      LicenseKey = license;
      // Starts as true so that a license that was not refreshed counts as stored. It becomes false
      // only when writing a refreshed copy fails.
      bool licenseStoredInSettings = true;

      // Check for updated license (time expirations).
      if(agx.Runtime.instance().isLicenseRefreshed())
      {
        // The renewed encrypted text replaces the local license and is written to the registry.
        // LicenseKey changes only if that write succeeds; otherwise it keeps the string that was
        // loaded.
        LicenseControlUtils.LogAndStore(LogLevel.Info, "LaaS license is refreshed.", m_activationLog, !noLicenseWarningLogs);
        license = agx.Runtime.instance().readEncryptedLicense();

        licenseStoredInSettings = StoreLicenseKey(license);
        if(licenseStoredInSettings)
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, "LaaS license is stored in registry.", m_activationLog, !noLicenseWarningLogs);
          LicenseKey = license;
        }
      }

      // Read after any refresh, so these values come from the license currently loaded in the
      // runtime.
      EndDate = agx.Runtime.instance().readValue("EndDate");
      User = agx.Runtime.instance().readValue("User");
      Contact = agx.Runtime.instance().readValue("Contact");

      string messageForUserOnOldMomVersionWithLicense;
      // The same version gate as on the floating branch. Here nothing is released; the method only
      // returns false.
      if(!LicenseControlUtils.CheckLicenseVersion(agx.Runtime.instance().readValue("Id1"), out messageForUserOnOldMomVersionWithLicense))
      {
        StatusMessage = messageForUserOnOldMomVersionWithLicense;
        LicenseControlUtils.LogAndStore(LogLevel.Warning, messageForUserOnOldMomVersionWithLicense, m_activationLog, !noLicenseWarningLogs);
        LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getStatus(), m_activationLog, true);
        if(!string.IsNullOrEmpty(agx.Runtime.instance().getExtendedStatus()))
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, agx.Runtime.instance().getExtendedStatus(), m_activationLog, !noLicenseWarningLogs);
        }
        return false; // Does not accept the license
      }

      if(licenseStoredInSettings)
      {
        LicenseControlUtils.LogAndStore(LogLevel.Info, "LaaS license is initiated", m_activationLog, !noLicenseWarningLogs);
      }

      // Returns false when a refreshed license could not be stored, even though the runtime
      // accepted it.
      return licenseStoredInSettings;
    }

    /// <summary>
    /// Logs unconditionally, forces a refresh of the registry-stored license with warning logs
    /// enabled, and also requires IsBasicEnabled, which is true only for a valid license at
    /// Creative level or higher.
    /// </summary>
    public bool Refresh()
    {
      LicenseControlUtils.LogAndStore(LogLevel.Info, "Refresh LaaS license", m_activationLog, true);
      return Init((string)null, false, true) && IsBasicEnabled;
    }

    /// <summary>
    /// Reads LicenseID from the runtime and returns 0 when it is empty. A non-numeric value logs a
    /// warning and also yields 0, because TryParse sets its out value to 0 on failure; for example,
    /// "A12" gives 0.
    /// </summary>
    public static int LicenseId()
    {
      string license_id_str = agx.Runtime.instance().readValue("LicenseID");

      if(string.IsNullOrEmpty(license_id_str))
        return 0;

      if(!int.TryParse(license_id_str, out int license_id))
      {
        Logger.Warning(null, "Can't read license id number from license id in encrypted license. LicenseID is " + license_id_str);
      }

      return license_id;
    }

    /// <summary>
    /// Activates through the runtime with the id and password, then sets success and StatusMessage.
    /// It returns the runtime's encrypted license text and also stores it in LicenseKey, reading it
    /// even when activation failed. Nothing is written to the registry here; StoreLicenseKey does
    /// that.
    /// </summary>
    internal string TryActivate(int licenseId, string activationPassword, bool noLicenseWarningLogs, out bool success)
    {
      LicenseControlUtils.LogAndStore(LogLevel.Info, "Activate LaaS license", m_activationLog, !noLicenseWarningLogs);
      success = agx.Runtime.instance().activateAgxLicense(licenseId, activationPassword);
      if(success)
      {
        StatusMessage = "";
      }
      else
      {
        StatusMessage = agx.Runtime.instance().getStatus();
        LicenseControlUtils.LogAndStore(LogLevel.Warning, StatusMessage, m_activationLog, !noLicenseWarningLogs);
        LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getStatus(), m_activationLog, true);
        if(!string.IsNullOrEmpty(agx.Runtime.instance().getExtendedStatus()))
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, agx.Runtime.instance().getExtendedStatus(), m_activationLog, !noLicenseWarningLogs);
        }
      }
      // For a developer license, a missing particle or cable module only produces a warning here.
      // The tier and cable properties read those modules directly.
      if(IsDeveloperEnabled && !noLicenseWarningLogs)
      {
        bool hasParticles = agx.Runtime.instance().isModuleEnabled("AgX-Particles");
        bool hasCable = agx.Runtime.instance().isModuleEnabled("AgX-Cable");
        if(!hasParticles)
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, "DraneMex license: Developer license found, but without AgX-Particles.", m_activationLog, !noLicenseWarningLogs);
        }
        if(!hasCable)
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, "DraneMex license: Developer license found, but without AgX-Cable, disabling cable support.", m_activationLog, !noLicenseWarningLogs);
        }
      }
      LicenseKey = agx.Runtime.instance().readEncryptedLicense();
      return LicenseKey;
    }

    /// <summary>
    /// A floating license is released by closing the network session, and the stored folder path is
    /// kept so the next Init can reopen it. Any other license is deactivated in the runtime, and
    /// only on success is the stored key deleted, after which LoadLicense and LicenseExist find
    /// nothing.
    /// </summary>
    public bool Deactivate()
    {
      LicenseControlUtils.LogAndStore(LogLevel.Info, "Deactivating LaaS license", m_activationLog, true);

      if(IsFloating)
      {
        bool success = agx.Runtime.instance().closeNetworkSession();
        LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getStatus(), m_activationLog, true);
        if(!string.IsNullOrEmpty(agx.Runtime.instance().getExtendedStatus()))
        {
          LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getExtendedStatus(), m_activationLog, true);
        }

        if(success)
          return true;
        else
        {
          StatusMessage = agx.Runtime.instance().getStatus();
          return false;
        }
      }
      else
      {
        if(agx.Runtime.instance().deactivateAgxLicense())
        {
          LicenseControlUtils.LogAndStore(LogLevel.Spam, agx.Runtime.instance().getStatus(), m_activationLog, true);
          LicenseControlUtils.LogAndStore(LogLevel.Spam, agx.Runtime.instance().getExtendedStatus(), m_activationLog, true);

          RegistryUtils.DeleteRegistryValue(LICENSE_REGISTRY_KEY);

          return true;
        }
        else
        {
          LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getStatus(), m_activationLog, true);
          LicenseControlUtils.LogAndStore(LogLevel.Info, agx.Runtime.instance().getExtendedStatus(), m_activationLog, true);
          StatusMessage = agx.Runtime.instance().getStatus();
          return false;
        }
      }
    }

    /// <summary>
    /// Writes the key to the registry. On success it also sets StatusMessage to the activated text
    /// formatted with the current time and a newline. LicenseKey is not changed here.
    /// </summary>
    public bool StoreLicenseKey(string licenseKey)
    {
      if(!RegistryUtils.SetRegistryValue(LICENSE_REGISTRY_KEY, licenseKey))
      {
        LicenseControlUtils.LogAndStore(LogLevel.Warning, "Falied to store LaaS license to registry.", m_activationLog, true);
        return false;
      }

      StatusMessage = string.Format(Properties.Resources.LicenseActivatedText, DateTime.Now, Environment.NewLine);
      return true; // Accepted!
    }

    /// <summary>
    /// Unlike Deactivate, this only deletes the stored key and makes no runtime call.
    /// </summary>
    public void RemoveLicenseKey()
    {
      RegistryUtils.DeleteRegistryValue(LICENSE_REGISTRY_KEY);
    }


    /// <summary>
    /// Returns the floating folder path, or an empty string, and never null. The second migration
    /// helper is tried only when the first yields nothing. The as cast turns a non-string registry
    /// value into null, which the final ?? maps to an empty string.
    /// </summary>
    static public string LoadFloatingLicensePath()
    {
      string floatingLicensePath = "";

      object result = RegistryUtils.GetAndMigrateRegistryValue_32_to_64(FLOATING_LICENSE_PATH_REGISTRY_KEY);
      if(result != null)
      {
        floatingLicensePath = result as string;
      }

      if(string.IsNullOrEmpty(floatingLicensePath))
      {
        result = RegistryUtils.GetAndMigrateRegistryValue_Dynamics_to_Momentum(FLOATING_LICENSE_PATH_REGISTRY_KEY);
        if(result != null)
          floatingLicensePath = result as string;
      }

      return floatingLicensePath ?? "";
    }

    /// <summary>
    /// Refuses a folder that lacks floating.lfx, so a path is saved only if the file existed at
    /// that moment. Returns the result of the registry write.
    /// </summary>
    static public bool SaveFloatingLicensePath(string floatingLicensePath)
    {
      string licenseFile = Path.Combine(floatingLicensePath, "floating.lfx");
      if(!File.Exists(licenseFile))
        return false;

      return RegistryUtils.SetRegistryValue(FLOATING_LICENSE_PATH_REGISTRY_KEY, floatingLicensePath);
    }

    static public bool RemoveFloatingLicensePath()
    {
      return RegistryUtils.DeleteRegistryValue(FLOATING_LICENSE_PATH_REGISTRY_KEY);
    }

    /// <summary>
    /// Returns true when a floating session is usable: either the runtime already reports a
    /// floating license, or a new session opens on floating.lfx. An empty stored path returns false
    /// without logging, so setups with no floating path go on to the key branch of Init without a
    /// warning.
    /// </summary>
    private bool TryOpenFloatingLicense(bool noLicenseWarningLogs)
    {
      string floatingPath = LicenseControlLaaS.LoadFloatingLicensePath();
      if(string.IsNullOrEmpty(floatingPath))
        return false;

      string floatingLicenseFile = Path.Combine(floatingPath, "floating.lfx");
      if(!File.Exists(floatingLicenseFile))
      {
        LicenseControlUtils.LogAndStore(LogLevel.Warning, "Floating license file (floating.lfx) not found: " + floatingPath, m_activationLog, !noLicenseWarningLogs);
        return false;
      }

      LicenseControlUtils.LogAndStore(LogLevel.Info, "Floating license file (floating.lfx): " + floatingPath, m_activationLog, !noLicenseWarningLogs);
      // An existing floating session is reused instead of reopened, for example on a second Init
      // reached through Refresh.
      if(agx.Runtime.instance().isFloatingLicense())
      {
        LicenseControlUtils.LogAndStore(LogLevel.Info, "LaaS floating license session using file: " + floatingPath, m_activationLog, !noLicenseWarningLogs);
        return true;
      }

      // Open a floating license session.
      if(!agx.Runtime.instance().openNetworkSession(floatingLicenseFile))
      {// Check license status.
        // On failure the file text is still queried, so EndDate, User and Contact are filled even
        // though no session was opened.
        var license_info = agx.Runtime.instance().queryLicenseInformation(File.ReadAllText(floatingLicenseFile));
        EndDate = license_info.endDate;
        User = license_info.user;
        Contact = license_info.contact;
        // One specific status code gets a fixed expiry message; any other status is shown as the
        // runtime gives it.
        if(agx.Runtime.instance().getStatus().Contains("5019/200"))
        {
          StatusMessage = "Floating license have expired";
        }
        else
        {
          StatusMessage = agx.Runtime.instance().getStatus();
        }

        string numTotalSeats = agx.Runtime.instance().readValue("NumTotalSeats");
        string availableSeats = agx.Runtime.instance().readValue("AvailableSeats");
        // Seat counts are appended only when the runtime reported a total, for example "Seats
        // available 0 of 5."
        if(!string.IsNullOrWhiteSpace(numTotalSeats))
        {
          StatusMessage += "\nSeats available " + availableSeats + " of " + numTotalSeats;
        }

        LicenseControlUtils.LogAndStore(LogLevel.Warning, StatusMessage, m_activationLog, !noLicenseWarningLogs);
        if(!string.IsNullOrEmpty(agx.Runtime.instance().getExtendedStatus()))
        {
          LicenseControlUtils.LogAndStore(LogLevel.Warning, agx.Runtime.instance().getExtendedStatus(), m_activationLog, !noLicenseWarningLogs);
        }
        return false;
      }

      LicenseControlUtils.LogAndStore(LogLevel.Info, "Opened LaaS floating license session using file: " + floatingPath, m_activationLog, !noLicenseWarningLogs);
      return true;
    }


    /// <summary>
    /// Returns the stored encrypted key, or an empty string when both migration sources give
    /// nothing. The second source is tried only when the first yields an empty result.
    /// </summary>
    static string LoadLicense()
    {
      string license = "";

      var license_obj = RegistryUtils.GetAndMigrateRegistryValue_32_to_64(LICENSE_REGISTRY_KEY);
      if(license_obj != null)
        license = (string)license_obj;

      if(license.Length == 0)
      {
        license_obj = RegistryUtils.GetAndMigrateRegistryValue_Dynamics_to_Momentum(LICENSE_REGISTRY_KEY);
        if(license_obj != null)
          license = (string)license_obj;
      }

      return license;
    }

    #endregion LICENSE_CONTROL


    #region READ_LICENSE_STATUS

    /// <summary>
    /// Only checks that a key string is stored; it neither loads nor validates that key. A floating
    /// setup with no stored key gives false.
    /// </summary>
    public bool LicenseExist
    {
      get
      {
        return !String.IsNullOrEmpty(LoadLicense());
      }
    }

    /// <summary>
    /// Builds the display name. It starts with a base text chosen by IsBasicEnabled, then adds only
    /// the highest tier, checked in the order Developer, Unlimited, Pro, Creative, because higher
    /// tiers also satisfy the lower flags. Academic and floating suffixes follow. For example, a
    /// valid Pro floating license with 3 of 10 seats free gives the product text, the Pro label and
    /// " Floating License (available 3 of 10)".
    /// </summary>
    public string Name
    {
      get
      {
        var name = "";
        if(IsBasicEnabled)
        {
          name = Properties.Resources.DynamicsForSpaceClaimText;
        }
        else
        {
          name = Properties.Resources.InvalidText;
        }

        if(IsDeveloperEnabled)
        {
          name += " Developer";
        }
        else if(IsUnlimitedEnabled)
        {
          name += " " + Properties.Resources.LicenseUnlimitedLabel;
        }
        else if(IsProEnabled)
        {
          name += " " + Properties.Resources.LicenseProLabel;
        }
        else if(IsCreativeEnabled)
        {
          name += " " + Properties.Resources.LicenseCreativeLabel;
        }

        if(IsAcademic)
        {
          name += " " + Properties.Resources.LicenseAcademicLabel;
        }

        if(IsFloating)
        {
          string numTotalSeats = agx.Runtime.instance().readValue("NumTotalSeats");
          string availableSeats = agx.Runtime.instance().readValue("AvailableSeats");
          name += " Floating License (available " + availableSeats + " of " + numTotalSeats + ")";
        }

        return name;
      }
    }

    public string LicenseLog
    { get { return string.Join("\n", m_activationLog); } }
    
    /// <summary>
    /// The latest user-facing result text. It is set by Init, TryActivate, Deactivate,
    /// StoreLicenseKey and TryOpenFloatingLicense.
    /// </summary>
    public string StatusMessage { get; private set; }
    public string EndDate { get; private set; }
    public string User { get; private set; }
    public string Contact { get; private set; }
    public string LicenseKey { get; private set; }
    /// <summary>
    /// Valid when the runtime reports validity, the base module is present and the Id1 version
    /// check passes; the version message is discarded here. Every tier flag starts from this, so
    /// each read repeats these runtime queries.
    /// </summary>
    public bool IsValidLicense
    {
      get
      {
        bool isValid = agx.Runtime.instance().isValid() && HaveBasicModules();
        if(isValid)
        {
          string messageForUserOnOldMomVersion;
          isValid = LicenseControlUtils.CheckLicenseVersion(agx.Runtime.instance().readValue("Id1"), out messageForUserOnOldMomVersion);
        }

        return isValid;
      }
    }

    public bool IsFloating
    {
      get
      {
        return agx.Runtime.instance().isFloatingLicense();
      }
    }

    /// <summary>
    /// Creative holds either through its own module plus the base module, or whenever Pro holds,
    /// and Pro in turn includes Unlimited.
    /// </summary>
    public bool IsCreativeEnabled
    {
      get
      {
        bool isCreative = IsValidLicense && (agx.Runtime.instance().isModuleEnabled("MomentumCreative") && HaveBasicModules() || IsProEnabled);
        return isCreative;
      }
    }

    /// <summary>
    /// Pro requires a Pro module, the particle and granular modules, and at least one limit key
    /// below int.MaxValue. For example, an active-particles key of "100000" makes isLicenseLimited
    /// true. A Pro module with no limits is logged as inconsistent and counts as Pro only if
    /// Unlimited holds.
    /// </summary>
    public bool IsProEnabled
    {
      get
      {
        if(IsValidLicense)
        {
          bool isPro = agx.Runtime.instance().isModuleEnabled("DynamicsPro") || agx.Runtime.instance().isModuleEnabled("MomentumPro");
          bool haveGranularModule = HaveParticleAndGranularModules();
          bool isLicenseLimited = !HaveUnlimitedParticles();

          if(isPro && !haveGranularModule)
          {
            LicenseControlUtils.LogAndStore(LogLevel.Warning, "Incorrect license. The license is a pro license without AGX particle modules.", m_activationLog, true);
          }

          if(isPro && !isLicenseLimited)
          {
            LicenseControlUtils.LogAndStore(LogLevel.Warning, "Incorrect license. The license is a pro license but without particle limitations.", m_activationLog, true);
          }

          return isPro && haveGranularModule && isLicenseLimited && HaveBasicModules() || IsUnlimitedEnabled;
        }

        return false;
      }
    }

    /// <summary>
    /// Unlimited holds for the developer module on its own, or for the granular or unlimited module
    /// only when all four limits are int.MaxValue; the base module is required in every case. A
    /// license that has unlimited particles but none of these modules is logged as inconsistent.
    /// </summary>
    public bool IsUnlimitedEnabled
    {
      get
      {
        if(IsValidLicense)
        {
          bool isDeveloper = agx.Runtime.instance().isModuleEnabled("DynamicsDeveloper");
          bool isGranular = (agx.Runtime.instance().isModuleEnabled("DynamicsGranular") && HaveParticleAndGranularModules());
          bool isMomUnlimited = agx.Runtime.instance().isModuleEnabled("MomentumUnlimited");
          bool hasUnlimitedParticles = HaveUnlimitedParticles();

          bool isGranularUnlimited = isDeveloper || (isGranular && hasUnlimitedParticles) || (isMomUnlimited && hasUnlimitedParticles);
          if(!isGranularUnlimited && hasUnlimitedParticles)
          {
            LicenseControlUtils.LogAndStore(LogLevel.Warning, "Incorrect license. " +
              " The license is a unlimited license without particles.", m_activationLog, true);
          }
          return isGranularUnlimited && HaveBasicModules();
        }

        return false;
      }
    }

    /// <summary>
    /// Logs a warning on every call where the base module is missing, so repeated flag reads on
    /// such a license add repeated log lines.
    /// </summary>
    bool HaveBasicModules()
    {
      bool hasAgxModule = agx.Runtime.instance().isModuleEnabled("AgX");
      if(!hasAgxModule)
      {
        LicenseControlUtils.LogAndStore(LogLevel.Warning, "Incorrect license. The license is missing the AGX module.", m_activationLog, true);
      }
      return hasAgxModule;
    }

    /// <summary>
    /// True only when the particle and granular modules are present and all four limit getters
    /// return int.MaxValue. A missing limit key counts as unlimited.
    /// </summary>
    bool HaveUnlimitedParticles()
    {
      bool haveGranularModule = HaveParticleAndGranularModules();

      return (MaxNrGranularNssEmitted == int.MaxValue &&
              MaxNrGranularNssInScene == int.MaxValue &&
              MaxNrGranularParticlesEmitted == int.MaxValue &&
              MaxNrGranularParticlesInScene == int.MaxValue
              && haveGranularModule);
    }

    static bool HaveParticleAndGranularModules()
    {
      return agx.Runtime.instance().isModuleEnabled("AgX-Particles") && agx.Runtime.instance().isModuleEnabled("AgX-Granular");
    }

    /// <summary>
    /// Means Creative or higher. IsValidLicense is checked again inside IsCreativeEnabled.
    /// </summary>
    public bool IsBasicEnabled
    {
      get
      {
        bool isBasic = IsValidLicense && IsCreativeEnabled;
        return isBasic;
      }
    }

    /// <summary>
    /// Depends only on validity and the developer module. It does not require the particle or cable
    /// modules, which TryActivate only warns about.
    /// </summary>
    public bool IsDeveloperEnabled
    {
      get
      {
        bool isDeveloper = IsValidLicense && agx.Runtime.instance().isModuleEnabled("DynamicsDeveloper");
        return isDeveloper;
      }
    }

    public bool IsCableSupportEnabled
    {
      get
      {
        // Cable support depends only on validity and its own module, with no tier requirement.
        bool isCableSupport = IsValidLicense && agx.Runtime.instance().isModuleEnabled("AgX-Cable");
        return isCableSupport;
      }
    }

    /// <summary>
    /// Fixed value that does not depend on the license, just like IsExportPathSupportEnabled below.
    /// </summary>
    public bool IsGamePadSupportEnabled
    {
      get
      {
        return false;
      }
    }

    public bool IsExportPathSupportEnabled
    {
      get
      {
        return true;
      }
    }


    public bool IsGranularEnabled
    {
      get
      {
        if(!IsValidLicense)
        {
          return false;
        }

        // Needs either the granular module or both particle modules, and in addition a license at
        // Creative level or higher.
        bool isGranular = (agx.Runtime.instance().isModuleEnabled("DynamicsGranular") || HaveParticleAndGranularModules());
        return isGranular && IsCreativeEnabled;
      }
    }

    public bool IsAcademic
    {
      get
      {
        if(!IsValidLicense)
        {
          return false;
        }

        // Academic is a suffix on the name, not a tier, and it also requires Creative or higher.
        bool isAcademic = agx.Runtime.instance().isModuleEnabled("MomentumAcademic");
        return isAcademic && IsCreativeEnabled;
      }
    }

    /// <summary>
    /// Runtime license keys for the four granular limits read by the Max getters below.
    /// </summary>
    static string LICENSE_PARAMETER_MAX_ACTIVE_PARTICLES = "AgX-Granular-Max-Active-Particles";
    static string LICENSE_PARAMETER_MAX_EMITTED_PARTICLES = "AgX-Granular-Max-Emitted-Particles";
    static string LICENSE_PARAMETER_MAX_ACTIVE_NSS = "AgX-Granular-Max-Active-Nss";
    static string LICENSE_PARAMETER_MAX_EMITTED_NSS = "AgX-Granular-Max-Emitted-Nss";

    /// <summary>
    /// A missing key means no limit and returns int.MaxValue. A present but non-numeric value is
    /// logged and also returns int.MaxValue, so a malformed limit counts as unlimited. For example,
    /// "5000" returns 5000, while "abc" logs a warning and returns int.MaxValue.
    /// </summary>
    public int MaxNrGranularParticlesEmitted
    {
      get
      {
        if(agx.Runtime.instance().hasKey(LICENSE_PARAMETER_MAX_EMITTED_PARTICLES))
        {
          if(int.TryParse(agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_EMITTED_PARTICLES), out int value))
            return value;

          LicenseControlUtils.LogAndStore(LogLevel.Warning, "Can't convert the key " + LICENSE_PARAMETER_MAX_EMITTED_PARTICLES + " to an integer. Cant parse '"
            + agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_EMITTED_PARTICLES) + "'", m_activationLog, true);
        }
        return int.MaxValue;

      }
    }

    /// <summary>
    /// Same rules as MaxNrGranularParticlesEmitted, applied to the active-particles key.
    /// </summary>
    public int MaxNrGranularParticlesInScene
    {
      get
      {
        if(agx.Runtime.instance().hasKey(LICENSE_PARAMETER_MAX_ACTIVE_PARTICLES))
        {
          if(int.TryParse(agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_ACTIVE_PARTICLES), out int value))
            return value;

          LicenseControlUtils.LogAndStore(LogLevel.Warning, "Can't convert the key " + LICENSE_PARAMETER_MAX_ACTIVE_PARTICLES + " to an integer. Cant parse '"
            + agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_ACTIVE_PARTICLES) + "'", m_activationLog, true);
        }
        return int.MaxValue;

      }
    }

    /// <summary>
    /// Same rules as MaxNrGranularParticlesEmitted, applied to the emitted Nss key.
    /// </summary>
    public int MaxNrGranularNssEmitted
    {
      get
      {
        if(agx.Runtime.instance().hasKey(LICENSE_PARAMETER_MAX_EMITTED_NSS))
        {
          if(int.TryParse(agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_EMITTED_NSS), out int value))
            return value;

          LicenseControlUtils.LogAndStore(LogLevel.Warning, "Can't convert the key " + LICENSE_PARAMETER_MAX_EMITTED_NSS + " to an integer. Cant parse '"
            + agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_EMITTED_NSS) + "'", m_activationLog, true);
        }
        return int.MaxValue;

      }
    }

    /// <summary>
    /// Same rules as MaxNrGranularParticlesEmitted, applied to the active Nss key.
    /// </summary>
    public int MaxNrGranularNssInScene
    {
      get
      {
        if(agx.Runtime.instance().hasKey(LICENSE_PARAMETER_MAX_ACTIVE_NSS))
        {
          if(int.TryParse(agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_ACTIVE_NSS), out int value))
            return value;

          LicenseControlUtils.LogAndStore(LogLevel.Warning, "Can't convert the key " + LICENSE_PARAMETER_MAX_ACTIVE_NSS + " to an integer. Cant parse '"
            + agx.Runtime.instance().readValue(LICENSE_PARAMETER_MAX_ACTIVE_NSS) + "'", m_activationLog, true);
        }
        return int.MaxValue;

      }
    }
    #endregion READ_LICENSE_STATUS

  }
}
