/*
 * Command that clears plotted curves kept from earlier runs. It is enabled only when the active
 * simulation is activated and at least one of its plot curves has UseStoredData set; executing it
 * calls ClearOldPlots on that document's plot.
 */
using System.Drawing;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    class ClearPlotCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ClearPlot";

        public ClearPlotCapsule()
            : base(CommandName, () => Resources.ClearPlotText, Resources.PlotImage, () => Resources.ClearPlotHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            // Returning early here means the document is never loaded when no simulation is
            // activated.
            if (!SimulationController.IsCurrentActivated())
            {
                command.IsEnabled = false;
                return;
            }

            bool hasStoredCurves = false;
            DynamicsObjects dObjects = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
            // One curve with stored data is enough to enable the command; with no curves at all it
            // stays disabled.
            foreach (IPlotCurve existingCurve in dObjects.Plot.Curves)
            {
                if (existingCurve.UseStoredData)
                {
                    hasStoredCurves =true;
                }
            }
            command.IsEnabled = hasStoredCurves;
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                DynamicsObjects dObjects = StructureUtils.LoadDynamicsObjects(controller.Document);
                dObjects.Plot.ClearOldPlots();
            }
        }
    }
}
