/*
 * Plugs a physics simulation layer into the SpaceClaim host. Connect sets up search paths and
 * logging, starts the AGX engine and the CEF browser runtime, builds a shared set of display
 * graphics, and subscribes to window, session and exit events. Initialize registers command
 * capsules, file handlers, property displays and options pages, and docks a WPF playback view in a
 * bottom panel tab. Most state is static, so paths, Python settings and graphics exposed through
 * the static properties stay unset until Connect gets past its guarded setup block. Selection and
 * session events feed StructureUtils buffering. Disconnect and Dispose both delete temp files and
 * shut down AGX and the CEF flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;

using SelsaTo.Extensibility;
using System.Windows.Forms.Integration;
using Xilium.CefGlue;

using SelsaTo.Wrappers.V1;
using Window = SpaceClaim.Api.V251.Window;
using Application = SpaceClaim.Api.V251.Application;
using PanelTab = SpaceClaim.Api.V251.PanelTab;
using agxIO;

using Brushes = System.Windows.Media.Brushes;

namespace SelsaTo
{
    /// <summary>
    /// Implements the host's add-in, command and ribbon interfaces plus IDisposable. Nearly all
    /// members are static, so the state they hold is shared by every instance of the class.
    /// </summary>
    public class SelsaToPlugin : AddIn, IExtensibility, ICommandExtensibility, IRibbonExtensibility, IDisposable
    {
        /// <summary>
        /// Set by Initialize from the playback capsule's command. It stays null if Initialize threw
        /// before reaching that step.
        /// </summary>
        private static PanelTab s_playbackViewPanelTab = null;
        /// <summary>
        /// Hosts the WPF playback view inside the WinForms panel tab. OnCultureChanged swaps its
        /// child, so code should read the view from here rather than keep its own reference.
        /// </summary>
        private static ElementHost s_playbackControlHost = null;

        /// <summary>
        /// Set only when CefRuntime.ExecuteProcess reports that this is the browser process.
        /// ShutdownCef only clears it again.
        /// </summary>
        private static bool s_cefInitialized = false;

        /// <summary>
        /// Guards BufferDynamicsObjects so a full document rebuffer runs at most once until
        /// SessionChanged clears the flag.
        /// </summary>
        private static bool s_dynamicsObjectsBuffered = false;

        /// <summary>
        /// Filled by InitalizePath. They copy the path and Python settings as they were at connect
        /// time, so later changes to ApplicationValues do not show through the static properties.
        /// </summary>
        private static string s_pluginPath;
        private static bool s_pluginIsInstalled = false;
        private static bool s_useDefaultPythonEnvironment;
        private static string s_customPythonEnvironment;
        private static string s_pythonCustomScriptsPaths;

        /// <summary>
        /// Display graphics built once by SetupGraphicPrimitives and shared through the read-only
        /// properties below. Each one is null until Connect has completed its setup block.
        /// </summary>
        private static SpaceClaim.Api.V251.Display.Graphic s_contactGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_lockGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_ballJointGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_rotateGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_arrowGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_conveyorDirectionConeGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_xGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_yGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_zGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_xObserverGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_yObserverGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_zObserverGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_emitterGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_particleGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_sensorGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_surfaceModifierGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_centerOfMassGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_centerOfMassXGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_centerOfMassYGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_centerOfMassZGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_velocityVectorGraphic;

        private static SpaceClaim.Api.V251.Display.Graphic s_hookGraphic;
        private static SpaceClaim.Api.V251.Display.Graphic s_springGraphic;

        /// <summary>
        /// Finalizer path: passes false so only the unmanaged-side cleanup in Dispose(bool) runs.
        /// Event unhooking and controller cleanup are skipped there.
        /// </summary>
        ~SelsaToPlugin()
        {
            Dispose(false);
        }
   
        /// <summary>
        /// Reports whether LicenseControl has basic features enabled. Connect calls it but does not
        /// use the result.
        /// </summary>
        private static bool CheckLicense()
        {
            return LicenseControl.IsBasicEnabled;
        }

        public static bool IsCefInitialized => s_cefInitialized;

        /// <summary>
        /// Null until Initialize has created the tab.
        /// </summary>
        public static PanelTab PlaybackViewPanelTab
        {
            get => s_playbackViewPanelTab;
        }

        /// <summary>
        /// Each of these getters returns the matching static graphic as it is, including null
        /// before SetupGraphicPrimitives has run.
        /// </summary>
        public static SpaceClaim.Api.V251.Display.Graphic ContactGraphic => s_contactGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic ArrowGraphic => s_arrowGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic ConveyorDirectionCone => s_conveyorDirectionConeGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic RotateGraphic => s_rotateGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic LockGraphic => s_lockGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic BallJointGraphic => s_ballJointGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic XGraphic => s_xGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic YGraphic => s_yGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic ZGraphic => s_zGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic XObserverGraphic => s_xObserverGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic YObserverGraphic => s_yObserverGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic ZObserverGraphic => s_zObserverGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic CenterOfMassXGraphic => s_centerOfMassXGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic CenterOfMassYGraphic => s_centerOfMassYGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic CenterOfMassZGraphic => s_centerOfMassZGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic CenterOfMassOrigoGraphic => s_centerOfMassGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic VelocityVectorGraphic => s_velocityVectorGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic HookGraphic => s_hookGraphic;
        public static SpaceClaim.Api.V251.Display.Graphic SpringGraphic => s_springGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic SensorGraphic => s_sensorGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic EmitterGraphic => s_emitterGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic ParticleGraphic => s_particleGraphic;

        public static SpaceClaim.Api.V251.Display.Graphic SurfaceModifierGraphic => s_surfaceModifierGraphic;

        /// <summary>
        /// Set before any cleanup in Dispose(bool), so a second call from ApplicationExitAgreed or
        /// the finalizer returns at once.
        /// </summary>
        public bool disposed = false;
        private const string DEFAULT_APP_USER_MODEL_ID = "SpaceClaim";

        /// <summary>
        /// The parameterless form behaves like a fresh connect, so the logger gets initialized.
        /// </summary>
        public bool Connect()
        {
            return Connect(false);
        }

        /// <summary>
        /// Setup happens in two stages. Path, logging, license, AGX and CEF steps run inside the
        /// try, and any exception there returns false. When that happens, no graphics are built and
        /// no event handlers are attached.
        /// </summary>
        public bool Connect(bool attach)
        {
            try
            {
                // Runs first so PATH and the agxIO search paths are already in place when AGX and
                // CEF load afterwards.
                InitalizePath();

                // An attaching connect skips Logger.Init and keeps whatever logger state already
                // exists.
                if (!attach)
                {
                    Logger.Init(DocumentPath);
                }
                
                CheckLicense();

                InitiateAgx();
                InitiateCef();
            }
            catch (Exception exception)
            {
                // The failure is reported both to the host status bar and to the log, then Connect
                // returns false.
                Application.ReportStatus("Can\'t load DraneMex: " + exception.ToString(), StatusMessageType.Information, (Task)null);
                Logger.Error(null, exception.ToString());
                return false;
            }

            // Cleanup runs on its own thread, so Connect does not wait for the journal deletion to
            // finish.
            CleanupOldJournals();
            SetupGraphicPrimitives();
            // These subscriptions are balanced by the unsubscriptions in Disconnect.
            // ApplicationExitAgreed is not among the ones removed there.
            Window.ActiveWindowChanged += OnActiveWindowChanged;

            Application.SessionChanged += SessionChanged;
            Application.SessionRolled += SessionRolled;
            
            Window.WindowSelectionChanged += WindowSelectionChanged;
            Window.WindowPreselectionChanged += WindowPreselectionChanged;

            Application.ExitAgreed += ApplicationExitAgreed;

            return true;
        }

        /// <summary>
        /// Tears down roughly in reverse order of Connect: license, then event handlers, then
        /// simulation controllers, then temp files, AGX and CEF.
        /// </summary>
        public void Disconnect()
        {
            LicenseControl.Close();
            Window.WindowPreselectionChanged -= WindowPreselectionChanged;
            Window.WindowSelectionChanged -= WindowSelectionChanged;

            Application.SessionRolled -= SessionRolled;
            Application.SessionChanged -= SessionChanged;
            Window.ActiveWindowChanged -= OnActiveWindowChanged;

            // Controllers are cleaned up before AGX is shut down, so any AGX objects they hold are
            // released while the engine is still running.
            SimulationController.CleanUpSimulationControllers();

            TempFileManager.DeleteAllTempFiles();
            ShutdownAgx();

            ShutdownCef();
        }

        /// <summary>
        /// Loads CEF and asks ExecuteProcess whether this is a subprocess. The result -1 means this
        /// is the browser process, which then initializes the runtime. Any other value leaves CEF
        /// uninitialized and s_cefInitialized false.
        /// </summary>
        private void InitiateCef()
        {
            Xilium.CefGlue.CefRuntime.Load();
            // CEF gets a single empty argument rather than the host's own command line.
            var cmdLine = new string[] { "" };
            var mainArgs = new CefMainArgs(cmdLine);

            PlotApp app = new PlotApp();
            // The same PlotApp instance is passed to both ExecuteProcess and Initialize.
            int cefResult = Xilium.CefGlue.CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);

            if (cefResult == -1)
            {
                s_cefInitialized = true;

                var cefSettings = new Xilium.CefGlue.CefSettings();

                // If MultiThreadedMessageLoop is false (single threaded) one must call
                // CefRuntime.DoMessageLoopWork manually each and every frame (while idle)
                // but if set to true it is not required.
                cefSettings.MultiThreadedMessageLoop = true;

                // Logging is disabled through LogSeverity, so the LogFile name only matters if the
                // severity is changed.
                cefSettings.NoSandbox = true;
                cefSettings.LogSeverity = CefLogSeverity.Disable;
                cefSettings.LogFile = "Plot.log";
                CefRuntime.Initialize(mainArgs, cefSettings, app, IntPtr.Zero);

                // With MultiThreadedMessageLoop set to true above, this idle-time pump is never
                // attached. It only becomes active if that setting is turned off.
                if (!cefSettings.MultiThreadedMessageLoop)
                    System.Windows.Forms.Application.Idle += (sender, e) => { Xilium.CefGlue.CefRuntime.DoMessageLoopWork(); };
            }
        }

        /// <summary>
        /// Only resets the initialization flag. It makes no call into CefRuntime.
        /// </summary>
        public void ShutdownCef()
        {
            if (IsCefInitialized)
            {
                s_cefInitialized = false;
            }
        }

        /// <summary>
        /// Starts AGX, enables thread-safe entity creation, and picks the worker thread count.
        /// </summary>
        private void InitiateAgx()
        {
            using (new ScopeLogger(null, "ReEnginner.InitiateAgx(Document)"))
            {
                agx.agxSWIG.init();
                agx.agxSWIG.setEntityCreationThreadSafe(true);

                // A negative configured value means automatic. Zero or any positive value is
                // passed to AGX unchanged.
                int threads = ApplicationValues.NumberOfThreads;
                // The automatic count is half the logical processors plus one, clamped to 1
                // through 4. For example, 8 processors gives 8/2+1 = 5, clamped to 4; 2 processors
                // gives 2; 1 processor gives 0+1 = 1.
                if (threads < 0)
                    threads = PhysicsUtils.Clamp(System.Environment.ProcessorCount / 2 + 1, 1, 4);
                agx.agxSWIG.setNumThreads((uint)threads);

                // Logs the count AGX reports back, which can differ from the value requested.
                Logger.Info(null, "Telling AGX to use {0} threads", agx.agxSWIG.getNumThreads());
            }
        }

        /// <summary>
        /// Reached from both Disconnect and Dispose(bool).
        /// </summary>
        private void ShutdownAgx()
        {
            using (new ScopeLogger(null, "ReEnginner.ShutdownAgx()"))
            {
                Logger.Info(null, "Shutdown AGX");
                agx.agxSWIG.shutdown();
            }
        }

        /// <summary>
        /// Rebuffers the selection for both values of the boolean flag StructureUtils takes. Events
        /// without a window are ignored.
        /// </summary>
        private void WindowSelectionChanged(object sender, SubjectEventArgs<Window> e)
        {
            Window window = e.Subject;
            if (window == null)
                return;

            StructureUtils.BufferDynamicsObjectsSelection(window, false);
            StructureUtils.BufferDynamicsObjectsSelection(window, true);
        }

        /// <summary>
        /// Same two-pass pattern as WindowSelectionChanged, applied to preselection.
        /// </summary>
        private void WindowPreselectionChanged(object sender, SubjectEventArgs<Window> e)
        {
            Window window = e.Subject;
            if (window == null)
                return;

            StructureUtils.BufferDynamicsObjectsPreselection(window, false);
            StructureUtils.BufferDynamicsObjectsPreselection(window, true);
        }

        /// <summary>
        /// Forwards the current active controller, or null, to SimulationController whenever the
        /// active window changes.
        /// </summary>
        private void OnActiveWindowChanged(object sender, EventArgs e)
        {
            SimulationController.OnActiveSimulationControllerChanged(SimulationController.ActiveSimulationOrNull);
        }

        /// <summary>
        /// Runs the full managed Dispose when the host agrees to exit. That also removes the
        /// culture handler and clears the structure view.
        /// </summary>
        private void ApplicationExitAgreed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Returns false with no side effects when there is no active window, or when its document
        /// is removed or still loading. Otherwise it buffers the document objects and the selection
        /// once per clear of s_dynamicsObjectsBuffered, and returns true along with the document.
        /// </summary>
        private bool BufferDynamicsObjects(out Document document)
        {
            Window window = Window.ActiveWindow;
            document = window?.Document;

            // The null-conditional leaves document null when there is no active window, which
            // takes the same early return as an incomplete document.
            if (document == null || document.IsRemoved || !document.IsComplete)
                return false;

            // When the flag is already set this is skipped, yet the method still returns true, so
            // callers can go ahead with a valid document.
            if (!s_dynamicsObjectsBuffered)
            {
                using (new TimedLog(document, LogLevel.Spam, $"SessionChanged:{nameof(BufferDynamicsObjects)}"))
                {
                    // Objects are buffered before the selection, and each pass runs with false and
                    // then true.
                    StructureUtils.BufferDynamicsObjects(document, false);
                    StructureUtils.BufferDynamicsObjects(document, true);
                    StructureUtils.BufferDynamicsObjectsSelection(window, false);
                    StructureUtils.BufferDynamicsObjectsSelection(window, true);
                }
                s_dynamicsObjectsBuffered = true;
            }
            return true;
        }

        /// <summary>
        /// Buffers if needed. Then, when no simulation is active but the document still carries a
        /// loaded simulation wrapper, it reactivates that document's controller.
        /// </summary>
        private void SessionRolled(object sender, EventArgs e)
        {
            if (!BufferDynamicsObjects(out var document))
                return;

            // Redo of Activate
            if (SimulationController.ActiveSimulationOrNull == null &&
                StructureUtils.LoadSimulationWrapper(document) != null)
            {
                // This branch is only reached when ActiveSimulationOrNull is null and
                // LoadSimulationWrapper finds a wrapper in the document.
                Logger.Info(document, "Redo of Activate detected - reactivating SimulationController");
                SimulationController.ReActivateLoadedDocument(document, true);
            }
        }

        /// <summary>
        /// Buffers at most once and then clears the flag, so the next SessionRolled or
        /// SessionChanged buffers again.
        /// </summary>
        private void SessionChanged(object sender, EventArgs e)
        {
            BufferDynamicsObjects(out var _);
            // Cleared even when BufferDynamicsObjects returned false without buffering.
            s_dynamicsObjectsBuffered = false;
        }

        /// <summary>
        /// Returns the entries that fall outside the 15 most recently written, ready for deletion.
        /// With 15 or fewer entries it returns an empty array.
        /// </summary>
        private ICollection<FileOrDir> ExtractOld<FileOrDir>(ICollection<FileOrDir> arg)
            where FileOrDir : FileSystemInfo
        {
            // Sorts a copy, so the caller's collection is left untouched.
            var carg = new List<FileOrDir>(arg);

            int max = 15;
            if (carg.Count <= max)
                return new FileOrDir[] { };

            // Oldest first by LastWriteTime. For example, with 20 entries, RemoveRange(5, 15)
            // drops the 15 newest and leaves the 5 oldest to return.
            carg.Sort((a, b) => a.LastWriteTime.CompareTo(b.LastWriteTime));
            // Keep newest (by date)
            carg.RemoveRange(carg.Count - max, max);
            return carg;
        }

        /// <summary>
        /// Runs on a new thread and returns at once. A missing journal folder ends the thread
        /// without doing anything.
        /// </summary>
        private void CleanupOldJournals()
        {
            var thread = new Thread(() =>
            {
                var jdi = new DirectoryInfo(TempJournalPath);
                if (!jdi.Exists)
                    return;

                // Folders matching *.customFiles are deleted recursively. Folders and journal
                // files are trimmed separately, so each kind keeps its own 15 newest.
                foreach (var fi in ExtractOld(jdi.GetDirectories("*.customFiles")))
                    try { fi.Delete(true); } catch (Exception) { }
                // Each deletion swallows its own exception, so one locked file does not stop the
                // rest. Only journal file deletions are logged.
                foreach (var fi in ExtractOld(jdi.GetFiles("*.agxJournal")))
                    try { Logger.Info(null, "Deleting old journal: " + fi.FullName); fi.Delete(); } catch (Exception) { }
            });

            thread.Start();
        }

        /// <summary>
        /// Builds every shared graphic the same way: a one-primitive list from a wrapper factory, a
        /// fixed transform, and hidden mesh edges. Runs once per successful Connect and replaces
        /// any earlier instances.
        /// </summary>
        private void SetupGraphicPrimitives()
        {
            using (new ScopeLogger(null, nameof(SetupGraphicPrimitives)))
            {
                // The list variable is reassigned to a new list before each graphic, so no graphic
                // shares a primitive list with another.
                var graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(SimulationWrapper.CreateContactPrimitive());
                s_contactGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                // Quarter-turn rotations about the X axis and about the Y axis, plus the opposite
                // quarter-turn about Y. They reorient primitives built along one axis; graphics
                // that need no reorientation use Matrix.Identity.
                Matrix rotTransY = Matrix.CreateRotation(Line.Create(Point.Origin, Direction.DirX), System.Math.PI / 2.0);
                Matrix rotTransZ = Matrix.CreateRotation(Line.Create(Point.Origin, Direction.DirY), System.Math.PI / 2.0);
                Matrix backTransZ = Matrix.CreateRotation(Line.Create(Point.Origin, Direction.DirY), -System.Math.PI / 2.0);

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateLockPrimitive());
                // Lock, ball joint, arrow and rotate graphics share the quarter-turn about X.
                s_lockGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    rotTransY,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateBallJointPrimitive());
                s_ballJointGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    rotTransY,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateArrowPrimitive());
                s_arrowGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    rotTransY,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateConveyorDirectionConePrimive());
                // The conveyor cone uses the negative quarter-turn about Y, while the spring below
                // uses the positive one.
                s_conveyorDirectionConeGraphic = SpaceClaim.Api.V251.Display.Graphic.Create(
                    null,
                    graphic,
                    null,
                    backTransZ,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateSpringPrimitive());
                s_springGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    rotTransZ,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateRotateArrowPrimitive());
                s_rotateGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    rotTransY,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );


                // X, Y and Z

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                // The observer axis graphics come from ObserverWrapper and are distinct from the
                // constraint axis graphics built right after them from ConstraintWrapper.
                graphic.Add(ObserverWrapper.CreateXAxis());
                s_xObserverGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ObserverWrapper.CreateYAxis());
                s_yObserverGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ObserverWrapper.CreateZAxis());
                s_zObserverGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );
                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateXPrimitive());
                s_xGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateYPrimitive());
                s_yGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ConstraintWrapper.CreateZPrimitive());
                s_zGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                // Center of Mass
                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(RigidBodyWrapper.CreateXPrimitive());
                s_centerOfMassXGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );


                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(RigidBodyWrapper.CreateYPrimitive());
                s_centerOfMassYGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(RigidBodyWrapper.CreateZPrimitive());
                s_centerOfMassZGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(RigidBodyWrapper.CreateCenterOfMassPrimitive());
                s_centerOfMassGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                // Velocity vector
                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(RigidBodyWrapper.CreateVelocityVectorPrimitive());
                s_velocityVectorGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                // Hook graphics
                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(HookWrapper.CreateHookPrimitive());
                s_hookGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(EmitterWrapper.CreateEmitterPrimitive());
                s_emitterGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(SensorWrapper.CreateSensorPrimitive());
                s_sensorGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );

                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(SurfaceModifierWrapper.CreateSurfaceModifierPrimitive());
                s_surfaceModifierGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );
                graphic = new List<SpaceClaim.Api.V251.Display.Primitive>();
                graphic.Add(ParticleSystemWrapper.CreateParticlePrimitive());
                s_particleGraphic = SpaceClaim.Api.V251.Display.Graphic.Create
                (
                    null,
                    graphic,
                    null,
                    Matrix.Identity,
                    SpaceClaim.Api.V251.Display.MeshEdgeDisplay.Hide
                );
            }
        }

        /// <summary>
        /// Registers everything the host needs for the UI. Any exception stops the remaining steps,
        /// is logged, and shows a message box unless test mode is on.
        /// </summary>
        public void Initialize()
        {
            using (new ScopeLogger(null, "AddIn.Initialize"))
            {
                try
                {
                    // Capsules are initialized before the playback tab is created, since the tab
                    // is built from ModificationManager.PlaybackControllerViewCapsule.Command.
                    InitializeCapsules();

                    // Handlers, property displays and options pages are all taken from
                    // ModificationManager and registered one by one.
                    foreach (FileSaveHandler fileSaveHandler in ModificationManager.FileSaveHandlers)
                        Application.AddFileHandler(fileSaveHandler);

                    foreach (FileOpenHandler fileOpenHandler in ModificationManager.FileOpenHandlers)
                        Application.AddFileHandler(fileOpenHandler);

                    foreach (PropertyDisplay propertyDisplay in ModificationManager.PropertyDisplays)
                        Application.AddPropertyDisplay(propertyDisplay);

                    foreach (OptionsPage optionsPage in ModificationManager.OptionsPages)
                        Application.AddOptionsPage(optionsPage);

                    // Called for its side effect; the returned view is discarded.
                    StructureViewWrapper.GetStructureView();

                    var playbackControllerView = new PlaybackControllerView();

                    // The view is placed in a WinForms ElementHost because PanelTab takes a
                    // WinForms control.
                    s_playbackControlHost = new System.Windows.Forms.Integration.ElementHost();
                    s_playbackControlHost.Child = playbackControllerView;

                    s_playbackViewPanelTab = PanelTab.Create(ModificationManager.PlaybackControllerViewCapsule.Command, s_playbackControlHost, /*StatusBar*/ Panel.Bottom);

                    // Called only on this first view. OnCultureChanged creates a replacement view
                    // without this call.
                    playbackControllerView.RegisterMouseWheel();

                    // Document and selection events here go to ModificationManager, while Connect
                    // attaches the plugin's own selection handlers separately.
                    Document.DocumentCompleted += ModificationManager.OnDocumentCompleted;
                    Document.DocumentSaved += ModificationManager.OnDocumentSaved;
                    Document.DocumentSaving += ModificationManager.OnDocumentSaving;

                    Application.ContextMenuOpening += ModificationManager.OnContextOpen;
                    Window.WindowSelectionChanged += ModificationManager.OnSelectionChanged;

                    // Subscribed only after the host exists, since OnCultureChanged dereferences
                    // s_playbackControlHost.
                    Options.CultureChanged += OnCultureChanged;

                    // Granular capsules and displays are set up last, so an exception earlier in
                    // this block skips them.
                    InitializeGranular();
                }
                catch (Exception x)
                {
                    string str = string.Format(Properties.Resources.CriticalExceptionMessage, x.Message);
                    Logger.Error(null, str);
                    Logger.Error(null, x.ToString());

                    // Only IsTestMode suppresses this box; the other NoPopups conditions do not.
                    if (!IsTestMode)
                        System.Windows.Forms.MessageBox.Show(str, "Caught exception", System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }
            }
        }

        /// <summary>
        /// True when the test mode variable is "1", the IsRunningFromJenkins check passes, or
        /// SC_DYNAMICS_NO_POPUPS equals "1".
        /// </summary>
        public static bool NoPopups => IsTestMode || IsRunningFromJenkins || System.Environment.GetEnvironmentVariable("SC_DYNAMICS_NO_POPUPS") == "1";

        /// <summary>
        /// Hides AddIn.ExecuteWindowsFormsCode. When NoPopups is true, the task is dropped instead
        /// of being run.
        /// </summary>
        public static new void ExecuteWindowsFormsCode(ThreadStart task)
        {
            if (NoPopups) // Different in test mode.
                return;

            AddIn.ExecuteWindowsFormsCode(task);
        }

        /// <summary>
        /// Environment variables are read on each access, so changing them at runtime changes the
        /// result.
        /// </summary>
        public static bool IsTestMode =>
            System.Environment.GetEnvironmentVariable("SC_DYNAMICS_TESTMODE") == "1";

        /// <summary>
        /// Compares the variable against the exact string "-jenkins".
        /// </summary>
        public static bool IsRunningFromJenkins =>
            System.Environment.GetEnvironmentVariable("RUN_FROM_JENKINS") == "-jenkins";

        /// <summary>
        /// Initializes each capsule and pins its command with Api.KeepAlive.
        /// </summary>
        private static void InitializeCapsules()
        {
            using (new ScopeLogger(null, "Adding capsules"))
            {
                foreach (CommandCapsule commandCapsule in ModificationManager.CommandCapsules)
                {
                    commandCapsule.Initialize();
                    Api.KeepAlive(commandCapsule.Command, true);
                }
            }
        }

        /// <summary>
        /// Same capsule pattern as InitializeCapsules, applied to the granular set, plus
        /// registration of the granular property displays.
        /// </summary>
        public void InitializeGranular()
        {
            foreach (CommandCapsule commandCapsule in GranularModificationManager.CommandCapsules)
            {
                commandCapsule.Initialize();
                Api.KeepAlive(commandCapsule.Command, true);
            }

            foreach (PropertyDisplay propertyDisplay in GranularModificationManager.PropertyDisplays)
                Application.AddPropertyDisplay(propertyDisplay);
        }

        /// <summary>
        /// Replaces the playback view with a fresh one so its text is rebuilt for the new culture.
        /// The old view is unregistered first.
        /// </summary>
        public static void OnCultureChanged(object sender, EventArgs e)
        {
            // The pattern match skips unregistration if the host's child is not a
            // PlaybackControllerView.
            if (s_playbackControlHost.Child is PlaybackControllerView child) {
              child.UnregisterPlaybackControllerView();
            }
            PlaybackControllerView newPlaybackControllerView = new PlaybackControllerView();
            s_playbackControlHost.Child = newPlaybackControllerView;
        }

        /// <summary>
        /// Returns the ribbon markup stored in the resources.
        /// </summary>
        public string GetCustomUI()
        {
            return Properties.Resources.Ribbon;
        }

        /// <summary>
        /// Appends the path to the agxIO file path list for the given kind. Called several times,
        /// so it can build up multiple entries.
        /// </summary>
        private void AddPath(String path, agxIO.Environment.Type environType)
        {
            // Register DLL path by setting PATH so we know of dependent plugins.
            agxIO.Environment.instance().getFilePath(environType).pushbackPath(path);
        }

        /// <summary>
        /// Works out the main plugin folder and applies it to PATH and the agxIO search paths, then
        /// copies the Python settings into static fields.
        /// </summary>
        private void InitalizePath()
        {
            string mainPath = null;

            //Check if installation path is set.
            object installValue = RegistryUtils.GetRegistryValue("InstallationPath", "");
            // The registry value counts as an installation only if it is a non-empty string naming
            // a folder that exists.
            if (installValue != null)
            {
                mainPath = (string)installValue;
            }

            if (mainPath != null && mainPath.Length > 0 && Directory.Exists(mainPath))
            {
                s_pluginIsInstalled = true;
            }
            else
            {
                s_pluginIsInstalled = false;
                // When the installation check fails, a fixed default folder is used and
                // PluginIsInstalled stays false.
                mainPath = @"C:\ProgramData\SpaceClaim\Addins\DraneMex";
            }

            // This override runs after the install check, so s_pluginIsInstalled still reflects
            // the registry result rather than this folder.
            if(IsRunningFromJenkins)
            {
                string jenkinsPath = @"C:\ProgramData\SpaceClaim\Addins\DraneMexJenkins";
                mainPath = jenkinsPath;
            }

            // Empty when the default Python is used. Otherwise it holds the custom environment
            // plus a separator.
            string pythonEnvPath = "";
            if (!ApplicationValues.UseDefaultPythonEnvironment)
            {
                pythonEnvPath = ApplicationValues.CustomPythonEnvironment + ";";
            }

            // Prepends the folders, so the custom Python environment, then the main folder, are
            // searched before the existing PATH entries.
            System.Environment.SetEnvironmentVariable("PATH", pythonEnvPath + mainPath + ";" + System.Environment.GetEnvironmentVariable("PATH"));

            // The main folder is always added as a binary path.
            AddPath(mainPath, agxIO.Environment.Type.BINARY);

            // The plugins and data folders, and the main folder as a resource path, are only added
            // when the registry install check passed.
            if (s_pluginIsInstalled)
            {
                AddPath(mainPath + "/plugins", agxIO.Environment.Type.RESOURCE);
                AddPath(mainPath + "/plugins", agxIO.Environment.Type.BINARY);
                AddPath(mainPath + "/data", agxIO.Environment.Type.BINARY);
                AddPath(mainPath, agxIO.Environment.Type.RESOURCE);
            }

            s_pluginPath = mainPath;

            // Snapshot of the Python settings read through the static properties at the end of the
            // class.
            s_useDefaultPythonEnvironment = ApplicationValues.UseDefaultPythonEnvironment;
            s_customPythonEnvironment = ApplicationValues.CustomPythonEnvironment;
            s_pythonCustomScriptsPaths = ApplicationValues.PythonCustomScriptsPaths;
        }

        /// <summary>
        /// Standard dispose pattern: does the full cleanup, then stops the finalizer from running
        /// it again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true from Dispose() and false from the finalizer. Only the true path
        /// touches other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Set before cleanup, so even if a later step throws, a repeat call does not run it
            // again.
            disposed = true;

            // Managed cleanup removes the culture handler, clears simulation controllers and
            // clears the structure view.
            if (disposing)
            {
                // dispose managed state (managed objects).
                Options.CultureChanged -= OnCultureChanged;
                SimulationController.CleanUpSimulationControllers();
                StructureViewWrapper.ClearStructureView();
            }

            // These run on both paths, including the finalizer.
            TempFileManager.DeleteAllTempFiles();
            ShutdownAgx();
            ShutdownCef();
        }

        /// <summary>
        /// Read from ApplicationValues on each access rather than cached.
        /// </summary>
        public static string DocumentPath => ApplicationValues.WorkingDirectory;

        /// <summary>
        /// Journal folder under the working directory, joined with a backslash. Used by
        /// CleanupOldJournals.
        /// </summary>
        public static string TempJournalPath => DocumentPath + "\\Journals";

        /// <summary>
        /// The same host whose child OnCultureChanged replaces.
        /// </summary>
        public static ElementHost PlaybackControlHost => s_playbackControlHost;

        /// <summary>
        /// The resolved main folder, or null if Connect failed before InitalizePath finished.
        /// </summary>
        public static string PluginPath => s_pluginPath;

        /** True if properly installed */
        public static bool PluginIsInstalled => s_pluginIsInstalled;

        /** True if the included python interpreter is to be used */
        public static bool UseDefaultPythonEnvironment => s_useDefaultPythonEnvironment;

        /** The path to the custom python interpreter to use */
        public static string CustomPythonEnvironment => s_customPythonEnvironment;

        /** The path to a list of scripts to be interpreted using the custom interpreter */
        public static string PythonCustomScriptsPaths => s_pythonCustomScriptsPaths;
    }
}
