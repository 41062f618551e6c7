/*
 * Ribbon commands for granular simulation work. They load material definitions from an XML file
 * into the active simulation's MaterialManager, open the particle distribution editor, and show
 * the body distribution editor as a window tab. Each command's enabled state is recomputed in
 * OnUpdate from the active window and the active simulation. The body distribution tab and its
 * command reach each other through the instances held by GranularModificationManager.
 */
using System.Drawing;
using System.Windows.Forms;
using SpaceClaimApi = SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Properties;

namespace SelsaTo
{
    internal class LoadMaterialsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.LoadFromXML";

        /// <summary>
        /// Static, so the default folder and the last used folder are shared by every instance.
        /// DefaultPath can replace the default at run time.
        /// </summary>
        static string s_defaultPath = SelsaToPlugin.DocumentPath;
        static string s_recentPath = "";
        public LoadMaterialsCapsule() :
          base( "SelsaTo.Granular.LoadFromXML", () => Resources.LoadMaterialsText,
                Resources.MaterialPairsImage, () => Resources.LoadMaterialsHint )
        {
        }

        protected override void OnUpdate( SpaceClaimApi.Command command )
        {
            command.IsEnabled = SpaceClaimApi.Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null;
        }

        protected override void OnExecute( SpaceClaimApi.Command command, SpaceClaimApi.ExecutionContext context,
                                            Rectangle buttonRect )
        {
            // The dialog starts in the last folder used. On first use it falls back to the
            // simulation document's path, and if that is empty, to the default path.
            if ( s_recentPath == "" ) {
                var simController = SimulationController.ActiveSimulationOrNull;
                if ( simController != null ) {
                    s_recentPath = simController.Document.Path;
                }
                if ( s_recentPath == "" ) {
                    s_recentPath = s_defaultPath;
                }
            }

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.InitialDirectory = s_recentPath;
            fileDialog.Title = "Choose a XML specifying AgX materials";
            fileDialog.AutoUpgradeEnabled = true;

            var dialogresult = fileDialog.ShowDialog();
            var simulationController = SimulationController.ActiveSimulationOrNull;
            // The document is read before the dialog result is checked, so this relies on an
            // active simulation, which OnUpdate requires for the command to be enabled.
            var doc = simulationController.Document;

            // Cancel ends silently, while any other result that is not OK is logged as a warning.
            if ( dialogresult == DialogResult.Cancel ) {
                return;
            }
            else if ( dialogresult != DialogResult.OK ) {
                Logger.WarnUser( simulationController, "Error choosing XML-file" );
                return;
            }

            string fileName = fileDialog.FileName;
            // Remembering the chosen folder makes the next dialog open there.
            s_recentPath = System.IO.Path.GetDirectoryName( fileName );

            string content;
            try {
                content = System.IO.File.ReadAllText( fileName );
            }
            catch ( System.Exception ) {
                Logger.WarnUser( simulationController, "Error opening XML-file" );
                return;
            }

            // The whole file text is handed to the material manager, and its boolean result
            // decides between the success and failure messages.
            if ( SimulationController.ActiveSimulationOrNull.MaterialManager.LoadMaterialsFromXML( content ) ) {
                Logger.InfoUser( doc, "Successfully imported material specification into document from " + fileDialog.FileName );
            }
            else {
                Logger.WarnUser( doc, "Failed to import material specification into document from " + fileDialog.FileName );
            }
        }

        public static string DefaultPath {
            get { return s_defaultPath; }
            set { s_defaultPath = value; }
        }
    }

    internal class OpenParticleEditorCapsule : CommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.OpenParticleEditor";

        public OpenParticleEditorCapsule() :
          base( "SelsaTo.Granular.OpenParticleEditor", Resources.OpenParticleEditorText,
                Resources.ParticleEditor32x32, Resources.OpenParticleEditorHint )
        {
        }

        protected override void OnInitialize( SpaceClaimApi.Command command )
        {
        }

        protected override void OnUpdate( SpaceClaimApi.Command command )
        {
            var simController = SimulationController.ActiveSimulationOrNull;
            var window = SpaceClaimApi.Window.ActiveWindow;
            // The button shows as checked while a particle editor is open.
            command.IsChecked = ParticleDistributionEditor.HasOpenEditor();
            UpdateEnabled();
        }

        protected override void OnExecute( SpaceClaimApi.Command command, SpaceClaimApi.ExecutionContext context,
                                           Rectangle buttonRect )
        {
            // The editor is opened through AddIn.ExecuteWindowsFormsCode. The active simulation is
            // checked again inside, and the editor is placed at the button's lower-left corner.
            AddIn.ExecuteWindowsFormsCode( () =>
            {
                if ( SimulationController.ActiveSimulationOrNull != null ) {
                    ParticleDistributionEditor.LaunchParticleDistriubtionEditor( new Point( buttonRect.Left, buttonRect.Bottom ) );
                }
            } );
        }

        /// <summary>
        /// Static and found by command name, so other code can refresh the enabled state outside
        /// OnUpdate. It requires the granular license, an active window, an active simulation, and
        /// granular being activated for it.
        /// </summary>
        public static void UpdateEnabled()
        {
            SpaceClaimApi.Command command = SpaceClaimApi.Command.GetCommand( CommandName );
            command.IsEnabled = LicenseControl.IsGranularEnabled && SpaceClaimApi.Window.ActiveWindow != null
                && SimulationController.ActiveSimulationOrNull != null && SimulationController.IsCurrentGranularActivated();
        }
    }

    public class BodyDistributionEditorWindowTabHandler : DynamicsWindowTabHandler
    {
        public const string CommandName = "SelsaTo.Granular.BodyDistributionEditor";

        public BodyDistributionEditorWindowTabHandler() : base( "SelsaTo.Granular.BodyDistributionEditor",
                                                () => Resources.OpenDistributionEditorText,
                                                Resources.BodyDistributionEditor32x32Image, () => "" )
        {
        }

        protected override System.Windows.Forms.Control CreateForm( SimulationController simulationController )
        {
            // The editor comes from BodyDistributionEditor.GetBodyDistributionEditor; the
            // simulationController argument is not used.
            return BodyDistributionEditor.GetBodyDistributionEditor();
        }

        protected override void Closed()
        {
            // Closing the tab calls ExternalUpdate on the open-editor command held by
            // GranularModificationManager.
            Extensibility.GranularModificationManager.OpenBodyDistributionEditorCapsule.ExternalUpdate();
        }
    }

    internal class OpenBodyDistributionEditorCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.OpenBodyDistributionEditor";

        public OpenBodyDistributionEditorCapsule() :
          base( "SelsaTo.Granular.OpenBodyDistributionEditor", () => Resources.OpenDistributionEditorText,
                Resources.BodyDistributionEditor32x32Image, () => Resources.OpenDistributionEditorHint )
        {
        }

        protected override void OnInitialize( SpaceClaimApi.Command command )
        {
            base.OnInitialize( command );
            // The disabled hint names the missing active simulation and is shown when OnUpdate
            // disables the command.
            command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
        }

        protected override void OnUpdate( SpaceClaimApi.Command command )
        {
            base.OnUpdate( command );
            var window = SpaceClaimApi.Window.ActiveWindow;
            // Set after the base update, so this rule decides the final enabled state: an active
            // window and an activated current simulation.
            command.IsEnabled = window != null && SimulationController.IsCurrentActivated();
        }

        protected override void OnExecute( SpaceClaimApi.Command command, SpaceClaimApi.ExecutionContext context,
                                           Rectangle buttonRect )
        {
            // Opening is delegated to the tab handler instance held by
            // GranularModificationManager.
            Extensibility.GranularModificationManager.BodyDistributionEditorWindowTabHandler.ShowIfActiveSimulation();
        }
    }
}
