using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The function tree (resource functionTree, loaded by the add-in at start) tells plots which
    /// quantities of an object can be drawn and in what unit, and tells the Excel and FMI links
    /// which quantities can be read or written.
    /// </summary>
    public class CallTreeTests
    {
        private static readonly CallTree s_tree = new CallTree(Properties.Resources.functionTree);

        [Fact]
        public void PlotAxisOfABodyPositionIsCompleteWithALengthUnit()
        {
            CallTree.FunctionState partial = s_tree.GetPlotFunctionStateFromString("RigidBody", "position.");
            Assert.False(partial.IsComplete);
            Assert.Equal(new[] { "x", "y", "z", "magnitude" }, partial.AutoCompleteSuggestions);

            CallTree.FunctionState complete = s_tree.GetPlotFunctionStateFromString("RigidBody", "position.x");
            Assert.True(complete.IsComplete);
            Assert.Equal("length", complete.Unit.Name);
            Assert.Equal(Properties.Resources.PositionPropertyText + " X", complete.Name);

            CallTree.FunctionState wrong = s_tree.GetPlotFunctionStateFromString("RigidBody", "positon.x");
            Assert.False(wrong.IsComplete);
            Assert.Equal(System.Tuple.Create(0, 7), wrong.ErrorPart);
        }

        [Theory]
        [InlineData("RigidBody.position.x", CallTree.FunctionType.READ | CallTree.FunctionType.REAL)]
        [InlineData("RigidBody.velocity.x", CallTree.FunctionType.READ_WRITE | CallTree.FunctionType.REAL)]
        [InlineData("Hinge.enable", CallTree.FunctionType.READ_WRITE | CallTree.FunctionType.BOOLEAN)]
        [InlineData("Simulation.iterations", CallTree.FunctionType.READ_WRITE | CallTree.FunctionType.UINT)]
        [InlineData("Hinge.velocity", CallTree.FunctionType.NONE)]
        public void LinkedQuantitiesAreWritableOnlyWhereEveryStepIs(string callString, CallTree.FunctionType expected)
        {
            Assert.Equal(expected, s_tree.GetFunctionTypeFromCallString(callString));
        }
    }
}
