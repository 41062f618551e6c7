/*
 * Builds constraint wrappers between a followed design object and a component, formats sequence
 * attribute values for display, and edits each constraint's timed operation sequence. Creating a
 * constraint first deletes any old one between the same objects. It then spreads the new
 * constraint and others sharing its line center along their lines by setting Offset. The sequence
 * lives in five parallel lists that share one index. Each edit runs inside a document unlocker,
 * commits, and usually refreshes rendering and asks the controller to recompute the acceptable end
 * time. PushTransform copies an engine constraint's transforms and current forces back into the
 * wrapper and its hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using agx;
using agxUtil;
using Newtonsoft.Json;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using Frame = SpaceClaim.Api.V251.Geometry.Frame;
namespace SelsaTo.Wrappers.V1
{
#pragma warning disable 0618
    public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
    {
        /// <summary>
        /// Shared by every public Create overload. It returns null when the document is locked or
        /// when both sides belong to one component. Otherwise it returns the new wrapper, even if
        /// that wrapper ends up flagged invalid.
        /// </summary>
        static ConstraintWrapper Create(IDocObject designToFollow, IComponent attachedComponent,
            SimulationController simulation, int constraintType, DynamicsObjects dos)
        {
            // Nothing is created or deleted while the document is locked. The caller gets null.
            if (SpaceClaimUtils.CheckAndJumpBackIfLocked(dos.Document)) return null;

            // If the dataTarget and the target are the same
            var dataTarget = designToFollow.GetAncestor<IComponent>();
            // The component owning the followed object becomes the data target. If it is the
            // attached component, the constraint would join a component to itself, so the user is
            // warned and null is returned.
            if (dataTarget == attachedComponent)
            {
                Logger.WarnUser(simulation, Properties.Resources.NeedsTwoObjectsWarning);
                return null;
            }

            // Remove an existing constraint between the same objects
            var oldConstraint = GetOldConstraint(designToFollow, attachedComponent, dos);
            // The old constraint is deleted now, but the user is told only after the new one
            // exists, because the message is reported on the new constraint's Subject.
            bool replacingConstraint = false;
            if (oldConstraint.IsValid())
            {
                replacingConstraint = true;
                oldConstraint.Delete();
            }

            var cons = new ConstraintWrapper(simulation.Document.MainPart, designToFollow, dataTarget, attachedComponent,
                constraintType, simulation, dos);
            // Initialize must run before LineCenter, LineStart and LineEnd are read below, since
            // the spacing code depends on them.
            cons.Initialize();

            var center = cons.LineCenter;
            var constraintsWithSameCenter = new List<ConstraintWrapper>();
            // This collects live constraints whose line centers lie within CONSTRAINT_EPSILON of
            // the new one and that the user has not moved by hand. Hand-moved constraints keep
            // their own offset.
            foreach (ConstraintWrapper otherCons in dos.Constraints)
            {
                if (!otherCons.IsDeleted && (otherCons.LineCenter - center).Magnitude < CONSTRAINT_EPSILON &&
                    !otherCons.HasMovedFromOriginal)
                {
                    constraintsWithSameCenter.Add(otherCons);
                }
            }

            // The n matching constraints and the new one share the slots 1/(n+2), 2/(n+2) and so
            // on. Example: with n = 2, third = 0.25. The new constraint takes 0.25 and the others
            // take 0.5 and 0.75.
            double third = 1 / (double)(constraintsWithSameCenter.Count + 2);
            cons.Offset = third;
            var vect = cons.LineEnd - cons.LineStart;
            for (int i = 0; i < constraintsWithSameCenter.Count; i++)
            {
                // A line that points against the new constraint's direction gets its slot measured
                // from the other end, as 1 minus the slot. Example: with third = 0.25, the slot at
                // i = 1 is 0.75, which becomes 0.25 on a reversed line, so it lands at the same
                // spot in space.
                if (Vector.Dot(vect, constraintsWithSameCenter[i].LineEnd - constraintsWithSameCenter[i].LineStart) <
                    0)
                {
                    constraintsWithSameCenter[i].Offset = 1.0 - (i + 2) * third;
                }
                else
                {
                    constraintsWithSameCenter[i].Offset = (i + 2) * third;
                }
            }

            if (replacingConstraint)
            {
                SpaceClaimUtils.ReportDocObj(simulation, cons.Subject, StatusMessageType.Error,
                    Properties.Resources.ReplacedConstraint);
            }

            // An invalid wrapper is still returned after the warning. Callers must check it
            // themselves.
            if (cons.m_isInvalid)
            {
                Logger.WarnUser(simulation.Document,
                    Properties.Resources.CouldNotCreateConstraint);
            }

            return cons;
        }

        public static ConstraintWrapper Create(IDesignCurve baseLine, IComponent attachedComponent,
            SimulationController simulation, int constraintType, DynamicsObjects dos)
        {
            // The cast to IDocObject selects the private overload. Without it, this call would
            // resolve back to this same overload and recurse.
            return Create((IDocObject)baseLine, attachedComponent, simulation, constraintType, dos);
        }

        public static ConstraintWrapper Create(IDesignEdge baseLine, IComponent attachedComponent,
            SimulationController simulation, int constraintType, DynamicsObjects dos)
        {
            return Create((IDocObject)baseLine, attachedComponent, simulation, constraintType, dos);
        }

        public static ConstraintWrapper Create(IDesignFace face, IComponent attachedComponent,
            SimulationController simulation, int constraintType, DynamicsObjects dos)
        {
            return Create((IDocObject)face, attachedComponent, simulation, constraintType, dos);
        }

        public static ConstraintWrapper Create(IDesignMeshTopology mesh, IComponent attachedComponent,
            SimulationController simulation, int constraintType, DynamicsObjects dos)
        {
            return Create((IDocObject)mesh, attachedComponent, simulation, constraintType, dos);
        }

        /// <summary>
        /// This overload takes constraintType before simulation. The attached side is the component
        /// that owns faceB, and faceA is the followed object.
        /// </summary>
        public static ConstraintWrapper Create(IDesignFace faceA, IDesignFace faceB,
            int constraintType, SimulationController simulation, DynamicsObjects dos)
        {
            var attachedComponent = faceB.GetAncestor<IComponent>();
            return Create(faceA, attachedComponent, simulation, constraintType, dos);
        }

        /// <summary>
        /// Formats with the units of the Subject's document and this constraint's own CType.
        /// </summary>
        public string StringFromValue(double val, int attribute, bool useState)
        {
            Units units = Subject.Document.Units;
            return StringFromValue(val, attribute, useState, units, CType);
        }

        /// <summary>
        /// Attributes without a LINEAR or ANGULAR suffix get their unit from ctype: HINGE gives
        /// angular or torque units, and PRISMATIC gives linear or force units. Any other ctype
        /// throws for those attributes. Suffixed attributes fix the unit whatever ctype is. An
        /// attribute that matches no branch throws at the end.
        /// </summary>
        public static string StringFromValue(double val, int attribute, bool useState, Units units, int ctype)
        {
            if (attribute == SequenceAttributes.LOCK_ELASTICITY || attribute == SequenceAttributes.MOTOR_ELASTICITY || attribute == SequenceAttributes.RANGE_ELASTICITY)
            {
                switch (ctype)
                {
                    case ConstraintType.HINGE: return new AngularElasticityMeasurementUnit(units).Format(val);
                    case ConstraintType.PRISMATIC: return new LinearElasticityMeasurementUnit(units).Format(val);
                    default: throw new Exception("Unknown textbox type");
                }
            }

            if (attribute == SequenceAttributes.LOCK_DAMPING || attribute == SequenceAttributes.MOTOR_DAMPING || attribute == SequenceAttributes.RANGE_DAMPING)
            {
                switch (ctype)
                {
                    case ConstraintType.HINGE: return new AngularDampingMeasurementUnit(units).Format(val);
                    case ConstraintType.PRISMATIC: return new LinearDampingMeasurementUnit(units).Format(val);
                    default: throw new Exception("Unknown textbox type");
                }
            }

            // All enabled flags are stored as doubles and converted back to a boolean, so the text
            // is the bool's ToString.
            if (attribute == SequenceAttributes.GENERAL_ENABLED || attribute == SequenceAttributes.LOCK_ENABLED || attribute == SequenceAttributes.MOTOR_ENABLED || attribute == SequenceAttributes.RANGE_ENABLED ||
                attribute == SequenceAttributes.LOCK_ENABLED_LINEAR || attribute == SequenceAttributes.LOCK_ENABLED_ANGULAR || attribute == SequenceAttributes.MOTOR_ENABLED_LINEAR || attribute == SequenceAttributes.MOTOR_ENABLED_ANGULAR ||
                attribute == SequenceAttributes.RANGE_ENABLED_LINEAR || attribute == SequenceAttributes.RANGE_ENABLED_ANGULAR)
            {
                return BoolAttribute.Convert(val).ToString();
            }

            if (attribute == SequenceAttributes.LOCK_FORCE || attribute == SequenceAttributes.MOTOR_FORCE || attribute == SequenceAttributes.RANGE_FORCE)
            {
                switch (ctype)
                {
                    case ConstraintType.HINGE: return new TorqueMeasurementUnit(units).Format(val);
                    case ConstraintType.PRISMATIC: return new ForceMeasurementUnit(units).Format(val);
                    default: throw new Exception("Unknown textbox type");
                }
            }

            if (attribute == SequenceAttributes.RANGE_RANGE)
            {
                switch (ctype)
                {
                    case ConstraintType.HINGE: return new AngleMeasurementUnit(units).Format(val);
                    case ConstraintType.PRISMATIC: return new DistanceMeasurementUnit(units).Format(val);
                    default: throw new Exception("Unknown textbox type");
                }
            }

            if (attribute == SequenceAttributes.MOTOR_VELOCITY)
            {
                switch (ctype)
                {
                    case ConstraintType.HINGE: return new AngularSpeedMeasurementUnit(units).Format(val);
                    case ConstraintType.PRISMATIC: return new LinearSpeedMeasurementUnit(units).Format(val);
                    default: throw new Exception("Unknown textbox type");
                }
            }

            if (attribute == SequenceAttributes.LOCK_ELASTICITY_LINEAR || attribute == SequenceAttributes.MOTOR_ELASTICITY_LINEAR || attribute == SequenceAttributes.RANGE_ELASTICITY_LINEAR)
            {
                return new LinearElasticityMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_DAMPING_LINEAR || attribute == SequenceAttributes.MOTOR_DAMPING_LINEAR || attribute == SequenceAttributes.RANGE_DAMPING_LINEAR)
            {
                return new LinearDampingMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_ELASTICITY_ANGULAR || attribute == SequenceAttributes.MOTOR_ELASTICITY_ANGULAR || attribute == SequenceAttributes.RANGE_ELASTICITY_ANGULAR)
            {
                return new AngularElasticityMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_DAMPING_ANGULAR || attribute == SequenceAttributes.MOTOR_DAMPING_ANGULAR || attribute == SequenceAttributes.RANGE_DAMPING_ANGULAR)
            {
                return new AngularDampingMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_FORCE_LINEAR || attribute == SequenceAttributes.MOTOR_FORCE_LINEAR || attribute == SequenceAttributes.RANGE_FORCE_LINEAR)
            {
                return new ForceMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_FORCE_ANGULAR || attribute == SequenceAttributes.MOTOR_FORCE_ANGULAR || attribute == SequenceAttributes.RANGE_FORCE_ANGULAR)
            {
                return new TorqueMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.RANGE_RANGE_LINEAR)
            {
                return new DistanceMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.RANGE_RANGE_ANGULAR)
            {
                return new AngleMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.MOTOR_VELOCITY_LINEAR)
            {
                return new LinearSpeedMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.MOTOR_VELOCITY_ANGULAR)
            {
                return new AngularSpeedMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_POSITION)
            {
                // useState is checked only for the three lock-position attributes. When set, the
                // stored value is ignored and the current-position text is shown instead of a
                // number.
                if (useState)
                {
                    return Properties.Resources.CurrentPositionText;
                }
                switch (ctype)
                {
                    case ConstraintType.HINGE: return new AngleMeasurementUnit(units).Format(val);
                    case ConstraintType.PRISMATIC: return new DistanceMeasurementUnit(units).Format(val);
                    default: throw new Exception("Unknown textbox type");
                }
            }

            if (attribute == SequenceAttributes.LOCK_POSITION_LINEAR)
            {
                if (useState)
                {
                    return Properties.Resources.CurrentPositionText;
                }
                return new DistanceMeasurementUnit(units).Format(val);
            }

            if (attribute == SequenceAttributes.LOCK_POSITION_ANGULAR)
            {
                if (useState)
                {
                    return Properties.Resources.CurrentPositionText;
                }
                return new AngleMeasurementUnit(units).Format(val);
            }

            throw new Exception("Unknown textbox type");
        }

        /// <summary>
        /// This rebuilds rendering and commits only when the followed object still exists and
        /// either its master's UpdateState has changed since the last stored value or forceUpdate
        /// is set. Storing the new state afterwards makes repeated calls do nothing until the
        /// master changes again.
        /// </summary>
        public void UpdateConstraint(bool forceUpdate, DynamicsObjects dos)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                if (!DesignToFollow.IsDeleted && (AttachmentUpdateState != DesignToFollow.Master.UpdateState ||
                    forceUpdate))
                {
                    UpdateRendering(dos, false);
                    Commit();
                    AttachmentUpdateState = DesignToFollow.Master.UpdateState;
                }
            }
        }

        public void UpdateAlive(DynamicsObjects dos)
        {
            // The invalid flag is sticky. Once it is true it stays true, and the short-circuit
            // skips the rigid-parent check.
            m_isInvalid = m_isInvalid || HasSameRigidParentRigidBody(dos);
        }

        void UpdateEndTime(DynamicsObjects dos, double time)
        {
            // Does nothing when there is no Controller.
            Controller?.AcceptableEndTimeCalculate(dos, time);
        }

        //SEQUENCING
        public int AddOperation(DynamicsObjects dos, int attribute, double time)
        {
            // The five sequence lists must stay the same length. Every add and remove touches all
            // of them, in the same order.
            using (new ScopeDocumentUnlocker(Controller))
            {
                // The primary value is a snapshot of the current property for the attribute.
                // Enabled flags are stored through BoolAttribute.Convert.
                m_sequenceValues.Add(GetValueFromAttribute(attribute));
                m_sequenceAttributes.Add(attribute);
                m_sequenceTimes.Add(time);
                // The secondary value holds the max half of min/max pairs (force limits and range
                // bounds). For every other attribute it is 0.0.
                m_sequenceSecondaryValues.Add(GetSecondaryValueFromAttribute(attribute));
                m_sequenceUseStates.Add(false);
                Commit();
                UpdateEndTime(dos, time);
                UpdateRendering(dos, false);
                // The returned index is where the new entry sits, valid until an earlier entry is
                // removed.
                return m_sequenceAttributes.Count - 1;
            }
        }

        public void RemoveOperation(DynamicsObjects dos, int index)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                double oldTime = m_sequenceTimes[index];
                // Each entry after index moves down one slot, and the now-duplicate last slot is
                // trimmed below. Example: removing index 1 from [a,b,c] gives [a,c,c], then [a,c].
                for (int i = index; i < m_sequenceAttributes.Count - 1; i++)
                {
                    m_sequenceAttributes[i] = m_sequenceAttributes[i + 1];
                    m_sequenceTimes[i] = m_sequenceTimes[i + 1];
                    m_sequenceValues[i] = m_sequenceValues[i + 1];
                    m_sequenceSecondaryValues[i] = m_sequenceSecondaryValues[i + 1];
                    m_sequenceUseStates[i] = m_sequenceUseStates[i + 1];
                }

                m_sequenceAttributes.RemoveRange(m_sequenceAttributes.Count - 1, 1);
                m_sequenceTimes.RemoveRange(m_sequenceTimes.Count - 1, 1);
                m_sequenceValues.RemoveRange(m_sequenceValues.Count - 1, 1);
                m_sequenceSecondaryValues.RemoveRange(m_sequenceSecondaryValues.Count - 1, 1);
                m_sequenceUseStates.RemoveRange(m_sequenceUseStates.Count - 1, 1);
                // Unlike AddOperation, this commit keeps the stored update state.
                CommitWithoutDestroyingUpdateState();
                // A null dos skips both the rendering refresh and the end-time update.
                if (dos != null) //if set, update. if set to null then assume caller will later call UpdateRendering
                {
                    UpdateRendering(dos, false);
                    // A negative time skips the end-time update. MoveBackOperations relies on
                    // this, because the entries it removes all have negative times.
                    if (oldTime >= 0) //if there was a time for the operation, update the end time
                    {
                        UpdateEndTime(dos, oldTime);
                    }
                }
            }
        }

        public void RemoveOperations(DynamicsObjects dos, List<int> indexes)
        {
            // Indexes are removed in ascending order. Each earlier removal shifts the later
            // entries down by one, so the i-th index is reduced by i. Example: {5, 2} sorts to 2,
            // 5; index 2 is removed, then index 5 - 1 = 4.
            var orderSel = indexes.OrderBy(i => i);
            for (int i = 0; i < orderSel.Count(); i++)
            {
                RemoveOperation(dos, orderSel.ElementAt(i) - i);
            }
        }

        /// <summary>
        /// Replaces all five lists with fresh empty ones. The end time is then recomputed from the
        /// earliest removed time.
        /// </summary>
        public void ClearOperations(DynamicsObjects dos)
        {
            using (new ScopeDocumentUnlocker(Controller))
            {
                m_sequenceAttributes = new List<int>();
                // With no operations, minTime stays positive infinity and is passed on as is.
                double minTime = double.PositiveInfinity;
                foreach (double d in m_sequenceTimes)
                {
                    if (d < minTime) { minTime = d; }
                }

                m_sequenceTimes = new List<double>();
                m_sequenceValues = new List<double>();
                m_sequenceSecondaryValues = new List<double>();
                m_sequenceUseStates = new List<bool>();
                CommitWithoutDestroyingUpdateState();
                UpdateRendering(dos, false);
                Controller?.AcceptableEndTimeCalculate(dos, minTime);
            }
        }

        /// <summary>
        /// Every operation time is shifted earlier by time, in place. Entries that fall below zero
        /// are then removed.
        /// </summary>
        public void MoveBackOperations(DynamicsObjects dos, double time)
        {
            List<int> indexesToRemove = new List<int>();
            for (int i = 0; i < m_sequenceTimes.Count; i++)
            {
                m_sequenceTimes[i] = m_sequenceTimes[i] - time;
                if (m_sequenceTimes[i] < 0)
                {
                    // The indexes are gathered in ascending order, which is the order
                    // RemoveOperations sorts them into anyway.
                    indexesToRemove.Add(i);
                }
            }

            RemoveOperations(dos, indexesToRemove);
        }

        public void SetOperationTime(DynamicsObjects dos, int index, double time)
        {
            // An index at or past the end of the sequence is ignored without error.
            if (m_sequenceAttributes.Count > index)
            {
                using (new ScopeDocumentUnlocker(Controller))
                {
                    var oldTime = m_sequenceTimes[index];
                    m_sequenceTimes[index] = time;
                    Commit();
                    // Both the old and the new time go to the controller, so either one can affect
                    // the recomputed end time.
                    Controller?.AcceptableEndTimeCalculate(dos, oldTime, time);
                }
            }
        }

        public void SetOperationValue(DynamicsObjects dos, int index, double value, double secondaryValue,
            bool useSecondaryValue)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (new ScopeDocumentUnlocker(Controller))
                {
                    m_sequenceValues[index] = value;
                    // The secondary value is written only when asked. The three-argument overload
                    // passes false, so it leaves the max half of a pair unchanged.
                    if (useSecondaryValue)
                    {
                        m_sequenceSecondaryValues[index] = secondaryValue;
                    }

                    Commit();
                    // A null dos skips rendering and the end-time recalculation. The values are
                    // still committed.
                    if (dos != null)
                    {
                        UpdateRendering(dos, false);
                    }

                    if (dos != null)
                    {
                        Controller?.AcceptableEndTimeCalculate(dos, m_sequenceTimes[index]);
                    }
                }
            }
        }

        public void SetOperationValue(DynamicsObjects dos, int index, double value)
        {
            SetOperationValue(dos, index, value, 0, false);
        }

        public void SetOperationUseState(DynamicsObjects dos, int index, bool state)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (new ScopeDocumentUnlocker(Controller))
                {
                    m_sequenceUseStates[index] = state;
                    Commit();
                    Controller?.AcceptableEndTimeCalculate(dos, m_sequenceTimes[index]);
                }
            }
        }

        /// <summary>
        /// Turns an enabled flag into 1.0 or 0.0, so multiplying a current force by it reports zero
        /// for a disabled motor, lock or range.
        /// </summary>
        double bool2Double(bool enabled)
        {
            return enabled ? 1.0 : 0.0;
        }

        /// <summary>
        /// Reads the current property value that matches a sequence attribute. Force attributes
        /// return the min force and range attributes return the range min.
        /// GetSecondaryValueFromAttribute supplies the max. An attribute without a case throws.
        /// </summary>
        double GetValueFromAttribute(int attribute)
        {
            switch (attribute)
            {
                case SequenceAttributes.MOTOR_ENABLED:
                    return BoolAttribute.Convert(MotorEnabled);
                case SequenceAttributes.MOTOR_ENABLED_LINEAR:
                    return BoolAttribute.Convert(LinearMotorEnabled);
                case SequenceAttributes.MOTOR_ENABLED_ANGULAR:
                    return BoolAttribute.Convert(AngularMotorEnabled);
                case SequenceAttributes.MOTOR_VELOCITY:
                    return MotorSpeed;
                case SequenceAttributes.MOTOR_VELOCITY_LINEAR:
                    return LinearMotorSpeed;
                case SequenceAttributes.MOTOR_VELOCITY_ANGULAR:
                    return AngularMotorSpeed;
                case SequenceAttributes.MOTOR_FORCE:
                    return MotorMinForce;
                case SequenceAttributes.MOTOR_FORCE_LINEAR:
                    return LinearMotorMinForce;
                case SequenceAttributes.MOTOR_FORCE_ANGULAR:
                    return AngularMotorMinForce;
                case SequenceAttributes.MOTOR_ELASTICITY:
                    return MotorElasticity;
                case SequenceAttributes.MOTOR_ELASTICITY_LINEAR:
                    return LinearMotorElasticity;
                case SequenceAttributes.MOTOR_ELASTICITY_ANGULAR:
                    return AngularMotorElasticity;
                case SequenceAttributes.MOTOR_DAMPING:
                    return MotorDamping;
                case SequenceAttributes.MOTOR_DAMPING_LINEAR:
                    return LinearMotorDamping;
                case SequenceAttributes.MOTOR_DAMPING_ANGULAR:
                    return AngularMotorDamping;
                case SequenceAttributes.LOCK_ENABLED:
                    return BoolAttribute.Convert(LockEnabled);
                case SequenceAttributes.LOCK_ENABLED_LINEAR:
                    return BoolAttribute.Convert(LinearLockEnabled);
                case SequenceAttributes.LOCK_ENABLED_ANGULAR:
                    return BoolAttribute.Convert(AngularLockEnabled);
                case SequenceAttributes.LOCK_POSITION:
                    return LockPosition;
                case SequenceAttributes.LOCK_POSITION_LINEAR:
                    return LinearLockPosition;
                case SequenceAttributes.LOCK_POSITION_ANGULAR:
                    return AngularLockPosition;
                case SequenceAttributes.LOCK_FORCE:
                    return LockMinForce;
                case SequenceAttributes.LOCK_FORCE_LINEAR:
                    return LinearLockMinForce;
                case SequenceAttributes.LOCK_FORCE_ANGULAR:
                    return AngularLockMinForce;
                case SequenceAttributes.LOCK_ELASTICITY:
                    return LockElasticity;
                case SequenceAttributes.LOCK_ELASTICITY_LINEAR:
                    return LinearLockElasticity;
                case SequenceAttributes.LOCK_ELASTICITY_ANGULAR:
                    return AngularLockElasticity;
                case SequenceAttributes.LOCK_DAMPING:
                    return LockDamping;
                case SequenceAttributes.LOCK_DAMPING_LINEAR:
                    return LinearLockDamping;
                case SequenceAttributes.LOCK_DAMPING_ANGULAR:
                    return AngularLockDamping;
                case SequenceAttributes.RANGE_ENABLED:
                    return BoolAttribute.Convert(RangeEnabled);
                case SequenceAttributes.RANGE_ENABLED_LINEAR:
                    return BoolAttribute.Convert(LinearRangeEnabled);
                case SequenceAttributes.RANGE_ENABLED_ANGULAR:
                    return BoolAttribute.Convert(AngularRangeEnabled);
                case SequenceAttributes.RANGE_RANGE:
                    return RangeMin;
                case SequenceAttributes.RANGE_RANGE_LINEAR:
                    return LinearRangeMin;
                case SequenceAttributes.RANGE_RANGE_ANGULAR:
                    return AngularRangeMin;
                case SequenceAttributes.RANGE_FORCE:
                    return RangeMinForce;
                case SequenceAttributes.RANGE_FORCE_LINEAR:
                    return LinearRangeMinForce;
                case SequenceAttributes.RANGE_FORCE_ANGULAR:
                    return AngularRangeMinForce;
                case SequenceAttributes.RANGE_ELASTICITY:
                    return RangeElasticity;
                case SequenceAttributes.RANGE_ELASTICITY_LINEAR:
                    return LinearRangeElasticity;
                case SequenceAttributes.RANGE_ELASTICITY_ANGULAR:
                    return AngularRangeElasticity;
                case SequenceAttributes.RANGE_DAMPING:
                    return RangeDamping;
                case SequenceAttributes.RANGE_DAMPING_LINEAR:
                    return LinearRangeDamping;
                case SequenceAttributes.RANGE_DAMPING_ANGULAR:
                    return AngularRangeDamping;
                case SequenceAttributes.GENERAL_ENABLED:
                    return BoolAttribute.Convert(m_isEnabled);
            }

            throw new Exception();
        }

        /// <summary>
        /// Gives the max half of min/max pairs. Every other attribute gets 0.0, so attributes
        /// without a pair still store a value in the parallel secondary list.
        /// </summary>
        double GetSecondaryValueFromAttribute(int attribute)
        {
            switch (attribute)
            {
                case SequenceAttributes.MOTOR_FORCE:
                    return MotorMaxForce;
                case SequenceAttributes.MOTOR_FORCE_LINEAR:
                    return LinearMotorMaxForce;
                case SequenceAttributes.MOTOR_FORCE_ANGULAR:
                    return AngularMotorMaxForce;
                case SequenceAttributes.LOCK_FORCE:
                    return LockMaxForce;
                case SequenceAttributes.LOCK_FORCE_LINEAR:
                    return LinearLockMaxForce;
                case SequenceAttributes.LOCK_FORCE_ANGULAR:
                    return AngularLockMaxForce;
                case SequenceAttributes.RANGE_RANGE:
                    return RangeMax;
                case SequenceAttributes.RANGE_RANGE_LINEAR:
                    return LinearRangeMax;
                case SequenceAttributes.RANGE_RANGE_ANGULAR:
                    return AngularRangeMax;
                case SequenceAttributes.RANGE_FORCE:
                    return RangeMaxForce;
                case SequenceAttributes.RANGE_FORCE_LINEAR:
                    return LinearRangeMaxForce;
                case SequenceAttributes.RANGE_FORCE_ANGULAR:
                    return AngularRangeMaxForce;
            }

            return 0.0;
        }

        /// <summary>
        /// Copies the engine constraint's current state into the wrapper's properties. It handles
        /// HINGE, PRISMATIC and DISTANCE on one-DOF constraints and CYLINDRICAL on two-DOF ones.
        /// Any other pairing leaves the properties unchanged.
        /// </summary>
        void UpdateConstraintData(Constraint constraint)
        {
            if (constraint is Constraint1DOF c1)
            {
                if (CType == ConstraintType.HINGE) //Rotation
                {
                    AngularPosition = c1.getAngle();
                    // The winding number is read from the attachment pair's angle 0. It records
                    // full turns, which the bare angle alone does not carry.
                    var angle = RotationalAngle.safeCast(c1.getAttachmentPair().getAngle(0));
                    long winding = angle.getWindingNumber();
                    m_angularWindingNumber = winding;
                    CurrentMotorTorque = bool2Double(c1.getMotor1D().getEnable()) * c1.getMotor1D().getCurrentForce();
                    CurrentLockTorque = bool2Double(c1.getLock1D().getEnable()) * c1.getLock1D().getCurrentForce();
                    CurrentRangeTorque = bool2Double(c1.getRange1D().getEnable()) * c1.getRange1D().getCurrentForce();
                }
                else if (CType == ConstraintType.PRISMATIC) //Translation
                {
                    // For a prismatic constraint, the single coordinate from getAngle is stored as
                    // the linear position.
                    LinearPosition = c1.getAngle();
                    CurrentMotorForce = bool2Double(c1.getMotor1D().getEnable()) * c1.getMotor1D().getCurrentForce();
                    CurrentLockForce = bool2Double(c1.getLock1D().getEnable()) * c1.getLock1D().getCurrentForce();
                    CurrentRangeForce = bool2Double(c1.getRange1D().getEnable()) * c1.getRange1D().getCurrentForce();
                }
                else if (CType == ConstraintType.DISTANCE) //Spring
                {
                    Vec3 force;
                    Vec3 torque;
                    force = new Vec3();
                    torque = new Vec3();
                    ulong numBody = constraint.getNumBodies();
                    RigidBody.MotionControl mcontrol = constraint.getBodyAt(0).getMotionControl();
                    // With one body, index 0 is used. With two, the first body is used if it is
                    // dynamic, and otherwise the second. Example: a static first body and a
                    // dynamic second body give bodyIndex 1.
                    int bodyIndex = numBody == 1 ? 0 : mcontrol == RigidBody.MotionControl.DYNAMICS ? 0 : 1;
                    c1.getLastForce((ulong)bodyIndex, ref force, ref torque);
                    // Only the magnitude of the force on the chosen body is kept. The torque is
                    // read but not used.
                    CurrentSpringForce = force.length();
                }
            }
            else if (constraint is Constraint2DOF c2)
            {
                if (CType == ConstraintType.CYLINDRICAL) //Cylindrical
                {
                    // The FIRST degree of freedom is the linear one and the SECOND the angular
                    // one. The winding number therefore comes from attachment pair angle 1.
                    LinearPosition = c2.getAngle(Constraint2DOF.DOF.FIRST);
                    AngularPosition = c2.getAngle(Constraint2DOF.DOF.SECOND);
                    var angle = RotationalAngle.safeCast(c2.getAttachmentPair().getAngle(1));
                    long winding = angle.getWindingNumber();
                    m_angularWindingNumber = winding;
                    CurrentMotorForce =
                        bool2Double(c2.getMotor1D(Constraint2DOF.DOF.FIRST).getEnable()) *
                        c2.getMotor1D(Constraint2DOF.DOF.FIRST).getCurrentForce();
                    CurrentLockForce =
                        bool2Double(c2.getLock1D(Constraint2DOF.DOF.FIRST).getEnable()) *
                        c2.getLock1D(Constraint2DOF.DOF.FIRST).getCurrentForce();
                    CurrentRangeForce =
                        bool2Double(c2.getRange1D(Constraint2DOF.DOF.FIRST).getEnable()) *
                        c2.getRange1D(Constraint2DOF.DOF.FIRST).getCurrentForce();

                    CurrentMotorTorque =
                        bool2Double(c2.getMotor1D(Constraint2DOF.DOF.SECOND).getEnable()) *
                        c2.getMotor1D(Constraint2DOF.DOF.SECOND).getCurrentForce();
                    CurrentLockTorque =
                        bool2Double(c2.getLock1D(Constraint2DOF.DOF.SECOND).getEnable()) *
                        c2.getLock1D(Constraint2DOF.DOF.SECOND).getCurrentForce();
                    CurrentRangeTorque =
                        bool2Double(c2.getRange1D(Constraint2DOF.DOF.SECOND).getEnable()) *
                        c2.getRange1D(Constraint2DOF.DOF.SECOND).getCurrentForce();
                }
            }
        }

        //0 = use distances
        //1 = used angles
        //2 = use linear speed
        //3 = use linear accell
        double ConvertToThreshold(int tolerance)
        {
            // A negative tolerance means no threshold at all. Values above 3 fall through to the
            // final constant.
            if (tolerance < 0)
            {
                //no waiting, infinity threshold
                return double.PositiveInfinity;
            }

            if (tolerance == 0)
            {
                //use NUT distances
                return 1;
            }

            if (tolerance == 1)
            {
                //use radian angles
                return 0.25;
            }

            if (tolerance == 2)
            {
                //use NUT linear speed (per second)
                return DEFAULT_MOTOR_LINEAR_SPEED;
            }

            if (tolerance == 3)
            {
                //use NUT linear accell (per second per second)
                return 0.025;
            }

            return 0.0075;
        }

        /// <summary>
        /// With an engine constraint, the change since the original placement is current transform
        /// times the inverse of m_origTransform. That change moves the line and the base hook. The
        /// attachment hook gets the same treatment from the attachment transform. Force data is
        /// then read back. Without an engine constraint, the delta comes from Base's composite
        /// placement instead.
        /// </summary>
        public void PushTransform(Constraint constraint, DynamicsObjects dos)
        {
            if (constraint != null)
            {
                var mat = PhysicsUtils.GetConstraintBaseTransform(constraint) * m_origTransform.Inverse;
                TempTransform(mat);
                if (GetBaseHook(true) != null)
                {
                    HookWrapper.TryGetWrapper(GetBaseHook(true)).DoTransform(mat, false);
                }

                // The attachment hook moves only when there is an Attachment and a hook for it.
                if (Attachment != null && GetAttachHook(true) != null)
                {
                    var mat2 = PhysicsUtils.GetConstraintAttachmentTransform(constraint) *
                               m_origTransformAttachment.Inverse;
                    HookWrapper.TryGetWrapper(GetAttachHook(true)).DoTransform(mat2, false);
                }

                UpdateConstraintData(constraint);
            }
            else
            {
                var transform = ConversionUtils.GetCompositePlacementMatrix(Base) * m_origTransform.Inverse;
                TempTransform(transform);
            }

            Commit();
        }

        public override bool TryGetTransformFrame(out Frame frame, out Transformations transformations)
        {
            Matrix mat;
            // During simulation the original transform is used, not one recomputed from the loaded
            // dynamics objects.
            if (Controller != null && Controller.IsSimulating)
            {
                mat = OriginalTransform;
            }
            else
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
                mat = GetTransformation(dos);
            }

            Frame? f = ConversionUtils.ConvertToFrame(mat);
            // When the matrix gives no frame, one is built at the line midpoint with its normal
            // along the line. Example: for a line along Z, xAxis = Y × Z = X and yAxis = Z × X =
            // Y.
            if (!f.HasValue)
            {
                Point mid = ConversionUtils.Add(LineStart, LineEnd) * 0.5;
                Direction dir = (LineEnd - LineStart).Direction;
                // A zero-length line falls back to the Z direction.
                if (dir.IsZero)
                {
                    dir = Direction.DirZ;
                }

                Direction xAxis = Vector.Cross(Vector.Create(0, 1, 0), dir.UnitVector).Direction;
                // A line parallel to Y makes the first cross product zero, so the X axis is used
                // instead.
                if (xAxis.IsZero)
                {
                    xAxis = Vector.Cross(Vector.Create(1, 0, 0), dir.UnitVector).Direction;
                }

                Direction yAxis = Vector.Cross(dir.UnitVector, xAxis.UnitVector).Direction;
                f = Frame.Create(mid, xAxis, yAxis);
            }

            frame = f.Value;
            // A DISTANCE constraint can only be moved, and no other transformations are offered
            // for it.
            if (CType != ConstraintType.DISTANCE)
                transformations = Transformations.AllParentRelative;
            else
                transformations = Transformations.Translation;
            return true;
        }

        public void TempTransform(Matrix trans)
        {
            TempLineTransform(trans);
        }

        /// <summary>
        /// Runs only on the first move. It respaces the constraints left at the shared center, then
        /// marks this one as moved so later moves skip this block.
        /// </summary>
        void OnMove()
        {
            if (!m_hasMovedFromOriginal)
            {
                var dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
                //Move all the constraints that share the same starting position
                Point start = LineCenter;
                List<ConstraintWrapper> constraintsWithSameCenter = new List<ConstraintWrapper>();
                foreach (ConstraintWrapper otherCons in dos.Constraints)
                {
                    // This one is excluded by reference, so only the others are respaced.
                    if (!otherCons.IsDeleted && (Object)otherCons.Subject != (Object)Subject &&
                        (otherCons.LineCenter - start).Magnitude < CONSTRAINT_EPSILON && !otherCons.HasMovedFromOriginal)
                    {
                        constraintsWithSameCenter.Add(otherCons);
                    }
                }

                // The n remaining constraints share slots k/(n+1). Example: n = 2 gives 1/3 and
                // 2/3, with reversed lines mirrored to 1 minus the slot.
                double third = 1 / (double)(constraintsWithSameCenter.Count + 1);
                var vect = LineEnd - LineStart;
                for (int i = 0; i < constraintsWithSameCenter.Count; i++)
                {
                    if (Vector.Dot(vect, constraintsWithSameCenter[i].LineEnd - constraintsWithSameCenter[i].LineStart) <
                        0)
                    {
                        constraintsWithSameCenter[i].Offset = 1.0 - (i + 1) * third;
                    }
                    else
                    {
                        constraintsWithSameCenter[i].Offset = (i + 1) * third;
                    }
                }

                m_hasMovedFromOriginal = true;
                Commit();
            }
        }

        public override void Transform(Matrix trans, bool final)
        {
            Window w = Window.ActiveWindow;
            // Until it has been moved once, a constraint ignores the transform while the active
            // window's selection holds any rigid body, sub rigid body or geometry.
            if (!m_hasMovedFromOriginal && w != null)
            {
                DynamicsObjectsSelection dos = StructureUtils.LoadDynamicsObjectsSelection(w);
                if (dos.RigidBodies.Count > 0 || dos.SubRigidBodies.Count > 0 || dos.Geometries.Count > 0 ||
                    dos.GeometriesWithGeometriesFromDesignObjects.Count > 0)
                {
                    return;
                }
            }

            // OnMove must run before LineTransform, so that LineCenter still shows the shared
            // center it is matched against.
            OnMove();
            LineTransform(trans);

            // Each hook moves with the line when it has a wrapper. A missing hook is skipped.
            HookWrapper h = HookWrapper.TryGetWrapper(GetBaseHook(true));
            if (h != null)
            {
                h.InternalTransform(trans, final);
            }

            HookWrapper ha = HookWrapper.TryGetWrapper(GetAttachHook(true));
            if (ha != null)
            {
                ha.InternalTransform(trans, final);
            }

            Commit();
        }

        /// <summary>
        /// Rendering is refreshed only when asked, using freshly loaded dynamics objects. The
        /// commit always happens.
        /// </summary>
        public void DoCommit(bool updateRendering = false)
        {
            if (updateRendering)
            {
                var dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
                UpdateRendering(dos, false);
            }

            Commit();
        }

        public void UpdatePosition(Matrix newPlacement)
        {
            // The line is first transformed by the stored matrix, and only then is that matrix
            // replaced by newPlacement. Swapping the two lines would apply the new placement
            // instead.
            LineTransform(m_origTransform);
            m_origTransform = newPlacement;
        }

        public void OnMasterChanged()
        {
        }

        /// <summary>
        /// A type outside NameList falls back to the default constraint name.
        /// </summary>
        public static string NameFromType(int type)
        {
            if (0 <= type && type < NameList.Length)
            {
                return NameList[type];
            }

            return Properties.Resources.DefaultConstraintName;
        }

        /// <summary>
        /// Unlike NameFromType, a type outside the list throws instead of falling back.
        /// </summary>
        public static string AgXNameFromType(int type)
        {
            if (0 <= type && type < AgXNameList.Length)
            {
                return AgXNameList[type];
            }

            throw new Exception("AgXNameFromType parameter type outside of range.");
        }
    }
#pragma warning restore 0618
}
