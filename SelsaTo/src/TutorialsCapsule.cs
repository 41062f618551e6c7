/*
 * Ribbon command tagged "Info" that calls HelpUtils.ShowTutorials when executed. Its text, image
 * and hint come from resources; text and hint are passed as lambdas, so they are read whenever the
 * base class asks for them.
 */
using System.Drawing;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.TimelineControlImp;
using SelsaTo.Wrappers.V1;
using Command = SpaceClaim.Api.V251.Command;

namespace SelsaTo
{
    class TutorialsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowTutorials";

        public TutorialsCapsule()
            : base(CommandName, () => Properties.Resources.TutorialCapsuleText,
                  Properties.Resources.TutorialImage, () => Properties.Resources.TutorialCapsuleHint, "Info")
        {

        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            HelpUtils.ShowTutorials();
        }
    }
}
