/*
 * Text box control for damping of the lock's X rotation, shown in angular damping units and hidden
 * whenever the active simulation computes damping automatically.
 */
using System;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Command = SpaceClaim.Api.V251.Command;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingXRotationTextBox : ConstraintTextBox<ConstraintLockDampingXRotationTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.LockDampingXRotation";

        #endregion

        #region Public Constructor

        public ConstraintLockDampingXRotationTextBox() : base(commandName, 3.3333333333333335E+06) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationDampingHint;
        }

        /// <summary>
        /// Runs the base update first, then loads the active simulation wrapper and sets visibility
        /// to the negation of CalculateDampingAutomaticallyNullSafe, so the box appears only while
        /// that call returns false.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            Wrappers.V1.SimulationWrapper activeSimulation = StructureUtils.LoadActiveSimulationWrapper();
            Command.IsVisible = !activeSimulation.CalculateDampingAutomaticallyNullSafe();
        }
        public override INumericPresentation NumericPresentation(Units units)
        {
            // Rotation uses the angular damping unit; the translation boxes use the linear one.
            return new AngularDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        #endregion
    }
}
