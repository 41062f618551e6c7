using System.Linq;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Joint detection pairs cylinders that share an axis and overlap along it; a shaft beside
    /// the hole is no candidate.
    /// </summary>
    public class DetectConstraintsTests
    {
        private static IDesignFace CylinderFace(Document document, string name, Point origin, double radius, double height)
        {
            Part part = Part.Create(document, name);
            DesignBody.Create(part, name, Body.CreateCylinder(Frame.Create(origin, Direction.DirZ), radius, height));
            IComponent component = Component.Create(document.MainPart, part);
            return component.Content.Bodies.Single().Faces.Single(f => f.Shape.Geometry is Cylinder);
        }

        [Fact]
        public void CoaxialOverlappingCylindersMatchAndOffsetOnesDoNot()
        {
            Document document = Document.Create();
            IDesignFace hole = CylinderFace(document, "Hole", Point.Origin, 0.5, 2);
            IDesignFace shaft = CylinderFace(document, "Shaft", Point.Create(0, 0, 1), 0.5, 2);
            IDesignFace beside = CylinderFace(document, "Beside", Point.Create(0.5, 0, 1), 0.5, 2);

            Assert.True(DetectConstraintsCapsule.CylindersMatch(hole.ToDesignBodyMeshFace(), shaft.ToDesignBodyMeshFace(), SpaceClaimUtils.MatchOption.Segments));
            Assert.False(DetectConstraintsCapsule.CylindersMatch(hole.ToDesignBodyMeshFace(), beside.ToDesignBodyMeshFace(), SpaceClaimUtils.MatchOption.Segments));
        }
    }
}
