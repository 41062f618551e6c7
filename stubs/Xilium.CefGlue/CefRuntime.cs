// Stand-in for the CefGlue runtime (Xilium.CefGlue, the .NET binding of the embedded Chromium browser).
// No browser engine is loaded: the runtime tells the browser process from a sub-process by the command
// line and records that it has been initialised, which a browser control needs before it is created.
using System;
using System.Linq;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Process-wide entry points of the embedded browser.
    /// </summary>
    public static class CefRuntime
    {
        private static bool s_loaded;

        /// <summary>
        /// Loads the browser runtime. Must be called before any other member.
        /// </summary>
        public static void Load()
        {
            s_loaded = true;
        }

        /// <summary>
        /// Runs this process as a browser sub-process when its command line names a process type
        /// (<c>--type=...</c>) and returns that process's exit code (0). Returns -1 in the main
        /// (browser) process, which then goes on to call <see cref="Initialize"/>.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            EnsureLoaded();
            bool isSubProcess = args.Args.Any(a => a != null && a.StartsWith("--type=", StringComparison.Ordinal));
            return isSubProcess ? 0 : -1;
        }

        /// <summary>
        /// Initialises the browser process with the given settings and application.
        /// </summary>
        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            EnsureLoaded();
            IsInitialized = true;
        }

        /// <summary>
        /// Does one pass of the browser message loop. Without a browser engine there is no work to do.
        /// </summary>
        public static void DoMessageLoopWork()
        {
            EnsureLoaded();
        }

        internal static bool IsInitialized { get; private set; }

        private static void EnsureLoaded()
        {
            if (!s_loaded)
                throw new InvalidOperationException("CefRuntime.Load must be called first.");
        }
    }

    /// <summary>
    /// The command line of the process, as handed to the runtime.
    /// </summary>
    public sealed class CefMainArgs
    {
        /// <summary>
        /// Creates the main arguments from the command line arguments.
        /// </summary>
        public CefMainArgs(string[] args)
        {
            Args = args ?? new string[0];
        }

        internal string[] Args { get; }
    }

    /// <summary>
    /// Settings of the browser process.
    /// </summary>
    public sealed class CefSettings
    {
        /// <summary>
        /// True to run the browser message loop on its own thread.
        /// </summary>
        public bool MultiThreadedMessageLoop { get; set; }

        /// <summary>
        /// True to run without the sandbox.
        /// </summary>
        public bool NoSandbox { get; set; }

        /// <summary>
        /// How much the runtime logs.
        /// </summary>
        public CefLogSeverity LogSeverity { get; set; }

        /// <summary>
        /// The log file.
        /// </summary>
        public string LogFile { get; set; }
    }

    /// <summary>
    /// Log levels of the runtime.
    /// </summary>
    public enum CefLogSeverity
    {
        Disable = 99,
    }

    /// <summary>
    /// Base of the application object that receives the process-level callbacks.
    /// </summary>
    public abstract class CefApp
    {
    }
}
