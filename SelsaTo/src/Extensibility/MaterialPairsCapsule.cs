using System.Drawing;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Opens the material pair dialog below the button, or closes it when it is open. The dialog
    /// edits the contact properties of the active simulation, so the button needs one.
    /// </summary>
    public class MaterialPairsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.MaterialPairs";

        private MaterialPairs m_form;

        public MaterialPairsCapsule()
            : base(CommandName, () => Resources.MaterialPairsText, Resources.MaterialPairsImage, () => Resources.MaterialPairsHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Opening a dialog changes nothing in the document.
            command.IsWriteBlock = false;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated();
            command.IsChecked = IsOpen;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            if (IsOpen)
            {
                m_form.Close();
                return;
            }

            // The dialog restores the render settings it changed when it closes, so a new one is
            // made for every opening.
            m_form = new MaterialPairs();
            m_form.StartPosition = FormStartPosition.Manual;
            m_form.Location = new Point(buttonRect.Left, buttonRect.Bottom);
            m_form.FormClosed += (sender, e) => { command.IsChecked = false; };
            m_form.Show(SpaceClaim.Api.V251.Application.MainWindow);
            command.IsChecked = true;
        }

        private bool IsOpen
        {
            get { return m_form != null && !m_form.IsDisposed && m_form.Visible; }
        }
    }
}
