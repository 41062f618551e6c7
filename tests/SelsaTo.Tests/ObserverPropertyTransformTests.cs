using SpaceClaim.Api.V251.Geometry;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// An observer frame's transformation is shown in the property grid as text, and the text
    /// typed back there is read as the same placement; text that is no 4x4 matrix changes nothing.
    /// </summary>
    public class ObserverPropertyTransformTests
    {
        [Fact]
        public void ShownTransformationReadsBackAsTheSamePlacement()
        {
            var transform = new ObserverPropertyTransform();
            Matrix placement = Matrix.CreateMapping(Frame.Create(Point.Create(1, 2, 3), Direction.DirY, Direction.DirZ));

            Matrix read = transform.GetDynamicsValue(transform.GetDynamicsValue(placement), Matrix.Identity, out bool changed);

            Assert.True(changed);
            Assert.Equal(Point.Create(1, 2, 3), read * Point.Origin);
            Assert.Equal(Direction.DirY, read * Direction.DirX);
            Assert.Equal(Direction.DirZ, read * Direction.DirY);

            transform.GetDynamicsValue("[ 1, 0, 0; 0, 1, 0 ]", placement, out changed);
            Assert.False(changed);
        }
    }
}
