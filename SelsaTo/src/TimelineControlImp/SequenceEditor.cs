/*
 * A WinForms control that hosts the WPF timeline window inside an element host, sizes that host to
 * fill the control, and saves and restores its own location and size through ApplicationValues.
 * The public OpenContextMenu overloads record the clicked operation, field attribute, field and
 * sequence by walking Parent links, and then share a private overload. That overload stores the
 * clicked time on the add capsule and builds a fresh menu of four capsule commands. Keys other
 * than Delete are mapped to commands, data refreshes are forwarded to the timeline, and a single
 * shared instance is handed out through the static GetSequenceEditor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using Windows = System.Windows;
using WindowsForms = System.Windows.Forms;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Runtime.InteropServices;
using System.Windows.Controls;

using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using SpaceClaim.Api.V251;
using Section = System.Windows.Documents.Section;

namespace SelsaTo.TimelineControlImp {
    /// <summary>
    /// This class creates the SequenceEditor user control which is almost the complete 
    /// content of the sequence editor window.
    /// </summary>
    public partial class SequenceEditor : WindowsForms.Control {

        /// <summary>
        /// The one shared editor. GetSequenceEditor replaces it with a new instance once it is null
        /// or disposed.
        /// </summary>
        private static SequenceEditor m_current;
        /// <summary>
        /// The selection context set by the OpenContextMenu overloads and read back through the
        /// Selected* properties. Entries that do not apply to the clicked item are null.
        /// </summary>
        private Operation m_selectedOperation;
        private Field m_selectedField;
        private FieldAttribute m_selectedAttribute;
        private SequenceObject m_selectedSequence;

        private ElementHost m_ctrlHost;
        private TimelineControlWindow m_timeLine;
        private PanelTab m_tab;
        private System.ComponentModel.IContainer components;

       
        [DllImport("user32.dll", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr GetFocus();


        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        /// 
        public SequenceEditor(DynamicsObjects dos) {
            InitializeComponent();

            // The WPF timeline cannot be a WinForms child directly, so it is placed inside this
            // host.
            m_ctrlHost = new DynamicsElementHost();

            // The timeline gets this editor as its owner. dos is null when GetSequenceEditor finds
            // no active simulation.
            m_timeLine = new TimelineControlWindow(this, dos);

            m_ctrlHost.Child = m_timeLine;
            m_ctrlHost.Size = new System.Drawing.Size(800, 600);

            // These 800x600 defaults only last until a valid stored placement below replaces them.
            this.Size = new System.Drawing.Size(800, 600);
            this.SizeChanged += SequenceEditor_SizeChanged;
            this.KeyDown += SequenceEditor_KeyDown;

            m_ctrlHost.KeyPress += m_ctrlHost_KeyPress;

            m_ctrlHost.KeyDown += m_ctrlHost_KeyDown;
            m_ctrlHost.KeyUp += m_ctrlHost_KeyUp;
            this.SetChildSize();
            this.Controls.Add(m_ctrlHost);
            // Every move or resize writes the current bounds back, so the stored placement always
            // follows the last user change.
            this.Resize += SequenceEditor_StorePlacement;
            this.Move += SequenceEditor_StorePlacement;

            this.Text = SelsaTo.Properties.Resources.SequenceEditorText;

            // The stored rectangle is applied only when all four values are positive. For example,
            // a saved X of 0 leaves the default location in place. Setting Location and Size here
            // fires Move and Resize, which store the same rectangle again.
            Rectangle? rect = ApplicationValues.SequenceEditorSize;
            if (rect.HasValue) {
                if (rect.Value.X > 0 && rect.Value.Y > 0 &&
                    rect.Value.Width > 0 && rect.Value.Height > 0) {
                    this.Location = new Point(rect.Value.X, rect.Value.Y);
                    this.Size = new Size(rect.Value.Width, rect.Value.Height);
                }
            }
        }

        

        /// <summary>
        /// Passes the WinForms focus loss on to the WPF timeline.
        /// </summary>
        private void SequenceEditor_LostFocus(object sender, EventArgs e) {
            m_timeLine.OnLostFocus(sender, e);

        }

        private void SequenceEditor_StorePlacement(object sender, EventArgs e) {
            ApplicationValues.SequenceEditorSize = new Rectangle(this.Location.X, this.Location.Y, 
                this.Width, this.Height);
        }

        /// <summary>
        /// Delete is left out of the lookup. Other keys are resolved on the full KeyData, modifiers
        /// included. A null result means the key has no command.
        /// </summary>
        private void SequenceEditor_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Delete) {
                Command command = Command.GetCommand(e.KeyData);
                if (command != null) {
                    command.Execute();
                }
            }
        }

        private void m_ctrlHost_KeyUp(object sender, KeyEventArgs e) {
        }

        private void m_ctrlHost_KeyDown(object sender, KeyEventArgs e) {
        }

        private void m_ctrlHost_KeyPress(object sender, KeyPressEventArgs e) {
        }

        /// <summary>
        /// Both the host and the WPF timeline are given the full client size. The WPF RenderSize
        /// takes the pixel values as device-independent units.
        /// </summary>
        private void SetChildSize() {
           
            int width = this.Size.Width - 15;
            int height = this.Size.Height - 37;

            //To avoid a Windows bug (see http://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=335574)
            if (height < 0)
                height = 0;


            m_ctrlHost.Size = this.Size;

            m_timeLine.RenderSize =new Windows.Size(Size.Width, Size.Height);

        }

        void SequenceEditor_SizeChanged(object sender, EventArgs e) {
            SetChildSize();
        }

        //Suppress the item-less context menu
        void ContextMenuStrip_Opening(object sender, CancelEventArgs e) {
            e.Cancel = true;
        }

        /// <summary>
        /// Rebuilds the timeline from the given data. If the host holds WinForms focus, WPF
        /// keyboard focus is then moved to the Gantt so key input keeps reaching it after the
        /// rebuild.
        /// </summary>
        public void SetFromData(SimulationController controller, DynamicsObjects dos) {

            m_timeLine.SetFromData(controller, dos);

            //Shift the focus to the child if needed
            if (m_ctrlHost.Focused )
            {
                System.Windows.Input.Keyboard.Focus(m_timeLine.TheGantt);
            }
        }


        public void UnselectAll() {
            m_timeLine.UnselectAll();
        }

        public void TimeChanged() {
            m_timeLine.UpdateTime();
        }

        /// <summary>
        /// Delegates to the timeline to turn a pixel offset into a date for the given operation.
        /// </summary>
        public DateTime SnapToDate(double offset, Operation sender) {
            return m_timeLine.SnapToDate(offset, sender);
        }

        /// <summary>
        /// Used for clicks on empty space, so every selection entry is cleared before the menu
        /// opens.
        /// </summary>
        public void OpenContextMenuNoItem(System.Drawing.Point location, double time) {
            m_selectedOperation = null;
            m_selectedField = null;
            m_selectedSequence = null;
            m_selectedAttribute = null;

            OpenContextMenu(location, time);
        }

        /// <summary>
        /// The hierarchy is walked upward: attribute.Parent is the field, and the field's Parent is
        /// the sequence. A null attribute throws here.
        /// </summary>
        public void OpenContextMenu(System.Drawing.Point location, FieldAttribute attribute, double time) {
            m_selectedOperation = null;
            m_selectedField = attribute.Parent;
            m_selectedSequence = attribute.Parent.Parent;
            m_selectedAttribute = attribute;

            OpenContextMenu(location, time);
        }

        /// <summary>
        /// An operation sits below an attribute: operation.Parent is the attribute, the attribute's
        /// Parent is the field, and the field's Parent is the sequence.
        /// </summary>
        public void OpenContextMenu(System.Drawing.Point location, Operation operation, double time) {
            m_selectedOperation = operation;
            m_selectedField = operation.Parent.Parent;
            m_selectedSequence = operation.Parent.Parent.Parent;
            m_selectedAttribute = operation.Parent;

            OpenContextMenu(location, time);
        }

        public void OpenContextMenu(System.Drawing.Point location, Field field, double time) {
            m_selectedOperation = null;
            m_selectedField = field;
            m_selectedSequence = field.Parent;
            m_selectedAttribute = null;

            OpenContextMenu(location, time);
        }

        public void OpenContextMenu(System.Drawing.Point location, SequenceObject seqObj, double time) {
            m_selectedOperation = null;
            m_selectedField = null;
            m_selectedSequence = seqObj;
            m_selectedAttribute = null;

            OpenContextMenu(location, time);
        }

        /// <summary>
        /// CurrentTime must be set before the menu is built so that the add command uses the time
        /// that was clicked.
        /// </summary>
        private void OpenContextMenu(Point location, double time) {

            ModificationManager.AddNewOperationCapsule.CurrentTime = time;

            CreateContextMenuStrip(location);
        }

        /// <summary>
        /// A new strip replaces the previous one each time. Items appear in the order add, edit,
        /// remove, then remove from the sequence editor.
        /// </summary>
        private void CreateContextMenuStrip(Point location) {
            this.ContextMenuStrip = new ContextMenuStrip();


            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.AddNewOperationCapsule, this.ContextMenuStrip);

            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.EditCurrentOperationCapsule, this.ContextMenuStrip);

            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.RemoveCurrentOperationCapsule, this.ContextMenuStrip);

            ModificationManager.AddCommandToContextMenuStrip(ModificationManager.RemoveFromSequenceEditorCapsule, this.ContextMenuStrip);

            // Show comes before the Opening subscription on purpose. See ContextMenuStrip_Opening.
            this.ContextMenuStrip.Show(this, location);
            this.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
        }

        /// <summary>
        /// True only when an active simulation exists and it is not running.
        /// </summary>
        public bool InteractionEnabled {
            get {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                return controller != null && !controller.IsRunning;
            }
        }

        /// <summary>
        /// The only selection entry with a setter. The others change only through the
        /// OpenContextMenu overloads.
        /// </summary>
        public Operation SelectedOperation {
            set {
                m_selectedOperation = value;
            }
            get {
                return m_selectedOperation;
            }
        }
        public Field SelectedField {
            get {
                return m_selectedField;
            }
        }
        public SequenceObject SelectedSequence {
            get {
                return m_selectedSequence;
            }
        }
        public FieldAttribute SelectedFieldAttribute {
            get {
                return m_selectedAttribute;
            }
        }

        public PanelTab Tab
        {
            get {
                return m_tab;
            }
            set {
                m_tab = value;
            }
        }

        /// <summary>
        /// Creates the editor lazily. With no active simulation, it is built with null dynamics
        /// objects.
        /// </summary>
        public static SequenceEditor GetSequenceEditor() {
            if (!HasSequenceEditor()) {
                SimulationController controller  = SimulationController.ActiveSimulationOrNull;
                DynamicsObjects dynObj = null;
                if (controller != null) {
                    dynObj = StructureUtils.LoadDynamicsObjects(controller.Document);
                }
                m_current = new SequenceEditor(dynObj);

            }
            return m_current;
        }

        public static bool HasSequenceEditor() {
            // A disposed editor counts as absent, so closing the window leads to a new instance on
            // the next request.
            return m_current != null && !m_current.IsDisposed;
        }

        /// <summary>
        /// Forces a synchronous render of the Gantt through the RefreshRender extension.
        /// </summary>
        public void ForceTimeLineRender() {
            this.m_timeLine.TheGantt.RefreshRender();
        }




        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            this.Name = "SequenceEditor";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
