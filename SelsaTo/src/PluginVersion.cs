namespace SelsaTo
{
	/// <summary>
	/// Version parts are strings, so combining them concatenates rather than adds.
	/// </summary>
	class PluginVersion
    {
		//** CHANGE THIS SERIALIZATION WHENEVER YOU CHANGE SOMETHING IN THE
		//   PROPERTIES (WHICH WILL BE SAVED TO CLIENT'S DISK) **//
		// MAJOR RELEASE //
		public const string CURRENT_MAJOR = "2";
		public const string CURRENT_MINOR = "9";
		public const string CURRENT_BUILD = "5";
		public const string CURRENT_SERIALIZATION = "27";
    }
}
