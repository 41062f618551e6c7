// Stands in for the physics engine's .NET bindings: constraints between bodies and their controllers.
// No solver: a constraint keeps its frames and parameters and measures its angle from the bodies;
// controllers keep their settings and report no force.
namespace agx
{
    using System;
    using System.Collections.Generic;

    /// <summary>A frame on one body of a constraint, in body coordinates.</summary>
    public class AttachmentFrame
    {
        private readonly RigidBody m_body;
        private Frame m_frame;

        internal AttachmentFrame(RigidBody body, Frame frame)
        {
            m_body = body;
            m_frame = new Frame(frame.getMatrix());
        }

        public Frame getFrame() { return m_frame; }

        public void setFrame(Frame frame) { m_frame = new Frame(frame.getMatrix()); }

        public RigidBody getRigidBody() { return m_body; }

        /// <summary>The frame in world coordinates.</summary>
        internal AffineMatrix4x4 World()
        {
            return m_body == null ? m_frame.getMatrix() : m_frame.getMatrix() * m_body.getTransform();
        }
    }

    /// <summary>An angle (or position) of a constraint; a rotational one counts whole turns.</summary>
    public class RotationalAngle
    {
        private long m_winding;

        public static RotationalAngle safeCast(RotationalAngle angle) { return angle; }

        public long getWindingNumber() { return m_winding; }

        public void setWindingNumber(long winding) { m_winding = winding; }
    }

    public class AttachmentFramePair
    {
        private readonly RotationalAngle[] m_angles = { new RotationalAngle(), new RotationalAngle() };

        public RotationalAngle getAngle(int i) { return m_angles[i]; }
    }

    /// <summary>Settings of an elementary constraint (lock, range, motor). No solver, so no force.</summary>
    public class ControllerSettings
    {
        private bool m_enable;
        private double m_compliance = 1e-8, m_damping = 0.1;
        private double m_forceMin = double.NegativeInfinity, m_forceMax = double.PositiveInfinity;

        public bool getEnable() { return m_enable; }

        public void setEnable(bool enable) { m_enable = enable; }

        public double getCompliance() { return m_compliance; }

        public void setCompliance(double compliance) { m_compliance = compliance; }

        public double getDamping() { return m_damping; }

        public void setDamping(double damping) { m_damping = damping; }

        public void setForceRange(double min, double max)
        {
            m_forceMin = min;
            m_forceMax = max;
        }

        /// <summary>
        /// Always 0, whatever the enable flag and force range say; in AGX this reports the force
        /// the solver applied for this controller on the last step.
        /// </summary>
        public double getCurrentForce() { return 0; }

        internal void SetMinForce(double min) { m_forceMin = min; }

        internal void SetMaxForce(double max) { m_forceMax = max; }
    }

    public class LockSettings : ControllerSettings
    {
        private double m_position;

        public double getPosition() { return m_position; }

        public void setPosition(double position) { m_position = position; }
    }

    public class RangeSettings : ControllerSettings
    {
        private double m_min = double.NegativeInfinity, m_max = double.PositiveInfinity;

        public void setRange(double min, double max)
        {
            m_min = min;
            m_max = max;
        }

        public RangeReal getRange() { return new RangeReal(m_min, m_max); }

        internal void SetMin(double min) { m_min = min; }

        internal void SetMax(double max) { m_max = max; }
    }

    public class TargetSpeedController : ControllerSettings
    {
        private double m_speed;
        private bool m_lockedAtZero;

        public double getSpeed() { return m_speed; }

        public void setSpeed(double speed) { m_speed = speed; }

        /// <summary>
        /// The flag is only stored and nothing reads it; in AGX a motor locked at zero speed holds
        /// its position when its target speed is zero.
        /// </summary>
        public void setLockedAtZeroSpeed(bool locked) { m_lockedAtZero = locked; }
    }

    public class FrictionSettings : ControllerSettings
    {
        private double m_coefficient;
        private RangeReal m_staticRange = new RangeReal(0, 0);
        private bool m_nonLinear;

        /// <summary>
        /// The coefficient, the static range and the non-linear flag are only stored, with no
        /// getters, so friction never acts here, unlike AGX, where the solver applies it to the
        /// free degree of freedom.
        /// </summary>
        public void setFrictionCoefficient(double coefficient) { m_coefficient = coefficient; }

        public void setMinimumStaticFrictionForceRange(RangeReal range) { m_staticRange = range; }

        public void setEnableNonLinearDirectSolveUpdate(bool enable) { m_nonLinear = enable; }
    }

    /// <summary>The controllers of one degree of freedom.</summary>
    internal class DofControllers
    {
        public readonly LockSettings Lock = new LockSettings();
        public readonly RangeSettings Range = new RangeSettings();
        public readonly TargetSpeedController Motor = new TargetSpeedController();
        public readonly FrictionSettings Friction = new FrictionSettings();
    }

    public class Constraint : Referenced
    {
        public enum SolveType
        {
            DIRECT = 1,
            DIRECT_AND_ITERATIVE = 3,
            LINEARIZED = 4
        }

        public enum TranslationalIndex
        {
            X = 0,
            Y = 1,
            Z = 2
        }

        public enum RotationalIndex
        {
            ROTATION_1 = 3,
            ROTATION_2 = 4,
            ROTATION_3 = 5
        }

        private static int s_nextId;
        private readonly uint m_id = (uint)System.Threading.Interlocked.Increment(ref s_nextId);
        private readonly AttachmentFrame[] m_attachments;
        private readonly Dictionary<long, double> m_compliance = new Dictionary<long, double>();
        private readonly Dictionary<long, double> m_damping = new Dictionary<long, double>();
        private readonly PropertyContainer m_properties = new PropertyContainer();
        private string m_name = "";
        private Uuid m_uuid = Uuid.generate();
        private bool m_enable = true, m_computeForces, m_linearization;
        private SolveType m_solveType = SolveType.DIRECT;

        protected Constraint(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2)
        {
            m_attachments = new[] { new AttachmentFrame(rb1, f1 ?? new Frame()), new AttachmentFrame(rb2, f2 ?? new Frame()) };
        }

        public uint getEntityId() { return m_id; }

        public ulong getNumBodies() { return m_attachments[1].getRigidBody() == null ? 1ul : 2ul; }

        public RigidBody getBodyAt(int i) { return m_attachments[i].getRigidBody(); }

        public AttachmentFrame getAttachment(int i) { return m_attachments[i]; }

        public PropertyContainer getPropertyContainer() { return m_properties; }

        public string getName() { return m_name; }

        public void setName(string name) { m_name = name; }

        public Uuid getUuid() { return new Uuid(m_uuid); }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public bool getEnable() { return m_enable; }

        public void setEnable(bool enable) { m_enable = enable; }

        /// <summary>
        /// Only stored: getLastForce still gives zero vectors when this is true, whereas in AGX
        /// enabling it makes the solver keep the constraint's last force.
        /// </summary>
        public void setEnableComputeForces(bool enable) { m_computeForces = enable; }

        public void setEnableLinearization(bool enable) { m_linearization = enable; }

        /// <summary>
        /// The solve type is only stored and read by nothing; in AGX it decides whether the
        /// constraint goes to the direct solver, the iterative one or both.
        /// </summary>
        public void setSolveType(SolveType solveType) { m_solveType = solveType; }

        /// <summary>
        /// Compliance and damping are kept per index but read by nothing here, so they change no
        /// motion, unlike AGX, where they soften the constraint's rows in the solver.
        /// </summary>
        public void setCompliance(double compliance, long index) { m_compliance[index] = compliance; }

        public void setDamping(double damping, uint index) { m_damping[index] = damping; }

        public void setDamping(double damping)
        {
            for (long i = 0; i < 6; i++)
                m_damping[i] = damping;
        }

        /// <summary>Force and torque on a body from this constraint; no solver, so none.</summary>
        public void getLastForce(ulong bodyIndex, ref Vec3 force, ref Vec3 torque)
        {
            force = new Vec3();
            torque = new Vec3();
        }

        /// <summary>Relative transform of attachment 2 in the frame of attachment 1.</summary>
        internal AffineMatrix4x4 Relative()
        {
            return m_attachments[1].World() * m_attachments[0].World().inverse();
        }

        /// <summary>Rotation of the relative transform about the z axis of attachment 1.</summary>
        internal double RelativeAngle()
        {
            AffineMatrix4x4 r = Relative();
            return Math.Atan2(r.e01, r.e00);
        }

        /// <summary>Slide along the z axis of attachment 1.</summary>
        internal double RelativeSlide()
        {
            return Relative().e32;
        }
    }

    public class Constraint1DOF : Constraint
    {
        private readonly DofControllers m_dof = new DofControllers();
        private readonly AttachmentFramePair m_pair = new AttachmentFramePair();

        protected Constraint1DOF(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }

        /// <summary>The position of the free degree of freedom (angle or slide).</summary>
        public virtual double getAngle() { return RelativeAngle(); }

        public AttachmentFramePair getAttachmentPair() { return m_pair; }

        public LockSettings getLock1D() { return m_dof.Lock; }

        public RangeSettings getRange1D() { return m_dof.Range; }

        public TargetSpeedController getMotor1D() { return m_dof.Motor; }

        public FrictionSettings getFrictionController() { return m_dof.Friction; }
    }

    public class Constraint2DOF : Constraint
    {
        public enum DOF
        {
            FIRST = 0,
            SECOND = 1
        }

        public enum FreeDOF
        {
            TRANSLATIONAL_1 = 0,
            TRANSLATIONAL_2 = 1,
            ROTATIONAL_1 = 3,
            ROTATIONAL_2 = 4
        }

        private readonly DofControllers[] m_dofs = { new DofControllers(), new DofControllers() };
        private readonly AttachmentFramePair m_pair = new AttachmentFramePair();

        protected Constraint2DOF(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }

        /// <summary>FIRST is the slide along the axis, SECOND the rotation about it.</summary>
        public double getAngle(DOF dof) { return dof == DOF.FIRST ? RelativeSlide() : RelativeAngle(); }

        public AttachmentFramePair getAttachmentPair() { return m_pair; }

        public LockSettings getLock1D(DOF dof) { return m_dofs[(int)dof].Lock; }

        public RangeSettings getRange1D(DOF dof) { return m_dofs[(int)dof].Range; }

        public TargetSpeedController getMotor1D(DOF dof) { return m_dofs[(int)dof].Motor; }

        public FrictionSettings getFrictionController(DOF dof) { return m_dofs[(int)dof].Friction; }
    }

    public class Hinge : Constraint1DOF
    {
        public Hinge(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }
    }

    public class Prismatic : Constraint1DOF
    {
        public Prismatic(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }

        public override double getAngle() { return RelativeSlide(); }
    }

    public class DistanceJoint : Constraint1DOF
    {
        public DistanceJoint(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }

        public override double getAngle() { return Relative().getTranslate().length(); }
    }

    public class CylindricalJoint : Constraint2DOF
    {
        public CylindricalJoint(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }
    }

    public class LockJoint : Constraint
    {
        public LockJoint(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }
    }

    public class BallJoint : Constraint
    {
        public BallJoint(RigidBody rb1, Frame f1, RigidBody rb2, Frame f2) : base(rb1, f1, rb2, f2) { }
    }
}
