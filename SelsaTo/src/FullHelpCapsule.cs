namespace SelsaTo
{
    /// <summary>
    /// Help button that opens the start page of the user manual.
    /// </summary>
    class FullHelpCapsule : TopicHelpCapsule
    {
        public const string CommandName = "SelsaTo.OpenHelp";

        public FullHelpCapsule()
            : base(FullHelpCapsule.CommandName, SelsaTo.Properties.Resources.HelpButtonImage, "index", "")
        {

        }
    }
}
