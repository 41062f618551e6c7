/*
 * Check box that enables the range limit, starting unchecked, with a hint built from the enable
 * resource and the lowercased range text.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Point = System.Drawing.Point;

namespace SelsaTo.Extensibility
{
    public class ConstraintRangeEnableCheckBox : ConstraintControl<ConstraintRangeEnableCheckBox>
    {
        private const string commandName = "SelsaTo.ConstraintTool.RangeEnable";

        public ConstraintRangeEnableCheckBox() : base(commandName, () => Properties.Resources.ConstraintEnable,
                          () => string.Format(Properties.Resources.ConstraintEnableHint, Properties.Resources.RangeText.ToLower())) { }

        protected override void OnInitialized(Command command)
        {
            base.OnInitialized(command);
            // Set after the base runs, so initialization ends unchecked.
            command.IsChecked = false;
        }
    }
}
