/*
 * Exports the body distribution selected in the UI to a JSON file. Execution first resolves the
 * active simulation document and turns the command's context data into a distribution wrapper. It
 * then proposes a file name next to the document and lets the user confirm it in a save dialog on
 * the Windows Forms thread. Finally it hands the wrapper and the chosen path to
 * DistributionReaderWriter and logs success or failure against the document.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SelsaTo.Properties;


namespace SelsaTo
{
    public class ExportDistributionCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.ExportDistribution";

        public ExportDistributionCapsule()
          : base(CommandName, () => Resources.ExportDistributionText, Resources.MaterialPairsImage, () => "")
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
            {
                return;
            }
            // An unsaved document with a null or empty path keeps the defaults 'dist' and the temp
            // journal path.
            string agxSrcFilePath = SimulationController.ActiveSimulationOrNull.Document.Path;
            string mainFileName = "dist";
            string dirName = SelsaToPlugin.TempJournalPath;        // Initial directory, should never be used.
            // For a saved document the folder and base name come from its path; for example,
            // C:\sim\mixer.scdoc with distribution Gravel proposes C:\sim\mixer_Gravel.json.
            if (agxSrcFilePath != null && agxSrcFilePath != "")
            {
                dirName = Path.GetDirectoryName(agxSrcFilePath);
                mainFileName = Path.GetFileNameWithoutExtension(agxSrcFilePath);
            }
            // Selecet the currently selected material distribution:
            SelsaTo.Wrappers.V1.BodyDistributionWrapper ms = SelsaTo.Wrappers.V1.DynamicsCustomWrapper<SelsaTo.Wrappers.V1.BodyDistributionWrapper>.TryGetWrapper(ConversionUtils.ConvertMoniker<ICustomObject>(context.Data, mainDoc, true), false);
            // The context data is converted to a custom object of the main document and wrapped as
            // a distribution; if the selection is not a distribution, ms is null and nothing is
            // exported.
            if (ms == null)
                return;

            // Get the file name to store the distribution to first:
            String filename = dirName + "\\" + mainFileName + "_" + ms.Name + ".json";
            DialogResult result = DialogResult.None;
            // Run in current thread, no other checks:
            AddIn.ExecuteWindowsFormsCode(delegate
            {
                // The dialog runs inside this delegate; result and filename are captured so the
                // code after it sees the user's choice.
                var w = SpaceClaim.Api.V251.Application.MainWindow;
                using (SaveFileDialog openFileDialog = new SaveFileDialog())
                {
                    openFileDialog.InitialDirectory = dirName;
                    openFileDialog.Filter = "JSON (*.json)|*.json| All files (*.*)|*.*";
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.RestoreDirectory = true;
                    openFileDialog.AutoUpgradeEnabled = true;
                    openFileDialog.Title = "Store distribution to file";
                    openFileDialog.FileName = filename;
                    result = openFileDialog.ShowDialog(SpaceClaim.Api.V251.Application.MainWindow);
                    // Any result other than OK or Cancel is reported as a warning; Cancel stays
                    // silent, and in both cases nothing is written below.
                    if (result != DialogResult.OK && result != DialogResult.Cancel)
                    {
                        Logger.WarnUser(mainDoc, "Could not select file to store distribution!");
                        filename = "";
                        return;
                    }
                    else if (result == DialogResult.OK)
                    {
                        filename = openFileDialog.FileName;
                    }
                }
            });
            // Writing happens only on OK, using whatever path the dialog returned.
            if (result == DialogResult.OK)
            {
                // Store the distribution:
                if (DistributionReaderWriter.ExportDistributionJSON(ms, filename))
                {
                    Logger.InfoUser(mainDoc, "Wrote selected distribution: " + ms.Name + " to file:  " + filename);
                }
                else
                {
                    Logger.WarnUser(mainDoc, "Could NOT write selected distribution: " + ms.Name + " to file:   " + filename);
                }
            }
        }
    }
}
