// Stand-in for the TreeListView of the WPF timeline library Org.Dna.Aurora.UIFramework.Wpf.Timeline:
// the tree shown beside the timeline. The members the add-in uses are those of the WPF TreeView.
using System.Windows.Controls;

namespace Org.Dna.Aurora.UIFramework.Wpf.Timeline.TreeListViewControl
{
    /// <summary>
    /// A tree of the rows shown in a timeline.
    /// </summary>
    public class TreeListView : TreeView
    {
    }
}
