/*
 * Numeric text box for the joint's elasticity, starting at 1e8 and bounded by the shared
 * elasticity interval; its hint names joints, and its units are left to the system.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintElasticityTextBox : ConstraintTextBox<ConstraintElasticityTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.ConstraintElasticity";
        public ConstraintElasticityTextBox() : base(commandName, 1e8) { }

        protected override void OnInitialized(Command command)
        {
            // Base runs first because it writes a placeholder hint that the next line must
            // overwrite.
            base.OnInitialized(command);
            Command.Hint = string.Format(Properties.Resources.ConstraintElasticityHint, Properties.Resources.JointText.ToLower());
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            return MeasurementUnit.System; // Let the system decide the dimensionality. We need potentially SolidAngle/Angle and Mass/Time
        }

        protected override Interval GetInterval()
        {
            return Interval.ElasticityInterval;
        }
    }
}
