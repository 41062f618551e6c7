/*
 * Exposes resource strings as static properties so that tooltips can bind to them by name. Each
 * getter reads the resource again on every access.
 */
using SelsaTo.Properties;

namespace SelsaTo.ToolTipUtils
{
    public class ToolTipContainer
    {
        public static string NameToolTip { get { return Resources.NameToolTip; } }
        public static string TemplateToolTip { get { return Resources.TemplateToolTip; } }
        public static string MaterialToolTip { get { return Resources.MaterialToolTip; } }
        /// <summary>
        /// The property name differs from its resource key, which ends in Text.
        /// </summary>
        public static string MaterialsToolTip { get { return Resources.MaterialsToolTipText; } }
        public static string WeightToolTip { get { return Resources.WeightToolTip; } }
        public static string MassFractionToolTip { get { return Resources.MassFractionToolTip; } }
    }
}
