/*
 * Puts a surface modifier on the side face of a cylinder component that has a geometry wrapper on
 * its mesh. It then passes a hand-made three-vertex trimesh to
 * ModifyTrimeshFromModifierAndGeometry. A non-null result and the height texture stored under the
 * modifier's subject show the mesh was bumped. After the width range is reversed, the same call
 * returns null.
 */
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A surface modifier on a cylinder face bumps the collision mesh of its body with a height
    /// texture of its resolution; a modifier whose width range is reversed bumps nothing.
    /// </summary>
    [Collection("WinForms")]
    public class SurfaceModifierTests
    {
        [Fact]
        public void TheModifierBumpsTheMeshWithItsHeightTexture()
        {
            Document document = Document.Create();
            Component component = SimulatedDocument.AddComponent(document, "Drum", Body.CreateCylinder(Frame.World, 0.05, 0.1));
            GeometryWrapper geometry = GeometryWrapper.Create(document.MainPart, component.Content.BodyMeshes().Single());
            IDesignFace side = component.Content.Bodies[0].Faces.First(face => face.Shape.Geometry is Cylinder);
            SurfaceModifierWrapper modifier = SurfaceModifierWrapper.Create(document.MainPart, side.ToDesignBodyMeshFace());
            // Resolution 40 is checked below as the number of rows in the height texture.
            modifier.Resolution = 40;
            var mesh = new agxCollide.Trimesh(new agx.Vec3Vector { new agx.Vec3(0.05, 0, 0), new agx.Vec3(0, 0.05, 0), new agx.Vec3(0, 0.05, 0.1) }, new agx.UInt32Vector { 0, 1, 2 }, "Drum", 8);

            Assert.NotNull(SurfaceModifierUtils.ModifyTrimeshFromModifierAndGeometry(mesh, geometry, modifier, false));
            var heights = SurfaceModifierUtils.HeightTextureManager.TextureBuffer[modifier.Subject];
            Assert.Equal(40, heights.Count);
            Assert.Contains(heights, row => row.Any(height => height > 0));

            // Setting MinWidth to twice MaxWidth reverses the range whenever MaxWidth is positive.
            modifier.MinWidth = modifier.MaxWidth * 2;
            Assert.Null(SurfaceModifierUtils.ModifyTrimeshFromModifierAndGeometry(mesh, geometry, modifier, false));
        }
    }
}
