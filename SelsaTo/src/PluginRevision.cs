namespace SelsaTo
{
    /// <summary>
    /// Build identification constants; values are kept as plain string literals.
    /// </summary>
    class PluginRevision
	{
		//* CHANGE THIS Revision LINE AFTER EVERY COMMIT *//
		public const string REVISION = "65a3a4c59";
		public const string BRANCH_NAME = "";
	}
}
