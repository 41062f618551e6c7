/*
 * Numeric text box for the motor's elasticity, starting at 1e8 within the elasticity interval,
 * with units chosen from the current default constraint type.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintMotorElasticityTextBox : ConstraintTextBox<ConstraintMotorElasticityTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MotorElasticity";
        public ConstraintMotorElasticityTextBox() : base(commandName, 1e8) { }

        protected override void OnInitialized(Command command)
        {
            // Must precede the hint assignment, since base initialization writes a placeholder
            // hint.
            base.OnInitialized(command);
            command.Hint = string.Format(Properties.Resources.ConstraintElasticityHint, Properties.Resources.MotorText.ToLower());
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            // Hinge maps to angular elasticity units and prismatic maps to linear ones. Any other
            // constraint type returns null. GetDefaultConstraintType is queried again for each
            // branch tested.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                return new AngularElasticityMeasurementUnit(units);
            }
            else if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
            {
                return new LinearElasticityMeasurementUnit(units);
            }
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
