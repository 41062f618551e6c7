using System.Linq;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Merging: components of different rigid bodies can be merged into one, and a selection
    /// that already is one whole rigid body has nothing to merge.
    /// </summary>
    [Collection("WinForms")]
    public class MergeTests : SimulatedDocument.WindowTests
    {
        [Fact]
        public void ComponentsOfTwoRigidBodiesMergeAndOneWholeBodyDoesNot()
        {
            Document document = SimulatedDocument.Create(3);
            DynamicsObjects dos = document.LoadDynamicsObjects();
            InteractionContext context = Window.ActiveWindow.ActiveContext;

            context.Selection = new IDocObject[] { document.MainPart.Components[0], document.MainPart.Components[2] };
            Merge merge = Merger.FindMerge(Window.ActiveWindow.LoadDynamicsObjectsSelection(), dos);
            Assert.Equal(
                new[] { document.MainPart.Components[0], document.MainPart.Components[2] },
                merge.Subs.Select(s => s.Component).OrderBy(c => c.Name).ToArray());

            context.Selection = new IDocObject[] { dos.RigidBodies.ElementAt(1).Subject };
            Assert.False(Merger.CanMerge(Window.ActiveWindow.LoadDynamicsObjectsSelection(), dos));
        }
    }
}
