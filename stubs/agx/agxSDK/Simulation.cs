// Stands in for the physics engine's .NET bindings (agxSDK): the simulation, holding bodies,
// geometries, constraints, materials, emitters, particle systems, sensors, actions and listeners. A
// step advances the time and moves bodies and particles by their velocity; no collision detection,
// no solver.
namespace agxSDK
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using agx;

    /// <summary>Solver settings; kept only, there is no solver.</summary>
    public class Solver
    {
        private readonly Dictionary<string, object> m_settings = new Dictionary<string, object>();

        public void setNumRestingIterations(ulong n) { m_settings["resting"] = n; }

        public void setNumImpactIterations(ulong n) { m_settings["impact"] = n; }

        public void setNumPPGSRestingIterations(ulong n) { m_settings["ppgs"] = n; }

        public void setUseParallelPgs(bool use) { m_settings["parallel"] = use; }

        /// <summary>
        /// The device argument is dropped in this stub and only the on/off flag is stored, unlike
        /// the engine, which uses the device argument to choose the GPU.
        /// </summary>
        public void setUseGpu(bool use, int device) { m_settings["gpu"] = use; }

        public void setUse32bitGranularBodySolver(bool use) { m_settings["32bit"] = use; }

        public void setEnableComplexImpactStage(bool enable) { m_settings["complexImpact"] = enable; }

        public void setImpactSpeedThreshold(double threshold) { m_settings["impactSpeed"] = threshold; }

        public void setUseGranularWarmStarting(bool use) { m_settings["warmStarting"] = use; }
    }

    /// <summary>Debug rendering settings; kept only, nothing is drawn.</summary>
    public class RenderManager
    {
        private int m_flags;
        private float m_scale = 1;

        public void enableFlags(int flags) { m_flags |= flags; }

        public void setScaleFactor(float scale) { m_scale = scale; }
    }

    /// <summary>Something that is told about the simulation (added to it, stepped with it).</summary>
    public class EventListener : Referenced
    {
        internal virtual void AddedTo(Simulation simulation) { }
    }

    public class Simulation : Referenced
    {
        /// <summary>The content of a simulation, shared by every wrapper of it.</summary>
        internal class Content
        {
            public readonly List<RigidBody> Bodies = new List<RigidBody>();
            public readonly List<agxCollide.Geometry> Geometries = new List<agxCollide.Geometry>();
            public readonly List<Constraint> Constraints = new List<Constraint>();
            public readonly List<ObserverFrame> ObserverFrames = new List<ObserverFrame>();
            public readonly List<Emitter> Emitters = new List<Emitter>();
            public readonly List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();
            public readonly List<agxControl.MeasurementSensor> Sensors = new List<agxControl.MeasurementSensor>();
            public readonly List<agxControl.Action> Actions = new List<agxControl.Action>();
            public readonly List<object> Others = new List<object>();
            public readonly MaterialManager Materials = new MaterialManager();
            public readonly agxCollide.Space Space = new agxCollide.Space();
            public readonly Solver Solver = new Solver();
            public readonly RenderManager RenderManager = new RenderManager();
            public readonly agxPlot.System Plot = new agxPlot.System();
            public readonly SimulationStatisticsListener Statistics = new SimulationStatisticsListener();
            public DynamicsSystem Dynamics;
            public Vec3 Gravity = new Vec3(0, 0, -9.80665);
            public double TimeStep = 1.0 / 60, Time;
            public int ActionTimeStamp;
            public Journal Journal;
            public SimulationAddEventListener AddListener;
            public ulong CreatedParticles;
            public readonly HashSet<RigidBody> Emitted = new HashSet<RigidBody>();
        }

        internal readonly Content C;

        public Simulation()
        {
            C = new Content();
            C.Dynamics = new DynamicsSystem(this);
        }

        /// <summary>A wrapper of the simulation the pointer names.</summary>
        public Simulation(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
        {
            Simulation s = Target as Simulation;
            C = s != null && !ReferenceEquals(s, this) ? s.C : new Content();
            if (C.Dynamics == null)
                C.Dynamics = new DynamicsSystem(this);
        }

        internal List<RigidBody> Bodies { get { return C.Bodies; } }

        internal List<Constraint> Constraints { get { return C.Constraints; } }

        internal SimulationAddEventListener AddListener { get { return C.AddListener; } }

        internal ulong CreatedParticles { get { return C.CreatedParticles; } set { C.CreatedParticles = value; } }

        internal IEnumerable<ParticleSystem> ParticleSystems { get { return C.ParticleSystems; } }

        internal HashSet<RigidBody> Emitted { get { return C.Emitted; } }

        public void add(RigidBody body)
        {
            if (!C.Bodies.Contains(body))
                C.Bodies.Add(body);
            foreach (agxCollide.Geometry g in body.S.Geometries)
                add(g);
        }

        public void add(agxCollide.Geometry geometry)
        {
            if (!C.Geometries.Contains(geometry))
                C.Geometries.Add(geometry);
        }

        public void add(Constraint constraint)
        {
            if (!C.Constraints.Contains(constraint))
                C.Constraints.Add(constraint);
        }

        public void add(ObserverFrame frame)
        {
            if (!C.ObserverFrames.Contains(frame))
                C.ObserverFrames.Add(frame);
        }

        public void add(Emitter emitter, bool addToSimulation) { C.Emitters.Add(emitter); }

        public void add(ParticleSystem system) { C.ParticleSystems.Add(system); }

        /// <summary>
        /// The priority is ignored here, so sensors are stepped in the order they were added,
        /// unlike the engine, where the priority sets their order.
        /// </summary>
        public void add(agxControl.MeasurementSensor sensor, int priority) { C.Sensors.Add(sensor); }

        public void add(agxControl.Action action) { C.Actions.Add(action); }

        public void remove(agxControl.Action action) { C.Actions.Remove(action); }

        public void add(EventListener listener)
        {
            C.Others.Add(listener);
            listener.AddedTo(this);
        }

        public void remove(EventListener listener) { C.Others.Remove(listener); }

        public void add(GranularImpactDataWriter writer) { C.Others.Add(writer); }

        public void add(agxModel.Deformable1D cable)
        {
            C.Others.Add(cable);
            foreach (RigidBody b in cable.Bodies)
                add(b);
        }

        public DynamicsSystem getDynamicsSystem() { return C.Dynamics; }

        public agxCollide.Space getSpace() { return C.Space; }

        public Solver getSolver() { return C.Solver; }

        public RenderManager getRenderManager() { return C.RenderManager; }

        public MaterialManager getMaterialManager() { return C.Materials; }

        public agxPlot.System getPlotSystem() { return C.Plot; }

        public Journal getJournal() { return C.Journal; }

        internal void SetJournal(Journal journal) { C.Journal = journal; }

        public SimulationStatisticsListener getSimulationStatisticsListener() { return C.Statistics; }

        public double getTimeStamp() { return C.Time; }

        internal void SetTime(double time) { C.Time = time; }

        public double getTimeStep() { return C.TimeStep; }

        public void setTimeStep(double dt) { C.TimeStep = dt; }

        public Vec3 getUniformGravity() { return new Vec3(C.Gravity); }

        public void setUniformGravity(Vec3 gravity) { C.Gravity = new Vec3(gravity); }

        public void setActionManagerTimeStamp(int stamp) { C.ActionTimeStamp = stamp; }

        /// <summary>Removes everything from the simulation.</summary>
        public void cleanup()
        {
            C.Bodies.Clear();
            C.Geometries.Clear();
            C.Constraints.Clear();
            C.ObserverFrames.Clear();
            C.Emitters.Clear();
            C.ParticleSystems.Clear();
            C.Sensors.Clear();
            C.Actions.Clear();
            C.Others.Clear();
            C.Time = 0;
        }

        /// <summary>The object of the simulation with the given uuid.</summary>
        internal object FindByUuid(Uuid uuid)
        {
            if (uuid == null)
                return null;
            object o = C.Bodies.FirstOrDefault(b => b.S.Uuid.Equals(uuid));
            o = o ?? C.Constraints.FirstOrDefault(c => c.getUuid().Equals(uuid));
            o = o ?? C.ObserverFrames.FirstOrDefault(f => f.getUuid().Equals(uuid));
            return o ?? C.Geometries.FirstOrDefault(g => g.getUuid().Equals(uuid));
        }

        /// <summary>
        /// One time step: timed actions, emitters, sensors, then bodies and particles move by their
        /// velocity (dynamic ones under gravity); the time advances and plots and statistics sample.
        /// </summary>
        internal void Step()
        {
            double dt = C.TimeStep;
            foreach (agxControl.Action a in C.Actions.ToList())
                a.M.Run(C.Time);
            foreach (Emitter e in C.Emitters.ToList())
                e.Step(dt, this);
            foreach (agxControl.MeasurementSensor s in C.Sensors.ToList())
                s.Step(this);
            foreach (RigidBody b in C.Bodies.ToList())
                b.Integrate(dt, C.Gravity);
            foreach (ParticleSystem p in C.ParticleSystems)
                p.Integrate(dt, C.Gravity);
            C.Time += dt;
            C.Plot.Sample(C.Time);
            C.Statistics.Update(this);
        }
    }

    /// <summary>One statistic: a value and where and when it was seen (ulong.MaxValue: no body or geometry).</summary>
    public class RealStatisticsListenerData
    {
        private readonly double m_value, m_time;
        private readonly ulong m_body1, m_geometry1;

        internal RealStatisticsListenerData(double value, double time, ulong body1, ulong geometry1)
        {
            m_value = value;
            m_time = time;
            m_body1 = body1;
            m_geometry1 = geometry1;
        }

        public double get() { return m_value; }

        public double getTime() { return m_time; }

        public ulong getBody1() { return m_body1; }

        public ulong getGeometry1() { return m_geometry1; }

        public ulong getGeometry2() { return ulong.MaxValue; }
    }

    /// <summary>Largest speeds seen over the run. No contacts, so the contact statistics stay zero.</summary>
    public class SimulationStatisticsListener
    {
        private RealStatisticsListenerData m_maxLinear = new RealStatisticsListenerData(0, 0, ulong.MaxValue, ulong.MaxValue), m_maxAngular = new RealStatisticsListenerData(0, 0, ulong.MaxValue, ulong.MaxValue);
        private readonly RealStatisticsListenerData m_none = new RealStatisticsListenerData(0, 0, ulong.MaxValue, ulong.MaxValue);
        private int m_numBodies, m_numConstraints, m_numShapes, m_numTriangles;

        internal void Update(Simulation simulation)
        {
            foreach (RigidBody b in simulation.Bodies)
            {
                double v = b.S.Velocity.length(), w = b.S.AngularVelocity.length();
                if (v > m_maxLinear.get())
                    m_maxLinear = new RealStatisticsListenerData(v, simulation.getTimeStamp(), b.getId(), ulong.MaxValue);
                if (w > m_maxAngular.get())
                    m_maxAngular = new RealStatisticsListenerData(w, simulation.getTimeStamp(), b.getId(), ulong.MaxValue);
            }
            m_numBodies = simulation.Bodies.Count;
            m_numConstraints = simulation.Constraints.Count;
            m_numShapes = simulation.Bodies.Sum(b => b.S.Geometries.Sum(g => g.getShapes().Count));
            m_numTriangles = simulation.Bodies.Sum(b => b.S.Geometries.Sum(g => g.NumTriangles()));
        }

        public RealStatisticsListenerData getMaxLinearSpeed() { return m_maxLinear; }

        public RealStatisticsListenerData getMaxAngularSpeed() { return m_maxAngular; }

        /// <summary>
        /// In this stub this returns the same record as the maximum linear speed, because no
        /// separate feature speed is tracked; the engine reports feature speed as its own
        /// statistic.
        /// </summary>
        public RealStatisticsListenerData getMaxFeatureSpeed() { return m_maxLinear; }

        /// <summary>
        /// This getter and the feature, contact speed and penetration getters below return one
        /// fixed zero record with no body or geometry, where the engine measures these values from
        /// each solved step.
        /// </summary>
        public RealStatisticsListenerData getMaxConstraintViolation() { return m_none; }

        public RealStatisticsListenerData getMaxContactSpeed() { return m_none; }

        public RealStatisticsListenerData getMaxContactSpeedFeatureRatio() { return m_none; }

        public RealStatisticsListenerData getMaxFeature() { return m_none; }

        public RealStatisticsListenerData getMinFeature() { return m_none; }

        public RealStatisticsListenerData getMaxPenetrationDepth() { return m_none; }

        public RealStatisticsListenerData getMinContactFeature() { return m_none; }

        public int getNumRigidBodies() { return m_numBodies; }

        public int getNumConstraints() { return m_numConstraints; }

        public int getNumContacts() { return 0; }

        public int getTotalNumContacts() { return 0; }

        public int getNumShapes() { return m_numShapes; }

        public int getNumTriangles() { return m_numTriangles; }
    }

    /// <summary>Counts created and active particles and blocks emission over the set maxima.</summary>
    public class SimulationAddEventListener : EventListener
    {
        private Simulation m_simulation;
        private int m_maxActive = int.MaxValue, m_maxEmitted = int.MaxValue;
        private bool m_blocked;

        public SimulationAddEventListener() { }

        internal override void AddedTo(Simulation simulation)
        {
            m_simulation = simulation;
            simulation.C.AddListener = this;
        }

        public static SimulationAddEventListener getListener(Simulation simulation) { return simulation == null ? null : simulation.C.AddListener; }

        public void setMaxNumberOfActiveNss(int max) { m_maxActive = max; }

        public void setMaxNumberOfEmittedNss(int max) { m_maxEmitted = max; }

        public ulong getNumberOfCreatedParticles() { return m_simulation == null ? 0 : m_simulation.CreatedParticles; }

        public ulong getNumberOfActiveParticles() { return m_simulation == null ? 0 : (ulong)m_simulation.ParticleSystems.Sum(p => p.Particles.Count); }

        public ulong getNumberOfCreatedNss() { return getNumberOfCreatedParticles(); }

        public ulong getNumberOfActiveNss() { return getNumberOfActiveParticles(); }

        public bool isGranularBlocked() { return m_blocked; }

        public void journalAttachedCallback(Simulation simulation, Journal journal) { }

        /// <summary>True (and remembered) once emitting one more particle would pass a maximum.</summary>
        internal bool Blocked(Simulation simulation)
        {
            if ((ulong)m_maxEmitted <= simulation.CreatedParticles || (ulong)m_maxActive <= getNumberOfActiveParticles())
                m_blocked = true;
            return m_blocked;
        }
    }

    public class CallbackWrapper_Real : Referenced
    {
        public virtual void callback(SimulationController controller, double value) { }
    }

    public class CallbackWrapper_String : Referenced
    {
        public virtual void callback(SimulationController controller, string message) { }
    }

    /// <summary>Drags a body by a point; kept only, there is no solver to pull with.</summary>
    public class PickHandler : EventListener
    {
        private RigidBody m_body;
        private Vec3 m_attachment = new Vec3(), m_mouse = new Vec3();

        public void attachBody(Vec3 worldPoint, RigidBody body)
        {
            m_body = body;
            m_attachment = new Vec3(worldPoint);
            m_mouse = new Vec3(worldPoint);
        }

        public void updateAttachment(Vec3 worldPoint) { m_mouse = new Vec3(worldPoint); }

        public Vec3 getWorldAttachmentPoint() { return new Vec3(m_attachment); }

        public Vec3 getCurrentWorldMousePoint() { return new Vec3(m_mouse); }
    }

    public class RealStdVector : ListVector<double>
    {
        public RealStdVector() { }
    }

    public class Vec3StdVector : ListVector<Vec3>
    {
        public Vec3StdVector() { }
    }
}
