using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Builds the document content the tests work on, as the user and the structure
    /// synchronisation do.
    /// </summary>
    internal static class TestParts
    {
        /// <summary>A component of the main part holding one solid.</summary>
        public static Component CreateComponent(Document document, string name, Body body)
        {
            Part template = Part.Create(document, name);
            DesignBody.Create(template, name, body);
            return Component.Create(document.MainPart, template);
        }

        /// <summary>A component holding a 1 m box with its rigid body, sub rigid body and geometry.</summary>
        public static RigidBodyWrapper CreateRigidBlock(Document document, string name)
        {
            Component component = CreateComponent(document, name, Body.CreateBox(Frame.World, 1, 1, 1));
            SubRigidBodyWrapper subRigidBody = SubRigidBodyWrapper.Create(document.MainPart, component);
            GeometryWrapper.Create(document.MainPart, component.Content.BodyMeshes().Single());
            RigidBodyWrapper.Create(document.MainPart).AddSubRigidBody(subRigidBody.Subject, StructureUtils.LoadDynamicsObjects(document));
            return StructureUtils.LoadDynamicsObjects(document).RigidBodies.Last();
        }
    }
}
