/*
 * Registers .bip as a save format and hands saving to BipExporter together with the document's
 * dynamics objects. Nothing happens when no simulation is active.
 */
using SpaceClaim.Api.V251;
using agx;
using agxCollide;

namespace SelsaTo
{
	class BipFileSaveHandler : FileSaveHandler
	{
		public BipFileSaveHandler() :
			base(Properties.Resources.BipFileFormat, ".bip")
		{
		}
        ~BipFileSaveHandler()
        {
        }

        public override void SaveFile(string path)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null) {
                var dynamicsObjects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
                var exporter = new BipExporter();
                exporter.SaveFile(path, dynamicsObjects);
            }
        }
	}
}
