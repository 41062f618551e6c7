using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The initial velocity of a rigid body is edited in the property grid: an axis component is
    /// typed in the document's speed unit, and the magnitude scales the axis it has.
    /// </summary>
    [Collection("WinForms")]
    public class RigidBodyPropertiesTests : SimulatedDocument.WindowTests
    {
        private class VelocityY : RigidBodyPropertyInitialVelocityY
        {
            public bool Set(RigidBodyWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        private class VelocityMagnitude : RigidBodyPropertyInitialVelocityMagnitude
        {
            public bool Set(RigidBodyWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        [Fact]
        public void TypedVelocityComponentAndMagnitudeSetTheInitialVelocity()
        {
            Document document = SimulatedDocument.Create(1);
            RigidBodyWrapper rigidBody = document.LoadDynamicsObjects().RigidBodies.Single();

            Assert.True(new VelocityY().Set(rigidBody, "4000 mm/s"));
            Assert.True(new VelocityMagnitude().Set(rigidBody, "8000 mm/s"));

            RigidBodyWrapper stored = document.LoadDynamicsObjects().RigidBodies.Single();
            Assert.Equal(new[] { 0.0, 8.0, 0.0 }, stored.InitialVelocityAxis);
        }
    }
}
