/*
 * Checks that setting a rigid body's motion control to the static name is stored and that its
 * initial velocity then reads null. Two private subclasses make the protected get and set of the
 * property-grid properties callable on a wrapper. The wrapper is loaded again from the document
 * after the set, so the asserts read what was stored rather than the object that was changed.
 */
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The motion control of a rigid body is chosen by its name in the property grid; a static
    /// body shows no initial velocity.
    /// </summary>
    [Collection("WinForms")]
    public class MotionControlTests : SimulatedDocument.WindowTests
    {
        private class MotionControl : RigidBodyPropertyMotionControl
        {
            public bool Set(RigidBodyWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        private class VelocityMagnitude : RigidBodyPropertyInitialVelocityMagnitude
        {
            public string Get(RigidBodyWrapper wrapper) => GetDynamicsValue(wrapper, null);
        }

        [Fact]
        public void StaticBodyTakesItsMotionControlAndHidesItsVelocity()
        {
            Document document = SimulatedDocument.Create(1);
            RigidBodyWrapper rigidBody = document.LoadDynamicsObjects().RigidBodies.Single();
            Assert.NotNull(new VelocityMagnitude().Get(rigidBody));

            // The motion control is set by the resource's display name, and the set reports true
            // when it is taken.
            Assert.True(new MotionControl().Set(rigidBody, Properties.Resources.StaticType));

            RigidBodyWrapper stored = document.LoadDynamicsObjects().RigidBodies.Single();
            Assert.Equal(RigidBodyWrapper.MOTIONCONTROL_STATIC, stored.MotionControl);
            Assert.Null(new VelocityMagnitude().Get(stored));
        }
    }
}
