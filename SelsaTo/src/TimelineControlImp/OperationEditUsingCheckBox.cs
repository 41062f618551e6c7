/*
 * Edits a constraint's lock-position operation, whose value is either a typed position or the
 * constraint's current position at that time. Two radio buttons choose between these and switch
 * the UseState flag of the operation. The value box is enabled only while the custom-value button
 * is checked. Typed values are parsed in the document's angle or length unit, according to the
 * attribute or the constraint type, and written inside a SpaceClaim task. After each write the
 * boxes and buttons are refreshed from the stored operation.
 */
using System;
using System.Windows.Forms;

using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using Physics = SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.TimelineControlImp
{
	public class OperationEditUsingCheckBox : IOperationEdit
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label TimeLabel;
		private System.Windows.Forms.TextBox TimeTextBox;
		private System.Windows.Forms.Label ValueLabel;
		private System.Windows.Forms.TextBox ValueTextBox;
		/// <summary>
		/// Checked means the typed value is used, and it enables ValueTextBox.
		/// </summary>
		private System.Windows.Forms.RadioButton CustomValueRadioButton;
		/// <summary>
		/// Checked means the operation's UseState is set, so the current position is used instead
		/// of the typed value.
		/// </summary>
		private System.Windows.Forms.RadioButton CurrentValueRadioButton;

		public OperationEditUsingCheckBox (ICustomObject constraint, int operationIndex) : base(constraint, operationIndex)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			TimeLabel.Text = Resources.OperationTimeText;
			ValueLabel.Text = Resources.OperationValueText;
			CurrentValueRadioButton.Text = Resources.CurrentPositionText;
			CustomValueRadioButton.Text = Resources.CustomValueText;
			// This runs before the CheckedChanged handlers are attached, so setting the radio
			// buttons from the stored UseState here does not queue a UseState write.
			UpdateTextBoxes();
			CurrentValueRadioButton.CheckedChanged += new EventHandler(RadioButton_CheckedChanged);
			CustomValueRadioButton.CheckedChanged += new EventHandler(RadioButton_CheckedChanged);
			TimeTextBox.Validated += new EventHandler(TimeTextBox_Validated);
			ValueTextBox.Validated += new EventHandler(ValueTextBox_Validated);
			TimeTextBox.KeyPress += new KeyPressEventHandler(TimeTextBox_KeyPress);
			ValueTextBox.KeyPress += new KeyPressEventHandler(ValueTextBox_KeyPress);
		}
	  
		/// <summary>
		/// Both radio buttons share this handler. Switching from one to the other raises
		/// CheckedChanged on each of them, so UpdateUseState can be queued twice for a single
		/// switch.
		/// </summary>
		void RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (CustomValueRadioButton.Checked == false)
			{
				ValueTextBox.Enabled = false;
			}
			else
			{
				ValueTextBox.Enabled = true;
			}
			UpdateUseState();
	  
		}
		/// <summary>
		/// Used for the three lock-position attributes, and any other attribute throws. Plain
		/// LOCK_POSITION takes its unit from the constraint type: angle for HINGE, length for
		/// PRISMATIC. For any other type isOK stays false and no write happens.
		/// </summary>
		protected override void UpdateValueFromTextBox()
		{
			if (ValueChanged == true)
			{
				double result = 0;
				ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(Constraint.Master);
				bool isOK = false;
				ConstraintWrapper.Operation operation = constraintWrapper.GetOperation(this.OperationIndex);
				if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_POSITION)
				{
					if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.HINGE)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, constraintWrapper.Subject.Document.Units.Angle, out result, Physics.Interval.PositionInterval);
					}
					else if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, constraintWrapper.Subject.Document.Units.Length, out result, Physics.Interval.PositionInterval);
					}
				}
				else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_POSITION_LINEAR)
				{
					isOK = UnitHelper.TryParse(ValueTextBox.Text, constraintWrapper.Subject.Document.Units.Length, out result, Physics.Interval.PositionInterval);
				}
				else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_POSITION_ANGULAR)
				{
					isOK = UnitHelper.TryParse(ValueTextBox.Text, constraintWrapper.Subject.Document.Units.Angle, out result, Physics.Interval.PositionInterval);
				}
				else
				{
					throw new Exception("Unknown textbox type");
				}

				// The write is skipped when the parsed number equals the value already stored.
				if (isOK == true && constraintWrapper.GetOperation(OperationIndex).Value != result)
				{

					SpaceClaimUtils.ExecuteTask(
						Resources.OperationChangedText,
						delegate()
						{
							constraintWrapper.SetOperationValue(StructureUtils.LoadDynamicsObjects(Constraint.Document), OperationIndex, result);
						},
						false);
				}
				// Reloads the stored value into the boxes, which also replaces rejected text.
				UpdateTextBoxes();
			}
		}

		/// <summary>
		/// Queues a task that stores the Current button's state as the operation's UseState.
		/// </summary>
		private void UpdateUseState()
		{
			ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(Constraint.Master);
			SpaceClaimUtils.AppendTask(    
				delegate() 
				{
					// CurrentValueRadioButton.Checked is read when the delegate runs, not when it
					// is queued.
					constraintWrapper.SetOperationUseState(StructureUtils.LoadDynamicsObjects(Constraint.Document), OperationIndex, CurrentValueRadioButton.Checked);   
				},
				false);
		}

		protected override void UpdateTimeFromTextBox()
		{
			if (TimeChanged == true)
			{
				DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
				SetTime(dynamicsObjects);
				UpdateTextBoxes();
				UpdateSequenceEditor(dynamicsObjects);
			}
		}
		/// <summary>
		/// Shows the stored time, selects a radio button from UseState, then fills the value text.
		/// UseState true checks Current, and false checks Custom.
		/// </summary>
		protected override void UpdateTextBoxes()
		{
			ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(Constraint.Master);
			ConstraintWrapper.Operation operation = constraintWrapper.GetOperation(OperationIndex);
			TimeMeasurementUnit units = new TimeMeasurementUnit(Constraint.Document.Units, false);
			TimeTextBox.Text = units.Format(operation.Time);
			if (operation.UseState == true)
			{
				CurrentValueRadioButton.Checked = true;
			}
			else
			{
				CustomValueRadioButton.Checked = true;
			}
			ValueTextBox.Text = constraintWrapper.StringFromValue(operation.Value, operation.Attribute,operation.UseState);
		}

		protected override System.Windows.Forms.TextBox TimeText
		{
			get { return TimeTextBox; }
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TimeLabel = new System.Windows.Forms.Label();
			this.TimeTextBox = new System.Windows.Forms.TextBox();
			this.ValueLabel = new System.Windows.Forms.Label();
			this.ValueTextBox = new System.Windows.Forms.TextBox();
			this.CustomValueRadioButton = new System.Windows.Forms.RadioButton();
			this.CurrentValueRadioButton = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// TimeLabel
			// 
			this.TimeLabel.AutoSize = true;
			this.TimeLabel.Location = new System.Drawing.Point(3, 7);
			this.TimeLabel.Name = "TimeLabel";
			this.TimeLabel.Size = new System.Drawing.Size(35, 13);
			this.TimeLabel.TabIndex = 0;
			this.TimeLabel.Text = "label1";
			// 
			// TimeTextBox
			// 
			this.TimeTextBox.Location = new System.Drawing.Point(46, 4);
			this.TimeTextBox.Name = "TimeTextBox";
			this.TimeTextBox.Size = new System.Drawing.Size(83, 20);
			this.TimeTextBox.TabIndex = 1;
			// 
			// ValueLabel
			// 
			this.ValueLabel.AutoSize = true;
			this.ValueLabel.Location = new System.Drawing.Point(15, 59);
			this.ValueLabel.Name = "ValueLabel";
			this.ValueLabel.Size = new System.Drawing.Size(35, 13);
			this.ValueLabel.TabIndex = 2;
			this.ValueLabel.Text = "label1";
			// 
			// ValueTextBox
			// 
			this.ValueTextBox.Location = new System.Drawing.Point(56, 56);
			this.ValueTextBox.Name = "ValueTextBox";
			this.ValueTextBox.Size = new System.Drawing.Size(73, 20);
			this.ValueTextBox.TabIndex = 3;
			// 
			// CustomValueRadioButton
			// 
			this.CustomValueRadioButton.AutoSize = true;
			this.CustomValueRadioButton.Location = new System.Drawing.Point(6, 39);
			this.CustomValueRadioButton.Name = "CustomValueRadioButton";
			this.CustomValueRadioButton.Size = new System.Drawing.Size(85, 17);
			this.CustomValueRadioButton.TabIndex = 4;
			this.CustomValueRadioButton.TabStop = true;
			this.CustomValueRadioButton.Text = "radioButton1";
			this.CustomValueRadioButton.UseVisualStyleBackColor = true;
			// 
			// CurrentValueRadioButton
			// 
			this.CurrentValueRadioButton.AutoSize = true;
			this.CurrentValueRadioButton.Location = new System.Drawing.Point(3, 75);
			this.CurrentValueRadioButton.Name = "CurrentValueRadioButton";
			this.CurrentValueRadioButton.Size = new System.Drawing.Size(85, 17);
			this.CurrentValueRadioButton.TabIndex = 5;
			this.CurrentValueRadioButton.TabStop = true;
			this.CurrentValueRadioButton.Text = "radioButton1";
			this.CurrentValueRadioButton.UseVisualStyleBackColor = true;
			// 
			// OperationEditUsingCheckBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.CurrentValueRadioButton);
			this.Controls.Add(this.CustomValueRadioButton);
			this.Controls.Add(this.ValueTextBox);
			this.Controls.Add(this.ValueLabel);
			this.Controls.Add(this.TimeTextBox);
			this.Controls.Add(this.TimeLabel);
			this.Name = "OperationEditUsingCheckBox";
			this.Size = new System.Drawing.Size(170, 116);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
