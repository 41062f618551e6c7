/*
 * A boolean geometry property shown under the geometry category. Its value reads and writes
 * GeometryWrapper.AlwaysExport directly; the DynamicsObjects argument is not used.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    #region Class

    #region Constructors

    public class GeometryPropertyAlwaysExport : BooleanSimpleProperty<GeometryWrapper>
    {
        /// <summary>
        /// Category and name are passed as lambdas, so the resource strings are looked up each time
        /// the base calls them rather than once at construction.
        /// </summary>
        public GeometryPropertyAlwaysExport() : base(() => { return Properties.Resources.GeometryPropertyText; }, () => { return Properties.Resources.GeometryPropertyAlwaysExportText; })
        {
        }

        #endregion

        #region Protected Functions

        protected override bool GetBooleanValue(GeometryWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.AlwaysExport;
        }

        protected override void SetBooleanValue(GeometryWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.AlwaysExport = value;
        }

        #endregion
    }

    #endregion
}
