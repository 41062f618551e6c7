/*
 * A floating settings panel for launching an external simulation. It reads and writes the static
 * settings on LaunchExternalSimulationCapsule: journal recording and its path, display window,
 * graphics, thread count, pause time, journal start time and simulation tag. The constructor loads
 * the stored values into the controls. Each editable control's handler writes its change straight
 * back and then calls UpdateLaunchWindow, which recomputes enabled states, GPU status and the
 * pause text from the document of the simulation controller captured at construction. The form
 * closes whenever it loses activation, so handlers that open child dialogs detach that handler
 * first and attach it again afterwards.
 */
using static SelsaTo.Extensibility.JournalManager;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// Each call to ShowSimulationControl creates a new instance, and the instance is disposed when
    /// it closes, so no state survives between openings except what is written to the capsule.
    /// </summary>
    public class LaunchSimulationControl : Form
    {
        /// <summary>
        /// Becomes true only at the end of the constructor; comboBox1_SelectedIndexChanged ignores
        /// every selection change until then.
        /// </summary>
        private bool m_comboboxesInitiated;
        /// <summary>
        /// Captured once in the constructor; every later document lookup goes through the
        /// Controller property that returns it.
        /// </summary>
        private SimulationController m_controller;
        /// <summary>
        /// One ToolTip shared by the thread label, the thread combo box and the GPU controls, and
        /// also shown manually on hover over the GPU panel.
        /// </summary>
        private ToolTip m_gpuAccelerationToolTip;
        /// <summary>
        /// Filled by UpdateGpuAccelerationStatusTooltip; the hover handler shows nothing while it
        /// is null or empty.
        /// </summary>
        private string m_gpuAccelerationToolTipText;
        private bool m_gpuAccelerationToolTipVisible;
        private CheckBox RecordCheckBox;
        private CheckBox DisplayCheckBox;
        private Label JournalLabel;
        private Button OpenJournalButton;
        private GroupBox groupBox1;
        private Label RecordJournalLabel;
        private Button LaunchButton;
        private ComboBox threadComboBox;
        private Label threadLabel;
        private CheckBox DisplayGraphicsCheckBox;
        private System.Windows.Forms.Panel GpuAccelerationPanel;
        private CheckBox GpuAccelerationCheckBox;
        private TextBox GpuAccelerationDeviceTextBox;
        private Label JournalRecordStartAtLabel;
        private TextBox RecordStartTextBox;
        private Button OpenRecordOptionsButton;
        private Label PauseAtLabel;
        private TextBox PauseAtTextBox;
        private TextBox SimulationTagTextBox;
        private Label SimulationTagLabel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        public LaunchSimulationControl()
        {
            // Must run first, since every following line sets properties on controls it creates
            // and the designer wires the change handlers here.
            InitializeComponent();
            GpuAccelerationCheckBox.Text = Properties.Resources.GpuAccelerationText;
            GpuAccelerationPanel.MouseMove += GpuAccelerationPanel_MouseMove;
            GpuAccelerationPanel.MouseLeave += GpuAccelerationPanel_MouseLeave;
            // Assigned before UpdateLaunchWindow, because that method and the journal path lookup
            // read Controller.Document.
            m_controller = SimulationController.ActiveSimulationOrNull;
            this.Deactivate += new System.EventHandler(this.LaunchSettingsView_Deactivate);

            // These handlers are already wired, so a value that differs from the designer default
            // raises CheckedChanged, writes the same value back to the capsule and calls
            // UpdateLaunchWindow once more.
            RecordCheckBox.Checked = LaunchExternalSimulationCapsule.UseJournal;
            DisplayCheckBox.Checked = LaunchExternalSimulationCapsule.UseDisplayWindow;
            DisplayGraphicsCheckBox.Checked = LaunchExternalSimulationCapsule.DisplayGraphics;
            // Runs after the checkboxes are set, because it copies their Checked state into the
            // Enabled state of the journal and pause controls.
            UpdateLaunchWindow();
            UpdateRecordJournalLabel(RecordJournalPathHandler.getPathFromController(Controller));
            // The flag stays false while DataSource and SelectedIndex are set below. Otherwise
            // SelectedIndexChanged would write the default selection back over the stored
            // NumberOfThreads.
            m_comboboxesInitiated = false;
            // The choices run from 1 to the processor count; on an 8-core machine the list is
            // 1..8.
            int cores = Environment.ProcessorCount;
            var list = new List<int>();
            for (int i = 1; i <= cores; i++)
                list.Add(i);
            threadComboBox.DataSource = list.ToArray();

            // A stored count of 4 on an 8-core machine selects index 3. A stored 12 falls back to
            // index 1, which shows 2 threads, but the flag is still false, so the stored 12 stays
            // until the user picks another entry.
            if (list.Contains(LaunchExternalSimulationCapsule.NumberOfThreads))
                threadComboBox.SelectedIndex = Array.IndexOf(list.ToArray(), LaunchExternalSimulationCapsule.NumberOfThreads);
            else
                threadComboBox.SelectedIndex = 1;

            //tooltip extra options
            m_gpuAccelerationToolTip = new ToolTip();
            // The thread label and the combo box share one hint text.
            var tooltip = Properties.Resources.LaunchSettingsViewToolTip;
            m_gpuAccelerationToolTip.SetToolTip(this.threadLabel, tooltip);
            m_gpuAccelerationToolTip.SetToolTip(this.threadComboBox, tooltip);
            // Sets the GPU hint on the same ToolTip instance, and runs only here, so the GPU hint
            // reflects the status at the time the form opened.
            UpdateGpuAccelerationStatusTooltip(m_gpuAccelerationToolTip);
            // The designer creates this box and its label with Visible false, and UpdateJournalTab
            // changes only their Enabled state.
            RecordStartTextBox.Text = LaunchExternalSimulationCapsule.JournalRecordStartAtTime.ToString() + " s";
            m_comboboxesInitiated = true;

            // The tag is stored URL-encoded (see simulationTagTextBox_Leave) and decoded here for
            // display. An empty or whitespace tag shows as an empty box.
            SimulationTagTextBox.Text = !string.IsNullOrWhiteSpace(LaunchExternalSimulationCapsule.SimulationTag) ? HttpUtility.UrlDecode(LaunchExternalSimulationCapsule.SimulationTag) : "";
        }

        /// <summary>
        /// Creates a child window and shows it at the location
        /// </summary>
        /// <param name="point"></param>
        public static void ShowSimulationControl(System.Drawing.Point point)
        {
            //MAKES CODE RUN ON UI THREAD
            AddIn.ExecuteWindowsFormsCode(new ThreadStart(() =>
            {
                var control = new SelsaTo.LaunchSimulationControl();
                var owner = SpaceClaim.Api.V251.Application.MainWindow;
                // The location takes effect because the designer sets StartPosition to Manual; the
                // main window as owner keeps the panel above it.
                control.Location = point;
                control.Show(owner);
            }));
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the form because ControlBox is false and there is no close button in
            // the title bar.
            if (keyData == Keys.Escape)
                this.Close();
            // The base call still runs after Close, so Escape gets its default processing too.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void LaunchButton_Click(object sender, System.EventArgs e)
        {
            // The launch command is looked up by its registered name on every click.
            Command LaunchSimulationCommand = Command.GetCommand("SelsaTo.Granular.LaunchExternalSimulation");

            SelsaTo.Extensibility.GranularModificationManager.LaunchExternalSimulationCapsule.ExternalUpdate(LaunchSimulationCommand);

            // ExternalUpdate refreshes the command's enabled state first. The form is hidden only
            // when the command can run, so a disabled launch leaves the dialog open.
            if (LaunchSimulationCommand.IsEnabled)
            {
                // Hide comes before Execute so the floating dialog is off screen while the
                // simulation starts.
                this.Hide();
                LaunchSimulationCommand.Execute();
            }
        }

        private void Close_Button_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var p = base.CreateParams;
                // 0x2000000 is WS_EX_COMPOSITED, which paints the form and its children bottom-up
                // with double buffering so the floating panel does not flicker while its controls
                // redraw.
                p.ExStyle |= 0x2000000;
                return p;
            }
        }

        private void RecordCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Turning recording off also disables the journal path, start time and options
            // controls through UpdateJournalTab.
            LaunchExternalSimulationCapsule.UseJournal = RecordCheckBox.Checked;
            this.UpdateLaunchWindow();
        }

        private void DisplayCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // This setting also controls whether the Pause At box and its label are enabled.
            LaunchExternalSimulationCapsule.UseDisplayWindow = DisplayCheckBox.Checked;
            this.UpdateLaunchWindow();
        }

        private void DisplayGraphicsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            LaunchExternalSimulationCapsule.DisplayGraphics = DisplayGraphicsCheckBox.Checked;
            this.UpdateLaunchWindow();
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_comboboxesInitiated)
            {
                int a;

                // SelectedItem is an int from the DataSource array, so the text round-trip yields
                // the same number.
                int.TryParse(threadComboBox.SelectedItem.ToString(), out a);

                // TryParse leaves a at 0 on failure, and 1 is the smallest item in the list, so 0
                // only means "not a number" and the stored value is kept.
                if (a != 0)
                    LaunchExternalSimulationCapsule.NumberOfThreads = a;
            }
        }

        /// <summary>
        /// The form acts as a popup and closes as soon as it loses activation. Handlers that open
        /// child dialogs detach this handler while the child is open.
        /// </summary>
        private void LaunchSettingsView_Deactivate(object sender, EventArgs e)
        {
            // Close on a form shown modelessly also disposes it, so this instance cannot be shown
            // again.
            this.Close();
        }

        /// <summary>
        /// Called from the constructor and from every handler that changes a setting, so the
        /// enabled states, GPU status and pause text always follow the latest capsule values.
        /// </summary>
        private void UpdateLaunchWindow()
        {
            this.UpdateJournalTab();
            this.UpdateGpuAccelerationStatus();
            PauseAtTextBox.Enabled = DisplayCheckBox.Checked;
            PauseAtLabel.Enabled = DisplayCheckBox.Checked;

            // Formats times in the document's time units rather than as raw seconds.
            TimeMeasurementUnit tmu = new TimeMeasurementUnit(this.Controller.Document.Units, false);
            // -1 means no pause time is set. It is shown as an empty box, and pauseAtTextBox_Leave
            // stores it when the box is cleared.
            if (LaunchExternalSimulationCapsule.SimulationPauseAt == -1)
            {
                PauseAtTextBox.Text = "";
            }
            else
            {
                PauseAtTextBox.Text = tmu.Format(LaunchExternalSimulationCapsule.SimulationPauseAt);
            }
        }

        private void UpdateGpuAccelerationStatus()
        {
            // Loaded again from the document on every call and may be null when the document has
            // no simulation wrapper.
            SimulationWrapper simulationWrapper = StructureUtils.LoadSimulationWrapper(this.Controller.Document);
            // The checkbox has AutoCheck off and is only a status display. It is checked and
            // enabled only when a simulation wrapper exists and has GPU acceleration turned on.
            bool flag = simulationWrapper != null && simulationWrapper.UseGpuAcceleration;
            this.GpuAccelerationCheckBox.Checked = flag;
            this.GpuAccelerationCheckBox.Enabled = flag;
            // When there is no wrapper, the device box is blank; otherwise the device index is
            // turned into display text.
            this.GpuAccelerationDeviceTextBox.Text = simulationWrapper == null ? "" : SelsaTo.Extensibility.SimulationModeManager.GetGpuDeviceText(simulationWrapper.GpuAccelerationDeviceIndex);
        }

        private void UpdateGpuAccelerationStatusTooltip(ToolTip tp)
        {
            SimulationWrapper simulationWrapper = StructureUtils.LoadSimulationWrapper(this.Controller.Document);
            // The resource is a format string whose placeholder takes the external GPU status
            // text.
            string str = string.Format(Properties.Resources.GpuAccelerationExternalStatusHintFormat, SelsaTo.Extensibility.SimulationModeManager.GetExternalGpuStatusText(simulationWrapper));
            this.m_gpuAccelerationToolTipText = str;
            tp.SetToolTip(this.GpuAccelerationPanel, str);
            tp.SetToolTip(this.GpuAccelerationCheckBox, str);
            tp.SetToolTip(this.GpuAccelerationDeviceTextBox, str);
        }

        private void GpuAccelerationPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // The tooltip is shown once per hover and not again on every mouse move. MouseLeave
            // clears the flag, so the next entry into the panel shows it again. The 15-pixel
            // offset keeps it clear of the cursor, and it hides after 3000 ms.
            if (this.m_gpuAccelerationToolTipVisible || string.IsNullOrEmpty(this.m_gpuAccelerationToolTipText))
                return;
            this.m_gpuAccelerationToolTip.Show(this.m_gpuAccelerationToolTipText, this.GpuAccelerationPanel, e.Location.X + 15, e.Location.Y + 15, 3000);
            this.m_gpuAccelerationToolTipVisible = true;
        }

        private void GpuAccelerationPanel_MouseLeave(object sender, EventArgs e)
        {
            this.m_gpuAccelerationToolTip.Hide(this.GpuAccelerationPanel);
            // Resetting the flag lets the next MouseMove inside the panel show the hint again.
            this.m_gpuAccelerationToolTipVisible = false;
        }

        /// <summary>
        /// Every journal-related control follows RecordCheckBox, while the checkbox itself stays
        /// enabled so recording can be switched back on.
        /// </summary>
        private void UpdateJournalTab()
        {
            this.OpenJournalButton.Enabled = RecordCheckBox.Checked;
            this.RecordJournalLabel.Enabled = RecordCheckBox.Checked;
            this.JournalLabel.Enabled = RecordCheckBox.Checked;
            this.RecordStartTextBox.Enabled = RecordCheckBox.Checked;
            this.OpenRecordOptionsButton.Enabled = RecordCheckBox.Checked;
            this.JournalRecordStartAtLabel.Enabled = RecordCheckBox.Checked;
        }

        private void UpdateRecordJournalLabel(string absolutepath)
        {
            this.RecordJournalLabel.Text = absolutepath;
            // A long path is cut off with an ellipsis in the label, and the tooltip below shows it
            // in full.
            this.RecordJournalLabel.AutoEllipsis = true;
            // A new ToolTip is created on every call, so each path change adds another tooltip
            // instance to the label.
            ToolTip tp = new ToolTip();
            tp.SetToolTip(RecordJournalLabel, absolutepath);
        }

        private void OpenJournalButton_Click(object sender, EventArgs e)
        {
            // The save dialog takes focus from this form, and that would fire Deactivate and close
            // the form while the dialog is still open. The handler is detached here and attached
            // again after the dialog returns.
            this.Deactivate -= new System.EventHandler(this.LaunchSettingsView_Deactivate);
            string filename = Path.GetFileName(RecordJournalPathHandler.getPathFromController(Controller));
            // The current journal path seeds the dialog with its directory and file name.
            String path = JournalUtils.LaunchJournalSaveDialog(Path.GetDirectoryName(RecordJournalPathHandler.getPathFromController(Controller)), filename);
            // An empty result means the dialog was cancelled, so the stored path and the label
            // stay unchanged.
            if (path != "")
            {
                RecordJournalPathHandler.setRecordJournalPath(Controller, path);
                this.UpdateRecordJournalLabel(path);
            }
            // Activation returns to this form before the Deactivate handler is attached again.
            this.Focus();
            this.Deactivate += new System.EventHandler(this.LaunchSettingsView_Deactivate);
        }

        private void RecordStartBox_Leave(object sender, System.EventArgs e)
        {
            var a = RecordStartTextBox.Text;
            var timeUnit = new TimeMeasurementUnit(this.Controller.Document.Units, false);
            double timeValue = 0;
            SimulationWrapper simulationWrapper = StructureUtils.LoadSimulationWrapper(this.Controller.Document);
            // The short-circuit skips reading Duration when there is no wrapper, so parsed is
            // false. With Duration 10, an input of 12 falls outside the closed range [0, 10] and
            // fails.
            bool parsed = simulationWrapper != null && UnitHelper.TryParse(a, timeUnit, out timeValue, new Interval(0, simulationWrapper.Duration, true, true));

            // When parsing fails, the old start time stays and the box is reformatted to show it,
            // so invalid input is silently dropped.
            if (timeValue >= 0 && parsed)
                LaunchExternalSimulationCapsule.JournalRecordStartAtTime = timeValue;
            // The text is reformatted through the unit, which replaces the plain "<value> s"
            // string the constructor writes.
            RecordStartTextBox.Text = timeUnit.Format(LaunchExternalSimulationCapsule.JournalRecordStartAtTime);
        }

        private void RecordStartTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus to the parent fires Leave on the box, which commits the typed value.
            if (e.KeyCode == Keys.Enter)
                RecordStartTextBox.Parent.Focus();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The handler is detached so that opening the journal configuration form does not
            // close this one. Child_FormClosed attaches it again, so that form is expected to call
            // it when it closes.
            this.Deactivate -= new System.EventHandler(this.LaunchSettingsView_Deactivate);
            JournalConfigurationForm.LaunchJournalConfigurationForm(this);
        }

        public void Child_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Activation returns to this form before the Deactivate handler is attached again.
            this.Focus();
            // This pairs with the detach in button1_Click. If it runs without that detach, the
            // handler is attached twice, and one Deactivate then calls Close twice.
            this.Deactivate += new System.EventHandler(this.LaunchSettingsView_Deactivate);
        }

        private void pauseAtTextBox_Leave(object sender, EventArgs e)
        {
            var a = PauseAtTextBox.Text;
            var timeUnit = new TimeMeasurementUnit(this.Controller.Document.Units, false);
            double timeValue = 0;
            SimulationWrapper simulationWrapper = StructureUtils.LoadSimulationWrapper(this.Controller.Document);
            // The same range check as RecordStartBox_Leave applies, and with no wrapper every
            // input counts as unparsed.
            bool parsed = simulationWrapper != null && UnitHelper.TryParse(a, timeUnit, out timeValue, new Interval(0, simulationWrapper.Duration, true, true));

            // The value must parse in document time units within [0, Duration] of the loaded
            // simulation. If parsing fails and the text is not blank, the earlier pause value is
            // kept, and UpdateLaunchWindow below writes it back into the box.
            if (timeValue >= 0 && parsed)
                LaunchExternalSimulationCapsule.SimulationPauseAt = timeValue;
            else if (string.IsNullOrEmpty(a) || string.IsNullOrWhiteSpace(a))
                LaunchExternalSimulationCapsule.SimulationPauseAt = -1;

            // UpdateLaunchWindow rewrites the box with the formatted stored value, or leaves it
            // empty when the stored value is -1.
            this.UpdateLaunchWindow();
        }

        private void pauseAtTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                this.ActiveControl = PauseAtLabel;
        }

        private void simulationTagTextBox_Leave(object sender, EventArgs e)
        {
            var a = SimulationTagTextBox.Text;

            // For "run #1", UrlEncode gives "run+%231", the replacements turn it into "run %231",
            // and the constructor's UrlDecode turns that back into "run #1". A typed '+' is
            // encoded as %2b, so it survives the round trip. Blank or whitespace-only text is
            // stored as typed, without encoding.
            if (!string.IsNullOrWhiteSpace(SimulationTagTextBox.Text))
                a = HttpUtility.UrlEncode(SimulationTagTextBox.Text).Replace("+", " ").Replace("%20", " ");
            LaunchExternalSimulationCapsule.SimulationTag = a;

            // A tag change does not affect any other control, but the window is refreshed the same
            // way as after every other setting.
            this.UpdateLaunchWindow();
        }

        private void simulationTagTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                this.ActiveControl = PauseAtLabel;
        }

        private SimulationController Controller
        {
            // Holds whatever ActiveSimulationOrNull returned when the form was built.
            get { return m_controller; }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the designer container is disposed here; the ToolTips created in code are
                // not added to it.
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.RecordCheckBox = new System.Windows.Forms.CheckBox();
            this.DisplayCheckBox = new System.Windows.Forms.CheckBox();
            this.JournalLabel = new System.Windows.Forms.Label();
            this.OpenJournalButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.OpenRecordOptionsButton = new System.Windows.Forms.Button();
            this.JournalRecordStartAtLabel = new System.Windows.Forms.Label();
            this.RecordStartTextBox = new System.Windows.Forms.TextBox();
            this.RecordJournalLabel = new System.Windows.Forms.Label();
            this.LaunchButton = new System.Windows.Forms.Button();
            this.threadComboBox = new System.Windows.Forms.ComboBox();
            this.threadLabel = new System.Windows.Forms.Label();
            this.DisplayGraphicsCheckBox = new System.Windows.Forms.CheckBox();
            this.GpuAccelerationPanel = new System.Windows.Forms.Panel();
            this.GpuAccelerationCheckBox = new System.Windows.Forms.CheckBox();
            this.GpuAccelerationDeviceTextBox = new System.Windows.Forms.TextBox();
            this.PauseAtLabel = new System.Windows.Forms.Label();
            this.PauseAtTextBox = new System.Windows.Forms.TextBox();
            this.SimulationTagTextBox = new System.Windows.Forms.TextBox();
            this.SimulationTagLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.GpuAccelerationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // RecordCheckBox
            // 
            this.RecordCheckBox.AutoSize = true;
            this.RecordCheckBox.Location = new System.Drawing.Point(36, 29);
            this.RecordCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.RecordCheckBox.Name = "RecordCheckBox";
            this.RecordCheckBox.Size = new System.Drawing.Size(143, 24);
            this.RecordCheckBox.TabIndex = 0;
            this.RecordCheckBox.Text = "Record Journal";
            this.RecordCheckBox.UseVisualStyleBackColor = true;
            this.RecordCheckBox.CheckedChanged += new System.EventHandler(this.RecordCheckBox_CheckedChanged);
            // 
            // DisplayCheckBox
            // 
            this.DisplayCheckBox.AutoSize = true;
            this.DisplayCheckBox.Location = new System.Drawing.Point(30, 177);
            this.DisplayCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.DisplayCheckBox.Name = "DisplayCheckBox";
            this.DisplayCheckBox.Size = new System.Drawing.Size(179, 24);
            this.DisplayCheckBox.TabIndex = 1;
            this.DisplayCheckBox.Text = "Use Display Window";
            this.DisplayCheckBox.UseVisualStyleBackColor = true;
            this.DisplayCheckBox.CheckedChanged += new System.EventHandler(this.DisplayCheckBox_CheckedChanged);
            // 
            // JournalLabel
            // 
            this.JournalLabel.AutoSize = true;
            this.JournalLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.JournalLabel.Location = new System.Drawing.Point(32, 74);
            this.JournalLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.JournalLabel.Name = "JournalLabel";
            this.JournalLabel.Size = new System.Drawing.Size(77, 20);
            this.JournalLabel.TabIndex = 2;
            this.JournalLabel.Text = "Journal:";
            // 
            // OpenJournalButton
            // 
            this.OpenJournalButton.Location = new System.Drawing.Point(447, 66);
            this.OpenJournalButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.OpenJournalButton.Name = "OpenJournalButton";
            this.OpenJournalButton.Size = new System.Drawing.Size(129, 35);
            this.OpenJournalButton.TabIndex = 3;
            this.OpenJournalButton.Text = "Store Journal";
            this.OpenJournalButton.UseVisualStyleBackColor = true;
            this.OpenJournalButton.Click += new System.EventHandler(this.OpenJournalButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.OpenRecordOptionsButton);
            this.groupBox1.Controls.Add(this.JournalRecordStartAtLabel);
            this.groupBox1.Controls.Add(this.RecordStartTextBox);
            this.groupBox1.Controls.Add(this.RecordJournalLabel);
            this.groupBox1.Controls.Add(this.OpenJournalButton);
            this.groupBox1.Controls.Add(this.JournalLabel);
            this.groupBox1.Controls.Add(this.RecordCheckBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 0);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox1.Size = new System.Drawing.Size(596, 165);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            // 
            // OpenRecordOptionsButton
            // 
            this.OpenRecordOptionsButton.Location = new System.Drawing.Point(410, 111);
            this.OpenRecordOptionsButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.OpenRecordOptionsButton.Name = "OpenRecordOptionsButton";
            this.OpenRecordOptionsButton.Size = new System.Drawing.Size(166, 35);
            this.OpenRecordOptionsButton.TabIndex = 15;
            this.OpenRecordOptionsButton.Text = "Record Options ->";
            this.OpenRecordOptionsButton.UseVisualStyleBackColor = true;
            this.OpenRecordOptionsButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // JournalRecordStartAtLabel
            // 
            this.JournalRecordStartAtLabel.AutoSize = true;
            this.JournalRecordStartAtLabel.Location = new System.Drawing.Point(118, 126);
            this.JournalRecordStartAtLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.JournalRecordStartAtLabel.Name = "JournalRecordStartAtLabel";
            this.JournalRecordStartAtLabel.Size = new System.Drawing.Size(215, 20);
            this.JournalRecordStartAtLabel.TabIndex = 14;
            this.JournalRecordStartAtLabel.Text = "Journal Recording Start Time";
            this.JournalRecordStartAtLabel.Visible = false;
            // 
            // RecordStartTextBox
            // 
            this.RecordStartTextBox.Location = new System.Drawing.Point(36, 115);
            this.RecordStartTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.RecordStartTextBox.Name = "RecordStartTextBox";
            this.RecordStartTextBox.Size = new System.Drawing.Size(72, 26);
            this.RecordStartTextBox.TabIndex = 13;
            this.RecordStartTextBox.Visible = false;
            this.RecordStartTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RecordStartTextBox_KeyDown);
            this.RecordStartTextBox.Leave += new System.EventHandler(this.RecordStartBox_Leave);
            // 
            // RecordJournalLabel
            // 
            this.RecordJournalLabel.Location = new System.Drawing.Point(118, 74);
            this.RecordJournalLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RecordJournalLabel.Name = "RecordJournalLabel";
            this.RecordJournalLabel.Size = new System.Drawing.Size(320, 20);
            this.RecordJournalLabel.TabIndex = 4;
            this.RecordJournalLabel.Text = "current";
            // 
            // LaunchButton
            // 
            this.LaunchButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.LaunchButton.Location = new System.Drawing.Point(360, 314);
            this.LaunchButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.LaunchButton.Name = "LaunchButton";
            this.LaunchButton.Size = new System.Drawing.Size(224, 35);
            this.LaunchButton.TabIndex = 6;
            this.LaunchButton.Text = "Launch External Simulation";
            this.LaunchButton.UseVisualStyleBackColor = true;
            this.LaunchButton.Click += new System.EventHandler(this.LaunchButton_Click);
            // 
            // threadComboBox
            // 
            this.threadComboBox.FormattingEnabled = true;
            this.threadComboBox.Location = new System.Drawing.Point(333, 174);
            this.threadComboBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.threadComboBox.Name = "threadComboBox";
            this.threadComboBox.Size = new System.Drawing.Size(58, 28);
            this.threadComboBox.TabIndex = 7;
            this.threadComboBox.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // threadLabel
            // 
            this.threadLabel.AutoSize = true;
            this.threadLabel.Location = new System.Drawing.Point(402, 178);
            this.threadLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.threadLabel.Name = "threadLabel";
            this.threadLabel.Size = new System.Drawing.Size(170, 20);
            this.threadLabel.TabIndex = 8;
            this.threadLabel.Text = "Computational threads";
            // 
            // DisplayGraphicsCheckBox
            // 
            this.DisplayGraphicsCheckBox.AutoSize = true;
            this.DisplayGraphicsCheckBox.Location = new System.Drawing.Point(30, 226);
            this.DisplayGraphicsCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.DisplayGraphicsCheckBox.Name = "DisplayGraphicsCheckBox";
            this.DisplayGraphicsCheckBox.Size = new System.Drawing.Size(154, 24);
            this.DisplayGraphicsCheckBox.TabIndex = 9;
            this.DisplayGraphicsCheckBox.Text = "Display Graphics";
            this.DisplayGraphicsCheckBox.UseVisualStyleBackColor = true;
            this.DisplayGraphicsCheckBox.CheckedChanged += new System.EventHandler(this.DisplayGraphicsCheckBox_CheckedChanged);
            // 
            // GpuAccelerationPanel
            // 
            this.GpuAccelerationPanel.Controls.Add(this.GpuAccelerationCheckBox);
            this.GpuAccelerationPanel.Location = new System.Drawing.Point(30, 260);
            this.GpuAccelerationPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.GpuAccelerationPanel.Name = "GpuAccelerationPanel";
            this.GpuAccelerationPanel.Size = new System.Drawing.Size(154, 24);
            this.GpuAccelerationPanel.TabIndex = 14;
            // 
            // GpuAccelerationCheckBox
            // 
            this.GpuAccelerationCheckBox.AutoCheck = false;
            this.GpuAccelerationCheckBox.AutoSize = true;
            this.GpuAccelerationCheckBox.Location = new System.Drawing.Point(0, 0);
            this.GpuAccelerationCheckBox.Margin = new System.Windows.Forms.Padding(0);
            this.GpuAccelerationCheckBox.Name = "GpuAccelerationCheckBox";
            this.GpuAccelerationCheckBox.Size = new System.Drawing.Size(154, 24);
            this.GpuAccelerationCheckBox.TabIndex = 0;
            this.GpuAccelerationCheckBox.Text = "GPU acceleration";
            this.GpuAccelerationCheckBox.UseVisualStyleBackColor = true;
            // 
            // GpuAccelerationDeviceTextBox
            // 
            this.GpuAccelerationDeviceTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.GpuAccelerationDeviceTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.GpuAccelerationDeviceTextBox.Location = new System.Drawing.Point(230, 260);
            this.GpuAccelerationDeviceTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.GpuAccelerationDeviceTextBox.Name = "GpuAccelerationDeviceTextBox";
            this.GpuAccelerationDeviceTextBox.ReadOnly = true;
            this.GpuAccelerationDeviceTextBox.Size = new System.Drawing.Size(350, 26);
            this.GpuAccelerationDeviceTextBox.TabIndex = 15;
            // 
            // PauseAtLabel
            // 
            this.PauseAtLabel.AutoSize = true;
            this.PauseAtLabel.Location = new System.Drawing.Point(328, 226);
            this.PauseAtLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PauseAtLabel.Name = "PauseAtLabel";
            this.PauseAtLabel.Size = new System.Drawing.Size(74, 20);
            this.PauseAtLabel.TabIndex = 10;
            this.PauseAtLabel.Text = "Pause At";
            // 
            // PauseAtTextBox
            // 
            this.PauseAtTextBox.Location = new System.Drawing.Point(412, 222);
            this.PauseAtTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.PauseAtTextBox.Name = "PauseAtTextBox";
            this.PauseAtTextBox.Size = new System.Drawing.Size(73, 26);
            this.PauseAtTextBox.TabIndex = 11;
            this.PauseAtTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.pauseAtTextBox_KeyDown);
            this.PauseAtTextBox.Leave += new System.EventHandler(this.pauseAtTextBox_Leave);
            // 
            // SimulationTagTextBox
            // 
            this.SimulationTagTextBox.Location = new System.Drawing.Point(148, 318);
            this.SimulationTagTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SimulationTagTextBox.Name = "SimulationTagTextBox";
            this.SimulationTagTextBox.Size = new System.Drawing.Size(204, 26);
            this.SimulationTagTextBox.TabIndex = 12;
            this.SimulationTagTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.simulationTagTextBox_KeyDown);
            this.SimulationTagTextBox.Leave += new System.EventHandler(this.simulationTagTextBox_Leave);
            // 
            // SimulationTagLabel
            // 
            this.SimulationTagLabel.AutoSize = true;
            this.SimulationTagLabel.Location = new System.Drawing.Point(26, 321);
            this.SimulationTagLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.SimulationTagLabel.Name = "SimulationTagLabel";
            this.SimulationTagLabel.Size = new System.Drawing.Size(114, 20);
            this.SimulationTagLabel.TabIndex = 13;
            this.SimulationTagLabel.Text = "Simulation Tag";
            // 
            // LaunchSimulationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(608, 359);
            this.ControlBox = false;
            this.Controls.Add(this.SimulationTagLabel);
            this.Controls.Add(this.SimulationTagTextBox);
            this.Controls.Add(this.PauseAtTextBox);
            this.Controls.Add(this.PauseAtLabel);
            this.Controls.Add(this.GpuAccelerationDeviceTextBox);
            this.Controls.Add(this.GpuAccelerationPanel);
            this.Controls.Add(this.DisplayGraphicsCheckBox);
            this.Controls.Add(this.threadLabel);
            this.Controls.Add(this.threadComboBox);
            this.Controls.Add(this.LaunchButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.DisplayCheckBox);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LaunchSimulationControl";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.GpuAccelerationPanel.ResumeLayout(false);
            this.GpuAccelerationPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
