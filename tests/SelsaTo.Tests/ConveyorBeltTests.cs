using System.Collections.Generic;
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Conveyor belts: a new belt gets a name no other belt has and its speed is typed in the
    /// property grid; the belt tool takes the picked edges only when they lie on one body.
    /// </summary>
    [Collection("WinForms")]
    public class ConveyorBeltTests : SimulatedDocument.WindowTests
    {
        private class Speed : ConveyorBeltSpeed
        {
            public bool Set(ConveyorBeltWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        [Fact]
        public void NewBeltsAreNamedApartAndTakeTheTypedSpeed()
        {
            Document document = SimulatedDocument.Create(1);
            ConveyorBeltWrapper first = ConveyorBeltWrapper.Create(document.MainPart);
            ConveyorBeltWrapper second = ConveyorBeltWrapper.Create(document.MainPart);

            Assert.True(new Speed().Set(second, "250 mm/s"));

            Assert.NotEqual(first.Name, second.Name);
            Assert.Equal(0.25, document.LoadDynamicsObjects().ConveyorBelts.Single(b => b.Name == second.Name).Speed, 9);
        }

        [Fact]
        public void EdgesOfTwoBodiesAreNotOneBelt()
        {
            Document document = SimulatedDocument.Create(2);
            IDesignEdge[] first = document.MainPart.Components[0].Content.Bodies.Single().Edges.Take(2).ToArray();
            IDesignEdge other = document.MainPart.Components[1].Content.Bodies.Single().Edges.First();

            Assert.True(ConveyorBeltTool.GetSelectedEdges(first, out List<IDesignEdge> edges));
            Assert.Equal(first, edges.ToArray());
            Assert.False(ConveyorBeltTool.GetSelectedEdges(new IDocObject[] { first[0], other }, out edges));
        }
    }
}
