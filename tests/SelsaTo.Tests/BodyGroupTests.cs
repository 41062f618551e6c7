using System.Drawing;
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Creating a group: a new group goes under the selected group, or under the group that
    /// holds every selected rigid body, and at the top level otherwise.
    /// </summary>
    [Collection("WinForms")]
    public class BodyGroupTests : SimulatedDocument.WindowTests
    {
        private class CreateGroup : CreateGroupCapsule
        {
            public void Run() => OnExecute(null, null, Rectangle.Empty);
        }

        [Fact]
        public void NewGroupGoesUnderTheSelectedGroup()
        {
            Document document = SimulatedDocument.Create(1);
            BodyGroupWrapper parent = BodyGroupWrapper.Create(document.MainPart);
            Window.ActiveWindow.ActiveContext.SingleSelection = parent.Subject;

            new CreateGroup().Run();

            DynamicsObjects dos = document.LoadDynamicsObjects();
            BodyGroupWrapper created = dos.BodyGroups.Single(g => g.Subject != parent.Subject);
            Assert.Equal(new[] { created.Subject }, dos.GetBufferedBodyGroupWrapper(parent.Subject).GetGroups().Select(g => g.Subject).ToArray());
        }
    }
}
