/*
 * Builds a document with two box components, an FMI object, a Python script and serialization
 * version marks. It then clears the simulation data and checks that no custom objects, dynamics
 * objects or version attribute remain, while both components and their meshes do.
 */
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Clearing the simulation data takes every simulation object and the add-in's version marks
    /// out of the document and leaves the design itself alone.
    /// </summary>
    public class ClearSimulationDataTests
    {
        [Fact]
        public void ClearingRemovesTheSimulationObjectsAndVersionMarksButKeepsTheDesign()
        {
            Document document = Document.Create();
            SimulatedDocument.AddBoxes(document, 2);
            FMIWrapper.Create(document.MainPart);
            PythonScriptWrapper.Create(document.MainPart, false);
            // Writes the version attribute, so the removal below has a mark to take out.
            VersionUtils.UpdateSerializationVersionsFromDocument(document);

            document.ClearDynamicsObjectsFromDocument();
            VersionUtils.RemoveOldSerializationVersionsFromDocument(document, false);

            Assert.Empty(document.MainPart.GetDescendants<ICustomObject>().Where(c => !c.IsDeleted));
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(document);
            Assert.Empty(dos.RigidBodies);
            Assert.Empty(dos.PythonScripts);
            Assert.Null(dos.FMI);
            Assert.False(document.MainPart.TryGetTextAttribute(VersionUtils.DYNAMICS_ADDIN_SERIALIZATION_KEY, out string _));
            // Two boxes were added, so two components and two body meshes in total show the design
            // survived.
            Assert.Equal(2, document.MainPart.Components.Count);
            Assert.Equal(2, document.MainPart.Components.Sum(c => c.Content.BodyMeshes().Count));
        }
    }
}
