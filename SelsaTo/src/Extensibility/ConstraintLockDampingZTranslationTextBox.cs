/*
 * Text box control for damping of the lock's Z translation, using linear damping units and sharing
 * the visibility rule of the other lock damping boxes.
 */
using System;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Command = SpaceClaim.Api.V251.Command;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingZTranslationTextBox : ConstraintTextBox<ConstraintLockDampingZTranslationTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.LockDampingZTranslation";

        #endregion

        #region Public Constructor

        public ConstraintLockDampingZTranslationTextBox() : base(commandName, 3.3333333333333335E+06) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationDampingHint;
        }

        /// <summary>
        /// The base update runs first; the active simulation is then reloaded, and the box is
        /// hidden whenever CalculateDampingAutomaticallyNullSafe on it yields true.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            Wrappers.V1.SimulationWrapper activeSimulation = StructureUtils.LoadActiveSimulationWrapper();
            Command.IsVisible = !activeSimulation.CalculateDampingAutomaticallyNullSafe();
        }
        public override INumericPresentation NumericPresentation(Units units)
        {
            // Translation damping is linear, so this returns LinearDampingMeasurementUnit rather
            // than the angular unit of the rotation boxes.
            return new LinearDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        #endregion
    }
}
