/*
 * A command that saves the running simulation to an AGX file chosen in a save dialog. It is
 * enabled only while the active simulation is simulating. On execute it requires the active
 * document to have a simulation wrapper, then passes the chosen path to SaveAgXFile.Save.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SelsaTo.Extensibility.SimulationReport
{
    internal class AgxSaveAsCapsule : TranslationCommandCapsule
    {
        public new const string CommandName = "SelsaTo.SimulationReport.AgxSaveAs";
        public AgxSaveAsCapsule()
          : base(CommandName, () => Properties.Resources.AgxSaveCaptionText, Properties.Resources.AgxSave_32x32,
            () => Properties.Resources.AgxSaveAsCaptionHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            // Enabled only while simulating; a simulation that is loaded but stopped leaves the
            // command disabled.
            command.IsEnabled = controller != null && controller.IsSimulating;         
            // Set on every update; the host shows it only while the command is disabled.
            command.DisabledHint = Properties.Resources.NoActiveJournalDisabledHint;
        }
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            var document = SpaceClaimUtils.ActiveDocument;
            // Null-conditional: with no active document, options is null and nothing is saved.
            var options = document?.LoadSimulationWrapper();
            if (options != null)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                // The filter offers binary .agx and ASCII .aagx; the chosen path is passed on
                // unchanged.
                saveFileDialog.Filter = "AGX binary format|*.agx|AGX ascii format|*.aagx";
                saveFileDialog.Title = "Save an Image File";
                saveFileDialog.ShowDialog();

                // Cancelling leaves FileName empty, so nothing is saved; the dialog's return value
                // is not checked.
                if (saveFileDialog.FileName != "")
                {
                    SaveAgXFile.Save(saveFileDialog.FileName, null);
                }
            }
        }

    }    
}
