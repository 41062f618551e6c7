/*
 * Wraps a custom document object that holds a Python script, with its text, name, enabled flag,
 * priority, read-only (analysis) flag, caret position and last error, and writes each change back
 * through Commit or CommitWithoutDestroyingUpdateState. Create builds new wrappers; read-only ones
 * are built under a document unlocker when a simulation controller exists, after which the
 * dynamics objects are rebuffered and the controller notified. PythonScriptRuntimeListener
 * receives unhandled script exceptions, disables the script and, on the UI thread, pauses or stops
 * the simulation and then either records the error or defers it into a static pending set that
 * UpdatePendingErrors drains later. PythonScriptConsole buffers stdout, stderr and compile errors
 * per script object in a static dictionary and forwards new text to the editor form through a
 * throttled flush.
 */
using System;
using SpaceClaim.Api.V251;
using System.Collections.Generic;
using System.Text;
using agxPython;
using SelsaTo.Properties;
using System.Linq;
using System.IO;
using SelsaTo.Gui;
using static SelsaTo.Extensibility.ModificationManager;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// Name, Priority and the non-read-only paths of Script and Enable call Commit, while caret
    /// position, error fields and the read-only paths call CommitWithoutDestroyingUpdateState.
    /// </summary>
    public class PythonScriptWrapper : DynamicsCustomWrapper<PythonScriptWrapper>, IIdentifiableName
    {
        public PythonScriptWrapper(CustomObject co) : base(co) { }

        /// <summary>
        /// Static counters shared by every wrapper for the whole session; they start at 1 and only
        /// grow, so a number is never handed out twice even after scripts are deleted.
        /// </summary>
        private static int m_numGenerated = 1;
        private static int m_numReadOnlyGenerated = 1;

        /// <summary>
        /// Filled by SetHasPendingErrors and emptied by UpdatePendingErrors; being a set, a wrapper
        /// that fails on every frame is stored once.
        /// </summary>
        [NonSerialized]
        private static HashSet<PythonScriptWrapper> s_pendingErrors = new HashSet<PythonScriptWrapper>();
        

        private string m_name;
        private string m_script;
        /// <summary>
        /// Caret offset into m_script; the constructor puts it at the end of the template.
        /// </summary>
        private int m_currentPosition;
        private int m_errorLine;
        private string m_errorMessage;
        private string m_shortErrorMessage;
        private bool m_enabled;
        private uint m_priority;
        private bool m_readOnly;

        [NonSerialized]
        private PythonScriptRuntimeListener m_pythonScriptListener;

        /// <summary>
        /// Keyed by the custom object rather than held per wrapper, so every wrapper built for the
        /// same Subject shares one console; Delete removes the entry.
        /// </summary>
        [NonSerialized]
        private static Dictionary<ICustomObject, PythonScriptConsole> s_pythonScriptConsoles = new Dictionary<ICustomObject, PythonScriptConsole>();

        /// <summary>
        /// Fills every field first and calls Commit once at the end, so the object is stored with
        /// complete state; the two templates differ only in their comment text about when the hooks
        /// fire.
        /// </summary>
        private PythonScriptWrapper(Part part, bool readOnly) : base(part)
        {
            // Initialize the script
            if (readOnly)
            {
                m_script = "from Momentum import v1\r\n" +
                    "\r\n" +
                    "# Analysis script template\r\n" +
                    "\r\n" +
                    "# Access the simulation using:\r\n" +
                    "sim = v1.getSimulation()\r\n" +
                    "\r\n" +
                    "# Triggered at start of Recording and playback of a simulation (including continuing)\r\n" +
                    "def OnStart(time):\r\n" +
                    "    pass\r\n" +
                    "\r\n" +
                    "# Triggered every time step during recording and playback of a simulation\r\n" +
                    "def OnStep(time):\r\n" +
                    "    pass\r\n" +
                    "\r\n" +
                    "# Triggered when a recording/playback is stopped\r\n" +
                    "def OnStop(time):\r\n" +
                    "    pass\r\n";
            }
            else
            {
                m_script = "from Momentum import v1\r\n" +
                    "\r\n" +
                    "# Simulation script template\r\n" +
                    "\r\n" +
                    "# Access the simulation using:\r\n" +
                    "sim = v1.getSimulation()\r\n" +
                    "\r\n" +
                    "# Triggered at start of Recording of a simulation (including continuing)\r\n" +
                    "def OnStart(time):\r\n" +
                    "    pass\r\n" +
                    "\r\n" +
                    "# Triggered every time step during recording of a simulation\r\n" +
                    "def OnStep(time):\r\n" +
                    "    pass\r\n" +
                    "\r\n" +
                    "# Triggered when a recording is stopped\r\n" +
                    "def OnStop(time):\r\n" +
                    "    pass\r\n";
            }

            // For a template of N characters the caret starts at N, just after its last line.
            m_currentPosition = m_script.Length;

            m_errorLine = 0;
            m_errorMessage = "";
            m_shortErrorMessage = "";

            // Existing dynamics objects are loaded so GenerateName can skip names already in the
            // document.
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(part.Document);
            m_name = GenerateName(dos, readOnly);
            m_enabled = true;

            m_priority = 100;
            m_readOnly = readOnly;

            Commit();
        }

        /// <summary>
        /// With readOnly set and a controller present, construction runs inside
        /// ScopeDocumentUnlocker because the constructor commits; without a controller it is built
        /// directly. Only read-only scripts trigger the rebuffer and OnChanged(false) afterwards.
        /// </summary>
        public static PythonScriptWrapper Create(Part part, bool readOnly = false)
        {
            PythonScriptWrapper rtn;
            SimulationController simulationController = StructureUtils.TryGetSimulationController(part.Document);
            if (readOnly && simulationController != null)
            {
                using (new ScopeDocumentUnlocker(simulationController))
                {
                    rtn = new PythonScriptWrapper(part, readOnly);
                }
            }
            else
            {
                rtn = new PythonScriptWrapper(part, readOnly);
            }

            if (readOnly)
            {
                StructureUtils.BufferDynamicsObjects(part.Document, false);
                rtn.Controller.OnChanged(false);
            }

            return rtn;
        }

        /// <summary>
        /// Recurses until a free name is found, advancing the matching counter on every try.
        /// Example: counter at 1 with names ending in 1 and 2 taken tries 1, then 2, returns the
        /// name ending in 3 and leaves the counter at 4.
        /// </summary>
        private static string GenerateName(DynamicsObjects dos, bool readOnly)
        {
            string name;
            if (readOnly)
            {
                name = SelsaTo.Properties.Resources.DefaultAnalysisScriptName + m_numReadOnlyGenerated;
                m_numReadOnlyGenerated++;
            }
            else
            {
                name = SelsaTo.Properties.Resources.DefaultScriptName + m_numGenerated;
                m_numGenerated++;
            }

            if (dos.HasScriptName(name))
            {
                return GenerateName(dos, readOnly);
            }

            return name;
        }

        /// <summary>
        /// ReadOnly, the document and the controller are read before base.Delete and used after it;
        /// read-only scripts then rebuffer and notify the controller, and the console entry for
        /// Subject is dropped.
        /// </summary>
        public void Delete()
        {
            bool readOnly = ReadOnly;
            Document document = Subject.Document;
            SimulationController sc = Controller;
            base.Delete();

            if (readOnly)
            {
                StructureUtils.BufferDynamicsObjects(document, false);
                sc.OnChanged(false);
            }

            if (s_pythonScriptConsoles.ContainsKey(Subject))
            {
                s_pythonScriptConsoles.Remove(Subject);
            }
        }

        public string Script
        {
            get { return m_script; }
            set
            {
                // Assigning the same text is a no-op, so no commit happens.
                if (m_script != value)
                {
                    m_script = value;
                    if (ReadOnly)
                    {
                        CommitWithoutDestroyingUpdateState();
                    }
                    else
                    {
                        Commit();
                    }
                }
            }
        }

        public string IdentifierName { get { return m_name; } }

        public int CurrentPosition
        {
            get { return m_currentPosition; }
            set { 
				m_currentPosition = value;
				CommitWithoutDestroyingUpdateState();
			}
        }

        /// <summary>
        /// Splits on "\n", drops lines mentioning SimulationAPI.py or AnalysisAPI.py and
        /// whitespace-only lines, and rejoins with a trailing "\n". Example: "Traceback\n  File
        /// SimulationAPI.py\n\nNameError: x" becomes "Traceback\nNameError: x\n"; an empty message
        /// becomes "\n".
        /// </summary>
        private string filterErrorMessage(string msg)
        {
            string[] res = msg.Split(new string[] { "\n" }, StringSplitOptions.None).Where(w => !w.Contains("SimulationAPI.py") && !w.Contains("AnalysisAPI.py") && w.Trim().Length != 0).ToArray();
            return string.Join("\n", res) + "\n";
        }

        public int ErrorLine
        {
            get { return m_errorLine; }
            set
			{ 
				m_errorLine = value;
				CommitWithoutDestroyingUpdateState();
			}
        }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set {   
                // The short form is the first line, a newline, then the last line. Example:
                // "Traceback\nNameError: x\n" reads "Traceback", then "NameError: x" as lastline,
                // giving "Traceback\nNameError: x"; a one-line message gives that line followed by
                // "\n".
                m_errorMessage = filterErrorMessage(value);
                m_shortErrorMessage = "";
                var reader = new StringReader(m_errorMessage);
                var line = reader.ReadLine();
                if (line != null && line.Length > 0)
                {
                    m_shortErrorMessage = line;
                }
                string lastline = "";
                // Reads to the end, keeping only the most recent non-null line in lastline.
                while (line != null)
                {
                    line = reader.ReadLine();
                    if (line != null)
                    {
                        lastline = line;
                    }
                }

                if (lastline != null)
                {
                    m_shortErrorMessage += "\n" + lastline;
                }
				
				CommitWithoutDestroyingUpdateState();
			}
        }

        public string ShortErrorMessage
        {
            get { return m_shortErrorMessage; }
        }

        /// <summary>
        /// Defers error display for this wrapper until UpdatePendingErrors runs.
        /// </summary>
        public void SetHasPendingErrors()
        {
            s_pendingErrors.Add(this);
        }

        /// <summary>
        /// For each pending wrapper, looks up its runtime script, copies the last error message and
        /// line into the wrapper and reports it to the controller. Wrappers whose lookup returns
        /// null are dropped unchanged, because the set is cleared after the loop either way.
        /// </summary>
        public static void UpdatePendingErrors()
        {
            foreach (var pythonScriptWrapper in s_pendingErrors)
            {
                var script = pythonScriptWrapper.Controller.SimulationData.GetAgxPythonScript(pythonScriptWrapper.Subject);
                if (script!=null)
                {
                    pythonScriptWrapper.ErrorMessage = script.getLastErrorMessage();
                    pythonScriptWrapper.ErrorLine = script.getLastErrorLine();

                    var simulationController = pythonScriptWrapper.Controller;
                    simulationController.ReportPythonScriptError(pythonScriptWrapper);

                    // While the simulation runs, re-enabling waits for AnimationCompleted;
                    // otherwise the script is re-enabled at once.
                    if (simulationController.IsRunning)
                    {
                        // The handler is declared before assignment so the lambda can unsubscribe
                        // itself and run only once.
                        EventHandler handler = null;
                        simulationController.AnimationCompleted += handler = (s, e) =>
                        {
                            simulationController.AnimationCompleted -= handler;

                            if (script != null)
                            {
                                script.setEnable(true);
                                // After re-enabling, the error fields are read again from the
                                // script in a task queued with AppendTask.
                                var task = new Task(() =>
                                {
                                    pythonScriptWrapper.ErrorMessage = script.getLastErrorMessage();
                                    pythonScriptWrapper.ErrorLine = script.getLastErrorLine();
                                });

                                SpaceClaimUtils.AppendTask(task, false);
                            }
                        };
                    }
                    else
                    {
                        script.setEnable(true);
                    }
                }
            }

            s_pendingErrors.Clear();
        }

        public string Name
        {
            get { return m_name; }
            set
			{ 
				// Commit only runs on a real change, but the editor form is told about the name on
				// every assignment.
				if(m_name != value)
				{
					m_name = value;
					Commit();
				}
				
				if (PythonScriptEditorWindowTabHandler.Form != null )
                { 
					PythonScriptEditorWindowTabHandler.Form.ScriptNameChanged();
				}
			}
        }

        public bool Enable
        {
            get { return m_enabled; }
            set
			{ 
				if(m_enabled != value)
				{
					m_enabled = value;
					// Read-only scripts additionally notify the controller with OnChanged(false)
					// after committing.
					if(m_readOnly == true)
					{
						CommitWithoutDestroyingUpdateState();
						Controller.OnChanged(false);
					}
					else
					{
						Commit();
					}
						
				}
                // The form's script image is refreshed on every assignment, changed or not.
                if (PythonScriptEditorWindowTabHandler.Form != null)
                {
                    PythonScriptEditorWindowTabHandler.Form.SetScriptImage(this);
                } 
			}
        }

        public uint Priority
        {
            get { return m_priority; }
            set
			{ 
				// Default is 100 from the constructor; Commit only on change.
				if(m_priority != value)
				{
					m_priority = value;
					Commit();
				}
			}
        }

        public bool ReadOnly
        {
            get { return m_readOnly; }
        }

        /// <summary>
        /// Created on first access and kept in a NonSerialized field, so each wrapper instance has
        /// one listener.
        /// </summary>
        public PythonScriptRuntimeListener PythonScriptRuntimeListener
        {
            get
            {
                if (m_pythonScriptListener == null)
                {
                    m_pythonScriptListener = new PythonScriptRuntimeListener(this);
                }

                return m_pythonScriptListener;
            }
        }

        /// <summary>
        /// Creates the console for Subject on first access, then always returns that same instance.
        /// </summary>
        public PythonScriptConsole PythonScriptConsole
        {
            get
            {
                if (!s_pythonScriptConsoles.ContainsKey(Subject))
                {
                    s_pythonScriptConsoles[Subject] = new PythonScriptConsole();
                }

                return s_pythonScriptConsoles[Subject];
            }
        }

        /// <summary>
        /// Returns false when no wrapper exists for the object, true only for a read-only script
        /// wrapper.
        /// </summary>
        public static bool TryGetIfReadOnly(IDocObject ido)
        {
            var waypoint = TryGetWrapper(ido, false);

            return waypoint!=null && waypoint.ReadOnly;
        }
    }

    /// <summary>
    /// Holds the wrapper and the controller captured at construction; a null controller makes the
    /// exception handler do nothing beyond disabling the script.
    /// </summary>
    public class PythonScriptRuntimeListener : ScriptRuntimeListener
    {
        private PythonScriptWrapper m_pythonScriptWrapper;
        private SimulationController m_simulationController;

        public PythonScriptRuntimeListener(PythonScriptWrapper pythonScriptWrapper)
        {
            m_pythonScriptWrapper = pythonScriptWrapper;
            m_simulationController = pythonScriptWrapper.Controller;
        }

        /// <summary>
        /// Disables the script on the calling thread so it stops running before the UI thread
        /// handles the error; the rest runs through BeginInvoke. When the controller is null the
        /// script stays disabled.
        /// </summary>
        public override void OnUnhandledException(string message, int line)
        {
            if (getScript() != null)
            {
                getScript().setEnable(false);
            }

            SpaceClaimUtils.BeginInvoke(new Action(delegate ()
            {
                if (m_simulationController != null)
                {
                    // A running analysis script pauses the simulation only in playback mode; a
                    // running simulation script stops it with Stop(true, true).
                    if (m_simulationController.IsRunning)
                    {
                        if (m_pythonScriptWrapper.ReadOnly)
                        {
                            if (m_simulationController.PlaybackMode)
                            {
                                m_simulationController.Pause();
                            }
                        }
                        else
                        {
                            m_simulationController.Stop(true, true);
                        }
                    }

                    if (m_pythonScriptWrapper.ReadOnly && !m_simulationController.PlaybackMode)
                    {
                        //This handles cases when the analysis scripts causes an exception on each new simulation
                        //re-triggering the error every frame may cause memory to grow indefinitely
                        //and since errors are only used for visualization we can delay setting the errors until after the inital playback.
                        m_pythonScriptWrapper.SetHasPendingErrors();
                        return;
                    }

                    // The error text and line are set in a task queued through AppendTask;
                    // reporting and re-enabling follow directly.
                    var task = new Task(() =>
                    {
                        m_pythonScriptWrapper.ErrorMessage = message;
                        m_pythonScriptWrapper.ErrorLine = line;
                    });
                    SpaceClaimUtils.AppendTask(task, false);


                    m_simulationController.ReportPythonScriptError(m_pythonScriptWrapper);

                    if (getScript() != null)
                    {
                        getScript().setEnable(true);
                    }
                }
            }));
        }
    }
    /// <summary>
    /// Two buffer sets: m_output, m_compileError and m_errorSelections hold the full history
    /// replayed to a newly attached form, while the m_new buffers hold text not yet sent.
    /// outputLock guards the buffers and m_form; flushLock guards the flush flags.
    /// </summary>
    public class PythonScriptConsole : ScriptConsole
    {
        private object outputLock = new object();
        private object flushLock = new object();
        private bool m_flushing;
        private bool m_pendingFlush;

        private StringBuilder m_output = new StringBuilder();
        private StringBuilder m_compileError = new StringBuilder();

        private StringBuilder m_newOutput = new StringBuilder();
        private StringBuilder m_newCompileError = new StringBuilder();

        /// <summary>
        /// Each tuple is (start offset in the full output, length) for a stderr span shown as an
        /// error.
        /// </summary>
        private List<Tuple<int, int>> m_errorSelections = new List<Tuple<int, int>>();
        private List<Tuple<int, int>> m_newErrorSelections = new List<Tuple<int, int>>();

        /// <summary>
        /// Both default to true, so Clear empties output and compile errors unless toggled off.
        /// </summary>
        private bool m_clearOnNewSimulationOutput = true;
        private bool m_clearOnNewSimulationCompileError = true;
        private PythonScriptEditorForm m_form;

        public PythonScriptConsole()
        {
            base.reference();
        }

        /// <summary>
        /// Only acts when the form changes; on the UI thread it replays the full history, shows the
        /// compile error tab and switches back to the output tab when no compile error text exists.
        /// </summary>
        public void SetScriptEditorForm(PythonScriptEditorForm form)
        {
            lock (outputLock)
            {
                if (m_form != form)
                {
                    m_form = form;

                    if (m_form != null && !m_form.IsDisposed)
                    {
                        SpaceClaimUtils.BeginInvoke(new Action(() =>
                        {
                            //Prints the state of the script console before the form was created
                            //So that you can see error messages etc.
                            m_form.ClearOutput();
                            m_form.ClearCompileError();
                            m_form.PrintOutput(m_output.ToString(), m_errorSelections);
                            m_form.ShowCompileErrorTab();
                            m_form.PrintCompileError(m_compileError.ToString());
                            if (m_compileError.Length == 0)
                            {
                                m_form.ShowOutputTab();
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the parts whose clear-on-new-simulation flag is set.
        /// </summary>
        public void Clear()
        {
            if (m_clearOnNewSimulationOutput)
            {
                ClearOutput();
            }

            if (m_clearOnNewSimulationCompileError)
            {
                ClearCompileError();
            }
        }

        /// <summary>
        /// Pending buffers are cleared too, so a later Flush does not resend dropped text;
        /// selections go with it because their offsets refer to the cleared output.
        /// </summary>
        public void ClearOutput()
        {
            lock (outputLock)
            {
                m_output.Clear();
                m_newOutput.Clear();
                m_errorSelections.Clear();
                m_newErrorSelections.Clear();

                if (m_form != null && !m_form.IsDisposed)
                {
                    m_form.ClearOutput();
                }
            }
        }

        public void ClearCompileError()
        {
            lock (outputLock)
            {
                m_compileError.Clear();
                m_newCompileError.Clear();
                if (m_form != null && !m_form.IsDisposed)
                {
                    m_form.ClearCompileError();
                }
            }
        }

        public void ToggleClearOnNewSimulationOutput()
        {
            m_clearOnNewSimulationOutput = !m_clearOnNewSimulationOutput;
        }

        public void ToggleClearOnNewSimulationError()
        {
            lock (outputLock)
            {
                m_clearOnNewSimulationCompileError = !m_clearOnNewSimulationCompileError;
            }
        }

        public bool ClearOnNewSimulationOutput
        {
            get { return m_clearOnNewSimulationOutput; }
        }

        public bool ClearOnNewSimulationCompileError
        {
            get { return m_clearOnNewSimulationCompileError; }
        }

        /// <summary>
        /// Throttles UI updates. The first call takes the guard and sends everything pending; calls
        /// within the next 100 ms only set m_pendingFlush and leave text buffered. Example: 50
        /// OnStdout calls in 30 ms give one immediate send plus one batched send after about 100
        /// ms.
        /// </summary>
        private void Flush()
        {
            lock (flushLock)
            {
                if (m_flushing)
                {
                    m_pendingFlush = true;
                    return;
                }
                else
                {
                    m_pendingFlush = false;
                }

                m_flushing = true;
            }

            lock (outputLock)
            {
                // Snapshots the pending text, moves it into the history and posts only the
                // snapshot copies to the form, so the UI thread never reads the live builders.
                var output = m_newOutput.ToString();
                var compileError = m_newCompileError.ToString();
                var errorSelections = new List<Tuple<int, int>>(m_newErrorSelections);

                m_newOutput.Clear();
                m_newErrorSelections.Clear();
                m_newCompileError.Clear();
                m_output.Append(output);
                m_errorSelections.AddRange(errorSelections);
                m_compileError.Append(compileError);

                if (m_form != null && !m_form.IsDisposed)
                {
                    SpaceClaimUtils.BeginInvoke(new Action(() =>
                    {
                        m_form.PrintOutput(output, errorSelections);
                        m_form.PrintCompileError(compileError);
                    }));
                }
            }

            //Release the flushing guard after 100 ms.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(100)).ContinueWith((task) =>
            {
                lock (flushLock)
                {
                    m_flushing = false;
                }
                if(m_pendingFlush)
                {
                    Flush();
                }
            });
        }


        public override void OnStdout(string text)
        {
            lock (outputLock)
            {
                m_newOutput.Append(text);
            }

            Flush();
        }

        public override void OnStderr(string text)
        {
            lock (outputLock)
            {
                // The start offset is where the text will sit in the full output once flushed.
                // Example: 10 characters flushed and 5 pending, stderr "err\n" records (15, 4).
                m_newErrorSelections.Add(new Tuple<int, int>(m_output.Length + m_newOutput.Length, text.Length));
                m_newOutput.Append(text);
            }
            Flush();
        }

        /// <summary>
        /// Flushes the new compile error, then brings the compile error tab forward on the UI
        /// thread.
        /// </summary>
        public void OnCompileError(string text)
        {
            lock (outputLock)
            {
                m_newCompileError.Append(text);
            }
            Flush();

            if (m_form != null && !m_form.IsDisposed)
            {
                SpaceClaimUtils.BeginInvoke(new Action(() =>
                {
                    m_form.ShowCompileErrorTab();
                }));
            }
        }
    }
}
