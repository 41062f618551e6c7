/*
 * Builds a tool window that edits collision groups for a list of custom objects, each of which may
 * wrap a geometry or an emitter. The upper list shows every group, with a check state derived from
 * how many objects carry it. The lower list shows group pairs, checked when the two groups
 * collide. Every change runs as a document task through SpaceClaimUtils.ExecuteTask. The add and
 * delete buttons rebuild both lists with FillLists afterwards, and m_filling keeps those rebuilds
 * from writing back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using Panel = System.Windows.Forms.Panel;

namespace SelsaTo
{
    /// <summary>
    /// Edits the collision groups of the selected geometries or emitters: the checked groups are
    /// the groups of every given object. Groups can be created and deleted, and pairs of groups
    /// can be set to collide or not. Only one such form is open at a time.
    /// </summary>
    public class GroupControlForm : Form
    {
        /// <summary>
        /// Callers set this through ActiveGroupControlFormInstance, because the constructor does
        /// not set it; FormClosed clears it.
        /// </summary>
        private static GroupControlForm s_activeGroupControlForm;

        private readonly GeometryGroupManagerWrapper m_groupManager;
        /// <summary>
        /// These are the objects whose groups are edited. An object that is neither a geometry nor
        /// an emitter counts as lacking every group in HasGroup, so it keeps every group from
        /// showing as Checked, and SetGroup skips it.
        /// </summary>
        private readonly IList<ICustomObject> m_wrappers;
        private readonly CheckedListBox m_groupList;
        private readonly TextBox m_newGroupTextBox;
        private readonly CheckedListBox m_pairList;
        private readonly ComboBox m_pairGroup1;
        private readonly ComboBox m_pairGroup2;

        /// <summary>
        /// Set while the lists are filled, so the check events do not write to the document.
        /// </summary>
        private bool m_filling;

        public GroupControlForm(GeometryGroupManagerWrapper groupManager, IList<ICustomObject> wrappers)
        {
            m_groupManager = groupManager;
            m_wrappers = wrappers;

            Text = Resources.CollisionGroupsText;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            Size = new Size(300, 420);

            // With CheckOnClick, one click toggles the box, and each toggle raises ItemCheck,
            // which writes to the document at once.
            m_groupList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            m_groupList.ItemCheck += GroupList_ItemCheck;

            m_newGroupTextBox = new TextBox { Dock = DockStyle.Fill };
            Button addGroupButton = new Button { Image = Resources.test_add, Dock = DockStyle.Right, Width = 26 };
            addGroupButton.Click += AddGroupButton_Click;
            Button deleteGroupButton = new Button { Image = Resources.test_delete, Dock = DockStyle.Right, Width = 26 };
            deleteGroupButton.Click += DeleteGroupButton_Click;
            Panel groupButtons = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            // Docked controls lay out from the last added to the first, so the Fill text box,
            // added first, takes the width the two right-docked buttons leave.
            groupButtons.Controls.Add(m_newGroupTextBox);
            groupButtons.Controls.Add(addGroupButton);
            groupButtons.Controls.Add(deleteGroupButton);

            m_pairList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            m_pairList.ItemCheck += PairList_ItemCheck;
            m_pairGroup1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Left, Width = 110 };
            m_pairGroup2 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Left, Width = 110 };
            Button addPairButton = new Button { Image = Resources.test_add, Dock = DockStyle.Right, Width = 26 };
            addPairButton.Click += AddPairButton_Click;
            Button deletePairButton = new Button { Image = Resources.test_delete, Dock = DockStyle.Right, Width = 26 };
            deletePairButton.Click += DeletePairButton_Click;
            Panel pairButtons = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            // Under the same last-to-first docking, adding group 2 before group 1 places group 1
            // leftmost.
            pairButtons.Controls.Add(m_pairGroup2);
            pairButtons.Controls.Add(m_pairGroup1);
            pairButtons.Controls.Add(addPairButton);
            pairButtons.Controls.Add(deletePairButton);

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(m_groupList);
            split.Panel1.Controls.Add(groupButtons);
            split.Panel2.Controls.Add(m_pairList);
            split.Panel2.Controls.Add(pairButtons);
            Controls.Add(split);

            // The comparison with this keeps an older form that closes late from clearing the
            // record of a newer one.
            FormClosed += (sender, e) =>
            {
                if (s_activeGroupControlForm == this)
                {
                    s_activeGroupControlForm = null;
                }
            };

            // The lists are filled here and then only by the button handlers, so group changes
            // made elsewhere are not shown until one of those buttons is used.
            FillLists();
        }

        /// <summary>
        /// The open form, or null.
        /// </summary>
        public static GroupControlForm ActiveGroupControlFormInstance
        {
            get { return s_activeGroupControlForm; }
            set { s_activeGroupControlForm = value; }
        }

        /// <summary>
        /// True while a form is open.
        /// </summary>
        public static bool HasActiveGroupControlForm
        {
            // A form that is still recorded but already disposed reports false here.
            get { return s_activeGroupControlForm != null && !s_activeGroupControlForm.IsDisposed; }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes the form from any child control, and returning true keeps the key from
            // reaching the focused control.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// A group is checked when every object has it, and shown undetermined when only some
        /// have it.
        /// </summary>
        private void FillLists()
        {
            m_filling = true;
            m_groupList.Items.Clear();
            m_pairGroup1.Items.Clear();
            m_pairGroup2.Items.Clear();
            foreach (GroupWrapper group in m_groupManager.GroupWrappers)
            {
                if (group == null)
                {
                    continue;
                }
                int count = m_wrappers.Count(wrapper => HasGroup(wrapper, group));
                // With three objects, a group carried by none is Unchecked, by all three Checked,
                // and by one or two Indeterminate. With no objects the count is 0, so every group
                // is Unchecked.
                CheckState state = count == 0 ? CheckState.Unchecked : (count == m_wrappers.Count ? CheckState.Checked : CheckState.Indeterminate);
                m_groupList.Items.Add(group, state);
                m_pairGroup1.Items.Add(group);
                m_pairGroup2.Items.Add(group);
            }

            m_pairList.Items.Clear();
            foreach (GroupPairWrapper pair in m_groupManager.GroupPairWrappers)
            {
                // A pair is listed only when both of its groups pass SpaceClaimUtils.IsValid.
                if (pair != null && SpaceClaimUtils.IsValid(pair.Group1) && SpaceClaimUtils.IsValid(pair.Group2))
                {
                    m_pairList.Items.Add(new PairItem(pair), pair.ShouldCollide);
                }
            }
            m_filling = false;
        }

        private void GroupList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_filling)
            {
                return;
            }
            GroupWrapper group = (GroupWrapper)m_groupList.Items[e.Index];
            // add is true only for Checked, and every object then gets the group added or removed,
            // so an Indeterminate group ends up the same on all of them.
            bool add = e.NewValue == CheckState.Checked;
            SpaceClaimUtils.ExecuteTask(add ? Resources.AddGroupToGeometryText : Resources.RemoveGroupFromGeometryText, new Task(() =>
            {
                // The list is not refilled here, because after the event the checkbox already
                // shows the new state.
                foreach (ICustomObject wrapper in m_wrappers)
                {
                    SetGroup(wrapper, group, add);
                }
            }));
        }

        private void PairList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_filling)
            {
                return;
            }
            GroupPairWrapper pair = ((PairItem)m_pairList.Items[e.Index]).Pair;
            bool shouldCollide = e.NewValue == CheckState.Checked;
            SpaceClaimUtils.ExecuteTask(Resources.UpdateCollisionGroupsText, new Task(() =>
            {
                pair.ShouldCollide = shouldCollide;
            }));
        }

        private void AddGroupButton_Click(object sender, EventArgs e)
        {
            string name = m_newGroupTextBox.Text.Trim();
            // A name that is blank after trimming, or that already exists, is dropped without a
            // message; "  Wall " is looked up and stored as "Wall".
            if (name.Length == 0 || m_groupManager.CollisionGroupExists(name))
            {
                return;
            }
            SpaceClaimUtils.ExecuteTask(Resources.CreateCollisionGroupText, new Task(() =>
            {
                // FillLists below reads the new group back from the manager, so the out value is
                // not needed.
                m_groupManager.AddGroup(name, out GroupWrapper group);
            }));
            m_newGroupTextBox.Text = "";
            FillLists();
        }

        private void DeleteGroupButton_Click(object sender, EventArgs e)
        {
            GroupWrapper group = m_groupList.SelectedItem as GroupWrapper;
            if (group == null)
            {
                return;
            }
            // Inside one task, each object in this form's list drops the group before the manager
            // removes it by name; objects outside the list are not touched here.
            SpaceClaimUtils.ExecuteTask(Resources.DeleteCollisionGroupText, new Task(() =>
            {
                foreach (ICustomObject wrapper in m_wrappers)
                {
                    SetGroup(wrapper, group, false);
                }
                m_groupManager.RemoveGroup(group.Name);
            }));
            FillLists();
        }

        private void AddPairButton_Click(object sender, EventArgs e)
        {
            GroupWrapper group1 = m_pairGroup1.SelectedItem as GroupWrapper;
            GroupWrapper group2 = m_pairGroup2.SelectedItem as GroupWrapper;
            // Both combo boxes need a selection, and a pair that GroupPairExists already reports
            // is not added again; the refill shows the new pair with the collide state it gets
            // from the manager.
            if (group1 == null || group2 == null || m_groupManager.GroupPairExists(group1, group2))
            {
                return;
            }
            SpaceClaimUtils.ExecuteTask(Resources.CreateCollisionPairText, new Task(() =>
            {
                m_groupManager.AddGroupPair(group1.Name, group2.Name, out GroupPairWrapper pair);
            }));
            FillLists();
        }

        private void DeletePairButton_Click(object sender, EventArgs e)
        {
            // This deletes the selected row, whether or not it is checked.
            PairItem item = m_pairList.SelectedItem as PairItem;
            if (item == null)
            {
                return;
            }
            SpaceClaimUtils.ExecuteTask(Resources.DeleteCollisionGroupPairText, new Task(() =>
            {
                m_groupManager.RemoveGroupPair(item.Pair);
            }));
            FillLists();
        }

        private static bool HasGroup(ICustomObject customObject, GroupWrapper group)
        {
            // Geometry is tried first, so an object that wraps as a geometry is never tested as an
            // emitter.
            GeometryWrapper geometry = DynamicsCustomWrapper<GeometryWrapper>.TryGetWrapper(customObject);
            if (geometry != null)
            {
                return geometry.HasCollisionGroup(group);
            }
            EmitterWrapper emitter = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(customObject);
            return emitter != null && emitter.HasCollisionGroup(group);
        }

        private static void SetGroup(ICustomObject customObject, GroupWrapper group, bool add)
        {
            GeometryWrapper geometry = DynamicsCustomWrapper<GeometryWrapper>.TryGetWrapper(customObject);
            // The emitter lookup runs only when the geometry lookup failed, in the same order as
            // HasGroup.
            EmitterWrapper emitter = geometry == null ? DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(customObject) : null;
            if (geometry != null)
            {
                if (add)
                {
                    geometry.AddCollisionGroup(group);
                }
                else
                {
                    geometry.RemoveCollisionGroup(group);
                }
            }
            else if (emitter != null)
            {
                if (add)
                {
                    emitter.AddCollisionGroup(group);
                }
                else
                {
                    emitter.RemoveCollisionGroup(group);
                }
            }
        }

        /// <summary>
        /// A pair as shown in the list, "A : B"; checked means the two groups collide.
        /// </summary>
        private class PairItem
        {
            public PairItem(GroupPairWrapper pair)
            {
                Pair = pair;
            }

            /// <summary>
            /// The handlers get the pair back through this property, while the list shows the text
            /// from ToString.
            /// </summary>
            public GroupPairWrapper Pair { get; private set; }

            public override string ToString()
            {
                return Pair.Name;
            }
        }
    }
}
