/*
 * A boolean geometry property whose value reads and writes GeometryWrapper.IsSensor directly. The
 * DynamicsObjects argument is not used by either accessor.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    #region Class

    #region Constructors

    public class GeometryPropertySensor : BooleanSimpleProperty<GeometryWrapper>
    {
        public GeometryPropertySensor() : base(() => { return Properties.Resources.GeometryPropertyText; }, () => { return Properties.Resources.GeometryPropertySensorText; })
        {
        }

        #endregion

        #region Protected Functions

        protected override bool GetBooleanValue(GeometryWrapper wrapper, DynamicsObjects dos)
        {
            return wrapper.IsSensor;
        }

        protected override void SetBooleanValue(GeometryWrapper wrapper, bool value, DynamicsObjects dos)
        {
            wrapper.IsSensor = value;
        }

        #endregion
    }

    #endregion
}
