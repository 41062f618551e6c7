using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A sensor's execution order in the property panel is the inverse of its stored priority;
    /// orders outside 0..100 are refused. A journal path already relative, or of an unsaved
    /// document, is stored as it is.
    /// </summary>
    [Collection("WinForms")]
    public class SensorPropertiesTests
    {
        [Fact]
        public void ExecutionOrderIsStoredAsInvertedPriorityWithinRange()
        {
            Document document = Document.Create();
            Component component = SimulatedDocument.AddComponent(document, "Block", Body.CreateBox(Frame.World, 1, 1, 1));
            ICustomObject sensor = SensorWrapper.Create(document.MainPart, component.Content.BodyMeshes().Single()).Subject;
            var order = new SensorProperties.SensorExecutionOrderProperty();

            Assert.True(order.SetValue(sensor, "30"));
            Assert.Equal(70, SensorWrapper.GetWrapper(sensor).SensorPriority);
            Assert.Equal("30", order.GetValue(sensor));

            Assert.False(order.SetValue(sensor, "101"));
            Assert.Equal("30", order.GetValue(sensor));
        }

        [Fact]
        public void AJournalPathThatCannotBeMadeRelativeIsKept()
        {
            string journal = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "x.agxJournal");

            Assert.Equal("j/x.agxJournal", SensorProperties.MakeRelativePath("j/x.agxJournal", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rig.scdoc")));
            Assert.Equal(journal, SensorProperties.MakeRelativePath(journal, ""));
        }
    }
}
