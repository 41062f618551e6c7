/*
 * Text box control for the lower linear motor force, paired with the maximum box: -100 goes to the
 * base, ForceIntervalMin bounds it and automatic force generation disables it.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorMinForceTextBox : ConstraintTextBox<ConstraintLinearMotorMinForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMinMotorForce";

        public ConstraintLinearMotorMinForceTextBox() : base(commandName, -100f) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = string.Format(Properties.Resources.ConstraintMinForceTorqueHint, Properties.Resources.ForceText.ToLower(), Properties.Resources.MotorText.ToLower());
        }

        /// <summary>
        /// Same rule as the maximum box, so both limits switch together: while
        /// ConstraintTool.LinearMotorAutoGenerateForce is true the command is disabled; the base
        /// update is not called.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            (sender as Command).IsEnabled = !ConstraintTool.LinearMotorAutoGenerateForce;
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ForceIntervalMin;
        }
    }
}
