/*
 * Two window tests of body groups: one runs the create-group command through a subclass that
 * exposes its protected execute method and checks where the new group lands, and the other checks
 * that two add-to-group capsules get different command names.
 */
using System.Drawing;
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Groups: a new group goes under the selected group, and the add-to-group sub-menu has one
    /// command for each group.
    /// </summary>
    [Collection("WinForms")]
    public class BodyGroupTests : SimulatedDocument.WindowTests
    {
        private class CreateGroup : CreateGroupCapsule
        {
            /// <summary>
            /// Exposes the protected OnExecute; the test passes no command, no context and an empty
            /// rectangle.
            /// </summary>
            public void Run() => OnExecute(null, null, Rectangle.Empty);
        }

        [Fact]
        public void NewGroupGoesUnderTheSelectedGroup()
        {
            Document document = SimulatedDocument.Create(1);
            BodyGroupWrapper parent = BodyGroupWrapper.Create(document.MainPart);
            // Selecting the parent first is what makes the command nest the new group under it.
            Window.ActiveWindow.ActiveContext.SingleSelection = parent.Subject;

            new CreateGroup().Run();

            DynamicsObjects dos = document.LoadDynamicsObjects();
            BodyGroupWrapper created = dos.BodyGroups.Single(g => g.Subject != parent.Subject);
            Assert.Equal(new[] { created.Subject }, dos.GetBufferedBodyGroupWrapper(parent.Subject).GetGroups().Select(g => g.Subject).ToArray());
        }

        [Fact]
        public void EveryPooledGroupItemHasItsOwnCommand()
        {
            var first = new AddToGroupItemCapsule();
            var second = new AddToGroupItemCapsule();
            first.Initialize();
            second.Initialize();

            Assert.NotEqual(first.Command.Name, second.Command.Name);
        }
    }
}
