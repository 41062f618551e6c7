using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the elasticity of the angular lock, defaulting to 1e8 like the other elasticity
    /// boxes.
    /// </summary>
    public class ConstraintAngularLockElasticityTextBox : ConstraintTextBox<ConstraintAngularLockElasticityTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularLockElasticity";
        public ConstraintAngularLockElasticityTextBox() : base(commandName, 1e8)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command)
        {
            base.OnInitialized(command);
            // The shared elasticity hint is filled with the spring label, so the lock's box names
            // the spring.
            command.Hint = string.Format(Resources.ConstraintElasticityHint, SelsaTo.Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new AngularElasticityMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
