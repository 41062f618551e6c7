/*
 * Window tab handler for the sequence editor. CreateForm supplies the tab's control from
 * SequenceEditor.GetSequenceEditor without using the given simulation controller, and Closed calls
 * ExternalUpdate on the open-editor command so its checked state can follow the tab.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Windows.Forms;

using SelsaTo.Extensibility;
using Timeline = SelsaTo.TimelineControlImp;

namespace SelsaTo
{
    public class SequenceEditorWindowTabHandler : DynamicsWindowTabHandler
    {
        public SequenceEditorWindowTabHandler() : base("SelsaTo.SequenceEditor", () => Properties.Resources.SequenceEditorText, Properties.Resources.SequenceImage, () => Properties.Resources.SequenceEditorHint)
        {
            
        }
        protected override Control CreateForm(SimulationController simulationController)
        {
            return Timeline.SequenceEditor.GetSequenceEditor();
        }

        protected override void Closed()
        {
            ModificationManager.OpenSequenceEditorCapsule.ExternalUpdate();
        }
    }
}
