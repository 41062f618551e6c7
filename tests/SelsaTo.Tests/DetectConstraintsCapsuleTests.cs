/*
 * Builds a shaft cylinder and a slightly wider, shorter bushing placed twice, once on the shaft's
 * axis and once moved sideways, and checks that CylindersMatch accepts the coaxial pair and
 * rejects the offset one.
 */
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Extensibility;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Joint detection pairs a shaft with the bushing around it on the same axis, and not with a
    /// bushing beside it.
    /// </summary>
    public class DetectConstraintsCapsuleTests
    {
        private static IDesignFace CylinderSide(IComponent component)
        {
            // Takes the first face whose geometry is a Cylinder, the side face rather than an end
            // face.
            return component.Content.Bodies[0].Faces.First(face => face.Shape.Geometry is Cylinder);
        }

        [Fact]
        public void CoaxialOverlappingCylindersMatchAndAnOffsetOneDoesNot()
        {
            Document document = Document.Create();
            Part shaft = Part.Create(document, "Shaft");
            DesignBody.Create(shaft, "Shaft", Body.CreateCylinder(Frame.World, 0.010, 0.10));
            Part bushing = Part.Create(document, "Bushing");
            DesignBody.Create(bushing, "Bushing", Body.CreateCylinder(Frame.World, 0.0101, 0.05));
            Component shaftComponent = Component.Create(document.MainPart, shaft);
            // Shifted 0.02 along Z only, this bushing stays coaxial with the shaft and overlaps
            // its length.
            Component onAxis = Component.Create(document.MainPart, bushing, Matrix.CreateTranslation(Vector.Create(0, 0, 0.02)));
            // Also shifted 0.05 in X, so its axis is parallel to the shaft's but apart from it.
            Component beside = Component.Create(document.MainPart, bushing, Matrix.CreateTranslation(Vector.Create(0.05, 0, 0.02)));

            DesignBodyMeshFace shaftFace = CylinderSide(shaftComponent).ToDesignBodyMeshFace();
            Assert.True(DetectConstraintsCapsule.CylindersMatch(shaftFace, CylinderSide(onAxis).ToDesignBodyMeshFace(), SpaceClaimUtils.MatchOption.Segments));
            Assert.False(DetectConstraintsCapsule.CylindersMatch(shaftFace, CylinderSide(beside).ToDesignBodyMeshFace(), SpaceClaimUtils.MatchOption.Segments));
        }
    }
}
