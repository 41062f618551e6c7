/*
 * Keeps the physics state for one SpaceClaim document's simulation and maps document objects to
 * the AGX objects built from them. The constructor creates an agxSDK.SimulationController and
 * wires its step, error and Python callbacks. NewSimulation then clears the controller's
 * simulation, re-fetches it, rebuilds the plot system and contact readers, and resets the lookup
 * tables. Builders fill those tables through the Add methods, and other code reads them through
 * the Get methods, keyed by ICustomObject, by AGX numeric id or by string. Plot curves are tracked
 * by id, and their points are saved as JSON in the journal session's extra data through a cached
 * CurvesStorage. StartSimulation starts journal recording, EndPlayback adopts the controller's
 * simulation after playback, and Stop, Clear and EndSimulation take the run down.
 */
using agx;
using agxCallable;
using agxCollide;
using agxControl;
using agxModel;
using agxPlot;
using agxPython;
using agxSDK;
using SelsaTo;
using static SelsaTo.Extensibility.ModificationManager;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// One instance is built with its callbacks and then reused across runs. Most lookup tables
    /// come in pairs, one keyed by AGX id and one keyed by ICustomObject, so a lookup by id
    /// resolves the custom object first and then the AGX object.
    /// </summary>
    public class SimulationData
    {

        /// <summary>
        /// Points of one plot curve as parallel X and Y lists, serialized with
        /// DataContractJsonSerializer. StoreOldCurves trims both lists to the same length before
        /// saving them, and the readers push points only up to the shorter list's count.
        /// </summary>
        [DataContract]
        private class CurveStorage
        {
            [DataMember]
            internal List<double> xValues;
            [DataMember]
            internal List<double> yValues;
        }

        /// <summary>
        /// Root of the stored JSON: maps a curve id to its saved points. ReadStorage returns it,
        /// and WriteStorage records it under the "SelsaToStoredCurves" key of the current journal
        /// session.
        /// </summary>
        [DataContract]
        private class CurvesStorage
        {
            [DataMember]
            internal Dictionary<string, SimulationData.CurveStorage> Curves;
        }

        /// <summary>
        /// Passed as the port argument to the agxSDK.SimulationController constructor.
        /// </summary>
        public const ushort DEFAULT_PORT = 5656;

        private const bool USE_BOX_PRIMITIVE = true;

        /// <summary>
        /// Created in the constructor and set to null by Clear. After Clear, every member that
        /// dereferences it (Stop, NewSimulation, StartSimulation, EndPlayback, ReadStorage) can no
        /// longer be used.
        /// </summary>
        private agxSDK.SimulationController m_simulationController;
        /// <summary>
        /// Null until NewSimulation or EndPlayback reads it from the controller. It is re-read in
        /// both places because clearSimulation and endPlayback can leave the controller holding a
        /// different simulation object.
        /// </summary>
        private agxSDK.Simulation m_simulation;

        /// <summary>
        /// Taken from the simulation in NewSimulation. The plot methods check it for null and do
        /// nothing when no simulation has been set up yet.
        /// </summary>
        private agxPlot.System m_plotSystem;
        /// <summary>
        /// Exposed through the WebPlot property. RefreshPlotWindow sets it through the
        /// SimulationData of the controller it finds for the document.
        /// </summary>
        private WebPlot m_output;

        /// <summary>
        /// Both readers are rebuilt in every NewSimulation, so they read from the simulation that
        /// was current at that time.
        /// </summary>
        private ContactForceReader m_contactForces;
        private GranularContactForceReader m_granularContactForces;

        /// <summary>
        /// Created only when LicenseControl.IsGamePadSupportEnabled is true. Without it,
        /// AddGamepadManager and RemoveGamepadManager do nothing.
        /// </summary>
        private GamepadManager m_gamepadManager;

        /// <summary>
        /// Rigid-body pair filled by AddRigidBody. The id table uses RigidBody.getId(), so
        /// GetAgxBody(uint) and GetRigidBodyCustomObject can work from an id or from a body.
        /// </summary>
        private Dictionary<uint, ICustomObject> m_rigidBodyIdsToICustomObjects = new Dictionary<uint, ICustomObject>();
        private Dictionary<ICustomObject, agx.RigidBody> m_customObjectsToRigidBodies = new Dictionary<ICustomObject, agx.RigidBody>();
        /// <summary>
        /// Geometry pair filled by AddGeometry. Keys are Geometry.getId() cast to uint.
        /// </summary>
        private Dictionary<uint, ICustomObject> m_geometryIdsToIDynamicsObjects = new Dictionary<uint, ICustomObject>();
        private Dictionary<ICustomObject, agxCollide.Geometry> m_dynamicsObjectsToGeometries = new Dictionary<ICustomObject, agxCollide.Geometry>();
        /// <summary>
        /// Observer frames, keyed by the frame's UUID string. NewSimulation does not recreate these
        /// two tables.
        /// </summary>
        private Dictionary<string, ICustomObject> m_observerIdsToICustomObjects = new Dictionary<string, ICustomObject>();
        private Dictionary<ICustomObject, agx.ObserverFrame> m_customObjectToObservers = new Dictionary<ICustomObject, agx.ObserverFrame>();
        /// <summary>
        /// Constraint tables filled together by AddConstraint. The id table is keyed by
        /// Constraint.getEntityId().
        /// </summary>
        private Dictionary<uint, ICustomObject> m_constraintIdsToICustomObject = new Dictionary<uint, ICustomObject>();
        private Dictionary<agx.Constraint, ICustomObject> m_constraintsToCustomObjects = new Dictionary<agx.Constraint, ICustomObject>();
        private Dictionary<ICustomObject, agx.Constraint> m_customObjectsToConstraints = new Dictionary<ICustomObject, agx.Constraint>();
        private Dictionary<ICustomObject, agxModel.Deformable1D> m_customObjectsToCables = new Dictionary<ICustomObject, agxModel.Deformable1D>();
        /// <summary>
        /// Cable nodes per cable object, stored in an inner map by node index that AddCableNode
        /// creates on first use.
        /// </summary>
        private Dictionary<ICustomObject, Dictionary<int, agxModel.Deformable1DNodeRef>> m_customObjectsToCableNodes = new Dictionary<ICustomObject, Dictionary<int, agxModel.Deformable1DNodeRef>>();

        /// <summary>
        /// UUIDs of the sensor operations that have been added. Because it is a set, adding the
        /// same operation twice keeps one entry.
        /// </summary>
        private HashSet<agx.Uuid> m_sensorOperations = new HashSet<agx.Uuid>();

        /// <summary>
        /// Python scripts keyed by the script's UUID string and by custom object. Only
        /// ClearPythonScripts empties them.
        /// </summary>
        private Dictionary<string, ICustomObject> m_pythonScriptIdsToICustomObjects = new Dictionary<string, ICustomObject>();
        private Dictionary<ICustomObject, agxPython.ReactiveScript> m_customObjectsToPythonScripts = new Dictionary<ICustomObject, agxPython.ReactiveScript>();

        /// <summary>
        /// Conveyor belts keyed by their geometry id. This table is separate from the AddGeometry
        /// tables, so GetAgxGeometry does not find belts.
        /// </summary>
        private Dictionary<uint, ICustomObject> m_conveyorBeltIdsToICustomObjects = new Dictionary<uint, ICustomObject>();
        private Dictionary<ICustomObject, agxModel.SurfaceVelocityConveyorBelt> m_customObjectsToConveyorBelts = new Dictionary<ICustomObject, agxModel.SurfaceVelocityConveyorBelt>();

        private Dictionary<uint, ICustomObject> m_emitterIdsToCustomObjects = new Dictionary<uint, ICustomObject>();

        private Dictionary<ICustomObject, agx.Emitter.DistributionTable> m_customObjectsToBodyDistributions = new Dictionary<ICustomObject, agx.Emitter.DistributionTable>();

        /// <summary>
        /// Callable tables, four per target kind (rigid body, constraint, simulation): bool or
        /// double, getter or setter. Each is keyed by IExcelVariable.Name. The Add methods use
        /// Dictionary.Add, so a second callable with the same name in one run throws
        /// ArgumentException. The Get methods use the indexer, so an unknown name throws
        /// KeyNotFoundException. IsCallbackValid checks that the name is present before it reads an
        /// entry.
        /// </summary>
        private Dictionary<string, agxCallable.RigidBodyDoubleSetCallable> m_rigidBodyDoubleSetCallables = new Dictionary<string, agxCallable.RigidBodyDoubleSetCallable>();
        private Dictionary<string, agxCallable.RigidBodyDoubleGetCallable> m_rigidBodyDoubleGetCallables = new Dictionary<string, agxCallable.RigidBodyDoubleGetCallable>();
        private Dictionary<string, agxCallable.RigidBodyBoolSetCallable> m_rigidBodyBoolSetCallables = new Dictionary<string, agxCallable.RigidBodyBoolSetCallable>();
        private Dictionary<string, agxCallable.RigidBodyBoolGetCallable> m_rigidBodyBoolGetCallables = new Dictionary<string, agxCallable.RigidBodyBoolGetCallable>();

        /// <summary>
        /// Constraint callables, with the same keying and duplicate rules as the rigid-body tables
        /// above.
        /// </summary>
        private Dictionary<string, agxCallable.ConstraintDoubleSetCallable> m_constraintDoubleSetCallables = new Dictionary<string, agxCallable.ConstraintDoubleSetCallable>();
        private Dictionary<string, agxCallable.ConstraintDoubleGetCallable> m_constraintDoubleGetCallables = new Dictionary<string, agxCallable.ConstraintDoubleGetCallable>();
        private Dictionary<string, agxCallable.ConstraintBoolSetCallable> m_constraintBoolSetCallables = new Dictionary<string, agxCallable.ConstraintBoolSetCallable>();
        private Dictionary<string, agxCallable.ConstraintBoolGetCallable> m_constraintBoolGetCallables = new Dictionary<string, agxCallable.ConstraintBoolGetCallable>();

        /// <summary>
        /// Simulation-level callables, with the same keying and duplicate rules.
        /// </summary>
        private Dictionary<string, agxCallable.SimulationDoubleSetCallable> m_simulationDoubleSetCallables = new Dictionary<string, agxCallable.SimulationDoubleSetCallable>();
        private Dictionary<string, agxCallable.SimulationDoubleGetCallable> m_simulationDoubleGetCallables = new Dictionary<string, agxCallable.SimulationDoubleGetCallable>();
        private Dictionary<string, agxCallable.SimulationBoolSetCallable> m_simulationBoolSetCallables = new Dictionary<string, agxCallable.SimulationBoolSetCallable>();
        private Dictionary<string, agxCallable.SimulationBoolGetCallable> m_simulationBoolGetCallables = new Dictionary<string, agxCallable.SimulationBoolGetCallable>();

        /// <summary>
        /// Data series keyed by IPlotAxis.Index. NewSimulation empties this instance in place
        /// instead of replacing it.
        /// </summary>
        private Dictionary<int, DataSeries> m_bufferedDataSeries = new Dictionary<int, DataSeries>();

        /// <summary>
        /// Kept across runs: NewSimulation does not reset it.
        /// </summary>
        private MeshBuffer m_meshes = new MeshBuffer();

        private TemplateData m_templateData = new TemplateData();

        /// <summary>
        /// Created once in the constructor and handed out through the Old* properties. This class
        /// does not read or write them itself, and NewSimulation leaves them untouched, so their
        /// contents carry over from one run to the next.
        /// </summary>
        private Dictionary<SpaceClaim.Api.V251.CustomObject, SpaceClaim.Api.V251.UpdateState> m_oldUpdateStates;
        private Dictionary<SpaceClaim.Api.V251.CustomObject, SpaceClaim.Api.V251.UpdateState> m_oldGroupUpdateStates;
        private Dictionary<SpaceClaim.Api.V251.Component, SpaceClaim.Api.V251.UpdateState> m_oldComponentUpdateStates;
        private Dictionary<SpaceClaim.Api.V251.Component, ICollection<DesignBodyMesh>> m_oldSolidsInComponents;
        private Dictionary<string, double> m_oldDensities;

        /// <summary>
        /// Live curve objects by curve id. StoreOldCurves reads their data series from here.
        /// </summary>
        private Dictionary<string, agxPlot.Curve> m_curveIdToCurve = new Dictionary<string, agxPlot.Curve>();

        /// <summary>
        /// Actions added through AddAction. They are tracked so RemoveAllControllers can take each
        /// one back out of the simulation.
        /// </summary>
        private List<agxControl.Action> m_actions = new List<agxControl.Action>();

        /// <summary>
        /// Set to true by NewSimulation and to false by EndSimulation. EndSimulation's work
        /// therefore runs at most once per run.
        /// </summary>
        private bool m_simulationRunning;

        /// <summary>
        /// These tables stay null until the first NewSimulation. Until then, their Add and Get
        /// methods throw NullReferenceException.
        /// </summary>
        private Dictionary<ICustomObject, agx.Emitter> m_customObjectsToEmitters;
        private Dictionary<ICustomObject, agx.ParticleSystem> m_customObjectsToParticleSystems;

        private Dictionary<ICustomObject, agxControl.MeasurementSensor> m_customObjectsToSensors;

        /// <summary>
        /// Cache filled by the first ReadStorage call. Later calls return it without reading the
        /// journal again. AddCurve and StoreOldCurves change this cached object and then pass it to
        /// WriteStorage.
        /// </summary>
        private SimulationData.CurvesStorage m_storage;

        /// <summary>
        /// Creates the controller but no simulation, so NewSimulation must run before anything that
        /// uses Simulation or PlotSystem. The controller is configured first: scene saving in debug
        /// builds, then the statistics listener. Then the three caller callbacks are registered.
        /// Last, the shared Python script manager is switched to thread-safe mode and hooked to
        /// this controller. preloadPythonJedi = false skips preloading the autocomplete modules.
        /// </summary>
        public SimulationData(CallbackWrapper_Real preStepCallback, CallbackWrapper_Real postStepCallback, CallbackWrapper_String errorCallback, bool preloadPythonJedi = true)
        {
            using (new ScopeLogger(null, "SimulationData.SimulationData", Array.Empty<object>()))
            {
                m_oldUpdateStates = new Dictionary<SpaceClaim.Api.V251.CustomObject, SpaceClaim.Api.V251.UpdateState>();
                m_oldGroupUpdateStates = new Dictionary<SpaceClaim.Api.V251.CustomObject, SpaceClaim.Api.V251.UpdateState>();
                m_oldComponentUpdateStates = new Dictionary<SpaceClaim.Api.V251.Component, SpaceClaim.Api.V251.UpdateState>();
                m_oldSolidsInComponents = new Dictionary<SpaceClaim.Api.V251.Component, ICollection<DesignBodyMesh>>();
                m_oldDensities = new Dictionary<string, double>();
                m_simulationRunning = false;
                using (new TimedLog(null, "agxSDK.SimulationController ctor", Array.Empty<object>()))
                {
                    m_simulationController = new agxSDK.SimulationController(true, DEFAULT_PORT, true);
                    // Scene saving to disk is turned on only when the AGX library reports it was
                    // built with USE_DEBUG.
                    if (agx.agxSWIG.isBuiltWith(agx.BuildConfiguration.USE_DEBUG))
                    {
                        m_simulationController.setSaveSceneToDisk(true);
                    }
                    m_simulationController.setEnableSimulationStatisticsListener(true);
                }
                m_simulationController.registerPreStepSignalCallback(preStepCallback);
                m_simulationController.registerPostStepSignalCallback(postStepCallback);
                m_simulationController.registerErrorSignalCallback(errorCallback);
                // Stop undoes this same registration, so the two calls form a pair.
                agxPython.ScriptManager scriptManager = PhysicsUtils.GetScriptManager();
                scriptManager.setThreadSafeMode(true);
                scriptManager.registerSimulationControllerCallbacks(SimulationController);
                if (preloadPythonJedi)
                {
                    agxPython.ScriptIDEAutocomplete.preloadMomentumModules();
                }
            }
        }

        /// <summary>
        /// Stops the run loop before unregistering the script manager, so no step can fire script
        /// callbacks after they are unhooked. The simulation and the tables are left in place;
        /// Clear releases them.
        /// </summary>
        public void Stop()
        {
            SimulationController.stopRunLoop();
            agxPython.ScriptManager scriptManager = PhysicsUtils.GetScriptManager();
            scriptManager.unregisterSimulationControllerCallbacks(SimulationController);
        }

        /// <summary>
        /// Cleans up the simulation before clearing the controller that owns it, and sets both
        /// fields to null. Calling it twice is harmless because of the null checks, but afterwards
        /// the SimulationController and Simulation properties return null.
        /// </summary>
        public void Clear()
        {
            if (m_simulation != null)
            {
                m_simulation.cleanup();
                m_simulation = null;
            }

            if (m_simulationController != null)
            {
                m_simulationController.clear();
                m_simulationController = null;
            }
        }

        /// <summary>
        /// Builds a fresh run. The controller's simulation is cleared and re-fetched, and the plot
        /// system and readers are bound to it. Materials are initialized and the running flag is
        /// set. Every run-scoped table is replaced, so nothing registered in the previous run can
        /// be looked up. An empty journalPath means no journal recording is started.
        /// </summary>
        public void NewSimulation(string journalPath, MaterialManager materialManager, Document document)
        {
            Logger.Info(document, "NewSimulation", Array.Empty<object>());

            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(document);

            int num = dos.Plot.Curves.ToList().Count;

            // This must come before getSimulation, so that the plot system, the readers and the
            // material manager attach to the cleared simulation.
            m_simulationController.clearSimulation();

            int num2 = dos.Plot.Curves.ToList().Count;

            m_simulation = m_simulationController.getSimulation();

            m_plotSystem = m_simulation.getPlotSystem();
            m_contactForces = new ContactForceReader(m_simulation);
            m_granularContactForces = new GranularContactForceReader(m_simulation);

            int num3 = dos.Plot.Curves.ToList().Count;

            // Receives the new simulation, so materials have to be set up again for each run.
            materialManager.Initialize(m_simulation, document);
            if (LicenseControl.IsGamePadSupportEnabled)
            {
                m_gamepadManager = new GamepadManager();
            }
            m_simulationRunning = true;

            m_simulationController.getSimulation().getRenderManager().enableFlags(131072);
            m_simulationController.getSimulation().getRenderManager().enableFlags(262144);
            m_simulationController.getSimulation().getRenderManager().enableFlags(524288);

            // New empty dictionaries instead of Clear(). Any caller that kept a reference to the
            // old tables, for example through CustomObjectToGeometries, still sees the previous
            // run's entries.
            m_rigidBodyIdsToICustomObjects = new Dictionary<uint, ICustomObject>();
            m_customObjectsToRigidBodies = new Dictionary<ICustomObject, agx.RigidBody>();
            m_constraintIdsToICustomObject = new Dictionary<uint, ICustomObject>();
            m_constraintsToCustomObjects = new Dictionary<agx.Constraint, ICustomObject>();
            m_customObjectsToConstraints = new Dictionary<ICustomObject, agx.Constraint>();
            m_geometryIdsToIDynamicsObjects = new Dictionary<uint, ICustomObject>();
            m_dynamicsObjectsToGeometries = new Dictionary<ICustomObject, agxCollide.Geometry>();
            m_customObjectsToCables = new Dictionary<ICustomObject, agxModel.Deformable1D>();
            m_customObjectsToCableNodes = new Dictionary<ICustomObject, Dictionary<int, Deformable1DNodeRef>>();
            m_sensorOperations = new HashSet<agx.Uuid>();
            m_conveyorBeltIdsToICustomObjects = new Dictionary<uint, ICustomObject>();
            m_customObjectsToConveyorBelts = new Dictionary<ICustomObject, agxModel.SurfaceVelocityConveyorBelt>();
            m_emitterIdsToCustomObjects = new Dictionary<uint, ICustomObject>();
            m_rigidBodyBoolGetCallables = new Dictionary<string, agxCallable.RigidBodyBoolGetCallable>();
            m_rigidBodyBoolSetCallables = new Dictionary<string, agxCallable.RigidBodyBoolSetCallable>();
            m_rigidBodyDoubleGetCallables = new Dictionary<string, agxCallable.RigidBodyDoubleGetCallable>();
            m_rigidBodyDoubleSetCallables = new Dictionary<string, agxCallable.RigidBodyDoubleSetCallable>();
            m_constraintBoolGetCallables = new Dictionary<string, agxCallable.ConstraintBoolGetCallable>();
            m_constraintBoolSetCallables = new Dictionary<string, agxCallable.ConstraintBoolSetCallable>();
            m_constraintDoubleGetCallables = new Dictionary<string, agxCallable.ConstraintDoubleGetCallable>();
            m_constraintDoubleSetCallables = new Dictionary<string, agxCallable.ConstraintDoubleSetCallable>();
            m_simulationBoolGetCallables = new Dictionary<string, agxCallable.SimulationBoolGetCallable>();
            m_simulationBoolSetCallables = new Dictionary<string, agxCallable.SimulationBoolSetCallable>();
            m_simulationDoubleGetCallables = new Dictionary<string, agxCallable.SimulationDoubleGetCallable>();
            m_simulationDoubleSetCallables = new Dictionary<string, agxCallable.SimulationDoubleSetCallable>();
            m_bufferedDataSeries.Clear();

            // Only the live curve map is reset. The saved points in m_storage remain, and AddCurve
            // can restore them into the new curves.
            m_curveIdToCurve = new Dictionary<string, agxPlot.Curve>();

            m_actions = new List<agxControl.Action>();

            int num4 = dos.Plot.Curves.ToList().Count;

            // First allocation of these tables happens here, so their Add and Get methods depend
            // on at least one earlier NewSimulation.
            m_customObjectsToEmitters = new Dictionary<ICustomObject, agx.Emitter>();
            m_customObjectsToParticleSystems = new Dictionary<ICustomObject, agx.ParticleSystem>();
            m_customObjectsToSensors = new Dictionary<ICustomObject, agxControl.MeasurementSensor>();

            m_customObjectsToBodyDistributions = new Dictionary<ICustomObject, agx.Emitter.DistributionTable>();

            // Incremental structure recording is turned on only when the document contains a
            // rigid-body emitter, as reported by StructureUtils.HasRigidBodyEmitter.
            if (journalPath != "")
            {
                StartSimulation(journalPath, StructureUtils.HasRigidBodyEmitter(document));
            }
        }

        /// <summary>
        /// Registers the live curve, then checks the saved data. If there is no saved entry,
        /// nothing else happens. If there is one and the curve's UseStoredData is true, its points
        /// are pushed into the new curve and the entry is kept. Otherwise the entry is deleted and
        /// the store is written back. Example: saved X has 5 values and saved Y has 4, so 4 points
        /// are pushed.
        /// </summary>
        public void AddCurve(string curveId, agxPlot.Curve curve, IPlotCurve scCurve)
        {
            m_curveIdToCurve[curveId] = curve;
            CurvesStorage curvesStorage = ReadStorage();
            if (curvesStorage.Curves.ContainsKey(curveId))
            {
                if (scCurve.UseStoredData)
                {
                    CurveStorage curveStorage = curvesStorage.Curves[curveId];
                    for (int num = 0; num < curveStorage.xValues.Count && num < curveStorage.yValues.Count; num++)
                    {
                        curve.getDataSeriesX().push(curveStorage.xValues[num]);
                        curve.getDataSeriesY().push(curveStorage.yValues[num]);
                    }
                    return;
                }
                curvesStorage.Curves.Remove(curveId);
                WriteStorage(curvesStorage);
            }
        }

        /// <summary>
        /// Returns null for an id that has not been registered through AddCurve in this run.
        /// </summary>
        public agxPlot.Curve GetCurve(string curveId)
        {
            if (m_curveIdToCurve.ContainsKey(curveId))
            {
                return m_curveIdToCurve[curveId];
            }
            return null;
        }

        /// <summary>
        /// Does nothing unless the document has a figure with uniqueId and a plot system exists. It
        /// rebuilds only when the window's name differs from name. getOrCreateWindow creates the
        /// window if it is missing. ReloadPlot renames and refills the windows first;
        /// RefreshPlotWindow then replaces the plot output.
        /// </summary>
        public void UpdatePlotName(DynamicsObjects dos, string uniqueId, string name)
        {
            if (dos.Plot.Figures.FirstOrDefault((IPlotFigure fig) => fig.UniqueId == uniqueId) != null)
            {
                if (m_plotSystem != null && PlotSystem.getOrCreateWindow(uniqueId).getName() != name)
                {
                    ReloadPlot(dos);
                    RefreshPlotWindow(dos);
                }
            }
        }

        /// <summary>
        /// Swaps the plot system's output for a new WebPlot. SimulationController here resolves to
        /// the document-level type in this namespace, not to agxSDK's, because enclosing-namespace
        /// types win over using directives. Nothing happens when the document is null, no
        /// controller is found, or no plot system exists yet.
        /// </summary>
        public void RefreshPlotWindow(DynamicsObjects dos)
        {
            SimulationController simulationController = dos.Document == null ? null : StructureUtils.TryGetSimulationController(dos.Document);
            if (simulationController != null)
            {
                if (m_plotSystem != null)
                {
                    WebPlot webPlot = new WebPlot(false);
                    webPlot.getPort();
                    // The output list is read again on every pass and index 0 is removed each
                    // time, so every output is removed even though the list shrinks as the loop
                    // runs.
                    while (m_plotSystem.getOutputs().Count > 0)
                    {
                        m_plotSystem.remove(m_plotSystem.getOutputs()[0].get());
                    }
                    // The new output is stored on the controller, and the plot container is told
                    // to change ports only if it exists.
                    m_plotSystem.add(webPlot);
                    simulationController.SimulationData.WebPlot = webPlot;
                    simulationController.PlotContainer?.ChangePorts();
                }
            }
        }

        /// <summary>
        /// Rebuilds every plot window from the document's figures. All windows are disabled first,
        /// so windows for figures no longer in the document stay disabled. Each remaining figure's
        /// window is created or enabled by UniqueId, renamed, and emptied. Then each curve that has
        /// both axes is recreated through PhysicsUtils.CreateCurve. The plot system is refreshed
        /// once at the end.
        /// </summary>
        public void ReloadPlot(DynamicsObjects dos)
        {
            PlotWrapper plot = dos.Plot;
            if (m_plotSystem == null) return;

            m_plotSystem.disableWindows();
            foreach (IPlotFigure figure in plot.Figures)
            {
                agxPlot.Window window = m_plotSystem.getOrCreateWindow(figure.UniqueId);
                window.setEnabled(true);
                window.setName(figure.Name);
                window.clearCurves();
                foreach (IPlotCurve curve in figure.Curves)
                {
                    if (curve.XAxis == null || curve.YAxis == null) continue;
                    // Reads the cached store; every curve is recreated here, and curves that
                    // already have stored data also get their stored points.
                    CurvesStorage curvesStorage = ReadStorage();
                    {
                        CurveStorage curveStorage;
                        curvesStorage.Curves.TryGetValue(curve.Id, out curveStorage);
                        // Curves that PhysicsUtils.CreateCurve returns as null are skipped, and no
                        // window entry is added for them.
                        agxPlot.Curve curve2 = PhysicsUtils.CreateCurve(curve, this, false);
                        if (curve2 != null)
                        {
                            DataSeries dataSeriesX = curve2.getDataSeriesX();
                            DataSeries dataSeriesY = curve2.getDataSeriesY();
                            int num2 = dataSeriesY.getAllValues().Count;
                            int num = dataSeriesX.getAllValues().Count;
                            // Saved points are pushed only when both new series are empty, so
                            // existing points are never doubled. Example: saved lists of 3 values
                            // each and a new curve with 0 points gives 3 pushed points; if the new
                            // curve already has 1 point, the saved data is ignored.
                            if (curveStorage != null && num2 == 0 && num == 0)
                            {
                                for (int i = 0; i < curveStorage.xValues.Count && i < curveStorage.yValues.Count; i++)
                                {
                                    dataSeriesX.push(curveStorage.xValues[i]);
                                    dataSeriesY.push(curveStorage.yValues[i]);
                                }
                            }
                            curve2.setName(curve.Name);
                            curve2.setColor(SpaceClaimUtils.ToVec4f(curve.Color));
                            window.add(curve2);
                        }
                    }
                }
            }
            m_plotSystem.refresh();
        }

        /// <summary>
        /// Adds the action to m_actions and to the current simulation. Simulation must be non-null,
        /// so NewSimulation or EndPlayback has to run first.
        /// </summary>
        public void AddAction(agxControl.Action action)
        {
            m_actions.Add(action); Simulation.add(action);
        }

        /// <summary>
        /// Removes each tracked action from whatever simulation is current now, then forgets all of
        /// them.
        /// </summary>
        public void RemoveAllControllers()
        {
            foreach (agxControl.Action action in m_actions) Simulation.remove(action);
            m_actions.Clear();
        }

        /// <summary>
        /// Fills both geometry tables. Registering a second geometry for the same cObj overwrites
        /// the object-to-geometry entry, while both id entries keep pointing to cObj.
        /// </summary>
        public void AddGeometry(ICustomObject cObj, agxCollide.Geometry geometry)
        {
            m_geometryIdsToIDynamicsObjects[(uint)geometry.getId()] = cObj;
            m_dynamicsObjectsToGeometries[cObj] = geometry;
        }

        /// <summary>
        /// Stores only the UUID. GetSensorOperationUuids and RemoveSensorOperation work on these
        /// UUIDs, not on the operation objects.
        /// </summary>
        public void AddSensorOperation(agxControl.SensorOperation operation)
        {
            m_sensorOperations.Add(operation.getUuid());
        }

        /// <summary>
        /// Same overwrite rule as AddGeometry: the last body registered for an object wins in the
        /// object-to-body table.
        /// </summary>
        public void AddRigidBody(ICustomObject cObj, agx.RigidBody rigidBody)
        {
            m_rigidBodyIdsToICustomObjects[rigidBody.getId()] = cObj;
            m_customObjectsToRigidBodies[cObj] = rigidBody;
        }

        public void AddBodyDistribution(ICustomObject cObj, agx.Emitter.DistributionTable table)
        {
            m_customObjectsToBodyDistributions[cObj] = table;
        }

        public void AddCable(ICustomObject cObj, agxModel.Deformable1D cable)
        {
            m_customObjectsToCables[cObj] = cable;
        }

        /// <summary>
        /// Creates the node map for cObj on its first node. A repeated index replaces the earlier
        /// node.
        /// </summary>
        public void AddCableNode(ICustomObject cObj, agxModel.Deformable1DNodeRef node, int index)
        {
            Dictionary<int, agxModel.Deformable1DNodeRef> dictionary;
            if (!m_customObjectsToCableNodes.TryGetValue(cObj, out dictionary))
            {
                dictionary = new Dictionary<int, agxModel.Deformable1DNodeRef>();
                m_customObjectsToCableNodes[cObj] = dictionary;
            }
            dictionary[index] = node;
        }

        /// <summary>
        /// The belt converts to agxCollide.Geometry so its geometry id can serve as the key for
        /// GetAgxConveyorBelt(uint).
        /// </summary>
        public void AddConveyorBelt(ICustomObject cObj, agxModel.SurfaceVelocityConveyorBelt conveyorBelt)
        {
            agxCollide.Geometry beltGeometry = conveyorBelt;
            m_conveyorBeltIdsToICustomObjects[(uint)beltGeometry.getId()] = cObj;
            m_customObjectsToConveyorBelts[cObj] = conveyorBelt;
        }

        /// <summary>
        /// Each AddCallable overload is chosen by the callable's static type and files the callable
        /// by var.Name in the matching table. It throws on a repeated name within a run, because
        /// these tables are recreated only by NewSimulation.
        /// </summary>
        public void AddCallable(IExcelVariable var, agxCallable.RigidBodyBoolGetCallable callable)
        {
            m_rigidBodyBoolGetCallables.Add(var.Name, callable);
        }

        /// <summary>
        /// Throws KeyNotFoundException when var.Name is not registered. Call IsCallbackValid first
        /// to avoid that.
        /// </summary>
        public agxCallable.RigidBodyBoolGetCallable GetCallableRigidBodyGetBool(IExcelVariable var)
        {
            return m_rigidBodyBoolGetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.RigidBodyBoolSetCallable callable)
        {
            m_rigidBodyBoolSetCallables.Add(var.Name, callable);
        }

        /// <summary>
        /// Returns the rigid-body bool setter registered under var.Name.
        /// </summary>
        public agxCallable.RigidBodyBoolSetCallable GetCallableRigidBodyDistributionBool(IExcelVariable var)
        {
            return m_rigidBodyBoolSetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.RigidBodyDoubleGetCallable callable)
        {
            m_rigidBodyDoubleGetCallables.Add(var.Name, callable);
        }

        public agxCallable.RigidBodyDoubleGetCallable GetCallableRigidBodyGetDouble(IExcelVariable var)
        {
            return m_rigidBodyDoubleGetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.RigidBodyDoubleSetCallable callable)
        {
            m_rigidBodyDoubleSetCallables.Add(var.Name, callable);
        }

        /// <summary>
        /// Returns the rigid-body double setter registered under var.Name.
        /// </summary>
        public agxCallable.RigidBodyDoubleSetCallable GetCallableRigidBodyDistributionDouble(IExcelVariable var)
        {
            return m_rigidBodyDoubleSetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.SimulationBoolGetCallable callable)
        {
            m_simulationBoolGetCallables.Add(var.Name, callable);
        }

        public agxCallable.SimulationBoolGetCallable GetCallableSimulationGetBool(IExcelVariable var)
        {
            return m_simulationBoolGetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.SimulationBoolSetCallable callable)
        {
            m_simulationBoolSetCallables.Add(var.Name, callable);
        }

        public agxCallable.SimulationBoolSetCallable GetCallableSimulationSetBool(IExcelVariable var)
        {
            return m_simulationBoolSetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.SimulationDoubleGetCallable callable)
        {
            m_simulationDoubleGetCallables.Add(var.Name, callable);
        }

        public agxCallable.SimulationDoubleGetCallable GetCallableSimulationGetDouble(IExcelVariable var)
        {
            return m_simulationDoubleGetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.SimulationDoubleSetCallable callable)
        {
            m_simulationDoubleSetCallables.Add(var.Name, callable);
        }

        public agxCallable.SimulationDoubleSetCallable GetCallableSimulationSetDouble(IExcelVariable var)
        {
            return m_simulationDoubleSetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.ConstraintBoolGetCallable callable)
        {
            m_constraintBoolGetCallables.Add(var.Name, callable);
        }

        public agxCallable.ConstraintBoolGetCallable GetCallableConstraintGetBool(IExcelVariable var)
        {
            return m_constraintBoolGetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.ConstraintBoolSetCallable callable)
        {
            m_constraintBoolSetCallables.Add(var.Name, callable);
        }

        public agxCallable.ConstraintBoolSetCallable GetCallableConstraintSetBool(IExcelVariable var)
        {
            return m_constraintBoolSetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.ConstraintDoubleGetCallable callable)
        {
            m_constraintDoubleGetCallables.Add(var.Name, callable);
        }

        public agxCallable.ConstraintDoubleGetCallable GetCallableConstraintGetDouble(IExcelVariable var)
        {
            return m_constraintDoubleGetCallables[var.Name];
        }

        public void AddCallable(IExcelVariable var, agxCallable.ConstraintDoubleSetCallable callable)
        {
            m_constraintDoubleSetCallables.Add(var.Name, callable);
        }

        public agxCallable.ConstraintDoubleSetCallable GetCallableConstraintSetDouble(IExcelVariable var)
        {
            return m_constraintDoubleSetCallables[var.Name];
        }

        /// <summary>
        /// Picks one table from three choices and returns true only if var.Name is present there
        /// and its callable reports isValid(). FROM_DOCUMENT reads the setter tables and
        /// TO_DOCUMENT reads the getter tables. ValueType picks bool or double, and var.Object.Type
        /// picks rigid body, constraint or simulation. Example: TO_DOCUMENT, REAL and a constraint
        /// object check m_constraintDoubleGetCallables. Any other direction, value type or object
        /// type returns false.
        /// </summary>
        public bool IsCallbackValid(IExcelVariable var)
        {
            if (var.Direction == ExcelWrapper.Direction.FROM_DOCUMENT)
            {
                if (var.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                {
                    if (var.Object.Type == CustomWrapper<RigidBodyWrapper>.Type)
                    {
                        return m_rigidBodyBoolSetCallables.ContainsKey(var.Name) && m_rigidBodyBoolSetCallables[var.Name].isValid();
                    }
                    if (var.Object.Type == CustomWrapper<ConstraintWrapper>.Type)
                    {
                        return m_constraintBoolSetCallables.ContainsKey(var.Name) && m_constraintBoolSetCallables[var.Name].isValid();
                    }
                    if (var.Object.Type == CustomWrapper<SimulationWrapper>.Type)
                    {
                        return m_simulationBoolSetCallables.ContainsKey(var.Name) && m_simulationBoolSetCallables[var.Name].isValid();
                    }
                }
                else
                {
                    if (var.ValueType == ExcelWrapper.ValueType.REAL)
                    {
                        if (var.Object.Type == CustomWrapper<RigidBodyWrapper>.Type)
                        {
                            return m_rigidBodyDoubleSetCallables.ContainsKey(var.Name) && m_rigidBodyDoubleSetCallables[var.Name].isValid();
                        }
                        if (var.Object.Type == CustomWrapper<ConstraintWrapper>.Type)
                        {
                            return m_constraintDoubleSetCallables.ContainsKey(var.Name) && m_constraintDoubleSetCallables[var.Name].isValid();
                        }
                        if (var.Object.Type == CustomWrapper<SimulationWrapper>.Type)
                        {
                            return m_simulationDoubleSetCallables.ContainsKey(var.Name) && m_simulationDoubleSetCallables[var.Name].isValid();
                        }
                    }
                    return false;
                }
                return false;
            }
            // Same choice as the FROM_DOCUMENT branch above, but over the getter tables.
            if (var.Direction == ExcelWrapper.Direction.TO_DOCUMENT)
            {
                if (var.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                {
                    if (var.Object.Type == CustomWrapper<RigidBodyWrapper>.Type)
                    {
                        return m_rigidBodyBoolGetCallables.ContainsKey(var.Name) && m_rigidBodyBoolGetCallables[var.Name].isValid();
                    }
                    if (var.Object.Type == CustomWrapper<ConstraintWrapper>.Type)
                    {
                        return m_constraintBoolGetCallables.ContainsKey(var.Name) && m_constraintBoolGetCallables[var.Name].isValid();
                    }
                    if (var.Object.Type == CustomWrapper<SimulationWrapper>.Type)
                    {
                        return m_simulationBoolGetCallables.ContainsKey(var.Name) && m_simulationBoolGetCallables[var.Name].isValid();
                    }
                }
                else
                {
                    if (var.ValueType == ExcelWrapper.ValueType.REAL)
                    {
                        if (var.Object.Type == CustomWrapper<RigidBodyWrapper>.Type)
                        {
                            return m_rigidBodyDoubleGetCallables.ContainsKey(var.Name) && m_rigidBodyDoubleGetCallables[var.Name].isValid();
                        }
                        if (var.Object.Type == CustomWrapper<ConstraintWrapper>.Type)
                        {
                            return m_constraintDoubleGetCallables.ContainsKey(var.Name) && m_constraintDoubleGetCallables[var.Name].isValid();
                        }
                        if (var.Object.Type == CustomWrapper<SimulationWrapper>.Type)
                        {
                            return m_simulationDoubleGetCallables.ContainsKey(var.Name) && m_simulationDoubleGetCallables[var.Name].isValid();
                        }
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Two-step lookup: id to custom object, then custom object to body. It returns null if
        /// either step finds nothing.
        /// </summary>
        public agx.RigidBody GetAgxBody(uint id)
        {
            ICustomObject cObj;

            if (m_rigidBodyIdsToICustomObjects.TryGetValue(id, out cObj) == true)
            {
                return GetAgxBody(cObj);
            }
            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can call RemoveSensorOperation while they iterate over
        /// the result.
        /// </summary>
        public List<agx.Uuid> GetSensorOperationUuids()
        {
            return m_sensorOperations.ToList();
        }

        public void RemoveSensorOperation(agx.Uuid uuid)
        {
            m_sensorOperations.Remove(uuid);
        }

        /// <summary>
        /// Looks up by the id that AddConstraint records from getEntityId(), not by an index.
        /// </summary>
        public agx.Constraint GetAgxConstraint(uint id)
        {
            ICustomObject cObj;

            if (m_constraintIdsToICustomObject.TryGetValue(id, out cObj) == true)
            {
                return GetAgxConstraint(cObj);
            }

            return null;
        }

        /// <summary>
        /// cObj must not be null, because Dictionary.TryGetValue throws ArgumentNullException for a
        /// null key.
        /// </summary>
        public agx.Constraint GetAgxConstraint(ICustomObject cObj)
        {
            agx.Constraint constraint = null;

            if (m_customObjectsToConstraints.TryGetValue(cObj, out constraint) == true)
            {
                return constraint;
            }
            return null;
        }

        /// <summary>
        /// Returns null if no observer frame was registered for cObj. As with other dictionary
        /// lookups, cObj must be non-null.
        /// </summary>
        public agx.ObserverFrame GetAgxObserverFrame(ICustomObject cObj)
        {
            agx.ObserverFrame observerFrame = null;

            if (m_customObjectToObservers.TryGetValue(cObj, out observerFrame) == true)
            {
                return observerFrame;
            }
            return null;
        }

        public agxPython.ReactiveScript GetAgxPythonScript(ICustomObject cObj)
        {
            agxPython.ReactiveScript script = null;

            if (m_customObjectsToPythonScripts.TryGetValue(cObj, out script) == true)
            {
                return script;
            }
            return null;
        }

        /// <summary>
        /// Finds only geometries registered through AddGeometry. Conveyor belts are looked up
        /// through GetAgxConveyorBelt.
        /// </summary>
        public agxCollide.Geometry GetAgxGeometry(uint id)
        {
            ICustomObject cObj;

            if (m_geometryIdsToIDynamicsObjects.TryGetValue(id, out cObj) == true) {
                return GetAgxGeometry(cObj);
            }

            return null;
        }

        public agxCollide.Geometry GetAgxGeometry(ICustomObject cObj)
        {
            agxCollide.Geometry geometry = null;

            if (m_dynamicsObjectsToGeometries.TryGetValue(cObj, out geometry) == true)
            {
                return geometry;
            }
            return null;
        }

        /// <summary>
        /// Handles a null cObj by returning null, so it can take the result of a failed
        /// custom-object lookup directly.
        /// </summary>
        public agx.RigidBody GetAgxBody(ICustomObject cObj)
        {
            if (cObj == null)
            {
                return null;
            }
            agx.RigidBody rigidBody = null;

            if (m_customObjectsToRigidBodies.TryGetValue(cObj, out rigidBody) == true)
            {
                return rigidBody;
            }
            return null;
        }

        /// <summary>
        /// Also throws if called before any NewSimulation, because the table is still null then.
        /// </summary>
        public agx.ParticleSystem GetAgxParticleSystem(ICustomObject cObj)
        {
            if (cObj == null)
            {
                return null;
            }
            agx.ParticleSystem particleSystem = null;

            if (m_customObjectsToParticleSystems.TryGetValue(cObj, out particleSystem) == true)
            {
                return particleSystem;
            }
            return null;
        }

        public agxModel.Deformable1D GetAgxCable(ICustomObject cObj)
        {
            if (cObj == null)
            {
                return null;
            }
            agxModel.Deformable1D cable = null;

            if (m_customObjectsToCables.TryGetValue(cObj, out cable) == true)
            {
                return cable;
            }
            return null;
        }

        /// <summary>
        /// Returns null when cObj is null, when the cable has no node map, or when nothing was
        /// registered at index.
        /// </summary>
        public agxModel.Deformable1DNodeRef GetAgxCableNode(ICustomObject cObj, int index)
        {
            if (cObj == null)
            {
                return null;
            }

            agxModel.Deformable1DNodeRef node;
            Dictionary<int, agxModel.Deformable1DNodeRef> dictionary;
            if (m_customObjectsToCableNodes.TryGetValue(cObj, out dictionary) == true && dictionary.TryGetValue(index, out node) == true)
            {
                return node;
            }
            return null;
        }

        public agxModel.SurfaceVelocityConveyorBelt GetAgxConveyorBelt(uint id)
        {
            ICustomObject cObj;

            if (m_conveyorBeltIdsToICustomObjects.TryGetValue(id, out cObj) == true)
            {
                return GetAgxConveyorBelt(cObj);
            }
            return null;
        }

        public agxModel.SurfaceVelocityConveyorBelt GetAgxConveyorBelt(ICustomObject cObj)
        {
            agxModel.SurfaceVelocityConveyorBelt conveyorBelt = null;

            if (m_customObjectsToConveyorBelts.TryGetValue(cObj, out conveyorBelt) == true)
            {
                return conveyorBelt;
            }
            return null;
        }

        /// <summary>
        /// rigidBody must be non-null because getId() is called on it. Returns null if the body was
        /// not registered in this run.
        /// </summary>
        public ICustomObject GetRigidBodyCustomObject(agx.RigidBody rigidBody)
        {
            ICustomObject cObj;

            if (m_rigidBodyIdsToICustomObjects.TryGetValue(rigidBody.getId(), out cObj) == true)
            {
                return cObj;
            }
            return null;
        }

        /// <summary>
        /// Reverse lookup keyed by getEntityId(), matching AddConstraint. constraint must be
        /// non-null.
        /// </summary>
        public ICustomObject GetConstraintCustomObject(agx.Constraint constraint)
        {
            ICustomObject cObj;

            if (m_constraintIdsToICustomObject.TryGetValue(constraint.getEntityId(), out cObj) == true)
            {
                return cObj;
            }
            return null;
        }

        /// <summary>
        /// Casts getId() to uint the same way AddGeometry does, so the keys match.
        /// </summary>
        public ICustomObject GetGeometryCustomObject(agxCollide.Geometry geometry)
        {
            ICustomObject cObj;

            if (m_geometryIdsToIDynamicsObjects.TryGetValue((uint)geometry.getId(), out cObj) == true)
            {
                return cObj;
            }
            return null;
        }

        /// <summary>
        /// Keeps the three constraint tables in step. The last constraint registered for an object
        /// wins in the object-to-constraint table.
        /// </summary>
        public void AddConstraint(ICustomObject cObj, agx.Constraint constraint)
        {
            m_constraintsToCustomObjects[constraint] = cObj;
            m_constraintIdsToICustomObject[constraint.getEntityId()] = cObj;
            m_customObjectsToConstraints[cObj] = constraint;
        }

        /// <summary>
        /// The key is the UUID string. A second observer for the same cObj replaces the first in
        /// the object-to-observer table.
        /// </summary>
        public void AddObserver(ICustomObject cObj, agx.ObserverFrame observerFrame)
        {
            m_observerIdsToICustomObjects[observerFrame.getUuid().str()] = cObj;
            m_customObjectToObservers[cObj] = observerFrame;
        }

        public void AddPythonScript(ICustomObject cObj, agxPython.ReactiveScript reactiveScript)
        {
            m_pythonScriptIdsToICustomObjects[reactiveScript.getUuid().str()] = cObj;
            m_customObjectsToPythonScripts[cObj] = reactiveScript;
        }

        /// <summary>
        /// Empties both script tables. This is the only reset for them; NewSimulation does not
        /// touch them.
        /// </summary>
        public void ClearPythonScripts()
        {
            m_pythonScriptIdsToICustomObjects.Clear();
            m_customObjectsToPythonScripts.Clear();
        }

        /// <summary>
        /// Same result as GetAgxConstraint(cw.Subject).
        /// </summary>
        public agx.Constraint GetConstraint(ConstraintWrapper cw)
        {
            ICustomObject cObj = cw.Subject;
            agx.Constraint constraint = null;

            if (m_customObjectsToConstraints.TryGetValue(cObj, out constraint) == true)
            {
                return constraint;
            }
            return null;
        }

        public void AddGamepadManager(SimulationController controller, DynamicsObjects dos)
        {
            if (m_gamepadManager != null)
            {
                m_gamepadManager.AddManager(controller, dos);
            }
        }
        public void RemoveGamepadManager(SimulationController controller)
        {
            if (m_gamepadManager != null)
            {
                m_gamepadManager.RemoveManager(controller);
            }
        }

        /// <summary>
        /// Runs only while a run is active: logs the end, clears the flag, and removes the
        /// simulation from the view tabs. It stops nothing on the controller and leaves the tables
        /// filled, so lookups keep working until the next NewSimulation.
        /// </summary>
        public void EndSimulation()
        {
            if (m_simulationRunning)
            {
                Logger.BigBreak(SelsaTo.SimulationController.TryGetSimulationFromController(this.SimulationController), "Simulation ended", new object[] { });

                m_simulationRunning = false;

                SimulationViewWindowTabHandler.RemoveSimulation(this.Simulation);
            }
        }

        /// <summary>
        /// Starts recording with the journal configuration file, the target path and a "Recording"
        /// label, and sets incremental structure on the journal. The particle listener is then
        /// attached to the new journal. That attach happens even if recording failed. The failure
        /// is logged as a warning, and a message box is shown unless SelsaToPlugin.NoPopups is set.
        /// </summary>
        public void StartSimulation(string journalPath, bool enableIncrementalStructure)
        {
            Logger.Info(SelsaTo.SimulationController.TryGetSimulationFromController(this.SimulationController), "StartSimulation( journalPath: {0} )", new object[] { journalPath });

            bool v = m_simulationController.startRecording("JournalConfigurations/SpaceClaim.json", journalPath, "Recording");
            m_simulationController.getJournal().setEnableIncrementalStructure(enableIncrementalStructure);
            SimulationAddEventListener simulationAddEventListener = SimulationAddEventListener.getListener(this.Simulation);
            simulationAddEventListener?.journalAttachedCallback(m_simulation, m_simulation.getJournal());

            if (!v)
            {
                string text = string.Format(SelsaTo.Properties.Resources.CriticalExceptionMessage, string.Format(SelsaTo.Properties.Resources.CouldNotSaveJournalWarningMessage, journalPath));
                Logger.Warning(SelsaTo.SimulationController.TryGetSimulationFromController(this.SimulationController), "Error while opening a journal to journal path: '" + journalPath + "'", new object[] { });
                if (!SelsaToPlugin.NoPopups)
                {
                    MessageBox.Show(text, "Caught exception", MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Ends playback, then re-reads the simulation from the controller and re-attaches the
        /// particle-add listener and the contact-measurement listener to its journal. Either
        /// listener is skipped when the simulation has none.
        /// </summary>
        public void EndPlayback(bool dirty)
        {
            Logger.Spam(SelsaTo.SimulationController.TryGetSimulationFromController(this.SimulationController), "EndPlayback( dirty: {0} )", new object[] { dirty });

            m_simulationController.endPlayback(dirty);
            m_simulation = m_simulationController.getSimulation();
            SimulationAddEventListener simulationAddEventListener = SimulationAddEventListener.getListener(Simulation);
            simulationAddEventListener?.journalAttachedCallback(Simulation, Simulation.getJournal());

            ContactMeasurement contactMeasurement = ContactMeasurement.getListener(Simulation);
            contactMeasurement?.journalAttachedCallback(Simulation, Simulation.getJournal());
        }

        /// <summary>
        /// Returns null when no series was buffered for this axis index in the current run.
        /// </summary>
        public DataSeries GetDataSeries(IPlotAxis plotAxis)
        {
            if (m_bufferedDataSeries.ContainsKey(plotAxis.Index))
            {
                return m_bufferedDataSeries[plotAxis.Index];
            }
            return null;
        }

        /// <summary>
        /// A second series for the same axis index replaces the first.
        /// </summary>
        public void AddDataSeries(IPlotAxis plotAxis, DataSeries dataSeries)
        {
            m_bufferedDataSeries[plotAxis.Index] = dataSeries;
        }

        /// <summary>
        /// Saves the points of every live curve into the store and writes the store to the journal
        /// session, even if nothing changed. Curves whose value is null are skipped. Missing
        /// entries are created with empty lists. Does nothing if the curve map is null.
        /// </summary>
        public void StoreOldCurves()
        {
            if (m_curveIdToCurve != null)
            {
                CurvesStorage curvesStorage = ReadStorage();
                foreach (KeyValuePair<string, agxPlot.Curve> keyValuePair in m_curveIdToCurve)
                {
                    if (keyValuePair.Value != null)
                    {
                        List<double> list = keyValuePair.Value.getDataSeriesX().getAllValues().ToList<double>();
                        List<double> list2 = keyValuePair.Value.getDataSeriesY().getAllValues().ToList<double>();
                        // Trims the longer series to the shorter one's length so saved X and Y
                        // always pair up. Example: 10 X values and 8 Y values are saved as 8
                        // pairs.
                        if (list.Count < list2.Count)
                        {
                            list2.RemoveRange(list.Count, list2.Count - list.Count);
                        }
                        else if (list2.Count < list.Count)
                        {
                            list.RemoveRange(list2.Count, list.Count - list2.Count);
                        }
                        CurveStorage curveStorage;
                        if (curvesStorage.Curves.ContainsKey(keyValuePair.Key))
                        {
                            curveStorage = curvesStorage.Curves[keyValuePair.Key];
                        }
                        else
                        {
                            curveStorage = new CurveStorage();
                            curveStorage.xValues = new List<double>();
                            curveStorage.yValues = new List<double>();
                            curvesStorage.Curves.Add(keyValuePair.Key, curveStorage);
                        }
                        // Stored data is replaced whenever the lengths or any values differ, so
                        // the store always holds the latest run.
                        if (!curveStorage.xValues.SequenceEqual(list) || !curveStorage.yValues.SequenceEqual(list2))
                        {
                            curveStorage.xValues = list;
                            curveStorage.yValues = list2;
                        }
                    }
                }
                WriteStorage(curvesStorage);
            }
        }

        /// <summary>
        /// Loads the store only once per instance. On that first call the controller, its journal
        /// and its current session must exist, because none is null-checked here. An empty
        /// extra-data string produces an empty store with a non-null Curves map.
        /// </summary>
        private CurvesStorage ReadStorage()
        {
            if (m_storage == null)
            {
                string text = m_simulationController.getJournal().getCurrentSession().retrieveExtraDataAsJSon("SelsaToStoredCurves");
                if (text != "")
                {
                    // The JSON text is turned into UTF-8 bytes so DataContractJsonSerializer can
                    // read it from a stream.
                    MemoryStream memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(text));
                    DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(SimulationData.CurvesStorage));
                    memoryStream.Position = 0L;
                    SimulationData.CurvesStorage curvesStorage = (CurvesStorage)dataContractJsonSerializer.ReadObject(memoryStream);
                    m_storage = curvesStorage;
                }
                else
                {
                    m_storage = new CurvesStorage();
                    m_storage.Curves = new Dictionary<string, CurveStorage>();
                }
            }
            return m_storage;
        }

        /// <summary>
        /// Serializes toWrite to JSON and reads the text back from the same stream. The text is
        /// recorded under the key ReadStorage reads from. If the controller, journal or session is
        /// missing, the data is silently not recorded.
        /// </summary>
        private void WriteStorage(CurvesStorage toWrite)
        {
            MemoryStream memoryStream = new MemoryStream();
            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(CurvesStorage));
            dataContractJsonSerializer.WriteObject(memoryStream, toWrite);
            memoryStream.Position = 0L;
            string value = new StreamReader(memoryStream).ReadToEnd();
            if (m_simulationController != null && m_simulationController.getJournal() != null && m_simulationController.getJournal().getCurrentSession() != null)
            {
                m_simulationController.getJournal().getCurrentSession().recordExtraDataAsJSon("SelsaToStoredCurves", value);
            }
        }

        /// <summary>
        /// Like the other emitter and sensor tables, this needs a prior NewSimulation, and a second
        /// emitter for the same cObj replaces the first.
        /// </summary>
        public void AddEmitter(ICustomObject cObj, agx.Emitter emitter)
        {
            m_customObjectsToEmitters[cObj] = emitter;
        }

        /// <summary>
        /// Looks up through the wrapper's Subject. Returns null if no emitter was registered for
        /// it.
        /// </summary>
        public agx.Emitter GetEmitter(EmitterWrapper emitter)
        {
            ICustomObject cObj = emitter.Subject;
            agx.Emitter value = null;
            if (m_customObjectsToEmitters.TryGetValue(cObj, out value))
            {
                return value;
            }
            return null;
        }

        public void AddSensor(ICustomObject cObj, agxControl.MeasurementSensor sensor)
        {
            m_customObjectsToSensors[cObj] = sensor;
        }

        public agxControl.MeasurementSensor GetSensor(SensorWrapper sensor)
        {
            ICustomObject cObj = sensor.Subject;
            agxControl.MeasurementSensor value = null;
            if (m_customObjectsToSensors.TryGetValue(cObj, out value))
            {
                return value;
            }
            return null;
        }

        public agx.Emitter.DistributionTable GetBodyDistribution(BodyDistributionWrapper dist)
        {
            ICustomObject cObj = dist.Subject;
            agx.Emitter.DistributionTable value = null;
            if (m_customObjectsToBodyDistributions.TryGetValue(cObj, out value))
            {
                return value;
            }
            return null;
        }

        public void AddParticleSystem(ICustomObject cObj, agx.ParticleSystem ps)
        {
            m_customObjectsToParticleSystems[cObj] = ps;
        }

        /// <summary>
        /// Asks for the listener of the current Simulation on every call, so after EndPlayback it
        /// returns the new simulation's listener.
        /// </summary>
        public SimulationAddEventListener GetParticleListener()
        {
            return SimulationAddEventListener.getListener(Simulation);
        }

        /// <summary>
        /// Looked up on the current Simulation on every call, like GetParticleListener.
        /// </summary>
        public ContactMeasurement GetContactMeasurementListener()
        {
            return ContactMeasurement.getListener(Simulation);
        }

        /// <summary>
        /// Looked up on the current Simulation on every call.
        /// </summary>
        public RigidBodyColorState GetRigidBodyColorStates()
        {
            return RigidBodyColorState.find(Simulation);
        }

        public agx.ParticleSystem GetParticleSystem(ParticleSystemWrapper pswrapper)
        {
            ICustomObject cObj = pswrapper.Subject;
            agx.ParticleSystem value = null;
            if (m_customObjectsToParticleSystems.TryGetValue(cObj, out value))
            {
                return value;
            }
            return null;
        }

        public MeshBuffer MeshBuffer
        {
            get { return m_meshes; }
        }

        public TemplateData TemplateData
        {
            get { return m_templateData; }
        }

        public agxSDK.SimulationController SimulationController
        {
            get { return m_simulationController; }
        }

        /// <summary>
        /// Null before the first NewSimulation or EndPlayback, and after Clear.
        /// </summary>
        public agxSDK.Simulation Simulation
        {
            get { return m_simulation; }
        }

        public agxPlot.System PlotSystem
        {
            get { return m_plotSystem; }
        }

        public ContactForceReader ContactForces
        {
            get { return m_contactForces; }
        }

        public GranularContactForceReader GranularContactForces
        {
            get { return m_granularContactForces; }
        }

        /// <summary>
        /// True from NewSimulation until EndSimulation.
        /// </summary>
        public bool HasActiveSimulation
        {
            get { return m_simulationRunning; }
        }

        public Dictionary<CustomObject, UpdateState> OldUpdateStates
        {
            get { return m_oldUpdateStates; }
        }

        public Dictionary<CustomObject, UpdateState> OldGroupUpdateStates
        {
            get { return m_oldGroupUpdateStates; }
        }

        public Dictionary<Component, UpdateState> OldComponentUpdateStates
        {
            get { return m_oldComponentUpdateStates; }
        }

        public Dictionary<Component, ICollection<DesignBodyMesh>> OldSolidsInComponents
        {
            get { return m_oldSolidsInComponents; }
        }

        public Dictionary<string, double> OldDensities
        {
            get { return m_oldDensities; }
        }

        /// <summary>
        /// Returns the live table itself, so edits through this property change later
        /// GetAgxGeometry results. It is replaced, not cleared, by NewSimulation.
        /// </summary>
        public Dictionary<ICustomObject, agxCollide.Geometry> CustomObjectToGeometries
        {
            get { return m_dynamicsObjectsToGeometries; }
        }

        /// <summary>
        /// Returns the live table itself, so edits through this property change later
        /// GetAgxPythonScript results.
        /// </summary>
        public Dictionary<ICustomObject, agxPython.ReactiveScript> CustomObjectToPythonScript
        {
            get { return m_customObjectsToPythonScripts; }
        }

        /// <summary>
        /// Set by RefreshPlotWindow when it installs a new web plot output.
        /// </summary>
        public WebPlot WebPlot
        {
            get { return m_output; }
            set { m_output = value; }
        }
    }

}
