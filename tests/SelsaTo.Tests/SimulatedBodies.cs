using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Box components of a document, each made a rigid body the way the structure synchronisation
    /// makes them (sub rigid body, geometry, rigid body).
    /// </summary>
    internal static class SimulatedBodies
    {
        /// <summary>
        /// Adds unit boxes along X, three metres apart, and returns their rigid bodies.
        /// </summary>
        public static RigidBodyWrapper[] AddBoxes(Document document, int count)
        {
            var rigidBodies = new RigidBodyWrapper[count];
            for (int i = 0; i < count; i++)
            {
                Part template = Part.Create(document, "Box" + i);
                DesignBody.Create(template, "Solid", Body.CreateBox(Frame.Create(Point.Create(3 * i, 0, 0), Direction.DirX, Direction.DirY), 1, 1, 1));
                Component component = Component.Create(document.MainPart, template);
                SubRigidBodyWrapper subRigidBody = SubRigidBodyWrapper.Create(document.MainPart, component);
                GeometryWrapper.Create(document.MainPart, component.Content.BodyMeshes().Single());
                rigidBodies[i] = RigidBodyWrapper.Create(document.MainPart);
                rigidBodies[i].AddSubRigidBody(subRigidBody.Subject, StructureUtils.LoadDynamicsObjects(document));
            }
            return rigidBodies;
        }
    }
}
