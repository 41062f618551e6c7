using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Rigid bodies get their mass properties through the manager's queue: posted bodies are
    /// weighted with the density of their solids when the queue completes, and listeners are told.
    /// Removal forgets them, and a blocker keeps the manager from calculating.
    /// </summary>
    public class MassPropertiesManagerTests
    {
        /// <summary>
        /// A document with one component holding a 1 x 2 x 3 box centred at (1, 2, 3), with the rigid body, sub rigid
        /// body and geometry the structure synchronisation gives it. The box has no material, so it
        /// weighs 6 * 7800 kg.
        /// </summary>
        private static DynamicsObjects CreateSimulatedBox(out RigidBodyWrapper rigidBody)
        {
            Document document = Document.Create();
            Part template = Part.Create(document, "Block");
            DesignBody.Create(template, "Solid", Body.CreateBox(Frame.Create(Point.Create(1, 2, 3), Direction.DirX, Direction.DirY), 1, 2, 3));
            Component component = Component.Create(document.MainPart, template);
            SubRigidBodyWrapper subRigidBody = SubRigidBodyWrapper.Create(document.MainPart, component);
            GeometryWrapper.Create(document.MainPart, component.Content.BodyMeshes().Single());
            RigidBodyWrapper.Create(document.MainPart).AddSubRigidBody(subRigidBody.Subject, StructureUtils.LoadDynamicsObjects(document));
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(document);
            rigidBody = dos.RigidBodies.Single();
            return dos;
        }

        [Fact]
        public void PostedRigidBodyIsWeightedWhenTheQueueCompletes()
        {
            DynamicsObjects dos = CreateSimulatedBox(out RigidBodyWrapper rigidBody);
            var manager = new MassPropertiesManager(new MaterialManager());
            int completions = 0;
            manager.MassPropertiesComplete += (sender, e) => completions++;

            manager.Post(dos.RigidBodies, dos);
            Assert.False(manager.Cache.Has(rigidBody));
            manager.CompleteSynchronous(dos);

            Assert.Equal(1, completions);
            MassPropertiesMomentum weighted = manager.Cache.GetWeightedAndInitialToCurrent(rigidBody).Item1;
            Assert.Equal(6 * MaterialManager.DEFAULT_STEEL_DENSITY, weighted.Mass, 6);
            Vector center = manager.GetRigidBodyCenter(rigidBody, dos).Translation;
            Assert.Equal(1, center.X, 9);
            Assert.Equal(2, center.Y, 9);
            Assert.Equal(3, center.Z, 9);
        }

        [Fact]
        public void RemovingASubRigidBodyForgetsItsRigidBody()
        {
            DynamicsObjects dos = CreateSimulatedBox(out RigidBodyWrapper rigidBody);
            var manager = new MassPropertiesManager(new MaterialManager());
            manager.Post(dos.RigidBodies, dos);
            manager.CompleteSynchronous(dos);

            manager.Remove(dos.ICompToSubRigidBodies.Values.Single(), dos, true, true, false);

            Assert.False(manager.Cache.Has(rigidBody));
        }

        [Fact]
        public void BlockedManagerDoesNotCalculate()
        {
            DynamicsObjects dos = CreateSimulatedBox(out RigidBodyWrapper rigidBody);
            var manager = new MassPropertiesManager(new MaterialManager());

            using (new MassPropertiesManager.Blocker())
            {
                Assert.Null(manager.GetOrCalculateWeightedAndInitialToCurrent(rigidBody, dos).Item1);
            }

            Assert.NotNull(manager.GetOrCalculateWeightedAndInitialToCurrent(rigidBody, dos).Item1);
        }
    }
}
