/*
 * Toggles the granular particle system of the active document from one ribbon button. OnUpdate
 * enables the button only when there is a granular license, an active window and an unlocked
 * simulation document, and it swaps the image, text and hint between the enable and disable
 * states. OnExecute then either creates the particle system or deletes the first one found, each
 * as a named task run through SpaceClaimUtils.ExecuteTask.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo
{
    internal class ActivateGranularCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.ActivateGranular";
        
        public ActivateGranularCapsule() : base(CommandName, () => Properties.Resources.ActivateGranularText, Properties.Resources.ActivateSimulationImage, () => Properties.Resources.ActivateGranularHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            var simController = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = LicenseControl.IsGranularEnabled &&
                                Window.ActiveWindow != null &&
                                simController != null && !simController.Document.IsLocked;
            // The button works as a toggle through its text and image, so it is never drawn as
            // checked.
            command.IsChecked = false;

            SetRibbonText(command, simController);
        }

        private static void SetRibbonText(Command command, SimulationController controller)
        {
            // The disable state needs both a simulation controller and an activated granular
            // system, so without a controller the button always shows the enable state.
            if(controller != null && SimulationController.IsCurrentGranularActivated()) 
            {
                command.Image = Properties.Resources.NoGranularSystemRed32x32;
                command.Text = Properties.Resources.Disable;
                command.Hint = Properties.Resources.DeactivateGranularHint;
            }
            else
            {
                command.Image = Properties.Resources.ActivateSimulationImage;
                command.Text = Properties.Resources.Enable;
                command.Hint = Properties.Resources.ActivateGranularHint;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            var mainDoc = Window.ActiveWindow?.Document;
            if (mainDoc == null)
                return;

            // This is the same activation check that SetRibbonText uses to pick its labels, so the
            // action taken matches the label the ribbon shows.
            if (!SimulationController.IsCurrentGranularActivated())
            {
                SpaceClaimUtils.ExecuteTask(
                Properties.Resources.ActivateGranularText,
                () =>
                {
                    var particleSystem = StructureUtils.GetOrCreateParticleSystem(mainDoc.MainPart);
                }, false);
            }
            else
            {
                SpaceClaimUtils.ExecuteTask(
                    Properties.Resources.DeactivateGranularText,
                    () =>
                    {
                        var dynObjects = StructureUtils.LoadDynamicsObjects(mainDoc);
                        dynObjects.ParticleSystems[0].Delete();
                    }, false);
            }
        }
    }
}
