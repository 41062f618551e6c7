/*
 * Builds a document with two box bodies, binds one Excel variable to each, deletes a body, then
 * changes a variable and reloads the Excel wrapper from the document to see which variables were
 * kept. The two tests differ in order: the first deletes and then edits an existing variable, the
 * second deletes and then creates a new one.
 */
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The Excel link keeps its variables (one sheet column each) in the document's Excel wrapper;
    /// every change to a variable validates the list against the live simulation objects.
    /// </summary>
    public class ExcelWrapperTests
    {
        [Fact]
        public void EditingAVariableDropsTheVariablesOfDeletedBodies()
        {
            Document document = Document.Create();
            RigidBodyWrapper[] bodies = SimulatedDocument.AddBoxes(document, 2);
            ExcelWrapper excel = ExcelWrapper.Create(document.MainPart);
            IExcelVariable speed = excel.CreateExcelVariable("Speed (x)", "RigidBody.velocity.x", bodies[0].Subject);
            excel.CreateExcelVariable("Height", "RigidBody.position.z", bodies[1].Subject);
            speed.Direction = ExcelWrapper.Direction.FROM_DOCUMENT;

            bodies[1].Subject.Delete();
            // This edit comes after the deletion, so the Height variable bound to the deleted
            // second body is gone from the stored list.
            speed.ValueType = ExcelWrapper.ValueType.REAL;

            IExcelVariable stored = StructureUtils.LoadDynamicsObjects(document).Excel.Variables.Single();
            Assert.Equal("Speed (x)", stored.Name);
            // The unique ID is the name without its space and parentheses: "Speed (x)" gives
            // "Speedx".
            Assert.Equal("Speedx", stored.GetUniqueID());
            Assert.Equal(ExcelWrapper.Direction.FROM_DOCUMENT, stored.Direction);
            Assert.Equal(ExcelWrapper.ValueType.REAL, stored.ValueType);
            Assert.True(stored.IsCompleteAndValid());
        }

        [Fact]
        public void AVariableAddedAfterABodyIsDeletedKeepsItsOwnEntry()
        {
            Document document = Document.Create();
            RigidBodyWrapper[] bodies = SimulatedDocument.AddBoxes(document, 2);
            ExcelWrapper excel = ExcelWrapper.Create(document.MainPart);
            excel.CreateExcelVariable("Height", "RigidBody.position.z", bodies[0].Subject);
            bodies[0].Subject.Delete();

            // The Height variable's body is already deleted, so after this change only the new
            // Speed variable is stored.
            IExcelVariable speed = excel.CreateExcelVariable("Speed (x)", "RigidBody.velocity.x", bodies[1].Subject);
            speed.Direction = ExcelWrapper.Direction.FROM_DOCUMENT;

            IExcelVariable stored = StructureUtils.LoadDynamicsObjects(document).Excel.Variables.Single();
            Assert.Equal("Speed (x)", stored.Name);
            Assert.Equal(ExcelWrapper.Direction.FROM_DOCUMENT, stored.Direction);
        }
    }
}
