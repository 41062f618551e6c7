// Stands in for the physics engine's .NET bindings: rigid bodies, their mass properties and property
// containers, observer frames and the dynamics system. Bodies keep what they are given; the
// simulation step moves them by their velocity.
namespace agx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Named values attached to an object.</summary>
    public class PropertyContainer
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void addPropertyString(string name, string value) { m_values[name] = value; }

        public void addPropertyBool(string name, bool value) { m_values[name] = value; }

        public bool hasPropertyString(string name) { return m_values.ContainsKey(name) && m_values[name] is string; }

        public string getPropertyString(string name)
        {
            object v;
            return m_values.TryGetValue(name, out v) ? v as string : null;
        }
    }

    public class BodyMassProperties
    {
        private readonly RigidBody.State m_body;

        internal BodyMassProperties(RigidBody.State body) { m_body = body; }

        public double getMass() { return m_body.UpdateMass().Mass; }

        public void setMass(double mass)
        {
            m_body.Mass = mass;
            m_body.AutoGenerateMask &= ~1u;
        }

        public uint getAutoGenerateMask() { return m_body.AutoGenerateMask; }

        public void setAutoGenerateMask(uint mask) { m_body.AutoGenerateMask = mask; }

        public void setInertiaTensor(SPDMatrix3x3 inertia)
        {
            m_body.Inertia = inertia;
            m_body.AutoGenerateMask &= ~4u;
        }
    }

    /// <summary>The centre of mass frame of a body, given by its offset in body coordinates.</summary>
    public class CmFrame
    {
        private readonly RigidBody.State m_body;

        internal CmFrame(RigidBody.State body) { m_body = body; }

        public Vec3 getLocalTranslate() { return new Vec3(m_body.CmOffset); }

        public void setLocalTranslate(Vec3 offset)
        {
            m_body.CmOffset = new Vec3(offset);
            m_body.AutoGenerateMask &= ~2u;
        }
    }

    public class RigidBody : Referenced
    {
        public enum MotionControl
        {
            STATIC = 1,
            KINEMATICS = 2,
            DYNAMICS = 3
        }

        private static int s_nextId;

        /// <summary>The state of a body, shared by every wrapper of it.</summary>
        internal class State
        {
            public uint Id = (uint)System.Threading.Interlocked.Increment(ref s_nextId);
            public string Name = "";
            public Uuid Uuid = Uuid.generate();
            public AffineMatrix4x4 Transform = new AffineMatrix4x4();
            public Vec3 Velocity = new Vec3();
            public Vec3 AngularVelocity = new Vec3();
            public float VelocityDamping, AngularVelocityDamping;
            public MotionControl Motion = MotionControl.DYNAMICS;
            public bool Enabled = true;
            public double Mass = 1;
            public SPDMatrix3x3 Inertia = new SPDMatrix3x3();
            public Vec3 CmOffset = new Vec3();
            public uint AutoGenerateMask = 7;
            public readonly List<agxCollide.Geometry> Geometries = new List<agxCollide.Geometry>();
            public readonly PropertyContainer Properties = new PropertyContainer();

            /// <summary>With mass generation on, the mass is density times the volume of the shapes.</summary>
            public State UpdateMass()
            {
                // Only the mass is regenerated here, and the centre-of-mass offset and inertia
                // keep their set values even with their bits set, whereas the real body also
                // generates those two from its geometries.
                if ((AutoGenerateMask & 1u) != 0 && Geometries.Count > 0)
                    Mass = Geometries.Sum(g => g.Mass());
                return this;
            }
        }

        internal State S;

        public RigidBody() { S = new State(); }

        public RigidBody(string name) : this() { S.Name = name; }

        /// <summary>A wrapper of the body the pointer names.</summary>
        public RigidBody(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
        {
            RigidBody b = Target as RigidBody;
            S = b != null && !ReferenceEquals(b, this) ? b.S : new State();
        }

        /// <summary>Wrappers handed out by pointer; each is pointed at its body with ReconfigurePooledObject.</summary>
        public class ObjectPool
        {
            public RigidBody GetItem() { return new RigidBody(IntPtr.Zero, false); }
        }

        public static ObjectPool GetObjectPool() { return new ObjectPool(); }

        public void ReconfigurePooledObject(IntPtr cPtr, bool cMemoryOwn)
        {
            ReconfigureSwigPointer(cPtr);
            swigCMemOwn = cMemoryOwn;
            RigidBody b = Target as RigidBody;
            if (b != null && !ReferenceEquals(b, this))
                S = b.S;
        }

        public uint getId() { return S.Id; }

        /// <summary>A number unique to the body (its id).</summary>
        public uint getIndex() { return S.Id; }

        public string getName() { return S.Name; }

        public void setName(string name) { S.Name = name; }

        public Uuid getUuid() { return new Uuid(S.Uuid); }

        public void setUuid(Uuid uuid) { S.Uuid = new Uuid(uuid); }

        public bool getEnable() { return S.Enabled; }

        public bool isEnabled() { return S.Enabled; }

        public void setEnable(bool enable) { S.Enabled = enable; }

        public MotionControl getMotionControl() { return S.Motion; }

        public void setMotionControl(MotionControl motion) { S.Motion = motion; }

        public AffineMatrix4x4 getTransform() { return new AffineMatrix4x4(S.Transform); }

        public void setTransform(AffineMatrix4x4 transform) { S.Transform = new AffineMatrix4x4(transform); }

        public Vec3 getPosition() { return S.Transform.getTranslate(); }

        public void setPosition(Vec3 position) { S.Transform.setTranslate(position); }

        public Quat getRotation() { return S.Transform.getRotate(); }

        public void setRotation(Quat rotation) { S.Transform = new AffineMatrix4x4(rotation, S.Transform.getTranslate()); }

        public Vec3 getVelocity() { return new Vec3(S.Velocity); }

        public void setVelocity(Vec3 velocity) { S.Velocity = new Vec3(velocity); }

        public Vec3 getAngularVelocity() { return new Vec3(S.AngularVelocity); }

        public void setAngularVelocity(Vec3 velocity) { S.AngularVelocity = new Vec3(velocity); }

        public void setVelocityDamping(float damping) { S.VelocityDamping = damping; }

        public void setAngularVelocityDamping(float damping) { S.AngularVelocityDamping = damping; }

        public AffineMatrix4x4 getCmTransform() { return AffineMatrix4x4.translate(S.CmOffset) * S.Transform; }

        public CmFrame getCmFrame() { return new CmFrame(S); }

        public BodyMassProperties getMassProperties() { return new BodyMassProperties(S); }

        public PropertyContainer getPropertyContainer() { return S.Properties; }

        /// <summary>
        /// Always true here, since every body state holds a container from the start; the real body
        /// reports true only once its container has been created.
        /// </summary>
        public bool hasPropertyContainer() { return true; }

        public void add(agxCollide.Geometry geometry, AffineMatrix4x4 localTransform)
        {
            geometry.Attach(this, localTransform);
            S.Geometries.Add(geometry);
        }

        public List<agxCollide.Geometry> getGeometries() { return new List<agxCollide.Geometry>(S.Geometries); }

        /// <summary>Moves the body by its velocities over dt (kinematic and dynamic bodies).</summary>
        internal void Integrate(double dt, Vec3 gravity)
        {
            // Only gravity and damping change the velocity here, so constraints and contacts,
            // which the real solver applies in each step, have no effect on the body.
            if (!S.Enabled || S.Motion == MotionControl.STATIC)
                return;
            if (S.Motion == MotionControl.DYNAMICS)
            {
                S.Velocity = S.Velocity + gravity * dt;
                if (S.VelocityDamping > 0)
                    S.Velocity = S.Velocity * Math.Max(0, 1 - S.VelocityDamping * dt);
                if (S.AngularVelocityDamping > 0)
                    S.AngularVelocity = S.AngularVelocity * Math.Max(0, 1 - S.AngularVelocityDamping * dt);
            }
            Vec3 position = S.Transform.getTranslate() + S.Velocity * dt;
            Quat rotation = S.Transform.getRotate();
            double w = S.AngularVelocity.length();
            if (w > 0)
                rotation = Quat.rotate(w * dt, S.AngularVelocity) * rotation;
            S.Transform = new AffineMatrix4x4(rotation, position);
        }
    }

    public class RigidBodyRef
    {
        private readonly RigidBody m_body;

        internal RigidBodyRef(RigidBody body) { m_body = body; }

        public RigidBody get() { return m_body; }

        public AffineMatrix4x4 getTransform() { return m_body.getTransform(); }

        public Vec3 getVelocity() { return m_body.getVelocity(); }

        public bool isEnabled() { return m_body.isEnabled(); }

        public bool hasPropertyContainer() { return m_body.hasPropertyContainer(); }

        public PropertyContainer getPropertyContainer() { return m_body.getPropertyContainer(); }
    }

    public class RigidBodyRefVector : ListVector<RigidBodyRef>
    {
        internal RigidBodyRefVector(IEnumerable<RigidBodyRef> items) : base(items) { }
    }

    /// <summary>A frame attached to a body (or to the world), used to observe positions and velocities.</summary>
    public class ObserverFrame : Referenced
    {
        private RigidBody m_body;
        private AffineMatrix4x4 m_local = new AffineMatrix4x4();
        private string m_name = "";
        private Uuid m_uuid = Uuid.generate();
        private bool m_enabled = true;

        public ObserverFrame() { }

        public ObserverFrame(RigidBody body) { m_body = body; }

        public void attachWithWorldTransform(RigidBody body, AffineMatrix4x4 worldTransform)
        {
            m_body = body;
            m_local = body == null ? new AffineMatrix4x4(worldTransform) : worldTransform * body.getTransform().inverse();
        }

        public void setLocalPosition(Vec3 position) { m_local.setTranslate(position); }

        public Frame getFrame() { return new Frame(getTransform()); }

        public AffineMatrix4x4 getTransform() { return m_body == null ? new AffineMatrix4x4(m_local) : m_local * m_body.getTransform(); }

        public Vec3 getPosition() { return getTransform().getTranslate(); }

        /// <summary>World velocity of the frame's origin.</summary>
        public Vec3 getVelocity()
        {
            if (m_body == null)
                return new Vec3();
            Vec3 r = getPosition() - m_body.getTransform().getTranslate();
            return m_body.getVelocity() + m_body.getAngularVelocity().cross(r);
        }

        public Vec3 getAngularVelocity() { return m_body == null ? new Vec3() : m_body.getAngularVelocity(); }

        public bool getEnable() { return m_enabled; }

        public void setEnable(bool enable) { m_enabled = enable; }

        public void setName(string name) { m_name = name; }

        public Uuid getUuid() { return new Uuid(m_uuid); }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        /// <summary>
        /// The quantity a relative function names ("getRelativeVelocity" ...) of another body or frame,
        /// relative to this frame, in world coordinates; null for an unknown function.
        /// </summary>
        internal Vec3 Relative(string function, object other)
        {
            string q = function.StartsWith("getRelative") ? function.Substring("getRelative".Length) : function;
            q = char.ToLowerInvariant(q[0]) + q.Substring(1);
            if (other == null || !CallPath.IsReadable(other, q + ".x"))
                return null;
            Vec3 theirs = CallPath.Get(other, q) as Vec3;
            Vec3 mine = CallPath.IsReadable(this, q + ".x") ? CallPath.Get(this, q) as Vec3 : null;
            return theirs == null ? null : (mine == null ? theirs : theirs - mine);
        }
    }

    public class DynamicsSystem
    {
        private readonly agxSDK.Simulation m_simulation;
        private bool m_warmstarting = true;

        internal DynamicsSystem(agxSDK.Simulation simulation) { m_simulation = simulation; }

        public void add(ObserverFrame frame) { m_simulation.add(frame); }

        public RigidBodyRefVector getRigidBodies() { return new RigidBodyRefVector(m_simulation.Bodies.Select(b => new RigidBodyRef(b))); }

        public List<RigidBody> getEnabledRigidBodies() { return m_simulation.Bodies.Where(b => b.isEnabled()).ToList(); }

        public List<Constraint> getConstraints() { return new List<Constraint>(m_simulation.Constraints); }

        /// <summary>
        /// Always empty here, since nothing collides in this stub; the real dynamics system returns
        /// the contacts found in the last step.
        /// </summary>
        public agxCollide.GeometryContactPtrVector getGeometryContacts() { return new agxCollide.GeometryContactPtrVector(); }

        public void setEnableContactWarmstarting(bool enable) { m_warmstarting = enable; }
    }

    /// <summary>An object of the bindings seen as something that can be stored.</summary>
    public class Serializable : Referenced
    {
        public Serializable(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
    }
}
