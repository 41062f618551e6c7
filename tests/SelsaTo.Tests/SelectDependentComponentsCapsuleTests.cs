/*
 * Runs two selection commands on a shown window and compares the resulting selection. The first
 * test places a block part inside an assembly part, puts the assembly twice into the main part,
 * and expects only the second placement to be selected. The second test nests one body group in
 * another, adds one rigid body to each and selects the outer group. It then expects both rigid
 * bodies in order.
 */
using System.Drawing;
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Selection helpers: the components that share their content with an earlier one are
    /// selected, and a group selects what it holds, through its sub-groups.
    /// </summary>
    [Collection("WinForms")]
    public class SelectDependentComponentsCapsuleTests : SimulatedDocument.WindowTests
    {
        private class SelectAllRigidBodies : SelectAllRigidBodiesCapsule
        {
            /// <summary>
            /// OnExecute is protected, so this subclass calls it directly with null arguments and
            /// an empty rectangle.
            /// </summary>
            public void Run() => OnExecute(null, null, Rectangle.Empty);
        }

        [Fact]
        public void SecondInstanceOfAnAssemblyIsSelected()
        {
            Document document = Document.Create();
            Part block = Part.Create(document, "Block");
            DesignBody.Create(block, "Solid", Body.CreateBox(Frame.World, 1, 1, 1));
            Part assembly = Part.Create(document, "Assembly");
            Component.Create(assembly, block);
            Component.Create(document.MainPart, assembly);
            // The translation only keeps the two placements apart; both components have the same
            // assembly part as content.
            Component second = Component.Create(document.MainPart, assembly, Matrix.CreateTranslation(Vector.Create(3, 0, 0)));
            Window.Create(document);

            // The command comes from the once-per-run registry, so every test that asks for it
            // shares its registration.
            SimulatedDocument.Command<SelectDependentComponentsCapsule>().Execute();

            Assert.Equal(new IDocObject[] { second }, Window.ActiveWindow.ActiveContext.Selection.ToArray());
        }

        [Fact]
        public void GroupSelectsTheRigidBodiesOfItsSubGroups()
        {
            Document document = SimulatedDocument.Create(3);
            DynamicsObjects dos = document.LoadDynamicsObjects();
            BodyGroupWrapper outer = BodyGroupWrapper.Create(document.MainPart);
            BodyGroupWrapper inner = BodyGroupWrapper.Create(document.MainPart);
            outer.AddGroup(inner);
            inner.AddBody(dos.RigidBodies.ElementAt(0));
            outer.AddBody(dos.RigidBodies.ElementAt(1));
            Window.ActiveWindow.ActiveContext.SingleSelection = outer.Subject;

            new SelectAllRigidBodies().Run();

            Assert.Equal(new IDocObject[] { dos.RigidBodies.ElementAt(0).Subject, dos.RigidBodies.ElementAt(1).Subject }, Window.ActiveWindow.ActiveContext.Selection.ToArray());
        }
    }
}
