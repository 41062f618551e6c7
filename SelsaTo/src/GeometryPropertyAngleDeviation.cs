
/*
 * Edits a geometry's own angle deviation in the mesh category. Parsing, formatting, the default
 * keyword and the graphics-tessellation lockout all come from GeometryWrapperProperty. This class
 * only supplies the deviation interval, an angle unit, the document-wide value from SimWrapper's
 * tessellation settings, and direct access to GeometryWrapper.AngleDeviation.
 */
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

namespace SelsaTo
{
    #region Class

    #region Constructors

    public class GeometryPropertyAngleDeviation : SelsaTo.GeometryWrapperProperty
	{
		public GeometryPropertyAngleDeviation() :
            base(() => { return Properties.Resources.MeshProperties; }, () => { return Properties.Resources.AngleDeviationText; })
        {
        }

        #endregion

        #region Protected Functions

        protected override Interval GetInterval()
		{
			return Interval.DeviationInterval;
		}

		protected override INumericPresentation GetDoubleUnit(GeometryWrapper wrapper, Units units)
		{
			return new AngleMeasurementUnit(units);
		}

		protected override double GetDoubleDefaultValue(DynamicsObjects dos)
		{
			return dos.SimWrapper.TessellationSettings.AngleDeviation;
		}

		protected override double GetDoubleValue(GeometryWrapper wrapper)
		{
			return wrapper.AngleDeviation;
		}

		protected override bool SetDoubleValue(GeometryWrapper wrapper, double value)
		{
			wrapper.AngleDeviation = value;
			// Always reports success. Range checking has already happened in the base parse before
			// this is called.
			return true;
		}

		#endregion
	}

	#endregion
}
