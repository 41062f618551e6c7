/*
 * Checks the journal editor's toggle: each call to LaunchOrCloseActiveJournalEditor with a new
 * JournalManager flips IsOpen, so two calls leave it closed again.
 */
using System.Drawing;
using SelsaTo.Extensibility;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The journal viewer button opens the viewer and closes it again.
    /// </summary>
    [Collection("WinForms")]
    public class JournalEditorTests
    {
        [Fact]
        public void LaunchOpensTheViewerAndASecondLaunchClosesIt()
        {
            JournalManager manager = new JournalManager();
            // The viewer must start closed, or the first call would close it instead of opening
            // it.
            Assert.False(JournalEditor.IsOpen());

            JournalEditor.LaunchOrCloseActiveJournalEditor(manager, new Point(10, 10));
            Assert.True(JournalEditor.IsOpen());

            JournalEditor.LaunchOrCloseActiveJournalEditor(manager, new Point(10, 10));
            Assert.False(JournalEditor.IsOpen());
        }
    }
}
