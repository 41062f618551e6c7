/*
 * Shows the sessions of the journal file loaded in the shared journal manager and acts on the
 * selected one: plays it in an external process, renames it by in-place label editing, or deletes
 * it. Opening another file loads it into the same manager and refills the list. A static field
 * holds the one open viewer; launching again while it is open closes it, and closing clears the
 * field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelsaTo.Extensibility;
using SelsaTo.Properties;

namespace SelsaTo
{
    /// <summary>
    /// The journal viewer: lists the recorded sessions of the journal file the journal manager
    /// holds, plays a session in the external viewer, and renames or deletes sessions. Another
    /// journal file can be opened. Only one viewer is open at a time.
    /// </summary>
    public class JournalEditor : Form
    {
        /// <summary>
        /// The open viewer, or null. Closing a viewer clears it only when it is still that viewer,
        /// so a later one is not forgotten.
        /// </summary>
        private static JournalEditor s_activeEditor;

        private readonly JournalManager m_manager;
        private readonly Label m_pathLabel;
        private readonly ListView m_sessionList;

        private JournalEditor(JournalManager manager)
        {
            m_manager = manager;

            Text = Resources.JournalViewerText;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            Size = new Size(360, 320);

            m_pathLabel = new Label { Dock = DockStyle.Top, AutoEllipsis = true, Height = 20 };
            m_sessionList = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.List,
                MultiSelect = false,
                HideSelection = false,
                LabelEdit = true
            };
            m_sessionList.AfterLabelEdit += SessionList_AfterLabelEdit;
            m_sessionList.DoubleClick += (sender, e) => PlaySelectedSession();
            m_sessionList.KeyDown += SessionList_KeyDown;

            Button openButton = new Button { Text = Resources.LoadFileText, AutoSize = true };
            openButton.Click += OpenButton_Click;
            Button playButton = new Button { Text = Resources.PlayText, AutoSize = true };
            playButton.Click += (sender, e) => PlaySelectedSession();
            Button renameButton = new Button { Text = Resources.RenameText, AutoSize = true };
            renameButton.Click += (sender, e) => RenameSelectedSession();
            Button deleteButton = new Button { Text = Resources.DeleteText, AutoSize = true };
            deleteButton.Click += (sender, e) => DeleteSelectedSession();
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(openButton);
            buttons.Controls.Add(playButton);
            buttons.Controls.Add(renameButton);
            buttons.Controls.Add(deleteButton);

            Controls.Add(m_sessionList);
            Controls.Add(m_pathLabel);
            Controls.Add(buttons);

            FormClosed += (sender, e) =>
            {
                if (s_activeEditor == this)
                {
                    s_activeEditor = null;
                }
            };

            FillSessions();
        }

        /// <summary>
        /// True while the journal viewer is open.
        /// </summary>
        public static bool IsOpen()
        {
            // The disposed check covers a viewer that was closed while the field still refers to
            // it.
            return s_activeEditor != null && !s_activeEditor.IsDisposed;
        }

        /// <summary>
        /// Closes the open journal viewer, or opens one at the given screen location.
        /// </summary>
        public static void LaunchOrCloseActiveJournalEditor(JournalManager manager, Point location)
        {
            // Launching acts as a toggle: an open viewer is closed and no new one is made.
            if (IsOpen())
            {
                s_activeEditor.Close();
                return;
            }
            s_activeEditor = new JournalEditor(manager);
            // Manual placement is needed for the given Location to be used; the main window owns
            // the viewer.
            s_activeEditor.StartPosition = FormStartPosition.Manual;
            s_activeEditor.Location = location;
            s_activeEditor.Show(SpaceClaim.Api.V251.Application.MainWindow);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the viewer from any control in it.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void FillSessions()
        {
            // The path label and cleared list are set even without a loaded journal, so the viewer
            // then shows an empty list.
            m_pathLabel.Text = m_manager.LoadedJournalPath;
            m_sessionList.Items.Clear();
            if (!m_manager.HasLoadedJournal())
            {
                return;
            }
            foreach (string session in m_manager.GetSessionNames())
            {
                m_sessionList.Items.Add(session);
            }
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            string path = JournalUtils.LaunchJournalDialog();
            // A null path leaves the loaded journal and the list as they are.
            if (path != null)
            {
                m_manager.LoadJournal(path);
                FillSessions();
            }
        }

        /// <summary>
        /// Plays the selected session in the external viewer, with the active simulation's
        /// frequencies and analysis scripts when there is an active simulation.
        /// </summary>
        private void PlaySelectedSession()
        {
            // Nothing plays without a selection or a loaded journal.
            if (m_sessionList.SelectedItems.Count == 0 || !m_manager.HasLoadedJournal())
            {
                return;
            }
            string session = m_sessionList.SelectedItems[0].Text;

            // Threads and journal frequency start from the application values; the session name is
            // also the title.
            AgxExternalProcessInfo info = AgxExternalProcessInfo.Create();
            info.State = AgxJournalState.JOURNALPLAYBACK;
            info.JournalPath = m_manager.LoadedJournalPath;
            info.SessionName = session;
            info.SimulationTitle = session;
            info.XmlPlotFile = null;
            info.NumberOfThreads = ApplicationValues.NumberOfThreads;
            info.JournalFrequency = ApplicationValues.JournalFrequency;

            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            // With an active simulation its frequencies replace the defaults and its Python
            // scripts are added to the process.
            if (controller != null)
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(controller.Document);
                info.SimulationFrequency = dos.SimWrapper.Frequency;
                info.JournalFrequency = dos.SimWrapper.JournalFrequency;
                info.AddPythonScriptsToProcessInfo(dos, true);
            }

            AgxViewerUtils.TryToLaunchAgxProcess(info);
        }

        private void SessionList_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // The old name is read before the edit is applied, since the label change only takes
            // effect after this handler.
            string oldName = m_sessionList.Items[e.Item].Text;
            // A cancelled edit gives a null label; an unchanged or empty name is not renamed.
            if (string.IsNullOrWhiteSpace(e.Label) || e.Label == oldName)
            {
                // Cancelling restores the old label in the list.
                e.CancelEdit = true;
                return;
            }
            // The journal keeps the old name when the rename fails, and so does the list.
            if (!m_manager.RenameSession(oldName, e.Label))
            {
                // The label is only accepted when the journal renamed the session, so list and
                // journal stay the same.
                e.CancelEdit = true;
            }
        }

        private void SessionList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                RenameSelectedSession();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedSession();
            }
        }

        private void RenameSelectedSession()
        {
            if (m_sessionList.SelectedItems.Count > 0)
            {
                // BeginEdit works because the list allows label editing; the result arrives in
                // SessionList_AfterLabelEdit.
                m_sessionList.SelectedItems[0].BeginEdit();
            }
        }

        private void DeleteSelectedSession()
        {
            // The list is refilled only after a successful delete, so a failed delete leaves it
            // unchanged.
            if (m_sessionList.SelectedItems.Count > 0 && m_manager.DeleteSession(m_sessionList.SelectedItems[0].Text))
            {
                FillSessions();
            }
        }
    }
}
