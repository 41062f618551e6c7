/*
 * Activates the cable tool and selects a straight curve, then checks that the selection alone
 * makes a multi-segment cable and switches to the attachment tool; converting back must leave no
 * cable and one live curve.
 */
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The cable tool turns a picked curve into a cable of segments, and a cable turns back
    /// into a curve.
    /// </summary>
    [Collection("WinForms")]
    public class CableToolTests : SimulatedDocument.WindowTests
    {
        [Fact]
        public void PickedCurveBecomesACableThatConvertsBackToACurve()
        {
            Document document = SimulatedDocument.Create(0);
            DesignCurve curve = DesignCurve.Create(document.MainPart, CurveSegment.Create(Point.Origin, Point.Create(1, 0, 0)));
            Window.ActiveWindow.SetTool(new CableCreationTool());

            // Setting the selection is the pick: the tool reacts to it and deletes the source
            // curve.
            Window.ActiveWindow.ActiveContext.SingleSelection = curve;

            Assert.True(curve.IsDeleted);
            CableWrapper cable = document.LoadDynamicsObjects().Cables.Single();
            Assert.True(cable.Segments.Count() > 1);
            Assert.IsType<CableAttachmentCreationTool>(Window.ActiveWindow.ActiveTool);

            cable.ConvertToSpline();

            Assert.Empty(document.LoadDynamicsObjects().Cables);
            // Counts only curves that are not deleted, since the original curve was deleted above.
            Assert.Equal(1, document.MainPart.Curves.Count(c => !c.IsDeleted));
        }
    }
}
