/*
 * Ribbon command that shows the sequence editor tab for the active simulation. OnUpdate enables it
 * only while a window is active and a simulation is activated, and marks it checked while the
 * editor tab is valid. SequenceEditorWindowTabHandler calls ExternalUpdate on this command when
 * the tab closes.
 */
#region Using Directives

using System.Drawing;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using Window = SpaceClaim.Api.V251.Window;
using Path = System.IO.Path;
using System.Xml.Serialization;

using Keys = System.Windows.Forms.Keys;
using System.Windows;
using Newtonsoft.Json;
using System.IO;

using Command = SpaceClaim.Api.V251.Command;

#endregion



namespace SelsaTo
{
    class OpenSequenceEditorCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.OpenSequenceEditor";

        public OpenSequenceEditorCapsule()
            : base(CommandName, () => Properties.Resources.OpenSequenceEditorText,
                Properties.Resources.SequenceEditorImage, () => Properties.Resources.OpenSequenceEditorHint, "Ribbon Sequence Editor")
        {
            
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Shown while OnUpdate keeps the command disabled, which happens when no window is
            // active or no simulation is activated.
            command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window activeWindow = Window.ActiveWindow;
            command.IsEnabled = activeWindow!= null && SimulationController.IsCurrentActivated();
            command.IsChecked = ModificationManager.SequenceEditorWindowTabHandler.IsTabValid();
        }

        protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            ModificationManager.SequenceEditorWindowTabHandler.ShowIfActiveSimulation();
        }
    }
}
