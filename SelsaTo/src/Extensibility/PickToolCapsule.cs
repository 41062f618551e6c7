/*
 * Adds the ribbon command that puts a new PickTool on the active window. It is visible only in
 * developer mode, enabled only when there is also an active window and an active simulation, and
 * shown checked while the window's current tool is a PickTool.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public class PickToolCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// Key for this command in the application's command registry.
        /// </summary>
        public const string CommandName = "SelsaTo.PickTool";

        public PickToolCapsule()
            : base(CommandName, () => { return "Pick Tool"; }, SelsaTo.Properties.Resources.PickImage, 
                   () => { return "This is only available in Developer mode."; })
        {
        }

        protected override void OnUpdate(Command command)
        {
            Window w = Window.ActiveWindow;
            SimulationController simulation = SimulationController.ActiveSimulationOrNull;
            command.IsVisible = LicenseControl.IsDeveloperEnabled;
            command.IsEnabled = LicenseControl.IsDeveloperEnabled && w != null && simulation != null;
            // Checked state comes from the window's active tool, so it clears when another tool
            // takes over.
            command.IsChecked = (w != null) && (w.ActiveTool is PickTool);
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            Window.ActiveWindow.SetTool(new PickTool());
        }
    }
}
