/*
 * Text box for translational damping along X, starting at 1e7 / 3 within the damping interval and
 * always in linear damping units. It is shown only when damping is not computed automatically.
 */
using System;

using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingXTranslationTextBox : ConstraintTextBox<ConstraintLockDampingXTranslationTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LockDampingXTranslation";
        public ConstraintLockDampingXTranslationTextBox() : base(commandName, 1e7 / 3) { }

        protected override void OnInitialized(Command command)
        {
            // Base runs first so that the translation hint replaces its placeholder.
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationDampingHint;
        }

        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            // Re-evaluated on every update: the box is visible only while
            // CalculateDampingAutomaticallyNullSafe on the loaded active simulation wrapper
            // returns false.
            Command.IsVisible = !StructureUtils.LoadActiveSimulationWrapper().CalculateDampingAutomaticallyNullSafe();
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }
    }
}
