/*
 * Checks, one assertion per value, how each CableDirection maps to a direction of the engine's
 * Deformable1DBulkProperties.
 */
using SelsaTo.Wrappers.V1;
using Xunit;
using Direction = agxModel.Deformable1DBulkProperties.Direction;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Each direction of a cable's bulk properties reaches the engine as its own direction.
    /// </summary>
    public class CableExtensionsTests
    {
        [Fact]
        public void EveryCableDirectionMapsToItsEngineDirection()
        {
            // Lateral maps to BENDING while Vertical maps to BENDING_V, so the two bending
            // directions stay apart.
            Assert.Equal(Direction.BENDING, CableDirection.Lateral.ToAgXEnum());
            Assert.Equal(Direction.BENDING_V, CableDirection.Vertical.ToAgXEnum());
            Assert.Equal(Direction.TWIST, CableDirection.Torsional.ToAgXEnum());
            Assert.Equal(Direction.STRETCH, CableDirection.Tensile.ToAgXEnum());
            Assert.Equal(Direction.SHEAR_X, CableDirection.ShearX.ToAgXEnum());
            Assert.Equal(Direction.SHEAR_Y, CableDirection.ShearY.ToAgXEnum());
            // AllDirections has no single engine direction and maps to NONE.
            Assert.Equal(Direction.NONE, CableDirection.AllDirections.ToAgXEnum());
        }
    }
}
