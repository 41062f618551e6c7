using SpaceClaim.Api.V251;
using System.Drawing;
using System.Windows.Forms;
using TextBox = System.Windows.Forms.TextBox;

namespace SelsaTo
{
    /// <summary>
    /// Holds a single Info window and builds a new one when the previous one has been disposed.
    /// </summary>
    internal class InfoCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowInfo";

        public InfoCapsule() : base
        (
            CommandName,
            () => SelsaTo.Properties.Resources.InfoCapsuleText,
            SelsaTo.Properties.Resources.InfoButtonImage,
            () => SelsaTo.Properties.Resources.InfoCapsuleHint
        )
        {
            m_info = new Info();
            // Hide here now to make sure the form is loaded.
            m_info.Hide();
        }

        protected override void OnInitialize( Command command )
        {
            base.OnInitialize( command );
            // One wants to be able to view info while simulating.
            command.IsWriteBlock = false;
        }

        protected override void OnUpdate( Command command )
        {
            base.OnUpdate( command );
            // Reset on every update, so the command never shows as an enabled button.
            base.Command.IsVisible = false;
            base.Command.IsEnabled = false;
        }


        protected override void OnExecute( Command command, ExecutionContext context, Rectangle buttonRect )
        {
            // Closing a modeless form disposes it, so it cannot be shown again and a new one is
            // needed.
            if ( m_info.IsDisposed )
            {
                m_info = new Info();
                // Hide here now to make sure the form is loaded.
                m_info.Hide();
            }
            m_info.Show();

        }

        private Info m_info;
    }
}
