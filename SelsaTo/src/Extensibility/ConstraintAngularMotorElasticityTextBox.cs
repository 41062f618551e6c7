using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;

using SCommand = SpaceClaim.Api.V251.Command;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Text box for the elasticity of the angular motor, defaulting to 1e8 in angular elasticity
    /// units.
    /// </summary>
    public class ConstraintAngularMotorElasticityTextBox : ConstraintTextBox<ConstraintAngularMotorElasticityTextBox>
    {
        const string commandName = "SelsaTo.ConstraintTool.AngularMotorElasticity";
        public ConstraintAngularMotorElasticityTextBox() : base(commandName, 1e8)
        {
        }

        /// Called by the Command.Initialized event, used to set any additional information
        /// about the command.
        /// </summary>
        /// <param name="command">The command this helper was attached to.</param>
        protected override void OnInitialized(SCommand command) {
            base.OnInitialized(command);
            // The shared elasticity hint is filled with the motor label, so one resource string
            // serves all the elasticity boxes.
            command.Hint = string.Format(Resources.ConstraintElasticityHint, SelsaTo.Properties.Resources.MotorText.ToLower());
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
