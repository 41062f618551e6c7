/*
 * Helpers around the external AGX viewer process: writing content to temp files, checking for
 * conflicts before launch, starting the viewer with its output forwarded to the logger, and
 * cleaning up when it exits. TryToLaunchAgxProcess asks the process manager whether the session
 * conflicts and, if not, has the manager launch it. CreateAndLaunchAgxExternalViewerFromInfo
 * builds the command line from the settings object, starts the process and hooks its exit.
 * RemoveAgxProcessFromManager then drops the process from the manager's active list and reports
 * completion.
 */
using System;

using System.IO;
using System.Threading;

namespace SelsaTo
{



    class AgxViewerUtils
    {
        /// <summary>
        /// Writes content to the temp folder under the given name, overwriting any existing file,
        /// and reports the full path through finalPath. The result is true when the file exists
        /// afterwards; exceptions from opening or writing the file are not caught and reach the
        /// caller.
        /// </summary>
        public static bool CreateFileInTempFolder(string filename, string content, out string finalPath)
        {
            var destDir = Path.GetTempPath();
            var destPath = destDir + Path.DirectorySeparatorChar + filename;

            using (StreamWriter outputFile = new StreamWriter(destPath))
            {
                outputFile.Write(content);
            }

            finalPath = destPath;
            if (File.Exists(destPath))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Filters out stderr lines mentioning the two DPI-awareness messages so they are not shown
        /// to the user; every other line passes.
        /// </summary>
        public static bool ShouldPrintMsg(string str)
        {
            return !str.Contains("SetProcessDpiAwarenessContext()") &&
                !str.Contains("DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2");
        }

        /// <summary>
        /// Codes other than the two handled ones return the generic text.
        /// </summary>
        public static string AgxConflictCodeToString(AgxConflictCode code)
        {
            switch (code)
            {
                case AgxConflictCode.NOCONFLICT:
                    return "This is not a conflict";
                case AgxConflictCode.WRITETOSAME:
                    return "Cannot create process that writes to a journal file that another process is already writing to";
                default:
                    break;
            }

            return "Default case";
        }

        /// <summary>
        /// The conflict result is assigned and tested in one expression so the same code can be
        /// named in the error message; a conflict shows a popup and returns false.
        /// </summary>
        public static bool TryToLaunchAgxProcess(AgxExternalProcessInfo info)
        {
            AgxConflictCode conflictResult = AgxConflictCode.NOCONFLICT;

            if ((conflictResult =
                AgxProcessManager.Instance.SessionWillConflict(info)) == AgxConflictCode.NOCONFLICT)
            {
                AgxProcessManager.Instance.CreateAndLaunchExternalAgxProcess(info);
                return true;
            }
            else
            {
                string errorMessage = "Failed to open agx process due to conflict: " +
                    AgxConflictCodeToString(conflictResult);
                Logger.ShowErrorPopup(null, errorMessage, "Failed to launch agx process");
                return false;
            }
        }

        static void DoNothing(Object o)
        {
            // we do exception safe execution here.
        }

        public static System.Diagnostics.Process CreateAndLaunchAgxExternalViewerFromInfo(AgxExternalProcessInfo info)
        {
            // Always true here, so output is always redirected and read.
            bool readAgxViewerOutput = true;

            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
            // Stream redirection requires UseShellExecute to be false.
            start.UseShellExecute = false;
            ProcessUtils.SetupEnv(start, info.ExecutableName);

            string strCmdText = AgxExternalProcessInfo.ToAgxArgumentString(info, true);

            start.WorkingDirectory = info.InitialDirectory;

            start.Arguments = strCmdText;
            if (info.UseAgxOnly == false)
            {
                // The console window is hidden unless UseAgxOnly is set.
                start.CreateNoWindow = true;
            }

            var process = new System.Diagnostics.Process();

            if (readAgxViewerOutput)
            {
                start.RedirectStandardError = readAgxViewerOutput;
                start.RedirectStandardOutput = readAgxViewerOutput;

                // The using block ends before the process starts, so these handles are already
                // disposed when the handlers run; the handlers check IsClosed and catch
                // ObjectDisposedException so a late end-of-stream signal does nothing.
                using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))

                {
                    process.OutputDataReceived += (sender, e) =>
                    {
                        if (outputWaitHandle != null)
                        {
                            try
                            {
                                // A null line marks the end of the redirected stream; other lines
                                // are logged as info.
                                if (e.Data == null)
                                {
                                    if (!outputWaitHandle.SafeWaitHandle.IsClosed)
                                        outputWaitHandle.Set();
                                }
                                else
                                {
                                    Logger.Info(null, e.Data.ToString());
                                }
                            }
                            catch (ObjectDisposedException ex)
                            {
                                DoNothing(ex);
                            }
                        }
                    };

                    // Error-stream lines pass through ShouldPrintMsg and are shown as user
                    // warnings.
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (errorWaitHandle != null)
                        {
                            try
                            {
                                if (e.Data == null)
                                {
                                    if (!errorWaitHandle.SafeWaitHandle.IsClosed)
                                        errorWaitHandle.Set();
                                }
                                else
                                {
                                    var str = e.Data.ToString();
                                    if (ShouldPrintMsg(str))
                                    {
                                        Logger.WarnUser(null, str);
                                    }
                                }
                            }
                            catch (ObjectDisposedException ex)
                            {
                                DoNothing(ex);
                            }
                        }
                    };
                }
            }

            // Start the child process.
            try
            {
                string logStr = "Command: " + start.FileName + " " + start.Arguments;
                Logger.Info(null, logStr);

                process.StartInfo = start;
                // Exited is raised only with EnableRaisingEvents set; the handler removes the
                // process from the manager.
                process.EnableRaisingEvents = true;
                process.Exited += RemoveAgxProcessFromManager;
                process.Start();

                // Read the output streams.
                if (readAgxViewerOutput)
                {
                    // Asynchronous reading can only begin after Start, and the handlers attached
                    // above then receive each line.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }

            }
            catch (System.Exception ex)
            {
                // Any failure while starting is logged and shown to the user, and null is returned
                // instead of the process.
                var msg = "Error launching external viewer || Exception message:" + ex.Message;
                Logger.Warning(null, msg);
                Logger.WarnUser(null, msg);
                return null;
            }
            return process;
        }


        public static void CloseActiveProcesses()
        {
            AgxProcessManager.Instance.CloseAllActiveProcesses();
        }

        /// <summary>
        /// Maps the exited system process back to its manager entry; if it is not a known
        /// AgxExternalProcess, nothing happens. Otherwise it is removed from the active list before
        /// DoAgxComplete is called with its settings.
        /// </summary>
        private static void RemoveAgxProcessFromManager(object sender, EventArgs e)
        {
            var process = sender as System.Diagnostics.Process;
            if (process != null)
            {
                AgxProcess utilProcess = null;
                if (AgxProcessManager.Instance.GetAgxViewerProcessFromSysProcess(process) is AgxExternalProcess agxViewerProcess)
                {
                    utilProcess = agxViewerProcess;
                }
                if (utilProcess != null)
                {
                    AgxProcessManager.Instance.GetActiveAgXProcesses().Remove(utilProcess);
                    AgxProcessManager.Instance.DoAgxComplete(utilProcess.ProcessInfo);
                }
            }
        }
    }
}
