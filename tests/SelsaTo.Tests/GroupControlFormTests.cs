/*
 * Checks that the group editor writes collision-group membership back to the document. The test
 * wraps a box body as geometry and creates one group in a fresh group manager. It then opens the
 * form on that geometry's subject and checks the group's entry in the list. Reading the geometry
 * again afterwards must show it in the group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Wrappers.V1;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Checking a collision group in the group editor puts the edited geometry in that group.
    /// </summary>
    [Collection("WinForms")]
    public class GroupControlFormTests
    {
        [Fact]
        public void CheckingAGroupAddsItToTheGeometry()
        {
            Document document = Document.Create();
            DesignBody body = DesignBody.Create(document.MainPart, "Wheel", Body.CreateBox(Frame.World, 1, 1, 1));
            GeometryGroupManagerWrapper groupManager = GeometryGroupManagerWrapper.Create(document.MainPart);
            GroupWrapper wheels;
            // AddGroup reports success and hands back the new group's wrapper, which the final
            // assertion asks the geometry about.
            Assert.True(groupManager.AddGroup("Wheels", out wheels));
            GeometryWrapper geometry = new GeometryWrapper(document.MainPart, body.ToDesignBodyMesh());

            using (GroupControlForm form = new GroupControlForm(groupManager, new List<ICustomObject> { geometry.Subject }))
            {
                form.Show();
                // The form may hold several checked lists; the one whose items are GroupWrapper
                // entries is the group list, and Single fails the test if there are none or more
                // than one.
                CheckedListBox groups = WinFormsCollection.AllControls(form).OfType<CheckedListBox>().Single(list => list.Items.OfType<GroupWrapper>().Any());
                Assert.Equal(CheckState.Unchecked, groups.GetItemCheckState(0));

                // SetItemChecked raises the list's ItemCheck event, the same path a user's click
                // on the box takes.
                groups.SetItemChecked(0, true);

                // The wrapper is read again, as the form stored the groups in the document.
                Assert.True(DynamicsCustomWrapper<GeometryWrapper>.TryGetWrapper(geometry.Subject).HasCollisionGroup(wheels));
            }
        }
    }
}
