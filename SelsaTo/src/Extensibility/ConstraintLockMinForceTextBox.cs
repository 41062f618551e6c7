/*
 * Text box for the spring's minimum force or torque, starting at negative infinity within
 * ForceIntervalMin. Both its hint wording and its units follow the current default constraint
 * type.
 */
using System;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class ConstraintLockMinForceTextBox : ConstraintTextBox<ConstraintLockMinForceTextBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.MinLockForce";
        public ConstraintLockMinForceTextBox() : base(commandName, double.NegativeInfinity) { }

        /// <summary>
        /// The hint is recomputed on every update, not at initialization, so it follows changes to
        /// the default constraint type. Before the first update, it is still ConstraintTextBox's
        /// placeholder.
        /// </summary>
        protected override void OnUpdating(object sender, EventArgs e)
        {
            base.OnUpdating(sender, e);
            string typeString = Properties.Resources.ForceText.ToLower();
            // Only a hinge swaps the wording to torque; any other type keeps force.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                typeString = Properties.Resources.TorqueText.ToLower();
            }
            Command.Hint = string.Format(Properties.Resources.ConstraintMinForceTorqueHint, typeString, Properties.Resources.SpringText.ToLower());
        }

        public override INumericPresentation NumericPresentation(SpaceClaim.Api.V251.Units units)
        {
            // Hinge yields torque units, prismatic yields force units, and any other type yields
            // null.
            if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
            {
                return new TorqueMeasurementUnit(units);
            }
            else if (ConstraintTool.GetDefaultConstraintType() == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
            {
                return new ForceMeasurementUnit(units);
            }
            return null;
        }

        protected override Interval GetInterval()
        {
            return Interval.ForceIntervalMin;
        }
    }
}
