/*
 * Text box for translational elasticity along Y, starting at 1e8 within the elasticity interval
 * and always in linear elasticity units, independent of the default constraint type.
 */
using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockElasticityYTranslationTextBox : ConstraintTextBox<ConstraintLockElasticityYTranslationTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LockElasticityYTranslation";
        public ConstraintLockElasticityYTranslationTextBox() : base(commandName, 1e8) { }

        protected override void OnInitialized(Command command)
        {
            // Called before the hint is set, because base initialization overwrites the hint with
            // a placeholder.
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationElasticityHint;
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            return new LinearElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
