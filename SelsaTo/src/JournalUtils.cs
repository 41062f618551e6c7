/*
 * Shows Windows Forms dialogs for picking an AGX journal file to open, or a file to record a
 * session into. Both run the dialog through AddIn.ExecuteWindowsFormsCode, set a local from inside
 * the callback and return that local afterwards. The open dialog returns null on cancel or error,
 * the save dialog an empty string.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using System.IO;
using System.Threading;

namespace SelsaTo
{
    class JournalUtils
    {
        private static string JournalExtensions = "Agx Journal Files (*.agxJournal)|*.agxJournal|All files (*.*)|*.*";

        public static string LaunchJournalDialog(string initDir = "")
        {
            // Set initial directory to the same location as the sc file or temp journal if
            // the file has not been saved yet.
            string filename = null;
            var initialDirectory = initDir;
            // With no directory given, the open dialog starts in the active simulation document's
            // folder, cut at the last backslash, or in the parent of the temp journal folder when
            // no simulation is active or the document path is empty.
            if (initDir == null || initDir == "")
            {
                string path = SimulationController.ActiveSimulationOrNull == null ? "" : SimulationController.ActiveSimulationOrNull.Document.Path;
                if (path != "")
                {
                    initialDirectory = path.Substring(0, path.LastIndexOf("\\"));
                }
                else
                {
                    initialDirectory = (SelsaToPlugin.TempJournalPath) + "\\..";
                }
            }

            AddIn.ExecuteWindowsFormsCode(new ThreadStart(() =>
            {
                using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    openFileDialog.Title = "Choose a journal file";
                    openFileDialog.InitialDirectory = initialDirectory; ;
                    openFileDialog.AutoUpgradeEnabled = true;
                    openFileDialog.Filter = JournalExtensions;
                    var result = openFileDialog.ShowDialog(SpaceClaim.Api.V251.Application.MainWindow);
                    // Results other than OK and Cancel are reported as an error in the status bar;
                    // Cancel just leaves filename null.
                    if (result != System.Windows.Forms.DialogResult.OK && result != System.Windows.Forms.DialogResult.Cancel)
                    {
                        Application.ReportStatus("Error selecting journal file.", StatusMessageType.Error, null);
                        filename = null;
                    }
                    else if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            filename = openFileDialog.FileName;
                        }
                }
            }));
            return filename;
        }

        public static string LaunchJournalSaveDialog(string initDir = "", string currentlySelectedJournal = "")
        {
            string journalFile = "";

            AddIn.ExecuteWindowsFormsCode(new ThreadStart(() =>
            {
                using (System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog())
                {
                    saveDialog.Filter = JournalExtensions;
                    saveDialog.Title = "Choose a Journal file where the session will be recorded";
                    saveDialog.InitialDirectory = initDir;
                    saveDialog.FileName = currentlySelectedJournal;
                    // Choosing an existing journal is accepted without an overwrite prompt.
                    saveDialog.OverwritePrompt = false;
                    saveDialog.AutoUpgradeEnabled = true;     
                    // Returns the empty string unless OK was chosen with a non-empty name.
                    if (saveDialog.ShowDialog(SpaceClaim.Api.V251.Application.MainWindow) == System.Windows.Forms.DialogResult.OK && saveDialog.FileName != "")
                    {
                        journalFile = saveDialog.FileName;
                    }
                }
            }));
            return journalFile;
        }
    }
}
