// Stands in for the physics engine's .NET bindings (agxPython). The stand-in has no Python
// interpreter: scripts are kept and registered, but never run, so no script output or error occurs.
namespace agxPython
{
    using System.Collections.Generic;
    using agx;

    public class ScriptConsole : Referenced
    {
        public virtual void OnStdout(string text) { }

        public virtual void OnStderr(string text) { }
    }

    public class ScriptRuntimeListener : Referenced
    {
        internal ReactiveScript Script;

        public virtual void OnUnhandledException(string message, int line) { }

        public ReactiveScript getScript() { return Script; }
    }

    public class ReactiveScript : agxSDK.EventListener
    {
        private readonly Uuid m_uuid = Uuid.generate();
        private string m_source;
        private bool m_enable = true, m_readOnly;
        private uint m_priority;
        private ScriptConsole m_console;

        public ReactiveScript(string source) { m_source = source; }

        public Uuid getUuid() { return new Uuid(m_uuid); }

        public void setSource(string source) { m_source = source; }

        public void setEnable(bool enable) { m_enable = enable; }

        public void setPriority(uint priority) { m_priority = priority; }

        public void setReadOnly(bool readOnly) { m_readOnly = readOnly; }

        public void setScriptConsole(ScriptConsole console) { m_console = console; }

        public void setScriptRuntimeListener(ScriptRuntimeListener listener)
        {
            if (listener != null)
                listener.Script = this;
        }

        public bool errorOccurred() { return false; }

        public string getLastErrorMessage() { return ""; }

        public int getLastErrorLine() { return -1; }

        public void resetError() { }
    }

    public class ScriptIDEAutocompleteCollection : ListVector<string>
    {
    }

    /// <summary>Autocompletion of an IDE; without an interpreter the collection stays empty.</summary>
    public class ScriptIDEAutocomplete : Referenced
    {
        private readonly ScriptIDEAutocompleteCollection m_collection = new ScriptIDEAutocompleteCollection();

        public static void preloadMomentumModules() { }

        public virtual bool onUpdate(string sourceCode) { return false; }

        public ScriptIDEAutocompleteCollection getCollection() { return m_collection; }

        /// <summary>No more updates are delivered after this.</summary>
        public void stop() { Stopped = true; }

        internal bool Stopped { get; private set; }
    }

    public class ScriptIDE : Referenced
    {
        private ScriptIDEAutocomplete m_autocomplete;
        private string m_source = "";

        public void setAutocomplete(ScriptIDEAutocomplete autocomplete) { m_autocomplete = autocomplete; }

        public void updateSourceCode(string source) { m_source = source; }

        /// <summary>Answers with the (empty) completion collection.</summary>
        public void queryAutoComplete(string source, int line, int column, bool readOnly, bool scopeChange)
        {
            m_source = source;
            if (m_autocomplete != null && !m_autocomplete.Stopped)
                m_autocomplete.onUpdate(source);
        }
    }

    public class ScriptIDERef
    {
        private readonly ScriptIDE m_ide;

        internal ScriptIDERef(ScriptIDE ide) { m_ide = ide; }

        public ScriptIDE get() { return m_ide; }
    }

    public class ScriptManager
    {
        private static ScriptManager s_instance;
        private readonly Dictionary<Uuid, ReactiveScript> m_scripts = new Dictionary<Uuid, ReactiveScript>();
        private readonly List<agxSDK.SimulationController> m_controllers = new List<agxSDK.SimulationController>();
        private readonly Dictionary<string, ScriptIDE> m_ides = new Dictionary<string, ScriptIDE>();
        private bool m_threadSafe;

        /// <summary>
        /// All four arguments are ignored, and every call returns the same lazily made manager,
        /// whereas the engine uses them to find and start its Python interpreter.
        /// </summary>
        public static ScriptManager instance(string name, string libraryPaths, string pythonHome, bool initialize)
        {
            return s_instance ?? (s_instance = new ScriptManager());
        }

        public void setThreadSafeMode(bool flag) { m_threadSafe = flag; }

        public void registerReactiveScript(ReactiveScript script) { m_scripts[script.getUuid()] = script; }

        public void unregisterReactiveScript(Uuid uuid) { m_scripts.Remove(uuid); }

        public void clearReactiveScripts() { m_scripts.Clear(); }

        public void destroyMainModule(Uuid uuid) { }

        public void updateReactiveScripts(agxSDK.SimulationController controller) { }

        public void registerSimulationControllerCallbacks(agxSDK.SimulationController controller) { m_controllers.Add(controller); }

        public void unregisterSimulationControllerCallbacks(agxSDK.SimulationController controller) { m_controllers.Remove(controller); }

        /// <summary>Without an interpreter nothing is run.</summary>
        public void doString(string code, string module) { }

        public ScriptIDERef requestVirtualIDE(string name)
        {
            ScriptIDE ide;
            if (!m_ides.TryGetValue(name, out ide))
                m_ides[name] = ide = new ScriptIDE();
            return new ScriptIDERef(ide);
        }
    }
}
