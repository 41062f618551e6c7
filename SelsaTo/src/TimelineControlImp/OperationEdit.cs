/*
 * Builds and runs the small time-and-value editor for one timed operation in the sequence of a
 * constraint, emitter, sensor or conveyor belt custom object. The static Create picks which editor
 * class to show for an operation, and returns this plain two-text-box editor when no more
 * specialised one applies. After the user edits a box, UpdateValueFromTextBox and
 * UpdateTimeFromTextBox parse the text and write the result back through the wrapper inside a
 * SpaceClaim task. Both then call UpdateTextBoxes, which redraws both boxes from the stored
 * operation, so whatever the model holds is what the user sees.
 */
using System;
using System.Windows.Forms;

using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using Physics = SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.TimelineControlImp
{
	public class OperationEdit : IOperationEdit
	{
		/// <summary>
		/// Container for designer components; Dispose releases it only when it is non-null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label TimeLabel;
		private System.Windows.Forms.TextBox TimeTextBox;
		private System.Windows.Forms.Label ValueLabel;
		private System.Windows.Forms.TextBox ValueTextBox;

		/// <summary>
		/// Returns the editor control for operation number at of the given custom object. The
		/// wrapper kinds are tried in a fixed order: constraint, emitter, sensor, conveyor belt.
		/// The first one found decides the editor class.
		/// </summary>
		public static UserControl Create(ICustomObject constraint, int at)
		{
			ConstraintWrapper constraintWrapper = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper(constraint, false);
			EmitterWrapper emitterWrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(constraint, false);
			SensorWrapper sensorWrapper = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(constraint, false);
			ConveyorBeltWrapper conveyorBeltWrapper = DynamicsCustomWrapper<ConveyorBeltWrapper>.TryGetWrapper(constraint, false);
			if (constraintWrapper != null)
			{
				ConstraintWrapper.Operation operation = constraintWrapper.GetOperation(at);
				// Lock-position attributes are tested before the BOOL value-type test, so they
				// always get the radio-button editor, whatever value type they have.
				if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_POSITION ||
				operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_POSITION_ANGULAR ||
				operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_POSITION_LINEAR)
				{
					return new OperationEditUsingCheckBox(constraint, at);
				}
				else if (ConstraintWrapper.SequenceAttributes.ValueType(operation.Attribute) == ConstraintWrapper.SequenceAttributes.ValueTypes.BOOL)
				{
					return new OperationEditBool(constraint, at);
				}
				else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_FORCE ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_FORCE_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_FORCE_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_FORCE ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_FORCE ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_FORCE_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_FORCE_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_RANGE ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_RANGE_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_RANGE_LINEAR
					)
				{
					// Force and range attributes get the range editor. For any other constraint
					// attribute that reaches this point, the plain editor below is used.
					return new OperationEditRange(constraint, at);
				}
				else
				{
					return new OperationEdit(constraint, at);
				}
				
			}
			else if (emitterWrapper != null)
			{
				if (ConstraintWrapper.SequenceAttributes.ValueType(emitterWrapper.GetOperation(at).Attribute) == 2)
				{
					return new OperationEditBool(constraint, at);
				}
				else
				{
					return new OperationEdit(constraint, at);
				}
			}
			else if (sensorWrapper != null)
			{
				ConstraintWrapper.Operation operation = sensorWrapper.GetOperation(at);
				if (operation.Attribute != SensorWrapper.SequenceAttributes.GENERAL_ENABLED)
				{
					return new OperationEditUsingCheckBox(constraint, at);
				}
				else if (ConstraintWrapper.SequenceAttributes.ValueType(operation.Attribute) == ConstraintWrapper.SequenceAttributes.ValueTypes.BOOL)
				{
					return new OperationEditBool(constraint, at);
				}
				else
				{
					return new OperationEdit(constraint, at);
				}
			}
			else if (conveyorBeltWrapper != null)
			{
				// On a conveyor belt only GENERAL_ENABLED gets the boolean editor. Every other
				// attribute, such as its speed, is edited as text here.
				if (conveyorBeltWrapper.GetOperation(at).Attribute == ConveyorBeltWrapper.SequenceAttributes.GENERAL_ENABLED)
				{
					return new OperationEditBool(constraint, at);
				}
				else
				{
					return new OperationEdit(constraint, at);
				}
			}
			// Returned when the object matches none of the four wrapper kinds, so callers must
			// handle null.
			return null;
		}

		/// <summary>
		/// The labels take their text from resources, which replaces the "label1" placeholder set
		/// by the designer. The boxes are filled before the Validated and KeyPress handlers are
		/// attached.
		/// </summary>
		public OperationEdit(ICustomObject constraint, int operationIndex) : base(constraint, operationIndex)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			TimeLabel.Text = Resources.OperationTimeText;
			ValueLabel.Text = Resources.OperationValueText;
			UpdateTextBoxes();
			TimeTextBox.Validated += new EventHandler(TimeTextBox_Validated);
			ValueTextBox.Validated += new EventHandler(ValueTextBox_Validated);
			TimeTextBox.KeyPress += new KeyPressEventHandler(TimeTextBox_KeyPress);
			ValueTextBox.KeyPress += new KeyPressEventHandler(ValueTextBox_KeyPress);
		}

		/// <summary>
		/// Runs only when the base class has flagged ValueChanged. The parser and unit are chosen
		/// from the operation's attribute and, for the attributes without a direction suffix, from
		/// the constraint type. If parsing fails, nothing is written, and the final UpdateTextBoxes
		/// puts the stored value back into the box.
		/// </summary>
		protected override void UpdateValueFromTextBox()
		{
			if (ValueChanged == true)
			{
				// result stays 0 unless a parse succeeds, and isOK guards every use of it.
				double result = 0;
				ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(this.Constraint.Master);
				ConveyorBeltWrapper conveyorBeltWrapper = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(this.Constraint.Master);
				if (constraintWrapper != null)
				{
					bool isOK = false;
					ConstraintWrapper.Operation operation = constraintWrapper.GetOperation(OperationIndex);
					if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY)
					{
						// Only HINGE (angular units) and PRISMATIC (linear units) are handled
						// here. For any other constraint type isOK stays false and the value is
						// left unchanged.
						if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.HINGE)
						{
							isOK = UnitHelper.TryParse(ValueTextBox.Text, new AngularElasticityMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.ElasticityInterval);
						}
						else if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
						{
							isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearElasticityMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.ElasticityInterval);
						}
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_DAMPING ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_DAMPING)
					{
						if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.HINGE)
						{
							isOK = UnitHelper.TryParse(ValueTextBox.Text, new AngularDampingMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.DampingInterval);
						}
						else if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
						{
							isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearDampingMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.DampingInterval);
						}
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.GENERAL_ENABLED ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_ENABLED ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_ENABLED ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED_LINEAR ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED_ANGULAR ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_ENABLED_LINEAR ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_ENABLED_ANGULAR ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_ENABLED_LINEAR ||
						operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_ENABLED_ANGULAR
						)
					{
						bool b;
						// bool.TryParse accepts only "true" or "false", ignoring case and
						// surrounding spaces. For example, " True " parses as true, while "1" or
						// "yes" fails and leaves the value unchanged.
						isOK = bool.TryParse(ValueTextBox.Text, out b);
						if (isOK == true)
						{
							// Turns the parsed bool into the double stored in the operation's
							// Value.
							result = ConstraintWrapper.BoolAttribute.Convert(b);
						}
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY)
					{
						if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.HINGE)
						{
							isOK = UnitHelper.TryParse(ValueTextBox.Text, new AngularSpeedMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.VelocityInterval);
						}
						else if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
						{
							isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearSpeedMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.VelocityInterval);
						}
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY_LINEAR)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearElasticityMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.ElasticityInterval);
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY_ANGULAR)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new AngularElasticityMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.ElasticityInterval);
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_DAMPING_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING_LINEAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_DAMPING_LINEAR)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearDampingMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.DampingInterval);
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.LOCK_DAMPING_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING_ANGULAR ||
					operation.Attribute == ConstraintWrapper.SequenceAttributes.RANGE_DAMPING_ANGULAR)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new AngularDampingMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.DampingInterval);
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY_LINEAR)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearSpeedMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.VelocityInterval);
					}
					else if (operation.Attribute == ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY_ANGULAR)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new AngularSpeedMeasurementUnit(constraintWrapper.Subject.Document.Units), out result, Physics.Interval.VelocityInterval);
					}
					else
					{
						// An attribute missing from every branch above throws here, so any new
						// constraint attribute that is edited as text needs its own branch.
						throw new Exception("Unknown textbox type");
					}

					// The write is skipped when the parsed number equals the stored one. For
					// example, entering text that parses to the current value creates no task.
					if (isOK && constraintWrapper.GetOperation(OperationIndex).Value != result)
					{
						SpaceClaimUtils.ExecuteTask(
							Resources.OperationChangedText, 
							delegate() 
							{
								// The dynamics objects are loaded inside the delegate, so they are
								// read when the task runs and not when it is queued.
								constraintWrapper.SetOperationValue(StructureUtils.LoadDynamicsObjects(Constraint.Document), OperationIndex, result);
							},
							false);
					}
				}
				else if (conveyorBeltWrapper != null)
				{
					bool isOK = false;
					// Only GENERAL_SPEED is parsed, within the conveyor-belt velocity interval.
					// Any other attribute leaves isOK false, so nothing is written.
					if (conveyorBeltWrapper.GetOperation(OperationIndex).Attribute == ConveyorBeltWrapper.SequenceAttributes.GENERAL_SPEED)
					{
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new LinearSpeedMeasurementUnit(conveyorBeltWrapper.Subject.Document.Units), out result, Physics.Interval.ConveyorBeltVelocityInterval);
					}
					if (isOK == true && conveyorBeltWrapper.GetOperation(OperationIndex).Value != result)
					{
						SpaceClaimUtils.ExecuteTask(
							Resources.OperationChangedText,
							delegate()
							{
								conveyorBeltWrapper.SetOperationValue(StructureUtils.LoadDynamicsObjects(Constraint.Document), OperationIndex, result);
							},
							false);
					}
				}
				// This emitter lookup sits outside the if/else chain above, so it runs after
				// either of those branches.
				EmitterWrapper emitterWrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(Constraint, false);
				if (emitterWrapper != null)
				{
					bool isOK = false;
					if (emitterWrapper.GetOperation(OperationIndex).Attribute == EmitterWrapper.SequenceAttributes.RATE_MASSFLOW)
					{
						// The mass-flow unit is built without the document's units, unlike every
						// other parser in this method.
						isOK = UnitHelper.TryParse(ValueTextBox.Text, new MassFlowTonHourMeasurementUnit(), out result , Physics.Interval.RateInterval);
					}
					else
					{
						// Emitter operations other than RATE_MASSFLOW throw here.
						throw new Exception("Unknown textbox type");
					}


					if (isOK == true && emitterWrapper.GetOperation(OperationIndex).Value != result)
					{
						SpaceClaimUtils.ExecuteTask(
							Resources.OperationChangedText,
							delegate()
							{
								emitterWrapper.SetOperationValue(StructureUtils.LoadDynamicsObjects(Constraint.Document), OperationIndex, result);
							},
							false);
					}
				}
				// Reformats both boxes from the stored operation, whether or not a write happened.
				UpdateTextBoxes();
			}
		}

		/// <summary>
		/// Runs only when the base class has flagged TimeChanged.
		/// </summary>
		protected override void UpdateTimeFromTextBox()
		{
			if (TimeChanged == true)
			{
				// The same loaded dynamics objects are passed to both SetTime and
				// UpdateSequenceEditor, so the sequence editor refreshes from the set that was
				// just changed.
				DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(this.Constraint.Document);
				SetTime(dynamicsObjects);
				UpdateTextBoxes();
				UpdateSequenceEditor(dynamicsObjects);
			}
		}
		/// <summary>
		/// Writes the stored time and value of the operation into the two boxes. The first wrapper
		/// kind found wins, and the checks follow the same order as in Create.
		/// </summary>
		protected override void UpdateTextBoxes()
		{
			ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(this.Constraint.Master);
			EmitterWrapper emitterWrapper = CustomWrapper<EmitterWrapper>.GetWrapper(this.Constraint.Master);
			SensorWrapper sensorWrapper = CustomWrapper<SensorWrapper>.GetWrapper(Constraint.Master);
			ConveyorBeltWrapper conveyorBeltWrapper = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(Constraint.Master);
			// Times are formatted in the document's time unit.
			TimeMeasurementUnit units = new TimeMeasurementUnit(Constraint.Document.Units, false);
			if (constraintWrapper != null)
			{
				ConstraintWrapper.Operation operation = constraintWrapper.GetOperation(OperationIndex);
				TimeTextBox.Text = units.Format(operation.Time);
				// The value text comes from the wrapper's StringFromValue, which is also given the
				// operation's UseState.
				ValueTextBox.Text = constraintWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
			}
			else if (emitterWrapper != null)
			{
				ConstraintWrapper.Operation operation = emitterWrapper.GetOperation(OperationIndex);
				TimeTextBox.Text = units.Format(operation.Time);
				ValueTextBox.Text = emitterWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
			}
			else if (sensorWrapper != null)
			{
				ConstraintWrapper.Operation operation = sensorWrapper.GetOperation(OperationIndex);
				TimeTextBox.Text = units.Format(operation.Time);
				ValueTextBox.Text = sensorWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
			}
			else if (conveyorBeltWrapper != null)
			{
				ConstraintWrapper.Operation operation = conveyorBeltWrapper.GetOperation(OperationIndex);
				TimeTextBox.Text = units.Format(operation.Time);
				ValueTextBox.Text = conveyorBeltWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
			}
		}

		/// <summary>
		/// Gives the base class access to this control's time box.
		/// </summary>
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
			// Designer components are disposed only on an explicit dispose, not during
			// finalisation.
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
			// ValueLabel
			// 
			this.ValueLabel.AutoSize = true;
			this.ValueLabel.Location = new System.Drawing.Point(3, 33);
			this.ValueLabel.Name = "ValueLabel";
			this.ValueLabel.Size = new System.Drawing.Size(35, 13);
			this.ValueLabel.TabIndex = 2;
			this.ValueLabel.Text = "label1";
			// 
			// ValueTextBox
			// 
			this.ValueTextBox.Location = new System.Drawing.Point(46, 30);
			this.ValueTextBox.Name = "ValueTextBox";
			this.ValueTextBox.Size = new System.Drawing.Size(73, 20);
			this.ValueTextBox.TabIndex = 3;
			// 
			// OperationEdit
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.ValueTextBox);
			this.Controls.Add(this.ValueLabel);
			this.Controls.Add(this.TimeTextBox);
			this.Controls.Add(this.TimeLabel);
			this.Name = "OperationEdit";
			this.Size = new System.Drawing.Size(161, 61);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
