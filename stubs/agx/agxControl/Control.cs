// Stands in for the physics engine's .NET bindings (agxControl): timed actions on constraints,
// emitters and sensors, and measurement sensors that run their operations on the particles and
// bodies inside their geometry each step. Particle files are plain text ("p x y z r vx vy vz").
namespace agxControl
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using agx;

    public class Action : Referenced
    {
        /// <summary>Something to do once the simulation time reaches the action's time.</summary>
        internal class Model
        {
            public readonly double Time;
            public readonly global::System.Action Apply;
            public Func<bool> Valid;
            public bool Done;

            public Model(double time, global::System.Action apply)
            {
                Time = time;
                Apply = apply;
            }

            public void Run(double now)
            {
                if (Done || now < Time - 1e-9 || Apply == null)
                    return;
                Done = true;
                Apply();
            }
        }

        public Action(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }

        internal Model M { get { return (Model)Target; } }

        private static Action Make(double time, global::System.Action apply) { return new Action(Native.Keep(new Model(time, apply)), true); }

        public static Action enableLock(double t, Constraint1DOF c, bool v) { return Make(t, () => c.getLock1D().setEnable(v)); }
        public static Action enableLock(double t, Constraint2DOF c, Constraint2DOF.DOF d, bool v) { return Make(t, () => c.getLock1D(d).setEnable(v)); }
        public static Action enableMotor(double t, Constraint1DOF c, bool v) { return Make(t, () => c.getMotor1D().setEnable(v)); }
        public static Action enableMotor(double t, Constraint2DOF c, Constraint2DOF.DOF d, bool v) { return Make(t, () => c.getMotor1D(d).setEnable(v)); }
        public static Action enableRange(double t, Constraint1DOF c, bool v) { return Make(t, () => c.getRange1D().setEnable(v)); }
        public static Action enableRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, bool v) { return Make(t, () => c.getRange1D(d).setEnable(v)); }
        public static Action setLockCompliance(double t, Constraint1DOF c, double v) { return Make(t, () => c.getLock1D().setCompliance(v)); }
        public static Action setLockCompliance(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getLock1D(d).setCompliance(v)); }
        public static Action setLockDamping(double t, Constraint1DOF c, double v) { return Make(t, () => c.getLock1D().setDamping(v)); }
        public static Action setLockDamping(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getLock1D(d).setDamping(v)); }
        public static Action setLockMaxForceRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getLock1D().SetMaxForce(v)); }
        public static Action setLockMaxForceRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getLock1D(d).SetMaxForce(v)); }
        public static Action setLockMinForceRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getLock1D().SetMinForce(v)); }
        public static Action setLockMinForceRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getLock1D(d).SetMinForce(v)); }
        public static Action setLockPosition(double t, Constraint1DOF c, double v) { return Make(t, () => c.getLock1D().setPosition(v)); }
        public static Action setLockPosition(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getLock1D(d).setPosition(v)); }
        public static Action setLockPositionToCurrent(double t, Constraint1DOF c) { return Make(t, () => c.getLock1D().setPosition(c.getAngle())); }
        public static Action setLockPositionToCurrent(double t, Constraint2DOF c, Constraint2DOF.DOF d) { return Make(t, () => c.getLock1D(d).setPosition(c.getAngle(d))); }
        public static Action setMotorCompliance(double t, Constraint1DOF c, double v) { return Make(t, () => c.getMotor1D().setCompliance(v)); }
        public static Action setMotorCompliance(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getMotor1D(d).setCompliance(v)); }
        public static Action setMotorDamping(double t, Constraint1DOF c, double v) { return Make(t, () => c.getMotor1D().setDamping(v)); }
        public static Action setMotorDamping(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getMotor1D(d).setDamping(v)); }
        public static Action setMotorMaxForceRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getMotor1D().SetMaxForce(v)); }
        public static Action setMotorMaxForceRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getMotor1D(d).SetMaxForce(v)); }
        public static Action setMotorMinForceRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getMotor1D().SetMinForce(v)); }
        public static Action setMotorMinForceRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getMotor1D(d).SetMinForce(v)); }
        public static Action setMotorSpeed(double t, Constraint1DOF c, double v) { return Make(t, () => c.getMotor1D().setSpeed(v)); }
        public static Action setMotorSpeed(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getMotor1D(d).setSpeed(v)); }
        public static Action setRangeCompliance(double t, Constraint1DOF c, double v) { return Make(t, () => c.getRange1D().setCompliance(v)); }
        public static Action setRangeCompliance(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getRange1D(d).setCompliance(v)); }
        public static Action setRangeDamping(double t, Constraint1DOF c, double v) { return Make(t, () => c.getRange1D().setDamping(v)); }
        public static Action setRangeDamping(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getRange1D(d).setDamping(v)); }
        public static Action setRangeMaxForceRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getRange1D().SetMaxForce(v)); }
        public static Action setRangeMaxForceRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getRange1D(d).SetMaxForce(v)); }
        public static Action setRangeMinForceRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getRange1D().SetMinForce(v)); }
        public static Action setRangeMinForceRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getRange1D(d).SetMinForce(v)); }
        public static Action setRangeMaxRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getRange1D().SetMax(v)); }
        public static Action setRangeMaxRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getRange1D(d).SetMax(v)); }
        public static Action setRangeMinRange(double t, Constraint1DOF c, double v) { return Make(t, () => c.getRange1D().SetMin(v)); }
        public static Action setRangeMinRange(double t, Constraint2DOF c, Constraint2DOF.DOF d, double v) { return Make(t, () => c.getRange1D(d).SetMin(v)); }
        public static Action setEnableConstraint(double t, Constraint c, bool v) { return Make(t, () => c.setEnable(v)); }
        public static Action setEnableEmitter(double t, Emitter e, bool v) { return Make(t, () => e.setEnable(v)); }
        public static Action setEmitterQuantityFlowRate(double t, Emitter e, double v) { return Make(t, () => e.setRate(v)); }
        public static Action setEnableEventSensor(double t, MeasurementSensor s, bool v) { return Make(t, () => s.setEnable(v)); }
    }

    /// <summary>Something a sensor does, each step, to what is inside it.</summary>
    public class SensorOperation : Referenced
    {
        private readonly string m_name;
        private readonly Uuid m_uuid = Uuid.generate();

        protected SensorOperation(string name) { m_name = name; }

        public Uuid getUuid() { return new Uuid(m_uuid); }

        internal virtual void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies) { }

        internal static string F(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        /// <summary>Particle lines: position and velocity in the frame, and radius.</summary>
        internal static IEnumerable<string> Lines(IEnumerable<ParticleSystem.Particle> particles, Frame frame)
        {
            foreach (ParticleSystem.Particle p in particles)
            {
                Vec3 x = frame.transformPointToLocal(p.Position), v = frame.transformVectorToLocal(p.Velocity);
                yield return string.Join(" ", "p", F(x.x), F(x.y), F(x.z), F(p.Radius), F(v.x), F(v.y), F(v.z));
            }
        }

        /// <summary>Creates the particles of a particle file (the first frame of it) in the frame.</summary>
        internal static void Load(string path, Frame frame, Material material, agxSDK.Simulation simulation)
        {
            ParticleSystem system = simulation.ParticleSystems.FirstOrDefault();
            if (system == null || !File.Exists(path))
                return;
            bool seenFrame = false;
            foreach (string line in File.ReadLines(path))
            {
                string[] t = line.Split(' ');
                if (t[0] == "frame")
                {
                    if (seenFrame)
                        break;
                    seenFrame = true;
                }
                if (t[0] != "p" || t.Length < 8)
                    continue;
                double[] d = t.Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                system.Create(frame.transformPointToWorld(new Vec3(d[0], d[1], d[2])), frame.transformVectorToWorld(new Vec3(d[4], d[5], d[6])), d[3], material);
            }
        }
    }

    public class RemoveParticles : SensorOperation
    {
        public RemoveParticles(string name) : base(name) { }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            foreach (ParticleSystem s in simulation.ParticleSystems)
                s.Particles.RemoveAll(particles.Contains);
        }
    }

    public class RemoveRigidBody : SensorOperation
    {
        private readonly bool m_onlyEmitted;

        public RemoveRigidBody(string name, bool onlyEmitted) : base(name) { m_onlyEmitted = onlyEmitted; }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            foreach (RigidBody b in bodies)
                if (!m_onlyEmitted || simulation.Emitted.Contains(b))
                    simulation.Bodies.Remove(b);
        }
    }

    public class ColorParticles : SensorOperation
    {
        private readonly Vec3 m_color;
        private readonly bool m_blend;

        public ColorParticles(string name, Vec3 color, bool blend) : base(name)
        {
            m_color = new Vec3(color);
            m_blend = blend;
        }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            foreach (ParticleSystem.Particle p in particles)
            {
                float f = m_blend ? 0.5f : 1f;
                p.Color = new Vec4f(p.Color.x * (1 - f) + (float)m_color.x * f, p.Color.y * (1 - f) + (float)m_color.y * f, p.Color.z * (1 - f) + (float)m_color.z * f, p.Color.w);
            }
        }
    }

    public class SetVelocityOperation : SensorOperation
    {
        private readonly Vec3 m_velocity, m_angular;
        private readonly bool m_local;

        public SetVelocityOperation(string name, Vec3 velocity, Vec3 angularVelocity, bool localFrame) : base(name)
        {
            m_velocity = new Vec3(velocity);
            m_angular = new Vec3(angularVelocity);
            m_local = localFrame;
        }

        /// <summary>
        /// The angular velocity passed to the constructor is stored but never applied, and bodies
        /// inside the sensor keep their velocity. Only particle linear velocity is set in this
        /// stub, while the engine's operation also applies the angular velocity.
        /// </summary>
        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            Vec3 v = m_local && sensor.Geometry != null ? sensor.Geometry.getFrame().transformVectorToWorld(m_velocity) : m_velocity;
            foreach (ParticleSystem.Particle p in particles)
                p.Velocity = new Vec3(v);
        }
    }

    public class MakeParticleKinematicOperation : SensorOperation
    {
        public enum ParticleFreezeMode
        {
            FREEZE,
            UNFREEZE
        }

        private readonly ParticleFreezeMode m_mode;

        public MakeParticleKinematicOperation(string name, ParticleFreezeMode mode) : base(name) { m_mode = mode; }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            foreach (ParticleSystem.Particle p in particles)
            {
                p.Frozen = m_mode == ParticleFreezeMode.FREEZE;
                if (p.Frozen)
                    p.Velocity = new Vec3();
            }
        }
    }

    /// <summary>Resets the contact energy of particles. Without contacts they have none.</summary>
    public class ResetParticleContactEnergyOperation : SensorOperation
    {
        private readonly double m_value;

        /// <summary>
        /// Run is not overridden, so in this stub the operation leaves particles untouched each
        /// step and the value is only stored.
        /// </summary>
        public ResetParticleContactEnergyOperation(string name, double value) : base(name) { m_value = value; }
    }

    public class ReplaceParticleMaterialOperation : SensorOperation
    {
        private readonly string m_material;

        public ReplaceParticleMaterialOperation(string name, string materialName) : base(name) { m_material = materialName; }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            foreach (ParticleSystem.Particle p in particles)
                p.MaterialName = m_material;
        }
    }

    /// <summary>Moves the particles inside this sensor to the same place relative to the target sensor.</summary>
    public class TeleportToSensorOperation : SensorOperation
    {
        private readonly MeasurementSensor m_target;
        private readonly Frame m_from, m_to;

        /// <summary>
        /// timeDilation and keepVelocity are accepted but dropped here, so particles move at once
        /// and keep their velocity vector unrotated. The engine's operation takes both arguments
        /// into account.
        /// </summary>
        public TeleportToSensorOperation(string name, MeasurementSensor target, double timeDilation, bool keepVelocity, Frame from, Frame to) : base(name)
        {
            m_target = target;
            m_from = from;
            m_to = to;
        }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            if (m_target == null || m_from == null || m_to == null)
                return;
            foreach (ParticleSystem.Particle p in particles)
                p.Position = m_to.transformPointToWorld(m_from.transformPointToLocal(p.Position));
        }
    }

    /// <summary>Writes, every stride-th step, the particles inside the sensor to a file.</summary>
    public class ParticleContactDumper : SensorOperation
    {
        private readonly string m_path;
        private readonly uint m_stride;
        private uint m_count;

        /// <summary>
        /// The once flag is ignored, so writing repeats every stride-th step for as long as the
        /// sensor runs. The lines hold particle positions and velocities, not contact data.
        /// </summary>
        public ParticleContactDumper(string name, string path, uint stride, bool once) : base(name)
        {
            m_path = path;
            m_stride = Math.Max(1u, stride);
        }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            if (m_count++ % m_stride != 0)
                return;
            File.AppendAllLines(m_path, new[] { "frame " + F(simulation.getTimeStamp()) }.Concat(Lines(particles, new Frame())));
        }
    }

    /// <summary>Records, each step, the particles inside the sensor (relative to a frame) to a file.</summary>
    public class RecordParticleJournalOperation : SensorOperation
    {
        private readonly string m_path;
        private readonly Frame m_frame;
        private bool m_started;

        /// <summary>
        /// beginOnContact is ignored, so the file is cleared and recording starts the first time
        /// the sensor steps, whether or not anything is inside.
        /// </summary>
        public RecordParticleJournalOperation(string name, string path, bool beginOnContact, Frame frame) : base(name)
        {
            m_path = path;
            m_frame = frame ?? new Frame();
        }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            if (!m_started)
                File.WriteAllText(m_path, "");
            m_started = true;
            File.AppendAllLines(m_path, new[] { "frame " + F(simulation.getTimeStamp()) }.Concat(Lines(particles, m_frame)));
        }
    }

    /// <summary>Writes, once the time has come, the particles inside the sensor (relative to a frame) to a file.</summary>
    public class WriteParticleDataToAGXOperation : SensorOperation
    {
        private readonly string m_path;
        private readonly double m_time;
        private readonly Frame m_frame;
        private bool m_done;

        public WriteParticleDataToAGXOperation(string name, string path, double time, Frame frame) : base(name)
        {
            m_path = path;
            m_time = time;
            m_frame = frame ?? new Frame();
        }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            if (m_done || simulation.getTimeStamp() < m_time - 1e-9)
                return;
            m_done = true;
            File.WriteAllLines(m_path, Lines(particles, m_frame));
        }
    }

    /// <summary>Creates, once the time has come, the particles of a recorded particle file in the frame.</summary>
    public class LoadParticleJournalOperation : SensorOperation
    {
        private readonly string m_path;
        private readonly double m_time;
        private readonly Material m_material;
        private readonly Frame m_frame;
        private bool m_done;

        public LoadParticleJournalOperation(string name, string path, double time, Material material, Frame frame) : base(name)
        {
            m_path = path;
            m_time = time;
            m_material = material;
            m_frame = frame ?? new Frame();
        }

        internal override void Run(MeasurementSensor sensor, agxSDK.Simulation simulation, List<ParticleSystem.Particle> particles, List<RigidBody> bodies)
        {
            if (m_done || simulation.getTimeStamp() < m_time - 1e-9)
                return;
            m_done = true;
            Load(m_path, m_frame, m_material, simulation);
        }
    }

    /// <summary>Creates, once the time has come, the particles of a particle data file in the frame.</summary>
    public class LoadParticleAGXFileOperation : LoadParticleJournalOperation
    {
        public LoadParticleAGXFileOperation(string name, string path, double time, Material material, Frame frame) : base(name, path, time, material, frame) { }
    }

    /// <summary>A sensor geometry: each step it finds the particles and bodies inside it and runs its operations.</summary>
    public class MeasurementSensor : Referenced
    {
        public enum MeasurementState
        {
            ACTIVE
        }

        private readonly int m_priority;
        private readonly List<SensorOperation> m_operations = new List<SensorOperation>();
        private string m_name = "";
        private Uuid m_uuid = Uuid.generate();
        private bool m_enable = true, m_blocker, m_filter;
        private int m_triggerFlag;
        private double m_samplingTime, m_periodTime;
        private MeasurementState m_state;
        internal agxCollide.Geometry Geometry;

        public MeasurementSensor(int priority) { m_priority = priority; }

        public void setEnable(bool enable) { m_enable = enable; }

        public void setName(string name) { m_name = name; }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public void setEnableBlocker(bool blocker) { m_blocker = blocker; }

        public void setTriggerFlag(int flag) { m_triggerFlag = flag; }

        public void setMeasurementState(MeasurementState state) { m_state = state; }

        public void setGeometry(agxCollide.Geometry geometry) { Geometry = geometry; }

        public void setEnableDataFilter(bool enable) { m_filter = enable; }

        public void setFilterSamplingTime(double time) { m_samplingTime = time; }

        public void setFilterPeriodTime(double time) { m_periodTime = time; }

        public void addSensorEvent(SensorOperation operation) { m_operations.Add(operation); }

        public SensorOperation getSensorEvent(Uuid uuid) { return m_operations.FirstOrDefault(o => o.getUuid().Equals(uuid)); }

        public void removeSensorEvent(SensorOperation operation) { m_operations.Remove(operation); }

        /// <summary>
        /// Containment is tested against the axis-aligned box from LocalBounds in the geometry's
        /// own frame, not against the shape itself. For a sphere, points in the box corners count
        /// as inside. The engine instead detects what the sensor geometry touches through collision
        /// detection.
        /// </summary>
        private bool Inside(Vec3 world)
        {
            Vec3 lo, hi;
            Geometry.LocalBounds(out lo, out hi);
            Vec3 p = Geometry.getFrame().transformPointToLocal(world);
            return p.x >= lo.x && p.y >= lo.y && p.z >= lo.z && p.x <= hi.x && p.y <= hi.y && p.z <= hi.z;
        }

        /// <summary>
        /// The priority, blocker flag, trigger flag, measurement state and data filter settings are
        /// stored by the setters but not consulted here, so every enabled sensor with a geometry
        /// runs all its operations each step.
        /// </summary>
        internal void Step(agxSDK.Simulation simulation)
        {
            if (!m_enable || Geometry == null)
                return;
            List<ParticleSystem.Particle> particles = simulation.ParticleSystems.SelectMany(s => s.Particles).Where(p => Inside(p.Position)).ToList();
            List<RigidBody> bodies = simulation.Bodies.Where(b => b.isEnabled() && Inside(b.getPosition())).ToList();
            foreach (SensorOperation o in m_operations.ToList())
                o.Run(this, simulation, particles, bodies);
        }
    }
}
