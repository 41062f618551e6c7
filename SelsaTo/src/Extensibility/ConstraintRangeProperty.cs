/*
 * Exposes a constraint's one-dimensional range limit as property entries over ConstraintWrapper:
 * an enable flag, min and max bounds, min and max force or torque limits, elasticity, damping, and
 * read-only current force and torque. For each of these, a general class works on the Range*
 * wrapper members. Linear and Angular subclasses pass a label prefix and switch to the
 * LinearRange* or AngularRange* members and to the HasLinearRange1D or HasAngularRange1D checks.
 * General classes pick their unit from CType: HINGE gives angular units and PRISMATIC gives linear
 * ones, while the prefixed subclasses use one fixed unit. Max force and torque setters reject
 * negatives, and elasticity setters reject non-positive values.
 */
using System;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;

namespace SelsaTo.Extensibility
{
    class ConstraintRange1DEnableProperty : PropertyUtils.EnableBooleanSimpleProperty<ConstraintWrapper>
    {
        /// <summary>
        /// The parameterless form takes its prefix from PropertyUtils.EmptyString(), and the label
        /// then shows the range-options text with whatever that returns in front.
        /// </summary>
        public ConstraintRange1DEnableProperty() : this(PropertyUtils.EmptyString()) {}
		/// <summary>
		/// type is called inside the lambda, so the prefix is fetched each time the label is built
		/// rather than once at construction.
		/// </summary>
		public ConstraintRange1DEnableProperty(Func<String> type) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions) {}

        /// <summary>
        /// Decides whether the flag is offered at all: the wrapper must report a one-dimensional
        /// range.
        /// </summary>
        protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
        {
            return (wrapper.HasRange1D);
        }

        protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return (wrapper.RangeEnabled);
        }

        protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.RangeEnabled = value;
        }
    }

    class ConstraintRange1DLinearEnableProperty : ConstraintRange1DEnableProperty
    {
        /// <summary>
        /// The prefix is the linear text plus a space. The overrides below send every access to the
        /// Linear* members, so this property never reads or writes RangeEnabled.
        /// </summary>
        public ConstraintRange1DLinearEnableProperty() : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ") { }

		protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
		{
			return (wrapper.HasLinearRange1D);
		}

		protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.LinearRangeEnabled);
		}

		protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
		{
			wrapper.LinearRangeEnabled = value;
		}
	}

    class ConstraintRange1DAngularEnableProperty : ConstraintRange1DEnableProperty
    {
		/// <summary>
		/// Same pattern as the linear variant, bound to the angular enable and presence members.
		/// </summary>
		public ConstraintRange1DAngularEnableProperty() : base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ") { }

		protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
		{
			return (wrapper.HasAngularRange1D);
		}

		protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.AngularRangeEnabled);
		}

		protected override void SetBooleanValue(ConstraintWrapper wrapper, bool value, DynamicsObjects dos)
		{
			wrapper.AngularRangeEnabled = value;
		}
	}

    /// <summary>
    /// Shared base for the range bounds. The bool goes unchanged to RangeRangeProperty: the Min
    /// subclasses pass true and the Max ones pass false. Both the Min and the Max accessors are
    /// supplied here, so either variant finds its side.
    /// </summary>
    abstract class ConstraintRange1DRangeProperty : RangeRangeProperty
    {
		public ConstraintRange1DRangeProperty(bool min) : this(PropertyUtils.EmptyString(), min) { }

		public ConstraintRange1DRangeProperty(Func<String> type, bool min) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, min) { }


		/// <summary>
		/// General bounds are shown whenever HasRange1D holds; RangeEnabled is not consulted.
		/// </summary>
		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return (wrapper.HasRange1D);
        }

        /// <summary>
        /// HINGE bounds are shown as angles and PRISMATIC bounds as distances. Any other type falls
        /// back to the unit that RangeRangeProperty provides.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch(wrapper.CType) {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return new AngleMeasurementUnit(units);

                case ConstraintWrapper.ConstraintType.PRISMATIC:
					return new DistanceMeasurementUnit(units);
            }
            return(base.GetDoubleUnit(wrapper, units));
        }
        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.RangeMin);
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.RangeMax);
        }

        /// <summary>
        /// There is no ordering check. A min above the current max is stored as given and still
        /// returns true.
        /// </summary>
        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.RangeMin = value;
            return (true);
        }

        /// <summary>
        /// The max bound is likewise stored without any check against the min.
        /// </summary>
        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.RangeMax = value;
            return (true);
        }
    }

    /// <summary>
    /// Min flavour of the general bounds; all behaviour comes from the abstract base through the
    /// true flag.
    /// </summary>
    class ConstraintRange1DMinRangeProperty : ConstraintRange1DRangeProperty
    {
        public ConstraintRange1DMinRangeProperty() : base(true) { }
    }

    class ConstraintRange1DMaxRangeProperty : ConstraintRange1DRangeProperty
    {
		public ConstraintRange1DMaxRangeProperty() : base(false) { }
	}

	/// <summary>
	/// The linear bound always uses a distance unit, whatever CType is. It reads and writes
	/// LinearRangeMin/Max, so it stays separate from the general Range members.
	/// </summary>
	abstract class ConstraintRange1DLinearRangeProperty : ConstraintRange1DRangeProperty
    {
		public ConstraintRange1DLinearRangeProperty(bool min) : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ", min) {}

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasLinearRange1D);
		}

		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return (new DistanceMeasurementUnit(units));
        }
        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.LinearRangeMin);
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.LinearRangeMax);
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearRangeMin = value;
            return (true);
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.LinearRangeMax = value;
            return (true);
        }
    }

    class ConstraintRange1DLinearMinRangeProperty : ConstraintRange1DLinearRangeProperty
    {
        public ConstraintRange1DLinearMinRangeProperty() : base(true) { }
    }

    class ConstraintRange1DLinearMaxRangeProperty : ConstraintRange1DLinearRangeProperty
    {
		public ConstraintRange1DLinearMaxRangeProperty() : base(false) { }
    }

	/// <summary>
	/// Angular counterpart of the linear bounds: an angle unit for every CType, with
	/// AngularRangeMin/Max as storage.
	/// </summary>
	abstract class ConstraintRange1DAngularRangeProperty : ConstraintRange1DRangeProperty
    {
		public ConstraintRange1DAngularRangeProperty(bool min) : base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ", min) { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasAngularRange1D);
		}

		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return (new AngleMeasurementUnit(units));
        }
        protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.AngularRangeMin);
        }

        protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.AngularRangeMax);
        }

        protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularRangeMin = value;
            return (true);
        }

        protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularRangeMax = value;
            return (true);
        }
    }

    class ConstraintRange1DAngularMinRangeProperty : ConstraintRange1DAngularRangeProperty
    {
        public ConstraintRange1DAngularMinRangeProperty() : base(true) { }
    }

    class ConstraintRange1DAngularMaxRangeProperty : ConstraintRange1DAngularRangeProperty
    {
		public ConstraintRange1DAngularMaxRangeProperty() : base(false) { }
	}

	/// <summary>
	/// Force limits apply only to PRISMATIC constraints. The condition checks CType alone and
	/// ignores HasRange1D and RangeEnabled.
	/// </summary>
	abstract class ConstraintRange1DForceProperty : RangeForceLimitProperty
    {
		public ConstraintRange1DForceProperty(bool min) : this(PropertyUtils.EmptyString(), min) {}

        public ConstraintRange1DForceProperty(Func<String> type, bool min) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, min) { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC);
		}
	}

	class ConstraintRange1DMinForceProperty : ConstraintRange1DForceProperty
	{
		public ConstraintRange1DMinForceProperty() : base(true) {}

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return wrapper.RangeMinForce;
		}

		/// <summary>
		/// The min force limit accepts any value, negatives included, whereas the max limit below
		/// refuses them.
		/// </summary>
		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			wrapper.RangeMinForce = value;
			return (true);
		}
	}

	class ConstraintRange1DMaxForceProperty : ConstraintRange1DForceProperty
	{
		public ConstraintRange1DMaxForceProperty() : base(false) {}

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return wrapper.RangeMaxForce;
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			// For example, -5 returns false and RangeMaxForce stays unchanged, while 0 and
			// positive values are stored.
			if (value < 0) return (false);
			wrapper.RangeMaxForce = value;
			return (true);
		}
	}

	/// <summary>
	/// Replaces the PRISMATIC test with HasLinearRange1D, so the linear force limits appear
	/// whenever a linear range exists, regardless of CType.
	/// </summary>
	abstract class ConstraintRange1DLinearForceProperty : ConstraintRange1DForceProperty
	{
		public ConstraintRange1DLinearForceProperty(bool min) : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ", min) { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasLinearRange1D);
		}
	}

	class ConstraintRange1DLinearMinForceProperty : ConstraintRange1DLinearForceProperty
	{
		public ConstraintRange1DLinearMinForceProperty() : base(true) { }

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return (wrapper.LinearRangeMinForce);
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			// Like the general min force, the linear min force takes any sign.
			wrapper.LinearRangeMinForce = value;
			return (true);
		}
	}

	class ConstraintRange1DLinearMaxForceProperty : ConstraintRange1DLinearForceProperty
	{
		public ConstraintRange1DLinearMaxForceProperty() : base(false) { }

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return (wrapper.LinearRangeMaxForce);
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			if (value < 0) return (false);
			// Reached only for values of 0 or more; a negative input returns false above.
			wrapper.LinearRangeMaxForce = value;
			return (true);
		}
	}

	/// <summary>
	/// Torque limits show only for HINGE constraints. As in the force base, the test looks at CType
	/// alone.
	/// </summary>
	abstract class ConstraintRange1DTorqueProperty : RangeTorqueLimitProperty
	{
		public ConstraintRange1DTorqueProperty(bool min) : this(PropertyUtils.EmptyString(), min) { }

		public ConstraintRange1DTorqueProperty(Func<String> type, bool min) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, min) { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.CType == ConstraintWrapper.ConstraintType.HINGE);
		}
	}

	class ConstraintRange1DMinTorqueProperty : ConstraintRange1DTorqueProperty
	{
		public ConstraintRange1DMinTorqueProperty() : base(true) { }

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			// Reads RangeMinForce, the same wrapper member that the general min force property
			// uses. Because the general force and torque conditions test PRISMATIC and HINGE
			// respectively, only one of the two is offered for a given constraint, yet both share
			// this storage.
			return wrapper.RangeMinForce;
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			wrapper.RangeMinForce = value;
			return (true);
		}
	}

	class ConstraintRange1DMaxTorqueProperty : ConstraintRange1DTorqueProperty
	{
		public ConstraintRange1DMaxTorqueProperty() : base(false) { }
		
		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return wrapper.RangeMaxForce;
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			// Same non-negative rule as the max force limit, applied to the shared RangeMaxForce
			// member.
			if (value < 0) return (false);
			wrapper.RangeMaxForce = value;
			return (true);
		}
	}

	/// <summary>
	/// The condition switches to HasAngularRange1D and no longer depends on CType. Values go to
	/// AngularRangeMinForce and AngularRangeMaxForce.
	/// </summary>
	abstract class ConstraintRange1DAngularTorqueProperty : ConstraintRange1DTorqueProperty
	{
		public ConstraintRange1DAngularTorqueProperty(bool min) : base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ", min) { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasAngularRange1D);
		}
	}

	class ConstraintRange1DAngularMinTorqueProperty : ConstraintRange1DAngularTorqueProperty
	{
		public ConstraintRange1DAngularMinTorqueProperty() : base(true) { }

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return (wrapper.AngularRangeMinForce);
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			// The angular min torque is stored without a sign check.
			wrapper.AngularRangeMinForce = value;
			return (true);
		}
	}

	class ConstraintRange1DAngularMaxTorqueProperty : ConstraintRange1DAngularTorqueProperty
	{
		public ConstraintRange1DAngularMaxTorqueProperty() : base(false) { }

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return wrapper.AngularRangeMaxForce;
		}

		protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
		{
			// The angular max torque refuses negatives. For example, -1 leaves
			// AngularRangeMaxForce unchanged.
			if (value < 0) return (false);
			wrapper.AngularRangeMaxForce = value;
			return (true);
		}
	}

    /// <summary>
    /// Range elasticity, bounded by Interval.ElasticityInterval. Only the first label carries the
    /// type() prefix; the name label comes straight from the elasticity resource text.
    /// </summary>
    class ConstraintRange1DElasticityProperty : PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
    {
		public ConstraintRange1DElasticityProperty() : this(PropertyUtils.EmptyString()) { }

		public ConstraintRange1DElasticityProperty(Func<String> type):base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, () => SelsaTo.Properties.Resources.ElasticityPropertyText)
        {

        }
        protected override Interval GetInterval()
        {
            return (Interval.ElasticityInterval);
        }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return(wrapper.HasRange1D);
        }

        /// <summary>
        /// HINGE uses angular elasticity units and PRISMATIC uses linear ones; any other type uses
        /// the base unit.
        /// </summary>
        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch (wrapper.CType) {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return (new AngularElasticityMeasurementUnit(units));

                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    return (new LinearElasticityMeasurementUnit(units));
            }
            return (base.GetDoubleUnit(wrapper, units));
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.RangeElasticity);
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Zero is rejected as well as negatives: 0 returns false and leaves RangeElasticity
            // unchanged, while 0.001 is stored.
            if (value <= 0) return (false);
            wrapper.RangeElasticity = value;
            return (true);
        }
    }

    class ConstraintRange1DLinearElasticityProperty : ConstraintRange1DElasticityProperty
    {
		public ConstraintRange1DLinearElasticityProperty() : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ") { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasLinearRange1D);
		}

		/// <summary>
		/// Fixed linear elasticity unit, regardless of CType.
		/// </summary>
		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return (new LinearElasticityMeasurementUnit(units));
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.LinearRangeElasticity);
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Same strictly positive rule as the general elasticity, applied to
            // LinearRangeElasticity.
            if (value <= 0) return (false);
            wrapper.LinearRangeElasticity = value;
            return (true);
        }
    }

    class ConstraintRange1DAngularElasticityProperty : ConstraintRange1DElasticityProperty
    {
		public ConstraintRange1DAngularElasticityProperty() : base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ") { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasAngularRange1D);
		}

		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            // Fixed angular elasticity unit, regardless of CType.
            return (new AngularElasticityMeasurementUnit(units));
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.AngularRangeElasticity);
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            if (value <= 0) return (false);
            wrapper.AngularRangeElasticity = value;
            return (true);
        }
    }

    /// <summary>
    /// Damping follows the elasticity layout, with DampingInterval and damping units, and again
    /// with an unprefixed name label.
    /// </summary>
    class ConstraintRange1DDampingProperty : PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
    {
		public ConstraintRange1DDampingProperty() : this(PropertyUtils.EmptyString()) { }

		public ConstraintRange1DDampingProperty(Func<String> type) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, () => SelsaTo.Properties.Resources.DampingPropertyText)
        {

        }
        protected override Interval GetInterval()
        {
            return (Interval.DampingInterval);
        }

        /// <summary>
        /// Shown whenever a general range exists; RangeEnabled is not consulted.
        /// </summary>
        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return (wrapper.HasRange1D);
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            switch (wrapper.CType) {
                case ConstraintWrapper.ConstraintType.HINGE:
                    return (new AngularDampingMeasurementUnit(units));

                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    return (new LinearDampingMeasurementUnit(units));
            }
            return (base.GetDoubleUnit(wrapper, units));
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.RangeDamping);
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // Unlike elasticity, there is no sign check. Any value, including 0 or a negative, is
            // stored and true is returned.
            wrapper.RangeDamping = value;
            return (true);
        }
    }


    class ConstraintRange1DLinearDampingProperty : ConstraintRange1DDampingProperty
    {
		public ConstraintRange1DLinearDampingProperty() : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ") { }

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
		{
			return (wrapper.HasLinearRange1D);
		}

		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return (new LinearDampingMeasurementUnit(units));
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.LinearRangeDamping);
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            // The linear damping is likewise stored without a sign check.
            wrapper.LinearRangeDamping = value;
            return (true);
        }
    }

    class ConstraintRange1DAngularDampingProperty : ConstraintRange1DDampingProperty
    {
        public ConstraintRange1DAngularDampingProperty():base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ") { }

        protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper, DynamicsObjects dos)
        {
            return (wrapper.HasAngularRange1D);
        }

        protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
        {
            return (new AngularDampingMeasurementUnit(units));
        }

        protected override double GetDoubleValue(ConstraintWrapper wrapper)
        {
            return (wrapper.AngularRangeDamping);
        }

        protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
        {
            wrapper.AngularRangeDamping = value;
            return (true);
        }
    }

	/// <summary>
	/// Read-only display of the range force. One class serves both the general and the linear cases
	/// through m_isCylindrical.
	/// </summary>
	class ConstraintRange1DCurrentForceProperty : PropertyUtils.DoubleReadOnlyProperty<ConstraintWrapper>
	{
		/// <summary>
		/// Set once at construction; it decides which wrapper flags gate the display.
		/// </summary>
		private bool m_isCylindrical;

		public ConstraintRange1DCurrentForceProperty() : this(PropertyUtils.EmptyString()) { }

		public ConstraintRange1DCurrentForceProperty(Func<String> type) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, () => SelsaTo.Properties.Resources.CurrentConstraintForceText + " ")
		{
			// type is invoked once here, unlike in the labels. A null delegate yields null, and
			// null > 0 is false. The linear subclass passes the linear text plus a space, whose
			// length is at least 1, so that subclass always sets true.
			m_isCylindrical = type?.Invoke().Length > 0;
		}

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
		{
			// The linear case needs HasLinearRange1D and LinearRangeEnabled. Otherwise the general
			// range must exist, be linear (IsLinear) and be enabled. Both branches read the same
			// CurrentRangeForce value.
			return (m_isCylindrical ? wrapper.HasLinearRange1D && wrapper.LinearRangeEnabled :
									  wrapper.HasRange1D && wrapper.IsLinear && wrapper.RangeEnabled);
		}

		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
		{
			return (new ForceMeasurementUnit(units));
		}

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			// The value comes from the wrapper as it is; this class overrides no setter.
			return (wrapper.CurrentRangeForce);
		}
	}

	class ConstraintRange1DCurrentTorqueProperty : PropertyUtils.DoubleReadOnlyProperty<ConstraintWrapper>
	{
		private bool m_isCylindrical;

		public ConstraintRange1DCurrentTorqueProperty() : this(PropertyUtils.EmptyString()) { }

		public ConstraintRange1DCurrentTorqueProperty(Func<String> type) : base(() => type() + SelsaTo.Properties.Resources.ConstraintRangeOptions, () => SelsaTo.Properties.Resources.CurrentConstraintTorqueText + " ")
		{
			// Same one-time evaluation as in the force property: the angular subclass's prefix
			// always has length at least 1, so it takes the angular branch.
			m_isCylindrical = type?.Invoke().Length > 0;
		}

		protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
		{
			// Mirror of the force condition. The general branch requires !IsLinear where the force
			// one requires IsLinear, so for a given general range at most one of current force and
			// current torque is shown.
			return (m_isCylindrical ? wrapper.HasAngularRange1D && wrapper.AngularRangeEnabled :
									  wrapper.HasRange1D && !wrapper.IsLinear && wrapper.RangeEnabled);
		}

		protected override INumericPresentation GetDoubleUnit(ConstraintWrapper wrapper, Units units)
		{
			return (new TorqueMeasurementUnit(units));
		}

		protected override double GetDoubleValue(ConstraintWrapper wrapper)
		{
			return (wrapper.CurrentRangeTorque);
		}
	}

	/// <summary>
	/// Adds only the prefix. Because that prefix is non-empty, the inherited condition switches to
	/// the linear range flags.
	/// </summary>
	class ConstraintRange1DLinearCurrentForceProperty : ConstraintRange1DCurrentForceProperty
	{
		public ConstraintRange1DLinearCurrentForceProperty() : base(() => SelsaTo.Properties.Resources.LinearPropertyText + " ") { }
	}

	/// <summary>
	/// Adds only the prefix. Because that prefix is non-empty, the inherited condition switches to
	/// the angular range flags.
	/// </summary>
	class ConstraintRange1DAngularCurrentTorqueProperty : ConstraintRange1DCurrentTorqueProperty
	{
		public ConstraintRange1DAngularCurrentTorqueProperty() : base(() => SelsaTo.Properties.Resources.AngularPropertyText + " ") { }
	}
}
