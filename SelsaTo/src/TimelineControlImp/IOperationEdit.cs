using System;
using System.Windows.Forms;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Interval = SelsaTo.Utils.Physics.Interval;

namespace SelsaTo.TimelineControlImp
{
    /// <summary>
    /// Base for the controls that edit one operation of a constraint. Subclasses supply the time
    /// box and decide how typed text is written back.
    /// </summary>
    public abstract class IOperationEdit : UserControl
    {
        private ICustomObject m_constraint;
        private int m_operationIndex;
        private bool m_valChanged;
        private bool m_timeChanged;

        /// <summary>
        /// The Time Textbox.
        /// </summary>
        protected abstract TextBox TimeText { get; }

        /// <summary>
        /// Update the operation Time based on changed text.
        /// </summary>
        protected abstract void UpdateTimeFromTextBox();

        /// <summary>
        /// Updates the operation value based on changed text.
        /// </summary>
        protected abstract void UpdateValueFromTextBox();

        /// <summary>
        /// This function updates both the valueText and timeText based on whatever happens
        /// in the SequenceEditor.
        /// </summary>
        protected abstract void UpdateTextBoxes();
        /// <summary>
        /// C-stor
        /// </summary>
        /// <param name="constraint">The parent constraint.</param>
        /// <param name="operationIndex">The index of the operation in the constraint.</param>
        public IOperationEdit(ICustomObject constraint, int operationIndex)
        {
            m_constraint = constraint;
            m_operationIndex = operationIndex;

            // Both flags start false. Any key press sets them, and nothing here clears them again.
            m_valChanged = m_timeChanged = false;
        }

        /// <summary>
        /// Event handler for the KeyPress event of the value MaskedTextBox.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void ValueTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Any key marks the value as changed, including Enter and keys that leave the text
            // unchanged.
            m_valChanged = true;
            // Enter commits at once. Validated commits again when focus leaves, so one edit can
            // reach UpdateValueFromTextBox twice.
            if (e.KeyChar == '\n' || e.KeyChar == '\r')
            {
                UpdateValueFromTextBox();
            }
        }

        /// <summary>
        /// Event handler for the KeyPress event of the time MaskedTextBox.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void TimeTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            m_timeChanged = true;
            if (e.KeyChar == '\n' || e.KeyChar == '\r')
            {
                UpdateTimeFromTextBox();
            }
        }

        /// <summary>
        /// Event handler for the Validated event of the value MaskedTextBox.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void ValueTextBox_Validated(object sender, EventArgs e)
        {
            UpdateValueFromTextBox();
        }

        /// <summary>
        /// Event handler for the Validated event of the time MaskedTextBox.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        protected void TimeTextBox_Validated(object sender, EventArgs e)
        {
            UpdateTimeFromTextBox();
        }

        #region Properties

        protected bool ValueChanged
        {
            get { return m_valChanged; }
        }

        protected bool TimeChanged
        {
            get { return m_timeChanged; }
        }

        protected ICustomObject Constraint
        {
            get { return m_constraint; }
        }

        protected int OperationIndex
        {
            get { return m_operationIndex; }
        }

        #endregion

        #region protected members
        /// <summary>
        /// With no active simulation the editor is not refreshed.
        /// </summary>
        protected void UpdateSequenceEditor(DynamicsObjects dos) {
            var sc = SimulationController.ActiveSimulationOrNull;

            if (sc != null)
            {
                SequenceEditor.GetSequenceEditor().SetFromData(sc, dos);
            }
        }


        /// <summary>
        /// Function for setting time, depending the on active wrapper object and its operation.
        /// Copy used UpdateTimeFromTextBox but ignored SetValue and value TextBox
        /// </summary>
        /// <param name="dos">The DynamicsObjects wrapper.</param>
        protected void SetTime(DynamicsObjects dos) {
            double val;

            var measurementUnit = new TimeMeasurementUnit(Constraint.Document.Units);
            // Text that fails to parse as a time leaves the operation untouched, with no message.
            if (UnitHelper.TryParse(TimeText.Text, measurementUnit, out val, Interval.TimeInterval))
            {
                // Only the constraint wrapper uses GetWrapper; the other three are looked up with
                // TryGetWrapper.
                ConstraintWrapper wrapper = Constraint.Master.GetWrapper<ConstraintWrapper>();
                EmitterWrapper eWrapper = Constraint.Master.TryGetWrapper<EmitterWrapper>();
                SensorWrapper sWrapper = Constraint.Master.TryGetWrapper<SensorWrapper>();
                ConveyorBeltWrapper cWrapper = Constraint.Master.TryGetWrapper<ConveyorBeltWrapper>();


                // Each branch also checks whether the time differs. A wrapper whose time already
                // matches does not stop the chain, so the next wrapper in order is still checked.
                // At most one wrapper is written.
                if (wrapper != null && wrapper.GetOperation(OperationIndex).Time != val)
                {
                    // The change runs as a task labelled with the resource text, making it one
                    // undoable step. The lambda captures dos and val.
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, new Task(() => { wrapper.SetOperationTime(dos, OperationIndex, val); }));
                    
                }
                else if (sWrapper != null && sWrapper.GetOperation(OperationIndex).Time != val)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, new Task(() => { sWrapper.SetOperationTime(dos, OperationIndex, val); }));
                    
                }
                else if (eWrapper != null && eWrapper.GetOperation(OperationIndex).Time != val)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, new Task(() => { eWrapper.SetOperationTime(dos, OperationIndex, val); }));
                   
                }
                else if (cWrapper != null && cWrapper.GetOperation(OperationIndex).Time != val)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.OperationChangedText, new Task(() => { cWrapper.SetOperationTime(dos, OperationIndex, val); }));

                }
            }
        }

        #endregion
    }
}
