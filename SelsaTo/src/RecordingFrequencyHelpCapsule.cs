/*
 * Registers a help command that hands the "simulation-recording" topic, the "Add-In Options" label
 * and the small help button image to TopicHelpCapsule.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.TimelineControlImp;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    class RecordingFrequencyHelpCapsule : TopicHelpCapsule
    {
        public const string CommandName = "SelsaTo.OpenHelp_RecordingFrequency";

        public RecordingFrequencyHelpCapsule()
            : base(RecordingFrequencyHelpCapsule.CommandName, SelsaTo.Properties.Resources.HelpButtonImageSmall, "Add-In Options", "simulation-recording")
        {

        }
    }
}
