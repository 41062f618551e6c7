using System.Drawing;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Gui;
using SelsaTo.Properties;
using SelsaTo.TimelineControlImp;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Opens the edit form of the operation selected in the sequence editor. Only one edit form
    /// is open at a time: showing another one closes the previous form.
    /// </summary>
    public class EditCurrentOperationCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.EditCurrentOperation";

        private double m_currentTime;
        private Form m_currentForm;

        public EditCurrentOperationCapsule()
            : base(CommandName, () => Resources.EditCurrentOperationText, null, () => Resources.EditCurrentOperationHint)
        {
        }

        /// <summary>
        /// Time in seconds at which the edit was asked for, set by the caller before the command
        /// runs.
        /// </summary>
        public double CurrentTime
        {
            set { m_currentTime = value; }
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // The operation is changed by the edit form, not by this command.
            command.IsWriteBlock = false;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            command.IsChecked = false;
            command.IsEnabled = SequenceEditor.GetSequenceEditor().SelectedOperation != null && SimulationController.ActiveSimulationOrNull != null;
            command.IsVisible = true;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Operation operation = SequenceEditor.GetSequenceEditor().SelectedOperation;
            if (operation == null || SimulationController.ActiveSimulationOrNull == null)
            {
                return;
            }
            // As for the other operation commands, the custom object three parents up from the
            // operation owns it.
            ICustomObject customObject = operation.Parent.Parent.Parent.CustomObject;
            UpdateCurrentForm(OperationEdit.Create(customObject, operation.Index));
        }

        /// <summary>
        /// Shows the given operation edit control in a form at the cursor, replacing the form that
        /// was open.
        /// </summary>
        public void UpdateCurrentForm(UserControl edit)
        {
            if (m_currentForm != null && !m_currentForm.IsDisposed)
            {
                m_currentForm.Close();
            }
            m_currentForm = null;
            if (edit == null)
            {
                return;
            }

            m_currentForm = new OperationEditParentForm(edit);
            m_currentForm.StartPosition = FormStartPosition.Manual;
            m_currentForm.Location = Cursor.Position;
            m_currentForm.Show(SpaceClaim.Api.V251.Application.MainWindow);
        }
    }
}
