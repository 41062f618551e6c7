using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SelsaTo
{
    /// <summary>
    /// Prepares the environment of processes started by the plug-in.
    /// </summary>
    public static class ProcessUtils
    {
        //This method checks what python environment is to be used and makes changes to the provided
        // process start info and executable based on this
        public static void SetupEnv(ProcessStartInfo startInfo, string exename)
        {
            String source = "";

            String pluginPath = SelsaToPlugin.PluginPath;

            //Can use custom defined path or current default python environment
            if (!ApplicationValues.UseDefaultPythonEnvironment)
            {
                // The trailing ';' means the custom environment and "\lib" end up as separate
                // PYTHONPATH entries, not a "\lib" folder inside the custom environment.
                source = ApplicationValues.CustomPythonEnvironment + ";";
            }

            // With the default environment, source is empty, so the first entry is a bare "\lib".
            String pythonPath = source + @"\lib;" + pluginPath + @"\lib;";

            List<String> directories = new List<string>();
            if(SelsaToPlugin.PythonCustomScriptsPaths != "")
            {
                String[] paths = SelsaToPlugin.PythonCustomScriptsPaths.Split(';');
                directories.AddRange(paths);
            }

            // Add python custom path if other then empty
            foreach(String path in directories)
            {
                // Empty entries produced by the doubled ';' are left in place.
                pythonPath += ";" + path + ";";
            }
            
            // Set up envirovment variables
            startInfo.EnvironmentVariables["PYTHONPATH"] = pythonPath;

            //Fix executable and working directory
            String execpath = "";

            // Only an installed plug-in with a path set gets the extra paths and a rooted
            // executable; otherwise exename is resolved by normal lookup.
            if (SelsaToPlugin.PluginIsInstalled && pluginPath != null && pluginPath != "")
            {
                //Add path
                var path = ";" + source + ";" + pluginPath + ";" + pluginPath + @"\lib;" + pluginPath + @"\osgPlugins;" + pluginPath + @"\data;" + pluginPath + @"\data\cfg;";
                // PATH is replaced, not appended, so the child sees only the plug-in folders.
                startInfo.EnvironmentVariables["PATH"] = path;

                //Add variables as echo doesn't show them due to being formated as ${FOO}
                startInfo.EnvironmentVariables["AGX_PLUGIN_PATH"] += pluginPath + ";" + pluginPath + @"\plugins";
                startInfo.EnvironmentVariables["AGX_FILE_PATH"] += pluginPath + ";" + pluginPath + @"\data;" + pluginPath + @"\data\textures;" + pluginPath + @"\data\cfg";
                startInfo.EnvironmentVariables["AGX_DATA_DIR"] += pluginPath + @"\data";
                startInfo.EnvironmentVariables["OSG_FILE_PATH"] += pluginPath + ";" + pluginPath + @"\data;" + pluginPath + @"\data\textures;" + pluginPath + @"\data\models;" + pluginPath + @"\osgPlugins";

                execpath = pluginPath + @"\" + exename;
            }

            else
                execpath = exename;

            startInfo.FileName = execpath;

        }
    }
}
