/*
 * Drives the multiple-selection tree through its protected mouse and drag handlers without real
 * input, and counts how often SelectionsChanged is raised. One test walks a sequence. A left click
 * picks one node, and adding to SelectedNodes directly extends the selection and raises the event.
 * A right click on a selected node keeps the whole selection, and a drag hands that selection on
 * as the dragged item. A left click on another node then replaces it.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The simulation structure tree selects with clicks, keeps a multiple selection for the
    /// context menu and drags the whole selection.
    /// </summary>
    [Collection("WinForms")]
    public class MultipleSelectionTreeViewTests
    {
        private class ClickableTree : MultipleSelectionTreeView
        {
            public void Click(TreeNode node, MouseButtons button)
            {
                // Two pixels inside the node's bounds, so the point lands on the node rather than
                // on its edge.
                Point point = new Point(node.Bounds.X + 2, node.Bounds.Y + 2);
                OnMouseDown(new MouseEventArgs(button, 1, point.X, point.Y, 0));
                OnMouseUp(new MouseEventArgs(button, 1, point.X, point.Y, 0));
            }

            public object Drag(TreeNode node)
            {
                object dragged = null;
                // Captures the Item of the raised ItemDrag event, which can differ from the node
                // passed in.
                ItemDrag += (sender, e) => dragged = e.Item;
                OnItemDrag(new ItemDragEventArgs(MouseButtons.Left, node));
                return dragged;
            }
        }

        [Fact]
        public void ClickSelectsOneNodeAndRightClickKeepsTheSelectionThatIsDragged()
        {
            using (Form form = new Form())
            {
                ClickableTree tree = new ClickableTree { Dock = DockStyle.Fill };
                form.Controls.Add(tree);
                TreeNode a = tree.Nodes.Add("a");
                TreeNode b = tree.Nodes.Add("b");
                TreeNode c = tree.Nodes.Add("c");
                form.Show();
                int changes = 0;
                tree.SelectionsChanged += (sender, e) => changes++;

                tree.Click(a, MouseButtons.Left);
                Assert.Equal(new[] { a }, tree.SelectedNodes.ToArray());
                Assert.Equal(1, changes);

                // The window selection is mirrored into the tree through the collection.
                tree.SelectedNodes.Add(b);
                Assert.Equal(2, changes);

                tree.Click(b, MouseButtons.Right);
                Assert.Equal(new[] { a, b }, tree.SelectedNodes.ToArray());

                NodesCollection dragged = Assert.IsType<NodesCollection>(tree.Drag(b));
                Assert.Equal(new[] { a, b }, dragged.ToArray());

                tree.Click(c, MouseButtons.Left);
                Assert.Equal(new[] { c }, tree.SelectedNodes.ToArray());
            }
        }
    }
}
