/*
 * Text box for the spring's target position, starting at 0.0 within PositionInterval. For a hinge
 * it is read as an angle and for a prismatic constraint as a distance.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockPositionTextBox : ConstraintTextBox<ConstraintLockPositionTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LockPosition";
        public ConstraintLockPositionTextBox() : base(commandName, 0.0) { }

        /// <summary>
        /// The hint is rebuilt on every update so its wording tracks the default constraint type;
        /// before the first update it holds ConstraintTextBox's placeholder.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            string typeString = Properties.Resources.PositionPropertyText.ToLower();
            // A hinge switches the wording from position to angle; every other type keeps
            // position.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                typeString = Properties.Resources.AnglePropertyText.ToLower();
            }
            Command.Hint = string.Format(Properties.Resources.ConstraintPositionHint, typeString, Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            // Hinge gives angle units, prismatic gives distance units, and any other type gives
            // null.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                return new AngleMeasurementUnit(units);
            }
            else if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
            {
                return new DistanceMeasurementUnit(units);
            }
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.PositionInterval;
        }
    }
}
