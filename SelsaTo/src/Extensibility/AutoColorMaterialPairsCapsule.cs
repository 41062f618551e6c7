using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Check box that decides whether the material pair dialog colours the bodies by material
    /// while it is open. The setting is stored in the simulation object of the document.
    /// </summary>
    public class AutoColorMaterialPairsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.AutoColorMaterialPairs";

        public AutoColorMaterialPairsCapsule()
            : base(CommandName, () => Resources.AutoColorMaterialPairsText, () => Resources.AutoColorMaterialPairsHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = simulationController != null;
            // The short-circuit keeps the controller from being read while it is null.
            command.IsChecked = command.IsEnabled && StructureUtils.LoadSimulationWrapper(simulationController.Document).AutoColorMaterialPairs;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                SimulationWrapper simulationWrapper = StructureUtils.LoadSimulationWrapper(simulationController.Document);
                simulationWrapper.AutoColorMaterialPairs = !simulationWrapper.AutoColorMaterialPairs;
            }
        }
    }
}
