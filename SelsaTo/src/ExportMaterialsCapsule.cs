/*
 * Writes the materials of the active simulation document to an XML file without prompting. The
 * file is named after the document and placed beside it, and the outcome is reported through the
 * user log.
 */
using System;
using System.IO;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;

using SelsaTo.Properties;

namespace SelsaTo
{
    public class ExportMaterialsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.ExportMaterials";

        public ExportMaterialsCapsule()
          : base(CommandName, () => Resources.ExportMaterialsText, Resources.MaterialPairsImage, () => Resources.ExportMaterialsHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Document mainDoc = SimulationController.ActiveSimulationOrNull?.Document;
            if (mainDoc == null)
                return;

            // Store files next to simulation file
            string mainFileName = "Temp";
            // Unsaved documents with a null or empty path fall back to the name 'Temp' in the
            // plugin's document path.
            String folder = SelsaToPlugin.DocumentPath;
            if (mainDoc.Path != null && mainDoc.Path != "")
            {
                mainFileName = Path.GetFileNameWithoutExtension(mainDoc.Path);
                folder = Path.GetDirectoryName(mainDoc.Path);
            }

            // Example: document D:\runs\hopper.scdoc gives D:\runs\hopper_Materials.xml; no dialog
            // is shown, so the name is fixed by the document.
            String filename = folder + "\\" + mainFileName + "_Materials.xml";
            if (MaterialPairsReaderWriter.StoreMaterialsToXMLFile(filename, mainDoc))
            {
                Logger.InfoUser(mainDoc, Resources.WroteMaterialsText + " " + filename);
            }
            else
            {
                Logger.WarnUser(mainDoc, Resources.FailedWroteMaterialsText + " " + filename);
            }
        }
    }
}
