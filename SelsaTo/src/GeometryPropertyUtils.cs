/*
 * Property-grid rows for geometry wrappers: an enable flag, the X, Y and Z surface velocity with a
 * read-only magnitude, and the collide and mass-properties flags. Each class overrides the getter
 * and setter of a generic PropertyUtils base, which reads and writes through the wrapper. The
 * three velocity component classes share one abstract class and differ only in the Cartesian index
 * they pass, which both accessors switch on.
 */
using System.Windows.Controls;
using System.Windows.Media;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo
{
	internal class GeometryPropertyEnable : PropertyUtils.EnableBooleanSimpleProperty<GeometryWrapper>
	{
		public GeometryPropertyEnable() 
			: base( () => Properties.Resources.GeometryPropertyText )
		{
		}

		/// <summary>
		/// The shown value comes from GetHierarchicalEnable with dos, but the setter writes only
		/// the wrapper's own Enable, so the two can differ.
		/// </summary>
		protected override bool GetBooleanValue( GeometryWrapper wrapper, DynamicsObjects dos )
		{
			return wrapper.GetHierarchicalEnable( dos );
		}

		protected override void SetBooleanValue( GeometryWrapper wrapper, bool value, DynamicsObjects dos )
		{
			wrapper.Enable = value;
		}
	}

	internal abstract class GeometryPropertySurfaceVelocity : PropertyUtils.DoubleArraySimpleProperty<GeometryWrapper>
	{
		/// <summary>
		/// The index also names the row through ToString, so CartesianIndex.X appears as "X" under
		/// the surface velocity category.
		/// </summary>
		public GeometryPropertySurfaceVelocity(PropertyUtils.CartesianIndex index) :
			base( () => Properties.Resources.SurfaceVelocityOptions, index, () => index.ToString() )
		{
		}

		protected override Utils.Physics.Interval GetInterval()
		{
			return Utils.Physics.Interval.VelocityInterval;
		}
		/// <summary>
		/// Each component is shown as a linear speed in the given units.
		/// </summary>
		protected override INumericPresentation GetDoubleUnit( GeometryWrapper wrapper, Units units )
		{
			return new LinearSpeedMeasurementUnit( units );
		}

		protected override double GetDoubleValue( GeometryWrapper wrapper )
		{
			switch( m_index )
			{
				case PropertyUtils.CartesianIndex.X:
					return wrapper.SurfaceVelocityX;
				case PropertyUtils.CartesianIndex.Y:
					return wrapper.SurfaceVelocityY;
				case PropertyUtils.CartesianIndex.Z:
					return wrapper.SurfaceVelocityZ;

			}
			// This is reached only for an index other than X, Y or Z, and NaN marks that no
			// component was read.
			return double.NaN;
		}

		protected override bool SetDoubleValue( GeometryWrapper wrapper, double value )
		{
			switch( m_index )
			{
				case PropertyUtils.CartesianIndex.X:
					wrapper.SurfaceVelocityX = value;
					break;
				case PropertyUtils.CartesianIndex.Y:
					wrapper.SurfaceVelocityY = value;
					break;
				case PropertyUtils.CartesianIndex.Z:
					wrapper.SurfaceVelocityZ = value;
					break;
				// Any other index leaves the wrapper untouched and reports false to the base.
				default:
					return false;
			}

			return true;
		}
	}

	internal class GeometryPropertySurfaceVelocityX : GeometryPropertySurfaceVelocity
	{
		public GeometryPropertySurfaceVelocityX()
			: base( PropertyUtils.CartesianIndex.X )
		{
		}
	}

	internal class GeometryPropertySurfaceVelocityY : GeometryPropertySurfaceVelocity
	{
		public GeometryPropertySurfaceVelocityY()
			: base( PropertyUtils.CartesianIndex.Y )
		{
		}
	}

	internal class GeometryPropertySurfaceVelocityZ : GeometryPropertySurfaceVelocity
	{
		public GeometryPropertySurfaceVelocityZ()
			: base( PropertyUtils.CartesianIndex.Z )
		{
		}
	}

	internal class GeometryPropertySurfaceVelocityMagnitude : PropertyUtils.DoubleReadOnlyProperty<GeometryWrapper>
	{
		public GeometryPropertySurfaceVelocityMagnitude()
			: base( () => Properties.Resources.SurfaceVelocityOptions, () => "Magnitude" )
		{
		}

		protected override INumericPresentation GetDoubleUnit( GeometryWrapper wrapper, Units units )
		{
			return new LinearSpeedMeasurementUnit( units );
		}

		protected override double GetDoubleValue( GeometryWrapper wrapper )
		{
			// This is the Euclidean length of the three components: (3, 4, 0) gives 5, in the same
			// speed unit as the component rows.
			return SpaceClaim.Api.V251.Geometry.Vector.Create( wrapper.SurfaceVelocityX, wrapper.SurfaceVelocityY, wrapper.SurfaceVelocityZ ).Magnitude;
		}
	}

	internal class CollideProperty : PropertyUtils.BooleanSimpleProperty<GeometryWrapper>
	{
		public CollideProperty()
			: base( () => Properties.Resources.PhysicalOptions, () => Properties.Resources.CollidePropertyText )
		{
		}

		/// <summary>
		/// Unlike the enable row, this one reads and writes the same CollisionEnabled flag and
		/// ignores dos.
		/// </summary>
		protected override bool GetBooleanValue( GeometryWrapper wrapper, DynamicsObjects dos )
		{
			return wrapper.CollisionEnabled;
		}

		protected override void SetBooleanValue( GeometryWrapper wrapper, bool value, DynamicsObjects dos )
		{
			wrapper.CollisionEnabled = value;
		}
	}

	internal class UseInMassPropertiesProperty : PropertyUtils.BooleanSimpleProperty<GeometryWrapper>
	{
		public UseInMassPropertiesProperty()
			: base( () => Properties.Resources.PhysicalOptions, () => Properties.Resources.UseInMassPropertiesText )
		{
		}

		protected override bool GetBooleanValue( GeometryWrapper wrapper, DynamicsObjects dos )
		{
			return wrapper.UseInMassProperties;
		}

		protected override void SetBooleanValue( GeometryWrapper wrapper, bool value, DynamicsObjects dos )
		{
			wrapper.UseInMassProperties = value;
		}
	}
}
