namespace SelsaTo.Gui
{
    /// <summary>
    /// Facts about the application as a whole.
    /// </summary>
    public static class Main
    {
        /// <summary>
        /// Version of the physics SDK the add-in is built against. A licence names the version it
        /// is valid for, and LicenseControlUtils compares it with these numbers. The add-in is
        /// built against SDK 1.3, the version for which LicenseControlUtils also accepts 1.2
        /// licences.
        /// </summary>
        public static class Version
        {
            public const string MAJOR = "1";
            public const string MINOR = "3";
            public const string PATCH = "0";
        }
    }
}
