/*
 * Runs when this item is executed: it passes its own figure identifier to the shared add-curve
 * capsule, then executes that capsule's command.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;
using SelsaTo.Wrappers.V1;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
    public class AddToFigureItemCapsule : AddToItemCapsule<IPlotFigure>
    {
        public AddToFigureItemCapsule() : base("SelsaTo.AddToFigureItem")
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The figure is set before Execute so that the command picks up this item's figure
            // rather than whatever figure was set there earlier.
            ModificationManager.AddCurveToFigureCapsule.SetFigure(Identifier);
            ModificationManager.AddCurveToFigureCapsule.Command.Execute();
        }
    }
}
