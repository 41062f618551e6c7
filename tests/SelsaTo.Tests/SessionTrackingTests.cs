using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The add-in answers from a snapshot of the document's dynamics objects. On every session
    /// change and undo/redo it buffers the document again (false, then true), so that what the
    /// change brought into the document is seen by the selection, tree and controller.
    /// </summary>
    public class SessionTrackingTests
    {
        [Fact]
        public void RebufferingOnASessionChangeSeesTheNewGroup()
        {
            Document document = Document.Create();
            StructureUtils.BufferDynamicsObjects(document, true);
            BodyGroupWrapper.Create(document.MainPart);
            Assert.Empty(document.LoadDynamicsObjects().BodyGroups);

            StructureUtils.BufferDynamicsObjects(document, false);
            StructureUtils.BufferDynamicsObjects(document, true);

            Assert.Single(document.LoadDynamicsObjects().BodyGroups);
            StructureUtils.BufferDynamicsObjects(document, false);
        }
    }
}
