
/*
 * Edits a geometry's maximum edge length in the mesh category through GeometryWrapperProperty.
 * Values are shown and parsed as distances in the document's units and checked against
 * Interval.ExistingLengthInterval. The fallback shown is the document-wide MaxEdgeLength.
 */
using SelsaTo.Wrappers.V1;
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

namespace SelsaTo
{
    #region Class

    #region Constructors

    public class GeometryPropertyMaxEdgeLength : SelsaTo.GeometryWrapperProperty
	{
		public GeometryPropertyMaxEdgeLength() :
            base(() => { return Properties.Resources.MeshProperties; }, () => { return Properties.Resources.MaxEdgeLength; })
        {
        }

        #endregion

        #region Protected Functions

        protected override Interval GetInterval()
		{
			return Interval.ExistingLengthInterval;
		}
		
		protected override double GetDoubleDefaultValue(DynamicsObjects dos)
		{
			return dos.SimWrapper.TessellationSettings.MaxEdgeLength;
		}

		protected override INumericPresentation GetDoubleUnit(GeometryWrapper wrapper, Units units)
		{
			return new DistanceMeasurementUnit(units);
		}

		protected override double GetDoubleValue(GeometryWrapper wrapper)
		{
			return wrapper.MaxEdgeLength;
		}

		protected override bool SetDoubleValue(GeometryWrapper wrapper, double value)
		{
			// Always reports success, since the base has already parsed and range-checked the
			// value.
			wrapper.MaxEdgeLength = value;
			return true;
		}

		#endregion
	}

	#endregion
}
