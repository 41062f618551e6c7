/*
 * Lists candidate constraints as grid rows, one per AxisInformation, each showing a
 * constraint-type icon and the names of the two sub rigid bodies that own the first face of each
 * side. m_rows maps each row index back to its AxisInformation. Each selection change rebuilds the
 * static CurrentSelection, which all instances share, and copies the chosen faces, components and
 * constraints into the active window's selection. A right-click on a row opens a menu of four
 * joint-creation commands. UpdateAllWindows raises a static event that makes every constructed
 * menu refresh its icons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AxisInformation = SelsaTo.Extensibility.DetectConstraintsCapsule.AxisInformation;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Properties;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Wrappers.V1;
using IComponent = SpaceClaim.Api.V251.IComponent;

namespace SelsaTo.Gui
{
    public partial class DetectConstraintsMenu : UserControl
    {
        /// <summary>
        /// Maps a grid row index to its AxisInformation. Keys are taken from Rows.Count - 1 right
        /// after each add, so they run 0..n-1 in the order of the constructor's list.
        /// </summary>
        private Dictionary<int, AxisInformation> m_rows;
        /// <summary>
        /// True only while a click handler is calling ContextMenuStrip.Show.
        /// ContextMenuStrip_Opening cancels every opening that happens while it is false.
        /// </summary>
        private bool m_forceShow;
        /// <summary>
        /// Placeholder control that takes the grid's place when the constructor gets an empty list.
        /// </summary>
        NoConstraintsFound m_noObjectsFound;

        /// <summary>
        /// Gets or sets the current selection of possible constraints.
        /// </summary>
        /// <value>
        /// The current selection.
        /// </value>
        public List<AxisInformation> Selection
        {
            // The row-count check skips any key that no longer has a grid row, instead of indexing
            // past the end.
            get
            {
                List<AxisInformation> sw = new List<AxisInformation>();
                foreach (KeyValuePair<int, AxisInformation> kvp in m_rows)
                {
                    if (FaceGrid.Rows.Count > kvp.Key)
                    {
                        if (FaceGrid.Rows[kvp.Key].Selected)
                            sw.Add(kvp.Value);
                    }
                }

                return sw;
            }
            set
            {
                // Clears every mapped row first, so the result is exactly the rows whose
                // AxisInformation is in the new value. Values not in m_rows select nothing.
                foreach (KeyValuePair<int, AxisInformation> kvp in m_rows)
                {
                    FaceGrid.Rows[kvp.Key].Selected = false;
                }

                foreach (AxisInformation dos in value)
                {
                    foreach (KeyValuePair<int, AxisInformation> kvp in m_rows)
                    {
                        // Values are compared with ==, and every row whose stored value matches is
                        // selected.
                        if (dos == kvp.Value)
                            FaceGrid.Rows[kvp.Key].Selected = true;
                    }

                }
            }
        }

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DetectConstraintsMenu"/> class.
        /// </summary>
        /// <param name="possibleConstraints">The possible constraints.</param>
        public DetectConstraintsMenu(List<AxisInformation> possibleConstraints, DynamicsObjects dos)
        {
            InitializeComponent();
            // With no candidates the grid is taken out of Controls, but the FaceGrid object stays
            // alive. The resize and handler code below still use it, and it simply has no rows.
            if (possibleConstraints.Count == 0)
            {
                m_noObjectsFound = new NoConstraintsFound();
                Controls.Add(m_noObjectsFound);
                Controls.Remove(FaceGrid);
            }

            m_rows = new Dictionary<int, AxisInformation>();
            foreach (AxisInformation axisInfo in possibleConstraints)
            {
                // Reads element [0] of SolidA and SolidB, so each AxisInformation must have at
                // least one face on both sides. The row shows the names of the sub rigid bodies
                // found from those faces' components.
                SubRigidBodyWrapper srbA = dos.GetSubRigidBodyFromComponent(axisInfo.SolidA[0].GetAncestor<IComponent>());
                SubRigidBodyWrapper srbB = dos.GetSubRigidBodyFromComponent(axisInfo.SolidB[0].GetAncestor<IComponent>());

                Image img;
                // The icon is looked up in ConstraintWrapper.ImageList by the wrapper's CType.
                // Without a valid constraint the row gets EmptyImage. UpdateRows repeats this same
                // choice later.
                if (SpaceClaimUtils.IsValid(axisInfo.Constraint))
                {
                    ConstraintWrapper ident = CustomWrapper<ConstraintWrapper>.GetWrapper( axisInfo.Constraint.Master);
                    img = ConstraintWrapper.ImageList[ident.CType];
                }
                else
                {
                    img = SelsaTo.Properties.Resources.EmptyImage;
                }
                FaceGrid.Rows.Add(img, srbA.Name, srbB.Name);
                m_rows.Add(FaceGrid.Rows.Count - 1, axisInfo);
            }
            FaceGrid.AllowUserToResizeColumns = false;

            FaceGrid.MouseClick += FaceGrid_MouseClick;
            this.MouseClick += DetectConstraintsMenu_MouseClick;
            FaceGrid.SelectionChanged += FaceGrid_SelectionChanged;
            FaceGrid.DataBindingComplete += FaceGrid_DataBindingComplete;
            FaceGrid.AutoSize = true;
            this.AutoSize = true;

            // Assigning the strip to ContextMenuStrip would normally let it pop up on any
            // right-click. The Opening handler blocks that, so it opens only at the position the
            // click handlers pass to Show.
            ContextMenuStrip = new ContextMenuStrip();
            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.CreateHingeFromSelectionCapsule, ContextMenuStrip);
            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.CreatePrismaticFromSelectionCapsule, ContextMenuStrip);
            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.CreateCylindricalFromSelectionCapsule, ContextMenuStrip);
            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.CreateLockJointFromSelectionCapsule, ContextMenuStrip);
            ContextMenuStrip.Opening += ContextMenuStrip_Opening;

            m_forceShow = false;

            // The event is static, so each constructed menu stays subscribed, and UpdateAllWindows
            // refreshes the icons of all of them.
            UpdateWindows += new EventHandler(DetectConstraintsMenu_Update);
        }

        public void Parent_SizeChanged(Object sender, EventArgs e)
        {
            // Passes the parent's size to DoResize, so Parent must be non-null when this handler
            // runs.
            DoResize(Parent.Size);
        }
        #endregion

        void DetectConstraintsMenu_Update(object sender, EventArgs e)
        {
            UpdateRows();
        }

        void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Cancels any opening not started by the click handlers, for example the one the
            // ContextMenuStrip property triggers on its own.
            if (m_forceShow == false)
            {
                e.Cancel = true;
                return;
            }
            e.Cancel = false;
        }

        /// <summary>
        /// Handles right-clicks that land on the user control rather than on the grid. HitTest
        /// receives this control's coordinates directly, which works because FaceGrid is placed at
        /// (0, 0).
        /// </summary>
        private void DetectConstraintsMenu_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                //Figure out which row the cell is on and if that row
                //is not selected already then open context menu
                var hti = FaceGrid.HitTest(e.X, e.Y );
                if (hti.RowIndex < 0)
                    return;
                // Clicking a row that is already selected keeps a multi-row selection. Clicking
                // any other row makes it the only selected row.
                if (!FaceGrid.Rows[hti.RowIndex].Selected)
                {
                    foreach (DataGridViewRow dataGridViewRow in FaceGrid.Rows)
                    {
                        dataGridViewRow.Selected = false;
                    }
                    FaceGrid.Rows[hti.RowIndex].Selected = true;
                }

                // Changing Selected above raises SelectionChanged, which already rebuilds
                // CurrentSelection. The list is built again here so it matches the selected rows
                // before the menu opens.
                SetSecondarySelection();

                CurrentSelection = new List<AxisInformation>();
                foreach (DataGridViewRow row in FaceGrid.Rows)
                {
                    if (row.Selected)
                    {
                        CurrentSelection.Add(m_rows[row.Index]);
                    }
                }


                // Opening sees m_forceShow as true only during this Show call, and the flag is
                // reset right after.
                m_forceShow = true;
                ContextMenuStrip.Show(FaceGrid, e.Location);
                m_forceShow = false;
            }
        }


        private void FaceGrid_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                //Figure out which row the cell is on and if that row
                //is not selected already then open context menu
                var hti = FaceGrid.HitTest(e.X, e.Y );
                // Clicks on headers or empty grid space give a negative RowIndex, and no menu
                // opens for them.
                if (hti.RowIndex >= 0)
                {
                    if (!FaceGrid.Rows[hti.RowIndex].Selected)
                    {
                        foreach (DataGridViewRow dataGridViewRow in FaceGrid.Rows)
                        {
                            dataGridViewRow.Selected = false;
                        }
                        FaceGrid.Rows[hti.RowIndex].Selected = true;
                    }

                    SetSecondarySelection();

                    CurrentSelection = new List<AxisInformation>();
                    foreach (DataGridViewRow row in FaceGrid.Rows)
                    {
                        if (row.Selected)
                        {
                            CurrentSelection.Add(m_rows[row.Index]);
                        }
                    }


                    m_forceShow = true;
                    ContextMenuStrip.Show(FaceGrid, e.Location);
                    m_forceShow = false;
                }
            }
        }

        /// <summary>
        /// The grid's width comes from the argument, but its height comes from this control's
        /// current Size. The name-column widths are also taken from this control's current width.
        /// </summary>
        public void DoResize(Size size)
        {
            this.SuspendLayout();
            //Size of the whole rowgrid is controlled.
            FaceGrid.Size = new Size(size.Width, Size.Height);
            if (FaceGrid.Columns.Count == 3)
            {
                FaceGrid.Columns[0].Width = 30;
                // The space left over after the icon column is split evenly between the two name
                // columns. For example, a width of 300 gives 250, so each column is 125. If the
                // result is zero or less, the grid sizes its columns itself.
                int width = Size.Width - 50;
                if (width > 0)
                {
                    FaceGrid.Columns[1].Width = width / 2;
                    FaceGrid.Columns[2].Width = width / 2;
                }
                else
                {
                    FaceGrid.AutoResizeColumns();
                }
            }
            // The control is then sized to the grid, so the next call starts from the grid's new
            // size.
            Size = new Size(this.FaceGrid.Size.Width, this.FaceGrid.Size.Height);


            this.ResumeLayout(false);
        }

        /// <summary>
        /// Only creates the menu and returns it. Nothing is shown or added to a parent here.
        /// </summary>
        public static DetectConstraintsMenu ShowMyDialog(List<AxisInformation> possibleConstraints, DynamicsObjects dos)
        {
            return new DetectConstraintsMenu(possibleConstraints, dos);
        }

        void FaceGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Starts with no row selected after data binding.
            FaceGrid.ClearSelection();
        }

        /// <summary>
        /// The order matters: CurrentSelection is rebuilt first, then subscribers are notified with
        /// the grid as sender, then the window selection is updated from that list.
        /// </summary>
        void FaceGrid_SelectionChanged(object sender, EventArgs e)
        {
            CurrentSelection = new List<AxisInformation>();
            foreach (DataGridViewRow row in FaceGrid.Rows)
            {
                if (row.Selected)
                {
                    CurrentSelection.Add(m_rows[row.Index]);
                }
            }

            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }

            SetSecondarySelection();
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Reads the static CurrentSelection, so that list must be assigned before this runs. It
        /// then replaces the active window's selection outright, and Window.ActiveWindow must
        /// exist.
        /// </summary>
        private void SetSecondarySelection()
        {
            List<IDocObject> list = new List<IDocObject>();

            foreach (AxisInformation axisInfo in CurrentSelection)
            {
                foreach (IDesignFace face in axisInfo.SolidA)
                {
                    if (face.IsDeleted == false)
                    {
                        list.Add(face);
                    }
                }

                foreach (IDesignFace face in axisInfo.SolidB)
                {
                    if (face.IsDeleted == false)
                    {
                        list.Add(face);
                    }
                }

                // A component is added only when the first face is valid and the object three
                // Parent levels above it is not deleted.
                if (SpaceClaimUtils.IsValid(axisInfo.SolidA[0]) && !axisInfo.SolidA[0].Parent.Parent.Parent.IsDeleted)
                    list.Add(axisInfo.SolidA[0].GetAncestor<IComponent>());
                if (SpaceClaimUtils.IsValid(axisInfo.SolidB[0]) && !axisInfo.SolidB[0].Parent.Parent.Parent.IsDeleted)
                    list.Add(axisInfo.SolidB[0].GetAncestor<IComponent>());

                if (axisInfo.Constraint != null)
                {
                    // A deleted constraint is cleared on the shared AxisInformation, so later
                    // calls to UpdateRows show EmptyImage for that row.
                    if (axisInfo.Constraint.IsDeleted)
                    {
                        axisInfo.Constraint = null;
                    }
                    else
                    {
                        list.Add(axisInfo.Constraint);
                    }
                }

            }

            Window.ActiveWindow.ActiveContext.Selection = list;
        }

        /// <summary>
        /// Recomputes only the icon cell of each row. The body names and the row order stay as the
        /// constructor set them.
        /// </summary>
        public void UpdateRows()
        {
            foreach (var kvp in m_rows)
            {
                Image img;
                if (SpaceClaimUtils.IsValid(kvp.Value.Constraint))
                {
                    ConstraintWrapper ident = CustomWrapper<ConstraintWrapper>.GetWrapper(kvp.Value.Constraint.Master);
                    img = ConstraintWrapper.ImageList[ident.CType];
                }
                else
                {
                    img = SelsaTo.Properties.Resources.EmptyImage;
                }

                if (FaceGrid.Rows.Count > kvp.Key)
                {
                    FaceGrid.Rows[kvp.Key].Cells[0].Value = img;
                }
            }
        }

        public static event EventHandler UpdateWindows;

        public static void UpdateAllWindows()
        {
            if (UpdateWindows != null)
                UpdateWindows(null, EventArgs.Empty);
        }

        public event EventHandler SelectionChanged;

        private static List<AxisInformation> m_currentSelection;
        /// <summary>
        /// Static, so it is shared by every menu instance: whichever grid changed its selection
        /// last decides what this holds.
        /// </summary>
        public static List<AxisInformation> CurrentSelection
        {
            get { return m_currentSelection; }
            set { m_currentSelection = value; }
        }
    }
}
