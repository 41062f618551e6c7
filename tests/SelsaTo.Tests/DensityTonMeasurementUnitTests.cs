using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A particle density typed in the property grid is read into kg/m^3 whatever unit the user
    /// writes it in.
    /// </summary>
    public class DensityTonMeasurementUnitTests
    {
        [Theory]
        [InlineData("1 g/mm^3", 1e6)]
        [InlineData("1 kg/mm^3", 1e9)]
        [InlineData("1 ton/mm^3", 1e12)]
        public void DensityPerCubicMillimetreIsReadInKilogramPerCubicMetre(string text, double expected)
        {
            Assert.True(new DensityTonMeasurementUnit().TryParse(text, out double density));
            Assert.Equal(expected, density, 6);
        }
    }
}
