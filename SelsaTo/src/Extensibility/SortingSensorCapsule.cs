/*
 * Command that switches the simulation structure view into sensor mode; it is available only with
 * granular licensing and when the structure view allows sorting in that mode.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    class SortingSensorCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.SortingSensor";   

        public SortingSensorCapsule()
            : base(CommandName, () => Resources.SortingSensorsText, Resources.Sensor16x16Image, () => Resources.SortingSensorsHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            // Both conditions must hold, and because the license is checked first, the structure
            // view is never asked when granular licensing is off.
            Command.IsEnabled = LicenseControl.IsGranularEnabled && StructureViewWrapper.GetStructureView().CanDoSorting(SimulationStructureView.StructureMode.SENSORS);
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                // Setting StructureMode on the active controller is the whole action; with no
                // active simulation nothing happens.
                controller.StructureMode = SimulationStructureView.StructureMode.SENSORS;
            }
        }
    }
}
