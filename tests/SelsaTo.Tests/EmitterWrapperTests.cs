using SelsaTo.Wrappers.V1;
using Xunit;

namespace SelsaTo.Tests
{
    public class EmitterWrapperTests
    {
        [Fact]
        public void EnableStepOfTheSequenceReadsAsOnOrOff()
        {
            // The sequence editor labels an emitter's enable step with its on/off state.
            Assert.Equal(true.ToString(), EmitterWrapper.StringFromValue(ConstraintWrapper.BoolAttribute.TRUE, EmitterWrapper.SequenceAttributes.GENERAL_ENABLED, false, null));
            Assert.Equal(false.ToString(), EmitterWrapper.StringFromValue(ConstraintWrapper.BoolAttribute.FALSE, EmitterWrapper.SequenceAttributes.GENERAL_ENABLED, false, null));
        }
    }
}
