namespace SelsaTo
{
    /// <summary>
    /// Which nodes a MultipleSelectionTreeView lets the user select together with Ctrl or Shift.
    /// </summary>
    public enum TreeViewSelectionMode
    {
        /// <summary>Any nodes can be selected together.</summary>
        MultiSelect,

        /// <summary>Only nodes on the level of the first selected node can be added.</summary>
        MultiSelectSameLevel
    }
}
