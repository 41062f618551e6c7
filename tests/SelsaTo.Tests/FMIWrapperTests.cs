/*
 * One test binds a variable to each of two boxes, deletes a box, calls DynamicsObjectRemoved and
 * reloads the wrapper from the document. The other binds one output variable, generates the
 * bindings file at a temporary path and reads it back with LINQ to XML. The temporary file is
 * deleted in finally whether or not generation succeeded.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// FMI variables bind model quantities of simulation objects; the FMU export writes them to
    /// bindings.xml for the exporter.
    /// </summary>
    public class FMIWrapperTests
    {
        [Fact]
        public void VariablesOfADeletedBodyAreDroppedFromTheDocument()
        {
            Document document = Document.Create();
            RigidBodyWrapper[] bodies = SimulatedDocument.AddBoxes(document, 2);
            FMIWrapper fmi = FMIWrapper.Create(document.MainPart);
            fmi.CreateFMIVariable("speed", "velocity.x", FMIWrapper.Causality.INPUT, FMIWrapper.Variability.CONTINUOUS, "", bodies[0].Subject);
            fmi.CreateFMIVariable("height", "position.z", FMIWrapper.Causality.OUTPUT, FMIWrapper.Variability.CONTINUOUS, "", bodies[1].Subject);

            bodies[1].Subject.Delete();
            // Called after the deletion so the wrapper drops the variable bound to the deleted
            // body before the document is reloaded.
            fmi.DynamicsObjectRemoved();

            FMIWrapper stored = StructureUtils.LoadDynamicsObjects(document).FMI;
            IFMIVariable variable = stored.Variables.Single();
            Assert.Equal("speed", variable.Name);
            Assert.Equal("velocity.x", variable.CallString);
            Assert.Equal(bodies[0].Subject, variable.Object);
        }

        [Fact]
        public void BindingsNameTheExportedBodyAndTheMethodOfEachVariable()
        {
            Document document = Document.Create();
            RigidBodyWrapper body = SimulatedDocument.AddBoxes(document, 1)[0];
            FMIWrapper fmi = FMIWrapper.Create(document.MainPart);
            fmi.ModelDescription = "Falling block";
            fmi.CreateFMIVariable("height", "position.z", FMIWrapper.Causality.OUTPUT, FMIWrapper.Variability.CONTINUOUS, "Block height", body.Subject);
            // A random file name under the temp folder keeps repeated runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");

            try
            {
                // GenerateXMLBindings reports success as a bool, so the test stops here before
                // parsing if nothing was written.
                Assert.True(new FMIBindingsGenerator(fmi, null).GenerateXMLBindings(path));

                XElement model = XDocument.Load(path).Root;
                Assert.Equal("Falling block", (string)model.Attribute("description"));
                XElement variable = model.Elements("variable").Single();
                Assert.Equal("height", (string)variable.Attribute("name"));
                Assert.Equal("position.z", (string)variable.Attribute("targetMethod"));
                // Enum values are written in lower case: OUTPUT becomes "output" and CONTINUOUS
                // becomes "continuous".
                Assert.Equal("output", (string)variable.Attribute("causality"));
                Assert.Equal("continuous", (string)variable.Attribute("variability"));
                // The engine body of the exported scene gets the same identifier.
                string bodyUuid = agx.Uuid.generateFromString(PhysicsUtils.GetUuidFromMonikerAndRoot(body.Subject)).str();
                // The expected value is built from the body's moniker and root string by
                // agx.Uuid.generateFromString and compared as text.
                Assert.Equal(bodyUuid, (string)variable.Attribute("targetUuid"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
