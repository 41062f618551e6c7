using System.Linq;

using SelsaTo.Wrappers.V1;

namespace SelsaTo.TimelineControlImp
{
    /// <summary>
    /// The kinds of range operation the sequence editor edits, each as the sequence attribute codes
    /// (ConstraintWrapper.SequenceAttributes) of that kind: the code shared by all joints and its
    /// linear and angular forms. An operation's attribute equals a kind when it is one of its codes.
    /// Kinds that no sequence attribute stands for have no codes and equal no attribute.
    /// </summary>
    public static class DynamicsPropertyTypes
    {
        public static readonly Codes Force = new Codes(ConstraintWrapper.SequenceAttributes.LOCK_FORCE,
            ConstraintWrapper.SequenceAttributes.LOCK_FORCE_LINEAR, ConstraintWrapper.SequenceAttributes.LOCK_FORCE_ANGULAR);
        public static readonly Codes JointMotorLimits = new Codes(ConstraintWrapper.SequenceAttributes.MOTOR_FORCE,
            ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_LINEAR, ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_ANGULAR);
        public static readonly Codes JointAdvancedLimits = new Codes(ConstraintWrapper.SequenceAttributes.RANGE_FORCE,
            ConstraintWrapper.SequenceAttributes.RANGE_FORCE_LINEAR, ConstraintWrapper.SequenceAttributes.RANGE_FORCE_ANGULAR);
        public static readonly Codes PositionLimits = new Codes(ConstraintWrapper.SequenceAttributes.RANGE_RANGE,
            ConstraintWrapper.SequenceAttributes.RANGE_RANGE_LINEAR, ConstraintWrapper.SequenceAttributes.RANGE_RANGE_ANGULAR);
        public static readonly Codes MaxAbsPosition = new Codes();
        public static readonly Codes ObservedVelocity = new Codes();
        public static readonly Codes ObservedError = new Codes();
        public static readonly Codes MaxAbsRotation = new Codes();
        public static readonly Codes ObservedAngularVelocity = new Codes();
        public static readonly Codes ObservedAngularError = new Codes();
        public static readonly Codes KeyframeTranslate = new Codes();
        public static readonly Codes KeyframeRotate = new Codes();

        /// <summary>
        /// The attribute codes of one kind of operation.
        /// </summary>
        public sealed class Codes
        {
            private readonly int[] m_codes;

            public Codes(params int[] codes)
            {
                m_codes = codes;
            }

            public static bool operator ==(int attribute, Codes codes)
            {
                return codes.m_codes.Contains(attribute);
            }

            public static bool operator !=(int attribute, Codes codes)
            {
                return !(attribute == codes);
            }

            public override bool Equals(object obj)
            {
                return ReferenceEquals(this, obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
