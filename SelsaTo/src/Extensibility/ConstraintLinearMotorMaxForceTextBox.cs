/*
 * Text box control for the upper linear motor force, shown in force units and bounded by
 * ForceIntervalMax, and greyed out while automatic force generation is on.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorMaxForceTextBox : ConstraintTextBox<ConstraintLinearMotorMaxForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMaxMotorForce";

        public ConstraintLinearMotorMaxForceTextBox() : base(commandName, 100f) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = string.Format(Properties.Resources.ConstraintMaxForceTorqueHint, Properties.Resources.ForceText.ToLower(), Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new ForceMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ForceIntervalMax;
        }

        /// <summary>
        /// The enabled state is recomputed on each update from
        /// ConstraintTool.LinearMotorAutoGenerateForce: true disables the box and false enables it;
        /// this override does not invoke base.OnUpdating.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            (sender as Command).IsEnabled = !ConstraintTool.LinearMotorAutoGenerateForce;
        }
    }
}
