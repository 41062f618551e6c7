/*
 * A Windows Forms panel that edits one constraint operation holding a time and a minimum and
 * maximum value. The text boxes are filled from the stored operation by UpdateTextBoxes. Once a
 * box is validated, the value override parses both bounds with a unit picked from the operation's
 * attribute and, for some attributes, the joint type, and writes them through
 * SpaceClaimUtils.ExecuteTask. The time override loads the dynamics objects once and passes that
 * instance to SetTime and UpdateSequenceEditor. After each attempt the boxes are refilled from the
 * stored operation, so rejected text is replaced by the stored values.
 */
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System;
using SWF = System.Windows.Forms;

namespace SelsaTo.TimelineControlImp
{
    /// <summary>
    /// ValueTextBox1 holds the lower bound, labelled with the Min string, and ValueTextBox2 the
    /// upper bound, labelled with the Max string.
    /// </summary>
    public class OperationEditRange : IOperationEdit
    {
        private System.ComponentModel.IContainer components = null;
        private SWF.Label TimeLabel;
        private SWF.TextBox TimeTextBox;
        private SWF.Label ValueLabel1;
        private SWF.TextBox ValueTextBox1;
        private SWF.Label ValueLabel2;
        private SWF.TextBox ValueTextBox2;

        /// <summary>
        /// The boxes are filled from the stored operation before any handler is attached. Both
        /// value boxes share one Validated handler and one KeyPress handler, so an edit in either
        /// box reparses both bounds.
        /// </summary>
        public OperationEditRange(ICustomObject constraint, int operationIndex) : base(constraint, operationIndex)
        {
            InitializeComponent();
            TimeLabel.Text = Properties.Resources.OperationTimeText;
            ValueLabel1.Text = Properties.Resources.MinString;
            ValueLabel2.Text = Properties.Resources.MaxString;
            UpdateTextBoxes();
            TimeTextBox.Validated += TimeTextBox_Validated;
            ValueTextBox1.Validated += ValueTextBox_Validated;
            ValueTextBox2.Validated += ValueTextBox_Validated;
            TimeTextBox.KeyPress += TimeTextBox_KeyPress;
            ValueTextBox1.KeyPress += ValueTextBox_KeyPress;
            ValueTextBox2.KeyPress += ValueTextBox_KeyPress;
        }

        /// <summary>
        /// Runs only when ValueChanged is set. Both bounds are parsed every time. A value is
        /// written only if both parse and min &lt;= max; in every case the boxes are then reset
        /// from the stored operation.
        /// </summary>
        protected override void UpdateValueFromTextBox()
        {
            if (ValueChanged)
            {
                // Both start at zero. If the attribute matches no branch below, success stays
                // false and nothing is written.
                double val1 = 0;
                double val2 = 0;
                // This local Constraint hides the base member of the same name. base.Constraint is
                // the custom object, and this wrapper over its Master gives access to the
                // operations and the joint type.
                ConstraintWrapper Constraint = CustomWrapper<ConstraintWrapper>.GetWrapper(base.Constraint.Master);
                bool success = false;
                // We need to per-parse depending on what it is
                var operation = Constraint.GetOperation(OperationIndex);
                // For force, motor limits and advanced limits, a hinge reads torques and a
                // prismatic joint reads forces. The lower and upper bounds are checked against
                // separate Min and Max intervals. Any other joint type leaves success false.
                if (operation.Attribute == DynamicsPropertyTypes.Force || operation.Attribute == DynamicsPropertyTypes.JointMotorLimits || operation.Attribute == DynamicsPropertyTypes.JointAdvancedLimits) // force range
                {
                    if (Constraint.CType == ConstraintWrapper.ConstraintType.HINGE)
                    {
                        success = UnitHelper.TryParse(ValueTextBox1.Text, new TorqueMeasurementUnit(Constraint.Subject.Document.Units), out val1, Interval.TorqueIntervalMin);
                        success &= UnitHelper.TryParse(ValueTextBox2.Text, new TorqueMeasurementUnit(Constraint.Subject.Document.Units), out val2, Interval.TorqueIntervalMax);
                    }
                    else  if (Constraint.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
                    {
                        success = UnitHelper.TryParse(ValueTextBox1.Text, new ForceMeasurementUnit(Constraint.Subject.Document.Units), out val1, Interval.ForceIntervalMin);
                        success &= UnitHelper.TryParse(ValueTextBox2.Text, new ForceMeasurementUnit(Constraint.Subject.Document.Units), out val2, Interval.ForceIntervalMax);
                    }
                }
                else if (operation.Attribute == DynamicsPropertyTypes.PositionLimits)
                {
                    // Position limits are angles on a hinge and lengths on a prismatic joint. Any
                    // other joint type leaves success false.
                    if (Constraint.CType == ConstraintWrapper.ConstraintType.HINGE)
                    {
                        success = UnitHelper.TryParse(ValueTextBox1.Text, Constraint.Subject.Document.Units.Angle, out val1, Interval.RangeInterval);
                        success &= UnitHelper.TryParse(ValueTextBox2.Text, Constraint.Subject.Document.Units.Angle, out val2, Interval.RangeInterval);
                    }
                    else if (Constraint.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
                    {
                        success = UnitHelper.TryParse(ValueTextBox1.Text, Constraint.Subject.Document.Units.Length, out val1, Interval.RangeInterval);
                        success &= UnitHelper.TryParse(ValueTextBox2.Text, Constraint.Subject.Document.Units.Length, out val2, Interval.RangeInterval);
                    }
                }
                else if (operation.Attribute == DynamicsPropertyTypes.MaxAbsPosition || operation.Attribute == DynamicsPropertyTypes.ObservedVelocity|| operation.Attribute == DynamicsPropertyTypes.ObservedError)
                {
                    // Parsed with the same unit whatever the joint type: a velocity in speed units,
                    // a position or error in the document's length unit.
                    INumericPresentation unit = operation.Attribute == DynamicsPropertyTypes.ObservedVelocity ? new LinearSpeedMeasurementUnit(Constraint.Subject.Document.Units) : (INumericPresentation)Constraint.Subject.Document.Units.Length;
                    success = UnitHelper.TryParse(ValueTextBox1.Text, unit, out val1, Interval.RangeInterval);
                    success &= UnitHelper.TryParse(ValueTextBox2.Text, unit, out val2, Interval.RangeInterval);

                }
                else if (operation.Attribute == DynamicsPropertyTypes.MaxAbsRotation || operation.Attribute == DynamicsPropertyTypes.ObservedAngularVelocity || operation.Attribute == DynamicsPropertyTypes.ObservedAngularError)
                {
                    // An angular velocity in angular speed units, a rotation or angular error in the
                    // document's angle unit.
                    INumericPresentation unit = operation.Attribute == DynamicsPropertyTypes.ObservedAngularVelocity ? new AngularSpeedMeasurementUnit(Constraint.Subject.Document.Units) : (INumericPresentation)Constraint.Subject.Document.Units.Angle;
                    success = UnitHelper.TryParse(ValueTextBox1.Text, unit, out val1, Interval.RangeInterval);
                    success &= UnitHelper.TryParse(ValueTextBox2.Text, unit, out val2, Interval.RangeInterval);
                }
                else if (operation.Attribute == DynamicsPropertyTypes.KeyframeTranslate)
                {
                    // Keyframe translation is parsed as a length and keyframe rotation as an
                    // angle, whatever the joint type.
                    success = UnitHelper.TryParse(ValueTextBox1.Text, Constraint.Subject.Document.Units.Length, out val1, Interval.RangeInterval);
                    success &= UnitHelper.TryParse(ValueTextBox2.Text, Constraint.Subject.Document.Units.Length, out val2, Interval.RangeInterval);
                }
                else if (operation.Attribute == DynamicsPropertyTypes.KeyframeRotate)
                {
                    success = UnitHelper.TryParse(ValueTextBox1.Text, Constraint.Subject.Document.Units.Angle, out val1, Interval.RangeInterval);
                    success &= UnitHelper.TryParse(ValueTextBox2.Text, Constraint.Subject.Document.Units.Angle, out val2, Interval.RangeInterval);
                }
                // Example: Min 5 and Max 2 both parse, but 5 <= 2 fails, so nothing is written and
                // the stored bounds come back. Equal bounds such as 3 and 3 are accepted.
                if (success && val1 <= val2)
                {
                    // The operation is read again, and the task runs only if either bound differs
                    // from the stored one. Revalidating unchanged text therefore issues no task.
                    var operation2 = Constraint.GetOperation(OperationIndex);
                    if (operation2.Value != val1 || operation2.SecondaryValue != val2)
                    {
                        SpaceClaimUtils.ExecuteTask(Properties.Resources.OperationChangedText, new Task(() =>
                        {
                            // Both bounds go in one SetOperationValue call, together with dynamics
                            // objects freshly loaded from the document.
                            Constraint.SetOperationValue(StructureUtils.LoadDynamicsObjects(base.Constraint.Document), OperationIndex, val1, val2, true);
                        }), false);
                    }
                }
                // Runs whether or not anything was written, so the boxes always show the stored,
                // formatted values, for example after a failed parse.
                UpdateTextBoxes();
            }
        }

        protected override void UpdateTimeFromTextBox()
        {
            if (TimeChanged)
            {
                // Here Constraint is the base member, not the wrapper. The same loaded objects are
                // passed to SetTime and to UpdateSequenceEditor, and the boxes are refreshed in
                // between.
                DynamicsObjects objs = StructureUtils.LoadDynamicsObjects(Constraint.Document);
                SetTime(objs);
                UpdateTextBoxes();
                UpdateSequenceEditor(objs);
            }
        }

        protected override void UpdateTextBoxes()
        {
            ConstraintWrapper Constraint = SpaceClaim.Api.V251.CustomWrapper<ConstraintWrapper>.GetWrapper(base.Constraint.Master);
            var op = Constraint.GetOperation(OperationIndex);
            // The time is formatted by TimeMeasurementUnit. The bounds are formatted by the
            // wrapper's StringFromValue from the operation's attribute and UseState flag.
            TimeMeasurementUnit time = new TimeMeasurementUnit(base.Constraint.Document.Units, false);
            TimeTextBox.Text = time.Format(op.Time);
            ValueTextBox1.Text = Constraint.StringFromValue(op.Value, op.Attribute, op.UseState);
            ValueTextBox2.Text = Constraint.StringFromValue(op.SecondaryValue, op.Attribute, op.UseState);
        }

        protected override SWF.TextBox TimeText { get { return TimeTextBox; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Lays out three label and box rows at y 4, 30 and 56 on a 161 by 85 panel. The
        /// placeholder label texts set here are replaced in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TimeLabel = new SWF.Label();
            this.TimeTextBox = new SWF.TextBox();
            this.ValueLabel1 = new SWF.Label();
            this.ValueTextBox1 = new SWF.TextBox();
            this.ValueLabel2 = new SWF.Label();
            this.ValueTextBox2 = new SWF.TextBox();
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
            this.TimeTextBox.Size = new System.Drawing.Size(73, 20);
            this.TimeTextBox.TabIndex = 1;
            // 
            // ValueLabel1
            // 
            this.ValueLabel1.AutoSize = true;
            this.ValueLabel1.Location = new System.Drawing.Point(3, 33);
            this.ValueLabel1.Name = "ValueLabel";
            this.ValueLabel1.Size = new System.Drawing.Size(35, 13);
            this.ValueLabel1.TabIndex = 2;
            this.ValueLabel1.Text = "label1";
            // 
            // ValueTextBox1
            // 
            this.ValueTextBox1.Location = new System.Drawing.Point(46, 30);
            this.ValueTextBox1.Name = "ValueTextBox";
            this.ValueTextBox1.Size = new System.Drawing.Size(73, 20);
            this.ValueTextBox1.TabIndex = 3;
            // 
            // ValueLabel2
            // 
            this.ValueLabel2.AutoSize = true;
            this.ValueLabel2.Location = new System.Drawing.Point(3, 59);
            this.ValueLabel2.Name = "ValueLabel";
            this.ValueLabel2.Size = new System.Drawing.Size(35, 13);
            this.ValueLabel2.TabIndex = 2;
            this.ValueLabel2.Text = "label1";
            // 
            // ValueTextBox2
            // 
            this.ValueTextBox2.Location = new System.Drawing.Point(46, 56);
            this.ValueTextBox2.Name = "ValueTextBox";
            this.ValueTextBox2.Size = new System.Drawing.Size(73, 20);
            this.ValueTextBox2.TabIndex = 3;
            // 
            // OperationEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = SWF.AutoScaleMode.Font;
            this.Controls.Add(this.ValueTextBox1);
            this.Controls.Add(this.ValueLabel1);
            this.Controls.Add(this.ValueTextBox2);
            this.Controls.Add(this.ValueLabel2);
            this.Controls.Add(this.TimeTextBox);
            this.Controls.Add(this.TimeLabel);
            this.Name = "OperationEdit";
            this.Size = new System.Drawing.Size(161, 85);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
