/*
 * Builds an emitter on a box mesh and adds three sequence steps at times 1, 2 and 3. It sets a
 * value on the third step, then removes the first and third by the indices AddOperation returned.
 * The emitter is read back through a fresh LoadDynamicsObjects, so the asserts see what was
 * stored.
 */
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Steps of the sequence editor are kept by the object they change: each step has an
    /// attribute, a time and a value, and deleting several selected steps removes exactly those.
    /// </summary>
    public class SequenceOperationsTests
    {
        [Fact]
        public void DeletingSelectedStepsKeepsTheOthersWithTheirTimesAndValues()
        {
            Document document = Document.Create();
            DesignBody.Create(document.MainPart, "Nozzle", Body.CreateBox(Frame.World, 1, 1, 1));
            EmitterWrapper emitter = EmitterWrapper.Create(document.MainPart, document.MainPart.BodyMeshes().Single());
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(document);
            int first = emitter.AddOperation(dos, EmitterWrapper.SequenceAttributes.RATE_MASSFLOW, 1.0);
            int second = emitter.AddOperation(dos, EmitterWrapper.SequenceAttributes.GENERAL_ENABLED, 2.0);
            int third = emitter.AddOperation(dos, EmitterWrapper.SequenceAttributes.RATE_MASSFLOW, 3.0);
            emitter.SetOperationValue(dos, third, 7.5);

            // The indices are passed out of order, third before first, and exactly those two steps
            // must go.
            emitter.RemoveOperations(dos, new List<int> { third, first });

            EmitterWrapper stored = StructureUtils.LoadDynamicsObjects(document).GetBufferedEmitter(emitter.Subject);
            ConstraintWrapper.Operation kept = stored.GetOperations().Single();
            Assert.Equal(EmitterWrapper.SequenceAttributes.GENERAL_ENABLED, kept.Attribute);
            Assert.Equal(2.0, kept.Time);
            // The enabled step never had a value set, so TRUE is the value it was added with.
            Assert.Equal(ConstraintWrapper.BoolAttribute.TRUE, kept.Value);
            Assert.Empty(stored.GetOperations(EmitterWrapper.SequenceAttributes.RATE_MASSFLOW));
        }
    }
}
