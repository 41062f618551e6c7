using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using System.Drawing;
using System.IO;
namespace SelsaTo.Extensibility.Render
{
    /// <summary>
    /// Ribbon command that exports the dynamics objects of the active document to a .bip file and
    /// opens it in KeyShot.
    /// </summary>
    internal class RenderCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Render.StartRender";

        /// <summary> Initializes a capsule with the specified properties, including a text, params, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public RenderCapsule() : base(CommandName, () => Properties.Resources.RenderText, Properties.Resources.RenderImage, () => Properties.Resources.RenderHint, "Ribbon Render")
        {
        }

        /// <summary> Command initializer.</summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController sim = SimulationController.ActiveSimulationOrNull;

            // Export is offered only while the simulation is running.
            command.IsEnabled = sim != null && sim.IsSimulating;
            // The disabled hint is set on every update, so it is in place whenever the command is
            // greyed out.
            command.DisabledHint = Properties.Resources.NoActiveJournalDisabledHint;
        }


        /// <summary>
        /// Opens the file in KeyShot and returns whether that worked. On failure it logs a
        /// user-facing error, with a null document when no simulation is active.
        /// </summary>
        private bool StartKeyshot(string filePath)
        {
            bool success = Application.OpenInKeyShot(filePath);
            if (!success)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                Document doc = null;
                if (controller != null)
                {
                    doc = controller.Document;
                }
                Logger.ErrorUser(doc, Properties.Resources.KeyShotError);
            }
            return success;
        }

        /// <summary> Defines the behavior when clicking on the command. </summary>
        /// <param name="command"> The command of the affected capsule. </param>
        /// <param name="context"> Execution context. </param>
        /// <param name="buttonRect"> Current button rectangle. </param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            // First create a temp file name
            string path = Path.GetTempFileName()+ ".bip";

            // Create a bip exporter
            BipExporter bipExporter = new BipExporter();

            // Use the bip exporter to save the file
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(Window.ActiveWindow.Document);
            // KeyShot is started only when the export reports success, so a failed save never
            // opens a missing or partial file.
            bool success = bipExporter.SaveFile(path, dos);

            if (success)
            {
                // Start keyshot rendering
                StartKeyshot(path);
            }
        }
    }
}
