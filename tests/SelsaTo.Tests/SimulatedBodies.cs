using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A document in an active window holding box components, each made a rigid body the way the
    /// structure synchronisation makes them (sub rigid body, geometry, rigid body).
    /// </summary>
    internal static class SimulatedBodies
    {
        public static Document CreateDocument()
        {
            Document document = Document.Create();
            Window.Create(document);
            return document;
        }

        public static RigidBodyWrapper AddBox(Document document, string name, double x)
        {
            Part template = Part.Create(document, name);
            DesignBody.Create(template, "Solid", Body.CreateBox(Frame.Create(Point.Create(x, 0, 0), Direction.DirX, Direction.DirY), 1, 1, 1));
            Component component = Component.Create(document.MainPart, template);
            SubRigidBodyWrapper subRigidBody = SubRigidBodyWrapper.Create(document.MainPart, component);
            GeometryWrapper.Create(document.MainPart, component.Content.BodyMeshes().Single());
            RigidBodyWrapper rigidBody = RigidBodyWrapper.Create(document.MainPart);
            rigidBody.AddSubRigidBody(subRigidBody.Subject, StructureUtils.LoadDynamicsObjects(document));
            return StructureUtils.LoadDynamicsObjects(document).GetBufferedRigidBodyWrapper(rigidBody.Subject);
        }
    }
}
