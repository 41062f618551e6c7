using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// An ordered set of tree nodes: a node is held at most once. The owning tree view is told of
    /// every change, so it can repaint and report selection changes.
    /// </summary>
    public class NodesCollection : Collection<TreeNode>
    {
        /// <summary>
        /// Raised after every change of the collection.
        /// </summary>
        internal event EventHandler Changed;

        protected override void InsertItem(int index, TreeNode item)
        {
            if (item == null || Contains(item))
            {
                return;
            }
            base.InsertItem(index, item);
            OnChanged();
        }

        protected override void SetItem(int index, TreeNode item)
        {
            base.SetItem(index, item);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged();
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
