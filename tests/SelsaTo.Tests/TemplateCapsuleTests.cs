/*
 * Puts one box in a new document, selects it in a test window and runs the add-to-template capsule
 * twice. It then checks that exactly one template holds the box, runs the remove capsule and
 * checks that the box is in no template.
 */
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The selected rigid body becomes a particle template once; removing it from its template
    /// leaves it in no template.
    /// </summary>
    [Collection("WinForms")]
    public class TemplateCapsuleTests
    {
        [Fact]
        public void SelectedBodyIsAddedToANewTemplateOnceAndRemovedAgain()
        {
            Document document = Document.Create();
            RigidBodyWrapper rock = SimulatedDocument.AddBoxes(document, 1)[0];
            var add = new AddToTemplateCapsule();
            var remove = new RemoveFromTemplateCapsule();
            add.Initialize();
            remove.Initialize();
            using (var window = new TestWindow(document))
            {
                window.Window.ActiveContext.Selection = new IDocObject[] { rock.Subject };
                CapsuleGate.Execute(add);
                // The second run must not make a second template: Single below throws unless there
                // is exactly one.
                CapsuleGate.Execute(add);

                TemplateWrapper template = StructureUtils.LoadDynamicsObjects(document).Templates.Single();
                Assert.Equal(rock.Subject, template.RigidBodyWrapper.Subject);

                CapsuleGate.Execute(remove);
                // The objects are loaded again, so the check sees the document as it is after the
                // removal rather than the earlier snapshot.
                Assert.False(StructureUtils.RigidBodyIsInTemplate(rock, StructureUtils.LoadDynamicsObjects(document)));
            }
        }
    }
}
