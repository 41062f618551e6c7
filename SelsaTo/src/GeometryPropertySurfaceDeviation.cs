
/*
 * Edits a geometry's own surface deviation in the mesh category through GeometryWrapperProperty.
 * Values are shown and parsed as distances in the document's units and checked against the
 * deviation interval. The fallback shown is the document-wide SurfaceDeviation from SimWrapper's
 * tessellation settings.
 */
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

namespace SelsaTo
{
    #region Class

    #region Constructors

    public class GeometryPropertySurfaceDeviation : SelsaTo.GeometryWrapperProperty
	{
		public GeometryPropertySurfaceDeviation() :
            base(() => { return Properties.Resources.MeshProperties; }, () => { return Properties.Resources.SurfaceDeviationText; })
        {
        }

        #endregion

        #region Protected Functions

        protected override Interval GetInterval()
		{
			return Interval.DeviationInterval;
		}

		protected override double GetDoubleDefaultValue(DynamicsObjects dos)
		{
			return dos.SimWrapper.TessellationSettings.SurfaceDeviation;
		}

		protected override INumericPresentation GetDoubleUnit(GeometryWrapper wrapper, Units units)
		{
			return new DistanceMeasurementUnit(units);
		}

		protected override double GetDoubleValue(GeometryWrapper wrapper)
		{
			return wrapper.SurfaceDeviation;
		}

		protected override bool SetDoubleValue(GeometryWrapper wrapper, double value)
		{
			// Always reports success; validation has already happened in the base parse.
			wrapper.SurfaceDeviation = value;
			return true;
		}

		#endregion
	}

	#endregion
}
