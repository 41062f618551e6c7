/*
 * Registers a help command that hands the "collision-group-settings" topic, the "Properties
 * Geometry" label and the small help button image to TopicHelpCapsule.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.TimelineControlImp;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    class CollisiongGroupsHelpCapsule : TopicHelpCapsule
    {
        public const string CommandName = "SelsaTo.OpenHelp_CollisionGroups";

        public CollisiongGroupsHelpCapsule()
            : base(CollisiongGroupsHelpCapsule.CommandName, SelsaTo.Properties.Resources.HelpButtonImageSmall, "Properties Geometry", "collision-group-settings")
        {

        }
    }
}
