
/*
 * Edits a geometry's maximum aspect ratio in the mesh category through GeometryWrapperProperty. It
 * supplies the aspect-ratio interval and the document-wide value from SimWrapper's tessellation
 * settings, and reads and writes GeometryWrapper.MaxAspectRatio directly.
 */
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

namespace SelsaTo
{
    #region Class

    #region Constructors

    public class GeometryPropertyMaxAspectRatio : SelsaTo.GeometryWrapperProperty
	{
		public GeometryPropertyMaxAspectRatio() :
            base(() => { return Properties.Resources.MeshProperties; }, () => { return Properties.Resources.MaxAspectRatio; })
        {
        }

        #endregion

        #region Protected Functions

        protected override Interval GetInterval()
		{
			return Interval.AspectRatioInterval;
		}

		protected override double GetDoubleDefaultValue(DynamicsObjects dos)
		{
			return dos.SimWrapper.TessellationSettings.MaxAspectRatio;
		}

		protected override INumericPresentation GetDoubleUnit(GeometryWrapper wrapper, Units units)
		{
			// No unit is used. The base then formats with plain ToString and parses the text
			// without unit conversion.
			return null;
		}

		protected override double GetDoubleValue(GeometryWrapper wrapper)
		{
			return wrapper.MaxAspectRatio;
		}

		protected override bool SetDoubleValue(GeometryWrapper wrapper, double value)
		{
			wrapper.MaxAspectRatio = value;
			return true;
		}

		#endregion
	}

	#endregion
}
