/*
 * Text box for rotational elasticity about Z, starting at 1e8 within the elasticity interval and
 * always shown in angular elasticity units, whatever the default constraint type.
 */
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockElasticityZRotationTextBox : ConstraintTextBox<ConstraintLockElasticityZRotationTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LockElasticityZRotation";
        public ConstraintLockElasticityZRotationTextBox() : base(commandName, 1e8) { }

        protected override void OnInitialized(Command command)
        {
            // Base initialization writes a placeholder hint, so it must run before the rotation
            // hint below.
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintRotationElasticityHint;
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            return new AngularElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
