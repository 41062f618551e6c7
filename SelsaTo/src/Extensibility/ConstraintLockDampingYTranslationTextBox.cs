/*
 * Text box control for damping of the lock's Y translation, presented in linear damping units and
 * hidden while the active simulation calculates damping automatically.
 */
using System;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using Command = SpaceClaim.Api.V251.Command;
using Interval = SelsaTo.Utils.Physics.Interval;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockDampingYTranslationTextBox : ConstraintTextBox<ConstraintLockDampingYTranslationTextBox>
    {
        #region Private Fields

        private const string commandName = "SelsaTo.ConstraintTool.LockDampingYTranslation";

        #endregion

        #region Public Constructor

        public ConstraintLockDampingYTranslationTextBox() : base(commandName, 3.3333333333333335E+06) { }

        #endregion

        #region Protected Methods

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.Hint = Properties.Resources.ConstraintTranslationDampingHint;
        }

        /// <summary>
        /// Each update calls the base first, then sets visibility from the freshly loaded active
        /// simulation: automatic damping true hides the box, false shows it.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            Wrappers.V1.SimulationWrapper activeSimulation = StructureUtils.LoadActiveSimulationWrapper();
            Command.IsVisible = !activeSimulation.CalculateDampingAutomaticallyNullSafe();
        }
        public override INumericPresentation NumericPresentation(Units units)
        {
            return new LinearDampingMeasurementUnit(units);
        }

        protected override Interval GetInterval()
        {
            return Interval.DampingInterval;
        }

        #endregion
    }
}
