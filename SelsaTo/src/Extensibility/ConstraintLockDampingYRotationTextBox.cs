/*
 * Text box control for damping of the lock's Y rotation, the same as the X rotation box apart from
 * its command name.
 */
using System;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using Command = SpaceClaim.Api.V251.Command;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingYRotationTextBox : ConstraintTextBox<ConstraintLockDampingYRotationTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.LockDampingYRotation";

        #endregion

        #region Public Constructor

        public ConstraintLockDampingYRotationTextBox() : base(commandName, 3.3333333333333335E+06) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationDampingHint;
        }

        /// <summary>
        /// Visibility is recalculated on every update after the base update: the box is hidden
        /// while the active simulation's CalculateDampingAutomaticallyNullSafe is true and shown
        /// otherwise.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            // The wrapper is loaded fresh on each update rather than kept in a field, so a change
            // of active simulation is picked up on the next update.
            SimulationWrapper activeSimulation = StructureUtils.LoadActiveSimulationWrapper();
            Command.IsVisible = !activeSimulation.CalculateDampingAutomaticallyNullSafe();
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            return new AngularDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        #endregion
    }
}
