/*
 * Text box control for linear motor elasticity, the motor twin of the lock elasticity box, with
 * the motor text in its hint.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearMotorElasticityTextBox : ConstraintTextBox<ConstraintLinearMotorElasticityTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearMotorElasticity";

        public ConstraintLinearMotorElasticityTextBox() : base(commandName, 1E+08f) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Only one placeholder is filled, with the lowercased motor text.
            command.Hint = string.Format(Properties.Resources.ConstraintElasticityHint, Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            // Shares Interval.ElasticityInterval with the lock and range elasticity boxes.
            return Interval.ElasticityInterval;
        }
    }
}
