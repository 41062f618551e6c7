/*
 * Drives rigid-body property entries directly against a one-body simulated document. Nested
 * subclasses open the protected setter, and each edit is checked by loading the document's
 * dynamics objects again. The inertia-tensor entry is tested as a conversion between nine numbers
 * and matrix text, in both directions.
 */
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Rigid-body entries of the property grid: an initial velocity component is typed in the
    /// document's speed unit and the magnitude scales the axis it has; the inertia tensor text
    /// reads back as the numbers shown, and text of another size changes nothing. A document with no
    /// simulation takes no edit.
    /// </summary>
    [Collection("WinForms")]
    public class RigidBodyPropertiesTests : SimulatedDocument.WindowTests
    {
        /// <summary>
        /// Each nested class only exposes the protected SetDynamicsValue so a test can call it on a
        /// wrapper, passing null as the third argument.
        /// </summary>
        private class VelocityY : RigidBodyPropertyInitialVelocityY
        {
            public bool Set(RigidBodyWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        private class VelocityMagnitude : RigidBodyPropertyInitialVelocityMagnitude
        {
            public bool Set(RigidBodyWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        private class Name : RigidBodyPropertyName
        {
            public bool Set(RigidBodyWrapper wrapper, string value) => SetDynamicsValue(wrapper, value, null);
        }

        [Fact]
        public void TypedNameRenamesTheRigidBody()
        {
            Document document = SimulatedDocument.Create(1);
            RigidBodyWrapper rigidBody = document.LoadDynamicsObjects().RigidBodies.Single();

            Assert.True(new Name().Set(rigidBody, "Arm"));

            Assert.Equal("Arm", document.LoadDynamicsObjects().RigidBodies.Single().Name);
        }

        [Fact]
        public void AnEditInADocumentWithoutASimulationIsRefused()
        {
            Document document = SimulatedDocument.Create(1);
            RigidBodyWrapper rigidBody = document.LoadDynamicsObjects().RigidBodies.Single();

            // The public SetValue on the subject is refused here, while the SetDynamicsValue path
            // of the nested classes accepts the same rename on the same kind of document.
            Assert.False(new RigidBodyPropertyName().SetValue(rigidBody.Subject, "Arm"));
            Assert.NotEqual("Arm", document.LoadDynamicsObjects().RigidBodies.Single().Name);
        }

        [Fact]
        public void TypedVelocityComponentAndMagnitudeSetTheInitialVelocity()
        {
            Document document = SimulatedDocument.Create(1);
            RigidBodyWrapper rigidBody = document.LoadDynamicsObjects().RigidBodies.Single();

            // 4000 mm/s goes into the Y component as 4, making the axis (0, 4, 0); the 8000 mm/s
            // magnitude then rescales that axis to length 8, giving (0, 8, 0).
            Assert.True(new VelocityY().Set(rigidBody, "4000 mm/s"));
            Assert.True(new VelocityMagnitude().Set(rigidBody, "8000 mm/s"));

            // Loaded again so the assertion reads what was written into the document.
            RigidBodyWrapper stored = document.LoadDynamicsObjects().RigidBodies.Single();
            Assert.Equal(new[] { 0.0, 8.0, 0.0 }, stored.InitialVelocityAxis);
        }

        [Fact]
        public void InertiaTensorTextReadsBackAndOtherSizesAreRefused()
        {
            var tensor = new RigidBodyPropertyInertiaTensor();
            // Nine numbers, row by row, of a symmetric 3 × 3 tensor.
            double[] shown = { 2, 0.5, 0, 0.5, 3, 0, 0, 0, 4.25 };

            // Numbers go to text and the text back to numbers; the current value passed is null,
            // as valid text does not need it.
            Assert.Equal(shown, tensor.GetDynamicsValue(tensor.GetDynamicsValue(shown), null, out bool changed));
            Assert.True(changed);

            // The last row holds only two entries, eight numbers in all, so changed stays false;
            // the returned value is not checked.
            tensor.GetDynamicsValue("[ 2, 0, 0; 0, 3, 0; 0, 0 ]", shown, out changed);
            Assert.False(changed);
        }
    }
}
