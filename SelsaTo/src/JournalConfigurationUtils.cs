using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelsaTo
{
	static class JournalConfigurationUtils
	{
		/// <summary>
		/// Get the default journal configuration, read from the AGX data file
		/// JournalConfigurations/SpaceClaim.json
		/// </summary>
		/// <returns></returns>
		public static JournalConfiguration GetDefaultSpaceClaimJournalConfiguration()
		{
			// If the default file cannot be read the path list is null, and Create then throws on
			// it.
			return JournalConfiguration.Create(GetDefaultJournalConfigPaths());

		}

        /// <summary>
        /// Check if the journal path should be skipped or not
        /// </summary>
        /// <param name="dataPath"> path that need to be checked</param>
        /// <returns> return true if path should be skiped</returns>
        public static bool PathShouldBeSkipped(string dataPath)
        {
            List<string> pathToSkip = new List<string>()
            {
                "RigidBody.linearAcceleration",
                "RigidBody.angularAcceleration",
                "ConstraintData",
                "GeometryContact.",
                "ParticleGeometryContact.",
                "ParticlePairContact.",
                "ContactPoint"
            };

            // This is substring matching, so "ConstraintData" also drops any path that merely
            // contains it.
            return pathToSkip.Any(p => dataPath.Contains(p));
        }

        /// <summary>
        /// Create a full journal configuration from the default paths, leaving out all paths that
        /// `JournalConfigurationUtils.PathShouldBeSkipped` filters.
        /// </summary>
        /// <returns> Journal configaration object</returns>
        public static JournalConfiguration CreateFullJournalConfiguration()
		{
			// Unlike SkipPathsForNewDocument, this filter also drops accelerations and
			// ConstraintData.
			JournalConfiguration jConfig = JournalConfiguration.Create();
            var pathIterator = GetDefaultJournalConfigPaths();
            foreach (var pathString in pathIterator)
            {
                        if (!PathShouldBeSkipped(pathString))
                        {
                            jConfig.AddDataPath(pathString);
                        }
            }
			return jConfig;
		}

        /// <summary>
        /// Returns the full default paths that match contact names; Contains with no trailing dot
        /// also matches the particle contact names, and all of them are kept exactly so callers can
        /// compare them by equality.
        /// </summary>
        public static List<string> SkipPathsForNewDocument()
        {
            List<string> pathToSkip = new List<string>();
            foreach (var pathString in GetDefaultJournalConfigPaths())
            {
                // skip the default list of contact journal data paths.
                // AGX has a tendency to crash on them for some reason.
                if (pathString.Contains("ContactPoint") ||
                    pathString.Contains("GeometryContact") ||
                    pathString.Contains("ParticlePairContact") ||
                    pathString.Contains("ParticleGeometryContact"))
                {
                    pathToSkip.Add(pathString);
                }
            }

            return pathToSkip;
        }

        /// <summary>
        /// Create a new document journal configuration. This jurnal configuration will skip the journal paths in the function 
        /// `JournalConfigurationUtils.SkipPathsForNewDocument`. Those paths in this functions cashes SpaceClaim if they are present
        /// at start of the simulation.
        /// </summary>
        /// <returns>Journal configaration object</returns>
        public static JournalConfiguration CreateNewDocumentJournalConfiguration()
        {
            JournalConfiguration jConfig = JournalConfiguration.Create();
            var skipableJounalPaths = SkipPathsForNewDocument();
            // Filters the already-filtered full configuration, so both skip rules apply here.
            foreach (var pathString in CreateFullJournalConfiguration().GetStringList())
            {
                if (!skipableJounalPaths.Contains(pathString))
                    jConfig.AddDataPath(pathString);
            }            
            return jConfig;
        }

		/// <summary>
		/// Get the journal configuration stored for a given controller.
		/// </summary>
		/// <param name="controller"></param>
		/// <returns></returns>
		public static JournalConfiguration GetConfigurationFromController(SimulationController controller)
		{
			// A stored string that is empty gives an empty configuration.
			return GetJournalConfigFromSimWrapper(StructureUtils.LoadSimulationWrapper(controller.Document));
		}

		/// <summary>
		/// Store the journal configuration into the simulation wrapper of the controller's document
		/// </summary>
		/// <param name="controller">The controller to store to</param>
		public static void StoreConfigurationInController(SimulationController controller, JournalConfiguration config)
		{
			SimulationWrapper simWrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
			// The paths are stored as one string joined by ';', which Create(string) splits again
			// when it is loaded.
			String jsonConfigString = config.ToCompressedString();
			simWrapper.ExternalSimulationJournalConfig = jsonConfigString;
		}
        
		/// <summary>
		/// Each rule only fires when its bare parent path is present exactly as a path, and the
		/// HasDataPath checks stop entries from being added twice. A null default list throws here.
		/// </summary>
		public static void AugmentJournalConfiguration(JournalConfiguration config)
		{
            // Add default parameters here
            IList<string> defaultConfigList = GetDefaultJournalConfigPaths();
            foreach (string elem in defaultConfigList)
            {
                // Add Particle Geometry Contact if Particle contacrs is used!
                if (config.HasDataPath("ParticleGeometryContact") && elem.Contains("ParticleGeometryContact.") && !config.HasDataPath(elem))
                {
                    config.AddDataPath(elem);
                }

                // Add support for new ParticlePair contact data
                if (config.HasDataPath("ParticlePairContact") && elem.Contains("ParticlePairContact.") && !config.HasDataPath(elem))
                {
                    config.AddDataPath(elem);
                }

                // Add all ContactPoint and GeometryContact parameters if GeometryContact is present
                if (config.HasDataPath("GeometryContact"))
                {
                    if (elem.Contains("ContactPoint") && !config.HasDataPath(elem))
                    {
                        config.AddDataPath(elem);
                    }

                    // Contains also matches "ParticleGeometryContact" paths, so those get added
                    // under this rule as well.
                    if (elem.Contains("GeometryContact") && !config.HasDataPath(elem))
                    {
                        config.AddDataPath(elem);
                    }
                }

            }

            return;
        }



		/// <summary>
		/// Creates a file from a given journal configuration
		/// </summary>
		/// <param name="path">The path including the filename to be created/overwritten</param>
		/// <param name="config">The journal configuration to create a json string from</param>
		/// <returns></returns>
		public static bool CreateFileFromJournalConfiguration(string path, JournalConfiguration config)
		{
			// The work is done on a copy, so removing Material and augmenting never change the
			// caller's configuration.
			JournalConfiguration writeConfig = JournalConfiguration.Create(config);

			// Ensure that no material data is sampled by default unless uset has explicitly selected it
			writeConfig.RemoveDataPath("Material");
            JournalConfigurationUtils.AugmentJournalConfiguration(writeConfig);
			return writeConfig.writeFile(path);

		}

		/// <summary>
		/// Helper to get the default journal configuration filename based on the active document 
		/// </summary>
		/// <param name="document">The document to get the filename from</param>
		/// <returns>The filename on the format journalConfig.json</returns>
		public static string GetDefaultJournalConfigurationFilePath(Document document)
		{
			// A saved document gets the file placed in the directory of the document.
			if (document.Path != "")
			{
				return Path.Combine(Path.GetDirectoryName(document.Path), "journalConfig.json");
			}

			// Ignore empty paths, use temp instead since they could be documents that have not been saved yet (closing the documents will remove these plot configuration files from disk)
			return Path.GetTempPath() + Path.DirectorySeparatorChar + "journalConfig.json";
		}

        public static IList<string> GetDefaultJournalConfigPaths()
        {
            try
            {
                // The file is looked up through the AGX file path list, not a fixed location.
                using (StreamReader file = new StreamReader(agxIO.Environment.instance().getFilePath().find("JournalConfigurations/SpaceClaim.json")))

                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    // The casts throw if the root is not an object or "DataPaths" is not an array;
                    // the catch then logs and the method returns null.
                    JObject journalConfigOBJ = (JObject)JToken.ReadFrom(reader);
                    JArray jArray =(JArray) journalConfigOBJ["DataPaths"];
                    IList<string> defaultConfigPaths = new List<string>();
                    foreach (JToken DataPath in jArray)
                    {
                        // Entries that are not strings, such as objects, are silently left out.
                        if (DataPath.Type == JTokenType.String)
                        {
                            defaultConfigPaths.Add(DataPath.ToString());
                        }
                    }

                    return defaultConfigPaths;
                }
            }
            catch (Exception exc)
            {

                Logger.Warning(null, "Could not read default json journal config file `SpaceClaim.json`: " + exc.Message);

            }
            // Null is the failure signal; callers that loop over the result must handle it.
            return null;
        }

		/// <summary>
		/// Get the journal configuration from a given wrapper
		/// </summary>
		/// <param name="simWrapper"></param>
		/// <returns></returns>
		private static JournalConfiguration GetJournalConfigFromSimWrapper(SimulationWrapper simWrapper)
		{
			return JournalConfiguration.Create(simWrapper.ExternalSimulationJournalConfig);
		}
	}

    /// <summary>
    /// Struct for handling the configuration of the journaling plugin
    /// </summary>
    class JournalConfiguration
    {
        /// <summary>
        /// Paths are unique by exact string match; the AddDataPath overloads enforce this.
        /// </summary>
        private List<DataPath> m_dataPathList = null;

        private JournalConfiguration()
        {
            m_dataPathList = new List<DataPath>();
        }
        
        /// <summary>
        /// Creates blank journal configuration
        /// </summary>
        /// <returns></returns>
        public static JournalConfiguration Create()
        {
            JournalConfiguration result = new JournalConfiguration();
            return result;
        }

        /// <summary>
        /// Creates a journal config from a list of paths
        /// </summary>
        /// <param name="configPaths"></param>
        /// <returns></returns>
        public static JournalConfiguration Create(IList<string> configPaths)
        {
            JournalConfiguration config = new JournalConfiguration();

            foreach (var path in configPaths)
            {
                config.AddDataPath(path);
            }
            return config;
        }
		
        public static JournalConfiguration Create(String compressedJournalString)
        {
            JournalConfiguration journalConfig = new JournalConfiguration();

            // Only the empty string is treated as blank; a null string throws on Split, and a
            // string such as "a;;b" adds an empty path.
            if (compressedJournalString != "")
            {
                List<String> TEST = compressedJournalString.Split(';').ToList<String>();

                TEST.ForEach(x => journalConfig.AddDataPath(x));
            }

            return journalConfig;
        }

		/// <summary>
		/// Create a journal configuration copy of the supplied configuration
		/// </summary>
		/// <param name="config"></param>
		/// <returns></returns>
		public static JournalConfiguration Create(JournalConfiguration config)
		{
			JournalConfiguration result = new JournalConfiguration();

			foreach (var path in config.m_dataPathList)
			{
				// New DataPath objects are created, so the copy shares no entries with the source.
				result.AddDataPath(path);
			}

			return result;
		}

        public bool AddDataPath(string path)
        {
            if (!m_dataPathList.Any(x => x.Path == path))
            {
                DataPath newDataPath =  DataPath.Create(path);

                m_dataPathList.Add(newDataPath);

                return true;
            }

            return false;
        }

        public bool AddDataPath(DataPath path)
        {
            if (!m_dataPathList.Any(x => x.Path == path.Path))
            {
                m_dataPathList.Add(DataPath.Create(path.Path));

                return true;
            }

            return false;
        }

        public void RemoveDataPath(string path)
        {
            m_dataPathList.RemoveAll(x => x.Path == path);
        }

        public string ToJSON()
        {

			// Paths are sorted so the written file is stable whatever order they were added in.
			List<DataPath> orderedDataPaths = m_dataPathList.OrderBy(item => item.Path).ToList();

			string jsonOutput = "{" + System.Environment.NewLine
									+ "\t\"DataPaths\":" + System.Environment.NewLine
									+ "\t[" + System.Environment.NewLine;
			string jsonEndput = "\t]" + System.Environment.NewLine
									+ "}";
			string dataPathsString = "";

            for (int i = 0; i < orderedDataPaths.Count; i++)
            {

                dataPathsString += "\t\t\"" + orderedDataPaths[i].Path + "\"";

                // There is no comma after the last sorted path; the constraint lines after the
                // loop begin with their own comma.
                if (i < orderedDataPaths.Count-1)
                {
                    dataPathsString += ",";
                }
                dataPathsString += System.Environment.NewLine;

            }

            // These constraint entries are always written, even though ConstraintData is filtered
            // out of the full configuration.
            dataPathsString += ",\"ConstraintData\"," + System.Environment.NewLine;
            dataPathsString += "{ \"path\": \"ConstraintForces\", \"recursive\": true }" +
                              System.Environment.NewLine;

            return jsonOutput + dataPathsString + jsonEndput;
        }
		
		public string ToCompressedString()
        {

            string outputString = "";

            // The separator is ';', so a path that itself contains ';' comes back split into two
            // when it is loaded.
            for (int i = 0; i < m_dataPathList.Count; i++)
            {
                outputString += m_dataPathList[i].Path;

                if (i < m_dataPathList.Count - 1)
                {
                    outputString += ";";
                }

            }
           return outputString;
        }


        public List<String> GetStringList()
        {
            return m_dataPathList.Select(x => x.Path).ToList();
        }
		
		public bool ValidateAgainstController(SimulationController controller)
		{
			agxSDK.Simulation simulation = controller.Simulation;

			foreach (var path in m_dataPathList)
			{
				if (!PathIsValid(path.Path, simulation))
				{
					return false;
				}
			}

			return true;

		}
		/// <summary>
		/// Always returns true, so ValidateAgainstController currently accepts every configuration.
		/// </summary>
		private bool PathIsValid(string path, agxSDK.Simulation simulation)
		{
			return true;
		}

		public bool IsEmpty()
		{
			return m_dataPathList.Count <= 0;
		}

		public bool HasDataPath(string path)
		{
			return m_dataPathList.Any(x => x.Path == path);
		}

		public bool writeFile(string path)
		{
			string jsonString = ToJSON();
			// StreamWriter overwrites any existing file, and exceptions from it propagate to the
			// caller.
			using (StreamWriter streamWriter = new StreamWriter(path))
			{
				streamWriter.Write(jsonString);
			}

			if (File.Exists(path))
			{
				return true;
			}
			return false;
		}

    }
    

    class DataPath
    {
        private string m_path = null;

        private DataPath(string path)
        {
            m_path = path;
        }

        public static DataPath Create(string path)
        {
            return new DataPath(path);
        }

        public string Path
        {
            get { return m_path; }
        }

    }
}
