/*
 * Defines property entries that read and write a constraint's one-dimensional lock settings and
 * friction controller settings on a ConstraintWrapper. Each class plugs into a generic base from
 * PropertyUtils or TorqueRangeProperty by overriding hooks: a condition that says whether the
 * value applies to the wrapper, a unit presentation, and a getter and setter. Most groups come in
 * three forms. A generic one reads the Lock* or FrictionController* members and, where units
 * differ, picks them from CType; Linear and Angular subclasses target the Linear* or Angular*
 * members and fix the unit. Labels are built from Func<string> lambdas that put a type prefix
 * before a resource string, and setters return false to reject a value and leave the wrapper
 * unchanged.
 */
using System;

using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

#nullable disable
namespace SelsaTo.Extensibility
{
  /// <summary>
  /// Base for the lock's min/max torque pair on a single-axis constraint; the min flag passed to
  /// TorqueRangeProperty selects which of the two Get/Set pairs below a concrete instance uses.
  /// </summary>
  internal abstract class ConstraintLock1DTorqueProperty : TorqueRangeProperty
  {
    public ConstraintLock1DTorqueProperty(bool min)
      : this(PropertyUtils.EmptyString(), min)
    {
    }

    /// <summary>
    /// The category label is a lambda, so the prefix and the lock-options resource are combined
    /// each time the label is asked for, not once at construction. A subclass prefix such as the
    /// angular text plus a space yields "Angular " followed by the lock-options text.
    /// </summary>
    public ConstraintLock1DTorqueProperty(Func<string> type, bool min)
      : base(() => type() + Resources.ConstraintLockOptions, min)
    {
    }

    /// <summary>
    /// The generic lock torque applies only to hinge constraints; the angular subclass replaces
    /// this test with HasAngularLock1D.
    /// </summary>
    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.CType == ConstraintWrapper.ConstraintType.HINGE;
    }

    protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LockMinForce;
    }

    protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LockMaxForce;
    }

    /// <summary>
    /// No range check is done here: every value is stored and the setter always reports success.
    /// The same holds for the max setter and the angular overrides.
    /// </summary>
    protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.LockMinForce = value;
      return true;
    }

    protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.LockMaxForce = value;
      return true;
    }
  }

  /// <summary>
  /// Concrete min entry: passes true so the base works with LockMinForce.
  /// </summary>
  internal class ConstraintLock1DMinTorqueProperty : ConstraintLock1DTorqueProperty
  {
    public ConstraintLock1DMinTorqueProperty()
      : base(true)
    {
    }
  }

  internal class ConstraintLock1DMaxTorqueProperty : ConstraintLock1DTorqueProperty
  {
    public ConstraintLock1DMaxTorqueProperty()
      : base(false)
    {
    }
  }

  /// <summary>
  /// Angular variant for constraints that carry a separate angular lock; it reroutes every accessor
  /// to the Angular* members and supplies the angular text as the label prefix.
  /// </summary>
  internal abstract class ConstraintLock1DAngularTorqueProperty : ConstraintLock1DTorqueProperty
  {
    public ConstraintLock1DAngularTorqueProperty(bool min)
      : base(() => Resources.AngularPropertyText + " ", min)
    {
    }

    /// <summary>
    /// Overrides the hinge test: the value applies whenever the wrapper has an angular single-axis
    /// lock, whatever its CType.
    /// </summary>
    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasAngularLock1D;
    }

    protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularLockMinForce;
    }

    protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularLockMaxForce;
    }

    protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.AngularLockMinForce = value;
      return true;
    }

    protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.AngularLockMaxForce = value;
      return true;
    }
  }

  internal class ConstraintLock1DAngularMinTorqueProperty : ConstraintLock1DAngularTorqueProperty
  {
    public ConstraintLock1DAngularMinTorqueProperty()
      : base(true)
    {
    }
  }

  internal class ConstraintLock1DAngularMaxTorqueProperty : ConstraintLock1DAngularTorqueProperty
  {
    public ConstraintLock1DAngularMaxTorqueProperty()
      : base(false)
    {
    }
  }

  /// <summary>
  /// Lock elasticity entry. The generic form reads LockElasticity and picks its unit from CType;
  /// the Linear and Angular subclasses read their own members and fix the unit.
  /// </summary>
  internal class ConstraintLock1DElasticityProperty : 
    PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
  {
    public ConstraintLock1DElasticityProperty()
      : this(PropertyUtils.EmptyString())
    {
    }

    /// <summary>
    /// The second lambda gives the value's own label, the first the category; both are passed
    /// unevaluated to the base.
    /// </summary>
    public ConstraintLock1DElasticityProperty(Func<string> type)
      : base(() => type() + Resources.ConstraintLockOptions, () => Resources.ElasticityPropertyText)
    {
    }

    protected override Interval GetInterval() => Interval.ElasticityInterval;

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasLock1D;
    }

    /// <summary>
    /// Hinge constraints show angular elasticity units and prismatic ones linear units; any other
    /// CType falls back to the base's default presentation.
    /// </summary>
    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      switch (wrapper.CType)
      {
        case ConstraintWrapper.ConstraintType.HINGE:
          return new AngularElasticityMeasurementUnit(units);
        case ConstraintWrapper.ConstraintType.PRISMATIC:
          return new LinearElasticityMeasurementUnit(units);
        default:
          return base.GetDoubleUnit(wrapper, units);
      }
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LockElasticity;
    }

    /// <summary>
    /// Zero and negative values are rejected: for example 0.0 or -2.5 returns false and
    /// LockElasticity keeps its old value, while 2.5 is stored. No warning is shown to the user on
    /// rejection.
    /// </summary>
    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (value <= 0.0)
        return false;
      wrapper.LockElasticity = value;
      return true;
    }
  }

  /// <summary>
  /// Linear lock elasticity: applies when HasLinearLock1D is set and always uses linear elasticity
  /// units, without looking at CType.
  /// </summary>
  internal class ConstraintLock1DLinearElasticityProperty : ConstraintLock1DElasticityProperty
  {
    public ConstraintLock1DLinearElasticityProperty()
      : base(() => Resources.LinearPropertyText + " ")
    {
    }

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasLinearLock1D;
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new LinearElasticityMeasurementUnit(units);
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LinearLockElasticity;
    }

    /// <summary>
    /// Same positivity rule as the generic setter: values at or below zero return false and
    /// LinearLockElasticity is left untouched.
    /// </summary>
    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (value <= 0.0)
        return false;
      wrapper.LinearLockElasticity = value;
      return true;
    }
  }

  /// <summary>
  /// Angular lock elasticity: applies when HasAngularLock1D is set and always uses angular
  /// elasticity units.
  /// </summary>
  internal class ConstraintLock1DAngularElasticityProperty : ConstraintLock1DElasticityProperty
  {
    public ConstraintLock1DAngularElasticityProperty()
      : base(() => Resources.AngularPropertyText + " ")
    {
    }

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasAngularLock1D;
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new AngularElasticityMeasurementUnit(units);
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularLockElasticity;
    }

    /// <summary>
    /// Rejects values at or below zero, so AngularLockElasticity only ever receives a value greater
    /// than zero from this entry.
    /// </summary>
    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (value <= 0.0)
        return false;
      wrapper.AngularLockElasticity = value;
      return true;
    }
  }

  /// <summary>
  /// Lock damping entry, parallel to the elasticity entry: generic, linear and angular forms with
  /// the same condition and unit rules but damping members and damping units.
  /// </summary>
  internal class ConstraintLock1DDampingProperty : 
    PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
  {
    public ConstraintLock1DDampingProperty()
      : this(PropertyUtils.EmptyString())
    {
    }

    public ConstraintLock1DDampingProperty(Func<string> type)
      : base(() => type() + Resources.ConstraintLockOptions, () => Resources.DampingPropertyText)
    {
    }

    protected override Interval GetInterval() => Interval.DampingInterval;

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasLock1D;
    }

    /// <summary>
    /// Hinge maps to angular damping units and prismatic to linear damping units; other constraint
    /// types use the base default.
    /// </summary>
    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      switch (wrapper.CType)
      {
        case ConstraintWrapper.ConstraintType.HINGE:
          return new AngularDampingMeasurementUnit(units);
        case ConstraintWrapper.ConstraintType.PRISMATIC:
          return new LinearDampingMeasurementUnit(units);
        default:
          return base.GetDoubleUnit(wrapper, units);
      }
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LockDamping;
    }

    /// <summary>
    /// Unlike the elasticity setters there is no positivity test here: zero and negative values are
    /// stored and the setter returns true.
    /// </summary>
    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.LockDamping = value;
      return true;
    }
  }

  /// <summary>
  /// Linear damping: condition HasLinearLock1D, fixed linear damping unit, and LinearLockDamping as
  /// the backing member.
  /// </summary>
  internal class ConstraintLock1DLinearDampingProperty : ConstraintLock1DDampingProperty
  {
    public ConstraintLock1DLinearDampingProperty()
      : base(() => Resources.LinearPropertyText + " ")
    {
    }

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasLinearLock1D;
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new LinearDampingMeasurementUnit(units);
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LinearLockDamping;
    }

    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.LinearLockDamping = value;
      return true;
    }
  }

  /// <summary>
  /// Angular damping: condition HasAngularLock1D, fixed angular damping unit, and
  /// AngularLockDamping as the backing member.
  /// </summary>
  internal class ConstraintLock1DAngularDampingProperty : ConstraintLock1DDampingProperty
  {
    public ConstraintLock1DAngularDampingProperty()
      : base(() => Resources.AngularPropertyText + " ")
    {
    }

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasAngularLock1D;
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new AngularDampingMeasurementUnit(units);
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularLockDamping;
    }

    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      wrapper.AngularLockDamping = value;
      return true;
    }
  }

  /// <summary>
  /// Read-only display of the force the lock currently applies. Its condition depends on whether it
  /// was built with a prefix.
  /// </summary>
  internal class ConstraintLock1DCurrentForceProperty : 
    PropertyUtils.DoubleReadOnlyProperty<ConstraintWrapper>
  {
    /// <summary>
    /// Set once in the constructor and never changed; it chooses which of the two condition tests
    /// GetDoubleConditionValue uses.
    /// </summary>
    private bool m_isCylindrical;

    public ConstraintLock1DCurrentForceProperty()
      : this(PropertyUtils.EmptyString())
    {
    }

    public ConstraintLock1DCurrentForceProperty(Func<string> type)
      : base(() => type() + Resources.ConstraintLockOptions, () => Resources.CurrentConstraintForceText + " ")
    {
      // The prefix function is called here at construction. Subclasses pass the linear text plus a
      // space, which has a length of at least one, so the flag is true for them.
      this.m_isCylindrical = type != null && type().Length > 0;
    }

    protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
    {
      // With the flag set the value applies when the linear lock exists and is enabled. Otherwise
      // it needs a single-axis lock that is linear and enabled. Both branches read the same
      // CurrentLockForce value.
      return this.m_isCylindrical ? wrapper.HasLinearLock1D && wrapper.LinearLockEnabled : wrapper.HasLock1D && wrapper.IsLinear && wrapper.LockEnabled;
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new ForceMeasurementUnit(units);
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.CurrentLockForce;
    }
  }

  /// <summary>
  /// Read-only display of the torque the lock currently applies; it mirrors the current-force
  /// entry, using angular members and torque units.
  /// </summary>
  internal class ConstraintLock1DCurrentTorqueProperty : 
    PropertyUtils.DoubleReadOnlyProperty<ConstraintWrapper>
  {
    private bool m_isCylindrical;

    public ConstraintLock1DCurrentTorqueProperty()
      : this(PropertyUtils.EmptyString())
    {
    }

    public ConstraintLock1DCurrentTorqueProperty(Func<string> type)
      : base(() => type() + Resources.ConstraintLockOptions, () => Resources.CurrentConstraintTorqueText + " ")
    {
      // As in the force entry, the flag is true whenever a non-null prefix returns non-empty text;
      // the angular subclass's prefix always ends in a space, so it is true there.
      this.m_isCylindrical = type != null && type().Length > 0;
    }

    protected override bool GetDoubleConditionValue(ConstraintWrapper wrapper)
    {
      // Flag set: needs an angular lock that exists and is enabled. Otherwise: a single-axis lock
      // that is enabled and not linear. Either way CurrentLockTorque is shown.
      return this.m_isCylindrical ? wrapper.HasAngularLock1D && wrapper.AngularLockEnabled : wrapper.HasLock1D && !wrapper.IsLinear && wrapper.LockEnabled;
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new TorqueMeasurementUnit(units);
    }

    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.CurrentLockTorque;
    }
  }

  /// <summary>
  /// Only supplies the linear prefix, which switches the base into the linear-lock condition
  /// branch.
  /// </summary>
  internal class ConstraintLock1DLinearCurrentForceProperty : ConstraintLock1DCurrentForceProperty
  {
    public ConstraintLock1DLinearCurrentForceProperty()
      : base(() => Resources.LinearPropertyText + " ")
    {
    }
  }

  /// <summary>
  /// Only supplies the angular prefix, which switches the base into the angular-lock condition
  /// branch.
  /// </summary>
  internal class ConstraintLock1DAngularCurrentTorqueProperty : 
    ConstraintLock1DCurrentTorqueProperty
  {
    public ConstraintLock1DAngularCurrentTorqueProperty()
      : base(() => Resources.AngularPropertyText + " ")
    {
    }
  }

  /// <summary>
  /// On/off switch for the single-axis friction controller; its condition requires
  /// HasFrictionController1D and it reads and writes FrictionControllerEnabled.
  /// </summary>
  internal class ConstraintFrictionController1DEnableProperty : 
    PropertyUtils.EnableBooleanSimpleProperty<ConstraintWrapper>
  {
    public ConstraintFrictionController1DEnableProperty()
      : this(PropertyUtils.EmptyString())
    {
    }

    public ConstraintFrictionController1DEnableProperty(Func<string> type)
      : base(() => type() + Resources.ConstraintFrictionControllerOptions)
    {
    }

    protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
    {
      return wrapper.HasFrictionController1D;
    }

    protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
    {
      return wrapper.FrictionControllerEnabled;
    }

    protected override void SetBooleanValue(
      ConstraintWrapper wrapper,
      bool value,
      DynamicsObjects dos)
    {
      wrapper.FrictionControllerEnabled = value;
    }
  }

  /// <summary>
  /// Linear form of the friction controller switch, backed by LinearFrictionControllerEnabled and
  /// conditioned on HasLinearFrictionController1D.
  /// </summary>
  internal class ConstraintFrictionController1DLinearEnableProperty : 
    ConstraintFrictionController1DEnableProperty
  {
    public ConstraintFrictionController1DLinearEnableProperty()
      : base(() => Resources.LinearPropertyText + " ")
    {
    }

    protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
    {
      return wrapper.HasLinearFrictionController1D;
    }

    protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
    {
      return wrapper.LinearFrictionControllerEnabled;
    }

    protected override void SetBooleanValue(
      ConstraintWrapper wrapper,
      bool value,
      DynamicsObjects dos)
    {
      wrapper.LinearFrictionControllerEnabled = value;
    }
  }

  /// <summary>
  /// Angular form of the friction controller switch, backed by AngularFrictionControllerEnabled and
  /// conditioned on HasAngularFrictionController1D.
  /// </summary>
  internal class ConstraintFrictionController1DAngularEnableProperty : 
    ConstraintFrictionController1DEnableProperty
  {
    public ConstraintFrictionController1DAngularEnableProperty()
      : base(() => Resources.AngularPropertyText + " ")
    {
    }

    protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
    {
      return wrapper.HasAngularFrictionController1D;
    }

    protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
    {
      return wrapper.AngularFrictionControllerEnabled;
    }

    protected override void SetBooleanValue(
      ConstraintWrapper wrapper,
      bool value,
      DynamicsObjects dos)
    {
      wrapper.AngularFrictionControllerEnabled = value;
    }
  }

  /// <summary>
  /// Toggles FrictionControllerEnableNonLinearDirectSolveUpdate. It derives from the plain boolean
  /// base, not the enable base used by the switches above.
  /// </summary>
  internal class ConstraintFrictionController1DNonLinearEnableProperty : 
    PropertyUtils.BooleanSimpleProperty<ConstraintWrapper>
  {
    public ConstraintFrictionController1DNonLinearEnableProperty()
      : this(PropertyUtils.EmptyString())
    {
    }

    public ConstraintFrictionController1DNonLinearEnableProperty(Func<string> type)
      : base(() => Resources.ConstraintFrictionControllerOptions, () => Resources.ConstraintFrictionControllerNonLinear)
    {
    }

    protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
    {
      // Applies only when the controller both exists and is switched on, so the option depends on
      // the enable switch's current value.
      return wrapper.HasFrictionController1D && wrapper.FrictionControllerEnabled;
    }

    protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
    {
      return wrapper.FrictionControllerEnableNonLinearDirectSolveUpdate;
    }

    protected override void SetBooleanValue(
      ConstraintWrapper wrapper,
      bool value,
      DynamicsObjects dos)
    {
      wrapper.FrictionControllerEnableNonLinearDirectSolveUpdate = value;
    }
  }

  /// <summary>
  /// Linear non-linear toggle. It inherits directly from the boolean base, so the linear prefix is
  /// written into its category lambda instead of being passed through a type parameter.
  /// </summary>
  internal class ConstraintFrictionController1DLinearNonLinearEnableProperty : 
    PropertyUtils.BooleanSimpleProperty<ConstraintWrapper>
  {
    public ConstraintFrictionController1DLinearNonLinearEnableProperty()
      : base(() => Resources.LinearPropertyText + " " + Resources.ConstraintFrictionControllerOptions, () => Resources.ConstraintFrictionControllerNonLinear)
    {
    }

    protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
    {
      // Requires the linear controller to be enabled and present; the order of the two tests does
      // not change the result.
      return wrapper.LinearFrictionControllerEnabled && wrapper.HasLinearFrictionController1D;
    }

    protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
    {
      return wrapper.LinearFrictionControllerEnableNonLinearDirectSolveUpdate;
    }

    protected override void SetBooleanValue(
      ConstraintWrapper wrapper,
      bool value,
      DynamicsObjects dos)
    {
      wrapper.LinearFrictionControllerEnableNonLinearDirectSolveUpdate = value;
    }
  }

  /// <summary>
  /// Angular counterpart of the linear non-linear toggle, built the same way with the angular
  /// prefix in its category lambda.
  /// </summary>
  internal class ConstraintFrictionController1DAngularNonLinearEnableProperty : 
    PropertyUtils.BooleanSimpleProperty<ConstraintWrapper>
  {
    public ConstraintFrictionController1DAngularNonLinearEnableProperty()
      : base(() => Resources.AngularPropertyText + " " + Resources.ConstraintFrictionControllerOptions, () => Resources.ConstraintFrictionControllerNonLinear)
    {
    }

    protected override bool GetBooleanConditionValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularFrictionControllerEnabled && wrapper.HasAngularFrictionController1D;
    }

    protected override bool GetBooleanValue(ConstraintWrapper wrapper, DynamicsObjects dos)
    {
      return wrapper.AngularFrictionControllerEnableNonLinearDirectSolveUpdate;
    }

    protected override void SetBooleanValue(
      ConstraintWrapper wrapper,
      bool value,
      DynamicsObjects dos)
    {
      wrapper.AngularFrictionControllerEnableNonLinearDirectSolveUpdate = value;
    }
  }

  /// <summary>
  /// Static friction range entry. One class covers both ends: the min flag picks the label suffix
  /// (forward or reverse direction), the interval, the backing member and the sign rule its setter
  /// enforces.
  /// </summary>
  internal abstract class ConstraintFrictionController1DStaticFrictionForceRangeProperty : 
    PropertyUtils.DoubleSimpleProperty<ConstraintWrapper>
  {
    /// <summary>
    /// Fixed at construction. True routes reads and writes to the Min* members with the forward
    /// check; false routes them to the Max* members with the reverse check.
    /// </summary>
    private bool isMin;

    public ConstraintFrictionController1DStaticFrictionForceRangeProperty(bool min)
      : this(PropertyUtils.EmptyString(), min)
    {
    }

    /// <summary>
    /// The label joins the minimum-range resource with a space and then the forward-direction text
    /// when min is true, or the reverse-direction text when it is false.
    /// </summary>
    public ConstraintFrictionController1DStaticFrictionForceRangeProperty(
      Func<string> type,
      bool min)
      : base(() => type() + Resources.ConstraintFrictionControllerOptions, () => Resources.FrictionControllerMinimumStaticFrictionForceRange + (min ? " " + Resources.FrictionControllerForwardDirection : " " + Resources.FrictionControllerReverseDirection))
    {
      this.isMin = min;
    }

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      // Generic form applies only when the single-axis controller exists and is enabled; the
      // linear and angular subclasses replace this with their own pair of flags.
      return wrapper.HasFrictionController1D && wrapper.FrictionControllerEnabled;
    }

    /// <summary>
    /// Hinges are shown in torque units and prismatic constraints in force units; other types use
    /// the base default.
    /// </summary>
    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      switch (wrapper.CType)
      {
        case ConstraintWrapper.ConstraintType.HINGE:
          return new TorqueMeasurementUnit(units);
        case ConstraintWrapper.ConstraintType.PRISMATIC:
          return new ForceMeasurementUnit(units);
        default:
          return base.GetDoubleUnit(wrapper, units);
      }
    }

    protected override Interval GetInterval()
    {
      return !this.isMin ? Interval.LengthInterval : Interval.InverseLengthInterval;
    }

    /// <summary>
    /// Dispatches through the virtual min/max accessors, so subclasses only override those four
    /// methods and keep this routing.
    /// </summary>
    protected override double GetDoubleValue(ConstraintWrapper wrapper)
    {
      return this.isMin ? this.GetMinDoubleValue(wrapper) : this.GetMaxDoubleValue(wrapper);
    }

    /// <summary>
    /// Same routing for writes: the result of the chosen min or max setter, true or false, is
    /// returned unchanged to the base.
    /// </summary>
    protected override bool SetDoubleValue(ConstraintWrapper wrapper, double value)
    {
      return this.isMin ? this.SetMinDoubleValue(wrapper, value) : this.SetMaxDoubleValue(wrapper, value);
    }

    protected virtual double GetMinDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.FrictionControllerMinStaticForce;
    }

    protected virtual double GetMaxDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.FrictionControllerMaxStaticForce;
    }

    /// <summary>
    /// Forward end: for example -4.0 passes ValidForwardValue and is stored, while 4.0 warns the
    /// user and returns false, leaving FrictionControllerMinStaticForce unchanged.
    /// </summary>
    protected virtual bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (!this.ValidForwardValue(wrapper, value))
        return false;
      wrapper.FrictionControllerMinStaticForce = value;
      return true;
    }

    /// <summary>
    /// Reverse end: for example 4.0 is stored, while -4.0 warns the user and returns false, leaving
    /// FrictionControllerMaxStaticForce unchanged.
    /// </summary>
    protected virtual bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (!this.ValidReverseValue(wrapper, value))
        return false;
      wrapper.FrictionControllerMaxStaticForce = value;
      return true;
    }

    /// <summary>
    /// Accepts zero or any negative value. A positive value posts the invalid-forward warning to
    /// the wrapper's document and returns false; callers must store nothing when this returns
    /// false.
    /// </summary>
    protected bool ValidForwardValue(ConstraintWrapper wrapper, double value)
    {
      if (value <= 0.0)
        return true;
      Logger.WarnUser(wrapper.Subject.Document, Resources.FrictionControllerInvalidForwardStatic, Array.Empty<object>());
      return false;
    }

    /// <summary>
    /// Mirror of the forward check: zero or positive values pass, and a negative value posts the
    /// invalid-reverse warning and returns false. Zero passes both checks.
    /// </summary>
    protected bool ValidReverseValue(ConstraintWrapper wrapper, double value)
    {
      if (value >= 0.0)
        return true;
      Logger.WarnUser(wrapper.Subject.Document, Resources.FrictionControllerInvalidReverseStatic, Array.Empty<object>());
      return false;
    }
  }

  /// <summary>
  /// Concrete generic entry for the forward (min) end.
  /// </summary>
  internal class ConstraintFrictionController1DMinStaticFrictionForceRangeProperty : 
    ConstraintFrictionController1DStaticFrictionForceRangeProperty
  {
    public ConstraintFrictionController1DMinStaticFrictionForceRangeProperty()
      : base(true)
    {
    }
  }

  /// <summary>
  /// Concrete generic entry for the reverse (max) end.
  /// </summary>
  internal class ConstraintFrictionController1DMaxStaticFrictionForceRangeProperty : 
    ConstraintFrictionController1DStaticFrictionForceRangeProperty
  {
    public ConstraintFrictionController1DMaxStaticFrictionForceRangeProperty()
      : base(false)
    {
    }
  }

  /// <summary>
  /// Linear static friction range. The min parameter defaults to true, and the linear max class
  /// reuses this type by passing false. Units are always force.
  /// </summary>
  internal class ConstraintFrictionController1DLinearMinStaticFrictionForceRangeProperty : 
    ConstraintFrictionController1DStaticFrictionForceRangeProperty
  {
    public ConstraintFrictionController1DLinearMinStaticFrictionForceRangeProperty(
      bool min = true)
      : base(() => Resources.LinearPropertyText + " ", min)
    {
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new ForceMeasurementUnit(units);
    }

    /// <summary>
    /// Requires the linear controller to exist and be enabled; the generic FrictionController flags
    /// are not consulted.
    /// </summary>
    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasLinearFrictionController1D && wrapper.LinearFrictionControllerEnabled;
    }

    protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LinearFrictionControllerMinStaticForce;
    }

    protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.LinearFrictionControllerMaxStaticForce;
    }

    /// <summary>
    /// Keeps the base's sign rules: the forward check guards LinearFrictionControllerMinStaticForce
    /// and the reverse check guards the max member.
    /// </summary>
    protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (!this.ValidForwardValue(wrapper, value))
        return false;
      wrapper.LinearFrictionControllerMinStaticForce = value;
      return true;
    }

    protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (!this.ValidReverseValue(wrapper, value))
        return false;
      wrapper.LinearFrictionControllerMaxStaticForce = value;
      return true;
    }
  }

  /// <summary>
  /// Passes false to the linear min class, so isMin is false and all the linear overrides serve the
  /// reverse end.
  /// </summary>
  internal class ConstraintFrictionController1DLinearMaxStaticFrictionForceRangeProperty : 
    ConstraintFrictionController1DLinearMinStaticFrictionForceRangeProperty
  {
    public ConstraintFrictionController1DLinearMaxStaticFrictionForceRangeProperty()
      : base(false)
    {
    }
  }

  /// <summary>
  /// Angular static friction range, shaped like the linear one. It uses torque units, the Angular*
  /// controller members and the angular enable flags.
  /// </summary>
  internal class ConstraintFrictionController1DAngularMinStaticFrictionForceRangeProperty : 
    ConstraintFrictionController1DStaticFrictionForceRangeProperty
  {
    public ConstraintFrictionController1DAngularMinStaticFrictionForceRangeProperty(
      bool min = true)
      : base(() => Resources.AngularPropertyText + " ", min)
    {
    }

    protected override INumericPresentation GetDoubleUnit(
      ConstraintWrapper wrapper,
      Units units)
    {
      return new TorqueMeasurementUnit(units);
    }

    protected override bool GetDoubleConditionValue(
      ConstraintWrapper wrapper,
      DynamicsObjects dos)
    {
      return wrapper.HasAngularFrictionController1D && wrapper.AngularFrictionControllerEnabled;
    }

    protected override double GetMinDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularFrictionControllerMinStaticForce;
    }

    protected override double GetMaxDoubleValue(ConstraintWrapper wrapper)
    {
      return wrapper.AngularFrictionControllerMaxStaticForce;
    }

    /// <summary>
    /// The forward check applies to the angular min member and the reverse check to the angular max
    /// member, with the same warnings as the generic form.
    /// </summary>
    protected override bool SetMinDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (!this.ValidForwardValue(wrapper, value))
        return false;
      wrapper.AngularFrictionControllerMinStaticForce = value;
      return true;
    }

    protected override bool SetMaxDoubleValue(ConstraintWrapper wrapper, double value)
    {
      if (!this.ValidReverseValue(wrapper, value))
        return false;
      wrapper.AngularFrictionControllerMaxStaticForce = value;
      return true;
    }
  }

  /// <summary>
  /// Reverse end of the angular range, produced by passing false to the angular min class.
  /// </summary>
  internal class ConstraintFrictionController1DAngularMaxStaticFrictionForceRangeProperty : 
    ConstraintFrictionController1DAngularMinStaticFrictionForceRangeProperty
  {
    public ConstraintFrictionController1DAngularMaxStaticFrictionForceRangeProperty()
      : base(false)
    {
    }
  }
}
