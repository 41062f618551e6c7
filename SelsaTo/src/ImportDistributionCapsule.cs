/*
 * Loads a body distribution from a user-chosen file into the active simulation document. Execution
 * opens a file dialog on the Windows Forms thread, starting in the document's folder. It then
 * passes the selected path to ImportDistributionToDocument and logs an info, warning or error
 * message depending on the ImportResult returned.
 */
using System.Windows.Forms;
using System.IO;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;

using SelsaTo.Properties;
using static SelsaTo.DistributionReaderWriter;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    public class ImportDistributionCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.ImportDistribution";

        public ImportDistributionCapsule()
          : base(CommandName, () => Resources.ImportDistributionText, Resources.MaterialPairsImage, () => "")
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

            // result and distFile are written inside the dialog delegate and read after it
            // returns.
            DialogResult result;
            // Get the file name to store the distribution to first:
            string distFile = "";
            result = DialogResult.None;
            // Run in current thread, no other checks:
            AddIn.ExecuteWindowsFormsCode(delegate
            {
                var w = SpaceClaim.Api.V251.Application.MainWindow;
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    // The dialog starts in the document's directory; unsaved documents with a null
                    // or empty path start in the temp journal path instead.
                    string agxSrcFilePath = SimulationController.ActiveSimulationOrNull.Document.Path;
                    string dirName = SelsaToPlugin.TempJournalPath;                      // Default in case we cannot guess the source file dir name, should never happen.
                    if (agxSrcFilePath != null && agxSrcFilePath != "")
                    {
                        dirName = Path.GetDirectoryName(agxSrcFilePath);
                    }
                    openFileDialog.InitialDirectory = dirName;
                    // JSON is listed first and preselected by FilterIndex 1; XML and all files
                    // remain selectable, and the chosen file is passed on whatever its extension.
                    openFileDialog.Filter = "JSON (*.json)|*.json| XML (*.xml)|*.xml| All files (*.*)|*.*";
                    openFileDialog.FilterIndex = 1;
                    openFileDialog.RestoreDirectory = true;
                    openFileDialog.AutoUpgradeEnabled = true;
                    distFile = "";
                    result = openFileDialog.ShowDialog(SpaceClaim.Api.V251.Application.MainWindow);
                    // Only OK or Cancel are expected; any other result warns the user and, like
                    // Cancel, skips the import below.
                    if (result != DialogResult.OK && result != DialogResult.Cancel)
                    {
                        Logger.WarnUser(mainDoc, "Could not select file to load distribution!");
                        distFile = "";
                    }
                    else if (result == DialogResult.OK)
                    {
                        distFile = openFileDialog.FileName;
                    }
                }
            });
            if (result == DialogResult.OK)
            {
                BodyDistributionWrapper ms = null;
                // ms is filled by the import; the ?. in the messages covers a call that returns no
                // wrapper.
                switch (ImportDistributionToDocument(distFile, mainDoc, out ms))
                {
                    // Results other than OK, FAIL and WARNING produce no message.
                    default:
                        break;
                    case ImportResult.OK:
                        Logger.InfoUser(mainDoc, "Loaded specified distribution: " + ms?.Name + 
                            " to file:  " + distFile);
                        break;
                    case ImportResult.FAIL:
                        Logger.ErrorUser(mainDoc, "Could NOT load distribution from file: " + distFile);
                        break;
                    case ImportResult.WARNING:
                        Logger.WarnUser(mainDoc, "Unresolved issues while loading distribution " + ms?.Name +
                            " from file: " + distFile);
                        break;
                }
            }
        }
    }
}
