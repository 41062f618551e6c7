using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Properties;
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using static SelsaTo.PropertyUtils;
using Interval = SelsaTo.Utils.Physics.Interval;

namespace SelsaTo
{

	public class RigidBodyPropertyUtils
	{
		/// <summary>
		/// Motion control codes: 0 dynamic, 1 static, 2 kinematic; other codes show
		/// "&lt;unknown&gt;".
		/// </summary>
		public static string GetMotionControl(int motionControl)
		{
			switch (motionControl)
			{
				case 0:
					return Resources.DynamicsType;
				case 2:
					return Resources.KinematicsType;
				case 1:
					return Resources.StaticType;
				default:
					return "<unknown>";
			}
		}
		/// <summary>
		/// Reverse of the lookup above; unmatched text falls back to 0, so unknown names become
		/// dynamic.
		/// </summary>
		public static int GetMotionControl(string motionControl)
		{
			if (motionControl == GetMotionControl(0))
				return 0;
			if (motionControl == GetMotionControl(2))
				return 2;
			if (motionControl == GetMotionControl(1))
				return 1;
			return 0;
		}
	}

	internal abstract class RigidBodyNonStaticDoubleSimpleProperty : DoubleSimpleProperty<RigidBodyWrapper>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyNonStaticDoubleSimpleProperty"/> class.
		/// </summary>
		/// <param name="category">The category of the property.</param>
		/// <param name="name">The name of this property.</param>
		public RigidBodyNonStaticDoubleSimpleProperty(Func<string> category, Func<string> name)
			: base(category, name)
		{
		}

		/// <summary>
		/// Shown only for bodies that are not static, code 1.
		/// </summary>
		protected override bool GetDoubleConditionValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
		{
			return wrapper.MotionControl != 1;
		}
	}


	internal abstract class RigidBodyNonStaticDoubleArraySimpleProperty : DoubleArraySimpleProperty<RigidBodyWrapper>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyNonStaticDoubleArraySimpleProperty"/> class.
		/// </summary>
		/// <param name="category">The category of the property.</param>
		/// <param name="index">Cartesian index of the property</param>
		/// <param name="name">The name of this property.</param>
		public RigidBodyNonStaticDoubleArraySimpleProperty(Func<string> category, CartesianIndex index, Func<string> name)
			: base(category, index, name)
		{
		}

		protected override bool GetDoubleConditionValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
		{
			return wrapper.MotionControl != 1;
		}
	}

	internal abstract class RigidBodyDoubleArrayReadOnlyProperty : DoubleReadOnlyProperty<RigidBodyWrapper>
	{
		/// <summary>
		/// Cartesian index of this property
		/// </summary>
		protected CartesianIndex m_index;

		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyDoubleArrayReadOnlyProperty"/> class.
		/// </summary>
		/// <param name="category">The category of the property.</param>
		/// <param name="index">Cartesian index of the property</param>
		/// <param name="name">The name of this property.</param>
		public RigidBodyDoubleArrayReadOnlyProperty(Func<string> category, CartesianIndex index, Func<string> name)
			: base(category, () => name() + index)
		{
			m_index = index;
		}
	}

	#region RigidBodyVelocity

	internal abstract class RigidBodyPropertyInitialVelocity : RigidBodyNonStaticDoubleArraySimpleProperty
	{
		public RigidBodyPropertyInitialVelocity(CartesianIndex index)
			: base(() => Resources.RigidBodyInitialVelocityOptions, index, () => "Axis " + index.ToString())
		{
		}

		protected override Interval GetInterval()
		{
			return Interval.VelocityInterval;
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return new LinearSpeedMeasurementUnit(units);
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			// Reads one component of the 3-element axis selected by m_index.
			return wrapper.InitialVelocityAxis.ElementAt((int)m_index);
		}

		protected override bool SetDoubleValue(RigidBodyWrapper wrapper, double value)
		{
			// A copy is edited and assigned back so that the wrapper's setter runs with the full
			// vector.
			double[] newAxis = wrapper.InitialVelocityAxis.Clone() as double[];
			newAxis[(int)m_index] = value;
			wrapper.InitialVelocityAxis = newAxis;
			return true;
		}
	}

	/// <summary>
	/// Class which represents the initial velocity (x component).
	/// </summary>
	internal class RigidBodyPropertyInitialVelocityX : RigidBodyPropertyInitialVelocity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialVelocityX"/> class.
		/// </summary>
		public RigidBodyPropertyInitialVelocityX()
			: base(CartesianIndex.X)
		{
		}
	}

	/// <summary>
	/// Class which represents the initial velocity (y component).
	/// </summary>
	internal class RigidBodyPropertyInitialVelocityY : RigidBodyPropertyInitialVelocity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialVelocityY"/> class.
		/// </summary>
		public RigidBodyPropertyInitialVelocityY()
			: base(CartesianIndex.Y)
		{
		}
	}

	/// <summary>
	/// Class which represents the initial velocity (z component).
	/// </summary>
	internal class RigidBodyPropertyInitialVelocityZ : RigidBodyPropertyInitialVelocity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialVelocityZ"/> class.
		/// </summary>
		public RigidBodyPropertyInitialVelocityZ()
			: base(CartesianIndex.Z)
		{
		}
	}

	/// <summary>
	/// Class which represents the initial velocity magnitude
	/// </summary>
	internal class RigidBodyPropertyInitialVelocityMagnitude : RigidBodyNonStaticDoubleSimpleProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialVelocityMagnitude"/> class.
		/// </summary>
		public RigidBodyPropertyInitialVelocityMagnitude()
			: base(() => Resources.RigidBodyInitialVelocityOptions, () => Resources.Magnitude)
		{
		}

		protected override Interval GetInterval()
		{
			return Interval.VelocityInterval;
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return new LinearSpeedMeasurementUnit(units);
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			return wrapper.InitialVelocityMagnitude;
		}

		protected override bool SetDoubleValue(RigidBodyWrapper wrapper, double value)
		{
			// A magnitude cannot be negative; the edit is refused.
			if (value < 0)
			{
				return false;
			}

			double[] axis = wrapper.InitialVelocityAxis;
			double curVal = wrapper.InitialVelocityMagnitude;
			// The direction is kept and scaled to the new length; when the current speed is 0
			// there is no direction, so nothing changes yet true is returned.
			if (curVal > 0)
			{
				double[] newAxis = new double[3];
				// Example: axis (3,4,0) with magnitude 5 set to 10 gives (6,8,0).
				newAxis[0] = axis[0] / curVal * value;
				newAxis[1] = axis[1] / curVal * value;
				newAxis[2] = axis[2] / curVal * value;
				wrapper.InitialVelocityAxis = newAxis;
			}

			return true;
		}
	}
	#endregion

	#region RigidBodyAngularVelocity

	internal class RigidBodyPropertyInitialAngularVelocityMagnitude : RigidBodyNonStaticDoubleSimpleProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialAngularVelocityMagnitude"/> class.
		/// </summary>
		public RigidBodyPropertyInitialAngularVelocityMagnitude()
			: base(() => Resources.RigidBodyInitialAngularVelocityOptions, () => Resources.Magnitude)
		{
		}

		protected override Interval GetInterval()
		{
			return Interval.VelocityInterval;
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return new AngularSpeedMeasurementUnit(units);
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			return wrapper.InitialAngularVelocityMagnitude;
		}

		protected override bool SetDoubleValue(RigidBodyWrapper wrapper, double value)
		{
			// Same scaling as the linear magnitude, keeping the direction; negative values are not
			// refused here and would reverse the axis.
			double[] axis = wrapper.InitialAngularVelocityAxis;
			double curVal = wrapper.InitialAngularVelocityMagnitude;
			// A zero current magnitude leaves the axis unchanged but still reports success.
			if (curVal > 0)
			{
				double[] newAxis = new double[3];
				newAxis[0] = axis[0] / curVal * value;
				newAxis[1] = axis[1] / curVal * value;
				newAxis[2] = axis[2] / curVal * value;
				wrapper.InitialAngularVelocityAxis = newAxis;
			}
			return true;
		}
	}

	internal abstract class RigidBodyPropertyInitialAngularVelocity : RigidBodyNonStaticDoubleArraySimpleProperty
	{
		public RigidBodyPropertyInitialAngularVelocity(CartesianIndex index)
			: base(() => Resources.RigidBodyInitialAngularVelocityOptions, index, () => "Axis " + index.ToString())
		{
		}

		protected override Interval GetInterval()
		{
			return Interval.VelocityInterval;
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return new AngularSpeedMeasurementUnit(units);
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			return wrapper.InitialAngularVelocityAxis.ElementAt((int)m_index);
		}

		protected override bool SetDoubleValue(RigidBodyWrapper wrapper, double value)
		{
			// A copy is changed and assigned back so that the wrapper's setter sees the whole
			// vector.
			double[] newAxis = wrapper.InitialAngularVelocityAxis.Clone() as double[];
			newAxis[(int)m_index] = value;
			wrapper.InitialAngularVelocityAxis = newAxis;
			return true;
		}
	}

	/// <summary>
	/// Class which represents the initial angular velocity (x component).
	/// </summary>
	internal class RigidBodyPropertyInitialAngularVelocityX : RigidBodyPropertyInitialAngularVelocity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialAngularVelocityX"/> class.
		/// </summary>
		public RigidBodyPropertyInitialAngularVelocityX()
			: base(CartesianIndex.X)
		{
		}
	}

	/// <summary>
	/// Class which represents the initial angular velocity (y component).
	/// </summary>
	internal class RigidBodyPropertyInitialAngularVelocityY : RigidBodyPropertyInitialAngularVelocity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialAngularVelocityY"/> class.
		/// </summary>
		public RigidBodyPropertyInitialAngularVelocityY()
			: base(CartesianIndex.Y)
		{
		}
	}

	/// <summary>
	/// Class which represents the initial angular velocity (z component).
	/// </summary>
	internal class RigidBodyPropertyInitialAngularVelocityZ : RigidBodyPropertyInitialAngularVelocity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyInitialAngularVelocityZ"/> class.
		/// </summary>
		public RigidBodyPropertyInitialAngularVelocityZ()
			: base(CartesianIndex.Z)
		{
		}
	}
	#endregion

	#region RigidBodyDefaultTransform

	internal abstract class RigidBodyPropertyDefaultTranslation : RigidBodyDoubleArrayReadOnlyProperty
	{
		public RigidBodyPropertyDefaultTranslation(CartesianIndex index)
			: base(() => Resources.RigidBodyDefaultTransformOptions, index, () => "Translation ")
		{
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return new DistanceMeasurementUnit(units);
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			// The call is made only to learn about warnings; its return value is ignored.
			MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasWarnings, null);

			// With no warnings and an unchanged transform the translation shows as 0.
			if (!hasWarnings && !wrapper.HasChangedRigidBodyTransform)
			{
				return 0d;
			}

			DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(wrapper.Subject.Document);
			// The dynamics objects are loaded from the document each time a value is read.
			return wrapper.GetCurrentTransform(dos).Translation[(int)m_index];
		}
	}

	/// <summary>
	/// Class representing the default x translation property
	/// </summary>
	internal class RigidBodyPropertyDefaultTranslationX : RigidBodyPropertyDefaultTranslation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyDefaultTranslationX"/> class.
		/// </summary>
		public RigidBodyPropertyDefaultTranslationX()
			: base(CartesianIndex.X)
		{
		}
	}

	/// <summary>
	/// Class representing the default y translation property
	/// </summary>
	internal class RigidBodyPropertyDefaultTranslationY : RigidBodyPropertyDefaultTranslation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyDefaultTranslationY"/> class.
		/// </summary>
		public RigidBodyPropertyDefaultTranslationY()
			: base(CartesianIndex.Y)
		{
		}
	}

	/// <summary>
	/// Class representing the default z translation property
	/// </summary>
	internal class RigidBodyPropertyDefaultTranslationZ : RigidBodyPropertyDefaultTranslation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyDefaultTranslationZ"/> class.
		/// </summary>
		public RigidBodyPropertyDefaultTranslationZ()
			: base(CartesianIndex.Z)
		{
		}
	}


	internal abstract class RigidBodyPropertyDefaultRotation : RigidBodyDoubleArrayReadOnlyProperty
	{
		public RigidBodyPropertyDefaultRotation(CartesianIndex index)
			: base(() => Resources.RigidBodyDefaultTransformOptions, index, () => "Rotation ")
		{
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return new AngleMeasurementUnit(units);
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasWarnings,
				null);

			// With no warnings and an unchanged transform every rotation shows as 0.
			if (!hasWarnings && !wrapper.HasChangedRigidBodyTransform)
			{
				return 0d;
			}

			DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(wrapper.Subject.Document);

			double angle;
			Vector axis;
			Matrix matrix;

			try
			{
				// Transforms that cannot be decomposed show as 0 rather than failing.
				wrapper.GetCurrentTransform(dos).Decompose(out angle, out matrix, out axis);
			}
			catch (ArgumentException)
			{
				//Could not find a proper decomposition of the transform.
				return 0.0;
			}

			// If no Euler angles can be found, the row shows 0.
			double[] eulerAngles = ConversionUtils.GetEulerAngles(matrix, out bool retValue);
			if (!retValue)
				return 0d;

			return eulerAngles[(int)m_index];
		}
	}

	/// <summary>
	/// Class representing the default x rotation property
	/// </summary>
	internal class RigidBodyPropertyDefaultRotationX : RigidBodyPropertyDefaultRotation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyDefaultRotationX"/> class.
		/// </summary>
		public RigidBodyPropertyDefaultRotationX()
			: base(CartesianIndex.X)
		{
		}
	}

	/// <summary>
	/// Class representing the default y rotation property
	/// </summary>
	internal class RigidBodyPropertyDefaultRotationY : RigidBodyPropertyDefaultRotation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyDefaultRotationY"/> class.
		/// </summary>
		public RigidBodyPropertyDefaultRotationY()
			: base(CartesianIndex.Y)
		{
		}
	}

	/// <summary>
	/// Class representing the default z rotation property
	/// </summary>
	internal class RigidBodyPropertyDefaultRotationZ : RigidBodyPropertyDefaultRotation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyDefaultRotationZ"/> class.
		/// </summary>
		public RigidBodyPropertyDefaultRotationZ()
			: base(CartesianIndex.Z)
		{
		}
	}
	#endregion

	/// <summary>
	/// Class representing the motioncontrol property
	/// </summary>
	internal class RigidBodyPropertyMotionControl : DynamicsSimpleProperty<RigidBodyWrapper>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyMotionControl"/> class.
		/// </summary>
		public RigidBodyPropertyMotionControl()
			: base(() => Resources.RigidBodyOptions, () => Resources.MotionControlPropertyText)
		{
		}

		protected override string GetDynamicsValue(RigidBodyWrapper wrapper, DynamicsObjects dos)
		{
			return RigidBodyPropertyUtils.GetMotionControl(wrapper.MotionControl);
		}

		protected override bool SetDynamicsValue(RigidBodyWrapper wrapper, string value, DynamicsObjects dos)
		{
			wrapper.MotionControl = RigidBodyPropertyUtils.GetMotionControl(value);
			return true;
		}

		public override ICollection<string> AllowableValues
		{
			get
			{
				// Listed in the order dynamic, kinematic, static, matching the codes 0, 2, 1.
				return new[] { RigidBodyPropertyUtils.GetMotionControl(0),
							RigidBodyPropertyUtils.GetMotionControl(2),
							RigidBodyPropertyUtils.GetMotionControl(1) };
			}
		}
	}

	/// <summary>
	/// Class representing the mass property
	/// </summary>
	internal class RigidBodyPropertyMass : DoubleSimpleProperty<RigidBodyWrapper>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RigidBodyPropertyMass"/> class.
		/// </summary>
		public RigidBodyPropertyMass()
			: base(() => Resources.RigidBodyMassPropertiesOptions, () => Resources.MassText)
		{
		}

		protected override Interval GetInterval()
		{
			return Interval.MassInterval;
		}

		protected override INumericPresentation GetDoubleUnit(RigidBodyWrapper wrapper, Units units)
		{
			return units.Mass;
		}

		protected override double GetDoubleValue(RigidBodyWrapper wrapper)
		{
			MassPropertiesCache.TryHasRigidBody(wrapper, out bool hasWarnings, null);
			// With no warnings and no user-set mass the row shows 0.
			if(!hasWarnings && !wrapper.HasUserDefinedMass)
			{
				return 0d;
			}

			return wrapper.GetMassIgnoreWarnings();
		}

		protected override bool SetDoubleValue(RigidBodyWrapper wrapper, double value)
		{
			// Mass must be positive; zero and negative values are refused.
			if (value > 0)
			{
				wrapper.Mass = value;
				return true;
			}
			return false;
		}
	}
}
