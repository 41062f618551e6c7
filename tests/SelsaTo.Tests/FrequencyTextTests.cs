using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The ribbon's frequency box reads its text as a time step in the document's time units, where
    /// a bare number means hertz, and stores the reciprocal as the simulation frequency.
    /// </summary>
    public class FrequencyTextTests
    {
        [Theory]
        [InlineData("60", true, 1.0 / 60)]
        [InlineData("50 Hz", true, 0.02)]
        [InlineData("10 ms", true, 0.01)]
        [InlineData("0 Hz", false, 0)]
        [InlineData("fast", false, 0)]
        public void FrequencyBoxReadsATimeStep(string text, bool accepted, double timeStep)
        {
            Document document = Document.Create();

            bool parsed = UnitHelper.TryParse(text, new TimeMeasurementUnit(document.Units, true), out double step, Interval.TimeStepInterval);

            Assert.Equal(accepted, parsed);
            if (accepted)
            {
                Assert.Equal(timeStep, step, 12);
            }
        }
    }
}
