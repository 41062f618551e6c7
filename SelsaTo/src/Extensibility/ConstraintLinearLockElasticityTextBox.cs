/*
 * Text box control for linear lock spring elasticity, built like the lock damping box but with an
 * elasticity unit, the elasticity interval and a float literal handed to the base.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearLockElasticityTextBox : ConstraintTextBox<ConstraintLinearLockElasticityTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearLockElasticity";

        public ConstraintLinearLockElasticityTextBox() : base(commandName, 1E+08f) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = string.Format(Properties.Resources.ConstraintElasticityHint, Properties.Resources.SpringText.ToLower());
        }

        /// <summary>
        /// A new LinearElasticityMeasurementUnit is made on each call from the units passed in, so
        /// no unit object is shared between calls.
        /// </summary>
        public override INumericPresentation NumericPresentation(Units units)
        {
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
