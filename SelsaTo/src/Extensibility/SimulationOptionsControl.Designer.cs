namespace SelsaTo.Extensibility
{
    partial class SimulationOptionsControl
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SurfaceDeviationLabel = new System.Windows.Forms.Label();
            this.SurfaceDeviationTextBox = new System.Windows.Forms.TextBox();
            this.AngleDeviationLabel = new System.Windows.Forms.Label();
            this.AngleDeviationTextBox = new System.Windows.Forms.TextBox();
            this.MaxVerticesTextBox = new System.Windows.Forms.TextBox();
            this.MaxVerticesLabel = new System.Windows.Forms.Label();
            this.MaxFacesTextBox = new System.Windows.Forms.TextBox();
            this.MaxFacesLabel = new System.Windows.Forms.Label();
            this.DebugViewButton = new System.Windows.Forms.Button();
            this.defaultDurationLabel = new System.Windows.Forms.Label();
            this.frequencyLabel = new System.Windows.Forms.Label();
            this.simulationLabel = new System.Windows.Forms.Label();
            this.DefaultDurationTextBox = new System.Windows.Forms.TextBox();
            this.DefaultFrequencyTextBox = new System.Windows.Forms.TextBox();
            this.WorkingDirectoryTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ShowBrowseWorkingDirectoryButton = new System.Windows.Forms.Button();
            this.WorkingDirectoryBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.ResetPlugin = new System.Windows.Forms.Button();
            this.MaxEdgeLengthTextBox = new System.Windows.Forms.TextBox();
            this.MaxEdgeLengthLabel = new System.Windows.Forms.Label();
            this.MaxAspectRatioTextBox = new System.Windows.Forms.TextBox();
            this.MaxAspectRatioLabel = new System.Windows.Forms.Label();
            this.UseGraphicsTessellationCheckBox = new System.Windows.Forms.CheckBox();
            this.numThreadsLabel = new System.Windows.Forms.Label();
            this.numThreadsComboBox = new System.Windows.Forms.ComboBox();
            this.MeshTesselationGroup = new System.Windows.Forms.GroupBox();
            this.TesselationOptionsLabel = new System.Windows.Forms.Label();
            this.domainComboBox = new System.Windows.Forms.ComboBox();
            this.RecordingLabel = new System.Windows.Forms.Label();
            this.MaxFrequencyNewDocumentLabel = new System.Windows.Forms.Label();
            this.JournalFrequencyTextBox = new System.Windows.Forms.TextBox();
            this.MaxFrequencyCurrentDocumentLabel = new System.Windows.Forms.Label();
            this.CurrentJournalFrequencyTextBox = new System.Windows.Forms.TextBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.PythonEnvironmentPathLabel = new System.Windows.Forms.Label();
            this.UseEmbeddedPythonEnvironmentLabel = new System.Windows.Forms.Label();
            this.PythonScriptingLabel = new System.Windows.Forms.Label();
            this.ShowBrowseForFilePythonEnvironmentPathButton = new System.Windows.Forms.Button();
            this.CustomPythonEnvironmentTextBox = new System.Windows.Forms.TextBox();
            this.UseDefaultPythonEnvironmentCheckbox = new System.Windows.Forms.CheckBox();
            this.PythonEnvironmentPathDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.PythonScriptingGroup = new System.Windows.Forms.GroupBox();
            this.PythonCustomScriptsPathsTextBox = new System.Windows.Forms.TextBox();
            this.ShowBrowseForFilePythonCustomScriptsPathsButton = new System.Windows.Forms.Button();
            this.PythonCustomScriptsPathsLabel = new System.Windows.Forms.Label();
            this.PythonCustomScriptsPathsDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.ExportAgxOptimiationGroup = new System.Windows.Forms.GroupBox();
            this.RecomputeTextureCoordinatesCheckBox = new System.Windows.Forms.CheckBox();
            this.ExportMergeRenderDataCheckBox = new System.Windows.Forms.CheckBox();
            this.ExportMergeRenderDataLabel = new System.Windows.Forms.Label();
            this.ExportOnlyEnabledRigidBodiesCheckBox = new System.Windows.Forms.CheckBox();
            this.ExportOnlyEnabledRigidBodiesLabel = new System.Windows.Forms.Label();
            this.RecomputeTextureCoordinatesDataLabel = new System.Windows.Forms.Label();
            this.MeshTesselationGroup.SuspendLayout();
            this.PythonScriptingGroup.SuspendLayout();
            this.ExportAgxOptimiationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // SurfaceDeviationLabel
            // 
            this.SurfaceDeviationLabel.AutoSize = true;
            this.SurfaceDeviationLabel.Enabled = false;
            this.SurfaceDeviationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SurfaceDeviationLabel.Location = new System.Drawing.Point(16, 112);
            this.SurfaceDeviationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.SurfaceDeviationLabel.Name = "SurfaceDeviationLabel";
            this.SurfaceDeviationLabel.Size = new System.Drawing.Size(0, 20);
            this.SurfaceDeviationLabel.TabIndex = 0;
            // 
            // SurfaceDeviationTextBox
            // 
            this.SurfaceDeviationTextBox.Enabled = false;
            this.SurfaceDeviationTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SurfaceDeviationTextBox.Location = new System.Drawing.Point(201, 108);
            this.SurfaceDeviationTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SurfaceDeviationTextBox.Name = "SurfaceDeviationTextBox";
            this.SurfaceDeviationTextBox.Size = new System.Drawing.Size(148, 26);
            this.SurfaceDeviationTextBox.TabIndex = 3;
            this.SurfaceDeviationTextBox.Leave += new System.EventHandler(this.SurfaceDeviationText_Leave);
            // 
            // AngleDeviationLabel
            // 
            this.AngleDeviationLabel.AutoSize = true;
            this.AngleDeviationLabel.Enabled = false;
            this.AngleDeviationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AngleDeviationLabel.Location = new System.Drawing.Point(16, 155);
            this.AngleDeviationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.AngleDeviationLabel.Name = "AngleDeviationLabel";
            this.AngleDeviationLabel.Size = new System.Drawing.Size(0, 20);
            this.AngleDeviationLabel.TabIndex = 0;
            // 
            // AngleDeviationTextBox
            // 
            this.AngleDeviationTextBox.Enabled = false;
            this.AngleDeviationTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AngleDeviationTextBox.Location = new System.Drawing.Point(201, 151);
            this.AngleDeviationTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.AngleDeviationTextBox.Name = "AngleDeviationTextBox";
            this.AngleDeviationTextBox.Size = new System.Drawing.Size(148, 26);
            this.AngleDeviationTextBox.TabIndex = 4;
            this.AngleDeviationTextBox.Leave += new System.EventHandler(this.AngleDeviationText_Leave);
            // 
            // MaxVerticesTextBox
            // 
            this.MaxVerticesTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxVerticesTextBox.Location = new System.Drawing.Point(202, 280);
            this.MaxVerticesTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaxVerticesTextBox.Name = "MaxVerticesTextBox";
            this.MaxVerticesTextBox.Size = new System.Drawing.Size(148, 26);
            this.MaxVerticesTextBox.TabIndex = 7;
            this.MaxVerticesTextBox.Leave += new System.EventHandler(this.MaxVerticesTextBox_Leave);
            // 
            // MaxVerticesLabel
            // 
            this.MaxVerticesLabel.AutoSize = true;
            this.MaxVerticesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxVerticesLabel.Location = new System.Drawing.Point(18, 285);
            this.MaxVerticesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MaxVerticesLabel.Name = "MaxVerticesLabel";
            this.MaxVerticesLabel.Size = new System.Drawing.Size(0, 20);
            this.MaxVerticesLabel.TabIndex = 0;
            // 
            // MaxFacesTextBox
            // 
            this.MaxFacesTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxFacesTextBox.Location = new System.Drawing.Point(202, 325);
            this.MaxFacesTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaxFacesTextBox.Name = "MaxFacesTextBox";
            this.MaxFacesTextBox.Size = new System.Drawing.Size(148, 26);
            this.MaxFacesTextBox.TabIndex = 8;
            this.MaxFacesTextBox.Leave += new System.EventHandler(this.MaxFacesTextBox_Leave);
            // 
            // MaxFacesLabel
            // 
            this.MaxFacesLabel.AutoSize = true;
            this.MaxFacesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxFacesLabel.Location = new System.Drawing.Point(18, 329);
            this.MaxFacesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MaxFacesLabel.Name = "MaxFacesLabel";
            this.MaxFacesLabel.Size = new System.Drawing.Size(0, 20);
            this.MaxFacesLabel.TabIndex = 0;
            // 
            // DebugViewButton
            // 
            this.DebugViewButton.Location = new System.Drawing.Point(26, 1212);
            this.DebugViewButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.DebugViewButton.Name = "DebugViewButton";
            this.DebugViewButton.Size = new System.Drawing.Size(189, 35);
            this.DebugViewButton.TabIndex = 24;
            this.DebugViewButton.UseVisualStyleBackColor = true;
            this.DebugViewButton.Click += new System.EventHandler(this.DebugViewButton_Click);
            // 
            // defaultDurationLabel
            // 
            this.defaultDurationLabel.AutoSize = true;
            this.defaultDurationLabel.Location = new System.Drawing.Point(24, 488);
            this.defaultDurationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.defaultDurationLabel.Name = "defaultDurationLabel";
            this.defaultDurationLabel.Size = new System.Drawing.Size(0, 20);
            this.defaultDurationLabel.TabIndex = 0;
            // 
            // frequencyLabel
            // 
            this.frequencyLabel.AutoSize = true;
            this.frequencyLabel.Location = new System.Drawing.Point(24, 445);
            this.frequencyLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.frequencyLabel.Name = "frequencyLabel";
            this.frequencyLabel.Size = new System.Drawing.Size(0, 20);
            this.frequencyLabel.TabIndex = 0;
            // 
            // simulationLabel
            // 
            this.simulationLabel.AutoSize = true;
            this.simulationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.simulationLabel.Location = new System.Drawing.Point(21, 398);
            this.simulationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.simulationLabel.Name = "simulationLabel";
            this.simulationLabel.Size = new System.Drawing.Size(0, 20);
            this.simulationLabel.TabIndex = 0;
            // 
            // DefaultDurationTextBox
            // 
            this.DefaultDurationTextBox.Location = new System.Drawing.Point(206, 483);
            this.DefaultDurationTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.DefaultDurationTextBox.Name = "DefaultDurationTextBox";
            this.DefaultDurationTextBox.Size = new System.Drawing.Size(148, 26);
            this.DefaultDurationTextBox.TabIndex = 10;
            this.DefaultDurationTextBox.Leave += new System.EventHandler(this.DefaultDurationTextBox_Leave);
            // 
            // DefaultFrequencyTextBox
            // 
            this.DefaultFrequencyTextBox.Location = new System.Drawing.Point(206, 440);
            this.DefaultFrequencyTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.DefaultFrequencyTextBox.Name = "DefaultFrequencyTextBox";
            this.DefaultFrequencyTextBox.Size = new System.Drawing.Size(148, 26);
            this.DefaultFrequencyTextBox.TabIndex = 9;
            this.DefaultFrequencyTextBox.Leave += new System.EventHandler(this.DefaultFrequencyTextBox_Leave);
            // 
            // WorkingDirectoryTextBox
            // 
            this.WorkingDirectoryTextBox.Location = new System.Drawing.Point(207, 526);
            this.WorkingDirectoryTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.WorkingDirectoryTextBox.Name = "WorkingDirectoryTextBox";
            this.WorkingDirectoryTextBox.Size = new System.Drawing.Size(356, 26);
            this.WorkingDirectoryTextBox.TabIndex = 11;
            this.WorkingDirectoryTextBox.Leave += new System.EventHandler(this.WorkingDirectoryTextBox_Leave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 531);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 20);
            this.label1.TabIndex = 0;
            // 
            // ShowBrowseWorkingDirectoryButton
            // 
            this.ShowBrowseWorkingDirectoryButton.Location = new System.Drawing.Point(576, 526);
            this.ShowBrowseWorkingDirectoryButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ShowBrowseWorkingDirectoryButton.Name = "ShowBrowseWorkingDirectoryButton";
            this.ShowBrowseWorkingDirectoryButton.Size = new System.Drawing.Size(46, 31);
            this.ShowBrowseWorkingDirectoryButton.TabIndex = 12;
            this.ShowBrowseWorkingDirectoryButton.Text = "...";
            this.ShowBrowseWorkingDirectoryButton.UseVisualStyleBackColor = true;
            this.ShowBrowseWorkingDirectoryButton.Click += new System.EventHandler(this.ShowBrowseWorkingDirectoryButton_Click);
            // 
            // ResetPlugin
            // 
            this.ResetPlugin.Location = new System.Drawing.Point(224, 1212);
            this.ResetPlugin.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ResetPlugin.Name = "ResetPlugin";
            this.ResetPlugin.Size = new System.Drawing.Size(192, 35);
            this.ResetPlugin.TabIndex = 25;
            this.ResetPlugin.UseVisualStyleBackColor = true;
            this.ResetPlugin.Click += new System.EventHandler(this.ResetPlugin_Click);
            // 
            // MaxEdgeLengthTextBox
            // 
            this.MaxEdgeLengthTextBox.Enabled = false;
            this.MaxEdgeLengthTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxEdgeLengthTextBox.Location = new System.Drawing.Point(202, 237);
            this.MaxEdgeLengthTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaxEdgeLengthTextBox.Name = "MaxEdgeLengthTextBox";
            this.MaxEdgeLengthTextBox.Size = new System.Drawing.Size(148, 26);
            this.MaxEdgeLengthTextBox.TabIndex = 6;
            this.MaxEdgeLengthTextBox.Leave += new System.EventHandler(this.MaxEdgeLengthTextBox_Leave);
            // 
            // MaxEdgeLengthLabel
            // 
            this.MaxEdgeLengthLabel.AutoSize = true;
            this.MaxEdgeLengthLabel.Enabled = false;
            this.MaxEdgeLengthLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxEdgeLengthLabel.Location = new System.Drawing.Point(18, 242);
            this.MaxEdgeLengthLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MaxEdgeLengthLabel.Name = "MaxEdgeLengthLabel";
            this.MaxEdgeLengthLabel.Size = new System.Drawing.Size(0, 20);
            this.MaxEdgeLengthLabel.TabIndex = 0;
            // 
            // MaxAspectRatioTextBox
            // 
            this.MaxAspectRatioTextBox.Enabled = false;
            this.MaxAspectRatioTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxAspectRatioTextBox.Location = new System.Drawing.Point(202, 194);
            this.MaxAspectRatioTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaxAspectRatioTextBox.Name = "MaxAspectRatioTextBox";
            this.MaxAspectRatioTextBox.Size = new System.Drawing.Size(148, 26);
            this.MaxAspectRatioTextBox.TabIndex = 5;
            this.MaxAspectRatioTextBox.Leave += new System.EventHandler(this.MaxAspectRatioTextBox_Leave);
            // 
            // MaxAspectRatioLabel
            // 
            this.MaxAspectRatioLabel.AutoSize = true;
            this.MaxAspectRatioLabel.Enabled = false;
            this.MaxAspectRatioLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaxAspectRatioLabel.Location = new System.Drawing.Point(18, 198);
            this.MaxAspectRatioLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MaxAspectRatioLabel.Name = "MaxAspectRatioLabel";
            this.MaxAspectRatioLabel.Size = new System.Drawing.Size(0, 20);
            this.MaxAspectRatioLabel.TabIndex = 0;
            // 
            // UseGraphicsTessellationCheckBox
            // 
            this.UseGraphicsTessellationCheckBox.AutoSize = true;
            this.UseGraphicsTessellationCheckBox.Checked = true;
            this.UseGraphicsTessellationCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.UseGraphicsTessellationCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UseGraphicsTessellationCheckBox.Location = new System.Drawing.Point(21, 72);
            this.UseGraphicsTessellationCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.UseGraphicsTessellationCheckBox.Name = "UseGraphicsTessellationCheckBox";
            this.UseGraphicsTessellationCheckBox.Size = new System.Drawing.Size(22, 21);
            this.UseGraphicsTessellationCheckBox.TabIndex = 2;
            this.UseGraphicsTessellationCheckBox.UseVisualStyleBackColor = true;
            this.UseGraphicsTessellationCheckBox.CheckedChanged += new System.EventHandler(this.UseGraphicsTessellationCheckBox_CheckedChanged);
            // 
            // numThreadsLabel
            // 
            this.numThreadsLabel.AutoSize = true;
            this.numThreadsLabel.Location = new System.Drawing.Point(24, 574);
            this.numThreadsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.numThreadsLabel.Name = "numThreadsLabel";
            this.numThreadsLabel.Size = new System.Drawing.Size(0, 20);
            this.numThreadsLabel.TabIndex = 0;
            // 
            // numThreadsComboBox
            // 
            this.numThreadsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.numThreadsComboBox.FormattingEnabled = true;
            this.numThreadsComboBox.Location = new System.Drawing.Point(208, 569);
            this.numThreadsComboBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.numThreadsComboBox.Name = "numThreadsComboBox";
            this.numThreadsComboBox.Size = new System.Drawing.Size(60, 28);
            this.numThreadsComboBox.TabIndex = 13;
            this.numThreadsComboBox.SelectedIndexChanged += new System.EventHandler(this.numThreadsComboBox_SelectedIndexChanged);
            // 
            // MeshTesselationGroup
            // 
            this.MeshTesselationGroup.Controls.Add(this.TesselationOptionsLabel);
            this.MeshTesselationGroup.Controls.Add(this.domainComboBox);
            this.MeshTesselationGroup.Controls.Add(this.UseGraphicsTessellationCheckBox);
            this.MeshTesselationGroup.Controls.Add(this.SurfaceDeviationLabel);
            this.MeshTesselationGroup.Controls.Add(this.SurfaceDeviationTextBox);
            this.MeshTesselationGroup.Controls.Add(this.AngleDeviationLabel);
            this.MeshTesselationGroup.Controls.Add(this.MaxEdgeLengthTextBox);
            this.MeshTesselationGroup.Controls.Add(this.AngleDeviationTextBox);
            this.MeshTesselationGroup.Controls.Add(this.MaxEdgeLengthLabel);
            this.MeshTesselationGroup.Controls.Add(this.MaxVerticesLabel);
            this.MeshTesselationGroup.Controls.Add(this.MaxAspectRatioTextBox);
            this.MeshTesselationGroup.Controls.Add(this.MaxVerticesTextBox);
            this.MeshTesselationGroup.Controls.Add(this.MaxAspectRatioLabel);
            this.MeshTesselationGroup.Controls.Add(this.MaxFacesLabel);
            this.MeshTesselationGroup.Controls.Add(this.MaxFacesTextBox);
            this.MeshTesselationGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MeshTesselationGroup.Location = new System.Drawing.Point(4, 8);
            this.MeshTesselationGroup.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MeshTesselationGroup.Name = "MeshTesselationGroup";
            this.MeshTesselationGroup.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MeshTesselationGroup.Size = new System.Drawing.Size(618, 369);
            this.MeshTesselationGroup.TabIndex = 0;
            this.MeshTesselationGroup.TabStop = false;
            // 
            // TesselationOptionsLabel
            // 
            this.TesselationOptionsLabel.AutoSize = true;
            this.TesselationOptionsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TesselationOptionsLabel.Location = new System.Drawing.Point(16, 31);
            this.TesselationOptionsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.TesselationOptionsLabel.Name = "TesselationOptionsLabel";
            this.TesselationOptionsLabel.Size = new System.Drawing.Size(0, 20);
            this.TesselationOptionsLabel.TabIndex = 0;
            // 
            // domainComboBox
            // 
            this.domainComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.domainComboBox.FormattingEnabled = true;
            this.domainComboBox.Location = new System.Drawing.Point(201, 26);
            this.domainComboBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.domainComboBox.Name = "domainComboBox";
            this.domainComboBox.Size = new System.Drawing.Size(199, 28);
            this.domainComboBox.TabIndex = 1;
            this.domainComboBox.SelectedIndexChanged += new System.EventHandler(this.domainComboBox_SelectedIndexChanged);
            // 
            // RecordingLabel
            // 
            this.RecordingLabel.AutoSize = true;
            this.RecordingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RecordingLabel.Location = new System.Drawing.Point(21, 620);
            this.RecordingLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RecordingLabel.Name = "RecordingLabel";
            this.RecordingLabel.Size = new System.Drawing.Size(0, 20);
            this.RecordingLabel.TabIndex = 0;
            // 
            // MaxFrequencyNewDocumentLabel
            // 
            this.MaxFrequencyNewDocumentLabel.AutoSize = true;
            this.MaxFrequencyNewDocumentLabel.Location = new System.Drawing.Point(24, 666);
            this.MaxFrequencyNewDocumentLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MaxFrequencyNewDocumentLabel.Name = "MaxFrequencyNewDocumentLabel";
            this.MaxFrequencyNewDocumentLabel.Size = new System.Drawing.Size(0, 20);
            this.MaxFrequencyNewDocumentLabel.TabIndex = 0;
            // 
            // JournalFrequencyTextBox
            // 
            this.JournalFrequencyTextBox.Location = new System.Drawing.Point(391, 660);
            this.JournalFrequencyTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.JournalFrequencyTextBox.Name = "JournalFrequencyTextBox";
            this.JournalFrequencyTextBox.Size = new System.Drawing.Size(148, 26);
            this.JournalFrequencyTextBox.TabIndex = 14;
            this.JournalFrequencyTextBox.Leave += new System.EventHandler(this.JournalFrequencyTextBox_Leave);
            // 
            // MaxFrequencyCurrentDocumentLabel
            // 
            this.MaxFrequencyCurrentDocumentLabel.AutoSize = true;
            this.MaxFrequencyCurrentDocumentLabel.Location = new System.Drawing.Point(24, 709);
            this.MaxFrequencyCurrentDocumentLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.MaxFrequencyCurrentDocumentLabel.Name = "MaxFrequencyCurrentDocumentLabel";
            this.MaxFrequencyCurrentDocumentLabel.Size = new System.Drawing.Size(0, 20);
            this.MaxFrequencyCurrentDocumentLabel.TabIndex = 0;
            // 
            // CurrentJournalFrequencyTextBox
            // 
            this.CurrentJournalFrequencyTextBox.Location = new System.Drawing.Point(391, 703);
            this.CurrentJournalFrequencyTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.CurrentJournalFrequencyTextBox.Name = "CurrentJournalFrequencyTextBox";
            this.CurrentJournalFrequencyTextBox.Size = new System.Drawing.Size(148, 26);
            this.CurrentJournalFrequencyTextBox.TabIndex = 15;
            this.CurrentJournalFrequencyTextBox.Leave += new System.EventHandler(this.CurrentJournalFrequencyTextBox_Leave);
            // 
            // helpButton
            // 
            this.helpButton.Image = global::SelsaTo.Properties.Resources.HelpButtonImageSmall;
            this.helpButton.Location = new System.Drawing.Point(632, 8);
            this.helpButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(38, 35);
            this.helpButton.TabIndex = 0;
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // PythonEnvironmentPathLabel
            // 
            this.PythonEnvironmentPathLabel.AutoSize = true;
            this.PythonEnvironmentPathLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PythonEnvironmentPathLabel.Location = new System.Drawing.Point(18, 134);
            this.PythonEnvironmentPathLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PythonEnvironmentPathLabel.Name = "PythonEnvironmentPathLabel";
            this.PythonEnvironmentPathLabel.Size = new System.Drawing.Size(0, 20);
            this.PythonEnvironmentPathLabel.TabIndex = 0;
            // 
            // UseEmbeddedPythonEnvironmentLabel
            // 
            this.UseEmbeddedPythonEnvironmentLabel.AutoSize = true;
            this.UseEmbeddedPythonEnvironmentLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UseEmbeddedPythonEnvironmentLabel.Location = new System.Drawing.Point(18, 91);
            this.UseEmbeddedPythonEnvironmentLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.UseEmbeddedPythonEnvironmentLabel.Name = "UseEmbeddedPythonEnvironmentLabel";
            this.UseEmbeddedPythonEnvironmentLabel.Size = new System.Drawing.Size(0, 20);
            this.UseEmbeddedPythonEnvironmentLabel.TabIndex = 0;
            // 
            // PythonScriptingLabel
            // 
            this.PythonScriptingLabel.AutoSize = true;
            this.PythonScriptingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PythonScriptingLabel.Location = new System.Drawing.Point(18, 42);
            this.PythonScriptingLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PythonScriptingLabel.Name = "PythonScriptingLabel";
            this.PythonScriptingLabel.Size = new System.Drawing.Size(0, 20);
            this.PythonScriptingLabel.TabIndex = 0;
            // 
            // ShowBrowseForFilePythonEnvironmentPathButton
            // 
            this.ShowBrowseForFilePythonEnvironmentPathButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowBrowseForFilePythonEnvironmentPathButton.Location = new System.Drawing.Point(548, 129);
            this.ShowBrowseForFilePythonEnvironmentPathButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ShowBrowseForFilePythonEnvironmentPathButton.Name = "ShowBrowseForFilePythonEnvironmentPathButton";
            this.ShowBrowseForFilePythonEnvironmentPathButton.Size = new System.Drawing.Size(46, 31);
            this.ShowBrowseForFilePythonEnvironmentPathButton.TabIndex = 18;
            this.ShowBrowseForFilePythonEnvironmentPathButton.Text = "...";
            this.ShowBrowseForFilePythonEnvironmentPathButton.UseVisualStyleBackColor = true;
            this.ShowBrowseForFilePythonEnvironmentPathButton.Click += new System.EventHandler(this.ShowBrowseForFilePythonEnvironmentPathButton_Click);
            // 
            // CustomPythonEnvironmentTextBox
            // 
            this.CustomPythonEnvironmentTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CustomPythonEnvironmentTextBox.Location = new System.Drawing.Point(292, 129);
            this.CustomPythonEnvironmentTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.CustomPythonEnvironmentTextBox.Name = "CustomPythonEnvironmentTextBox";
            this.CustomPythonEnvironmentTextBox.Size = new System.Drawing.Size(243, 26);
            this.CustomPythonEnvironmentTextBox.TabIndex = 17;
            // 
            // UseDefaultPythonEnvironmentCheckbox
            // 
            this.UseDefaultPythonEnvironmentCheckbox.AutoSize = true;
            this.UseDefaultPythonEnvironmentCheckbox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UseDefaultPythonEnvironmentCheckbox.Location = new System.Drawing.Point(292, 91);
            this.UseDefaultPythonEnvironmentCheckbox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.UseDefaultPythonEnvironmentCheckbox.Name = "UseDefaultPythonEnvironmentCheckbox";
            this.UseDefaultPythonEnvironmentCheckbox.Size = new System.Drawing.Size(22, 21);
            this.UseDefaultPythonEnvironmentCheckbox.TabIndex = 16;
            this.UseDefaultPythonEnvironmentCheckbox.UseVisualStyleBackColor = true;
            this.UseDefaultPythonEnvironmentCheckbox.CheckedChanged += new System.EventHandler(this.UseDefaultPythonEnvironmentCheckbox_CheckedChanged);
            // 
            // PythonScriptingGroup
            // 
            this.PythonScriptingGroup.Controls.Add(this.PythonCustomScriptsPathsTextBox);
            this.PythonScriptingGroup.Controls.Add(this.CustomPythonEnvironmentTextBox);
            this.PythonScriptingGroup.Controls.Add(this.UseDefaultPythonEnvironmentCheckbox);
            this.PythonScriptingGroup.Controls.Add(this.PythonScriptingLabel);
            this.PythonScriptingGroup.Controls.Add(this.ShowBrowseForFilePythonCustomScriptsPathsButton);
            this.PythonScriptingGroup.Controls.Add(this.ShowBrowseForFilePythonEnvironmentPathButton);
            this.PythonScriptingGroup.Controls.Add(this.UseEmbeddedPythonEnvironmentLabel);
            this.PythonScriptingGroup.Controls.Add(this.PythonCustomScriptsPathsLabel);
            this.PythonScriptingGroup.Controls.Add(this.PythonEnvironmentPathLabel);
            this.PythonScriptingGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PythonScriptingGroup.Location = new System.Drawing.Point(4, 763);
            this.PythonScriptingGroup.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.PythonScriptingGroup.Name = "PythonScriptingGroup";
            this.PythonScriptingGroup.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.PythonScriptingGroup.Size = new System.Drawing.Size(618, 220);
            this.PythonScriptingGroup.TabIndex = 0;
            this.PythonScriptingGroup.TabStop = false;
            // 
            // PythonCustomScriptsPathsTextBox
            // 
            this.PythonCustomScriptsPathsTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PythonCustomScriptsPathsTextBox.Location = new System.Drawing.Point(292, 169);
            this.PythonCustomScriptsPathsTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.PythonCustomScriptsPathsTextBox.Name = "PythonCustomScriptsPathsTextBox";
            this.PythonCustomScriptsPathsTextBox.Size = new System.Drawing.Size(243, 26);
            this.PythonCustomScriptsPathsTextBox.TabIndex = 19;
            // 
            // ShowBrowseForFilePythonCustomScriptsPathsButton
            // 
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Location = new System.Drawing.Point(548, 169);
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Name = "ShowBrowseForFilePythonCustomScriptsPathsButton";
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Size = new System.Drawing.Size(46, 31);
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.TabIndex = 20;
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Text = "...";
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.UseVisualStyleBackColor = true;
            this.ShowBrowseForFilePythonCustomScriptsPathsButton.Click += new System.EventHandler(this.ShowBrowseForFilePythonCustomScriptsPathsButton_Click);
            // 
            // PythonCustomScriptsPathsLabel
            // 
            this.PythonCustomScriptsPathsLabel.AutoSize = true;
            this.PythonCustomScriptsPathsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PythonCustomScriptsPathsLabel.Location = new System.Drawing.Point(18, 169);
            this.PythonCustomScriptsPathsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.PythonCustomScriptsPathsLabel.Name = "PythonCustomScriptsPathsLabel";
            this.PythonCustomScriptsPathsLabel.Size = new System.Drawing.Size(0, 20);
            this.PythonCustomScriptsPathsLabel.TabIndex = 18;
            // 
            // ExportAgxOptimiationGroup
            // 
            this.ExportAgxOptimiationGroup.Controls.Add(this.RecomputeTextureCoordinatesCheckBox);
            this.ExportAgxOptimiationGroup.Controls.Add(this.ExportMergeRenderDataCheckBox);
            this.ExportAgxOptimiationGroup.Controls.Add(this.ExportMergeRenderDataLabel);
            this.ExportAgxOptimiationGroup.Controls.Add(this.ExportOnlyEnabledRigidBodiesCheckBox);
            this.ExportAgxOptimiationGroup.Controls.Add(this.ExportOnlyEnabledRigidBodiesLabel);
            this.ExportAgxOptimiationGroup.Controls.Add(this.RecomputeTextureCoordinatesDataLabel);
            this.ExportAgxOptimiationGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExportAgxOptimiationGroup.Location = new System.Drawing.Point(4, 1016);
            this.ExportAgxOptimiationGroup.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportAgxOptimiationGroup.Name = "ExportAgxOptimiationGroup";
            this.ExportAgxOptimiationGroup.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportAgxOptimiationGroup.Size = new System.Drawing.Size(618, 175);
            this.ExportAgxOptimiationGroup.TabIndex = 0;
            this.ExportAgxOptimiationGroup.TabStop = false;
            // 
            // RecomputeTextureCoordinatesCheckBox
            // 
            this.RecomputeTextureCoordinatesCheckBox.AutoSize = true;
            this.RecomputeTextureCoordinatesCheckBox.Checked = false;
            this.RecomputeTextureCoordinatesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.RecomputeTextureCoordinatesCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RecomputeTextureCoordinatesCheckBox.Location = new System.Drawing.Point(567, 129);
            this.RecomputeTextureCoordinatesCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.RecomputeTextureCoordinatesCheckBox.Name = "RecomputeTextureCoordinatesCheckBox";
            this.RecomputeTextureCoordinatesCheckBox.Size = new System.Drawing.Size(22, 21);
            this.RecomputeTextureCoordinatesCheckBox.TabIndex = 28;
            this.RecomputeTextureCoordinatesCheckBox.UseVisualStyleBackColor = true;
            this.RecomputeTextureCoordinatesCheckBox.CheckedChanged += new System.EventHandler(this.RecomputeTextureCoordinatesCheckBox_CheckedChanged);
            // 
            // ExportMergeRenderDataCheckBox
            // 
            this.ExportMergeRenderDataCheckBox.AutoSize = true;
            this.ExportMergeRenderDataCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExportMergeRenderDataCheckBox.Location = new System.Drawing.Point(567, 86);
            this.ExportMergeRenderDataCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportMergeRenderDataCheckBox.Name = "ExportMergeRenderDataCheckBox";
            this.ExportMergeRenderDataCheckBox.Size = new System.Drawing.Size(22, 21);
            this.ExportMergeRenderDataCheckBox.TabIndex = 22;
            this.ExportMergeRenderDataCheckBox.UseVisualStyleBackColor = true;
            this.ExportMergeRenderDataCheckBox.CheckedChanged += new System.EventHandler(this.ExportMergeRenderDataCheckBox_CheckedChanged);
            // 
            // ExportMergeRenderDataLabel
            // 
            this.ExportMergeRenderDataLabel.AutoSize = true;
            this.ExportMergeRenderDataLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExportMergeRenderDataLabel.Location = new System.Drawing.Point(18, 86);
            this.ExportMergeRenderDataLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ExportMergeRenderDataLabel.Name = "ExportMergeRenderDataLabel";
            this.ExportMergeRenderDataLabel.Size = new System.Drawing.Size(0, 20);
            this.ExportMergeRenderDataLabel.TabIndex = 27;
            // 
            // ExportOnlyEnabledRigidBodiesCheckBox
            // 
            this.ExportOnlyEnabledRigidBodiesCheckBox.AutoSize = true;
            this.ExportOnlyEnabledRigidBodiesCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExportOnlyEnabledRigidBodiesCheckBox.Location = new System.Drawing.Point(567, 42);
            this.ExportOnlyEnabledRigidBodiesCheckBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportOnlyEnabledRigidBodiesCheckBox.Name = "ExportOnlyEnabledRigidBodiesCheckBox";
            this.ExportOnlyEnabledRigidBodiesCheckBox.Size = new System.Drawing.Size(22, 21);
            this.ExportOnlyEnabledRigidBodiesCheckBox.TabIndex = 21;
            this.ExportOnlyEnabledRigidBodiesCheckBox.UseVisualStyleBackColor = true;
            this.ExportOnlyEnabledRigidBodiesCheckBox.CheckedChanged += new System.EventHandler(this.ExportOnlyEnabledRigidBodiesCheckBox_CheckedChanged);
            // 
            // ExportOnlyEnabledRigidBodiesLabel
            // 
            this.ExportOnlyEnabledRigidBodiesLabel.AutoSize = true;
            this.ExportOnlyEnabledRigidBodiesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ExportOnlyEnabledRigidBodiesLabel.Location = new System.Drawing.Point(18, 42);
            this.ExportOnlyEnabledRigidBodiesLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ExportOnlyEnabledRigidBodiesLabel.Name = "ExportOnlyEnabledRigidBodiesLabel";
            this.ExportOnlyEnabledRigidBodiesLabel.Size = new System.Drawing.Size(0, 20);
            this.ExportOnlyEnabledRigidBodiesLabel.TabIndex = 0;
            // 
            // RecomputeTextureCoordinatesDataLabel
            // 
            this.RecomputeTextureCoordinatesDataLabel.AutoSize = true;
            this.RecomputeTextureCoordinatesDataLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RecomputeTextureCoordinatesDataLabel.Location = new System.Drawing.Point(18, 129);
            this.RecomputeTextureCoordinatesDataLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.RecomputeTextureCoordinatesDataLabel.Name = "RecomputeTextureCoordinatesDataLabel";
            this.RecomputeTextureCoordinatesDataLabel.Size = new System.Drawing.Size(0, 20);
            this.RecomputeTextureCoordinatesDataLabel.TabIndex = 18;
            // 
            // SimulationOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.ExportAgxOptimiationGroup);
            this.Controls.Add(this.PythonScriptingGroup);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.CurrentJournalFrequencyTextBox);
            this.Controls.Add(this.MaxFrequencyCurrentDocumentLabel);
            this.Controls.Add(this.JournalFrequencyTextBox);
            this.Controls.Add(this.MaxFrequencyNewDocumentLabel);
            this.Controls.Add(this.RecordingLabel);
            this.Controls.Add(this.MeshTesselationGroup);
            this.Controls.Add(this.numThreadsComboBox);
            this.Controls.Add(this.numThreadsLabel);
            this.Controls.Add(this.ResetPlugin);
            this.Controls.Add(this.ShowBrowseWorkingDirectoryButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.WorkingDirectoryTextBox);
            this.Controls.Add(this.defaultDurationLabel);
            this.Controls.Add(this.frequencyLabel);
            this.Controls.Add(this.simulationLabel);
            this.Controls.Add(this.DefaultDurationTextBox);
            this.Controls.Add(this.DefaultFrequencyTextBox);
            this.Controls.Add(this.DebugViewButton);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "SimulationOptionsControl";
            this.Size = new System.Drawing.Size(766, 1264);
            this.Load += new System.EventHandler(this.SimulationOptionsControl_Load);
            this.MeshTesselationGroup.ResumeLayout(false);
            this.MeshTesselationGroup.PerformLayout();
            this.PythonScriptingGroup.ResumeLayout(false);
            this.PythonScriptingGroup.PerformLayout();
            this.ExportAgxOptimiationGroup.ResumeLayout(false);
            this.ExportAgxOptimiationGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label SurfaceDeviationLabel;
        private System.Windows.Forms.TextBox SurfaceDeviationTextBox;
        private System.Windows.Forms.Label AngleDeviationLabel;
        private System.Windows.Forms.TextBox AngleDeviationTextBox;
        private System.Windows.Forms.TextBox MaxVerticesTextBox;
        private System.Windows.Forms.Label MaxVerticesLabel;
        private System.Windows.Forms.TextBox MaxFacesTextBox;
        private System.Windows.Forms.Label MaxFacesLabel;
        private System.Windows.Forms.Button DebugViewButton;
        private System.Windows.Forms.Label defaultDurationLabel;
        private System.Windows.Forms.Label frequencyLabel;
        private System.Windows.Forms.Label simulationLabel;
        private System.Windows.Forms.TextBox DefaultDurationTextBox;
        private System.Windows.Forms.TextBox DefaultFrequencyTextBox;
        private System.Windows.Forms.TextBox WorkingDirectoryTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button ShowBrowseWorkingDirectoryButton;
        private System.Windows.Forms.FolderBrowserDialog WorkingDirectoryBrowserDialog;
        private System.Windows.Forms.Button ResetPlugin;
        private System.Windows.Forms.TextBox MaxEdgeLengthTextBox;
        private System.Windows.Forms.Label MaxEdgeLengthLabel;
        private System.Windows.Forms.TextBox MaxAspectRatioTextBox;
        private System.Windows.Forms.Label MaxAspectRatioLabel;
        private System.Windows.Forms.CheckBox UseGraphicsTessellationCheckBox;
        private System.Windows.Forms.Label numThreadsLabel;
        private System.Windows.Forms.ComboBox numThreadsComboBox;
        private System.Windows.Forms.GroupBox MeshTesselationGroup;
        private System.Windows.Forms.Label TesselationOptionsLabel;
        private System.Windows.Forms.ComboBox domainComboBox;
        private System.Windows.Forms.Label RecordingLabel;
        private System.Windows.Forms.Label MaxFrequencyNewDocumentLabel;
        private System.Windows.Forms.TextBox JournalFrequencyTextBox;
        private System.Windows.Forms.Label MaxFrequencyCurrentDocumentLabel;
        private System.Windows.Forms.TextBox CurrentJournalFrequencyTextBox;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Label PythonEnvironmentPathLabel;
        private System.Windows.Forms.Label UseEmbeddedPythonEnvironmentLabel;
        private System.Windows.Forms.Label PythonScriptingLabel;
        private System.Windows.Forms.Button ShowBrowseForFilePythonEnvironmentPathButton;
        private System.Windows.Forms.TextBox CustomPythonEnvironmentTextBox;
        private System.Windows.Forms.CheckBox UseDefaultPythonEnvironmentCheckbox;
        private System.Windows.Forms.FolderBrowserDialog PythonEnvironmentPathDialog;
        private System.Windows.Forms.GroupBox PythonScriptingGroup;
        private System.Windows.Forms.Label PythonCustomScriptsPathsLabel;
        private System.Windows.Forms.TextBox PythonCustomScriptsPathsTextBox;
        private System.Windows.Forms.Button ShowBrowseForFilePythonCustomScriptsPathsButton;
        private System.Windows.Forms.FolderBrowserDialog PythonCustomScriptsPathsDialog;
        private System.Windows.Forms.GroupBox ExportAgxOptimiationGroup;
        private System.Windows.Forms.CheckBox ExportOnlyEnabledRigidBodiesCheckBox;
        private System.Windows.Forms.Label ExportOnlyEnabledRigidBodiesLabel;
        private System.Windows.Forms.CheckBox ExportMergeRenderDataCheckBox;
        private System.Windows.Forms.Label ExportMergeRenderDataLabel;
        private System.Windows.Forms.Label RecomputeTextureCoordinatesDataLabel;
        private System.Windows.Forms.CheckBox RecomputeTextureCoordinatesCheckBox;
    }
}
