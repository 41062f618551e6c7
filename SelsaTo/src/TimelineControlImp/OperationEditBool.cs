/*
 * Edits one on/off step of a timeline operation: a time box and a checkbox show the step stored on
 * the object behind Constraint.Master, and edits are written back to it. That object is resolved
 * on every call as a constraint, conveyor belt, emitter or sensor wrapper, in that order, and the
 * first match wins. The step within it is picked by OperationIndex. Writes run as a named task
 * over freshly loaded dynamics objects. The same objects then refresh the sequence editor, and the
 * controls are reloaded from storage, so after a write they show the saved state.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SelsaTo.TimelineControlImp
{
	public class OperationEditBool : IOperationEdit
	{
		private System.ComponentModel.IContainer components;  // required for designer support

		private System.Windows.Forms.Label TimeLabel;
		private System.Windows.Forms.TextBox TimeTextBox;
		private System.Windows.Forms.CheckBox ValueCheckBox;

		/// <summary>
		/// Operation and row come from the base constructor, which runs before InitializeComponent
		/// here.
		/// </summary>
		public OperationEditBool(ICustomObject constraint, int operationIndex)
			: base(constraint, operationIndex)
		{
			// required for designer support
			InitializeComponent();

            // load localized display names
			TimeLabel.Text = SelsaTo.Properties.Resources.OperationTimeText;
            // The designer placeholders "label1" and "checkBox1" are replaced here with localized
            // resource text.
            ValueCheckBox.Text = SelsaTo.Properties.Resources.ConstraintEnable;

			// get operation represent this line.
            UpdateTextBoxes();

			// The handlers are attached only after UpdateTextBoxes has filled the controls, so
			// loading the stored value into the checkbox does not raise CheckedChanged. The
			// handlers are inherited, and CheckedChanged is routed to the same value handler, so
			// each toggle commits at once.
			TimeTextBox.Validated += TimeTextBox_Validated;
			TimeTextBox.KeyPress += TimeTextBox_KeyPress;
            ValueCheckBox.CheckedChanged += ValueTextBox_Validated;
		}

        /// <summary>
        /// Commits the checkbox state to the first wrapper found, in the order constraint,
        /// conveyor, emitter, sensor. If none is found, nothing is written, but the controls are
        /// still reloaded at the end.
        /// </summary>
        protected override void UpdateValueFromTextBox()
        {
            double val = 0.0;

            ConstraintWrapper constraint = CustomWrapper<ConstraintWrapper>.GetWrapper(Constraint.Master);
            ConveyorBeltWrapper conveyor = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(Constraint.Master);
            EmitterWrapper multiFunctional = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(Constraint.Master, false);
            SensorWrapper sensor = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(Constraint.Master, false);

            if(constraint != null)
            {
                ConstraintWrapper.Operation operation = constraint.GetOperation(this.OperationIndex);

                // The checkbox bool is converted to the stored numeric form so it can be compared
                // with operation.Value. When the two match, no task runs and the sequence editor
                // is not refreshed.
                val = ConstraintWrapper.BoolAttribute.Convert(this.ValueCheckBox.Checked);
                if (operation.Value != val)
                {
                    // The objects are loaded before the task and reused for the editor refresh, so
                    // the write and the refresh both work on the same loaded set.
                    var dynamicsOBjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
                    // The change runs inside a task labelled with the localized
                    // OperationChangedText. The delegate captures val, OperationIndex and the
                    // loaded objects.
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, delegate()
                        {
                            constraint.SetOperationValue(dynamicsOBjects, this.OperationIndex, val);
                        }, false
                    );
                    this.UpdateSequenceEditor(dynamicsOBjects);
                }
            }
            else if(conveyor != null)
            {
                ConstraintWrapper.Operation operation = conveyor.GetOperation(this.OperationIndex);

                val = ConstraintWrapper.BoolAttribute.Convert(this.ValueCheckBox.Checked);
                if (operation.Value != val)
                {
                    var dynamicsOBjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, delegate()
                        {
                            conveyor.SetOperationValue(dynamicsOBjects, this.OperationIndex, val);
                        }, false
                    );
                    this.UpdateSequenceEditor(dynamicsOBjects);
                }
            }
            else if(multiFunctional != null)
            {
                ConstraintWrapper.Operation operation = multiFunctional.GetOperation(this.OperationIndex);

                val = ConstraintWrapper.BoolAttribute.Convert(this.ValueCheckBox.Checked);
                if (operation.Value != val)
                {
                    var dynamicsOBjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, delegate()
                        {
                            multiFunctional.SetOperationValue(dynamicsOBjects, this.OperationIndex, val);
                        }, false
                    );
                    this.UpdateSequenceEditor(dynamicsOBjects);
                }
            }
            else if (sensor != null)
            {
                ConstraintWrapper.Operation operation = sensor.GetOperation(this.OperationIndex);

                val = ConstraintWrapper.BoolAttribute.Convert(this.ValueCheckBox.Checked);
                if (operation.Value != val)
                {
                    var dynamicsOBjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, delegate()
                        {
                            sensor.SetOperationValue(dynamicsOBjects, this.OperationIndex, val);
                        }, false
                    );
                    this.UpdateSequenceEditor(dynamicsOBjects);
                }
            }
            // Reloading from storage replaces whatever the controls hold with the saved step,
            // including when no wrapper matched.
            UpdateTextBoxes();
        }

		/// <summary>
		/// Does nothing unless the inherited TimeChanged flag is set. Otherwise SetTime writes the
		/// typed time, the controls are reloaded, and the editor is refreshed from the same loaded
		/// objects.
		/// </summary>
		protected override void UpdateTimeFromTextBox()
		{
			if (TimeChanged)
			{
                var dynObjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
				SetTime(dynObjects);
				UpdateTextBoxes();
                UpdateSequenceEditor(dynObjects);
			}
		}

		/// <summary>
		/// Shows the stored step in the controls, looked up from a constraint, conveyor, emitter or
		/// sensor wrapper in that order.
		/// </summary>
		protected override void UpdateTextBoxes()
		{
			// We need to update the text boxes however performing "text"  formatting based on the data
            ConstraintWrapper constraint = CustomWrapper<ConstraintWrapper>.GetWrapper(Constraint.Master);
            ConveyorBeltWrapper conveyor = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(Constraint.Master);
            EmitterWrapper multifunctional = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(Constraint.Master, false);
            SensorWrapper sensor = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(Constraint.Master, false);

            ConstraintWrapper.Operation operation = null;
            if (constraint != null)
                operation = constraint.GetOperation(this.OperationIndex);
            else if (conveyor != null)
                operation = conveyor.GetOperation(this.OperationIndex);
            else if (multifunctional != null)
                operation = multifunctional.GetOperation(this.OperationIndex);
            else if (sensor != null)
                operation = sensor.GetOperation(this.OperationIndex);

			// The time is formatted with a time unit built from the document's own unit settings,
			// so the box matches the document's units.
			var document = this.Constraint.Document;
			var timeUnit = new TimeMeasurementUnit(document.Units, false);
			TimeTextBox.Text = timeUnit.Format(operation.Time);

			// The stored numeric value is converted back to a bool for the checkbox.
			ValueCheckBox.Checked = ConstraintWrapper.BoolAttribute.Convert(operation.Value);
		}

        /// <summary>
        /// Gives the inherited editing code access to this control's time box.
        /// </summary>
        protected override TextBox TimeText
        {
            get { return this.TimeTextBox; }
        }

		/// <summary>
		/// Disposes the designer component container when disposing from code, then lets the base
		/// class release the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TimeLabel = new System.Windows.Forms.Label();
			this.TimeTextBox = new System.Windows.Forms.TextBox();

			ValueCheckBox = new System.Windows.Forms.CheckBox();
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
			this.TimeTextBox.Size = new System.Drawing.Size(82, 20);
			this.TimeTextBox.TabIndex = 1;
			// 
			// ValueCheckBox
			// 
			this.ValueCheckBox.AutoSize = true;
			this.ValueCheckBox.Location = new System.Drawing.Point(46, 33);
			this.ValueCheckBox.Name = "ValueCheckBox";
			this.ValueCheckBox.Size = new System.Drawing.Size(80, 17);
			this.ValueCheckBox.TabIndex = 3;
			this.ValueCheckBox.Text = "checkBox1";
			this.ValueCheckBox.UseVisualStyleBackColor = true;
			// 
			// OperationEditBool
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ValueCheckBox);
			this.Controls.Add(this.TimeTextBox);
			this.Controls.Add(this.TimeLabel);
			this.Name = "OperationEditBool";
			this.Size = new System.Drawing.Size(161, 61);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
