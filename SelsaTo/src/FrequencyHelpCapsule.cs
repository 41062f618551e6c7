namespace SelsaTo
{
    /// <summary>
    /// Help button that opens the "simulation-frequency" topic under the "Add-In Options"
    /// section.
    /// </summary>
    class FrequencyHelpCapsule : TopicHelpCapsule
    {
        public const string CommandName = "SelsaTo.OpenHelp_Frequency";

        public FrequencyHelpCapsule()
            : base(FrequencyHelpCapsule.CommandName, SelsaTo.Properties.Resources.HelpButtonImageSmall, "Add-In Options", "simulation-frequency")
        {

        }
    }
}
