namespace SelsaTo
{
    /// <summary>
    /// One kind of licence check, LaaS or legacy. LicenseControl holds the active one and asks it
    /// what the user may do.
    /// </summary>
    public interface ILicenseControl
    {
        /// <summary>
        /// Reads and validates the licence; a null licence uses the stored one.
        /// </summary>
        bool Init(string license, bool noLicenseWarningLogs);

        /// <summary>
        /// Validates the licence again.
        /// </summary>
        bool Refresh();

        bool Deactivate();

        bool StoreLicenseKey(string licenseKey);

        bool IsValidLicense { get; }

        string LicenseLog { get; }

        string StatusMessage { get; }

        string Name { get; }

        string EndDate { get; }

        string User { get; }

        string Contact { get; }

        string LicenseKey { get; }

        bool IsFloating { get; }

        bool IsBasicEnabled { get; }

        bool IsDeveloperEnabled { get; }

        bool IsCableSupportEnabled { get; }

        bool IsGamePadSupportEnabled { get; }

        bool IsExportPathSupportEnabled { get; }

        bool IsGranularEnabled { get; }

        int MaxNrGranularParticlesEmitted { get; }

        int MaxNrGranularParticlesInScene { get; }

        int MaxNrGranularNssEmitted { get; }

        int MaxNrGranularNssInScene { get; }
    }

    /// <summary>
    /// The short forms of Init that LicenseControl calls on either licence kind.
    /// </summary>
    public static class LicenseControlExtensions
    {
        /// <summary>
        /// Init with warnings logged; without a licence the stored one is read again.
        /// </summary>
        public static bool Init(this ILicenseControl licenseControl, string license = null)
        {
            return licenseControl.Init(license, false);
        }
    }
}
