using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// A tree view in which several nodes can be selected: a click selects one node, Ctrl+click
    /// adds or removes a node and Shift+click selects the visible nodes between the last clicked
    /// node and the clicked one. Dragging drags the whole selection as a NodesCollection. The
    /// owner draws the nodes with the selection and preselection colours.
    /// </summary>
    public class MultipleSelectionTreeView : TreeView
    {
        private readonly NodesCollection m_selectedNodes = new NodesCollection();
        private readonly NodesCollection m_preSelected1Nodes = new NodesCollection();
        private readonly NodesCollection m_preSelected2Nodes = new NodesCollection();

        /// <summary>
        /// The node that Shift+click ranges start from.
        /// </summary>
        private TreeNode m_anchorNode;

        /// <summary>
        /// A plain click on a node of a multiple selection selects that node alone only when the
        /// mouse is released without dragging, so the whole selection can be dragged.
        /// </summary>
        private TreeNode m_pendingSingleNode;

        /// <summary>
        /// Set while a click changes the selection in several steps, so SelectionsChanged is
        /// raised once.
        /// </summary>
        private bool m_changingSelection;

        public MultipleSelectionTreeView()
        {
            m_selectedNodes.Changed += SelectedNodes_Changed;
            m_preSelected1Nodes.Changed += (sender, e) => Invalidate();
            m_preSelected2Nodes.Changed += (sender, e) => Invalidate();
        }

        /// <summary>
        /// Raised whenever the set of selected nodes changes.
        /// </summary>
        public event EventHandler SelectionsChanged;

        /// <summary>
        /// The selected nodes. Changing the collection changes the selection.
        /// </summary>
        public NodesCollection SelectedNodes
        {
            get { return m_selectedNodes; }
        }

        /// <summary>
        /// Nodes shown as preselected (hovered in the tree or the window).
        /// </summary>
        public NodesCollection PreSelected1Nodes
        {
            get { return m_preSelected1Nodes; }
        }

        /// <summary>
        /// Nodes shown as secondarily preselected.
        /// </summary>
        public NodesCollection PreSelected2Nodes
        {
            get { return m_preSelected2Nodes; }
        }

        /// <summary>
        /// Which nodes Ctrl and Shift may add to the selection.
        /// </summary>
        public TreeViewSelectionMode SelectionMode { get; set; } = TreeViewSelectionMode.MultiSelect;

        /// <summary>Background of selected nodes.</summary>
        public Color SelectionBackColor { get; set; } = SystemColors.Highlight;

        /// <summary>Background of selected nodes that are also preselected.</summary>
        public Color PreSelection1BackColor { get; set; } = SystemColors.Highlight;

        /// <summary>Background of preselected nodes.</summary>
        public Color PreSelection2BackColor { get; set; } = SystemColors.ControlLight;

        /// <summary>Background of nodes selected in both the tree and the window.</summary>
        public Color DoubleSelectionBackColor { get; set; } = SystemColors.Highlight;

        private void SelectedNodes_Changed(object sender, EventArgs e)
        {
            Invalidate();
            if (!m_changingSelection)
            {
                SelectionsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_pendingSingleNode = null;
            TreeViewHitTestInfo hit = HitTest(e.Location);
            TreeNode node = hit.Node;
            // Clicks on the check box or the expand button leave the selection as it is, so a
            // check applies to every selected node.
            if (node != null && hit.Location != TreeViewHitTestLocations.StateImage && hit.Location != TreeViewHitTestLocations.PlusMinus)
            {
                if (e.Button == MouseButtons.Left)
                {
                    ClickNode(node, ModifierKeys);
                }
                else if (e.Button == MouseButtons.Right && !m_selectedNodes.Contains(node))
                {
                    // A right-click inside the selection keeps it for the context menu.
                    ClickNode(node, Keys.None);
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_pendingSingleNode != null)
            {
                SelectOnly(m_pendingSingleNode);
                m_pendingSingleNode = null;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// The drag carries a copy of the selected nodes, so the drop handler may change the
        /// selection; a node dragged from outside the selection is selected first.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            m_pendingSingleNode = null;
            TreeNode node = e.Item as TreeNode;
            if (node != null && !m_selectedNodes.Contains(node))
            {
                SelectOnly(node);
            }
            var dragged = new NodesCollection();
            foreach (TreeNode selectedNode in m_selectedNodes)
            {
                dragged.Add(selectedNode);
            }
            base.OnItemDrag(new ItemDragEventArgs(e.Button, dragged));
        }

        /// <summary>
        /// Moving the focus with the keyboard selects the focused node alone.
        /// </summary>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.ByKeyboard && e.Node != null)
            {
                SelectOnly(e.Node);
            }
            base.OnAfterSelect(e);
        }

        private void ClickNode(TreeNode node, Keys modifiers)
        {
            bool control = (modifiers & Keys.Control) == Keys.Control;
            bool shift = (modifiers & Keys.Shift) == Keys.Shift;
            bool allowed = SelectionMode == TreeViewSelectionMode.MultiSelect || m_selectedNodes.Count == 0 || m_selectedNodes[0].Level == node.Level;

            if (shift && m_anchorNode != null && m_anchorNode.TreeView == this && allowed)
            {
                ChangeSelection(() =>
                {
                    if (!control)
                    {
                        m_selectedNodes.Clear();
                    }
                    foreach (TreeNode rangeNode in GetVisibleRange(m_anchorNode, node))
                    {
                        if (SelectionMode == TreeViewSelectionMode.MultiSelect || rangeNode.Level == node.Level)
                        {
                            m_selectedNodes.Add(rangeNode);
                        }
                    }
                });
            }
            else if (control && allowed)
            {
                if (m_selectedNodes.Contains(node))
                {
                    m_selectedNodes.Remove(node);
                }
                else
                {
                    m_selectedNodes.Add(node);
                }
                m_anchorNode = node;
            }
            else if (m_selectedNodes.Count > 1 && m_selectedNodes.Contains(node) && !control && !shift)
            {
                m_pendingSingleNode = node;
                m_anchorNode = node;
            }
            else
            {
                SelectOnly(node);
            }
        }

        private void SelectOnly(TreeNode node)
        {
            m_anchorNode = node;
            if (m_selectedNodes.Count == 1 && m_selectedNodes[0] == node)
            {
                return;
            }
            ChangeSelection(() =>
            {
                m_selectedNodes.Clear();
                m_selectedNodes.Add(node);
            });
        }

        private void ChangeSelection(Action change)
        {
            m_changingSelection = true;
            try
            {
                change();
            }
            finally
            {
                m_changingSelection = false;
            }
            Invalidate();
            SelectionsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The visible nodes from one node to the other, both included, in display order.
        /// </summary>
        private static List<TreeNode> GetVisibleRange(TreeNode from, TreeNode to)
        {
            var range = new List<TreeNode>();
            for (TreeNode node = from; node != null; node = node.NextVisibleNode)
            {
                range.Add(node);
                if (node == to)
                {
                    return range;
                }
            }
            range.Clear();
            for (TreeNode node = from; node != null; node = node.PrevVisibleNode)
            {
                range.Insert(0, node);
                if (node == to)
                {
                    return range;
                }
            }
            return new List<TreeNode> { to };
        }
    }
}
