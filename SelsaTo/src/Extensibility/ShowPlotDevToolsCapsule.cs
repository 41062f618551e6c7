/*
 * Developer-only command that opens developer tools for the active simulation's plot container.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    class ShowPlotDevToolsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowPlotDevTools";

        /// <summary>
        /// The caption is fixed English text and the hint is empty; neither comes from resources.
        /// </summary>
        public ShowPlotDevToolsCapsule()
            : base(CommandName, () => "Plot Dev Tools", Resources.PlotImage, () => "", @"Ribbon Plot")
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window _window = Window.ActiveWindow;
            // Visibility depends only on the developer license, while enabling also needs an
            // active window and an activated simulation.
            command.IsEnabled = _window != null && SimulationController.IsCurrentActivated() && LicenseControl.IsDeveloperEnabled;
            command.IsVisible = LicenseControl.IsDeveloperEnabled;
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            // DevTools are shown only when a controller exists and its plot container reports a
            // valid tab.
            if (controller != null && controller.PlotContainer.IsTabValid())
            {
                controller.PlotContainer.ShowDevTools();
            }
        }
    }
}
