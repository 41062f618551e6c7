namespace SelsaTo
{
  public partial class MaterialPairs
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.MaterialAList = new System.Windows.Forms.ListBox();
      this.MaterialA = new System.Windows.Forms.Label();
      this.MaterialB = new System.Windows.Forms.Label();
      this.MaterialBList = new System.Windows.Forms.ListBox();
      this.LeftLine = new System.Windows.Forms.Panel();
      this.InteractionPropertiesPanel = new System.Windows.Forms.Panel();
      this.InteractionPropertiesPane = new System.Windows.Forms.Panel();
      this.CalculateDampingCheckbox = new System.Windows.Forms.CheckBox();
      this.CalculateDampingLabel = new System.Windows.Forms.Label();
      this.MaximumRestElasticityTextBox = new System.Windows.Forms.TextBox();
      this.MaximumRestElasticityText = new System.Windows.Forms.Label();
      this.DirectSolverCheckBox = new System.Windows.Forms.CheckBox();
      this.DirectSolverLable = new System.Windows.Forms.Label();
      this.SolveTypeComboBox = new System.Windows.Forms.ComboBox();
      this.SolveTypeLabel = new System.Windows.Forms.Label();
      this.AdhesiveOverlapTextBox = new System.Windows.Forms.TextBox();
      this.AdhesiveOverlapLabel = new System.Windows.Forms.Label();
      this.ResetToDefaultButton = new System.Windows.Forms.Button();
      this.DampingTextBox = new System.Windows.Forms.TextBox();
      this.DampingLabel = new System.Windows.Forms.Label();
      this.AdhesionTextBox = new System.Windows.Forms.TextBox();
      this.AdhesionLabel = new System.Windows.Forms.Label();
      this.RestitutionTextBox = new System.Windows.Forms.TextBox();
      this.RestitutionLabel = new System.Windows.Forms.Label();
      this.YoungsModulusTextBox = new System.Windows.Forms.TextBox();
      this.YoungsModulusLabel = new System.Windows.Forms.Label();
      this.FrictionTextBox = new System.Windows.Forms.TextBox();
      this.FrictionLabel = new System.Windows.Forms.Label();
      this.RollingResistanceLabel = new System.Windows.Forms.Label();
      this.RollingResistanceTextBox = new System.Windows.Forms.TextBox();
      this.TwistingResistanceLabel = new System.Windows.Forms.Label();
      this.TwistingResistanceTextBox = new System.Windows.Forms.TextBox();
      this.InteractionPropertiesLabel = new System.Windows.Forms.Label();
      this.MaterialBPanel = new System.Windows.Forms.Panel();
      this.MaterialAPanel = new System.Windows.Forms.Panel();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.MaterialAColor = new System.Windows.Forms.Panel();
      this.MaterialBColor = new System.Windows.Forms.Panel();
      this.InteractionPropertiesPane.SuspendLayout();
      this.MaterialBPanel.SuspendLayout();
      this.MaterialAPanel.SuspendLayout();
      this.SuspendLayout();

      // MaterialAList
      this.MaterialAList.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.MaterialAList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaterialAList.FormattingEnabled = true;
      this.MaterialAList.Items.AddRange(new object[] { "Steel", "Oily steel", "Wood", "Rubber" });
      this.MaterialAList.Location = new System.Drawing.Point(6, 4);
      this.MaterialAList.Name = "MaterialAList";
      this.MaterialAList.Size = new System.Drawing.Size(129, 286);
      this.MaterialAList.TabIndex = 10;
      this.MaterialAList.SelectedIndexChanged += new System.EventHandler(this.MaterialAList_SelectedIndexChanged);

      // MaterialA
      this.MaterialA.AutoSize = true;
      this.MaterialA.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaterialA.Location = new System.Drawing.Point(34, 11);
      this.MaterialA.Name = "MaterialA";
      this.MaterialA.Size = new System.Drawing.Size(64, 13);
      this.MaterialA.TabIndex = 1;
      this.MaterialA.Text = "Material A";

      // MaterialB
      this.MaterialB.AutoSize = true;
      this.MaterialB.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaterialB.Location = new System.Drawing.Point(175, 11);
      this.MaterialB.Name = "MaterialB";
      this.MaterialB.Size = new System.Drawing.Size(64, 13);
      this.MaterialB.TabIndex = 1;
      this.MaterialB.Text = "Material B";

      // MaterialBList
      this.MaterialBList.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.MaterialBList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaterialBList.FormattingEnabled = true;
      this.MaterialBList.Items.AddRange(new object[] { "Steel", "Oily steel", "Wood", "Rubber" });
      this.MaterialBList.Location = new System.Drawing.Point(6, 4);
      this.MaterialBList.Name = "MaterialBList";
      this.MaterialBList.Size = new System.Drawing.Size(129, 286);
      this.MaterialBList.TabIndex = 11;
      this.MaterialBList.SelectedIndexChanged += new System.EventHandler(this.MaterialBList_SelectedIndexChanged);

      // LeftLine
      this.LeftLine.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.LeftLine.Location = new System.Drawing.Point(154, -79);
      this.LeftLine.Name = "LeftLine";
      this.LeftLine.Size = new System.Drawing.Size(1, 200);
      this.LeftLine.TabIndex = 2;

      // InteractionPropertiesPanel
      this.InteractionPropertiesPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.InteractionPropertiesPanel.Location = new System.Drawing.Point(296, -20);
      this.InteractionPropertiesPanel.Name = "InteractionPropertiesPanel";
      this.InteractionPropertiesPanel.Size = new System.Drawing.Size(1, 150);
      this.InteractionPropertiesPanel.TabIndex = 3;

      // InteractionPropertiesPane
      this.InteractionPropertiesPane.BackColor = System.Drawing.SystemColors.Window;
      this.InteractionPropertiesPane.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.InteractionPropertiesPane.Controls.Add(this.CalculateDampingCheckbox);
      this.InteractionPropertiesPane.Controls.Add(this.CalculateDampingLabel);
      this.InteractionPropertiesPane.Controls.Add(this.MaximumRestElasticityTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.MaximumRestElasticityText);
      this.InteractionPropertiesPane.Controls.Add(this.DirectSolverCheckBox);
      this.InteractionPropertiesPane.Controls.Add(this.DirectSolverLable);
      this.InteractionPropertiesPane.Controls.Add(this.SolveTypeComboBox);
      this.InteractionPropertiesPane.Controls.Add(this.SolveTypeLabel);
      this.InteractionPropertiesPane.Controls.Add(this.AdhesiveOverlapTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.AdhesiveOverlapLabel);
      this.InteractionPropertiesPane.Controls.Add(this.ResetToDefaultButton);
      this.InteractionPropertiesPane.Controls.Add(this.DampingTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.DampingLabel);
      this.InteractionPropertiesPane.Controls.Add(this.AdhesionTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.AdhesionLabel);
      this.InteractionPropertiesPane.Controls.Add(this.RestitutionTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.RestitutionLabel);
      this.InteractionPropertiesPane.Controls.Add(this.YoungsModulusTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.YoungsModulusLabel);
      this.InteractionPropertiesPane.Controls.Add(this.FrictionTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.FrictionLabel);
      this.InteractionPropertiesPane.Controls.Add(this.RollingResistanceLabel);
      this.InteractionPropertiesPane.Controls.Add(this.RollingResistanceTextBox);
      this.InteractionPropertiesPane.Controls.Add(this.TwistingResistanceLabel);
      this.InteractionPropertiesPane.Controls.Add(this.TwistingResistanceTextBox);
      this.InteractionPropertiesPane.Location = new System.Drawing.Point(296, 28);
      this.InteractionPropertiesPane.Name = "InteractionPropertiesPane";
      this.InteractionPropertiesPane.Size = new System.Drawing.Size(230, 367);
      this.InteractionPropertiesPane.TabIndex = 0;

      // CalculateDampingCheckbox
      this.CalculateDampingCheckbox.AutoSize = true;
      this.CalculateDampingCheckbox.Location = new System.Drawing.Point(133, 88);
      this.CalculateDampingCheckbox.Name = "CalculateDampingCheckbox";
      this.CalculateDampingCheckbox.Size = new System.Drawing.Size(15, 14);
      this.CalculateDampingCheckbox.TabIndex = 19;
      this.CalculateDampingCheckbox.UseVisualStyleBackColor = true;
      this.CalculateDampingCheckbox.CheckedChanged += new System.EventHandler(this.CalculateDampingCheckBox_CheckedChanged);

      // CalculateDampingLabel
      this.CalculateDampingLabel.AutoSize = true;
      this.CalculateDampingLabel.Location = new System.Drawing.Point(3, 88);
      this.CalculateDampingLabel.Name = "CalculateDampingLabel";
      this.CalculateDampingLabel.Size = new System.Drawing.Size(96, 13);
      this.CalculateDampingLabel.TabIndex = 18;
      this.CalculateDampingLabel.Text = "Calculate Damping";

      // MaximumRestElasticityTextBox
      this.MaximumRestElasticityTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaximumRestElasticityTextBox.Location = new System.Drawing.Point(133, 240);
      this.MaximumRestElasticityTextBox.Name = "MaximumRestElasticityTextBox";
      this.MaximumRestElasticityTextBox.Size = new System.Drawing.Size(83, 20);
      this.MaximumRestElasticityTextBox.TabIndex = 16;

      // MaximumRestElasticityText
      this.MaximumRestElasticityText.AutoSize = true;
      this.MaximumRestElasticityText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.MaximumRestElasticityText.Location = new System.Drawing.Point(3, 243);
      this.MaximumRestElasticityText.Name = "MaximumRestElasticityText";
      this.MaximumRestElasticityText.Size = new System.Drawing.Size(77, 13);
      this.MaximumRestElasticityText.TabIndex = 15;
      this.MaximumRestElasticityText.Text = "Elastic Domain";

      // DirectSolverCheckBox
      this.DirectSolverCheckBox.AutoSize = true;
      this.DirectSolverCheckBox.Location = new System.Drawing.Point(133, 191);
      this.DirectSolverCheckBox.Name = "DirectSolverCheckBox";
      this.DirectSolverCheckBox.Size = new System.Drawing.Size(15, 14);
      this.DirectSolverCheckBox.TabIndex = 12;
      this.DirectSolverCheckBox.UseVisualStyleBackColor = true;
      this.DirectSolverCheckBox.CheckedChanged += new System.EventHandler(this.DirectSolverCheckBox_CheckedChanged);

      // DirectSolverLable
      this.DirectSolverLable.AutoSize = true;
      this.DirectSolverLable.Location = new System.Drawing.Point(3, 191);
      this.DirectSolverLable.Name = "DirectSolverLable";
      this.DirectSolverLable.Size = new System.Drawing.Size(68, 13);
      this.DirectSolverLable.TabIndex = 11;
      this.DirectSolverLable.Text = "Direct Solver";

      // SolveTypeComboBox
      this.SolveTypeComboBox.AllowDrop = true;
      this.SolveTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.SolveTypeComboBox.FormattingEnabled = true;
      this.SolveTypeComboBox.Items.AddRange(new object[] { global::SelsaTo.Properties.Resources.MaterialPairsIterativeText, global::SelsaTo.Properties.Resources.MaterialPairsSplitText });
      this.SolveTypeComboBox.Location = new System.Drawing.Point(133, 213);
      this.SolveTypeComboBox.Name = "SolveTypeComboBox";
      this.SolveTypeComboBox.Size = new System.Drawing.Size(83, 21);
      this.SolveTypeComboBox.TabIndex = 8;
      this.SolveTypeComboBox.SelectedValueChanged += new System.EventHandler(this.SolveTypeComboBox_SelectedValueChanged);

      // SolveTypeLabel
      this.SolveTypeLabel.AutoSize = true;
      this.SolveTypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.SolveTypeLabel.Location = new System.Drawing.Point(3, 216);
      this.SolveTypeLabel.Name = "SolveTypeLabel";
      this.SolveTypeLabel.Size = new System.Drawing.Size(61, 13);
      this.SolveTypeLabel.TabIndex = 10;
      this.SolveTypeLabel.Text = "Solve Type";

      // AdhesiveOverlapTextBox
      this.AdhesiveOverlapTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.AdhesiveOverlapTextBox.Location = new System.Drawing.Point(133, 163);
      this.AdhesiveOverlapTextBox.Name = "AdhesiveOverlapTextBox";
      this.AdhesiveOverlapTextBox.Size = new System.Drawing.Size(83, 20);
      this.AdhesiveOverlapTextBox.TabIndex = 7;

      // AdhesiveOverlapLabel
      this.AdhesiveOverlapLabel.AutoSize = true;
      this.AdhesiveOverlapLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.AdhesiveOverlapLabel.Location = new System.Drawing.Point(3, 166);
      this.AdhesiveOverlapLabel.Name = "AdhesiveOverlapLabel";
      this.AdhesiveOverlapLabel.Size = new System.Drawing.Size(91, 13);
      this.AdhesiveOverlapLabel.TabIndex = 8;
      this.AdhesiveOverlapLabel.Text = "Adhesive Overlap";

      // ResetToDefaultButton
      this.ResetToDefaultButton.Location = new System.Drawing.Point(99, 327);
      this.ResetToDefaultButton.Name = "ResetToDefaultButton";
      this.ResetToDefaultButton.Size = new System.Drawing.Size(117, 23);
      this.ResetToDefaultButton.TabIndex = 9;
      this.ResetToDefaultButton.Text = "Reset to Default";
      this.ResetToDefaultButton.UseVisualStyleBackColor = true;
      this.ResetToDefaultButton.Click += new System.EventHandler(this.ResetToDefault_Click);

      // DampingTextBox
      this.DampingTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.DampingTextBox.Location = new System.Drawing.Point(133, 111);
      this.DampingTextBox.Name = "DampingTextBox";
      this.DampingTextBox.Size = new System.Drawing.Size(83, 20);
      this.DampingTextBox.TabIndex = 5;

      // DampingLabel
      this.DampingLabel.AutoSize = true;
      this.DampingLabel.Location = new System.Drawing.Point(3, 114);
      this.DampingLabel.Name = "DampingLabel";
      this.DampingLabel.Size = new System.Drawing.Size(49, 13);
      this.DampingLabel.TabIndex = 6;
      this.DampingLabel.Text = "Damping";

      // AdhesionTextBox
      this.AdhesionTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.AdhesionTextBox.Location = new System.Drawing.Point(133, 137);
      this.AdhesionTextBox.Name = "AdhesionTextBox";
      this.AdhesionTextBox.Size = new System.Drawing.Size(83, 20);
      this.AdhesionTextBox.TabIndex = 6;

      // AdhesionLabel
      this.AdhesionLabel.AutoSize = true;
      this.AdhesionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.AdhesionLabel.Location = new System.Drawing.Point(3, 140);
      this.AdhesionLabel.Name = "AdhesionLabel";
      this.AdhesionLabel.Size = new System.Drawing.Size(51, 13);
      this.AdhesionLabel.TabIndex = 4;
      this.AdhesionLabel.Text = "Adhesion";

      // RestitutionTextBox
      this.RestitutionTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.RestitutionTextBox.Location = new System.Drawing.Point(133, 7);
      this.RestitutionTextBox.Name = "RestitutionTextBox";
      this.RestitutionTextBox.Size = new System.Drawing.Size(83, 20);
      this.RestitutionTextBox.TabIndex = 2;

      // RestitutionLabel
      this.RestitutionLabel.AutoSize = true;
      this.RestitutionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.RestitutionLabel.Location = new System.Drawing.Point(3, 10);
      this.RestitutionLabel.Name = "RestitutionLabel";
      this.RestitutionLabel.Size = new System.Drawing.Size(57, 13);
      this.RestitutionLabel.TabIndex = 2;
      this.RestitutionLabel.Text = "Restitution";

      // YoungsModulusTextBox
      this.YoungsModulusTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.YoungsModulusTextBox.Location = new System.Drawing.Point(133, 59);
      this.YoungsModulusTextBox.Name = "YoungsModulusTextBox";
      this.YoungsModulusTextBox.Size = new System.Drawing.Size(83, 20);
      this.YoungsModulusTextBox.TabIndex = 4;

      // YoungsModulusLabel
      this.YoungsModulusLabel.AutoSize = true;
      this.YoungsModulusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.YoungsModulusLabel.Location = new System.Drawing.Point(3, 62);
      this.YoungsModulusLabel.Name = "YoungsModulusLabel";
      this.YoungsModulusLabel.Size = new System.Drawing.Size(88, 13);
      this.YoungsModulusLabel.TabIndex = 5;
      this.YoungsModulusLabel.Text = "Young's Modulus";

      // FrictionTextBox
      this.FrictionTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FrictionTextBox.Location = new System.Drawing.Point(133, 33);
      this.FrictionTextBox.Name = "FrictionTextBox";
      this.FrictionTextBox.Size = new System.Drawing.Size(83, 20);
      this.FrictionTextBox.TabIndex = 3;

      // FrictionLabel
      this.FrictionLabel.AutoSize = true;
      this.FrictionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.FrictionLabel.Location = new System.Drawing.Point(3, 36);
      this.FrictionLabel.Name = "FrictionLabel";
      this.FrictionLabel.Size = new System.Drawing.Size(41, 13);
      this.FrictionLabel.TabIndex = 3;
      this.FrictionLabel.Text = "Friction";

      // RollingResistanceLabel
      this.RollingResistanceLabel.AutoSize = true;
      this.RollingResistanceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.RollingResistanceLabel.Location = new System.Drawing.Point(3, 269);
      this.RollingResistanceLabel.Name = "RollingResistanceLabel";
      this.RollingResistanceLabel.Size = new System.Drawing.Size(98, 13);
      this.RollingResistanceLabel.TabIndex = 11;
      this.RollingResistanceLabel.Text = "Rolling Resistance ";

      // RollingResistanceTextBox
      this.RollingResistanceTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.RollingResistanceTextBox.Location = new System.Drawing.Point(133, 266);
      this.RollingResistanceTextBox.Name = "RollingResistanceTextBox";
      this.RollingResistanceTextBox.Size = new System.Drawing.Size(83, 20);
      this.RollingResistanceTextBox.TabIndex = 13;
      this.RollingResistanceTextBox.Leave += new System.EventHandler(this.RollingResistanceTextBox_Leave);

      // TwistingResistanceLabel
      this.TwistingResistanceLabel.AutoSize = true;
      this.TwistingResistanceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.TwistingResistanceLabel.Location = new System.Drawing.Point(3, 295);
      this.TwistingResistanceLabel.Name = "TwistingResistanceLabel";
      this.TwistingResistanceLabel.Size = new System.Drawing.Size(105, 13);
      this.TwistingResistanceLabel.TabIndex = 12;
      this.TwistingResistanceLabel.Text = "Twisting Resistance ";

      // TwistingResistanceTextBox
      this.TwistingResistanceTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.TwistingResistanceTextBox.Location = new System.Drawing.Point(133, 292);
      this.TwistingResistanceTextBox.Name = "TwistingResistanceTextBox";
      this.TwistingResistanceTextBox.Size = new System.Drawing.Size(83, 20);
      this.TwistingResistanceTextBox.TabIndex = 14;
      this.TwistingResistanceTextBox.Leave += new System.EventHandler(this.TwistingResistanceTextBox_Leave);

      // InteractionPropertiesLabel
      this.InteractionPropertiesLabel.AutoSize = true;
      this.InteractionPropertiesLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.InteractionPropertiesLabel.Location = new System.Drawing.Point(301, 11);
      this.InteractionPropertiesLabel.Name = "InteractionPropertiesLabel";
      this.InteractionPropertiesLabel.Size = new System.Drawing.Size(129, 13);
      this.InteractionPropertiesLabel.TabIndex = 4;
      this.InteractionPropertiesLabel.Text = "Interaction Properties";

      // MaterialBPanel
      this.MaterialBPanel.BackColor = System.Drawing.SystemColors.Window;
      this.MaterialBPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.MaterialBPanel.Controls.Add(this.MaterialBList);
      this.MaterialBPanel.Location = new System.Drawing.Point(154, 28);
      this.MaterialBPanel.Name = "MaterialBPanel";
      this.MaterialBPanel.Size = new System.Drawing.Size(143, 367);
      this.MaterialBPanel.TabIndex = 0;

      // MaterialAPanel
      this.MaterialAPanel.BackColor = System.Drawing.SystemColors.Window;
      this.MaterialAPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.MaterialAPanel.Controls.Add(this.MaterialAList);
      this.MaterialAPanel.Location = new System.Drawing.Point(12, 28);
      this.MaterialAPanel.Name = "MaterialAPanel";
      this.MaterialAPanel.Size = new System.Drawing.Size(143, 367);
      this.MaterialAPanel.TabIndex = 0;

      // MaterialAColor
      this.MaterialAColor.BackColor = System.Drawing.Color.Red;
      this.MaterialAColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.MaterialAColor.Location = new System.Drawing.Point(18, 10);
      this.MaterialAColor.Name = "MaterialAColor";
      this.MaterialAColor.Size = new System.Drawing.Size(15, 15);
      this.MaterialAColor.TabIndex = 11;

      // MaterialBColor
      this.MaterialBColor.BackColor = System.Drawing.Color.Blue;
      this.MaterialBColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.MaterialBColor.Location = new System.Drawing.Point(159, 10);
      this.MaterialBColor.Name = "MaterialBColor";
      this.MaterialBColor.Size = new System.Drawing.Size(15, 15);
      this.MaterialBColor.TabIndex = 12;

      // MaterialPairs
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(536, 409);
      this.ControlBox = false;
      this.Controls.Add(this.MaterialBColor);
      this.Controls.Add(this.MaterialAColor);
      this.Controls.Add(this.MaterialAPanel);
      this.Controls.Add(this.MaterialBPanel);
      this.Controls.Add(this.InteractionPropertiesLabel);
      this.Controls.Add(this.InteractionPropertiesPane);
      this.Controls.Add(this.InteractionPropertiesPanel);
      this.Controls.Add(this.LeftLine);
      this.Controls.Add(this.MaterialB);
      this.Controls.Add(this.MaterialA);
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "MaterialPairs";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MaterialPairs_FormClosing);
      this.Load += new System.EventHandler(this.MaterialPairs_Load);
      this.InteractionPropertiesPane.ResumeLayout(false);
      this.InteractionPropertiesPane.PerformLayout();
      this.MaterialBPanel.ResumeLayout(false);
      this.MaterialAPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.ListBox MaterialAList;
    private System.Windows.Forms.Label MaterialA;
    private System.Windows.Forms.Label MaterialB;
    private System.Windows.Forms.ListBox MaterialBList;
    private System.Windows.Forms.Panel LeftLine;
    private System.Windows.Forms.Panel InteractionPropertiesPanel;
    private System.Windows.Forms.Panel InteractionPropertiesPane;
    private System.Windows.Forms.TextBox AdhesionTextBox;
    private System.Windows.Forms.Label AdhesionLabel;
    private System.Windows.Forms.TextBox RestitutionTextBox;
    private System.Windows.Forms.Label RestitutionLabel;
    private System.Windows.Forms.TextBox YoungsModulusTextBox;
    private System.Windows.Forms.Label YoungsModulusLabel;
    private System.Windows.Forms.TextBox FrictionTextBox;
    private System.Windows.Forms.Label FrictionLabel;
    private System.Windows.Forms.Label InteractionPropertiesLabel;
    private System.Windows.Forms.TextBox DampingTextBox;
    private System.Windows.Forms.Label DampingLabel;
    private System.Windows.Forms.Button ResetToDefaultButton;
    private System.Windows.Forms.Panel MaterialBPanel;
    private System.Windows.Forms.Panel MaterialAPanel;
    private System.Windows.Forms.TextBox AdhesiveOverlapTextBox;
    private System.Windows.Forms.Label AdhesiveOverlapLabel;
    private System.Windows.Forms.ComboBox SolveTypeComboBox;
    private System.Windows.Forms.Label SolveTypeLabel;
    private System.Windows.Forms.ToolTip toolTip;
    private System.Windows.Forms.Panel MaterialAColor;
    private System.Windows.Forms.Panel MaterialBColor;
    private System.Windows.Forms.TextBox MaximumRestElasticityTextBox;
    private System.Windows.Forms.Label MaximumRestElasticityText;
    private System.Windows.Forms.Label RollingResistanceLabel;
    private System.Windows.Forms.TextBox TwistingResistanceTextBox;
    private System.Windows.Forms.TextBox RollingResistanceTextBox;
    private System.Windows.Forms.Label TwistingResistanceLabel;
    private System.Windows.Forms.CheckBox CalculateDampingCheckbox;
    private System.Windows.Forms.Label CalculateDampingLabel;
    private System.Windows.Forms.CheckBox DirectSolverCheckBox;
    private System.Windows.Forms.Label DirectSolverLable;
  }
}
