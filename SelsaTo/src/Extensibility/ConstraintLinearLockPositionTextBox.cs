/*
 * Text box control for the linear lock spring's target position, shown through a distance unit and
 * ranged by Interval.PositionInterval.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearLockPositionTextBox : ConstraintTextBox<ConstraintLinearLockPositionTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearLockPosition";

        /// <summary>
        /// Zero is handed to the base here, where the lock force boxes pass infinities.
        /// </summary>
        public ConstraintLinearLockPositionTextBox() : base(commandName, 0) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // The hint format gets the lowercased position property text first and the lowercased
            // spring text second.
            command.Hint = string.Format(Properties.Resources.ConstraintPositionHint, Properties.Resources.PositionPropertyText.ToLower(), Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new DistanceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.PositionInterval;
        }
    }
}
