/*
 * Registers a command that puts a new SensorToolFromSolid on the active window. The button shows
 * as checked while that tool is active. The command is enabled under the same licence, window,
 * simulation and granular-activation conditions as the emitter tool.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;

namespace SelsaTo
{
    class SensorToolCapsule : CommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.SensorTool";

        public SensorToolCapsule()
        : base(CommandName, Properties.Resources.SensorToolText, Properties.Resources.Sensor32x32Image, Properties.Resources.SensorToolHint)
        {}

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window win = Window.ActiveWindow;

            SimulationController simController = SimulationController.ActiveSimulationOrNull;
            command.IsChecked = win != null && (win.ActiveTool is SensorToolFromSolid);
            UpdateEnabled();
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Window win = Window.ActiveWindow;
            if (win != null && win.Document != null)
            {
                Document doc = win.Document;
                win.SetTool(new SensorToolFromSolid());
            }
        }

        public static void UpdateEnabled()
        {
            // Being static and looking the command up by name, it needs no Command argument; all
            // four conditions must hold for the command to be enabled.
            Command command = SpaceClaim.Api.V251.Command.GetCommand(CommandName);
            command.IsEnabled = LicenseControl.IsGranularEnabled && Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null  && SimulationController.IsCurrentGranularActivated();
        }
    }
}
