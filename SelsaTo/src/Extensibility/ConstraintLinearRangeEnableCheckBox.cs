/*
 * Check box that enables the linear range limit, initialized unchecked, with a hint formatted from
 * the lowercased range text.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Point = System.Drawing.Point;

namespace SelsaTo.Extensibility
{
    public class ConstraintLinearRangeEnableCheckBox : ConstraintControl<ConstraintLinearRangeEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.LinearRangeEnable";

        /// <summary>
        /// The label and hint are passed as lambdas, so the resource lookups happen whenever the
        /// base calls them.
        /// </summary>
        public ConstraintLinearRangeEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable,
                          () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.RangeText.ToLower())) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            command.IsChecked = false;
        }
    }
}
