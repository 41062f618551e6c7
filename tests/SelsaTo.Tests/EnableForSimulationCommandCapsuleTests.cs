/*
 * Creates a document with two simulated components, selects the first, and runs the disable
 * command and then the enable command against the active window's selection. Each check reloads
 * the dynamics objects from the document, so it sees the stored enable state rather than an
 * earlier copy.
 */
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The context-menu commands enable and disable the selected simulation objects, and show
    /// only while something selected is not in their state yet.
    /// </summary>
    [Collection("WinForms")]
    public class EnableForSimulationCommandCapsuleTests : SimulatedDocument.WindowTests
    {
        [Fact]
        public void DisablingASelectedComponentLeavesTheOthersAndEnablingBringsItBack()
        {
            Document document = SimulatedDocument.Create(2);
            IComponent selected = document.MainPart.Components[0];
            Window.ActiveWindow.ActiveContext.SingleSelection = selected;
            Command disable = SimulatedDocument.Command<DisableForSimulationCapsule>();

            disable.Execute();

            DynamicsObjects dos = document.LoadDynamicsObjects();
            Assert.False(dos.ICompToSubRigidBodies[selected].GetHierarchicalEnable(dos));
            Assert.True(dos.ICompToSubRigidBodies[document.MainPart.Components[1]].GetHierarchicalEnable(dos));
            // Update recomputes visibility; the only selected item is already disabled, so the
            // disable command hides.
            disable.Update();
            Assert.False(disable.IsVisible);

            SimulatedDocument.Command<EnableForSimulationCapsule>().Execute();

            dos = document.LoadDynamicsObjects();
            Assert.True(dos.ICompToSubRigidBodies[selected].GetHierarchicalEnable(dos));
        }
    }
}
