/*
 * Text box control for damping of the lock's Z rotation, matching the X and Y rotation boxes but
 * with its own command name.
 */
using System;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Command = SpaceClaim.Api.V251.Command;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingZRotationTextBox : ConstraintTextBox<ConstraintLockDampingZRotationTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.LockDampingZRotation";

        #endregion

        #region Public Constructor

        public ConstraintLockDampingZRotationTextBox() : base(commandName, 3.3333333333333335E+06) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationDampingHint;
        }

        /// <summary>
        /// After the base update, visibility follows the active simulation: the box shows only
        /// while CalculateDampingAutomaticallyNullSafe returns false, so the damping input is
        /// hidden when damping is computed.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            Wrappers.V1.SimulationWrapper activeSimulation = StructureUtils.LoadActiveSimulationWrapper();
            Command.IsVisible = !activeSimulation.CalculateDampingAutomaticallyNullSafe();
        }

        public override INumericPresentation NumericPresentation(Units units)
        {
            // An AngularDampingMeasurementUnit is built on each call from the given units.
            return new AngularDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        #endregion
    }
}
