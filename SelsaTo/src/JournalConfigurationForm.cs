using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelsaTo.Properties;

namespace SelsaTo
{
    /// <summary>
    /// Chooses the data that an external simulation records in its journal: every data path the
    /// engine's default configuration offers, checked when the active simulation records it. OK
    /// stores the checked paths in the simulation.
    /// </summary>
    public class JournalConfigurationForm : Form
    {
        private readonly SimulationController m_controller;
        private readonly CheckedListBox m_pathList;

        private JournalConfigurationForm(SimulationController controller)
        {
            m_controller = controller;

            Text = Resources.JournalFileText;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(420, 480);

            m_pathList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            JournalConfiguration configuration = JournalConfigurationUtils.GetConfigurationFromController(controller);
            IList<string> paths = JournalConfigurationUtils.GetDefaultJournalConfigPaths() ?? new List<string>();
            foreach (string path in paths)
            {
                m_pathList.Items.Add(path, configuration.HasDataPath(path));
            }
            // Paths stored in the simulation but no longer offered stay listed, so OK keeps them.
            foreach (string path in configuration.GetStringList())
            {
                if (!paths.Contains(path))
                {
                    m_pathList.Items.Add(path, true);
                }
            }

            Button okButton = new Button { Text = Resources.OkText, DialogResult = DialogResult.OK, AutoSize = true };
            okButton.Click += OkButton_Click;
            Button cancelButton = new Button { Text = Resources.CancelText, DialogResult = DialogResult.Cancel, AutoSize = true };
            cancelButton.Click += (sender, e) => Close();
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            Controls.Add(m_pathList);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Opens the journal configuration of the active simulation over the launch window, which
        /// is told when this form closes. Without an active simulation nothing opens.
        /// </summary>
        public static void LaunchJournalConfigurationForm(LaunchSimulationControl owner)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null)
            {
                owner.Child_FormClosed(owner, new FormClosedEventArgs(CloseReason.None));
                return;
            }
            JournalConfigurationForm form = new JournalConfigurationForm(controller);
            form.FormClosed += owner.Child_FormClosed;
            form.Show(owner);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            JournalConfiguration configuration = JournalConfiguration.Create();
            foreach (object item in m_pathList.CheckedItems)
            {
                configuration.AddDataPath((string)item);
            }
            SpaceClaimUtils.ExecuteTask(Resources.JournalFileText, new SpaceClaim.Api.V251.Task(() =>
            {
                JournalConfigurationUtils.StoreConfigurationInController(m_controller, configuration);
            }));
            Close();
        }
    }
}
