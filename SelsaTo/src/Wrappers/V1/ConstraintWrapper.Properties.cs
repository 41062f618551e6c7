/*
 * Exposes a dynamics constraint's settings as properties: locks, friction controllers, ranges,
 * linear and angular motors, the two hooks it joins, live simulation readouts and sequence-editor
 * state. Most setters write a backing field and then call Commit, so each edit is committed on its
 * own. The editor expansion flags commit through CommitWithoutDestroyingUpdateState instead, and
 * the simulation readouts store without committing. Elasticity is never stored: it is converted to
 * and from the compliance fields with ComplianceToElasticity and ElasticityToCompliance. The
 * unprefixed Friction and Range properties route to the linear fields for a PRISMATIC constraint
 * and to the angular fields for a HINGE, based on m_type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// Meltdown constraint wrapper, controls motors, ranges, and locks
    /// </summary>
    public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
    {
        #region Lock callbacks

        /// <summary>
        /// Read-only and unconverted: returns the stored compliance as-is, unlike the elasticity
        /// properties that wrap the same kind of field.
        /// </summary>
        public double LockComplianceXTranslation => m_lockComplianceXTranslation;

        /// <summary>
        /// Elasticity is derived on every read from m_lockComplianceYTranslation, and the setter
        /// converts back and stores only the compliance. Writing this property therefore also
        /// changes LockComplianceYTranslation. Z translation and the three rotations below follow
        /// the same pattern.
        /// </summary>
        public double LockElasticityYTranslation
        {
            get => ComplianceToElasticity(m_lockComplianceYTranslation);
            set
            {
                m_lockComplianceYTranslation = ElasticityToCompliance(value);
                // The field is written before Commit so the committed state includes the new
                // compliance; each committing setter in this file keeps that order.
                Commit();
            }
        }

        /// <summary>
        /// Raw compliance behind LockElasticityYTranslation, exposed without conversion.
        /// </summary>
        public double LockComplianceYTranslation => m_lockComplianceYTranslation;
        public double LockElasticityZTranslation
        {
            get => ComplianceToElasticity(m_lockComplianceZTranslation);
            set
            {
                m_lockComplianceZTranslation = ElasticityToCompliance(value);
                Commit();
            }
        }

        public double LockComplianceZTranslation => m_lockComplianceZTranslation;

        /// <summary>
        /// Rotational lock stiffness, held as compliance in m_lockComplianceXRotation and exposed
        /// here as elasticity.
        /// </summary>
        public double LockElasticityXRotation
        {
            get => ComplianceToElasticity(m_lockComplianceXRotation);
            set
            {
                m_lockComplianceXRotation = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// Raw value behind LockElasticityXRotation.
        /// </summary>
        public double LockComplianceXRotation => m_lockComplianceXRotation;

        public double LockElasticityYRotation
        {
            get => ComplianceToElasticity(m_lockComplianceYRotation);
            set
            {
                m_lockComplianceYRotation = ElasticityToCompliance(value);
                Commit();
            }
        }

        public double LockComplianceYRotation => m_lockComplianceYRotation;
        public double LockElasticityZRotation
        {
            get => ComplianceToElasticity(m_lockComplianceZRotation);
            set
            {
                m_lockComplianceZRotation = ElasticityToCompliance(value);
                Commit();
            }
        }

        public double LockComplianceZRotation => m_lockComplianceZRotation;

        /// <summary>
        /// Damping is stored raw, one field per axis with no conversion, and each of the six
        /// damping setters commits immediately.
        /// </summary>
        public double LockDampingXTranslation
        {
            get =>  m_lockDampingXTranslation;
            set
            {
                 m_lockDampingXTranslation = value;
                Commit();
            }
        }

        public double LockDampingYTranslation
        {
            get => m_lockDampingYTranslation;
            set
            {
                 m_lockDampingYTranslation = value;
                Commit();
            }
        }

        public double LockDampingZTranslation
        {
            get =>  m_lockDampingZTranslation;
            set
            {
                 m_lockDampingZTranslation = value;
                Commit();
            }
        }

        public double LockDampingXRotation
        {
            get =>  m_lockDampingXRotation;
            set
            {
                 m_lockDampingXRotation = value;
                Commit();
            }
        }

        public double LockDampingYRotation
        {
            get =>  m_lockDampingYRotation;
            set
            {
                 m_lockDampingYRotation = value;
                Commit();
            }
        }

        public double LockDampingZRotation
        {
            get =>  m_lockDampingZRotation;
            set
            {
                 m_lockDampingZRotation = value;
                Commit();
            }
        }
        #endregion

        #region Friction callbacks

        /// <summary>
        /// PRISMATIC reads and writes the linear friction-controller flag, and HINGE reads and
        /// writes the angular one. Any other constraint type reads false here.
        /// </summary>
        public bool FrictionControllerEnabled
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return LinearFrictionControllerEnabled;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return AngularFrictionControllerEnabled;
                }
                // Fallback for every type other than PRISMATIC and HINGE, for example CYLINDRICAL,
                // LOCK or BALL.
                return false;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_linerFrictionControllerEnabled = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularFrictionControllerEnabled = value;
                }
                // Commit runs even when the type matched neither branch and nothing was stored.
                Commit();
            }
        }

        /// <summary>
        /// Same PRISMATIC/HINGE routing as FrictionControllerEnabled, over the nonlinear
        /// direct-solve update flags.
        /// </summary>
        public bool FrictionControllerEnableNonLinearDirectSolveUpdate
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return LinearFrictionControllerEnableNonLinearDirectSolveUpdate;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return AngularFrictionControllerEnableNonLinearDirectSolveUpdate;
                }
                return false;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_linearEnableNonLinearDirectSolveUpdate = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularEnableNonLinearDirectSolveUpdate = value;
                }
                Commit();
            }
        }

        public double FrictionCoefficient
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return LinearFrictionCoefficient;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return AngularFrictionCoefficient;
                }
                // Types other than PRISMATIC and HINGE read the fixed 0.4167 here, whereas the
                // other generic getters in this region fall back to false or 0.
                return 0.4167;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_linearFrictionCoefficient = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularFrictionCoefficient = value;
                }
                Commit();
            }
        }


        /// <summary>
        /// Reads the linear or angular field directly rather than through the per-axis property;
        /// both return the same stored value.
        /// </summary>
        public double FrictionControllerMinStaticForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_linearFrictionControllerMinStaticForce;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularFrictionControllerMinStaticForce;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_linearFrictionControllerMinStaticForce = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularFrictionControllerMinStaticForce = value;
                }
                Commit();
            }
        }


        /// <summary>
        /// Upper static-force bound for the active axis; nothing here keeps it at or above
        /// FrictionControllerMinStaticForce.
        /// </summary>
        public double FrictionControllerMaxStaticForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_linearFrictionControllerMaxStaticForce;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularFrictionControllerMaxStaticForce;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_linearFrictionControllerMaxStaticForce = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularFrictionControllerMaxStaticForce = value;
                }
                Commit();
            }
        }
        #endregion

        #region Range callbacks

        /// <summary>
        /// Generic range switch: PRISMATIC maps to the linear range and HINGE to the angular range,
        /// so UI code can bind one property regardless of joint type.
        /// </summary>
        public bool RangeEnabled
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return LinearRangeEnabled;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return AngularRangeEnabled;
                }
                return false;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeEnabled = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeEnabled = value;
                }
                Commit();
            }
        }
        /// <summary>
        /// Read-only. It hands the per-axis stored flag to EnableWithAttribute with the generic
        /// RANGE_ENABLED key for both types. LinearRangeEnabledWithAttribute and
        /// AngularRangeEnabledWithAttribute pass axis-specific keys instead.
        /// </summary>
        public bool RangeEnabledWithAttribute
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return EnableWithAttribute(LinearRangeEnabled, SequenceAttributes.RANGE_ENABLED);
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return EnableWithAttribute(AngularRangeEnabled, SequenceAttributes.RANGE_ENABLED);
                }
                return false;
            }
        }

        /// <summary>
        /// Range limits for the active axis. The min and max setters store their values
        /// independently, so nothing in this file keeps RangeMin at or below RangeMax.
        /// </summary>
        public double RangeMin
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_lineRangeMin;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularRangeMin;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeMin = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeMin = value;
                }
                Commit();
            }
        }

        public double RangeMax
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_lineRangeMax;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularRangeMax;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeMax = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeMax = value;
                }
                Commit();
            }
        }


        /// <summary>
        /// Force bounds applied by the range on the active axis; 0 for types other than PRISMATIC
        /// and HINGE.
        /// </summary>
        public double RangeMinForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_lineRangeMinForce;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularRangeMinForce;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeMinForce = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeMinForce = value;
                }
                Commit();
            }
        }


        public double RangeMaxForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_lineRangeMaxForce;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularRangeMaxForce;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeMaxForce = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeMaxForce = value;
                }
                Commit();
            }
        }


        /// <summary>
        /// On read, converts the active axis's stored compliance to elasticity. On write, converts
        /// back and stores it in m_lineRangeCompliance or m_angularRangeCompliance.
        /// </summary>
        public double RangeElasticity
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return ComplianceToElasticity(m_lineRangeCompliance);
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return ComplianceToElasticity(m_angularRangeCompliance);
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeCompliance = ElasticityToCompliance(value);
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeCompliance = ElasticityToCompliance(value);
                }
                Commit();
            }
        }

        /// <summary>
        /// Passes the current RangeElasticity as the base value and three keys (generic, linear and
        /// angular) to GetValueAtTime; the per-axis variants pass a single key.
        /// </summary>
        public double GetRangeElasticityAtTime(double time) => GetValueAtTime(time, RangeElasticity, SequenceAttributes.RANGE_ELASTICITY, SequenceAttributes.RANGE_ELASTICITY_LINEAR, SequenceAttributes.RANGE_ELASTICITY_ANGULAR);

        /// <summary>
        /// Read-only counterpart of RangeElasticity that returns the stored compliance for the
        /// active axis, or 0 for other types.
        /// </summary>
        public double RangeCompliance
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_lineRangeCompliance;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularRangeCompliance;
                }
                return 0;
            }
        }


        /// <summary>
        /// Range damping for the active axis, stored raw like the lock damping values.
        /// </summary>
        public double RangeDamping
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    return m_lineRangeDamping;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    return m_angularRangeDamping;
                }
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                {
                    m_lineRangeDamping = value;
                }
                else if (m_type == ConstraintType.HINGE)
                {
                    m_angularRangeDamping = value;
                }
                Commit();
            }
        }
        #endregion

        #region Linear motor callbacks

        /// <summary>
        /// The setter commits and then calls UpdateDisplayImage(true), so the drawn image follows
        /// the motor state; AngularMotorEnabled does the same.
        /// </summary>
        public bool LinearMotorEnabled
        {
            get => m_lineMotorEnabled;
            set
            {
                m_lineMotorEnabled = value;
                Commit();
                UpdateDisplayImage(true);
            }
        }

        /// <summary>
        /// True only when EnableWithAttribute accepts the stored flag under MOTOR_ENABLED_LINEAR
        /// and CType is CYLINDRICAL or PRISMATIC. A stored true on a HINGE still yields false.
        /// </summary>
        public bool LinearMotorEnabledWithAttribute
        {
            get => EnableWithAttribute(m_lineMotorEnabled, SequenceAttributes.MOTOR_ENABLED_LINEAR) && (CType == ConstraintType.CYLINDRICAL || CType == ConstraintType.PRISMATIC);
        }

        public bool LinearMotorLockAtZeroSpeed
        {
            get => m_lineMotorLockAtZeroSpeed;
            set
            {
                m_lineMotorLockAtZeroSpeed = value;
                Commit();
            }
        }

        /// <summary>
        /// Linear motor settings below are plain per-axis fields; each setter stores its value and
        /// commits, with no range check.
        /// </summary>
        public double LinearMotorSpeed
        {
            get => m_lineMotorSpeed;
            set
            {
                m_lineMotorSpeed = value;
                Commit();
            }
        }

        public double LinearMotorMinForce
        {
            get => m_lineMotorMinForce;
            set
            {
                m_lineMotorMinForce = value;
                Commit();
            }
        }

        /// <summary>
        /// Nothing here keeps LinearMotorMaxForce at or above LinearMotorMinForce.
        /// </summary>
        public double LinearMotorMaxForce
        {
            get => m_lineMotorMaxForce;
            set
            {
                m_lineMotorMaxForce = value;
                Commit();
            }
        }


        /// <summary>
        /// Held as m_lineMotorCompliance; LinearMotorCompliance below exposes that raw value.
        /// </summary>
        public double LinearMotorElasticity
        {
            get => ComplianceToElasticity(m_lineMotorCompliance);
            set
            {
                m_lineMotorCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// GetValueAtTime receives the current LinearMotorElasticity as the base value together
        /// with the MOTOR_ELASTICITY_LINEAR key.
        /// </summary>
        public double GetLinearMotorElasticityAtTime(double time) => GetValueAtTime(time, LinearMotorElasticity, SequenceAttributes.MOTOR_ELASTICITY_LINEAR);

        public double LinearMotorCompliance => m_lineMotorCompliance;

        public double LinearMotorDamping
        {
            get => m_lineMotorDamping;
            set
            {
                m_lineMotorDamping = value;
                Commit();
            }
        }

        /// <summary>
        /// Gamepad button and axis indices are stored as plain ints; no range check is made here.
        /// </summary>
        public int LinearMotorGamepadButton
        {
            get => m_linearMotorGamepadButton;
            set
            {
                m_linearMotorGamepadButton = value;
                Commit();
            }
        }

        public int LinearMotorGamepadAxis
        {
            get => m_linearMotorGamepadAxis;
            set
            {
                m_linearMotorGamepadAxis = value;
                Commit();
            }
        }
        #endregion

        #region Linear lock callbacks

        /// <summary>
        /// Unlike the motor flag, changing the lock flag commits without refreshing the display
        /// image.
        /// </summary>
        public bool LinearLockEnabled
        {
            get => m_lineLockEnabled;
            set
            {
                m_lineLockEnabled = value;
                Commit();
            }
        }

        /// <summary>
        /// Unlike LinearMotorEnabledWithAttribute, no constraint-type filter is applied; only the
        /// stored flag and the LOCK_ENABLED_LINEAR key reach EnableWithAttribute.
        /// </summary>
        public bool LinearLockEnabledWithAttribute
        {
            get => EnableWithAttribute(m_lineLockEnabled, SequenceAttributes.LOCK_ENABLED_LINEAR);
        }

        /// <summary>
        /// Target position held by the linear lock, stored raw.
        /// </summary>
        public double LinearLockPosition
        {
            get => m_lineLockPosition;
            set
            {
                m_lineLockPosition = value;
                Commit();
            }
        }

        public double LinearLockMinForce
        {
            get => m_lineLockMinForce;
            set
            {
                m_lineLockMinForce = value;
                Commit();
            }
        }

        public double LinearLockMaxForce
        {
            get => m_lineLockMaxForce;
            set
            {
                m_lineLockMaxForce = value;
                Commit();
            }
        }


        /// <summary>
        /// Linear lock stiffness, held as compliance in m_lineLockCompliance.
        /// </summary>
        public double LinearLockElasticity
        {
            get => ComplianceToElasticity(m_lineLockCompliance);
            set
            {
                m_lineLockCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// Time-dependent lock elasticity with the current LinearLockElasticity as the base value.
        /// </summary>
        public double GetLinearLockElasticityAtTime(double time) => GetValueAtTime(time, LinearLockElasticity, SequenceAttributes.LOCK_ELASTICITY_LINEAR);

        public double LinearLockCompliance => m_lineLockCompliance;

        public double LinearLockDamping
        {
            get => m_lineLockDamping;
            set
            {
                m_lineLockDamping = value;
                Commit();
            }
        }
        #endregion

        #region Linear friction callbacks

        /// <summary>
        /// Same field the generic FrictionControllerEnabled writes for a PRISMATIC constraint, so
        /// setting either one changes both.
        /// </summary>
        public bool LinearFrictionControllerEnabled
        {
            get => m_linerFrictionControllerEnabled;
            set
            {
                m_linerFrictionControllerEnabled = value;
                Commit();
            }
        }

        public bool LinearFrictionControllerEnableNonLinearDirectSolveUpdate
        {
            get => m_linearEnableNonLinearDirectSolveUpdate;
            set
            {
                m_linearEnableNonLinearDirectSolveUpdate = value;
                Commit();
            }
        }

        /// <summary>
        /// Backs FrictionCoefficient for PRISMATIC constraints.
        /// </summary>
        public double LinearFrictionCoefficient
        {
            get => m_linearFrictionCoefficient;
            set
            {
                m_linearFrictionCoefficient = value;
                Commit();
            }
        }


        public double LinearFrictionControllerMinStaticForce
        {
            get => m_linearFrictionControllerMinStaticForce;
            set
            {
                m_linearFrictionControllerMinStaticForce = value;
                Commit();
            }
        }


        public double LinearFrictionControllerMaxStaticForce
        {
            get => m_linearFrictionControllerMaxStaticForce;
            set
            {
                m_linearFrictionControllerMaxStaticForce = value;
                Commit();
            }
        }
        #endregion

        #region Linear range callbacks

        /// <summary>
        /// Backs RangeEnabled for PRISMATIC constraints; the generic and linear setters write the
        /// same m_lineRangeEnabled field.
        /// </summary>
        public bool LinearRangeEnabled
        {
            get => m_lineRangeEnabled;
            set
            {
                m_lineRangeEnabled = value;
                Commit();
            }
        }

        /// <summary>
        /// Uses the axis-specific RANGE_ENABLED_LINEAR key, unlike the generic
        /// RangeEnabledWithAttribute.
        /// </summary>
        public bool LinearRangeEnabledWithAttribute
        {
            get => EnableWithAttribute(m_lineRangeEnabled, SequenceAttributes.RANGE_ENABLED_LINEAR);
        }

        /// <summary>
        /// Same fields as RangeMin and RangeMax when the type is PRISMATIC.
        /// </summary>
        public double LinearRangeMin
        {
            get => m_lineRangeMin;
            set
            {
                m_lineRangeMin = value;
                Commit();
            }
        }

        public double LinearRangeMax
        {
            get => m_lineRangeMax;
            set
            {
                m_lineRangeMax = value;
                Commit();
            }
        }


        public double LinearRangeMinForce
        {
            get => m_lineRangeMinForce;
            set
            {
                m_lineRangeMinForce = value;
                Commit();
            }
        }


        public double LinearRangeMaxForce
        {
            get => m_lineRangeMaxForce;
            set
            {
                m_lineRangeMaxForce = value;
                Commit();
            }
        }


        /// <summary>
        /// Shares m_lineRangeCompliance with RangeElasticity for PRISMATIC constraints.
        /// </summary>
        public double LinearRangeElasticity
        {
            get => ComplianceToElasticity(m_lineRangeCompliance);
            set
            {
                m_lineRangeCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// Single-key variant of GetRangeElasticityAtTime for the linear axis.
        /// </summary>
        public double GetLinearRangeElasticityAtTime(double time) => GetValueAtTime(time, LinearRangeElasticity, SequenceAttributes.RANGE_ELASTICITY_LINEAR);

        public double LinearRangeCompliance => m_lineRangeCompliance;


        public double LinearRangeDamping
        {
            get => m_lineRangeDamping;
            set
            {
                m_lineRangeDamping = value;
                Commit();
            }
        }
        #endregion

        #region Angular motor callbacks

        /// <summary>
        /// Commits and then refreshes the display image, the same as LinearMotorEnabled.
        /// </summary>
        public bool AngularMotorEnabled
        {
            get => m_angularMotorEnabled;
            set
            {
                m_angularMotorEnabled = value;
                Commit();
                UpdateDisplayImage(true);
            }
        }

        /// <summary>
        /// Requires CType to be CYLINDRICAL or HINGE. A CYLINDRICAL constraint can therefore report
        /// both the linear and the angular motor as enabled.
        /// </summary>
        public bool AngularMotorEnabledWithAttribute
        {
            get => EnableWithAttribute(m_angularMotorEnabled, SequenceAttributes.MOTOR_ENABLED_ANGULAR) && (CType == ConstraintType.CYLINDRICAL || CType == ConstraintType.HINGE);
        }

        public bool AngularMotorLockAtZeroSpeed
        {
            get => m_angularMotorLockAtZeroSpeed;
            set
            {
                m_angularMotorLockAtZeroSpeed = value;
                Commit();
            }
        }

        /// <summary>
        /// Angular motor fields mirror the linear motor ones, each stored raw and committed on
        /// write.
        /// </summary>
        public double AngularMotorSpeed
        {
            get => m_angularMotorSpeed;
            set
            {
                m_angularMotorSpeed = value;
                Commit();
            }
        }

        public double AngularMotorMinForce
        {
            get => m_angularMotorMinForce;
            set
            {
                m_angularMotorMinForce = value;
                Commit();
            }

        }

        public double AngularMotorMaxForce
        {
            get => m_angularMotorMaxForce;
            set
            {
                m_angularMotorMaxForce = value;
                Commit();
            }
        }


        /// <summary>
        /// Stored as m_angularMotorCompliance, exposed raw by AngularMotorCompliance.
        /// </summary>
        public double AngularMotorElasticity
        {
            get => ComplianceToElasticity(m_angularMotorCompliance);
            set
            {
                m_angularMotorCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// Time-dependent angular motor elasticity, keyed by MOTOR_ELASTICITY_ANGULAR.
        /// </summary>
        public double GetAngularMotorElasticityAtTime(double time) => GetValueAtTime(time, AngularMotorElasticity, SequenceAttributes.MOTOR_ELASTICITY_ANGULAR);

        public double AngularMotorCompliance => m_angularMotorCompliance;

        public double AngularMotorDamping
        {
            get => m_angularMotorDamping;
            set
            {
                m_angularMotorDamping = value;
                Commit();
            }
        }


        /// <summary>
        /// Plain int indices, as on the linear motor.
        /// </summary>
        public int AngularMotorGamepadButton
        {
            get => m_angularMotorGamepadButton;
            set
            {
                m_angularMotorGamepadButton = value;
                Commit();
            }
        }

        public int AngularMotorGamepadAxis
        {
            get => m_angularMotorGamepadAxis;
            set
            {
                m_angularMotorGamepadAxis = value;
                Commit();
            }
        }
        #endregion

        #region Angular lock callbacks

        /// <summary>
        /// Angular lock flag; committing it does not refresh the display image.
        /// </summary>
        public bool AngularLockEnabled
        {
            get => m_angularLockEnabled;
            set
            {
                m_angularLockEnabled = value;
                Commit();
            }
        }

        /// <summary>
        /// No constraint-type filter, as with the linear lock.
        /// </summary>
        public bool AngularLockEnabledWithAttribute
        {
            get => EnableWithAttribute(m_angularLockEnabled, SequenceAttributes.LOCK_ENABLED_ANGULAR);
        }

        public double AngularLockPosition
        {
            get => m_angularLockPosition;
            set
            {
                m_angularLockPosition = value;
                Commit();
            }
        }

        public double AngularLockMinForce
        {
            get => m_angularLockMinForce;
            set
            {
                m_angularLockMinForce = value;
                Commit();
            }
        }

        public double AngularLockMaxForce
        {
            get => m_angularLockMaxForce;
            set
            {
                m_angularLockMaxForce = value;
                Commit();
            }
        }


        /// <summary>
        /// Angular lock stiffness, held as compliance in m_angularLockCompliance.
        /// </summary>
        public double AngularLockElasticity
        {
            get => ComplianceToElasticity(m_angularLockCompliance);
            set
            {
                m_angularLockCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// Base value for GetValueAtTime is the current AngularLockElasticity.
        /// </summary>
        public double GetAngularLockElasticityAtTime(double time) => GetValueAtTime(time, AngularLockElasticity, SequenceAttributes.LOCK_ELASTICITY_ANGULAR);

        public double AngularLockCompliance => m_angularLockCompliance;

        public double AngularLockDamping
        {
            get => m_angularLockDamping;
            set
            {
                m_angularLockDamping = value;
                Commit();
            }
        }
        #endregion

        #region Angular friction callbacks

        /// <summary>
        /// Shares its field with FrictionControllerEnabled for HINGE constraints.
        /// </summary>
        public bool AngularFrictionControllerEnabled
        {
            get => m_angularFrictionControllerEnabled;
            set
            {
                m_angularFrictionControllerEnabled = value;
                Commit();
            }
        }

        public bool AngularFrictionControllerEnableNonLinearDirectSolveUpdate
        {
            get => m_angularEnableNonLinearDirectSolveUpdate;
            set
            {
                m_angularEnableNonLinearDirectSolveUpdate = value;
                Commit();
            }
        }

        /// <summary>
        /// Backs FrictionCoefficient for HINGE constraints.
        /// </summary>
        public double AngularFrictionCoefficient
        {
            get => m_angularFrictionCoefficient;
            set
            {
                m_angularFrictionCoefficient = value;
                Commit();
            }
        }


        public double AngularFrictionControllerMinStaticForce
        {
            get => m_angularFrictionControllerMinStaticForce;
            set
            {
                m_angularFrictionControllerMinStaticForce = value;
                Commit();
            }
        }


        public double AngularFrictionControllerMaxStaticForce
        {
            get => m_angularFrictionControllerMaxStaticForce;
            set
            {
                m_angularFrictionControllerMaxStaticForce = value;
                Commit();
            }
        }
        #endregion

        #region Angular range callbacks

        /// <summary>
        /// Backs RangeEnabled for HINGE constraints.
        /// </summary>
        public bool AngularRangeEnabled
        {
            get => m_angularRangeEnabled;
            set
            {
                m_angularRangeEnabled = value;
                Commit();
            }
        }

        /// <summary>
        /// Uses the axis-specific RANGE_ENABLED_ANGULAR key.
        /// </summary>
        public bool AngularRangeEnabledWithAttribute
        {
            get => EnableWithAttribute(m_angularRangeEnabled, SequenceAttributes.RANGE_ENABLED_ANGULAR);
        }

        /// <summary>
        /// Same fields as RangeMin and RangeMax when the type is HINGE.
        /// </summary>
        public double AngularRangeMin
        {
            get => m_angularRangeMin;
            set
            {
                m_angularRangeMin = value;
                Commit();
            }
        }

        public double AngularRangeMax
        {
            get => m_angularRangeMax;
            set
            {
                m_angularRangeMax = value;
                Commit();
            }
        }


        public double AngularRangeMinForce
        {
            get => m_angularRangeMinForce;
            set
            {
                m_angularRangeMinForce = value;
                Commit();
            }
        }


        public double AngularRangeMaxForce
        {
            get => m_angularRangeMaxForce;
            set
            {
                m_angularRangeMaxForce = value;
                Commit();
            }
        }


        /// <summary>
        /// Resolves the base hook through GetBaseHook and reads its HookWrapper. The Original
        /// variants read OldTransformation or OldLocation, and the others read the current
        /// Transformation or Location.
        /// </summary>
        public Matrix BaseOriginalHookTransformation
        {
            get
            {
                var hook = GetBaseHook();
                // GetWrapper is given hook.Master, so the values come from the master object's
                // wrapper.
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.OldTransformation;
            }
        }

        /// <summary>
        /// Current transform of the base hook, the counterpart of BaseOriginalHookTransformation.
        /// </summary>
        public Matrix BaseHookTransformation
        {
            get
            {
                var hook = GetBaseHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.Transformation;
            }
        }

        public Point BaseOriginalHookPoint
        {
            get
            {
                var hook = GetBaseHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.OldLocation;
            }
        }

        /// <summary>
        /// Current base hook location; CurrentLength uses it.
        /// </summary>
        public Point BaseHookPoint
        {
            get
            {
                var hook = GetBaseHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.Location;
            }
        }

        /// <summary>
        /// The first time, resolves m_baseHookMoniker against the subject's document and caches the
        /// object in m_baseHook, passing shouldWarn to ConvertMoniker. The cached object is checked
        /// with SpaceClaimUtils.IsValid on every call, and null is returned when the check fails.
        /// </summary>
        public ICustomObject GetBaseHook(bool shouldWarn = true)
        {
            // Resolution only runs while the cache is null. The BaseHook setter is what clears it,
            // so a cached object that later fails IsValid stays cached and keeps returning null
            // until a hook is assigned again.
            if (m_baseHook == null)
                m_baseHook = ConversionUtils.ConvertMoniker<SpaceClaim.Api.V251.ICustomObject>(m_baseHookMoniker, this.Subject.Document, shouldWarn);

            if (SpaceClaimUtils.IsValid(m_baseHook))
                return m_baseHook;

            return null;
        }

        /// <summary>
        /// Write-only. Stores the new hook's moniker as a string, clears the cached object so the
        /// next GetBaseHook resolves afresh, then commits. Only the moniker string is kept as
        /// state.
        /// </summary>
        public ICustomObject BaseHook { set { m_baseHookMoniker = value.Moniker.ToString(); m_baseHook = null; Commit(); } }


        /// <summary>
        /// Attach-hook counterparts of the base-hook readers, going through GetAttachHook and the
        /// master's HookWrapper in the same way.
        /// </summary>
        public Matrix AttachOriginalHookTransformation
        {
            get
            {
                var hook = GetAttachHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.OldTransformation;
            }
        }

        public Matrix AttachHookTransformation
        {
            get
            {
                var hook = GetAttachHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.Transformation;
            }
        }

        /// <summary>
        /// Current attach hook location; CurrentLength uses it.
        /// </summary>
        public Point AttachHookPoint
        {
            get
            {
                var hook = GetAttachHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.Location;
            }
        }

        public Point AttachOriginalHookPoint
        {
            get
            {
                var hook = GetAttachHook();
                var hookWrap = CustomWrapper<HookWrapper>.GetWrapper(hook.Master);
                return hookWrap.OldLocation;
            }
        }

        /// <summary>
        /// Same resolve, cache and validate pattern as GetBaseHook, using m_attachHookMoniker and
        /// the m_attachHook cache.
        /// </summary>
        public ICustomObject GetAttachHook(bool shouldWarn = true)
        {
            if (m_attachHook == null)
                m_attachHook = ConversionUtils.ConvertMoniker<SpaceClaim.Api.V251.ICustomObject>(m_attachHookMoniker, this.Subject.Document, shouldWarn);

            if (SpaceClaimUtils.IsValid(m_attachHook))
                return m_attachHook;

            return null;
        }

        /// <summary>
        /// Replaces the attach moniker and clears the cache before committing, as BaseHook does.
        /// </summary>
        public ICustomObject AttachHook { set { m_attachHookMoniker = value.Moniker.ToString(); m_attachHook = null; Commit(); } }


        /// <summary>
        /// Shares m_angularRangeCompliance with RangeElasticity for HINGE constraints.
        /// </summary>
        public double AngularRangeElasticity
        {
            get => ComplianceToElasticity(m_angularRangeCompliance);
            set
            {
                m_angularRangeCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }

        /// <summary>
        /// Single-key variant of GetRangeElasticityAtTime for the angular axis.
        /// </summary>
        public double GetAngularRangeElasticityAtTime(double time) => GetValueAtTime(time, AngularRangeElasticity, SequenceAttributes.RANGE_ELASTICITY_ANGULAR);

        public double AngularRangeCompliance => m_angularRangeCompliance;


        /// <summary>
        /// Backs RangeDamping for HINGE constraints.
        /// </summary>
        public double AngularRangeDamping
        {
            get => m_angularRangeDamping;
            set
            {
                m_angularRangeDamping = value;
                Commit();
            }
        }
        #endregion

        #region Simulation UI callbacks/

        /// <summary>
        /// Measured angular position of the wheel hook
        /// </summary>
        public double AngularPosition
        {
            get => m_angularPosition;
            // No Commit here: this measured value is only held in memory.
            set
            {
                m_angularPosition = value;

                // Keep angular position bounded
                while (m_angularPosition > 2 * Math.PI)
                {
                    // Each pass removes one full turn, so 7.0 becomes 7.0 - 6.2832 = 0.7168. The
                    // test is strict, so exactly 2π is kept, and the result lies in [-2π, 2π], a
                    // two-turn window rather than [-π, π].
                    m_angularPosition -= 2 * Math.PI;
                }
                while (m_angularPosition < -2 * Math.PI)
                {
                    // Mirror case: -7.0 becomes -0.7168.
                    m_angularPosition += 2 * Math.PI;
                }
            }
        }

        /// <summary>
        /// Read-only. Narrows m_angularWindingNumber to int and pins anything above Int32.MaxValue
        /// to Int32.MaxValue. The comparison uses the unnarrowed field, so the cast result is
        /// replaced in that case.
        /// </summary>
        public int WindingNumber
        {
            get
            {
                // Winding limit for angular range
                int limit = (int)m_angularWindingNumber;
                if (m_angularWindingNumber > Int32.MaxValue)
                {
                    limit = Int32.MaxValue;
                }
                return limit;
            }
        }

        /// <summary>
        /// Measured linear position of the wheel hook
        /// </summary>
        public double LinearPosition
        {
            // Stored without Commit, like the other readouts in this region.
            get => m_linePosition;
            set => m_linePosition = value;
        }

        /// <summary>
        /// Live force and torque readouts are plain get/set over fields; none of them commits.
        /// </summary>
        public double CurrentMotorForce
        {
            get => m_motorCurrentForce;
            set => m_motorCurrentForce = value;
        }

        public double CurrentSpringForce
        {
            get => m_springCurrentForce;
            set => m_springCurrentForce = value;
        }

        public double CurrentMotorTorque
        {
            get => m_motorCurrentTorque;
            set => m_motorCurrentTorque = value;
        }

        public double CurrentRangeTorque
        {
            get => m_rangeCurrentTorque;
            set => m_rangeCurrentTorque = value;
        }

        public double CurrentRangeForce
        {
            get => m_rangeCurrentForce;
            set => m_rangeCurrentForce = value;
        }

        public double CurrentLockTorque
        {
            get => m_lockCurrentTorque;
            set => m_lockCurrentTorque = value;
        }

        public double CurrentLockForce
        {
            get => m_lockCurrentForce;
            set => m_lockCurrentForce = value;
        }

        #endregion

        #region Linear tailored functions

        /// <summary>
        /// Resting length is a persisted setting, so unlike the readouts above it commits.
        /// </summary>
        public double RestingLength
        {
            get => m_restingLength;
            set
            {
                m_restingLength = value;
                Commit();
            }
        }

        public double CurrentLength
        {
            get
            {
                // Straight-line distance between the current base and attach hook locations: a
                // base at (0,0,0) and an attach at (3,4,0) give 5. It depends on both hooks
                // resolving.
                return (BaseHookPoint.Vector - AttachHookPoint.Vector).Magnitude;
            }
        }

        public Vector LineAxis
        {
            get
            {
                // Unit vector from LineStart to LineEnd: a start at (0,0,0) and an end at (0,0,2)
                // give (0,0,1). Swapping the ends flips the sign.
                Vector lineDir = LineEnd - LineStart;
                return lineDir / lineDir.Magnitude;
            }
        }

        public Point LineCenter
        {
            get
            {
                // Midpoint of the two ends: ConversionUtils.Add sums them and the sum is halved,
                // so (0,0,0) and (2,4,6) give (1,2,3).
                return ConversionUtils.Add(LineStart, LineEnd) * 0.5;
            }
        }

        #endregion

        #region Joint tailored functions

        /// <summary>
        /// Transformation matrix of the original hook 
        /// </summary>
        public Matrix OriginalTransform
        {
            get
            {
                return m_origTransform;
            }
            set
            {
                // Commits only when the matrix differs from the stored one, so reassigning the
                // same transform does not trigger a commit.
                if(m_origTransform != value)
                {
                    m_origTransform = value;
                    Commit();
                }
            }
        }

        /// <summary>
        /// Transformation matrix of the attachment hook
        /// </summary>
        public Matrix OriginalTransformAttachment
        {
            get
            {
                return m_origTransformAttachment;
            }
            set
            {
                // Same change check as OriginalTransform, for the attachment-side matrix.
                if (m_origTransformAttachment != value)
                {
                    m_origTransformAttachment = value;
                    Commit();
                }
            }
        }
        #endregion

        #region Editor funcionality

        /// <summary>
        /// The 4 types of expandables are Motor, Lock, Range, General settings
        /// </summary>
        public bool SequenceExpanded
        {
            get => m_isSequenceExpanded;
            // Editor expansion state goes through CommitWithoutDestroyingUpdateState rather than
            // Commit, and so does every other Sequence*Expanded flag below.
            set
            {
                m_isSequenceExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceMotorExpanded
        {
            get => m_isSequenceMotorExpanded;
            set
            {
                m_isSequenceMotorExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Sub-expansion for the linear part of the motor section; its angular sibling follows.
        /// </summary>
        public bool SequenceMotorLinearExpanded
        {
            get => m_isSequenceMotorLinearExpanded;
            set
            {
                m_isSequenceMotorLinearExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceMotorAngularExpanded
        {
            get => m_isSequenceMotorAngularExpanded;
            set
            {
                m_isSequenceMotorAngularExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceLockExpanded
        {
            get => m_isSequenceLockExpanded;
            set
            {
                m_isSequenceLockExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Lock and range sections have their own linear and angular sub-flags, stored the same
        /// way.
        /// </summary>
        public bool SequenceLockLinearExpanded
        {
            get => m_isSequenceLockLinearExpanded;
            set
            {
                m_isSequenceLockLinearExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceLockAngularExpanded
        {
            get => m_isSequenceLockAngularExpanded;
            set
            {
                m_isSequenceLockAngularExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceRangeExpanded
        {
            get => m_isSequenceRangeExpanded;
            set
            {
                m_isSequenceRangeExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceRangeLinearExpanded
        {
            get => m_isSequenceRangeLinearExpanded;
            set
            {
                m_isSequenceRangeLinearExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceRangeAngularExpanded
        {
            get => m_isSequenceRangeAngularExpanded;
            set
            {
                m_isSequenceRangeAngularExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// General-settings section flag, the last of the expansion flags.
        /// </summary>
        public bool SequenceGeneralExpanded
        {
            get => m_isSequenceGeneralExpanded;
            set
            {
                m_isSequenceGeneralExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }
        /// <summary>
        /// Flip for sequence editor
        /// </summary>
        public bool Flipped
        {
            get => m_flipped;
            set
            {
                // On an actual change both measured positions are negated through their
                // properties, so AngularPosition's bounding still applies; for example, a
                // LinearPosition of 0.3 becomes -0.3. Setting the same value skips the negation
                // but still commits.
                if (m_flipped != value)
                {
                    // Neither position setter reads m_flipped, so negating before m_flipped is
                    // written gives the same result as negating after.
                    LinearPosition = -LinearPosition;
                    AngularPosition = -AngularPosition;
                }
                m_flipped = value;
                Commit();
            }
        }

        public bool SequenceEditorEnabled
        {
            // True only when the stored flag is set and the type is neither LOCK nor BALL, so
            // setting it true on those types still reads false.
            get => (m_usingControls && CType != ConstraintType.LOCK && CType != ConstraintType.BALL);
            set
            {
                m_usingControls = value;
                // The flag is stored and committed before the end-time recalculation below runs.
                CommitWithoutDestroyingUpdateState();

                var controller = Controller;

                // Without a controller, the flag change is the only effect.
                if (controller != null)
                {
                    var objects = StructureUtils.LoadDynamicsObjects(controller.Document);

                    // Finds the earliest entry in m_sequenceTimes: [2.0, 0.5, 1.5] gives 0.5. With
                    // an empty list, minTime stays at positive infinity and is passed on as such.
                    double minTime = Double.PositiveInfinity;
                    for (int i = 0; i < m_sequenceTimes.Count; ++i)
                    {
                        if (m_sequenceTimes[i] < minTime)
                            minTime = m_sequenceTimes[i];
                    }

                    // Hands every dynamics object loaded from the controller's document, together
                    // with that earliest time, to the controller's end-time calculation.
                    controller.AcceptableEndTimeCalculate(objects, minTime);
                }
            }
        }
        #endregion

        #region Constructor/Destructor code

        /// <summary>
        /// Determines if this is considered an alive constraint
        /// </summary>
        protected override bool IsAlive => m_isAlive;

        /// <summary>
        /// Start of the joint line
        /// </summary>
        private Point LineStart
        {
            // Private backing for the joint line ends used by LineAxis and LineCenter; plain
            // accessors with no Commit.
            get => m_tempStart;
            set => m_tempStart = value;
        }

        /// <summary>
        /// End of the joint line
        /// </summary>
        private Point LineEnd
        {
            get => m_tempEnd;
            set => m_tempEnd = value;
        }

        /// <summary>
        /// For changing direction of joint line
        /// </summary>
        private bool LineIsReversed => m_isReversed;

        /// <summary>
        /// A constraint with no Attachment counts as attached to the world.
        /// </summary>
        public bool InWorld => (this.Attachment == null);
        #endregion
    }
}
