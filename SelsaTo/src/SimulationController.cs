using agxIO;
using SelsaTo.Extensibility;
using SelsaTo.TimelineControlImp;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Application = SpaceClaim.Api.V251.Application;
using Math = System.Math;
using Task = SpaceClaim.Api.V251.Task;
using Vector = SpaceClaim.Api.V251.Geometry.Vector;
using Environment = System.Environment;

namespace SelsaTo
{
    // The SimulationController class extends the animator class from SC and has the main loop. It houses the simulation data,
    // events and all data relating to a particular document.
	public class SimulationController : Animator
	{
		/// <summary>
		/// Session name used both when a new journal recording is started and when LoadRecording
		/// reopens a journal, so a journal is reopened under the name it was recorded with.
		/// LoadJournal also stores it as the current session.
		/// </summary>
		public const string DEFAULT_SESSION_NAME = "Recording";
		/// <summary>
		/// One key serves two stores: RecordGUIDToJournal writes the structure revision GUID into
		/// the journal under it, and BeforeSaveJournal writes the same GUID as a text attribute on
		/// the main part. LoadJournal reads both back and discards the journal when they differ.
		/// </summary>
		public const string JOURNAL_GUID_KEY = "SimulationStructureRevisionGUID";
		public const double MIN_FREQUENCY = 100d;
		public const double MAX_FREQUENCY = 1e+08;
		/// <summary>
		/// Starter text for analysis scripts with OnStart, OnStep and OnStop hooks; unlike the
		/// simulation template below, its comments describe the hooks as also firing during
		/// playback.
		/// </summary>
		public const string DEFAULT_ANALYSIS_PYTHON_SCRIPT = "from Momentum import v1\r\n\r\n# Analysis script template\r\n\r\n# Access the simulation using:\r\nsim = v1.getSimulation()\r\n\r\n# Triggered at start of Recording and playback of a simulation (including continuing)\r\ndef OnStart(time):\r\n    pass\r\n\r\n# Triggered every time step during recording and playback of a simulation\r\ndef OnStep(time):\r\n    pass\r\n\r\n# Triggered when a recording/playback is stopped\r\ndef OnStop(time):\r\n    pass\r\n";
		public const string DEFAULT_SIMULATION_PYTHON_SCRIPT = "from Momentum import v1\r\n\r\n# Simulation script template\r\n\r\n# Access the simulation using:\r\nsim = v1.getSimulation()\r\n\r\n# Triggered at start of Recording of a simulation (including continuing)\r\ndef OnStart(time):\r\n    pass\r\n\r\n# Triggered every time step during recording of a simulation\r\ndef OnStep(time):\r\n    pass\r\n\r\n# Triggered when a recording is stopped\r\ndef OnStop(time):\r\n    pass\r\n";
		public const int PYTHON_SCRIPT_NO_ERROR_CODE = 0;

		/// <summary>
		/// Static event raised by OnActiveSimulationControllerChanged; the sender is the newly
		/// active controller, which may be null when the active window has none.
		/// </summary>
		public static event EventHandler ActiveSimulationControllerChanged;

        /// <summary>
        /// Raised by OnSimulationControllerRemoved while the controller is still in
        /// s_simulationControllers, just before RemoveSimulationController drops it from the
        /// registry.
        /// </summary>
        public event EventHandler SimulationControllerRemoved;

		// Used to call methods etc without having to pass around sim
		protected static ConcurrentDictionary<SimulationController, int> s_simulationControllers = new ConcurrentDictionary<SimulationController, int>();

		// Events and event callers
		public event EventHandler<ChangedEventArgs> Changed;
		/// <summary>
		/// The parameterless events below are raised through HandleOnEvent with this controller as
		/// sender and EventArgs.Empty; an event without subscribers is skipped.
		/// </summary>
		public event EventHandler SynchronizedChanged;
		public event EventHandler BeforeStep;
		public event EventHandler HaveStepped;
		public event EventHandler AnimationStep;
		public event EventHandler BeforePlay;
		public event EventHandler Recording;
		public event EventHandler Stopped;
		public event EventHandler Paused;
		public event EventHandler BeforeJump;
		public event EventHandler FrequencyChanged;
		public event EventHandler DurationChanged;
		public event EventHandler StrideChanged;
		public event EventHandler Truncated;
		public event EventHandler AnimationCompleted;
		public event EventHandler<ScriptingEnabledChangedEventArgs> ScriptingEnabledChanged;
        public event EventHandler DynamicsObjectRemoved;

        public event EventHandler RigidBodiesChanged;
        /// <summary>
        /// Raises RigidBodiesChanged directly rather than through HandleOnEvent, with the same null
        /// check and empty arguments.
        /// </summary>
        public void OnRigidBodiesChanged()
        {
            if (RigidBodiesChanged != null)
                RigidBodiesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The three AGX callback objects are created in the constructor and handed to
        /// SimulationData; keeping them in fields ties their lifetime to this controller. Each
        /// finds its owning controller again through TryGetSimulationFromController.
        /// </summary>
        private PreStepCallback m_preStepCallback;
        private PostStepCallback m_postStepCallback;
        private ErrorCallback m_errorCallback;
        private PlotContainer m_plotContainer;

        /// <summary>
        /// Read by PostStepCallback through ShouldPushTransforms: while false, the post-step work
        /// (pausing at frame boundaries, Excel reads, rigid-condition checks and posting
        /// StepFinished) is skipped. JumpToFrame sets it from its argument and restores true once
        /// the jump has been issued.
        /// </summary>
        private bool m_pushTransforms = true;

		// Relationship between GUIDs and Journal files
		private string m_journalPath = "";

		public SimulationData SimulationData { get { return m_simulationData; } }

		/// <summary>
		/// Cleared when the temporary journal directory cannot be created, when a journal recording
		/// fails to start, or by ErrorCallback. Step, Play, JumpToFrame, EndPlayback and Advance
		/// return early while it is false, and LoadJournal and SaveJournal show an error instead.
		/// </summary>
		private bool m_validSimulation = true;

		/// <summary>
		/// m_isRunning is set by the first Advance after Play and cleared by Pause; m_isPausing is
		/// set in Pause and cleared near the end of OnCompleted, and while set it blocks the resume
		/// in Advance and structure sync in ShouldSynchronizeChange.
		/// </summary>
		private bool m_isRunning = false;
		private bool m_isPausing = false;
		/// <summary>
		/// True only around the initial TaskStructSync in ActivatePlugin. During that pass
		/// StructureSynchronization keeps the existing structure revision GUID, SceneChanged keeps
		/// AcceptableEndTime, and UpdateDynamicsObjects also refreshes cables.
		/// </summary>
		private bool m_firstSync = false;
		public bool FirstSyncInProgress { get { return m_firstSync; } }
		/// <summary>
		/// Applies the latest AGX state to the document; Advance calls Apply on the first frame and
		/// on each later frame that passes its pacing checks.
		/// </summary>
		private SimulationApplyLoop m_simulationApplyLoop;

		// attributes needed for video dump
		private bool m_videoCapture = false;
		/// <summary>
		/// Mirrors the AGX repeat setting: the Repeat setter forwards it immediately, and Stop,
		/// LoadJournal, SaveJournal and LoadRecording apply it again after the journal track is
		/// stopped or reopened.
		/// </summary>
		private bool m_repeat = false;
		/// <summary>
		/// True while PushTransforms copies AGX state into document objects; exposed as
		/// PushingTransforms.
		/// </summary>
		private bool m_isPushingTransforms = false;
		public bool PushingTransforms { get { return m_isPushingTransforms; } }
        /// <summary>
        /// True only while LoadJournal runs PhysicsSynchronization; exposed as LoadingJournal.
        /// </summary>
        private bool m_loadingJournal = false;

		// simulation needs to be synced up in terms of numbers of frames, not the simulation time
		private double m_storedAcceptableEndTime = double.PositiveInfinity;
		/// <summary>
		/// Holds the AcceptableEndTime seen before the latest change. On undo/redo SessionChanged
		/// truncates to the smaller of this and the wrapper's current value, then stores the
		/// current value here; SceneChanged resets it to infinity.
		/// </summary>
		public double StoredAcceptableEndTime { get { return m_storedAcceptableEndTime; } set { m_storedAcceptableEndTime = value; } }
		/// <summary>
		/// Number of AGX frames per displayed frame, set by OnStrideChanged. Frame counts given to
		/// callers are divided by it and frames passed to AGX are multiplied: with stride 4 and
		/// start frame 10, AGX frame 22 reads as CurrentFrame (22 - 10) / 4 = 3, and JumpToFrame(3)
		/// targets AGX frame 10 + 12 = 22.
		/// </summary>
		private uint m_cachedStride = 1;

		// when user is running, the state must be record, when he replays he needs to be able to enter state
        private bool m_isRunningRecording = false;
		/// <summary>
		/// Set true by Stop and by a successful LoadJournal or SaveJournal reopen, cleared by
		/// EndPlayback. It selects the NextTime = 0 handling in Advance and the end-of-journal
		/// branches in UpdateViewAndPush.
		/// </summary>
		private bool m_playbackMode = false;
		/// <summary>
		/// True when SimulationData has no active AGX simulation, meaning PhysicsSynchronization
		/// would have to build one before stepping or playing.
		/// </summary>
		public bool NeedsPhysicsSynchronization { get { return !m_simulationData.HasActiveSimulation; } }
		/// <summary>
		/// NoSceneChanged turns StructureSynchronization into a dry run: a detected structural
		/// change sets LoadFailed instead of resetting the scene. CheckDesignBodySafety sets it
		/// around its second sync and reads LoadFailed afterwards.
		/// </summary>
		public bool NoSceneChanged { get { return m_noSceneChanged; } set { m_noSceneChanged = value; } }
		public bool LoadFailed { get { return m_loadFailed; } }
        private bool m_noSceneChanged = false;
        private bool m_loadFailed = false;
        /// <summary>
        /// Body reported by CheckDesignBodySafety when its dry-run sync fails; set through
        /// SetChangedDesignBody and cleared at the start of each check.
        /// </summary>
        private DesignBodyMesh m_changedBody = null;

		private bool m_saved = false;

		private Document m_document;
        public Document Document { get { return m_document; } }

		/// <summary>
		/// While false, the next StructureSynchronization counts as a structural change even if no
		/// wrapper reports one; Activate clears it, so the first sync after activation resets the
		/// scene.
		/// </summary>
		private bool m_hasStructureSynced = false;
		public bool HasStructureSynced { get { return m_hasStructureSynced; } set { m_hasStructureSynced = value; } }

        public int JumpDelayTimeMs { get; set; }

		// Communication with agx and simulation, initialized when a simulation is current
        private SimulationData m_simulationData;
		/// <summary>
		/// Count of pending single steps. Step adds the stride, JumpToFrame adds one when it pushes
		/// transforms while idle, and StepFinished subtracts one per finished step; while it is
		/// above zero, ShouldSynchronizeChange returns false, so document changes made by the steps
		/// do not trigger a structure sync.
		/// </summary>
		private uint m_singleSteps = 0;
		/// <summary>
		/// AGX index of the first frame of the current recording, refreshed after stopRecording
		/// succeeds; it is subtracted in EndFrame and CurrentFrame and added in JumpToFrame.
		/// </summary>
		private ulong m_startFrame = 0;
		public ulong StartFrame { get { return m_startFrame; } }

		// AGX Frame End, Current and Current time
		public ulong EndFrame
		{
			// Example: last frame index 110, start frame 10 and stride 4 give (110 - 10) / 4 = 25.
			// Integer division drops a trailing partial stride, so a last index of 113 also gives
			// 103 / 4 = 25.
			get 
			{
				ulong end = SimulationData.SimulationController.getLastFrameIndex() - m_startFrame;
				return end == 0u ? end
					: end / m_cachedStride;
			}
		}
		public ulong CurrentFrame
		{
			get 
			{
				// Same conversion as EndFrame for the controller's current frame index: with start
				// frame 10 and stride 4, AGX index 30 reads as displayed frame 5.
				ulong current = m_simulationData.SimulationController.getCurrentFrameIndex() - m_startFrame;
				return current == 0u ? current
					: current / m_cachedStride;
			}
		}
		/// <summary>
		/// Both times are rounded to 13 decimal places, so an AGX time such as 0.30000000000000004
		/// reads as 0.3 and compares equal to other values rounded the same way.
		/// </summary>
		public double CurrentTime { get{ return System.Math.Round(m_simulationData.SimulationController.getTime(), 13); } }
        public double EndTime { get { return System.Math.Round(m_simulationData.SimulationController.getLastFrameTimeStamp(), 13); } }

        /// <summary>
        /// Frame and AGX time captured by BeforeSaveJournal before it rewinds the playback;
        /// SaveJournal later jumps back to m_beforeSavingFrame and reports m_beforeSavingTime to
        /// the user.
        /// </summary>
        private double m_beforeSavingTime;
        private ulong m_beforeSavingFrame;

		// Variables needed for making sure time is synced between both simulation and RE
		private string m_currentSession;
		/// <summary>
		/// Makes ShouldIgnoreChanges true while TaskStructSync queues a sync, and SessionChanged
		/// sets it around its OnChanged call when the simulation wrapper has gone.
		/// </summary>
		private bool m_isSynchronizing = false;
		/// <summary>
		/// Set by PostStepCallback when it pauses AGX at a frame boundary or at the end of data;
		/// Advance clears it under the lock and may then resume AGX with play(true).
		/// </summary>
		private Boolean m_tempPaused = false;
        /// <summary>
        /// Set by callbacks to request a halt from the simulation side; the next Advance clears it
        /// and returns 0, and Stop does not touch it.
        /// </summary>
        private bool m_stopping = false;
		/// <summary>
		/// Backing field of NextTime: the AGX time at which PostStepCallback should pause for the
		/// next displayed frame. Advance sets it to 0 when playback sits on the last frame, which
		/// makes ShouldPause true for any current time.
		/// </summary>
		private double m_nextSCFrame;
		/// <summary>
		/// AGX time stamp at the last frame Advance applied; each applied frame replaces it and
		/// adds the step length to it to get NextTime.
		/// </summary>
		private double m_lastTimeStampAGX = 0;
		/// <summary>
		/// m_lastTimeStampSC is the wall-clock time Advance last applied transforms;
		/// m_lastFrameTimeStampSC is updated on every Advance call that passes the first checks,
		/// whether or not it applies anything.
		/// </summary>
		private DateTime m_lastTimeStampSC;
		private DateTime m_lastFrameTimeStampSC;
		/// <summary>
		/// Frame index at the last applied frame; a later smaller index shows that playback moved
		/// backwards, which Advance uses to allow resuming.
		/// </summary>
		private ulong m_lastFrame = 0;
		public bool ShouldPushTransforms { get { return m_pushTransforms; } }

		// Video dump stuff
		private uint m_videoFrame;
		/// <summary>
		/// Video capture state: InitVideoDump sets the folder under the document path and remembers
		/// the active window, and DumpFrame counts captured frames in m_videoFrame.
		/// </summary>
		private string m_videoPath;
		private Window m_videoWindow;

        /// <summary>
        /// Target wall-clock length of one animation frame, 1/30 s, about 0.0333 s. Advance never
        /// lets m_usedFrameLength drop below it.
        /// </summary>
        private static double TARGET_FRAME_LENGTH = 1/30.0;

        // Since selection can be cleared when playing (SimulationController.OnCompleted) we need to store the selection
        private ICollection<IDocObject> m_savedSelection;
        /// <summary>
        /// Tab that was active when Play started; the deferred task in OnCompleted reactivates it
        /// when it is still valid.
        /// </summary>
        private WindowTab m_savedWindowTab;

        /// <summary>
        /// MaterialManager maps AGX contact materials back to material pairs, as
        /// HasRigidConditionsBeenBroken needs, and MassPropertiesManager is built on it to compute
        /// mass properties either asynchronously or synchronously.
        /// </summary>
        private MaterialManager m_materialManager;
        private MassPropertiesManager m_massPropertiesManager;
        /// <summary>
        /// Speed factor copied from the wrapper in Play; Advance multiplies it by the frame length
        /// to get simulated seconds per frame, and Pause writes it back to the wrapper.
        /// </summary>
        private double m_simulationSpeed;
        /// <summary>
        /// Optional Excel link; when valid, the pre-step callback writes values and the post-step
        /// callback reads them while recording.
        /// </summary>
        private ExcelApplication m_excelApplication;
        /// <summary>
        /// Wall-clock seconds assumed for one frame, at least TARGET_FRAME_LENGTH; Advance uses it
        /// for both its pacing test and the step length.
        /// </summary>
        private double m_usedFrameLength;
        /// <summary>
        /// Maximum penetration depth and constraint violation read from the AGX statistics listener
        /// when a running simulation is stopped.
        /// </summary>
        private double m_deepestPenetration;
        private double m_greatestViolation;
        /// <summary>
        /// Backing field of IsScriptingEnabled; assigning through the property also raises
        /// OnScriptingEnabledChanged.
        /// </summary>
        private bool m_pythonScriptingEnabled;
        /// <summary>
        /// Contact errors found by the latest HasRigidConditionsBeenBroken call that checked rigid
        /// conditions; each such call starts a new list.
        /// </summary>
        private List<RigidConditionError> m_rigidErrors;

		public uint NextColorIndex { get; set; }

		/// <summary>
		/// Looks at the controller of the active window, not necessarily this instance, and reports
		/// whether its document has an emitter.
		/// </summary>
		public bool HasEmitter()
		{
			SimulationController sim = ActiveSimulationOrNull;
			return sim != null 
				&& sim.Document.LoadDynamicsObjects().DesignBodyMeshesToEmitters.Count > 0;
		}

		/// <summary>
		/// Same lookup through the active window, reporting whether that document has a particle
		/// system.
		/// </summary>
		public bool HasParticleSystem()
		{
			SimulationController sim = ActiveSimulationOrNull;
			return sim != null
				&& sim.Document.LoadDynamicsObjects().ParticleSystems.Count > 0;
		}

		/// <summary>
		/// True when the active window's document has a registered controller.
		/// </summary>
		public static bool IsCurrentActivated()
		{
			return ActiveSimulationOrNull != null;
		}

		/// <summary>
		/// Also requires granular activation on the active controller's document.
		/// </summary>
		public static bool IsCurrentGranularActivated()
		{
			return IsCurrentActivated()
				&& ActiveSimulationOrNull.Document.IsGranularActivated();
		}

		public Boolean PlaybackMode
		{
			get { return m_playbackMode; }
		}

		public bool Stopping
		{
			get { return m_stopping; }
			set { m_stopping = value; }
		}

        public MaterialManager MaterialManager
        {
            get { return m_materialManager; }
        }

        public MassPropertiesManager MassPropertiesManager
        {
            get { return m_massPropertiesManager; }
        }

        /// <summary>
        /// Raises the static event with the given controller as sender; the sender may be null.
        /// </summary>
        public static void OnActiveSimulationControllerChanged(SimulationController controller)
        {
            if (ActiveSimulationControllerChanged != null)
                ActiveSimulationControllerChanged(controller, EventArgs.Empty);
        }

        /// <summary>
        /// Overload that reports the controller of the active window; Deactivate uses it after
        /// removing itself from the registry.
        /// </summary>
        public static void OnActiveSimulationControllerChanged()
        {
            OnActiveSimulationControllerChanged(ActiveSimulationOrNull);
        }

        /// <summary>
        /// A null controller or one without subscribers raises nothing.
        /// </summary>
        public static void OnSimulationControllerRemoved(SimulationController sim)
        {
            if (sim != null && sim.SimulationControllerRemoved != null)
            {
                sim.SimulationControllerRemoved(sim, EventArgs.Empty);
            }
        }

		/// <summary>
		/// Raises the removal event before TryRemove, so handlers run while the controller is still
		/// registered; for an unregistered controller only the event is raised.
		/// </summary>
		public static void RemoveSimulationController(SimulationController sim)
		{
			SimulationController.OnSimulationControllerRemoved(sim);
			int value;
			s_simulationControllers.TryRemove(sim, out value);
		}

		/// <summary>
		/// Finds the registered controller by reference equality on Document with a linear scan; a
		/// null, invalid or part-less document returns null, as does a document without a
		/// controller.
		/// </summary>
		[Obsolete("Use Document.TryGetSimulationController instead")]
		public static SimulationController TryGetSimulationFromDocument(Document document)
		{
			if (document == null 
				|| ! document.IsValid() 
				|| document.MainPart == null)
			{
				return null;
			}
			foreach ( SimulationController sim in s_simulationControllers.Keys )
			{
				if (sim.Document == document)
				{
					return sim;
				}
			}
			return null;
		}

		/// <summary>
		/// Maps a native AGX controller back to its owner by comparing each registered controller's
		/// SimulationData.SimulationController. The AGX callbacks depend on it, and it returns null
		/// once the owner has left the registry.
		/// </summary>
		public static SimulationController TryGetSimulationFromController(agxSDK.SimulationController sim)
		{   
			foreach (SimulationController simulationController in s_simulationControllers.Keys)
            {
                if (simulationController.m_simulationData.SimulationController == sim)
				{
					return simulationController;
				}
            }
            return null;
		}

		/// <summary>
		/// Set by StructuralChange when SessionChanged sees a command from
		/// m_structuralChangeCommands; while set, SceneChanged skips signalSceneChanged.
		/// SessionChanged clears it at its end.
		/// </summary>
		private bool m_structuralChange = false;
        /// <summary>
        /// While false, frame 1 of Advance re-reads the AGX time stamp and applies transforms
        /// without the pacing test; Play resets it to false before each animation.
        /// </summary>
        private bool m_animiationContinued = false;

		public enum SimulationState
		{
			No_Simulation,
			Simulation_Recording,
			Simulation_Playback,
			Simulation_Playback_Final_Frame,
			Simulation_Playback_Paused
		}

        // Constructor
		private SimulationController(Document document, bool loadPythonJedi) : base()
		{
			// The callbacks are created first because SimulationData receives them in its
			// constructor. Create builds and registers instances through this private constructor,
			// so nothing here touches the registry.
			using (new ScopeLogger(document, "SimulationController.SimulationController(Document)"))
			{
                m_preStepCallback = new PreStepCallback();
                m_postStepCallback = new PostStepCallback();
                m_errorCallback = new ErrorCallback();

                m_document = document;
                m_simulationApplyLoop = new SimulationApplyLoop(this);
                m_hasCalculatedTotalMass = false;
                m_hasCalculatedCombinedCenterOfMass = false;
				m_shouldWritePropertyWarning = true;
                m_plotContainer = new PlotContainer(document);
                m_excelApplication = null;
                m_structureMode = SimulationStructureView.StructureMode.BODIES;
                // Directory creation failure is logged, shown in a message box unless popups are
                // disabled, and leaves m_validSimulation false; the rest of the constructor still
                // runs.
                try
                {
                    if (!Directory.Exists(SelsaToPlugin.TempJournalPath))
                    {
                        Directory.CreateDirectory(SelsaToPlugin.TempJournalPath);
                    }
                }
                catch (Exception e)
                {
                    string message = string.Format(Properties.Resources.CriticalExceptionMessage, Properties.Resources.ErrorInitalizingSimulation);
                    Logger.Warning(document, message + "\n" + e.Message);
                    if (!SelsaToPlugin.NoPopups)
                        MessageBox.Show(message, "Error during initialization", MessageBoxButtons.OK);
                    m_validSimulation = false;
                }

                m_journalPath = this.GetUniqueJournalPath(); // must be called after unique directory has been created

                // SimulationData owns the AGX objects and receives the three callbacks;
                // loadPythonJedi is passed through unchanged.
                m_simulationData = new SimulationData(m_preStepCallback, m_postStepCallback, m_errorCallback, loadPythonJedi);
                m_materialManager = new MaterialManager();
                m_massPropertiesManager = new MassPropertiesManager(m_materialManager);

				// Builds the ignored and structural command-name sets from localized resources;
				// Options_CultureChanged rebuilds them because those names change with the
				// culture.
				this.ReBuildCommandNameList();
                Options.CultureChanged += Options_CultureChanged;

                // A removed document gets neither the DocumentClosed subscription nor the
                // SynchronizedChanged notification.
                if (!this.Document.IsRemoved)
                {
                    Document.DocumentClosed += Document_Closed;
                    OnSynchronizedChanged();
                }
			}
		}

        /// <summary>
        /// Raised by MassPropertiesManager when computation finishes; BeginInvoke moves the
        /// rendering update onto SpaceClaim's UI thread, and it is skipped when no dynamics objects
        /// load by then.
        /// </summary>
        private void MassPropertiesComplete(object sender, MassPropertiesManager.MassPropertiesEventArgs e)
        {
            SpaceClaimUtils.BeginInvoke(() =>
            {
                DynamicsObjects dos = this.Document?.LoadDynamicsObjects();
                if (dos != null)
                    this.UpdateRendering(dos);
            });
        }

        // Drives the animation: called by SpaceClaim for each animation frame. Starts the simulation if needed, applies
        // the latest transforms and decides the next frame.
        public override int Advance(int frame)
		{
            // Returning 0, as the Stopping case below also does, ends the animation. That happens
            // when the simulation is invalid, the document was removed, or no controller is
            // registered for it.
            SimulationController controller = StructureUtils.TryGetSimulationController(this.Document);
            
			if (!ValidSimulation || Document.IsRemoved || controller == null)
			{
				return 0;
			}
			using (new ScopeLogger(this, LogLevel.Spam, "SimulationController.Advance(sc-animation-frame: {0})", frame))
			{
                // lastFrameLength is measured from the last frame whose transforms were applied
                // and currentFrameLength from the previous Advance call; both feed the pacing test
                // further down.
                DateTime now = DateTime.Now;
				System.TimeSpan lastFrameLength = now - m_lastTimeStampSC;
				System.TimeSpan currentFrameLength = now - m_lastFrameTimeStampSC;
                m_lastFrameTimeStampSC = now;
				// Frame 1 starts a run: buffering is switched on, both lengths become zero so the
				// first pacing test starts fresh, and the frame length resets to the 1/30 s
				// target.
				if (frame == 1)
				{
                    Document.BufferDynamicsObjects(true);
					Logger.Info(this, "SimulationController.Advance(sc-animation-frame: {0})", frame);
					m_usedFrameLength = TARGET_FRAME_LENGTH;
					currentFrameLength = now - now;
					lastFrameLength = currentFrameLength;
				}

                // A callback set Stopping to ask for a halt. It is cleared here and 0 is
                // returned, which ends the animation without applying further
                // transforms.
                if(Stopping)
				{
					Stopping = false;
					return 0;
				}

				// endFrame is the recording duration limit from the wrapper in displayed frames;
				// it decides whether recording may resume and drives the frame-counter speed-up at
				// the end.
				DynamicsObjects dos = Document.LoadDynamicsObjects();
				uint endFrame = dos.SimWrapper.SimulationEndFrame;
                bool playbackMode = m_playbackMode;

                // Simulated seconds per displayed frame: with the frame length at its 1/30 s
                // target and speed factor 2 this is about 0.0667 s.
                double stepLength = m_usedFrameLength * m_simulationSpeed;

				//start simulation if its not started
				if (!m_isRunning)
				{
					// First Advance after Play: under the lock, capture the AGX time and frame,
					// set the next pause time, clear any stale temporary pause and mark the
					// controller running. In playback at the last frame NextTime becomes 0 so the
					// post-step callback pauses at once. The AGX callbacks lock the same object,
					// so they do not see these fields half updated.
					lock (this)
					{
						m_lastTimeStampAGX = m_simulationData.Simulation.getTimeStamp();
						m_lastFrame = CurrentFrame;
						NextTime = m_lastTimeStampAGX + stepLength;
                        if (playbackMode && m_lastFrame == EndFrame)
                            NextTime = 0;
                        else
						    NextTime = m_lastTimeStampAGX + stepLength;

						m_lastTimeStampSC = now;
						TemporarilyPaused = false;
						m_isRunning = true;
					}
					// With video capture on, the frame counter restarts and the first frame is
					// counted before AGX starts.
					if (m_videoCapture)
					{
						InitVideoDump();
						DumpFrame();
					}
                    // Current transforms are applied before play() so the view matches the state
                    // AGX starts from.
                    m_simulationApplyLoop.Apply(dos);
					m_simulationData.SimulationController.play(); // start running
				}

				// First frame of a new run: refresh the baseline time, frame and NextTime under
				// the lock and apply transforms, bypassing the pacing test.
				if (frame == 1 && !m_animiationContinued)
				{
					lock (this)
					{
						TemporarilyPaused = false;
						m_lastTimeStampAGX = m_simulationData.Simulation.getTimeStamp();
						m_lastFrame = CurrentFrame;
						NextTime = m_lastTimeStampAGX + stepLength;
						m_lastTimeStampSC = now;
					}
					m_simulationApplyLoop.Apply(dos);
				}
                else if (!m_videoCapture && lastFrameLength.TotalSeconds + currentFrameLength.TotalSeconds / 2 >= m_usedFrameLength)
                {
                    // simulation running wall clock rt simulation
                    double timeStampAGX = m_simulationData.Simulation.getTimeStamp(); // the main difference between AGX timeStamp and SC timeStamp is that deltatime get adjusted in AGX but not in SC
                    // Reached when video capture is off and enough wall time has passed. Example
                    // with m_usedFrameLength 0.0333: lastFrameLength 0.025 and currentFrameLength
                    // 0.02 give 0.025 + 0.02 / 2 = 0.035, which is at least 0.0333, so this frame
                    // is applied; with smaller lengths the call only advances the frame counter.
                    ulong curFrame = CurrentFrame;
                    double frameLengthSC = Math.Min(m_usedFrameLength / lastFrameLength.TotalSeconds, (timeStampAGX - m_lastTimeStampAGX) / m_usedFrameLength);
                    // playback is true when the frame index went backwards since the last applied
                    // frame, as after a jump back to the start; it allows resuming even when
                    // curFrame equals the duration limit.
                    bool playback = m_lastFrame > curFrame;

                    Logger.Spam(this, "sim frame:         {0}", curFrame);
                    Logger.Spam(this, "sim time:          {0}", timeStampAGX);
                    Logger.Spam(this, "sim frames / sec:  {0}", (curFrame - m_lastFrame) / lastFrameLength.TotalSeconds);

                    // unpause records whether the post-step callback had temporarily paused AGX;
                    // the flag is cleared under the lock and acted on only after the transforms
                    // are applied.
                    bool unpause = false;
                    lock (this)
                    {
                        m_lastTimeStampAGX = timeStampAGX;
                        m_lastFrame = curFrame;
                        m_lastTimeStampSC = now;
                        NextTime = m_lastTimeStampAGX + stepLength;
                        if (playbackMode && curFrame == EndFrame)
                            NextTime = 0;
                        else
                            NextTime = m_lastTimeStampAGX + stepLength;

                        if (TemporarilyPaused)
                        {
                            TemporarilyPaused = false;
                            unpause = true;
                        }
                    }

                    // apply new transforms
                    m_simulationApplyLoop.Apply(dos);

                    // another check for amount of data allowed, also take into account playback mode.
                    if (unpause
                        && (endFrame != curFrame || playback || playbackMode)
                        && !m_isPausing && !TemporarilyPaused)
                    {
                        // Resuming needs no real pause in progress and no new temporary pause set
                        // meanwhile; during recording, reaching the duration limit keeps AGX
                        // paused unless playback is involved.
                        m_simulationData.SimulationController.play(true); // temp unpause, restore global time step.
                    }
                }
                else if(m_videoCapture && TemporarilyPaused)
                {
                    //still running, but still want to dump
                    double timeStampAGX = m_simulationData.Simulation.getTimeStamp(); // the main difference between AGX timeStamp and SC timeStamp is that deltatime get adjusted in AGX but not in SC
                    // Video branch: runs only once the post-step callback has paused AGX at a
                    // frame boundary, so each counted frame is one simulated frame regardless of
                    // wall-clock time. Unlike the real-time branch it resumes without checking the
                    // duration limit.
                    ulong curFrame = CurrentFrame;
                    double frameLengthSC = Math.Min(m_usedFrameLength / lastFrameLength.TotalSeconds, (timeStampAGX - m_lastTimeStampAGX) / m_usedFrameLength);

                    bool unpause = false;
                    lock (this)
                    {
                        m_lastTimeStampAGX = timeStampAGX;
                        m_lastFrame = curFrame;
                        m_lastTimeStampSC = now;
						if (playbackMode && curFrame == EndFrame)
							NextTime = 0;
						else
							NextTime = m_lastTimeStampAGX + stepLength;

						if (TemporarilyPaused)
                        {
                            TemporarilyPaused = false;
                            unpause = true;
                        }
                    }
                    m_simulationApplyLoop.Apply(dos);
                    DumpFrame();

                    if (unpause && !m_isPausing && !TemporarilyPaused)
                        m_simulationData.SimulationController.play(true); // temp unpause, restore global time step.
                }
				
				// AnimationStep fires on every Advance that got past the early exits, whether or
				// not transforms were applied.
				OnAnimationStep();
                ModificationManager.PlayStopCapsule.OnAnimationStep();

                // The next frame length follows the measured one but never drops below the 1/30 s
                // target: a 0.05 s frame makes the next step cover 0.05 times the speed factor in
                // simulated seconds, keeping simulated time in step with wall time.
                m_usedFrameLength = Math.Max(TARGET_FRAME_LENGTH, lastFrameLength.TotalSeconds);
				// arbitrary increase in frame count if total stride or frequency results in a large number of frames for user to wait.
				double ratio = CurrentFrame / (double)endFrame;
				// Example: frame 10 with CurrentFrame 50 of endFrame 100 gives ratio 0.5 and jump
				// ceil(10 / 0.5) = 20, so the counter skips to 20; once the ratio is 1 or more,
				// jump is at most frame and the counter just moves to frame + 1.
				int jump = (int)Math.Ceiling(frame / ratio);
				if (jump > frame && ratio != 0)
				{
					return jump;
				}
				return frame + 1;
			}
		}

		// Called when a single step has finished; when the last step is done the controller goes into playback mode.
		public void StepFinished(DynamicsObjects dos)
		{
			// Only finished single steps matter here: with no step pending, or while an animation
			// runs, Advance handles the view instead.
			if (m_singleSteps == 0 || m_isRunning)
				return;
			LogLevel level = LogLevel.Info;
			// Steps triggered during an interaction or with the pick tool active log at Spam level
			// instead of Info.
			if (StructureUtils.LoadActiveDynamicsObjectsSelection().InteractionWrapper != null
				|| SpaceClaimUtils.ActiveTool is PickTool)
			{
				level = LogLevel.Spam;
			}
			using (new ScopeLogger(this, level, "SimulationController.StepFinished"))
			{
				// Last pending step outside playback: Stop without jumping back moves the
				// controller into playback mode, and the plot refresh is queued as a task through
				// the UI thread.
				if (m_singleSteps == 1 && !m_playbackMode)
				{
					//the last single step, make it pausable
					Logger.Log(this, level, "No more steps are to be taken, go into PlaybackMode");
					Stop(false, false);
					SpaceClaimUtils.BeginInvoke(delegate() {
						SpaceClaimUtils.AppendTask( new Task(()=>{UpdatePlots(dos, false);}) );
					});
				}
                // Stop above sets m_playbackMode, so on the last step this block runs as well; it
                // also runs for the last step of a jump issued during playback.
                if (m_singleSteps == 1 && m_playbackMode)
                {
                    Logger.Log(this, level, "Updating view, since we are jumping or done stepping");
                    UpdateViewAndPush(dos, false);
                }
				
				// The check at the top guarantees the unsigned counter is at least 1 here, so the
				// decrement cannot wrap.
				m_singleSteps--;
				Logger.Log(this, level, "Decreasing single steps to {0}", m_singleSteps);
			}
		}

		/// <summary>
		/// Copies the current AGX state into the document inside one unlocked scope: rigid bodies,
		/// observers, cables and sub-bodies first, then rendering updates. success is the AND of
		/// every rigid body push, and constraints are pushed only while it stays true.
		/// </summary>
		public void PushTransforms(DynamicsObjects dos, out bool success)
		{
			using (new ScopeLogger(this, LogLevel.Spam, "SimulationController.PushTransforms"))
			{
                m_isPushingTransforms = true;
				success = true;
				//Copy the transforms from the simulation into the document
				if (!Document.IsRemoved)
				{
                    using (new ScopeDocumentUnlocker( this ))
                    {
                        // SessionChanged reads CurrentJournalPath and CurrentFrame on undo/redo to
                        // reload this journal and jump back to this frame.
                        dos.SimWrapper.CurrentFrame = CurrentFrame;
                        dos.SimWrapper.CurrentJournalPath = m_journalPath;

                        //Copy transforms 
                        foreach (RigidBodyWrapper rbWrap in dos.RigidBodies)
                        {
                            // Empty wrappers, bodies unknown to AGX and bodies AGX has disabled
                            // are skipped and do not affect success.
                            if (!rbWrap.IsEmpty(false))
                            {
                                agx.RigidBody agxBody = m_simulationData.GetAgxBody(rbWrap.Subject);
                                if (agxBody != null && agxBody.getEnable())
                                {
                                    bool success2;
                                    rbWrap.PushTransform(agxBody, dos, out success2);
                                    success = success && success2;
                                    if (success2)
                                    {
                                        // After a successful push, the AGX linear and angular
                                        // velocities become the wrapper's initial velocity axes
                                        // and the AGX transform becomes its current transform.
                                        agx.Vec3 velocity = agxBody.getVelocity();
                                        agx.Vec3 angularvelocity = agxBody.getAngularVelocity();
                                        rbWrap.InitialVelocityAxis = new double[] { velocity.x, velocity.y, velocity.z };
                                        rbWrap.InitialAngularVelocityAxis = new double[] { angularvelocity.x, angularvelocity.y, angularvelocity.z };
                                        
                                        agx.AffineMatrix4x4 matrix = agxBody.getTransform();
                                        rbWrap.CurrentTransform = ConversionUtils.ConvertMatrix(matrix);
                                    }
                                }
                            }

                        }

                        // Observers take their world transform from the AGX observer frame;
                        // disabled or unknown observers are skipped.
                        foreach (ObserverWrapper obsWrap in dos.Observers)
                        {
                            agx.ObserverFrame agxObs = m_simulationData.GetAgxObserverFrame(obsWrap.Subject);
                            if (agxObs != null && agxObs.getEnable())
                            {
                                agx.AffineMatrix4x4 am4x4 = agxObs.getFrame().getMatrix();
                                var transform = ConversionUtils.ConvertMatrix(am4x4);
                                obsWrap.SetWorldTransformation(transform, false);
                            }
                        }

                        foreach (CableWrapper cableWrap in dos.Cables)
                        {
                            // The flag tells each cable whether the controller is at displayed
                            // frame 0.
                            cableWrap.PushTransform(m_simulationData, CurrentFrame == 0);
                        }

                        // At frame 0 sub-bodies use UpdateTransformToZero instead of
                        // UpdateTransform.
                        if (CurrentFrame == 0)
                        {
                            foreach (SubRigidBodyWrapper subWrap in dos.ICompToSubRigidBodies.Values)
                            {
                                subWrap.UpdateTransformToZero();
                            }
                        }
                        else
                        {
                            foreach (SubRigidBodyWrapper subWrap in dos.ICompToSubRigidBodies.Values)
                            {
                                subWrap.UpdateTransform();
                            }
                        }

                        // Rendering runs after the transforms above are written, so drawn items
                        // reflect the new positions.
                        foreach (BodyGroupWrapper bgWrap in dos.BodyGroups)
                        {
                            bgWrap.UpdateRendering(dos);
                        }

                        foreach (RigidBodyWrapper rbWrap in dos.RigidBodies)
                        {
                            rbWrap.UpdateRendering(dos, false);
                        }

                        foreach (ObserverWrapper obsWrap in dos.Observers)
                            obsWrap.UpdateRendering();

                        foreach (ConveyorBeltWrapper conveyorBeltWrapper in dos.ConveyorBelts)
                        {
                            conveyorBeltWrapper.UpdateRendering(false);
                        }

                        // Constraints are pushed and re-rendered only when every rigid body push
                        // succeeded.
                        if (success)
                        {
                            
                            foreach (ConstraintWrapper constraint in dos.Constraints)
                            {
                                agx.Constraint agxConstraint = m_simulationData.GetConstraint(constraint);
                                constraint.PushTransform(agxConstraint, dos);
                                constraint.UpdateRendering(dos, false, false);
                            }
                        }

                        // push emitter transforms.
                        foreach (EmitterWrapper emitterWrapper in dos.Emitters)
                        {
                            // Emitters and particle systems push from their AGX counterparts
                            // before re-rendering; sensors and templates are only re-rendered.
                            agx.Emitter emitter = m_simulationData.GetEmitter(emitterWrapper);
                            emitterWrapper.PushTransform(emitter, dos);
                            emitterWrapper.UpdateRendering(false);
                        }

                        foreach (SensorWrapper sensorWrapper in dos.Sensors)
                        {
                            sensorWrapper.UpdateRendering(false);
                        }

                        foreach (ParticleSystemWrapper particleWrap in dos.ParticleSystems)
                        {
                            agx.ParticleSystem agxParticleSystem = m_simulationData.GetParticleSystem(particleWrap);
                            particleWrap.PushTransform(agxParticleSystem, dos);
                            particleWrap.UpdateRendering(dos, false);
                        }
                        
                        foreach (TemplateWrapper tempWrap in dos.Templates)
                            tempWrap.UpdateRendering(dos, false);

                        dos.SimWrapper.UpdateRendering(false);
                    }
				}
                m_isPushingTransforms = false;
			}
		}

		/// <summary>
		/// Leaving passive mode clears the wrapper flag read by IsInPassiveMode and stops
		/// mass-property work; rendering resumes because UpdateRendering and RenderRigidBodyCenters
		/// check that flag.
		/// </summary>
		public void DeActivatePassiveMode()
		{
			Logger.InfoUser( Document, Properties.Resources.MomentumDeactivatePassiveModeInfo );
            SimulationWrapper sim = this.Document?.LoadSimulationWrapper();
            if (sim != null)
                sim.MomentumInPassiveMode = false;
            m_massPropertiesManager.Stop();
        }

		/// <summary>
		/// Passive mode warns the user, sets the wrapper flag and stops mass-property work; while
		/// it is set, rendering, mass-property posting in SceneChanged and the restoring of hidden
		/// bodies in SessionChanged are skipped.
		/// </summary>
		public void ActivatePassiveMode()
		{
			Logger.WarnUser( Document, Properties.Resources.MomentumPassiveModeWarning );

            SimulationWrapper sim = this.Document?.LoadSimulationWrapper();
            if (sim != null)
                sim.MomentumInPassiveMode = true;
            m_massPropertiesManager.Stop();
        }

        /// <summary>
        /// Refreshes the sequence editor and the body distribution editor, each only when it
        /// exists.
        /// </summary>
        private void setDataToEditors(DynamicsObjects dos)
        {
            if (SequenceEditor.HasSequenceEditor())
                SequenceEditor.GetSequenceEditor().SetFromData(this, dos);

            if (BodyDistributionEditor.HasBodyDistributionEditor())
                BodyDistributionEditor.GetBodyDistributionEditor().SetFromData(this, dos);
        }

		// An activated document is the current active main frame - activate handles events of all documents on the main thread.
		private void Activate(bool reactivation, bool isRedoStep)
		{
			using (new ScopeLogger(this, "SimulationController.Activate"))
			{
                // The update check runs unless both SelsaToPlugin flags tested here are set.
                if (!SelsaToPlugin.IsTestMode || !SelsaToPlugin.IsRunningFromJenkins)
                    UpdaterUtils.CheckForUpdates(false);

                // On first activation a document whose dependent-components check aborts is dropped from the registry
                // and never activated.
                if (!reactivation &&
                    StructureUtils.CheckForDependentComponents(Document) == Result.Abort)
                {
                    int temp;
                    s_simulationControllers.TryRemove(this, out temp);
                    return;
                }

			    // Without a main part no run loop or recording starts, but the material pair and
			    // mass-property setup at the end still run.
			    if (Document.MainPart != null)
			    {
				    // The AGX run loop thread is started before the recording journal is opened
				    // below.
				    m_simulationData.SimulationController.startRunLoopThread();

				    // When you damage or are unable to create a journal file the doc becomes locked.
                    if (Document.IsLocked)
					    Document.IsLocked = false;

                    // Redo steps skip UpdateDynamicsForDocument and, further down, the scripting
                    // decision.
                    if (!isRedoStep)
                        Document.UpdateDynamicsForDocument();

                    Document.BufferDynamicsObjects(false);
                    DynamicsObjects dos = Document.LoadDynamicsObjects();
					
                    // The stride is cached before recording starts, since the frame conversions
                    // divide by it.
                    OnStrideChanged(dos.SimWrapper.Stride);
                    this.StartRecording(dos);
                 
                    this.setDataToEditors(dos);
    				
                    // Forces the next StructureSynchronization to treat the structure as changed.
                    m_hasStructureSynced = false;

			        string path = Document.Path;
                    // Scripting decision: a manual first activation or a never-saved document
                    // enables scripts, and a reloaded saved document consults a registry entry
                    // keyed by its path. Setting IsScriptingEnabled raises
                    // OnScriptingEnabledChanged, which resets the scene when enabled scripts
                    // exist.
                    if (!isRedoStep)
                    {
                        if (IsInPassiveMode)
                        {
                            Logger.WarnUser( Document, Properties.Resources.MomentumPassiveModeWarning );
                        }
                        if (!reactivation || path == string.Empty)
                        {
                            Logger.Info(this, "The document was activated manually, enable scripting.");
                            this.IsScriptingEnabled = true;
                        }
                        else
                        {
                            // No entry means the document has not been seen: without scripts
                            // scripting is enabled, otherwise the user is asked, Yes being assumed
                            // when popups are disabled. A Yes or No answer is stored; any other
                            // answer disables scripting for now and is not stored, so the question
                            // returns on the next load.
                            string metaData = (string)RegistryUtils.GetRegistryValue(path, "Scripting\\");
                            if (metaData == null)
                            {
                                if (dos.PythonScripts.Count == 0)
                                {
                                    Logger.Info(this, "The unseen document was loaded without any scripts, enable scripting.");
                                    this.IsScriptingEnabled = true;
                                }
                                else
                                {
                                    Logger.Info(this, "The unseen document was loaded with scripts, ask the user if scripting should be enabled.");
                                    DialogResult scriptingAnswer = DialogResult.Yes;
                                    if (!SelsaToPlugin.NoPopups)
                                    {
                                        scriptingAnswer = CustomMessageBox.ShowDialog(Properties.Resources.EnableScriptingWarningCaption, Properties.Resources.EnableScriptingWarningText, Properties.Resources.ScriptEditorPythonImage);
                                    }
                                    Logger.Info(this, "The user answered {0}.", scriptingAnswer.ToString());
                                    this.IsScriptingEnabled = (scriptingAnswer == DialogResult.Yes);
                                    if (scriptingAnswer == DialogResult.Yes || scriptingAnswer == DialogResult.No)
                                    {
                                        Logger.Info(this, "The user did not cancel. Save the result.");
                                        RegistryUtils.SetRegistryValue(path, IsScriptingEnabled.ToFormatedString(), "Scripting\\");
                                    }
                                }
                            }
                            else
                            {
                                Logger.Info(this, "The document was reloaded, check if this document has been approved.");
                                // A stored entry enables scripting only when it equals the text
                                // "enabled".
                                this.IsScriptingEnabled = metaData == "enabled";
                            }
                        }
                    }
                    if (path == string.Empty)
                    {
                        Logger.Info(this, "Activate called on '{0}' with scripting {1}. Document has never been saved", Document.FindGoodName(), this.IsScriptingEnabled.ToFormatedString());
                    }
                    else
                    {
                        Logger.Info(this, "Activate called on '{0}' at {1} with scripting {2}", Document.FindGoodName(), path, this.IsScriptingEnabled.ToFormatedString());
                    }
                }
                // Ensures a default material pair exists on the main part.
                MaterialPairWrapper.GetOrCreate(Document.MainPart, null, null);

                // Starts mass-property work from the current dynamics objects and the update-state
                // snapshot.
                m_massPropertiesManager.Initiate(Document.LoadDynamicsObjects(), m_simulationData.OldUpdateStates);
            }
		}

        /// <summary>
        /// Queues StructureSynchronization as a SpaceClaim task rather than running it inline, then
        /// switches dynamics-object buffering off and on. m_isSynchronizing is true only while this
        /// method runs; an exception is logged and rethrown, and the finally block resets the flag.
        /// </summary>
        public void TaskStructSync()
        {
            m_isSynchronizing = true;
                
            try
            {
                SpaceClaimUtils.AppendTask(new Task(() => {  
                    StructureSynchronization(); }));
                Document.BufferDynamicsObjects( false );
                Document.BufferDynamicsObjects( true );
            }
            catch (Exception e)
            {
                Logger.Error(this, e.ToString());
                throw;
            }
            finally
            {
			    m_isSynchronizing = false;
            }
        }

		/// <summary>
		/// Refreshes the GranularObjectManager caches of active emitters, sensors, surface
		/// modifiers, body distributions and templates for this controller.
		/// </summary>
		public void StoreActiveGranularObjects()
		{
			GranularObjectManager.UpdateActiveEmitters( this );
			GranularObjectManager.UpdateActiveSensors( this );
			GranularObjectManager.UpdateActiveSurfaceModifiers( this );
			GranularObjectManager.UpdateActiveBodyDistributions( this );
            GranularObjectManager.UpdateActiveTemplateWrappers(this);
        }

		/// <summary>
		/// Lets GranularObjectManager handle granular objects that no longer exist in the current
		/// dynamics objects; SessionChanged calls it near the start of each change.
		/// </summary>
		private void HandleDestroyedGranularObjects()
		{
			DynamicsObjects dynamicsObjects = Document.LoadDynamicsObjects();
			GranularObjectManager.HandleDestroyedEmitters( dynamicsObjects );
			GranularObjectManager.HandleDestroyedSensors( dynamicsObjects );
			GranularObjectManager.HandleDestroyedSurfaceModifiers( dynamicsObjects );
			GranularObjectManager.HandleDestroyedBodyDistributions( dynamicsObjects );
            GranularObjectManager.HandleDestroyedTemplateWrappers(dynamicsObjects);
        }

		/// <summary>
		/// Collects components touched by a document change and drops their cached mass properties.
		/// Added or changed components count directly; a design body or mesh contributes the master
		/// of the object two parents up when that is an IComponent. The list can hold duplicates,
		/// and each entry is removed again.
		/// </summary>
		public void DocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			Document doc = sender as Document;
            List<Component> componentChanged = new List<Component>();
            foreach (DocObject f in e.AddedObjects)
            {
                Component com = f as Component;
                if (com != null) 
                    componentChanged.Add(com);
                DesignBody dBody = f as DesignBody;
                if(dBody != null )
                {
                    IComponent parent = dBody.Parent.Parent as IComponent;
                    if (parent != null)
                    {
                        componentChanged.Add( parent.Master );
                    }
                }
                DesignMesh dMesh = f as DesignMesh;
                if (dMesh != null)
                {
                    IComponent parent = dMesh.Parent.Parent as IComponent;
                    if (parent != null)
                    {
                        componentChanged.Add(parent.Master);
                    }
                }
            }
            foreach (DocObject f in e.ChangedObjects)
            {
                Component com = f as Component;
                if (com != null)
                    componentChanged.Add(com);
                DesignBody dBody = f as DesignBody;
                if (dBody != null)
                {
                    IComponent parent = dBody.Parent.Parent as IComponent;
                    if (parent != null)
                    {
                        componentChanged.Add(parent.Master);
                    }
                }
                DesignMesh dMesh = f as DesignMesh;
                if (dMesh != null)
                {
                    IComponent parent = dMesh.Parent.Parent as IComponent;
                    if (parent != null)
                    {
                        componentChanged.Add(parent.Master);
                    }
                }
            }
            
            // Each collected component is mapped to its sub-body wrapper and removed from the
            // mass-property manager of the document's controller.
            DynamicsObjects dos = doc.LoadDynamicsObjects();
            
            foreach(Component comp in componentChanged)
            {
                SubRigidBodyWrapper subWrap = dos.GetSubRigidBodyFromComponent(comp);
                SimulationController sim = StructureUtils.TryGetSimulationController(doc);

                if (sim != null)
                    sim.m_massPropertiesManager.Remove(subWrap, dos, true, true, false);
            }
        }

		/// <summary>
		/// Central handler for SpaceClaim session changes. It sleeps the mass-property calculator,
		/// handles destroyed granular objects and flags structural commands before the ignore
		/// checks, then either queues a structure sync or, for other changes, refreshes the state
		/// snapshot and handles undo/redo by truncating, reloading journals or resetting the scene.
		/// </summary>
		public void SessionChanged(object sender, SessionChangedEventArgs e)
		{
            m_massPropertiesManager.Calculator.Sleep();

			HandleDestroyedGranularObjects();

			ShouldWritePropertyWarning = true;
            if (IsStructuralChange(e.Name)) //match with any number
            {
                StructuralChange();
            }

			// Changes are ignored while the document is removed or incomplete, while running,
			// while synchronizing, or when another window is active; ignored commands also include
			// names starting with Set Tool: or Clone.
			if (ShouldIgnoreChanges)
				return;
            if (ShouldIgnoreCommand(e.Name))
                return;

            DynamicsObjects dos = Document.LoadDynamicsObjects();

            // The simulation wrapper is gone: the controller deactivates, and OnChanged runs with
            // the synchronizing flag set so ShouldIgnoreChanges holds during the notification.
            if (dos.SimWrapper == null)
            {
                Logger.Warning(this, "SessionChanged: SimWrapper suddenly missing. Deactivating.");
                this.Deactivate();
                m_isSynchronizing = true;
                m_hasStructureSynced = false;
                this.OnChanged(false);
                m_isSynchronizing = false;
                return;
            }

			// A SetForceRetessellation change marks the update state of each geometry Empty, so
			// the next sync tessellates them again.
			if (ShouldClearStoredMeshes(e.Name))
			{ // force new tesselation
				foreach(GeometryWrapper geomWrap in dos.Geometries)
				{
					geomWrap.OldUpdateState = UpdateState.Empty;
				}
			}
            // Plot setup and the script editor refresh on each change that was not ignored.
            ModificationManager.PlotSetupCapsule.PlotSetup.Update();
            if (ModificationManager.PythonScriptEditorWindowTabHandler != null
                && ModificationManager.PythonScriptEditorWindowTabHandler.Form != null)
            {
                ModificationManager.PythonScriptEditorWindowTabHandler.Form.UpdateDisplayedScripts(null);
            }

			// Outside passive mode, a hidden simulation wrapper or hidden rigid bodies are made
			// visible again in a queued task; the body list is built before queuing, so the task
			// works on the bodies hidden at this point.
			if (!IsInPassiveMode)
			{
                List<RigidBodyWrapper> rbWrapQuery = new List<RigidBodyWrapper>(dos.RigidBodies.Where(
                    rb => !rb.IsDeleted && !rb.Subject.IsVisible(null)));
                if (!dos.SimWrapper.Subject.IsVisible(null) || rbWrapQuery.Count > 0)
                {
                    using (new ScopeDocumentUnlocker( this ))
                    {
                        SpaceClaimUtils.AppendTask(new Task(() =>
                        {
                            if (!dos.SimWrapper.Subject.IsVisible(null))
                                dos.SimWrapper.Subject.SetVisibility(null, true);
                            foreach (RigidBodyWrapper rbWrap in rbWrapQuery)
                                rbWrap.Subject.SetVisibility(null, true);
							
                        }));
                    }
				}
            }
            // Structure sync is skipped while steps are pending, while pausing, for UndoRedoName,
            // and for the plugin's own playback, step, sequence-editor and color commands.
            if (ShouldSynchronizeChange(e.Name))
			{
				TaskStructSync();

                if (SequenceEditor.HasSequenceEditor())
                    SequenceEditor.GetSequenceEditor().SetFromData(this, dos);

                if (BodyDistributionEditor.HasBodyDistributionEditor())
                    BodyDistributionEditor.GetBodyDistributionEditor().SetFromData(this, dos);					
			}
			else
			{
                // For an undo/redo, cached mass properties of modified bodies are dropped before
                // the state snapshot is refreshed.
                if (e.Name == UndoRedoName)
                    m_massPropertiesManager.RemoveIfModified(dos, true);

				StateSynchronization();

                // An undo/redo may restore an earlier acceptable end time or journal, so each is
                // reconciled below before the editors are refreshed.
                if (e.Name == UndoRedoName)
                {
                    OnChanged(true);
					StructureViewWrapper.GetStructureView().UpdateView();

					//if time changed, truncate
					double acceptableEndTime = Math.Min(StoredAcceptableEndTime, dos.SimWrapper.AcceptableEndTime);
					if (acceptableEndTime < EndTime)
					{
						// Example: stored 5 s and current 3 s give 3 s; with EndTime 4 s,
						// frequency 60 and stride 2 the last valid frame is ceil(3 × 60 / 2) = 90.
						uint lastValidFrame = Convert.ToUInt32(Math.Ceiling(acceptableEndTime * dos.SimWrapper.Frequency / dos.SimWrapper.Stride));
						Truncate(lastValidFrame, true);
					}
					StoredAcceptableEndTime = dos.SimWrapper.AcceptableEndTime;

                    this.setDataToEditors(dos);

                    // The restored wrapper names the journal that belonged to this undo state:
                    // null resets the scene, a different non-empty path ends the simulation and
                    // loads that journal, and the current path keeps the loaded one.
                    string path = dos.SimWrapper.CurrentJournalPath;
				    if (path == null)
				    {
					    this.SceneChanged(dos, true, true);
				    }
				    else
				    {
					    if (path != "" && path != m_journalPath)
					    {
                            SimulationData.EndSimulation();
						    LoadJournal(path, dos, true);
					    }

					    // in simulation mode we need to sync the simulation with the playback, thus we need to ask if this is the currently intended simulation state.
					    if (IsSimulating && m_playbackMode)
					    {
						    Guid structureGuid;
						    // The journal's recorded GUID must parse and equal the wrapper's
						    // structure revision GUID; then the view jumps to the restored frame
						    // and re-renders, otherwise the scene is reset.
						    if (Guid.TryParse(m_simulationData.SimulationController.retrieveExtraData(JOURNAL_GUID_KEY), out structureGuid)
							    && structureGuid != Guid.Empty
							    && structureGuid == dos.SimWrapper.SimulationStructureRevisionGUID)
						    {
							    JumpToFrame(dos.SimWrapper.CurrentFrame, false, false);
							    UpdateRendering(dos);
							    OnChanged(false);
						    }
						    else
						    {
							    SceneChanged(dos, true);
						    }

					    }
				    }
                }
            }
            // These refreshes run for every change that got past the early returns.
            if (ModificationManager.FMISetupCapsule.IsActive)
            {
                ModificationManager.FMISetupCapsule.FMISetup.UpdateAllComponents();
            }
            ModificationManager.PlotSetupCapsule.PlotSetup.UpdateAllComponents();
            this.setDataToEditors(dos);
			// Clears the structural-change flag that may have been set earlier in this call.
			m_structuralChange = false;
		}

        /// <summary>
        /// When this controller's document becomes active, it starts the remote command server on
        /// port 5656, refreshes the editors and resumes mass-property work; when another document's
        /// window is active, mass-property work stops, and with no active window nothing changes.
        /// </summary>
        public void Window_ActiveWindowChanged(object sender, EventArgs e)
        {
            if (Window.ActiveWindow != null && Window.ActiveWindow.Document == Document)
            {
                SimulationData.SimulationController.setupRemoteCommandServer(5656, true);
                DynamicsObjects dos = Document.LoadDynamicsObjects();
                setDataToEditors(dos);
                m_massPropertiesManager.CompleteAsync(dos);
                return;
            }
            if (Window.ActiveWindow != null)
                m_massPropertiesManager.Stop();
        }

        /// <summary>
        /// Mirrors SimulationData.HasActiveSimulation: true while an AGX simulation exists, whether
        /// recording or in playback.
        /// </summary>
        public bool IsSimulating
        {
            get { return m_simulationData.HasActiveSimulation; }
		}

        /// <summary>
        /// Port reported by the AGX controller.
        /// </summary>
        public int Port
		{
			get
			{
				return m_simulationData.SimulationController.getPort();
			}
		}

		/// <summary>
		/// Checks for loaded plots and creates a PlotWindow in SimulationData.PlotSystem for each of them
		/// </summary>
		private void FindNewPlots(DynamicsObjects dos)
		{
			// Live curves get a new AGX curve with cleared data series, added to the plot window
			// keyed by the figure's UniqueId; archived or stored-data curves are skipped, and the
			// plot system refreshes only when a curve was added.
			PlotWrapper plot = dos.Plot;
			bool newPlotFound = false;
			foreach (IPlotCurve curve in plot.Curves)
			{
				if (!curve.Archived && !curve.UseStoredData)
				{
					agxPlot.Curve newPlotCurve = PhysicsUtils.CreateCurve(curve, m_simulationData, true);
					//connect the PlotCurve to the plotsystem
					if (newPlotCurve != null)
					{
						//Delete content for restart
						newPlotCurve.getDataSeriesX().clearData();
						newPlotCurve.getDataSeriesY().clearData();

						agxPlot.Window window = m_simulationData.PlotSystem.getOrCreateWindow( curve.Figure.UniqueId );
						window.setName( curve.Figure.Name );                    
						window.add(newPlotCurve);
						newPlotFound = true;

					}
				}
			}

			if (newPlotFound)
				m_simulationData.PlotSystem.refresh();
		}

		/// <summary>
		/// Optionally adds new curves, stores the old curves under the current simulation ID,
		/// reloads plot data and refreshes the plot setup components.
		/// </summary>
		public void UpdatePlots(DynamicsObjects dos, bool shouldFindNewPlots)
		{
			if (shouldFindNewPlots)
				FindNewPlots(dos);
			dos.Plot.StoreOldCurves( dos.SimWrapper.SimulationID );
			m_simulationData.ReloadPlot( dos );
			ModificationManager.PlotSetupCapsule.PlotSetup.UpdateAllComponents();
		}

		/// <summary>
		/// Builds a fresh AGX scene from the document unless one is active, in which case only
		/// sensor load-record operations are recreated. Setup order is fixed: settings, synchronous
		/// mass properties, particle systems, rigid bodies, constraints, controllers, observers,
		/// cables, Excel, emitters, sensors, granular analyzer and collision groups, then plots and
		/// Python scripts. A setup exception or a Python error pauses, resets the scene and returns
		/// false.
		/// </summary>
		public Boolean PhysicsSynchronization(bool isUndoOrRedoStep = false, bool setupPlot = true, bool useAbsolutePath = true)
		{
			if (m_simulationData.HasActiveSimulation)
			{
                DynamicsObjects dos = Document.LoadDynamicsObjects();
                foreach (SensorWrapper sensorWrapper in dos.Sensors)
                {
					agxControl.MeasurementSensor sensor = m_simulationData.GetSensor(sensorWrapper);
                    if (sensor != null)
                    {
                        PhysicsUtils.CreateSensorLoadRecordOperations(dos, m_simulationData, sensor, sensorWrapper, m_materialManager, useAbsolutePath);
                    }
                }				

				return true;
			}
            using (new ScopeLogger(this, "ExcelRefresh"))
            {
                // An Excel link that is no longer valid has its sheet cleared and set up again
                // before the rebuild.
                if (ExcelApplication != null)
			    {
				    if (!ExcelApplication.IsValid())
				    {
                        ExcelApplication.ClearSheetAndSetup();
				    }
			    }
            }
            using( new ScopeLogger( this, "PhysicsSynchronization" ) )
            {
                DynamicsObjects dos = Document.LoadDynamicsObjects();

                // A normal rebuild refreshes the render scale and placement chains and takes a new
                // timestamped journal path; an undo/redo rebuild uses an empty path.
                if (!isUndoOrRedoStep)
                {
                    UpdateRenderManager(dos);
                    UpdatePlacementChains(dos);
                    m_journalPath = GetUniqueJournalPath();
                }
                else
                {
                    m_journalPath = "";
                }

                m_simulationData.NewSimulation(m_journalPath, m_materialManager, Document);

                // First, save Guid if possible.
                if (!isUndoOrRedoStep)
                    RecordGUIDToJournal(dos);


                PhysicsUtils.SetupSimulationSettings(m_simulationData, dos.SimWrapper, dos, isUndoOrRedoStep);

                m_massPropertiesManager.Post( dos.RigidBodies, dos );
                // Mass properties are posted and completed synchronously before any body is set
                // up.
                m_massPropertiesManager.CompleteSynchronous( dos );
                
                try
                {
                    //First add particle systems -> collision groups
                    PhysicsUtils.SetupParticleSystems(m_simulationData, m_materialManager, dos);

                    // then proceed to add all other physical objects
                    PhysicsUtils.SetupRigidBodies(m_simulationData, m_materialManager, dos, isUndoOrRedoStep);

                    PhysicsUtils.SetupConstraints(m_simulationData, dos, isUndoOrRedoStep);

                    
                    PhysicsUtils.AddAllControllers(m_simulationData, dos.ConveyorBelts);

                    PhysicsUtils.SetupObservers(m_simulationData, dos, isUndoOrRedoStep);

                    PhysicsUtils.SetupCables(m_simulationData, m_materialManager, dos);

                    PhysicsUtils.SetupExcelConnections(m_simulationData, dos.Excel);

                    //Add Emitter(s)
                    PhysicsUtils.SetupEmitters(m_simulationData, m_materialManager, dos);


                    PhysicsUtils.SetupSensors(m_simulationData, m_materialManager, dos, useAbsolutePath);

                    PhysicsUtils.SetupGranularContactAnalyzer( m_simulationData, m_materialManager, dos );

                    PhysicsUtils.SetupCollisionGroupManager(m_simulationData, dos.SimWrapper, dos);
                }
                catch (PhysicsUtilsException ex)
                {
                    // The exception carries the document object and message to report;
                    // SceneChanged then ends the partly built simulation.
                    SpaceClaimUtils.ReportDocObj(this, ex.DocumentObject, ex.StatusMessageType, ex.StatusMessage, ex.Name);
                    Pause();
                    SceneChanged(dos, false);
                    return false;
                }

                //Setup the scripts
                if (setupPlot)
                {
                    PhysicsUtils.SetupPlot(this, m_simulationData, dos);
                }
				// RegisterPythonError sets this flag while SetupPythonScripts runs; clearing it
				// first makes the check below reflect this setup only.
				m_pythonError = false;
                PhysicsUtils.SetupPythonScripts(this, m_simulationData, dos.PythonScripts, isUndoOrRedoStep);
				if (m_pythonError)
				{
					Pause();
					SceneChanged(dos, false);
					return false;
				}
            }
			return true;
		}

        /// <summary>
        /// Snapshots the update states of the main part into the SimulationData maps that later
        /// synchronizations read to find what changed.
        /// </summary>
        public void StateSynchronization()
        {
            StructureUtils.UpdateOldStatesInPart(Document.MainPart, m_simulationData.OldUpdateStates,
                m_simulationData.OldComponentUpdateStates, m_simulationData.OldSolidsInComponents);
        }

		public void SetDirty()
		{
		}

        /// <summary>
        /// True only when the component is non-null and maps to a sub-body wrapper.
        /// </summary>
        public bool HasComponent(IComponent comp, DynamicsObjects dos)
        {
            return comp != null && dos.GetSubRigidBodyFromComponent( comp ) != null;
        }

        /// <summary>
        /// Leaves playback mode: captures the AGX session name, stops without deleting, ends
        /// playback in SimulationData and, unless shutting down, starts a new recording or resumes
        /// the captured session. Jumping back and the SimulationData flag are both true only when a
        /// simulation is active and neither continuing nor shutting down. Stop sets playback mode
        /// again, so the flag is cleared last.
        /// </summary>
        public void EndPlayback(DynamicsObjects dos, bool shutdown=false, bool continueRecording=false)
		{
            if (!ValidSimulation)
                return;

			if (m_playbackMode)
			{
                m_currentSession = m_simulationData.SimulationController.getCurrentSessionName();
                Stop(!NeedsPhysicsSynchronization && !continueRecording && !shutdown, false);
                m_simulationData.EndPlayback(!NeedsPhysicsSynchronization && !continueRecording && !shutdown);
				UpdateSimulationView();
                m_saved = false;
                if (!shutdown)
                {
                    StartRecording(dos, continueRecording);
                }
				m_playbackMode = false;
			}
		}

		/// <summary>
		/// Writes the AGX simulation to path through agxIO and returns its result, with a one-item
		/// progress display during the write.
		/// </summary>
		public bool Save(string path)
		{
			using (new ScopeLogger(this,
				"SimulationController.Save(path : '{0}')",
				path))
			{
                using (var progress = SharedProgressTracker.Create(this.Document,
					Properties.Resources.SavingSimulation, 1, 0))
                {
                    progress.ShowProgressCount = false;
                    progress.ConcatSymbol = ", ";
					return agxIOSWIG.writeFile(path, m_simulationData.Simulation);
                }
			}
		}

		public void UpdateSimulationView()
		{
			if (ModificationManager.SimulationViewCapsule != null)
				ModificationManager.SimulationViewWindowTabHandler.UpdateSimulationWindow(true);
		}

        /// <summary>
        /// Warns when more than 1000 contacts are solved directly. With the warning enabled the
        /// user decides and only Yes continues; the warning stays enabled unless the box is ticked
        /// and the answer is not No. With the warning disabled, or no wrapper, the count is only
        /// reported and the run continues.
        /// </summary>
        private bool ValidateNumberOfContacts()
        {
            uint contacts = this.SimulationData.SimulationController.calculateDirectSolvedContacts();
            SimulationWrapper sim = Document?.LoadSimulationWrapper();
            if (contacts > 1000 
                && sim != null
                && sim.ShowNrContactsWarning)
            {
                string message = string.Format(Properties.Resources.SimulationNrContactsWarningText
                    + Environment.NewLine + Environment.NewLine 
                    + Properties.Resources.SimulationNrContactsWarningQuestionText,
                    contacts, "                     ");
                MessageBoxWithCheckBox dialog = new MessageBoxWithCheckBox();
                DialogResult result = dialog.Show(Application.MainWindow, 
                    message, Properties.Resources.SimulationNrContactsWarningTitle,
                    Properties.Resources.SimulationNrContactsCheckBox);

                sim.ShowNrContactsWarning = !dialog.CheckBoxChecked || result == DialogResult.No;
                return result == DialogResult.Yes;
            }
            else if (contacts > 1000)
            {
                string message = string.Format(Properties.Resources.SimulationNrContactsWarningText, contacts, string.Empty);
                Logger.WarnUser(Document, message);
            }
            return true;
        }

        /// <summary>
        /// Same pattern for non-iterative NSS material pairs: the message lists each pair as [ A :
        /// B ], unnamed materials use the default name, and the dialog height grows with the number
        /// of pairs.
        /// </summary>
        private bool ValidateNSSContactMaterials()
        {
            DynamicsObjects dos = Document.LoadDynamicsObjects();

            IList<MaterialPairWrapper> nssMaterialPairs = GranularUtils.GetNSSNonIterativeMaterialPairs(dos);
            SimulationWrapper sim = Document?.LoadSimulationWrapper();

            if (nssMaterialPairs.Count > 0 && sim != null && sim.ShowNonIterNSSMaterialPairWarning)
            {
                Func<Material, string> GetMaterialName = 
                    (mat) => { return (mat != null) ? mat.Name : Properties.Resources.DefaultMaterialName; };
                Func<MaterialPairWrapper, string> FormatMaterialPairs = 
                    (mp) => { return string.Format("[ {0} : {1} ]", GetMaterialName(mp.MaterialA), GetMaterialName(mp.MaterialB)); };
                
                string matList = string.Join("",
                    nssMaterialPairs.Select((cm) => { return FormatMaterialPairs(cm) + Environment.NewLine;}).ToArray());

                string message = string.Format(Properties.Resources.NonIterativeNSSMaterialPairsWarningText 
                    + Environment.NewLine + Environment.NewLine + matList + Environment.NewLine + 
                    Properties.Resources.WouldYouLikeToContinueText, Environment.NewLine);

                Logger.WarnUser(dos.Document, message);
                MessageBoxWithCheckBox dialog = new MessageBoxWithCheckBox();
                int minWidth = 240;
                int height = CustomMessageBox.ComputeTextHeight(dialog, minWidth, nssMaterialPairs.Count, 0.9);
                dialog.Size = new Size(dialog.Size.Width, height);

                DialogResult result = dialog.Show(Application.MainWindow,
                    message, Properties.Resources.NonIterativeNSSMaterialPairsWarningTitle,
                    Properties.Resources.SimulationNrContactsCheckBox);


                sim.ShowNonIterNSSMaterialPairWarning = !dialog.CheckBoxChecked || result == DialogResult.No;
                return result == DialogResult.Yes;
            }
            return true;
        }

        /// <summary>
        /// Triggers one step (one stride of frames) of the simulation.
        /// </summary>
        /// <param name="asynchronous"></param>
        public void Step(DynamicsObjects dos, bool asynchronous = true)
        {
            // CheckDesignBodySafety runs the structure synchronization as a dry run and reports
            // the problem when it fails, so no step is taken then.
            if (!ValidSimulation || !CheckDesignBodySafety())
                return;
            LogLevel level = asynchronous ? LogLevel.Info : LogLevel.Spam;
            if (asynchronous)
            {
                OnBeforeStep();
            }
            using (new ScopeLogger(this, level, "SimulationController.Step"))
            {
                // Outside playback and not at its end, a step starts a new simulation: the old one
                // ends, physics is rebuilt and both validations must pass.
                if (!IsEndOfPlayBack && !m_playbackMode)
                {
                    
                    Logger.Log(this, level, "New simulation, synchronize physics");

                    SimulationData.EndSimulation();

                    if (!PhysicsSynchronization())
                        return;

                    if (!ValidateNSSContactMaterials())
                        return;

                    if (!ValidateNumberOfContacts())
                        return;
                }
                // At the end of playback, EndPlayback is called with continueRecording true, so
                // the captured session is resumed instead of a new journal being opened.
                if (IsEndOfPlayBack)
                {
                    Logger.Log(this, level, "At end of playback, switching to RecordMode");
                    EndPlayback(dos, false, IsEndOfPlayBack);
                }
                
                // Scripts are reloaded in a queued task only for an asynchronous step with no step
                // pending.
                if (m_singleSteps < 1 && asynchronous)
                {
                    m_pythonError = false;
                    
                    SpaceClaimUtils.AppendTask(new Task(() => // called on start of next frame if finally state.
                   {
                        PhysicsUtils.ReloadPythonScripts(this, this.SimulationData, dos);
                    }));
				}

		        m_isRunningRecording = true;

				// loop must trigger n steps
				m_singleSteps += m_cachedStride;
				Logger.Log(this, level, "Increasing single steps to {0}", m_singleSteps);
				// Example: stride 3 adds 3 to m_singleSteps and issues three AGX single steps;
				// StepFinished counts them down and treats the call that finds the counter at 1 as
				// the last step.
				for (int i = 0; i < m_cachedStride; i++ )
				{
				    m_simulationData.SimulationController.singleStep(asynchronous);
				}
			}
		
		}

		/// <summary>
		/// Record a simulation in real time.
		/// </summary>
		/// <returns>Whether a live simulation was created.</returns>
		public bool Record()
		{
			// Recording from playback continues the existing simulation with reloaded controllers;
			// otherwise Play rebuilds it first.
			return Play(true, !m_playbackMode);
		}

		/// <summary>
		/// Starts the SpaceClaim animation that drives Advance. It is refused while running,
		/// invalid, already animating or when the design check fails, and a playback request also
		/// fails when BeforePlay handlers leave playback mode off. The scene is rebuilt when
		/// endSimulation is set, otherwise only the controllers reload.
		/// </summary>
		public bool Play(bool isRecording, bool endSimulation = false)
		{
			if (m_isRunning || !ValidSimulation 
                || Animation.IsAnimating 
                || !CheckDesignBodySafety())
				return false;
			if (!isRecording)
			{
				OnBeforePlay();
				if (!PlaybackMode)
					return false; //unsuccesfull validity check possibly from excel.
			}
            Logger.BigBreak(this, "Play");
            DynamicsObjects dos = Document.LoadDynamicsObjects();
            if (!LicenseControl.IsGranularEnabled && HasParticleSystem())
            {
                Logger.WarnUser(this, Properties.Resources.GranularObjectsNoLicenseWarningText );
            }
            if (endSimulation)
            { //Also requires starting a new simulation
                m_simulationData.EndSimulation();

				if (!PhysicsSynchronization())
					return false;
			}
			else
			{
                ReloadControllers(dos);
            }

            // The contact validations apply only to a recording that does not start from playback.
            if (isRecording && !PlaybackMode)
            {
                if (!ValidateNSSContactMaterials())
                    return false;

                if (!ValidateNumberOfContacts())
                    return false;
            }
     
            if(LicenseControl.IsGamePadSupportEnabled)
                SimulationData.AddGamepadManager(this, dos);

            // Buffering is switched on for the run; Pause switches it off again.
            Document.BufferDynamicsObjects(true);

			m_videoCapture = dos.SimWrapper.VideoCapture;
			m_isRunningRecording = isRecording;

            string action;
            if (isRecording)
            {
                Logger.Info(this, "Animation.Start: Simulating");
                action = Properties.Resources.SimulatingMessage;
            }
            else
            {
                Logger.Info(this, "Animation.Start: Playback");
                action = Properties.Resources.PlaybackMessage;
            }
                

            StateSynchronization();
            m_pythonError = false;
            SpaceClaimUtils.AppendTask(new Task(() => // called on start of next frame if finally state.
            {
                PhysicsUtils.ReloadPythonScripts(this, this.SimulationData, dos);
            }));
                        

            if (HasPythonErrors())
				return false;

            if (isRecording)
            {
                OnRecording();
            }

            // The selection is saved and cleared for the run; OnCompleted restores it.
            Window activeWindow = Window.ActiveWindow;
            if (activeWindow != null)
            {
                m_savedSelection = activeWindow.ActiveContext.Selection;
                activeWindow.ActiveContext.SingleSelection = null;
            }
			
			m_savedWindowTab = WindowTab.ActiveTab;
            m_animiationContinued = false;
            // The speed factor captured here is read by Advance on each frame and written back to
            // the wrapper by Pause.
            m_simulationSpeed = dos.SimWrapper.SpeedFactor;

            // Animation.Start hands control to SpaceClaim, which calls Advance per frame; the
            // commands allowed during the run come from ModificationManager.
            Animation.Start( action, this, ModificationManager.AllowedCommands(PlotContainer.Command) );

			return true;
		}

		/// <summary>
		/// Python error flag: RegisterPythonError sets it, HasPythonErrors reads it, and
		/// PhysicsSynchronization, Step and Play clear it before setting up or reloading scripts.
		/// </summary>
		private bool m_pythonError = false;

		private bool HasPythonErrors()
		{
			return m_pythonError;
		}

		public void RegisterPythonError()
		{
			m_pythonError = true;
		}

		public void ReportExcelError()
		{
			Logger.ErrorUser(this, (Task)null, Properties.Resources.ExcelRunningError);
		}

		/// <summary>
		/// The error entry carries a task that runs the simulation report command.
		/// </summary>
		public void ReportRigidConditionError()
		{
			Logger.ErrorUser( this, new Task(() => { ModificationManager.SimulationReportCapsule.Command.Execute(); }), 
                Properties.Resources.RigidConditionErrorReport );
		}

        /// <summary>
        /// Sends the script's error to its console, opens the script editor at the error line when
        /// that form exists and is not disposed, and posts a user error whose task reopens the
        /// editor at that line.
        /// </summary>
        public void ReportPythonScriptError(PythonScriptWrapper pythonScript)
        {
            string errorMessage = pythonScript.ErrorMessage;
            string shortMessage = pythonScript.ShortErrorMessage;
            int lineNumber = pythonScript.ErrorLine;
            pythonScript.PythonScriptConsole.OnCompileError(errorMessage);

            if (ModificationManager.PythonScriptEditorWindowTabHandler.Form != null
                && !ModificationManager.PythonScriptEditorWindowTabHandler.Form.IsDisposed)
            {
                ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(pythonScript);
                var form = ModificationManager.PythonScriptEditorWindowTabHandler.Form.GetScriptEditorForm(pythonScript.Subject);
                if (form != null)
                    form.SetErrorLine(lineNumber, shortMessage);
            }

            Logger.ErrorUser(this, new Task(() =>
            {
                ModificationManager.PythonScriptEditorWindowTabHandler.OpenOrActivate( this );
                ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(pythonScript, lineNumber);
            }), "Python: " + shortMessage);
        }

		/// <summary>
		/// Pause the simulation.
		/// </summary>
		public void Pause()
		{
			// Does nothing unless running. It stops the SpaceClaim animation and the AGX
			// controller, then queues a write task that restores the speed factor and pushes the
			// paused view; Excel values are written afterwards and Paused is raised.
			if (m_isRunning)
			{
                Document.BufferDynamicsObjects(true);
				Logger.Info( this, "SimulationController.Pause" );
				m_videoCapture = false;
				m_isPausing = true; // advance still called.
				Animation.Stop();
                m_isRunning = false;
				m_simulationData.SimulationController.pause(); //Stops the simulation time and asynchronous simulation updates.
                Logger.BigBreak(this, "Stop");

				WriteBlock.AppendTask(new Task(() =>
				{
					DynamicsObjects dos = Document.LoadDynamicsObjects();
                    dos.SimWrapper.SpeedFactor = m_simulationSpeed;
					UpdateViewAndPush(dos, true);
				}));
				Document.BufferDynamicsObjects(false);

				// updates the unit view with latest values
				if (HasValidExcel)
					ExcelApplication.WriteValues();
                OnPaused();
			}
		}

		/// <summary>
		/// Pauses and rolls back the playback.
		/// </summary>
		public bool Stop(bool jumpBack = true, bool deleteLastFrame = false)
		{
            // Stops a run and switches to playback mode. While running, the AGX statistics are
            // captured and Stopped is raised before Pause. stopRecording performs the jump back
            // when asked; on success the start frame is refreshed and repeat is applied again.
            Logger.Spam(this, "SimulationController.Stop(jumpBack: {0})", jumpBack);
			if (m_isRunning)
			{
                agxSDK.SimulationStatisticsListener listener = this.m_simulationData.Simulation.getSimulationStatisticsListener();
                m_deepestPenetration = listener.getMaxPenetrationDepth().get();
                m_greatestViolation = listener.getMaxConstraintViolation().get();

                DynamicsObjects dos = Document.LoadDynamicsObjects();
                OnStopped();     
                if (SimulationData.GetParticleListener() != null && SimulationData.GetParticleListener().isGranularBlocked())
                    EnterLicenseCapsule.ShowGranularLicenseWarning(this.Document);
            }
            this.Pause();
			if (m_simulationData.SimulationController.stopRecording(jumpBack, true)) // Take care of jump back if set		
			{
				m_startFrame = m_simulationData.SimulationController.getFirstFrameIndex();
				m_simulationData.SimulationController.setRepeat(m_repeat);
			} 

			// The jump to the first frame waits for AnimationCompleted through a handler that
			// unsubscribes itself, so it runs once.
			if (jumpBack)
			{
				EventHandler handler = null;
				handler = (s, e) =>
				{
					this.AnimationCompleted -= handler;
					this.JumpToFrame(m_simulationData.SimulationController.getFirstFrameIndex(), true);
				};
				this.AnimationCompleted += handler;
			}

            if(LicenseControl.IsGamePadSupportEnabled)
                SimulationData.RemoveGamepadManager(this);

            m_playbackMode = true;

            // deleteLastFrame truncates at the current displayed frame after playback mode is set.
            if (deleteLastFrame)
            {
                Truncate((uint)CurrentFrame, true);
            }

			return true;
		}

		/// <summary>
		/// Jumps AGX to a displayed frame. The frame is scaled by the stride and offset by the
		/// start frame: stride 2, start 100 and frame 5 give AGX frame 110, and targets at or
		/// beyond UInt32.MaxValue stay on the current frame. When pushing while idle, one pending
		/// step is counted so StepFinished pushes the view after AGX lands; a failed jump takes it
		/// back.
		/// </summary>
		public void JumpToFrame(ulong frame, bool isRecording, bool pushTransforms = true, bool pushExcel = true)
		{
            if (!ValidSimulation)
                return;
            OnBeforeJump();
			using( new ScopeLogger(this, "SimulationController.JumpToFrame( frame: {0} shouldBeSimulationUndoStep: {1} pushTransforms: {2}", frame, isRecording, pushTransforms))
			{
			frame *= m_cachedStride;
			if (!m_isRunning)
				m_isRunningRecording = isRecording;
			// While false, the post-step callback skips its work for this jump.
			m_pushTransforms = pushTransforms;
			if (pushTransforms && !m_isRunning)
			{
				m_singleSteps++;
				Logger.Info(this, "Increasing single steps to {0}", m_singleSteps);
			}

			// jump within global accepted limits, but also handle the out of bounds case
			uint jumpFrame = (uint)CurrentFrame;
			if ( m_startFrame + frame < UInt32.MaxValue )
            {
				jumpFrame = (uint) ( m_startFrame + frame );
			}			

			if ( !m_simulationData.SimulationController.jumpToFrame(jumpFrame) && pushTransforms && !m_isRunning)
			{
				//if jump is unsucessful, decrement the wrongfully increased number of steps
				m_singleSteps--;
				Logger.Info(this, "Could not jump, decreasing single steps to {0}", m_singleSteps);
			}
            else
            {
                // Reached unless an idle, pushing jump failed: the simulation report refreshes and
                // Excel values are written when requested.
                ModificationManager.SimulationReportCapsule.UpdateReport();
                if (HasValidExcel && pushExcel)
                    ExcelApplication.WriteValues();
            }
			m_pushTransforms = true;
			}
		}

        /// <summary>
        /// Loads a recorded journal for playback: rebuilds physics without plots, opens the
        /// journal, sanity-checks it, compares structure GUIDs and attaches it in playback mode. A
        /// journal that fails the checks is discarded and recording restarts through EndPlayback.
        /// </summary>
        public void LoadJournal(string path, DynamicsObjects dos, bool isUndoOrRedoStep = false)
        {
            using (new ScopeLogger(this, "SimulationController.LoadJournal: {0}", path))
            {
                if (!ValidSimulation)
                {
                    string message = string.Format(Properties.Resources.ErrorLoadingSimulationMessage, path);
                    Logger.ShowErrorPopup(this, message, Properties.Resources.ErrorLoadingSimulationCaption);
                    return;
                }
                // Cached mass properties are dropped, and LoadingJournal is true while physics is
                // rebuilt.
                m_massPropertiesManager.RemoveAll();
                m_loadingJournal = true;
                bool synchronized = PhysicsSynchronization(isUndoOrRedoStep, false, true);
                m_loadingJournal = false;
                if (synchronized && File.Exists(path))
                {
                    Guid documentGUID = Guid.Empty;
                    // Undo/redo plays the given file directly; otherwise the journal is copied to
                    // a new temporary path and the copy is opened, leaving the original file
                    // untouched.
                    if (isUndoOrRedoStep)
                    {
                        m_journalPath = path;
                    }
                    else
                    {
                        m_journalPath = GetUniqueJournalPath();
                        File.Copy(path, m_journalPath);
                    }
                    if (LoadRecording(DEFAULT_SESSION_NAME, false))
                    {
                        bool validSimulation = true;
                        if (m_simulationData.SimulationController.sanityCheck())
                        {
                            // Fresh loads take the document GUID from the main part's text
                            // attribute and undo/redo from the wrapper; the journal's GUID is
                            // compared with it, and one that does not parse or differs marks the
                            // journal invalid.
                            string journalGuidString = m_simulationData.SimulationController.retrieveExtraData(JOURNAL_GUID_KEY);
                            if (!isUndoOrRedoStep)
                            {
                                string documentGuidString;
                                if (!Document.MainPart.TryGetTextAttribute(JOURNAL_GUID_KEY, out documentGuidString)
                                    || !Guid.TryParse(documentGuidString, out documentGUID))
                                {
                                    documentGUID = Guid.Empty;
                                }
                            }
                            else
                            {
                                documentGUID = dos.SimWrapper.SimulationStructureRevisionGUID;
                            }
                            if (documentGUID != Guid.Empty)
                            {
                                Logger.Info(this, "SimulationController.LoadJournal: Document GUID \"{0}\"", documentGUID.ToString());
                                Logger.Info(this, "SimulationController.LoadJournal:  Journal GUID \"{0}\"", journalGuidString);
                                Guid journalGUID;
                                if (!Guid.TryParse(journalGuidString, out journalGUID)
                                    || documentGUID == Guid.Empty
                                    || documentGUID != journalGUID)
                                {
                                    validSimulation = false;
                                    Logger.Info(this, "SimulationController.LoadJournal: GUID mismatched between document and journal.");
                                    Logger.WarnUser(this, Properties.Resources.RecordedSimulationInvalid);
                                }
                            }
                            // The journal is attached and plotted even when the GUID check failed;
                            // it is discarded below.
                            m_currentSession = DEFAULT_SESSION_NAME;
                            m_simulationData.SimulationController.attach();
                            m_simulationData.SimulationController.setRepeat(m_repeat);
                            PhysicsUtils.SetupPlot(this, m_simulationData, dos);
                            SimulationData.PlotSystem.refresh();
                            m_playbackMode = true;
                            StateSynchronization();
                            agxSDK.SimulationAddEventListener.getListener(Simulation)?.journalAttachedCallback(Simulation, Simulation.getJournal());
                        }
                        else
                        {
                            validSimulation = false;
                            Logger.Info(this, "SimulationController.LoadJournal: Sanity check of journal failed.");
                            Logger.WarnUser(this, Properties.Resources.RecordedSimulationInvalid);
                        }

                        if (validSimulation)
                        {
                            Logger.Info(this, "SimulationController.LoadJournal: Journal successfully loaded.");
                        }
                        else
                        {
                            Logger.Info(this, "SimulationController.LoadJournal: Discarding the journal.");
                            m_simulationData.EndSimulation();
                            EndPlayback(dos);
                        }

                        // For fresh loads a queued task stores the journal path, null when
                        // discarded, and the GUID on the wrapper.
                        if (!isUndoOrRedoStep)
                        {
                            SpaceClaimUtils.AppendTask(new Task(() =>
                            {
                                string journalPath = null;
                                if (validSimulation)
                                    journalPath = m_journalPath;
                                dos.SimWrapper.CurrentJournalPath = journalPath;
                                dos.SimWrapper.SimulationStructureRevisionGUID = documentGUID;
                            }));
                        }
                        OnChanged(false);
                    }
                }
                UpdateRendering(dos);
            }
        }

        /// <summary>
        /// Pushes the current AGX frame into the document while holding exclusive AGX access,
        /// released in finally. The push runs as a named Simulate or Playback task when the newest
        /// undo step has a different name and is appended otherwise. A failed push pauses, jumps to
        /// frame 0 and resets the scene.
        /// </summary>
        public void UpdateViewAndPush(DynamicsObjects dos, bool fromApply)
        {
            bool success;
            using (new ScopeLogger(this, LogLevel.Spam, "SimulationController.UpdateViewAndPush"))
            {
                UpdateSimulationView();
                SequenceEditor.GetSequenceEditor().TimeChanged();
                using (new TimedLog(this, LogLevel.Spam, "requestExclusiveAccess"))
                {
                    m_simulationData.SimulationController.requestExclusiveAccess();
                }
                if (!fromApply)
                {
                    using (new TimedLog(this, LogLevel.Spam, "BufferDynamicsObjects"))
                    {
                        Document.BufferDynamicsObjects(true);
                    }
                }
                success = true;
                try
                {
                    Task pushTask = new Task(() =>
                    {
                        PythonScriptWrapper.UpdatePendingErrors();
                        PushTransforms(dos, out success);
                        if (!success)
                        {
                            DynamicsObjects failedDos = Document.LoadDynamicsObjects();
                            Pause();
                            JumpToFrame(0, false);
                            SceneChanged(failedDos, false);
                        }
                    });
                    using (new ModifyLockedDocumentBlock())
                    {
                        if (m_isRunningRecording && Application.UndoSteps.FirstOrDefault() != Properties.Resources.SimulateTaskText)
                        {
                            SpaceClaimUtils.ExecuteTask(Properties.Resources.SimulateTaskText, pushTask, false);
                        }
                        else if (!m_isRunningRecording && Application.UndoSteps.FirstOrDefault() != Properties.Resources.PlaybackTaskText)
                        {
                            SpaceClaimUtils.ExecuteTask(Properties.Resources.PlaybackTaskText, pushTask, fromApply);
                        }
                        else
                        {
                            SpaceClaimUtils.AppendTask(pushTask, fromApply);
                        }
                    }
                }
                finally
                {
                    m_simulationData.SimulationController.relinquishExclusiveAccess();
                }

                // End-of-data handling while running: reaching the journal end during a recording
                // started from playback, before the duration limit, switches to recording;
                // reaching the limit while recording stops with a jump back; plain playback at the
                // end pauses or, with Repeat, jumps to the start.
                if (IsRunning)
                {
                    if (CurrentFrame == EndFrame && CurrentFrame != dos.SimWrapper.SimulationEndFrame && PlaybackMode && m_isRunningRecording)
                    {
                        // continue recording from the end of the playback
                        m_isRunning = false;
                        // m_isRunning is false around EndPlayback so its Stop skips the statistics
                        // and Pause, leaving the animation running; AGX then resumes with
                        // play(true).
                        EndPlayback(dos, false, true);
                        m_isRunning = true;
                        DynamicsObjects continuedDos = Document.LoadDynamicsObjects();
                        ReloadControllers(continuedDos);
                        if (LicenseControl.IsGamePadSupportEnabled)
                            SimulationData.AddGamepadManager(this, continuedDos);
                        m_simulationData.SimulationController.play(true);
                    }
                    else if (CurrentFrame == dos.SimWrapper.SimulationEndFrame && m_isRunningRecording)
                    {
                        Stop(true, false);
                    }
                    else if (CurrentFrame == EndFrame && PlaybackMode)
                    {
                        if (!Repeat)
                            Pause();
                        else
                            JumpToFrame(StartFrame, false, false);
                    }
                }
                // Outside the apply loop, buffering is switched off and on again after the push.
                if (!fromApply)
                {
                    Document.BufferDynamicsObjects(false);
                    Document.BufferDynamicsObjects(true);
                }
                if (success)
                    OnHaveStepped();
            }
        }

        /// <summary>
        /// Replaces controllers without rebuilding the scene: all are removed, the particle
        /// listener is recreated when one exists, and constraint controllers are added again.
        /// </summary>
        public void ReloadControllers(DynamicsObjects dos)
        {
            SimulationData.RemoveAllControllers();
            agxSDK.SimulationAddEventListener listener = agxSDK.SimulationAddEventListener.getListener(Simulation);
            if (listener != null)
            {
                Simulation.remove((agxSDK.EventListener)listener);
                PhysicsUtils.CreateParticleListener(SimulationData);
            }
            PhysicsUtils.AddAllControllers(SimulationData, dos.Constraints);
        }

        /// <summary>
        /// lastValidFrame is a displayed frame; zero jumps to the start and resets the scene.
        /// Otherwise a running track is stopped, AGX truncates one stride past the scaled frame,
        /// and the view moves back when it was beyond: stride 2 and lastValidFrame 10 truncate at
        /// 22 and jump to displayed frame 10 when the current one is later.
        /// </summary>
        public void Truncate(uint lastValidFrame, bool raiseEvent = true)
        {
            using (new ScopeLogger(this, LogLevel.Info, "Truncate(lastValidFrame: {0}, raiseEvent: {1})", lastValidFrame, raiseEvent))
            {
                bool truncated = true;
                DynamicsObjects dos = Document.LoadDynamicsObjects();
                lastValidFrame *= m_cachedStride;
                if (lastValidFrame == 0)
                {
                    JumpToFrame(0, false);
                    SceneChanged(dos, false);
                }
                else
                {
                    bool trackRunning = m_simulationData.SimulationController.isTrackRunning();
                    if (trackRunning)
                        m_simulationData.SimulationController.stopTrack();
                    ulong currentFrame = CurrentFrame;
                    truncated = m_simulationData.SimulationController.truncate((ulong)(lastValidFrame + m_cachedStride));
                    if (trackRunning)
                        m_simulationData.SimulationController.startTrack();
                    if (currentFrame > lastValidFrame / m_cachedStride)
                        JumpToFrame(lastValidFrame / m_cachedStride, true);
                }
                if (truncated && raiseEvent)
                    OnTruncated();
            }
        }

        /// <summary>
        /// Uses the earlier of the two times.
        /// </summary>
        public void AcceptableEndTimeCalculate(DynamicsObjects dos, double from, double to)
        {
            using (new ScopeLogger(this, LogLevel.Info, "AcceptableEndTimeCalculate(from: {0}, to: {1})", from, to))
            {
                AcceptableEndTimeCalculate(dos, from < to ? from : to);
            }
        }

        public void AcceptableEndTimeCalculate(DynamicsObjects dos, double time)
        {
            using (new ScopeLogger(this, LogLevel.Info, "AcceptableEndTimeCalculate(time: {0})", time))
            {
                // Negative times clamp to 0. Example: 2.03 s at frequency 100 and stride 5 gives
                // ceil(2.03 × 100 / 5) = 41, truncated only when before EndTime; the stored value
                // is the smaller of EndTime and the requested time.
                double acceptableTime = time < 0 ? 0 : time;
                double endTime = EndTime;
                if (acceptableTime < endTime)
                {
                    uint lastValidFrame = Convert.ToUInt32(Math.Ceiling(acceptableTime * dos.SimWrapper.Frequency / dos.SimWrapper.Stride));
                    Truncate(lastValidFrame, true);
                }
                dos.SimWrapper.AcceptableEndTime = Math.Min(endTime, acceptableTime);
            }
        }

        /// <summary>
        /// Merging needs an active window and an unlocked document; Merger decides from the
        /// window's selection.
        /// </summary>
        public bool CanMergeSelection(DynamicsObjects dos)
        {
            Window window = Window.ActiveWindow;
            if (window == null || Document.IsLocked)
                return false;
            return Merger.CanMerge(StructureUtils.LoadDynamicsObjectsSelection(window), dos);
        }

        /// <summary>
        /// When a merge produces a rigid body, it becomes the single selection.
        /// </summary>
        public void MergeSelection(DynamicsObjects dos)
        {
            Window window = Window.ActiveWindow;
            if (window == null)
                return;
            DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
            RigidBodyWrapper merged = Merger.DoMerge(Document, selection, dos, null);
            if (merged != null)
                window.ActiveContext.SingleSelection = merged.Subject;
        }

        /// <summary>
        /// Split is offered for several selected sub-bodies, or for one whose rigid body holds more
        /// than one sub-body.
        /// </summary>
        public bool CanSplitSelection()
        {
            Window window = Window.ActiveWindow;
            if (window == null || window.Document.IsLocked)
                return false;
            DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
            if (selection.SubRigidBodiesFromRidigBodiesAndDesignObjects.Count == 0)
                return false;
            if (selection.SubRigidBodiesFromRidigBodiesAndDesignObjects.Count == 1)
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(window.Document);
                return dos.SubsToRigidBody[selection.SubRigidBodiesFromRidigBodiesAndDesignObjects.First()].SubRigidBodyWrappers.Count != 1;
            }
            return true;
        }

        public void SplitSelection()
        {
            ModificationManager.SplitCapsule.Command.Execute();
        }

        /// <summary>
        /// Temporarily selects every root component, runs the split command and restores the
        /// previous selection.
        /// </summary>
        public void SplitRoot()
        {
            Window window = Window.ActiveWindow;
            if (window == null)
                return;
            InteractionContext context = window.ActiveContext;
            ICollection<IDocObject> oldSelection = context.Selection;
            context.Selection = new List<IDocObject>(Document.MainPart.Components);
            SplitSelection();
            context.Selection = oldSelection;
        }

        /// <summary>
        /// True when at least one selected constraint supports the given modifier.
        /// </summary>
        public bool CanEnableModifiers(ConstraintWrapper.Modifier modifier)
        {
            return StructureUtils.WithModifiers(StructureUtils.LoadActiveDynamicsObjectsSelection().Constraints, modifier).Count != 0;
        }

        public bool CanChangeMotionControl(DynamicsObjectsSelection doss)
        {
            return doss.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0;
        }

        /// <summary>
        /// Uses the active window's controller document; true when geometries are selected and none
        /// of them is already a sensor or an emitter.
        /// </summary>
        public bool CanSetAsSensorOrEmitter(DynamicsObjectsSelection doss)
        {
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(ActiveSimulationOrNull.Document);
            List<GeometryWrapper> geometries = doss.GeometriesWithGeometriesFromDesignObjects.ToList();
            if (geometries.Count == 0)
                return false;
            bool canSet = true;
            foreach (GeometryWrapper geomWrap in geometries)
            {
                canSet &= dos.GetSensorFromDesignBodyMesh(geomWrap.DesignBodyMesh) == null
                    && dos.GetEmitterFromDesignBodyMesh(geomWrap.DesignBodyMesh) == null;
            }
            return canSet;
        }

        /// <summary>
        /// True for a selection in this document containing constraints, conveyor belts, emitters
        /// or sensors, unless a ball, lock or distance constraint is among them.
        /// </summary>
        public bool CanSetUseInSequenceEditorSelected()
        {
            Window window = Window.ActiveWindow;
            if (window != null && window.Document == Document)
            {
                ICollection<ConstraintWrapper> constraints = StructureUtils.LoadDynamicsObjectsSelection(window).Constraints;
                ICollection<ConveyorBeltWrapper> conveyorBelts = StructureUtils.LoadDynamicsObjectsSelection(window).ConveyorBelts;
                ICollection<EmitterWrapper> emitters = StructureUtils.LoadDynamicsObjectsSelection(window).Emitters;
                ICollection<SensorWrapper> sensors = StructureUtils.LoadDynamicsObjectsSelection(window).Sensors;
                StructureUtils.LoadDynamicsObjects(Document);
                if (conveyorBelts.Count == 0 && constraints.Count == 0 && emitters.Count == 0 && sensors.Count == 0)
                    return false;
                foreach (ConstraintWrapper constraint in constraints)
                {
                    if (constraint != null
                        && (constraint.CType == ConstraintWrapper.ConstraintType.BALL || constraint.CType == ConstraintWrapper.ConstraintType.LOCK || constraint.CType == ConstraintWrapper.ConstraintType.DISTANCE))
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The selection must consist only of rigid bodies and constraints: two bodies and one
        /// constraint among three selected items pass, while one unrelated extra item makes 4
        /// against 3 and fails.
        /// </summary>
        public bool CanSetPlotSelected()
        {
            Window window = Window.ActiveWindow;
            if (window != null)
            {
                DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
                int count = selection.RigidBodiesWithRigidBodiesFromDesignObjects.Count + selection.Constraints.Count;
                return count > 0 && window.ActiveContext.Selection.Count == count;
            }
            return false;
        }

        /// <summary>
        /// True when at least one body is selected and each selected body has this motion control.
        /// </summary>
        public bool SelectionHasMotionControl(DynamicsObjectsSelection doss, int motionControl)
        {
            HashSet<RigidBodyWrapper> rigidBodies = doss.RigidBodiesWithRigidBodiesFromDesignObjects;
            foreach (RigidBodyWrapper rbWrap in rigidBodies)
            {
                if (rbWrap.MotionControl != motionControl)
                    return false;
            }
            return rigidBodies.Count != 0;
        }

        /// <summary>
        /// Angular and linear flags test their own enable properties, with SPRING mapping to the
        /// lock flags; other modifiers test the plain properties. One matching constraint is
        /// enough.
        /// </summary>
        public bool SelectionHasModifier(ConstraintWrapper.Modifier modifier)
        {
            foreach (ConstraintWrapper constraint in StructureUtils.WithModifiers(StructureUtils.LoadActiveDynamicsObjectsSelection().Constraints, modifier))
            {
                if (modifier.HasFlag(ConstraintWrapper.Modifier.ANGULAR))
                {
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.MOTOR) && constraint.AngularMotorEnabled)
                        return true;
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.RANGE) && constraint.AngularRangeEnabled)
                        return true;
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.SPRING) && constraint.AngularLockEnabled)
                        return true;
                    continue;
                }
                if (modifier.HasFlag(ConstraintWrapper.Modifier.LINEAR))
                {
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.MOTOR) && constraint.LinearMotorEnabled)
                        return true;
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.RANGE) && constraint.LinearRangeEnabled)
                        return true;
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.SPRING) && constraint.LinearLockEnabled)
                        return true;
                    continue;
                }
                if (modifier.HasFlag(ConstraintWrapper.Modifier.MOTOR) && constraint.MotorEnabled)
                    return true;
                if (modifier.HasFlag(ConstraintWrapper.Modifier.RANGE) && constraint.RangeEnabled)
                    return true;
                if (modifier.HasFlag(ConstraintWrapper.Modifier.SPRING) && constraint.LockEnabled)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the plot action applies and each selected rigid body and constraint
        /// already plots.
        /// </summary>
        public bool IsPlotSelected()
        {
            if (CanSetPlotSelected())
            {
                DynamicsObjectsSelection dos = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow);
                foreach (RigidBodyWrapper rbWrap in dos.RigidBodies)
                    if (!rbWrap.ShouldPlot)
                        return false;
                foreach (ConstraintWrapper cWrap in dos.Constraints)
                    if (!cWrap.ShouldPlot)
                        return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when each selected constraint, conveyor belt, emitter and sensor already has
        /// sequence-editor use enabled.
        /// </summary>
        public bool IsUseControlsSelected()
        {
            Window curWindow = Window.ActiveWindow;

            if (curWindow != null
                && curWindow.Document == Document
                && CanSetUseInSequenceEditorSelected())
            {
                DynamicsObjectsSelection dos = StructureUtils.LoadDynamicsObjectsSelection(curWindow);

                foreach (ConstraintWrapper constraint in dos.Constraints)
                {
                    if (!constraint.SequenceEditorEnabled)
                        return false;
                }

                foreach (ConveyorBeltWrapper conveyorBelt in dos.ConveyorBelts)
                {
                    if (!conveyorBelt.SequenceEditorEnabled)
                        return false;
                }

                foreach (EmitterWrapper emitter in dos.Emitters)
                {
                    if (!emitter.SequenceEditorEnabled)
                        return false;
                }

                foreach (SensorWrapper sensor in dos.Sensors)
                {
                    if (!sensor.SequenceEditorEnabled)
                        return false;
                }
                return true;
            }
            return false;
        }

        public static string GetCurrentDateTime()
        {
            // Local time to the microsecond, formatted year.month.day-hour.minute.second followed
            // by six fraction digits; GetUniqueJournalPath builds journal file names from it.
            return DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss-ffffff");
        }

        private string GetUniqueJournalPath()
        {
            // Journal file path in the temporary journal folder, named by the current timestamp.
            return SelsaToPlugin.TempJournalPath + "\\" + GetCurrentDateTime() + ".agxJournal";
        }

        public void SetMotionControl(DynamicsObjectsSelection doss, int motionControl)
        {
            SpaceClaimUtils.CheckAndJumpBackIfLocked(Document);
            foreach (RigidBodyWrapper rbWrap in doss.RigidBodiesWithRigidBodiesFromDesignObjects)
                rbWrap.MotionControl = motionControl;
        }

        /// <summary>
        /// Sets one enable flag per constraint; within the angular or linear group, motor takes
        /// precedence over range and range over spring.
        /// </summary>
        public void EnableModifier(ConstraintWrapper.Modifier modifier, bool val)
        {
            SpaceClaimUtils.CheckAndJumpBackIfLocked(Document);
            foreach (ConstraintWrapper constraint in StructureUtils.WithModifiers(StructureUtils.LoadActiveDynamicsObjectsSelection().Constraints, modifier))
            {
                if (modifier.HasFlag(ConstraintWrapper.Modifier.ANGULAR))
                {
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.MOTOR))
                        constraint.AngularMotorEnabled = val;
                    else if (modifier.HasFlag(ConstraintWrapper.Modifier.RANGE))
                        constraint.AngularRangeEnabled = val;
                    else if (modifier.HasFlag(ConstraintWrapper.Modifier.SPRING))
                        constraint.AngularLockEnabled = val;
                }
                else if (modifier.HasFlag(ConstraintWrapper.Modifier.LINEAR))
                {
                    if (modifier.HasFlag(ConstraintWrapper.Modifier.MOTOR))
                        constraint.LinearMotorEnabled = val;
                    else if (modifier.HasFlag(ConstraintWrapper.Modifier.RANGE))
                        constraint.LinearRangeEnabled = val;
                    else if (modifier.HasFlag(ConstraintWrapper.Modifier.SPRING))
                        constraint.LinearLockEnabled = val;
                }
                else if (modifier.HasFlag(ConstraintWrapper.Modifier.MOTOR))
                    constraint.MotorEnabled = val;
                else if (modifier.HasFlag(ConstraintWrapper.Modifier.RANGE))
                    constraint.RangeEnabled = val;
                else if (modifier.HasFlag(ConstraintWrapper.Modifier.SPRING))
                    constraint.LockEnabled = val;
            }
        }

        /// <summary>
        /// Toggles plotting: when all selected items already plot, plotting is cleared; otherwise
        /// it is enabled for each of them.
        /// </summary>
        public void SetPlotSelected()
        {
            Window window = Window.ActiveWindow;
            if (window != null && window.Document == Document && CanSetPlotSelected())
            {
                bool isSelected = IsPlotSelected();
                DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
                foreach (RigidBodyWrapper rbWrap in selection.RigidBodies)
                    rbWrap.ShouldPlot = !isSelected;
                foreach (ConstraintWrapper cWrap in selection.Constraints)
                    cWrap.ShouldPlot = !isSelected;
            }
        }

        /// <summary>
        /// Same toggle for sequence-editor use across conveyor belts, constraints, emitters and
        /// sensors.
        /// </summary>
        public void SetUseInSequenceEditorSelected()
        {
            if (CanSetUseInSequenceEditorSelected())
            {
                bool isSelected = IsUseControlsSelected();
                Window window = Window.ActiveWindow;
                foreach (ConveyorBeltWrapper conveyorBelt in StructureUtils.LoadDynamicsObjectsSelection(window).ConveyorBelts)
                    conveyorBelt.SequenceEditorEnabled = !isSelected;
                ICollection<ConstraintWrapper> constraints = StructureUtils.LoadDynamicsObjectsSelection(window).Constraints;
                ICollection<EmitterWrapper> emitters = StructureUtils.LoadDynamicsObjectsSelection(window).Emitters;
                ICollection<SensorWrapper> sensors = StructureUtils.LoadDynamicsObjectsSelection(window).Sensors;
                foreach (ConstraintWrapper constraint in constraints)
                    constraint.SequenceEditorEnabled = !isSelected;
                foreach (EmitterWrapper emitter in emitters)
                    emitter.SequenceEditorEnabled = !isSelected;
                foreach (SensorWrapper sensor in sensors)
                    sensor.SequenceEditorEnabled = !isSelected;
            }
        }

        /// <summary>
        /// Drops the stored update state of the simulation wrapper and queues an empty task.
        /// </summary>
        public void DestroySimulation()
        {
            SimulationData.OldUpdateStates.Remove(Document.LoadDynamicsObjects().SimWrapper.Subject);
            SpaceClaimUtils.AppendTask(new Task(() => { }));
        }

        /// <summary>
        /// Re-renders the simulation wrapper, constraints, bodies, groups, observers, cables,
        /// belts, emitters, sensors, surface modifiers, particle systems and templates; passive
        /// mode or null input does nothing, and saving is passed through.
        /// </summary>
        public void UpdateRendering(DynamicsObjects dos, Boolean saving = false)
        {
			if (IsInPassiveMode)
				return;
            if (dos == null)
                return;

            if (dos.SimWrapper != null)
                dos.SimWrapper.UpdateRendering(saving);

            foreach (ConstraintWrapper constraint in dos.Constraints)
            {
				constraint.UpdateRendering(dos, false, saving);
            }

            foreach (RigidBodyWrapper rigidBody in dos.RigidBodies)
            {
				rigidBody.UpdateRendering(dos, saving);
            }

            foreach (BodyGroupWrapper rigidBodyGroup in dos.BodyGroups)
            {
				rigidBodyGroup.UpdateRendering(dos);
            }

            foreach (ObserverWrapper obsWrap in dos.Observers)
                obsWrap.UpdateRendering();

            foreach (CableWrapper cWrap in dos.Cables)
                cWrap.UpdateRendering(saving);

            foreach (ConveyorBeltWrapper conveyorBeltWrapper in dos.ConveyorBelts)
            {
                conveyorBeltWrapper.UpdateRendering(saving);
            }
            foreach (EmitterWrapper emitterWrapper in dos.Emitters)
            {
                emitterWrapper.UpdateRendering(saving);
            }
            foreach (SensorWrapper rbWrap in dos.Sensors)
            {
                rbWrap.UpdateRendering(saving);
            }
            foreach (SurfaceModifierWrapper surfaceModifier in dos.DesignBodyMeshesToSurfaceModifiers.Values)
            {
                surfaceModifier.UpdateRendering(saving);
            }
            foreach (ParticleSystemWrapper particleWrap in dos.ParticleSystems)
            {
                particleWrap.UpdateRendering(dos, saving);
            }
            foreach (TemplateWrapper tempWrap in dos.Templates)
            {
                tempWrap.UpdateRendering(dos, saving);
            }
        }

        /// <summary>
        /// Prepares a save: a queued task writes the structure GUID onto the main part and clears
        /// the journal path on the wrapper. In idle playback the frame and time are remembered, the
        /// view jumps to frame 0 when the current frame differs from AGX's first frame index, and
        /// the GUID is recorded into the journal for the check on reload.
        /// </summary>
        public void BeforeSaveJournal(DynamicsObjects dos)
        {
            using (new ScopeLogger(this, "SimulationController.BeforeSaveJournal"))
            {
                // Persist Guid
                SpaceClaimUtils.AppendTask(new Task(() =>
                {
                    using (new ScopeDocumentUnlocker(this))
                    {
                        String guid = dos.SimWrapper.SimulationStructureRevisionGUID.ToString();
                        Logger.Info(this, "SimulationController.BeforeSaveJournal: Saving GUID to document \"{0}\"", guid);
                        Document.MainPart.SetTextAttribute(SimulationController.JOURNAL_GUID_KEY, guid);
                        dos.SimWrapper.CurrentJournalPath = null;
                    }
                }));

                if (IsSimulating)
                {
                    if (ValidSimulation && !IsRunning && m_playbackMode)
                    {
                        // Rewind simulation to 0
                        m_beforeSavingFrame = CurrentFrame;
                        m_beforeSavingTime = m_simulationData.SimulationController.getTime();
                        if (m_beforeSavingFrame != m_simulationData.SimulationController.getFirstFrameIndex())
                        {
                            Logger.Info(this, "SimulationController.BeforeSaveJournal: Jumping to frame 0");
                            JumpToFrame(0, false, false);
                            UpdateViewAndPush(dos, false);
                        }

                        // make sure guid is recorded to the journal so we can verify on reload that we got the right journal.
                        RecordGUIDToJournal(dos);
                    }
                    else
                    {
                        Logger.Info(this, "SimulationController.BeforeSaveJournal: No session to save (not in playback mode or in middle of playback).");
                    }
                }
                else
                {
                    Logger.Info(this, "SimulationController.BeforeSaveJournal: No simulation to save.");
                }
                this.UpdateRendering(dos, true);
            }
		}

		public bool HasRigidConditionsBeenBroken()
        {
			// Only when rigid conditions are on: every contact point deeper than its material
			// pair's penetration threshold adds an error, so threshold 0.001 with depths 0.0005
			// and 0.002 records one error. It runs in the post-step callback under the controller
			// lock.
			if (!StructureUtils.LoadDynamicsObjects(Document).SimWrapper.UseRigidConditions)
				return false;
            bool hasBroken = false;
			m_rigidErrors = new List<RigidConditionError>();

			agxCollide.Space simSpace = this.Simulation.getSpace();
            foreach (agxCollide.GeometryContact geomCont in simSpace.getGeometryContacts())
            {
                agx.ContactMaterial material = geomCont.getMaterial();
				MaterialPairWrapper materialPair = m_materialManager.GetMaterialPair( material );
				if(materialPair.UseRigidContacts)
				{
                    for (uint p = 0; p < geomCont.points().size(); p++)
                    {
                        if (geomCont.points().at(p).depth > materialPair.PenetrationThreshold)
                        {
							hasBroken = true;
							m_rigidErrors.Add( new RigidContactError( CurrentTime, geomCont.getGeometryPair().first, geomCont.getGeometryPair().second ) );
                        }
                    }
                }
            }
            return hasBroken;
        }

        /// <summary>
        /// One random color per rigid body, applied to the geometries of each of its sub-bodies.
        /// </summary>
        public void AssignRandomColors(DynamicsObjects dos)
		{
			foreach( RigidBodyWrapper rbWrapper in dos.RigidBodies )
			{
                var randomColor = SpaceClaimUtils.GetRandomColor();
                foreach (ICustomObject subComponent in rbWrapper.SubRigidBodies(true))
                {
                    IEnumerable<GeometryWrapper> geomWrappers = dos.GetGeometriesFromSubRigidBody(subComponent);
                    foreach (GeometryWrapper geomWrap in geomWrappers)
                        geomWrap.DesignBodyMesh.SetColor(null, randomColor);
                }
			}
		}

        /// <summary>
        /// Writes the journal to path. Existing files or folders at path are deleted first, even
        /// when nothing is saved. Only idle playback is saved: the track stops, playback ends
        /// without restarting recording, the temporary journal is copied, and the journal is
        /// reopened so playback continues at the remembered frame.
        /// </summary>
        public void SaveJournal(String path, DynamicsObjects dos)
        {
            using (new ScopeLogger(this, "SaveJournal {0}", path))
            {
                this.UpdateRendering(dos);
                if (Directory.Exists(path))
                {
                    Logger.Info(this, "Deleting directory at {0}", path);
                    Directory.Delete(path, true);
                }
                if (File.Exists(path))
                {
                    Logger.Info(this, "Overwriting old journal at {0}", path);
                    File.Delete(path);
                }

                if (!IsSimulating)
                {
                    return;
                }

                if (!ValidSimulation)
                {
                    string message = string.Format(Properties.Resources.ErrorSavingSimulationMessage,
                        path);
                    Logger.ShowErrorPopup(this, message,
                        Properties.Resources.ErrorSavingSimulationCaption);
                    return;
                }

                if (!IsRunning && m_playbackMode)
                {
                    // stop the track, copy the recording, then reopen it for playback
                    bool success = true;
                    agxSDK.SimulationController ctrl = this.m_simulationData.SimulationController;
                    ctrl.stopTrack();
                    m_currentSession = ctrl.getCurrentSessionName();
                    m_saved = true;
                    EndPlayback( dos, true, true );

                    try
                    {
                        // Writing and deleting a placeholder first confirms the path can be
                        // written; any failure in this block becomes a user warning rather than an
                        // exception.
                        File.WriteAllText(path, "FooBar");
                        File.Delete(path);
                        using (new ScopeLogger( this, "copyRecording({0}, {1})", m_currentSession, path ))
                        {
                            File.Copy(m_journalPath, path);
                        }
                    }
                    catch (Exception)
                    {
                        success = false; // in use..
                    }
                    if (!success) // in use..
                    {
                        String msg = String.Format( Properties.Resources.CouldNotSaveJournalWarningMessage, path );
                        Logger.WarnUser( this, msg );
                    }

                    // reconfigure simulation track manager.
                    if (LoadRecording(DEFAULT_SESSION_NAME, false))
                    {
                        // LoadRecording reopened the temporary journal without attaching; attach,
                        // repeat and playback mode are applied here.
                        ctrl.attach();
                        ctrl.setRepeat(m_repeat);
                        m_playbackMode = true;

                        // jump back to correct frame in case of save in middle of running playback.
                        if (m_beforeSavingFrame != ctrl.getFirstFrameIndex())
                        {
                            if (success)
                            {
                                Logger.InfoUser( this, Properties.Resources.SaveSucceededButPlayBackJumped,
                                    ConversionUtils.FormatTime( m_beforeSavingTime, dos.SimWrapper.Frequency ) );
                            }
                            Logger.Info( this, "SimulationController.BeforeSaveJournal: Jumping back to frame \"{0}\"", m_beforeSavingFrame);
                            JumpToFrame(m_beforeSavingFrame, false);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Opens the named session of the journal at m_journalPath; repeat is applied only when
		/// attaching.
		/// </summary>
		public bool LoadRecording(string recording, bool attach = true)
		{
			bool success = m_simulationData.SimulationController.openJournal(m_journalPath, recording, false, attach); //Attach = false will not start playing. 
            m_saved = true;
            if (attach)
                m_simulationData.SimulationController.setRepeat(m_repeat);
			return success;
  		}

		/// <summary>
		/// Null-safe wrappers around the AGX exclusive-access calls; callers pair request and
		/// relinquish themselves.
		/// </summary>
		public void RequestExclusiveSimulationAccess()
		{
			if (m_simulationData.SimulationController != null)
			{
				m_simulationData.SimulationController.requestExclusiveAccess();
			}
		}
            
		public void RelinquishExclusiveSimulationAccess()
		{
			if (m_simulationData.SimulationController != null)
			{
				m_simulationData.SimulationController.relinquishExclusiveAccess();
			}
		}

        /// <summary>
        /// Runs when the SpaceClaim animation ends. A still-running simulation is stopped, jumping
        /// back after a recording; a final push updates the view, and plots and the saved tab
        /// refresh in a deferred task. AnimationCompleted is raised last, which runs the one-shot
        /// handlers registered by Stop and by the callbacks.
        /// </summary>
        protected override void OnCompleted(AnimationCompletedEventArgs args)
        {
            Logger.Info(this, "SimulationController.OnCompleted");
            base.OnCompleted(args);

            if (m_isRunning)
            {
                Stop(m_isRunningRecording, false);
            }
            
            DynamicsObjects dos = Document.LoadDynamicsObjects();

            // Wait for disabling stop button until current task is finished.
            SpaceClaimUtils.BeginInvoke(() =>
            {
                SpaceClaimUtils.AppendTask(new Task(() =>
                {
                    DynamicsObjects dos2 = Document.LoadDynamicsObjects();
                    UpdatePlots(dos2, false);
                    if (m_savedWindowTab.IsValid())
                        m_savedWindowTab.Activate();
                }), false);
            });
            UpdateViewAndPush(dos, false); // Perform a final jump to frame etcs
            m_isPausing = false;

			Window activeWindow = Window.ActiveWindow;
			if( activeWindow != null )
			{
				activeWindow.ActiveContext.Selection = m_savedSelection;
			}
			OnAnimationCompleted();
        }

        private void ReBuildCommandNameList()
        {
			// Ignored names come from SpaceClaim's own resource assemblies when they are loaded,
			// plus literal names for commands with no resource.
			m_ignoreCommands = new HashSet<String>();
            //Commands that should be added to m_ignoreCommands:

            ResourceManager rm = LoadResourceManager("GraphicsScene", "SpaceClaim.Properties.Resources");
            if (rm != null)
				m_ignoreCommands.Add(rm.GetString("SetViewProjectionCommandName"));

            ResourceManager rm2 = LoadResourceManager("GraphicsWindow", "SpaceClaim.Properties.Resources");
            if (rm2 != null)
				m_ignoreCommands.Add(rm2.GetString("AutoscaleCommandName"));
			
            m_ignoreCommands.Add("Set New Sketch");
            m_ignoreCommands.Add("Add point");

            ResourceManager rm3 = LoadResourceManager("SpaceClaim", "SpaceClaim.Properties.Resources");
            if (rm3 != null)
				m_ignoreCommands.Add(rm3.GetString("SketchLineCommandName"));
			
            m_ignoreCommands.Add("Update Blocking"); // Translated resource not found - but apparently there is a hardcoded version used in the sc framwork.
            m_ignoreCommands.Add("Pop Tool");

			// feature scope calls with internal update to sketch
			m_ignoreCommands.Add("Update simulation extended result scope");
			m_ignoreCommands.Add("Update simulation scope");
			m_ignoreCommands.Add("Update simulation bodies");

			ResourceManager commandResources = LoadResourceManager("Commands", "SpaceClaim.Commands.Properties.Resources");
			if (commandResources != null)
			{
				m_ignoreCommands.Add(commandResources.GetString("SetNewSketch"));
				m_ignoreCommands.Add(commandResources.GetString("CreateLineCommandName"));
				m_ignoreCommands.Add(commandResources.GetString("CreateLinesCommandName"));
				m_ignoreCommands.Add(commandResources.GetString("CreateEllipseCommandName"));
				m_ignoreCommands.Add(commandResources.GetString("CreatePolygonCommandName"));
				m_ignoreCommands.Add(commandResources.GetString("CreateSweepArcCommandName"));
			}

            // Structural commands are resources whose key starts with Transform, or with Extrude
            // when the value is a string; the {0} placeholder is removed so IsStructuralChange can
            // match a digit-stripped name, as a template X {0} and a session name X 12 both reduce
            // to X followed by a space.
            m_structuralChangeCommands = new HashSet<String>();
            if (commandResources != null)
            {
                foreach (DictionaryEntry res in commandResources.GetResourceSet(CultureInfo.CurrentCulture, true, true))
                {
                    if ( (res.Value as string != null && (res.Key as string).StartsWith( "Extrude" )) || (res.Key as string).StartsWith( "Transform" ))
                    {
                        String enus = commandResources.GetString(res.Key as String);
                        enus = enus.Replace("{0}", "");
                        m_structuralChangeCommands.Add(enus);
                    }
                }
            }
		}

		/// <summary>
		/// Finds a loaded assembly by simple name and returns a ResourceManager over the given
		/// namespace, or null with a warning when none is loaded; SingleOrDefault throws if two
		/// loaded assemblies share the name.
		/// </summary>
		private static System.Resources.ResourceManager LoadResourceManager(string assemlbyName, string nameSpace)
		{
			System.Reflection.Assembly assembly =
				 AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(
					 x => x.GetName().Name == assemlbyName);
			System.Resources.ResourceManager resources = null;
			if ( assembly == null){
				Logger.Warning(null, "Can't load the assembly " + assemlbyName);
			} else {
				resources = new System.Resources.ResourceManager(nameSpace, assembly);
			}
			return resources;
		}

		private HashSet<String> m_ignoreCommands = new HashSet<String>();
		/// <summary>
		/// Commands in the rebuilt set, tool switches and clones do not trigger synchronization.
		/// </summary>
		private bool ShouldIgnoreCommand(String changeName)
		{
			return m_ignoreCommands.Contains(changeName)
				|| changeName.StartsWith("Set Tool:")
                || changeName.StartsWith("Clone ");
		}

        /// <summary>
        /// Besides pending steps and pausing, the names listed here come from the plugin's own
        /// playback, stepping, sequence-editor and color commands.
        /// </summary>
        private bool ShouldSynchronizeChange(String changeName)
        {
            return m_singleSteps <= 0 && !m_isPausing
                && changeName != SimulationController.UndoRedoName
                && changeName != Properties.Resources.PlayText
                && changeName != Properties.Resources.StopText
                && changeName != Properties.Resources.StepSimulationText
                && changeName != Properties.Resources.ContinueText
                && changeName != Properties.Resources.OperationChangedText
                && changeName != Properties.Resources.MovedOperationText
                && changeName != Properties.Resources.AddNewOperationToSequenceEditorText
                && changeName != Properties.Resources.ChangeDuration
				&& changeName != Properties.Resources.ModifyColorCommandName
                && changeName != Properties.Resources.ModifySurfaceColorCommandName;
        }

        private static readonly string UndoRedoName = "";

        private HashSet<String> m_structuralChangeCommands = new HashSet<String>();
        private bool IsStructuralChange(String changeName)
        {
            // Removes every run of digits, so a numbered command name matches its digit-free
            // template.
            string StrippedString = System.Text.RegularExpressions.Regex.Replace(changeName, @"\d+", "");
            return m_structuralChangeCommands.Contains(StrippedString);
        }

        private bool ShouldClearStoredMeshes(String changeName)
        {
            return changeName == "SetForceRetessellation";
        }

        /// <summary>
        /// Reconciles the wrappers with the document structure. Each update reports whether the
        /// structure changed, and the results are ORed with the not-yet-synced flag. A change marks
        /// LoadFailed in dry-run mode or, outside the first sync, issues a new structure revision
        /// GUID and resets the scene; without a change, OnChanged fires when requested.
        /// </summary>
        public void StructureSynchronization()
        {
            using (new ScopeDocumentUnlocker(this))
            {
                Document.BufferDynamicsObjects( false );

                bool structuralChange = !m_hasStructureSynced;
                m_hasStructureSynced = true;

                DynamicsObjects dos = Document.LoadDynamicsObjects();

                RigidBodyWrapper rbWrap = null;
                structuralChange |= StructureUtils.UpdateSubsAndGeometriesFromStructure(Document.MainPart, ref rbWrap, Document.MainPart, m_simulationData.OldComponentUpdateStates, dos);
                if (rbWrap != null)
                    rbWrap.GenerateDefaultNameFromSubs();
                structuralChange |= StructureUtils.UpdateConstraintsFromStructure(dos);
                structuralChange |= StructureUtils.UpdateObserversFromStructure(dos);
                
                structuralChange |= StructureUtils.UpdateMaterials(Document, dos, m_simulationData, m_massPropertiesManager, m_firstSync);

                bool shouldCallOnChanged;
                bool hasRemovedDynamicsObject;
                structuralChange |= StructureUtils.CheckUpdateStates(Document.MainPart, m_simulationData, m_massPropertiesManager,
                    dos, m_firstSync, out shouldCallOnChanged, out hasRemovedDynamicsObject);

                if (hasRemovedDynamicsObject)
                {
                    OnDynamicsObjectRemoved(dos);
                }
                if (structuralChange)
                {
                    if (NoSceneChanged)
                    {
                        m_loadFailed = true;
                    }
                    else
                    {
                        if (!m_firstSync)
                            dos.SimWrapper.NewSimulationStructureRevisionGUID();
                        SceneChanged(dos, true);
                    }
                }
                else if (shouldCallOnChanged)
                {
                    OnChanged();
                }
                this.OnStructureSynced(dos); // call once we are done - used to re-render the simwrapper.
                Document.BufferDynamicsObjects( true );
            }
        }

        /// <summary>
        /// SceneChanged resets the simulation (if running). wasAtT0 is in cases where DCs are moved and user wish to have a real time simulation where DC state iterates as the simulation progresses.
        /// </summary>
        /// <param name="wasAtT0"></param>
        public void SceneChanged(DynamicsObjects dos, bool wasAtT0, bool isUndoOrRedoStep = false)
        {
            using (new ScopeDocumentUnlocker(this))
            {
                Document.BufferDynamicsObjects(false);
                // Each reset outside undo/redo gets a new simulation ID, under which UpdatePlots
                // stores old curves.
                if (IsSimulating && !isUndoOrRedoStep)
                {
                    dos.SimWrapper.SimulationID = dos.SimWrapper.SimulationID + 1;
                }

                if (!wasAtT0 && IsSimulating) // Move constraints to their correct positions for the current time.
                {
                    var timeStamp = m_simulationData.Simulation.getTimeStamp();
                    foreach (ConstraintWrapper cWrapper in dos.Constraints)
                    {
                        cWrapper.MoveBackOperations(dos, timeStamp);
                    }
                }

                m_simulationData.EndSimulation(); //Will also kill any running simulation

                // When in playback, EndPlayback restarts recording on a fresh journal.
                EndPlayback(dos);

                // Structural changes skip signalSceneChanged.
                if(!m_structuralChange)
                    m_simulationData.SimulationController.signalSceneChanged();

                if ( !IsInPassiveMode )
                {
                    m_massPropertiesManager.Post( dos.RigidBodies, dos );
                    m_massPropertiesManager.CompleteAsync( dos );
                }
                
                // Resets temporary wrapper settings; when not at t0, mass properties are
                // recomputed there.
                ResetTemporarySettings(dos, wasAtT0, isUndoOrRedoStep);

                // Undo/redo re-renders everything, while other resets only redraw rigid bodies;
                // both are deferred to the UI thread.
                if (isUndoOrRedoStep)
                {
                    SpaceClaimUtils.BeginInvoke(() => { UpdateRendering(dos); });
                }
                else
                {
                    SpaceClaimUtils.BeginInvoke(() => { RenderRigidBodyCenters(dos.RigidBodies, dos); });
                }

                if (!isUndoOrRedoStep)
                {
                    UpdateDynamicsObjects(dos);
                    CheckConnections(dos);
                }
                
                this.OnChanged(isUndoOrRedoStep); // refreshes the sim stepper selection.
                this.OnSynchronizedChanged();
                UpdateSimulationView();

                StructureUtils.LoadDynamicsObjects(Document);
                // Outside undo/redo the journal link is dropped, the acceptable end time resets to
                // infinity except on the first sync, and the Excel link is validated again.
                if (!isUndoOrRedoStep)
                {
                    // we have to remove the path when we change the simulation
                    dos.SimWrapper.CurrentJournalPath = null;
                    if (!m_firstSync)
                        dos.SimWrapper.AcceptableEndTime = Double.PositiveInfinity;

                    StoredAcceptableEndTime = Double.PositiveInfinity;
                    dos.Excel.Validate(false); // re-validate after something has updated
                }

                StateSynchronization(); // Must be done last.
                ModificationManager.ExcelCapsule.ExcelSetup.UpdateAllComponents();
            }
        }

        /// <summary>
        /// Gathers sub-bodies that belong to no rigid body and puts them all into one new rigid
        /// body with a generated name.
        /// </summary>
        private void CheckConnections(DynamicsObjects dos)
        {
            //Find all which have no parents
            var noRigidBodys = new List<SubRigidBodyWrapper>();
            foreach (SubRigidBodyWrapper sub in dos.ICompToSubRigidBodies.Values)
            {
                if (dos.GetRigidBodyWrapperFromSubRigidBody(sub) == null)
                {
                    noRigidBodys.Add(sub);
                }
            }
            Document doc = Document;
            if (noRigidBodys.Count > 0)
            {
                RigidBodyWrapper parentLess = RigidBodyWrapper.Create(doc.MainPart);
                foreach (SubRigidBodyWrapper sub in noRigidBodys)
                {
                    parentLess.AddSubRigidBody(sub.Subject, dos);
                }
                parentLess.Name = RigidBodyWrapper.GenerateName(dos);
            }
        }

        /// <summary>
        /// Refreshes the wrappers from their custom objects, the granular ones through
        /// UpdateGranularDynamicsObjects; cables are refreshed only during the first sync.
        /// </summary>
        private void UpdateDynamicsObjects(DynamicsObjects dos)
        {
            foreach (GeometryWrapper geomWrap in dos.DesignBodyMeshesToGeoms.Values)
                geomWrap.UpdateWithCO(dos);

            foreach (SubRigidBodyWrapper subWrap in dos.ICompToSubRigidBodies.Values)
                subWrap.UpdateWithCO(dos);

            foreach (ConstraintWrapper cWrap in dos.Constraints)
                cWrap.UpdateWithCO(dos);

            foreach (HookWrapper hWrap in dos.Hooks)
                hWrap.UpdateWithCO(dos);

            foreach (RigidBodyWrapper rbWrap in dos.RigidBodies)
                rbWrap.UpdateWithCO(dos);

            foreach (BodyGroupWrapper bgWrap in dos.BodyGroups)
                bgWrap.UpdateWithCO(dos);

            foreach (ConveyorBeltWrapper cbWrap in dos.ConveyorBelts)
                cbWrap.UpdateWithCO(dos);

            foreach (ObserverWrapper obsWrap in dos.Observers)
                obsWrap.UpdateWithCO(dos);

            UpdateGranularDynamicsObjects(dos);
            
            if(m_firstSync)
            {
                foreach (CableWrapper cWrap in dos.Cables)
                    cWrap.UpdateWithCO(dos);
            }

            dos.GeomGroupManager.UpdateWithCO(dos);
            dos.Plot.UpdateWithCO(dos);
		}

        /// <summary>
        /// Each body distribution refreshes itself, then its body models.
        /// </summary>
        private void UpdateGranularDynamicsObjects(DynamicsObjects dos)
        {
            foreach (EmitterWrapper emitWrap in dos.DesignBodyMeshesToEmitters.Values)
                emitWrap.UpdateWithCO(dos);

            foreach (SensorWrapper sensorWrapper in dos.DesignBodyMeshesToSensors.Values)   
                sensorWrapper.UpdateWithCO(dos);

            foreach (ParticleSystemWrapper particleWrap in dos.ParticleSystems)
                particleWrap.UpdateWithCO(dos);

            foreach (SurfaceModifierWrapper surfaceWrap in dos.DesignBodyMeshesToSurfaceModifiers.Values)
                surfaceWrap.UpdateWithCO(dos);

            foreach (BodyDistributionWrapper bdWrap in dos.BodyDistributions)
            {
                bdWrap.UpdateWithCO(dos);

                foreach (BodyModelWrapper bmWrap in bdWrap.BodyModels)
                {
					bmWrap.UpdateWithCO(dos);
				}
            }

            foreach (TemplateWrapper tmpWrap in dos.Templates)
                tmpWrap.UpdateWithCO(dos);
        }

        private void ResetTool()
        {
            SpaceClaimUtils.DisableTool();
        }

        /// <summary>
        /// Resets per-run wrapper state; hooks get a full reset outside undo/redo, and the plot
        /// resets only then. When the scene was not at t0, each sub-body's mass properties are
        /// dropped and recomputed asynchronously.
        /// </summary>
        private void ResetTemporarySettings(DynamicsObjects dos, bool wasAtT0, bool isUndoRedoStep)
        {
            using (new ScopeLogger(dos.Document, "SimulationController.RigidBodies.ResetTemporarySettings"))
            {
                foreach (RigidBodyWrapper rbWrap in dos.RigidBodies)
                    rbWrap.ResetTemporarySettings();
            }

            foreach (ConstraintWrapper cWrap in dos.Constraints)
                cWrap.UpdateStartEnd();

            foreach (HookWrapper hWrap in dos.Hooks)
                hWrap.ResetTemporarySettings(!isUndoRedoStep);

            foreach (ObserverWrapper obsWrap in dos.Observers)
                obsWrap.NewInitialState();

            foreach (CableWrapper cableWrap in dos.Cables)
                cableWrap.NewInitialState();

            if (!isUndoRedoStep)
                dos.Plot.ResetTemporarySettings();

            if (!wasAtT0)
            {
                foreach (SubRigidBodyWrapper subWrap in dos.SubsToRigidBody.Keys)
                    m_massPropertiesManager.Remove(subWrap, dos, true, true, false);
                m_massPropertiesManager.Post(dos.RigidBodies, dos);
                m_massPropertiesManager.CompleteAsync(dos);
            }
        }

        /// <summary>
        /// Redraws the given rigid bodies unless in passive mode.
        /// </summary>
        private void RenderRigidBodyCenters(ICollection<RigidBodyWrapper> rigidBodies, DynamicsObjects dos)
        {
            if (!IsInPassiveMode)
            {
                foreach (RigidBodyWrapper rbWrap in rigidBodies)
                    rbWrap.UpdateRendering(dos, false);
            }
        }

        private void RenderConveyorBelts(ICollection<ConveyorBeltWrapper> conveyorBelts, DynamicsObjects dos)
        {
            foreach (ConveyorBeltWrapper cbWrap in conveyorBelts)
                cbWrap.UpdateRendering(false);
        }

        /// <summary>
        /// Sets the wrapper's scale factor to the largest bounding-box diagonal below 1 among the
        /// geometries: sizes 0.2, 0.8 and 1.5 give 0.8, and the result is 0 when none is below 1.
        /// The progress tracker counts geometries.
        /// </summary>
        private void UpdateRenderManager(DynamicsObjects dos)
        {
            ICollection<GeometryWrapper> geometries = dos.DesignBodyMeshesToGeoms.Values;
            if (geometries.Count <= 0)
                return;

            using (var progress = SharedProgressTracker.Create(dos.Document, Properties.Resources.UpdateRenderManagerMessage, geometries.Count, 1))
            {
                double scaleFactor = 0;
                double maxSize = 1;
                foreach (GeometryWrapper geomWrap in geometries)
                {
                    if (geomWrap.DesignBodyMesh != null)
                    {
                        var box = geomWrap.DesignBodyMesh.GetBoundingBox(false);
                        double size = (box.MaxCorner - box.MinCorner).Magnitude;
                        if (size > scaleFactor && size < maxSize)
                            scaleFactor = size;
                    }
                    progress.Progress++;
                }
                if (dos.SimWrapper != null && dos.SimWrapper.ScaleFactor != scaleFactor)
                    dos.SimWrapper.ScaleFactor = scaleFactor;
            }
        }

        /// <summary>
        /// Updates each sub-body with its component and constraints, then refreshes constraint
        /// endpoints.
        /// </summary>
        private void UpdatePlacementChains(DynamicsObjects dos)
        {
            foreach (KeyValuePair<IComponent, SubRigidBodyWrapper> pair in dos.ICompToSubRigidBodies)
                pair.Value.Update(pair.Key, dos.GetConstraintsFromSubRigidBody(pair.Value.Subject));

            foreach (ConstraintWrapper cWrap in dos.Constraints)
                cWrap.UpdateStartEnd();
        }

        /// <summary>
        /// Resets the capture counter and stores the target folder under the document path and the
        /// active window.
        /// </summary>
        private void InitVideoDump()
        {
            m_videoFrame = 0;
            m_videoPath = SelsaToPlugin.DocumentPath + "\\VideoCapture\\";
            m_videoWindow = Window.ActiveWindow;
        }

        /// <summary>
        /// Counts a captured frame.
        /// </summary>
        private void DumpFrame()
        {
            m_videoFrame++;
        }

        /// <summary>
        /// Without continueRecording, a new journal file is opened under the default session name
        /// and the GUID recorded, and failure marks the simulation invalid. With it, the captured
        /// session resumes. Both paths enable incremental structure when a rigid body emitter
        /// exists and notify the AGX add-listener that a journal is attached.
        /// </summary>
        private void StartRecording(DynamicsObjects dos, bool continueRecording = false)
        {
            Logger.Spam(this, "StartRecording(continueRecording: {0})", continueRecording);
            if (!continueRecording)
            {
                m_journalPath = GetUniqueJournalPath();
                bool started = m_simulationData.SimulationController.startRecording("JournalConfigurations/SpaceClaim.json", m_journalPath, DEFAULT_SESSION_NAME);
                m_simulationData.SimulationController.getJournal().setEnableIncrementalStructure(StructureUtils.HasRigidBodyEmitter(Document));
                agxSDK.SimulationAddEventListener.getListener(Simulation)?.journalAttachedCallback(Simulation, Simulation.getJournal());
                if (!started)
                {
                    m_validSimulation = false;
                    string message = string.Format(Properties.Resources.CriticalExceptionMessage,
                        string.Format(Properties.Resources.CouldNotSaveJournalWarningMessage, m_journalPath));
                    Logger.Warning(this, "Error while opening a journal to journal path: '" + m_journalPath + "'");
                    if (!SelsaToPlugin.NoPopups)
                        MessageBox.Show(message, "Error starting simulation", MessageBoxButtons.OK);
                    return;
                }
                RecordGUIDToJournal(dos);
                return;
            }
            m_simulationData.SimulationController.resumeRecording(m_currentSession, "JournalConfigurations/SpaceClaim.json");
            m_simulationData.SimulationController.getJournal().setEnableIncrementalStructure(StructureUtils.HasRigidBodyEmitter(Document));
            agxSDK.SimulationAddEventListener.getListener(Simulation)?.journalAttachedCallback(Simulation, Simulation.getJournal());
        }

        /// <summary>
        /// Just before we write the journal, we add some extra line.
        /// </summary>
        private void RecordGUIDToJournal(DynamicsObjects dos)
        {
            Guid guid = dos.SimWrapper.SimulationStructureRevisionGUID;
            if (guid != Guid.Empty)
            {
                string guidString = guid.ToString();
                Logger.Info(this, "SimulationController.RecordGUIDToJournal: Saving GUID to journal \"{0}\"", guidString);
                m_simulationData.SimulationController.recordExtraData(
                    SimulationController.JOURNAL_GUID_KEY, guidString);
            }
            else
            {
                Logger.Info(this, "SimulationController.RecordGUIDToJournal: Skipped saving empty GUID to journal");
            }
        }
    
        #region Simulation Controller management
        /// <summary>
        /// Stops the animation, ends playback with shutdown for each controller whose document is
        /// still valid, clears its data and empties the registry without raising removal events.
        /// </summary>
        public static void CleanUpSimulationControllers()
        {
            Animation.Stop( );
            foreach (SimulationController sim in s_simulationControllers.Keys)
            {
                if (sim.Document != null && sim.Document.IsValid())
                {
                    DynamicsObjects dos = sim.Document.LoadDynamicsObjects();
                    sim.EndPlayback(dos, true);
                    sim.SimulationData.Clear();
                }
            }            
            s_simulationControllers.Clear();
        }

		// Cleans up the simulation: ends it, removes all dynamics objects from the document and deactivates the controller.
		public void Clear()
		{
            // Ends the simulation and playback, runs the commands of the plot and FMI setup
            // capsules when they are active, removes the dynamics objects and old serialization
            // versions, closes the detect-constraints tool, then deactivates.
            using (new ScopeLogger(this, "SimulationController.Clear"))
            {
                using (new ScopeDocumentUnlocker( this ))
                {
                    m_simulationData.EndSimulation(); //Will also kill any running simulation
                    DynamicsObjects dos = Document.LoadDynamicsObjects();
                    if (PlaybackMode)
                    {
                        EndPlayback(dos);
                    }
                    UpdateSimulationView();
                    if (ModificationManager.PlotSetupCapsule.IsActive)
                        ModificationManager.PlotSetupCapsule.Command.Execute();

                    m_saved = false;

                    if (ModificationManager.FMISetupCapsule.IsActive)
                    {
                        ModificationManager.FMISetupCapsule.Command.Execute();
                    }

                    Document.ClearDynamicsObjectsFromDocument();
					VersionUtils.RemoveOldSerializationVersionsFromDocument( Document, false );

                    DetectConstraintsTool detectTool = Window.ActiveWindow.ActiveTool as DetectConstraintsTool;
                    if (detectTool != null)
                    {
                        detectTool.Close();
                    }
                    Deactivate();
                }
            }
        }

        /// <summary>
        /// Reverses the subscriptions made at creation and activation, stops simulation and
        /// mass-property work, clears granular caches, unregisters and announces the active
        /// window's controller.
        /// </summary>
        private void Deactivate()
        {
            Logger.Info(this, "SimulationController.Deactivate");
            //remove event watchers
            Application.SessionChanged -= SessionChanged;
            Window.ActiveWindowChanged -= Window_ActiveWindowChanged;
            Document.DocumentClosed -= Document_Closed;
            Options.CultureChanged -= Options_CultureChanged;
            m_massPropertiesManager.MassPropertiesComplete -= MassPropertiesComplete;
            m_simulationData.Stop();
            m_massPropertiesManager.Stop();

            // Clears memory of active colored and spheremapped emitters and sensors
            GranularObjectManager.ClearCache(Document);

            RemoveSimulationController(this);

            OnActiveSimulationControllerChanged();
		}

		/// <summary>
		/// The closing event fires for any document; only this controller's document triggers
		/// shutdown.
		/// </summary>
		private void Document_Closed(object sender, SubjectEventArgs<Document> e)
		{
			if (e.Subject == Document)
			{
                using (new ScopeLogger(this, "Document_Closed"))
                {
                    DynamicsObjects dos = Document.LoadDynamicsObjects();
                    EndPlayback(dos, true);

                    Deactivate();
                }
                Logger.BigBreak(this, "Document_Closed");
			}
		}

		/// <summary>
		/// Command names are localized, so both sets are rebuilt on a culture change.
		/// </summary>
		private void Options_CultureChanged(object sender, EventArgs e)
		{
			ReBuildCommandNameList();
		}
	
		/// <summary>
		/// Pairs a body mesh with the custom object of its sub-body.
		/// </summary>
		private class DesignBodyMeshIdentifier
		{
			public DesignBodyMesh bodyMesh;
			public ICustomObject parent;
		}

        #endregion simulation controller management

		/// <summary>
		/// Creates a fresh identifier on each call; nothing is looked up or cached.
		/// </summary>
		private SimulationController.DesignBodyMeshIdentifier GetOrCreateDesignBodyMeshIdentifier(
			DesignBodyMesh bodyMesh, SubRigidBodyWrapper parent)
		{
            SimulationController.DesignBodyMeshIdentifier result = new SimulationController.DesignBodyMeshIdentifier();
			result.bodyMesh = bodyMesh;
			result.parent = parent.Subject;
			return result;
		}

		/// <summary>
		/// Returns the document's existing controller or constructs and registers a new one, keyed
		/// by reference with the document hash as value; a failed registration is logged and
		/// throws.
		/// </summary>
		public static SimulationController Create(Document doc, bool loadPythonJedi = true)
		{
			using (new ScopeLogger(doc, "SimulationController.Create"))
			{
				SimulationController sim = StructureUtils.TryGetSimulationController( doc );
				if (sim == null)
				{
					sim = new SimulationController(doc, loadPythonJedi);
					if (!SimulationController.s_simulationControllers.TryAdd(sim, doc.GetHashCode()))
					{
						Logger.Error(doc, "Can't add controller to list of controllers.");
						throw new ArgumentException("Can't add controller to list of controllers.");
					}
				}
				return sim;                
			}
		}

		/// <summary>
		/// Activates simulation for document, defaulting to the active window's, and needs a main
		/// part and a basic license. An existing controller is returned as is; a new one is
		/// activated in a named task on first activation or an appended task on reactivation,
		/// synchronized, announced and subscribed to session and window changes.
		/// </summary>
		public static SimulationController ActivatePlugin(Document document = null, bool reactivation = false, bool isRedoStep = false)
		{
		   using (new ScopeLogger(null, "SimulationController.ActivatePlugin"))
		   {
			   Window window = Window.ActiveWindow;
			   if (window == null || window.Document == null)
				   return null;
			   if (document == null)
				   document = window.Document;
			   if (document.MainPart == null || ! LicenseControl.IsBasicEnabled)
			   {
				   return null;
			   }

               SimulationController activatedController = StructureUtils.TryGetSimulationController( document );
               if (activatedController == null)
               {
                   activatedController = SimulationController.Create(document);
                   if (activatedController != null)
                   {
                        if (!reactivation)
                            SpaceClaimUtils.ExecuteTask(Properties.Resources.ActivateForSimulationText,
                                new Task(() => { activatedController.Activate(reactivation, isRedoStep); }));
                        else
                            SpaceClaimUtils.AppendTask(new Task(() => { activatedController.Activate(reactivation, isRedoStep); }));
                       
				        // A redo only refreshes the state snapshot and marks the structure synced;
				        // otherwise the initial sync runs with m_firstSync set.
				        if( isRedoStep )
				        {
					        // re-sync the structure - no options required.
					        activatedController.StateSynchronization();
					        activatedController.HasStructureSynced = true;
				        }
				        else
				        {
					        // init internal structure.
					        activatedController.m_firstSync = true;
					        activatedController.TaskStructSync();
					        activatedController.m_firstSync = false;
				        }

				        SimulationController.OnActiveSimulationControllerChanged(activatedController);

				        Application.SessionChanged += activatedController.SessionChanged;
				        Window.ActiveWindowChanged += activatedController.Window_ActiveWindowChanged;
                        activatedController.m_massPropertiesManager.MassPropertiesComplete += activatedController.MassPropertiesComplete;
				        Logger.InfoUser( document, Properties.Resources.DynamicsForSpaceClaimActivatedText, activatedController.IsScriptingEnabled.ToFormatedStringTranslated(),
					        document.LoadSimulationWrapper().Frequency );
			        }
			    }
			    return activatedController;
            }
        }

        public static SimulationController ActiveSimulationOrNull
        {
            // Resolved from the active window, so it is null without one.
            get { return StructureUtils.TryGetSimulationController(Window.ActiveWindow); }
        }

        public static SimulationController ReActivateLoadedDocument(Document document = null, bool isRedoStep = false)
        {
            return SimulationController.ActivatePlugin(document, true, isRedoStep);
        }

        // Called from component wrapper at each documentObj change event not ignored.
		public void OnChanged(bool isUndoOrRedoStep = false) 
        {
            if (Changed != null)
                Changed(this, new ChangedEventArgs() { IsUndoOrRedoStep = isUndoOrRedoStep });
        }

        /// <summary>
        /// Re-renders the simulation wrapper when it exists.
        /// </summary>
        public void OnStructureSynced(DynamicsObjects dos)
        {
            if ( dos.SimWrapper != null )
                dos.SimWrapper.UpdateRendering(false);
        }

        public void OnSynchronizedChanged()
        {
            HandleOnEvent(SynchronizedChanged);
        }
        public void OnBeforeStep()
        {
            HandleOnEvent(BeforeStep);
        }
        public void OnHaveStepped()
        {
            HandleOnEvent(HaveStepped);
        }
        public void OnAnimationStep()
        {
            HandleOnEvent(AnimationStep);
        }
        public void OnBeforePlay()
        {
            HandleOnEvent(BeforePlay);
        }
        public void OnRecording()
        {
            HandleOnEvent(Recording);
        }
        public void OnPaused()
        {
            HandleOnEvent(Paused);
        }
        public void OnStopped()
        {
            HandleOnEvent(Stopped);
        }
        public void OnBeforeJump()
        {
            HandleOnEvent(BeforeJump);
        }
        public void OnFrequencyChanged()
        {
            HandleOnEvent(FrequencyChanged);
        }
        /// <summary>
        /// Truncates to the new end frame without raising Truncated, then raises DurationChanged.
        /// </summary>
        public void OnDurationChanged(uint endFrame)
        {
            using (new ScopeLogger(this, LogLevel.Info, "OnDurationChanged(endFrame: {0})", endFrame)) {
                Truncate(endFrame, false);
                HandleOnEvent(DurationChanged);
            }
        }
        /// <summary>
        /// Caches the stride used by the frame conversions; 100 Hz with stride 4 then reports an
        /// ActualFrequency of 25.
        /// </summary>
        public void OnStrideChanged(uint stride)
        {
            m_cachedStride = stride;
            HandleOnEvent(StrideChanged);
        }
        public void OnTruncated()
        {
            HandleOnEvent(Truncated);
        }
        public void OnAnimationCompleted()
        {
            HandleOnEvent(AnimationCompleted);
        }
        public void OnDynamicsObjectRemoved(DynamicsObjects dos)
        {
            // Deferred to the UI thread: cables and FMI react first, then DynamicsObjectRemoved
            // fires.
            SpaceClaimUtils.BeginInvoke(() =>
                {
                    foreach (var cableWrapper in dos.Cables)
                        cableWrapper.DynamicsObjectRemoved();
                    dos.FMI.DynamicsObjectRemoved();
                    HandleOnEvent(DynamicsObjectRemoved);
                });
        }
        public void OnScriptingEnabledChanged(bool enabled)
        {
            // e.g if scripts must be unregistered so to not affect the results when scripting has been disabled.
            DynamicsObjects dos = Document.LoadDynamicsObjects();
            // Only enabled, non read-only scripts force a scene reset; the event fires on each
            // assignment, even when the value did not change.
            if (dos.PythonScripts.WithReadOnly( false ).Count(s => s.Enable) > 0)
            {
                SceneChanged(dos, true);
            }
            if (ScriptingEnabledChanged != null)
            {
                ScriptingEnabledChanged(this, new ScriptingEnabledChangedEventArgs { Enabled = enabled });
            }
        }

        /// <summary>
        /// Raises a parameterless event with this controller as sender, skipping it when there are
        /// no subscribers.
        /// </summary>
        private void HandleOnEvent(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Equality comparer that treats component occurrences sharing one master as the same key.
        /// </summary>
        private class IComponentComparer : EqualityComparer<IComponent> {
            public override Boolean Equals(IComponent c1, IComponent c2) 
			{
				// Components count as equal when they share a master, with the original of each
				// used when it exists. The hash is taken from that master too.
				if (Object.ReferenceEquals(c1, c2))
				{
					return true;
				}
				IComponent ic1 = (c1.Original == null) ? c1 : c1.Original;
				IComponent ic2 = (c2.Original == null) ? c2 : c2.Original;
				return ic1.Master == ic2.Master;
			}
            public override int GetHashCode(IComponent obj) 
			{
				return ((obj.Original == null) ? obj : obj.Original).Master.GetHashCode();
			}
        }

		/// <summary>
		/// The same reference, both null included, gives true and one null gives false. Both
		/// components must map to sub-bodies, whose rigid body subjects are compared by reference;
		/// unmapped components give false.
		/// </summary>
		public static bool CheckIfSameRigidBody(IComponent component1, IComponent component2, DynamicsObjects dos)
		{
			if (Object.ReferenceEquals(component1, component2))
			{
				return true;
			}
			if (component1 == null || component2 == null)
			{
				return false;
			}

            if (dos.ICompToSubRigidBodies.ContainsKey(component1) && dos.ICompToSubRigidBodies.ContainsKey(component2))
			{
				SubRigidBodyWrapper subWrap1 = dos.ICompToSubRigidBodies[component1];
				SubRigidBodyWrapper subWrap2 = dos.ICompToSubRigidBodies[component2];
				RigidBodyWrapper rbWrap1 = dos.GetRigidBodyWrapperFromSubRigidBody(subWrap1);
				RigidBodyWrapper rbWrap2 = dos.GetRigidBodyWrapperFromSubRigidBody(subWrap2);
				return Object.ReferenceEquals(rbWrap1.Subject, rbWrap2.Subject);//same rb
			}
			return false;
		}

		public void DeleteConstraints(ICollection<CustomObject> dynamicsObjects)
		{
		    foreach (CustomObject customObject in dynamicsObjects)
            {
                // Deletes the constraint wrapper of each given object.
                CustomWrapper<ConstraintWrapper>.GetWrapper( customObject ).Delete();
            }
		}

        /// <summary>
        /// Syncs once normally, then again with NoSceneChanged set so a structural change only sets
        /// LoadFailed. On failure it reports the changed body, else duplicated materials by name,
        /// else an unspecified error, and returns false.
        /// </summary>
        public bool CheckDesignBodySafety()
        {
            TaskStructSync();
            SetChangedDesignBody(null);
            NoSceneChanged = true;
            m_loadFailed = false;
            TaskStructSync();
            NoSceneChanged = false;
            if (LoadFailed)
            {
                Dictionary<string, Material> duplicatedMaterials = MaterialManager.GetAllDuplicatedMaterials(Document);
                if (m_changedBody != null)
                {
                    SpaceClaimUtils.ReportDocObj(this, m_changedBody, StatusMessageType.Information,
                        Properties.Resources.ActivateSimulationFailedBrokenGeometries);
                }
                else if (duplicatedMaterials.Count > 0)
                {
                    SpaceClaimUtils.ReportDocObj(this, (IDocObject)null, StatusMessageType.Information,
                        Properties.Resources.ActivateSimulationFailedDuplicatedMaterials, string.Join(", ", duplicatedMaterials.Keys));
                }
                else
                {
                    SpaceClaimUtils.ReportDocObj(this, (IDocObject)null, StatusMessageType.Information,
                        Properties.Resources.ActivateSimulationFailedUnspecifiedError);
                }
                return false;
            }
            return true;
        }

        public void SetChangedDesignBody(DesignBodyMesh dBody)
        {
            m_changedBody = dBody;
        }

        public void DeleteDynamicsCustomObjects(ICollection<CustomObject> dynamicsObjects)
        {
            foreach (CustomObject co in dynamicsObjects)
            {
                // Null or already deleted objects are skipped.
                if (co != null && !co.IsDeleted)
                {
                    DynamicsCustomWrapper<ConstraintWrapper>.TryToDelete( co );
                }
            }
        }

        /// <summary>
        /// Read from the simulation wrapper's flag; false when the document or wrapper is missing.
        /// </summary>
        public bool IsInPassiveMode { get { SimulationWrapper sim = Document?.LoadSimulationWrapper(); return sim != null && sim.MomentumInPassiveMode; } }

        // agx callbacks are relayed to SimulationController events so that event handling can continue on the main thread.
        private class PreStepCallback : agxSDK.CallbackWrapper_Real
        {
            /// <summary>
            /// Runs on the simulation thread before each step. While running and recording with a
            /// valid Excel link, values are written to Excel, with validity and playback rechecked
            /// under the lock. A failure pauses AGX and, on the UI thread, registers a one-shot
            /// error report on AnimationCompleted and sets Stopping so the next Advance ends the
            /// animation.
            /// </summary>
            public override void callback(agxSDK.SimulationController controller, double currTime)
            {
                base.callback(controller, currTime);
                SimulationController sim = SimulationController.TryGetSimulationFromController(controller);
                if (sim != null 
                    && sim.HasValidExcel
                    && StructureUtils.LoadSimulationWrapper( sim.Document ) != null)
                {
                    if ( sim.IsRunning )
                    {
                        lock ( sim )
                        {
                            if ( sim.HasValidExcel && ! sim.PlaybackMode )
                            {
                                try
                                {
                                    sim.ExcelApplication.WriteValues();
                                }
                                catch
                                {
                                    controller.pause();
                                    SpaceClaimUtils.BeginInvokeIfNeeded( () =>
                                    {
                                        EventHandler handler = null;
                                        handler = ( s, e ) =>
                                        {
                                            sim.AnimationCompleted -= handler;

                                            sim.ReportExcelError();
                                        };
                                        sim.AnimationCompleted += handler;
                                        sim.Stopping = true;
                                    } );
                                }
                            }
                        }
                    }
                }
            }
        }

        private class PostStepCallback : agxSDK.CallbackWrapper_Real
        {
            /// <summary>
            /// Runs on the simulation thread after each step when transforms may be pushed and a
            /// simulation exists. Under the lock it stops on a blocked granular license, reads
            /// Excel, checks rigid conditions and pauses at the duration limit while recording,
            /// pauses at the journal end in playback, and pauses near NextTime for real-time or
            /// playback runs. When the controller has stopped, StepFinished is posted to the UI
            /// thread.
            /// </summary>
            public override void callback(agxSDK.SimulationController controller, double currTime)
            {
                base.callback(controller, currTime);
                SimulationController sim = SimulationController.TryGetSimulationFromController(controller);
                if (sim != null 
                    && sim.ShouldPushTransforms)
                {
                    SimulationWrapper simWrap = StructureUtils.LoadSimulationWrapper(sim.Document);
                    if (simWrap != null && sim.IsSimulating)
                    {
                        lock (sim)
                        {
                            if (sim.IsRunning)
                            {
                                agxSDK.SimulationAddEventListener listener = sim.SimulationData.GetParticleListener();
                                // A blocked granular license sets Stopping, so the next Advance
                                // ends the animation after this temporary pause.
                                if (listener != null && listener.isGranularBlocked())
                                {
                                    sim.Stopping = true;
                                    controller.pause(true);
                                    sim.TemporarilyPaused = true;
                                }
                                bool playbackMode = sim.PlaybackMode;
                                if (!playbackMode)
                                {
                                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sim.Document);
                                    if (sim.HasValidExcel && !sim.PlaybackMode) // lock is applied 
                                    {
                                        try
                                        {
                                            sim.ExcelApplication.ReadValues();
                                        }
                                        catch
                                        {
                                            controller.pause();
                                            SpaceClaimUtils.BeginInvokeIfNeeded(() =>
                                            {
                                                EventHandler handler = null;
                                                handler = (s, e) =>
                                                {
                                                    sim.AnimationCompleted -= handler;
                                                    sim.ReportExcelError();
                                                };
                                                sim.AnimationCompleted += handler;
                                                sim.Stopping = true;
                                            });

                                        }
                                    }
                                    if (dos.SimWrapper.UseRigidConditions && sim.HasRigidConditionsBeenBroken())
                                    {
                                        controller.pause();
                                        SpaceClaimUtils.BeginInvokeIfNeeded(() => {
                                            EventHandler handler = null;
                                            handler = (s, e) => {
                                                sim.AnimationCompleted -= handler;
                                                sim.ReportRigidConditionError();
                                            };
                                            sim.AnimationCompleted += handler;
                                            sim.Stopping = true;
                                        });
                                    }
                                    // pause simulation if max value is exceeded
                                    if (simWrap.SimulationEndFrame == sim.CurrentFrame)
                                    {
                                        controller.pause(true);
                                        sim.TemporarilyPaused = true;                                        
                                    }
                                }
                                else if (sim.EndFrame == sim.CurrentFrame)
                                {
                                    controller.pause(true);
                                    sim.TemporarilyPaused = true;
                                }

                                // also try to stop sim if current time if within range for next frame.
                                if (!sim.TemporarilyPaused && 
                                    ShouldPause(sim.NextTime, controller.getSimulation().getTimeStep(), currTime) && (simWrap.RealTime || playbackMode))
                                {
                                    controller.pause(true); // temp pause, restore global time step.
                                    sim.TemporarilyPaused = true;
                                }
                            }
                        }

                        // Stepfinished can be called asynchronously
                        if (!controller.isRunning())
                            SpaceClaimUtils.BeginInvokeIfNeeded(() =>
                        {
                            StepFinished(sim);
                        });
                    }
                }
            }

            private void StepFinished(SimulationController sim)
            {
                if (sim != null)
                    sim.StepFinished(sim.Document.LoadDynamicsObjects());
            }

            // determine whether to pause based on uncertainty of current time
            // i.e if timestep > 50% of distance to desired frame, then go ahead and pause.
            private bool ShouldPause(double nextTime, double timeStep, double currTime)
            {
                // Example with nextTime 0.100 and timeStep 0.016: at 0.095 the next step would
                // overshoot by 0.011 while only 0.005 remains, so it pauses now; at 0.090 the
                // remaining 0.010 exceeds the 0.006 overshoot, so it steps once more and pauses at
                // 0.106.
                if (nextTime <= currTime)
                    return true;
                if (currTime + timeStep > nextTime
                    && nextTime - currTime < currTime + timeStep - nextTime)
                    return true;

                return false;
            }
        }

        private class ErrorCallback : agxSDK.CallbackWrapper_String
        {
            /// <summary>
            /// Runs on the simulation thread with the error text; handling is posted to the UI
            /// thread, where the owner is looked up, the error logged and shown, and an owner found
            /// in the registry is marked invalid, paused and reset.
            /// </summary>
            public override void callback(agxSDK.SimulationController controller, string message)
            {
                SpaceClaimUtils.BeginInvoke(() =>
                {
                    SimulationController simulationController = SimulationController.TryGetSimulationFromController(controller);
                    Logger.Error(simulationController, "Simulation thread caught an exception: " + message);
                    Logger.ErrorUser( simulationController, Properties.Resources.SimulationThreadCrashedText );
                    if (simulationController != null)
                    {
                        simulationController.ValidSimulation = false;
                        DynamicsObjects dos = simulationController.Document.LoadDynamicsObjects();
                        simulationController.Pause();//Stops the simulation time and asynchronous simulation updates.
                        simulationController.SceneChanged(dos, false);
                    }
                });
            }
        }

        public bool IsRunning { get { return m_isRunning; } }
        public bool IsPausing { get { return m_isPausing; } }
        public bool IsRunningRecording { get { return m_isRunningRecording; } }
        public bool LoadingJournal { get { return m_loadingJournal; } }

        /// <summary>
        /// Setting Repeat forwards the value to AGX immediately.
        /// </summary>
        public bool Repeat { get { return m_repeat; } set { m_repeat = value; m_simulationData.SimulationController.setRepeat(value); } }

        public double NextTime { get { return m_nextSCFrame; } set { m_nextSCFrame = value; } }

        public Boolean TemporarilyPaused { get { return m_tempPaused; } set { m_tempPaused = value; } }

		public string JournalPath { get { return m_journalPath; } }

        public PlotContainer PlotContainer { get { return m_plotContainer; } }

        public double Speed { set { m_simulationSpeed = value; } }

        public List<RigidConditionError> RigidErrors { get { return m_rigidErrors; } }

        public double DeepestPenetration { get { return m_deepestPenetration; } }

        public double GreatestViolation { get { return m_greatestViolation; } }

        /// <summary>
        /// Falls back to the application default when there is no simulation wrapper.
        /// </summary>
        public double GetFrequency(DynamicsObjects dos)
        {
            if (dos.SimWrapper != null)
                return dos.SimWrapper.Frequency;
            return ApplicationValues.DefaultFrequency;
        }

        public bool HasValidExcel
        {
            get { return ExcelApplication != null && ExcelApplication.IsValid(); }
        }

        public ExcelApplication ExcelApplication
        {
            get { return m_excelApplication; }
            set { m_excelApplication = value; }
        }

        /// <summary>
        /// During a simulation, the frequency divided by the stride, so 100 Hz with stride 4 gives
        /// 25; otherwise the journal frequency.
        /// </summary>
        public double ActualFrequency
        {
            get
            {
                DynamicsObjects dos = Document.LoadDynamicsObjects();
                if (IsSimulating)
                    return dos.SimWrapper.Frequency / m_cachedStride;
                return dos.SimWrapper.JournalFrequency;
            }
        }

        public bool IsScriptingEnabled
        {
            get { return m_pythonScriptingEnabled; }
            set
            {
                m_pythonScriptingEnabled = value;
                OnScriptingEnabledChanged(value);
            }
        }

        public bool ShouldIgnoreChanges
        {
			get {
				return Document.IsRemoved 
					|| ! Document.IsComplete
					|| m_isRunning
					|| m_isSynchronizing
					|| Window.ActiveWindow == null
					|| Window.ActiveWindow.Document != Document; 
			}
        }

        /// <summary>
        /// True when a simulation exists and its recorded end frame equals the duration limit.
        /// </summary>
        public bool HasRecordedToEndOfDuration(DynamicsObjects dos)
        {
            return IsSimulating && EndFrame == dos.SimWrapper.SimulationEndFrame;
        }

        public bool IsEndOfPlayBack
        {
            // True when a simulation exists and the current displayed frame equals the last
            // recorded one.
            get { return IsSimulating && EndFrame == CurrentFrame; }
        }

        public bool IsEndOfSimulation
        {
            // Finished when recorded to the duration limit and either not real-time or already at
            // the last frame.
            get { var dos = StructureUtils.LoadDynamicsObjects(Document); return HasRecordedToEndOfDuration(dos) && (!dos.SimWrapper.RealTime || IsEndOfPlayBack); }
        }

        private SimulationStructureView.StructureMode m_structureMode;
        /// <summary>
        /// Changing the mode reloads dynamics objects and raises Changed.
        /// </summary>
        public SimulationStructureView.StructureMode StructureMode
        {
            get { return m_structureMode; }
            set 
            {
                m_structureMode = value;
                StructureUtils.LoadDynamicsObjects(Document);
                this.OnChanged();
            }
        }

        private ColorByType m_colorByType;
        /// <summary>
        /// Setting the color mode re-renders the document.
        /// </summary>
        public ColorByType ColorByType
        {
            get { return m_colorByType; }
            set 
            {
                m_colorByType = value;
                UpdateRendering(StructureUtils.LoadDynamicsObjects(Document));
            }
        }

        private bool m_renderRigidBodies;
        
        public bool RenderRigidBodies
        {
            get { return m_renderRigidBodies; }
            set 
            {
                m_renderRigidBodies = value;
                // Re-rendering happens while a MassPropertiesManager.Blocker is in scope.
                using (new MassPropertiesManager.Blocker())
                {
                    this.UpdateRendering(StructureUtils.LoadDynamicsObjects(Document));
                }
            }
        }

		/// <summary>
		/// Rigid body colors are kept per controller, while material colors live in a static
		/// dictionary shared by all controllers.
		/// </summary>
		public Dictionary<CustomObject, uint> RigidBodyColors
		{
			get { return m_rbColors; }
		}

        public Dictionary<Material, uint> MaterialColors
        {
            get { return m_materialColors; }
        }

		private bool m_shouldWritePropertyWarning;
		public bool ShouldWritePropertyWarning
		{
			get { return m_shouldWritePropertyWarning; }
			set { m_shouldWritePropertyWarning = value; }
		}

        public void StructuralChange()
        {
            m_structuralChange = true;
        }

        /// <summary>
        /// Null-safe accessor for the AGX simulation.
        /// </summary>
        public agxSDK.Simulation Simulation
        {
            get 
            {
                if( m_simulationData == null )
                {
                    return null;
                }
                return m_simulationData.Simulation; 
            }
        }

        private Dictionary<CustomObject, uint> m_rbColors = new Dictionary<CustomObject, uint>();
        private static Dictionary<Material, uint> m_materialColors = new Dictionary<Material, uint>();

        public Boolean ValidSimulation
        {
            get
            {
                return m_validSimulation;
            }
            set
            {
                m_validSimulation = value;
            }
        }

        /// <summary>
        /// Cached mass summaries: assigning a value through its property also sets the matching
        /// flag, and the constructor resets both flags.
        /// </summary>
        private bool m_hasCalculatedTotalMass = false;		
		private string m_calculatedTotalMass;
        private bool m_hasCalculatedCombinedCenterOfMass = false;	
		private Vector m_calculatedCombinedCenterOfMass;

        public bool HasCalculatedTotalMass { get{ return m_hasCalculatedTotalMass; } set { m_hasCalculatedTotalMass = value; } }

        public string CalculatedTotalMass { get{ return m_calculatedTotalMass; }
            set { m_calculatedTotalMass = value; m_hasCalculatedTotalMass = true; } }

        public bool HasCalculatedCombinedCenterOfMass { get { return m_hasCalculatedCombinedCenterOfMass; }
            set { m_hasCalculatedCombinedCenterOfMass = value; } }

        public Vector CalculatedCombinedCenterOfMass { get{ return m_calculatedCombinedCenterOfMass; }
            set { m_calculatedCombinedCenterOfMass = value; m_hasCalculatedCombinedCenterOfMass = true; } }
    }

}
