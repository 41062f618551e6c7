/*
 * Exposes a Python script's unsigned Priority as an integer property in the PythonScriptText
 * group.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using System.Windows.Automation;
using System.Windows.Forms;

namespace SelsaTo
{
    public class PythonScriptPropertyPriority : PropertyUtils.IntSimpleProperty<PythonScriptWrapper>
    {
        public PythonScriptPropertyPriority()
            : base(() => SelsaTo.Properties.Resources.PythonScriptText, () => Resources.PriorityText)
        { }

        protected override int GetIntValue(PythonScriptWrapper wrapper)
        {
            return (int)wrapper.Priority;
        }

        protected override bool SetIntValue(PythonScriptWrapper wrapper, int value)
        {
            // Negative input is refused with false and leaves Priority unchanged; 0 and above are
            // stored as uint.
            if (value < 0) { return false; }
            wrapper.Priority = (uint)value;
            return true;
        }
    }
}
