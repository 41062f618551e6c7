using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the lower angle of the range. A default of negative infinity means no lower
    /// limit.
    /// </summary>
    public class ConstraintAngularRangeMinRangeTextBox : ConstraintTextBox<ConstraintAngularRangeMinRangeTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMinRange";
        public ConstraintAngularRangeMinRangeTextBox() : base(commandName, Double.NegativeInfinity)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            command.Hint = Resources.ConstraintHingeRangeHint;
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new AngleMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.RangeInterval;
        }
    }
}
