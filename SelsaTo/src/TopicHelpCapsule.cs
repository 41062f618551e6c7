using System.Drawing;

using SpaceClaim.Api.V251;

using SelsaTo.Properties;

namespace SelsaTo
{
    /// <summary>
    /// A help button that opens one topic of the user manual.
    /// </summary>
    public abstract class TopicHelpCapsule : TranslationCommandCapsule
    {
        private readonly string m_helpFile;
        private readonly string m_helpTopic;

        /// <summary>
        /// helpFile is the manual page, helpTopic the anchor on that page.
        /// </summary>
        protected TopicHelpCapsule(string commandName, Image image, string helpFile, string helpTopic)
            : base(commandName, () => Resources.HelpCapsuleText, image, () => Resources.HelpCapsuleHint)
        {
            m_helpFile = helpFile;
            m_helpTopic = helpTopic;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            HelpUtils.ShowUserManual(m_helpFile, m_helpTopic);
        }
    }
}
