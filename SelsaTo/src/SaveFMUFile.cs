/*
 * Static helpers for the FMU save. Each step writes into one staging folder and takes its data
 * from SimulationController.ActiveSimulationOrNull. RunFMIExporter launches the fmiexporter
 * process on that folder and reports the result to the user. DeleteDirectory removes the staging
 * folder recursively once the export has run.
 */
using System;
using System.Windows.Forms;
using System.IO;
using agx;
using agxSDK;
using agxCollide;
using agxUtil;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    static class SaveFMUFile
    {
        public static bool CreateDirectoryStructure(string fmuDir)
        {
            System.IO.Directory.CreateDirectory(fmuDir);
            return true;
        }

        public static bool CreateXmlBindingFile(string fmuDir)
        {
            SimulationController simController = SimulationController.ActiveSimulationOrNull;
            // Needs an active simulation, since its document is read without a null check.
            FMIWrapper fmiWrapper = StructureUtils.LoadDynamicsObjects(simController.Document).FMI;
            string path = fmuDir + Path.DirectorySeparatorChar + "bindings.xml";
            FMIBindingsGenerator generator = new FMIBindingsGenerator(fmiWrapper, simController);

            return generator.GenerateXMLBindings(path);
        }

        public static bool StoreSimulation(string fmuDir, string agxName)
        {

            string simPath = fmuDir + Path.DirectorySeparatorChar + agxName;

            if (SimulationController.ActiveSimulationOrNull != null)
            {                
                // The simulation is ended before the scene is written. With no active simulation
                // nothing is saved, and the method still returns true.
                SimulationController.ActiveSimulationOrNull.SimulationData.EndSimulation();
                SaveAgXFile.Save(simPath);
            }
            return true;
        }

        public static bool StoreJournalConfig(string fmuDir)
        {
            string journalName = "config.json";
            string configPath = fmuDir + Path.DirectorySeparatorChar + journalName;
            // Returns false when no simulation is active. Otherwise it returns the result of
            // writing the controller's journal configuration to config.json.
            return SimulationController.ActiveSimulationOrNull != null && JournalConfigurationUtils.CreateFileFromJournalConfiguration(configPath, JournalConfigurationUtils.GetConfigurationFromController(SimulationController.ActiveSimulationOrNull));
        }

        static string FMIExporterName = "fmiexporter";

        private static void doNothing(object o)
        {

        }

        /// <summary>
        /// Execute fmiexporter with the directory and -n name
        /// </summary>
        public static bool RunFMIExporter(string fileDir, string fmuName, int version)
        {
            string fmiVersion = version.ToString();

            System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo();
            // Shell execution is turned off because .NET only allows redirecting a process's
            // output streams when UseShellExecute is false.
            processInfo.UseShellExecute = false;
            ProcessUtils.SetupEnv(processInfo, FMIExporterName);

            // For fileDir out/robot, name robot and version 1, the arguments are "out/robot" -n
            // "robot" --fmiPluginFormat Cpp  -v 1. The quotes keep paths with spaces together as
            // one argument.
            string args = "\"" + fileDir + "\" -n \"" + fmuName + "\" --fmiPluginFormat Cpp  -v " + fmiVersion;
            processInfo.WorkingDirectory = fileDir;
            processInfo.Arguments = args;

            // Redirect both stdout and stderr:
            processInfo.CreateNoWindow = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardOutput = true;
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            string stdout = "";
            string stderr = "";
            int processExitCode = -1;
            try
            {
              process.StartInfo = processInfo;
              process.Start();
              // Standard error is read in the background while standard output is read to the
              // end, and both before WaitForExit.
              System.Threading.Tasks.Task<string> stderrTask = process.StandardError.ReadToEndAsync();
              // Draining both pipes at once keeps the exporter from blocking on a full stderr
              // buffer while stdout is still being read, which would otherwise hang the wait.
              stdout = process.StandardOutput.ReadToEnd();
              stderr = stderrTask.Result;
              process.WaitForExit();
              processExitCode = process.ExitCode;
            }
            catch (System.Exception e)
            {
                string exceptionMessage = " Caught Exception: " + e.Message;
                stderr = stderr + exceptionMessage;
                // A start or read failure is treated like a failed run. The exception text is
                // appended to stderr so it reaches the log and the message box.
                processExitCode = -1;
            }
            if (processExitCode == 0)
            {
                Logger.InfoUser(null, "Successfully exported .scdoc to FMU in path: " + fileDir + "\\" + fmuName);
            } 
            else
            { 
                Logger.ErrorUser(null, "Failed to export .scdoc to FMU: {0}. Please check the log for details.", fmuName);
                Logger.WarnUser(null, "Error:" + stderr);
                Logger.WarnUser(null, "Output:" + stdout);
                MessageBox.Show(stderr, "Failed FMU Export");
            }

            // The outcome is reported only through the log and the message box; the returned value
            // is true in every case.
            return true;
        }

        public static void DeleteDirectory(string targetDir)
        {
            // Attributes are reset to Normal so that read-only files and folders do not stop the
            // deletion.
            File.SetAttributes(targetDir, FileAttributes.Normal);
            string[] files = Directory.GetFiles(targetDir);
            string[] dirs = Directory.GetDirectories(targetDir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // Files and subfolders are already removed by this point, so a non-recursive delete
            // suffices.
            Directory.Delete(targetDir, false);
        }

        public static bool CleanUp(string fmuDir)
        {
            DeleteDirectory(fmuDir);
            return true;
        }

        static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // Opening for exclusive read-write access fails with an IOException while another
                // handle holds the file.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
}
