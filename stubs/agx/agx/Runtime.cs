// Stands in for the physics engine's .NET bindings: the licence runtime (which ALWAYS refuses: no
// licence is valid, no module enabled, nothing unlocks), library setup, log file, threads, timing
// statistics and configuration settings.
namespace agx
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>The engine's licence runtime. This stand-in has no licence and grants nothing.</summary>
    public class Runtime
    {
        private static readonly Runtime s_instance = new Runtime();

        private const string Status = "No valid license: the engine stand-in has no licence runtime";

        public class LicenseInformation
        {
            public string user = "";
            public string contact = "";
            public string endDate = "";
        }

        public static Runtime instance() { return s_instance; }

        public bool isValid() { return false; }

        public bool isModuleEnabled(string module) { return false; }

        public bool hasKey(string key) { return false; }

        public string readValue(string key) { return ""; }

        public bool unlock(string key) { return false; }

        public bool verifyAndUnlock(string key) { return false; }

        public bool loadLicenseString(string license, bool rethrow) { return false; }

        public string readEncryptedLicense() { return ""; }

        public bool activateAgxLicense(int id, string password) { return false; }

        public bool deactivateAgxLicense() { return false; }

        public bool openNetworkSession(string file) { return false; }

        public bool closeNetworkSession() { return false; }

        public bool isFloatingLicense() { return false; }

        public bool isLicenseRefreshed() { return false; }

        public bool checkVersion(string licenseVersion, int major, int minor, int patch) { return false; }

        public LicenseInformation queryLicenseInformation(string license) { return new LicenseInformation(); }

        public UniqueIdVector getUniqueIds() { return new UniqueIdVector(); }

        public string getStatus() { return Status; }

        public string getExtendedStatus() { return Status; }

        public void clear() { }
    }

    public class UniqueIdVector : ListVector<string>
    {
    }

    public class agxSWIG
    {
        private static int s_numThreads = 1;
        private static bool s_initialized, s_entityCreationThreadSafe;

        /// <summary>UTF-8 bytes of a string, zero terminated, as the bindings pass strings.</summary>
        public static byte[] StringToUtf8Bytes(string s)
        {
            return s == null ? null : System.Text.Encoding.UTF8.GetBytes(s + "\0");
        }

        public static bool init() { return s_initialized = true; }

        public static void shutdown() { s_initialized = false; }

        public static void setNumThreads(uint n) { s_numThreads = (int)Math.Max(1u, n); }

        public static int getNumThreads() { return s_numThreads; }

        /// <summary>The stand-in is built with none of the engine's optional features.</summary>
        public static bool isBuiltWith(BuildConfiguration feature) { return false; }

        /// <summary>
        /// This stub gives fixed text here, where the real bindings report the engine's actual
        /// version.
        /// </summary>
        public static string agxGetVersion(bool includeRevision) { return "stand-in"; }

        public static string agxGetPythonVersion() { return ""; }

        public static void setEntityCreationThreadSafe(bool flag) { s_entityCreationThreadSafe = flag; }
    }

    public class Notify
    {
        public enum NotifyLevel
        {
            NOTIFY_WARNING = 2
        }
    }

    /// <summary>The engine's log file.</summary>
    public class Logger
    {
        private static readonly Logger s_instance = new Logger();
        private readonly object m_lock = new object();
        private string m_path = "";
        private Notify.NotifyLevel m_level = Notify.NotifyLevel.NOTIFY_WARNING;

        public static Logger instance() { return s_instance; }

        /// <summary>
        /// The closeOnExit argument is ignored in this stub.
        /// </summary>
        public bool openLogfile(string path, bool append, bool closeOnExit)
        {
            try
            {
                lock (m_lock)
                {
                    if (!append)
                        File.WriteAllText(path, "");
                    m_path = path;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string getLogFilename() { return m_path; }

        /// <summary>
        /// The level is only stored: info and warning below write every message whatever the level,
        /// unlike the engine's logger, which filters messages by it.
        /// </summary>
        public void setLogNotifyLevel(Notify.NotifyLevel level) { m_level = level; }

        public void info(string text) { Write(text); }

        public void warning(string text) { Write(text); }

        private void Write(string text)
        {
            lock (m_lock)
            {
                if (m_path.Length > 0)
                    File.AppendAllText(m_path, text);
            }
        }
    }

    /// <summary>Threads registered with the engine.</summary>
    public class Thread
    {
        [ThreadStatic] private static Thread s_current;

        public static Thread getCurrentThread() { return s_current; }

        /// <summary>
        /// Only sets a thread-static marker for the calling thread; this stub sets up no engine
        /// state for the thread, and each call replaces the previous marker.
        /// </summary>
        public static void registerAsAgxThread() { s_current = new Thread(); }

        public static void unregisterAsAgxThread() { s_current = null; }
    }

    public class TimingInfo
    {
        /// <summary>Negative: nothing was timed.</summary>
        public float current = -1;
        public float accumulated;
    }

    /// <summary>Timing statistics. The stand-in times nothing.</summary>
    public class Statistics
    {
        private static readonly Statistics s_instance = new Statistics();
        private bool m_enable;

        public static Statistics instance() { return s_instance; }

        public void setEnable(bool enable) { m_enable = enable; }

        public TimingInfo getTimingInfo(string provider, string name) { return new TimingInfo(); }

        public string printed(bool full) { return ""; }
    }

    /// <summary>Configuration settings: nested named structures holding values.</summary>
    public class ConfigSingleton
    {
        private static readonly Settings s_settings = new Settings();

        public class Settings
        {
            private readonly Stack<string> m_path = new Stack<string>();
            private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

            private string Key(string name) { return string.Join(".", m_path.ToArray()) + "/" + name; }

            public bool exist(string name) { return m_values.ContainsKey(Key(name)); }

            public void add(string name) { m_values[Key(name)] = null; }

            public void add(string name, int value) { m_values[Key(name)] = value; }

            public void set(string name, int value) { m_values[Key(name)] = value; }

            public void push(string name) { m_path.Push(name); }

            /// <summary>
            /// The selection argument is ignored in this stub: each call leaves exactly one level,
            /// and at the top level it does nothing.
            /// </summary>
            public void pop(agxCFG.ConfigScript.StructSelection selection)
            {
                if (m_path.Count > 0)
                    m_path.Pop();
            }
        }

        public static Settings settings() { return s_settings; }
    }
}
