using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo
{
    /// <summary>
    /// Help button that opens the start page of the user manual.
    /// </summary>
    class FullHelpCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.OpenHelp";

        public FullHelpCapsule()
            : base(CommandName, () => Resources.HelpCapsuleText, Resources.HelpButtonImage, () => Resources.HelpCapsuleHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.IsWriteBlock = false;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            HelpUtils.ShowUserManual();
        }
    }
}
