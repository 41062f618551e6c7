using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms.Integration;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Runtime.InteropServices;
using SelsaTo.Wrappers.V1;
using SelsaTo.Extensibility;



namespace SelsaTo
{
    /// <summary>
    /// A UserControl that owns the structure tree and implements IStructureRefresh through
    /// OnRefresh. Its nodes are never edited to match a change; handlers change the wrappers or the
    /// document and rely on a later SetFromData call to rebuild the whole tree.
    /// </summary>
    public class SimulationStructureView : System.Windows.Forms.UserControl, IStructureRefresh
    {
        /// <summary>
        /// Raised by OnChanged(EventArgs) each time the tree's AfterSelect fires, with this control
        /// as sender and the tree's TreeViewEventArgs as arguments.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// Raised at the start of every SetFromData call made while a controller is set, before the
        /// passive-mode early return, and carries the ignorePassiveMode flag, so subscribers hear
        /// about refresh requests even when the tree itself is left unchanged.
        /// </summary>
        public event EventHandler<StructureRefreshEventArgs> OnRefresh;

        //For Scrolling

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetScrollPos(int hWnd, int nBar);
        /// <summary>
        /// Win32 scroll-bar imports. GetTreeViewScrollPos and SetTreeViewScrollPos use GetScrollPos
        /// and SetScrollPos to carry the tree's scroll offsets across a rebuild, and TreeDrawNode
        /// uses the horizontal offset to place owner-drawn content.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        private const int GWL_STYLE = -16;
        private const int WS_VSCROLL = 2097152;
        /// <summary>
        /// Values for the nBar argument: SB_HORZ selects the horizontal scroll bar and SB_VERT the
        /// vertical one.
        /// </summary>
        private const int SB_HORZ = 0x0;
        private const int SB_VERT = 0x1; 
        
        //**************************************************************************
        //**************************************************************************
        //*************DECLARATIONS*************************************************
        //**************************************************************************
        //**************************************************************************
      

            public SimulationStructureView()
        {
            // Initialize
            m_nodesToSubRigidBodies = new Dictionary<TreeNode, CustomObject>();
            // The node dictionaries are created once here and only cleared by SetFromData, so they
            // keep the same instances for the control's lifetime. The exceptions are
            // m_objectToNodeList, m_oldObjectToNodeList and m_nodesWithoutAfterCheck, which
            // SetFromData reassigns on every rebuild.
            m_nodesToGeometries = new Dictionary<TreeNode, CustomObject>();
            m_nodesToConstraints = new Dictionary<TreeNode, CustomObject>();
            m_nodesToRigidBodies = new Dictionary<TreeNode, CustomObject>();
            m_nodesToConveyorBelts = new Dictionary<TreeNode, CustomObject>();
            m_nodesToEmitters = new Dictionary<TreeNode, CustomObject>();
            m_nodesToTemplates = new Dictionary<TreeNode, CustomObject>();
            m_nodesToGroups = new Dictionary<TreeNode, CustomObject>();
            m_nodesToObservers = new Dictionary<TreeNode, CustomObject>();
            m_nodesToPythonScripts = new Dictionary<TreeNode, CustomObject>();
            // Reverse index from an object to every node showing it; SetFromData moves the current
            // instance into m_oldObjectToNodeList before starting a new one, so UpdateExpand can
            // compare the two.
            m_objectToNodeList = new Dictionary<CustomObject, List<TreeNode>>();
            m_oldObjectToNodeList = new Dictionary<CustomObject, List<TreeNode>>();
            m_nodesToEmitters = new Dictionary<TreeNode, CustomObject>();
            m_nodesToParticleSystems = new Dictionary<TreeNode, CustomObject>();
            m_nodesToSensors = new Dictionary<TreeNode, CustomObject>();
            m_nodesToSurfaceModifiers = new Dictionary<TreeNode, CustomObject>();

            m_nodesWithoutAfterCheck =  new List<TreeNode>();
        }

        /// <summary>
        /// Set to true just before this panel starts an edit (check, delete, rename key, drag-drop,
        /// shortcut command or context-menu item) and reset by SetFromData. OnChanged passes it as
        /// ignorePassiveMode, so the first controller change after such an edit rebuilds the tree
        /// even when the controller is in passive mode.
        /// </summary>
        private bool m_structureEditCommandActive = false;

        /// <summary>
        /// Disposable scope that detaches the AfterCheck handler from the tree view for its
        /// lifetime, so Checked assignments made by code inside it do not re-enter AfterCheck.
        /// Scopes nest, and the handler is reattached only when the outermost scope for that tree
        /// view is disposed.
        /// </summary>
        private class ScopeWithoutAfterCheckEvent : IDisposable
        {
            /// <summary>
            /// Static, so the count is kept per tree view and shared by every scope. Example:
            /// AfterCheck opens a scope (count 1) and its rebuild branch calls SetFromData, which
            /// opens another (count 2); disposing the inner one drops the count to 1 and leaves the
            /// handler off, and disposing the outer one drops it to 0 and reattaches it once.
            /// </summary>
            private static Dictionary<MultipleSelectionTreeView, uint> m_numEntries = new Dictionary<MultipleSelectionTreeView, uint>();
            MultipleSelectionTreeView m_structureTreeView;
            TreeViewEventHandler m_afterCheckTreeViewEvent;
            /// <summary>
            /// A null view, or one whose tree or stored handler is still null, leaves both fields
            /// null, which turns this constructor, SetAfterCheckOnTreeView and Dispose into no-ops.
            /// Each entry removes the handler again; removing a delegate that is already detached
            /// does nothing, so repeated entries are harmless.
            /// </summary>
            public ScopeWithoutAfterCheckEvent(SimulationStructureView structureView){
                if (structureView != null)
                {
                    m_structureTreeView = structureView.m_structureTreeView;
                    m_afterCheckTreeViewEvent = structureView.m_afterCheckTreeViewEvent;
                }
                if(m_structureTreeView != null && m_afterCheckTreeViewEvent != null)
                {
                    if(!m_numEntries.ContainsKey(m_structureTreeView))
                    {
                        m_numEntries[m_structureTreeView] = 0;
                    }
                    m_numEntries[m_structureTreeView] = m_numEntries[m_structureTreeView] + 1;    
                    SetAfterCheckOnTreeView(false);
                }
            }

            /// <summary>
            /// Adds or removes the stored AfterCheck delegate on the stored tree view. Each removal
            /// must be matched by exactly one addition; an extra addition would attach the handler
            /// twice and AfterCheck would run twice for every check.
            /// </summary>
            public void SetAfterCheckOnTreeView(bool shouldAdd){
                if(m_structureTreeView == null || m_afterCheckTreeViewEvent == null)
                {
                    return;
                }
                if(shouldAdd)
                {
                    m_structureTreeView.AfterCheck += m_afterCheckTreeViewEvent;
                }
                else
                {
                    m_structureTreeView.AfterCheck -= m_afterCheckTreeViewEvent;
                }
            }

            /// <summary>
            /// Decrements the per-view count and reattaches the handler only when it reaches zero.
            /// Dispose must run once for every constructed scope, as the using blocks ensure, or
            /// the count never returns to zero and check events stay disconnected.
            /// </summary>
            public void Dispose(){
                if(m_structureTreeView != null  && m_afterCheckTreeViewEvent != null)
                {
                    m_numEntries[m_structureTreeView] = m_numEntries[m_structureTreeView] - 1;
                    if(m_numEntries[m_structureTreeView] == 0)
                    {
                        SetAfterCheckOnTreeView(true);
                    }                    
                }
            }
        }

            //Variables and Sets for the TreeView
        private TreeViewEventHandler m_afterCheckTreeViewEvent;
        /// <summary>
        /// One object can have several nodes: a joint is placed under both its base and its
        /// attachment sub-body nodes, and in BODIES mode a sensor appears at the root and under
        /// rigid bodies. Enable and selection changes go through this list so every copy is
        /// updated.
        /// </summary>
        private Dictionary<CustomObject, List<TreeNode>> m_objectToNodeList;
        /// <summary>
        /// The previous rebuild's object-to-node index. UpdateExpand reads the IsExpanded of each
        /// object's first old node to decide whether that object's new nodes should be opened.
        /// </summary>
        private Dictionary<CustomObject, List<TreeNode>> m_oldObjectToNodeList;
        /// <summary>
        /// Each node-to-object dictionary records one node kind. Click, check, rename, drag and
        /// delete handlers look a node up in these to decide what the action means. Entries are
        /// added only by the Create*Node helpers during a rebuild.
        /// </summary>
        private Dictionary<TreeNode, CustomObject> m_nodesToSubRigidBodies;
        private Dictionary<TreeNode, CustomObject> m_nodesToConstraints;
        private Dictionary<TreeNode, CustomObject> m_nodesToGeometries;
        private Dictionary<TreeNode, CustomObject> m_nodesToRigidBodies;
        private Dictionary<TreeNode, CustomObject> m_nodesToConveyorBelts;
        private Dictionary<TreeNode, CustomObject> m_nodesToGroups;
        private Dictionary<TreeNode, CustomObject> m_nodesToObservers;
        private Dictionary<TreeNode, CustomObject> m_nodesToPythonScripts;
        private Dictionary<TreeNode, CustomObject> m_nodesToTemplates;
        /// <summary>
        /// Root node, created by CreateSimulationNode on every rebuild. Its checked and mixed state
        /// is computed from its children at the end of SetFromData, and selecting it selects the
        /// simulation custom object.
        /// </summary>
        private TreeNode m_simulationNode = null;
        /// <summary>
        /// Created on every rebuild but put into the tree only by LoadStructureConstraints, and
        /// only when some rigid body belongs to no joint. It maps to no object, so
        /// RetrievePreselection adds its hover highlight directly.
        /// </summary>
        private TreeNode m_unconstrainedNode = null;
        private Dictionary<TreeNode, CustomObject> m_nodesToEmitters;
        private Dictionary<TreeNode, CustomObject> m_nodesToSensors;
        private Dictionary<TreeNode, CustomObject> m_nodesToSurfaceModifiers;
        private Dictionary<TreeNode, CustomObject> m_nodesToParticleSystems;
        /// <summary>
        /// Nodes whose check box toggles only their own object. AfterCheck does not run
        /// CheckAllChildNodes for them, so checking an emitter, sensor, surface modifier or
        /// particle system leaves the geometry node shown beneath it unchanged.
        /// </summary>
        private List<TreeNode> m_nodesWithoutAfterCheck;

        /// <summary>
        /// Layout chosen by the controller's StructureMode and read again at each rebuild.
        /// LoadStructure has loaders for COMPONENTS, BODIES, CONSTRAINTS and SENSORS.
        /// CONSTRAINTS_BODIES and BODIES_CONSTRAINTS have none, so in those modes the root gets
        /// only the emitter, sensor, surface-modifier, particle-system and template nodes.
        /// </summary>
        public enum StructureMode
        {
            COMPONENTS,
            BODIES,
            CONSTRAINTS,
            CONSTRAINTS_BODIES,
            BODIES_CONSTRAINTS,
            SENSORS // "SENSORS" mode: The order of Sim Structure is "sensors --> body --> constraints"
        }
        
        private MultipleSelectionTreeView m_structureTreeView;
        private SimulationController m_controller;
        private StructureMode m_structureMode;
        /// <summary>
        /// Set by BroadcastSelection to the single selected node, or to null when none or several
        /// are selected. RetrieveSelection keeps the template library node selected when it was
        /// primary, and StartRename compares against it to choose which of two nodes to edit.
        /// </summary>
        private TreeNode m_primarySelectionNode = null;
        /// <summary>
        /// Template library node. CreateTemplatesNode creates it only while granular features are
        /// active, and LoadStructure sets it to null otherwise. It maps to no object, gets no check
        /// box drawn, and its expansion is stored on the simulation wrapper across rebuilds.
        /// </summary>
        private TreeNode m_templatesNode = null;

        
        //***********************************************************************************************
        //***********************************************************************************************
        //*************  INITIALIZE COMPONENTS  *********************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        //Images assigned to image indices for the TreeView
        private const int IMAGE_SIMULATION = 0;
        /// <summary>
        /// Image indices are positions in the ImageList built by InitializeComponent, in the order
        /// of its Images.Add calls, starting with IMAGE_SIMULATION at 0. Adding, removing or
        /// reordering an image there shifts every later index, and this table must be changed to
        /// match.
        /// </summary>
        private const int IMAGE_ASSEMBLY = 1;
        private const int IMAGE_RIGIDBODY = 2;
        private const int IMAGE_DEFAULT_RIGIDBODY = 3;
        private const int IMAGE_COMPONENT = 4;
        private const int IMAGE_SOLID = 5;
        private const int IMAGE_NO_CONSTRAINT = 6;
        private const int IMAGE_HINGE_CONSTRAINT = 7;
        private const int IMAGE_PRISMATIC_CONSTRAINT = 8;
        private const int IMAGE_CYLINDRICAL_CONSTRAINT = 9;
        private const int IMAGE_DEFAULT_RIGIDBODY_KINEMATIC = 10;
        private const int IMAGE_DEFAULT_RIGIDBODY_STATIC = 11;
        private const int IMAGE_RIGIDBODY_KINEMATIC = 12;
        private const int IMAGE_RIGIDBODY_STATIC = 13;
        private const int IMAGE_LOCK_CONSTRAINT = 14;
        private const int IMAGE_BALL_CONSTRAINT = 15;
        private const int IMAGE_BALL_CONSTRAINT_MOTOR = 16;
        private const int IMAGE_HINGE_CONSTRAINT_MOTOR = 17;
        private const int IMAGE_PRISMATIC_CONSTRAINT_MOTOR = 18;
        private const int IMAGE_CYLINDRICAL_CONSTRAINT_MOTOR = 19;
        private const int IMAGE_DISTANCE_CONSTRAINT = 20;
        private const int IMAGE_GROUP = 21;
        private const int IMAGE_CONVEYORBELT = 22;
        private const int IMAGE_OBSERVER = 23;
        private const int IMAGE_PYTHON_SCRIPT = 24;
        private const int IMAGE_PYTHON_ANALYSIS_SCRIPT = 25;
        private const int IMAGE_PYTHON_SCRIPT_GRAY = 26;
        private const int IMAGE_PYTHON_ANALYSIS_SCRIPT_GRAY = 27;
        private const int IMAGE_EMITTER = 28;
        private const int IMAGE_SENSOR = 29;
        private const int IMAGE_SURFACE_MODIFIER = 30;        
        private const int IMAGE_PARTICLE_SYSTEM = 31;
        private const int IMAGE_SHAPE_LIBRARY = 32;
        private const int IMAGE_SHAPE_MODEL = 33;
        private const int IMAGE_SHAPE_BOX = 34;
        private const int IMAGE_SHAPE_CYLINDER = 35;
        private const int IMAGE_SHAPE_SPHERE = 36;
        private const int IMAGE_SHAPE_CAPSULE = 37;
        private const int IMAGE_SHAPE_CONVEX_MESH = 38;
        private const int IMAGE_SHAPE_CONCAVE_MESH = 39;



        /// <summary>
        /// Builds the tree view, its image list, owner drawing, check boxes, drag-drop and every
        /// event subscription, then sets BODIES as the initial mode, runs SetFromData (which takes
        /// the real mode from the controller when one is set) and sizes the tree to the parent. It
        /// reads this.Parent and subscribes to its SizeChanged, so it must be called after the
        /// control has been added to a parent. The static Window, Options and SimulationController
        /// subscriptions made here are removed only by CleanUp.
        /// </summary>
        public void InitializeComponent()
        {
            this.m_structureTreeView = new MultipleSelectionTreeView();

            ImageList imageList = new ImageList();

            imageList.Images.Add(global::SelsaTo.Properties.Resources.SimulationImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.AssemblyImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.RigidBody16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.DefaultRigidBodyImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Body16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Solid16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.UnconstrainedImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Hinge16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Prismatic16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Cylindrical16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.DefaultRigidBodyKinematicImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.DefaultRigidBodyStaticImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.RigidBodyKinematicImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.RigidBodyStaticImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Lock16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Ball16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.BallMotor16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.HingeMotor16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.PrismaticMotor16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.CylindricalMotor16x16Image);
            
            imageList.Images.Add(global::SelsaTo.Properties.Resources.LinearSpring16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.RigidBodyGroupImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ConveyorBelt16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ObserverFrameImage16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ScriptEditorPythonSmallImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ScriptEditorPythonAnalysisSmallImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ScriptEditorPythonGraySmallImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ScriptEditorPythonAnalysisGraySmallImage);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Emitter16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Sensor16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.SurfaceModifier16x16Image);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.GranularBodySystem16x16_2);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeLibrary16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.Template16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeBox16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeCylinder16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeShpere16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeCapsule16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeConvex16x16);
            imageList.Images.Add(global::SelsaTo.Properties.Resources.ShapeTrimesh16x16);
            

            
            //Setup the Structure Tree View
            this.m_structureTreeView.ImageList = imageList;
            
            this.SuspendLayout();


            Control parent = this.Parent;
            //Setup this UserControl
            this.Name = "SimulationStructurePanel";
            
            //Setup the Tree View Control
            this.m_structureTreeView.Location = new System.Drawing.Point(0, 0);
            this.m_structureTreeView.Name = "SimulationStructureTreeView";
            this.m_structureTreeView.LabelEdit = false;
            this.m_structureTreeView.AllowDrop = true;
            
            this.m_structureTreeView.AfterLabelEdit += AfterLabelEdit;
            this.m_structureTreeView.NodeMouseClick += NodeMouseClick;
            this.m_structureTreeView.AfterExpand += AfterExpand;
            this.m_structureTreeView.KeyDown += OnKeyDown;

            this.m_structureTreeView.SelectionBackColor = System.Drawing.Color.FromArgb(255, 205, 87);
            this.m_structureTreeView.PreSelection1BackColor = System.Drawing.Color.FromArgb(255, 179, 0);
            this.m_structureTreeView.PreSelection2BackColor = System.Drawing.Color.FromArgb(255, 234, 120);
            this.m_structureTreeView.DoubleSelectionBackColor = System.Drawing.Color.FromArgb(255, 179, 0);   
            this.m_structureTreeView.DrawMode = TreeViewDrawMode.OwnerDrawAll;
            this.m_structureTreeView.DrawNode += TreeDrawNode;

            this.m_structureTreeView.ShowLines = false;
            this.m_structureTreeView.FullRowSelect = true;


            using (var g = this.m_structureTreeView.CreateGraphics()) {
                this.m_structureTreeView.ItemHeight = this.ScaleForDpi(IMAGE_DEFAULT_RIGIDBODY_STATIC, g);
            }

            this.m_structureTreeView.Font = new System.Drawing.Font(this.m_structureTreeView.Font, System.Drawing.FontStyle.Bold);
            this.m_structureTreeView.SelectionMode = TreeViewSelectionMode.MultiSelectSameLevel;

            //Setup Drag Drop
            this.m_structureTreeView.ItemDrag += TreeItemDrag;
            this.m_structureTreeView.DragEnter += TreeDragEnter;
            this.m_structureTreeView.DragDrop += TreeDragDrop;
            this.m_structureTreeView.DragOver += TreeDragOver;
            this.m_structureTreeView.MouseMove += TreeMouseMove;
            this.m_structureTreeView.MouseLeave += TreeMouseLeave;
            

            this.m_structureTreeView.AfterSelect += AfterSelect;
            this.m_structureTreeView.DoubleClick += TreeDoubleClick;

            //Listen for new controllers
            SimulationController.ActiveSimulationControllerChanged += OnControllerChanged;

            // Enable check boxes
            this.m_structureTreeView.CheckBoxes = true;
            this.m_afterCheckTreeViewEvent = AfterCheck;
            this.m_structureTreeView.AfterCheck += m_afterCheckTreeViewEvent;


            this.Controls.Add(this.m_structureTreeView);
            parent.SizeChanged += ParentSizeChanged;
            Window.WindowSelectionChanged += WindowSelectionChanged;
            Window.WindowPreselectionChanged += WindowPreselectionChanged;
            m_structureTreeView.SelectionsChanged += TreeViewSelectionChanged;

            Options.CultureChanged += Options_CultureChanged;

            this.ResumeLayout(false);

            this.m_structureMode = StructureMode.BODIES;
            this.SetFromData();
            this.DoResize();
            
        }

        /// <summary>
        /// Removes the static subscriptions made by InitializeComponent. Setting the property to
        /// null also unhooks the controller's Changed and ScriptingEnabledChanged handlers.
        /// </summary>
        public void CleanUp()
        {
            Window.WindowSelectionChanged -= WindowSelectionChanged;
            Window.WindowPreselectionChanged -= WindowPreselectionChanged;
            m_structureTreeView.SelectionsChanged -= TreeViewSelectionChanged;
            Options.CultureChanged -= Options_CultureChanged;
            SimulationController.ActiveSimulationControllerChanged -= OnControllerChanged;
            this.SimulationController = null;
        }

        /// <summary>
        /// Public rebuild entry. It passes ignorePassiveMode as true, so the tree is rebuilt even
        /// while the controller is in passive mode.
        /// </summary>
        public void RefreshStructure()
        {
            this.SetFromData(false, false, true);
        }

        /// <summary>
        /// Node labels come from localized resources, so a culture change rebuilds the tree. With
        /// the default arguments this rebuild is skipped while the controller is in passive mode.
        /// </summary>
        void Options_CultureChanged(object sender, EventArgs e)
        {
            this.SetFromData();
        }
        
        /// <summary>
        /// When the pointer leaves the tree, the hover preselection it set is removed. If the
        /// window holds a preselection it is cleared. Otherwise RetrievePreselection runs with both
        /// hover flags false, which drops any highlight on the unconstrained or template library
        /// node.
        /// </summary>
        void TreeMouseLeave(object sender, EventArgs e)
        {
            Window activeWindow = Window.ActiveWindow;
            if (activeWindow != null && activeWindow.ActiveContext.Preselection != null)
            {
                activeWindow.ActiveContext.Preselection = null;
            }
            else
            {
                RetrievePreselection();
            }
        }

        /// <summary>
        /// Called on every mouse move and drag-over. It finds the node under the cursor, converts
        /// it to document objects and makes the first one the window's preselection. A point over
        /// no node gives an empty list, so the preselection becomes null. It does nothing unless
        /// the active window shows this controller's document.
        /// </summary>
        void TreeUpdatePreSelection()
        {
            TreeNode node = m_structureTreeView.GetNodeAt(m_structureTreeView.PointToClient(Cursor.Position));
            if (m_controller != null && Window.ActiveWindow != null && Window.ActiveWindow.Document == m_controller.Document)
            {
                List<IDocObject> selection = GetSelectionFromNode(node);
                Window.ActiveWindow.ActiveContext.Preselection = selection.FirstOrDefault();
                // The unconstrained and template library nodes map to no object, so the
                // preselection above is null for them. RetrievePreselection is called with a flag
                // so the hovered node is highlighted itself.
                if (m_unconstrainedNode != null && node == m_unconstrainedNode)
                {
                    RetrievePreselection(true);
                }
                if (m_templatesNode != null && node == m_templatesNode)
                {
                    RetrievePreselection(false, true);
                }
            }
        }

        /// <summary>
        /// Hover highlighting also follows the pointer during a drag, so the window preselects the
        /// objects of the node under the drop point.
        /// </summary>
        void TreeDragOver(object sender, DragEventArgs e)
        {
            TreeUpdatePreSelection();
        }

        void TreeMouseMove(object sender, MouseEventArgs e)
        {
            TreeUpdatePreSelection();
        }

        /// <summary>
        /// Double-clicking a Python script node opens the script editor tab for the controller and
        /// loads that script into it. Other node kinds produce no script object and are ignored.
        /// </summary>
        void TreeDoubleClick(object sender, EventArgs e)
        {
            TreeNode node = m_structureTreeView.GetNodeAt(m_structureTreeView.PointToClient(Cursor.Position));
            if (m_controller != null && Window.ActiveWindow != null && Window.ActiveWindow.Document == m_controller.Document)
            {
                List<IDocObject> selection = GetSelectionFromNode(node);
                foreach(IDocObject io in selection)
                {
                    ICustomObject co = io as ICustomObject;
                    if (co != null && co.Type == CustomWrapper<PythonScriptWrapper>.Type) 
                    {    // If the script is there, open up the script box editor.
                        PythonScriptWrapper psw = DynamicsCustomWrapper<PythonScriptWrapper>.TryGetWrapper(co);
                        ModificationManager.PythonScriptEditorWindowTabHandler.OpenOrActivate(m_controller);
                        ModificationManager.PythonScriptEditorWindowTabHandler.Form.Open(psw, null);
                    }
                }
            }
        }

        /// <summary>
        /// Template nodes and the template library node get no check box. TreeDrawNode then skips
        /// the glyph width, so their icon starts right after the expander spacing. The tree's
        /// CheckBoxes setting is unchanged; this method is used when drawing.
        /// </summary>
        private bool shouldDrawCheckBox(TreeNode node)  //if shouldDrawCheckBox returns true, node will have a checkbox
        {
            return !(m_nodesToTemplates.ContainsKey(node) || node == m_templatesNode);
        }

        /// <summary>
        /// Converts a size given for 96 DPI to the current vertical DPI, rounding up. Example: 2 px
        /// at 144 DPI gives ceil(2 × 1.5) = 3, and at 96 DPI it stays 2.
        /// </summary>
        private int ScaleForDpi(int pixels, Graphics graphics)
        {
            return (int)Math.Ceiling(pixels * graphics.DpiY / 96f);
        }

        /// <summary>
        /// Owner-draws each row from left to right. x starts at the node's indentation minus the
        /// horizontal scroll offset, and each helper returns the width it used so the next part
        /// starts after it. Example: a level-2 node with Indent 19 and no scroll starts at 2 × 19 +
        /// 19 = 57.
        /// </summary>
        void TreeDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // The control draws nothing itself; all row content comes from the helpers below.
            e.DrawDefault = false;

            if (e.Node.Bounds.IsEmpty) {
                // Can happen when the tree is rendered before being shown.
                return;
            }

            // Scroll position
            Point scrollPosition = GetTreeViewScrollPos(m_structureTreeView);

            // Starting x coordinate
            int x = e.Node.Level * m_structureTreeView.Indent + m_structureTreeView.Indent - scrollPosition.X;

            // Vertical center coordinate
            int y = e.Bounds.Y + e.Bounds.Height / 2;

            // Room for plus/minus 
            x += DrawPlusMinus(e, x, y);

            // Check box, if any
            if (shouldDrawCheckBox(e.Node)) {
                // The glyph width is added only when a box is drawn, so the icon and text of rows
                // without one move left by that width.
                x += DrawNodeCheckBox(e, x, y);
            }

            // Icon
            x += DrawNodeIcon(e, x, y);

            // Text is drawn last at the accumulated x. Selection and preselection fills are
            // painted inside DrawNodeText.
            DrawNodeText(e, x);
        }

        /// <summary>
        /// For a node with children, draws the plus or minus image to the left of x, centred on y.
        /// It returns the same scaled 2 px spacing whether or not an image was drawn, so rows at
        /// one level line up.
        /// </summary>
        int DrawPlusMinus(DrawTreeNodeEventArgs e, int x, int y)
        {
            int spacing = ScaleForDpi(2, e.Graphics);

            // No children, no widget
            if (e.Node.Nodes.Count == 0) {
                return spacing;
            }

            Image image = Properties.Resources.PlusImage;

            // Expanded nodes get the minus image
            if (e.Node.IsExpanded) {
                image = Properties.Resources.MinusImage;
            }

            // The image's right edge sits one scaled pixel left of x, inside the indentation
            // reserved for the node.
            e.Graphics.DrawImage(image, x - image.Width - ScaleForDpi(1, e.Graphics), y - image.Height / 2);

            return spacing;
        }

        /// <summary>
        /// Draws one of three glyph states at x, centred on y, and returns the glyph width. A
        /// checked node whose Tag is true is drawn as mixed. The Create*Node helpers set Tag to
        /// true when the object's hierarchical disable flag is set, and SetFromData does the same
        /// for the root.
        /// </summary>
        int DrawNodeCheckBox(DrawTreeNodeEventArgs e, int x, int y)
        {
            var size = CheckBoxRenderer.GetGlyphSize(e.Graphics, CheckBoxState.CheckedNormal);

            y -= size.Height / 2;

            if (e.Node.Checked) {

                // Tag holds bool? true for the mixed state and null otherwise. For any other Tag
                // value the as-cast yields null, so the box is drawn as normally checked.
                if (e.Node.Tag as bool? != true) {
                    CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(x, y), CheckBoxState.CheckedNormal);
                }
                else {
                    CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(x, y), CheckBoxState.MixedNormal);
                }

            }
            else {
                CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(x, y), CheckBoxState.UncheckedNormal);
            }

            return size.Width;
        }

        /// <summary>
        /// Draws the node's image after two scaled pixels of padding and returns padding plus image
        /// width, so the text starts right after the icon.
        /// </summary>
        int DrawNodeIcon(DrawTreeNodeEventArgs e, int x, int y)
        {
            int padding = ScaleForDpi(2, e.Graphics);
            int iconWidth = ScaleForDpi(IMAGE_DEFAULT_RIGIDBODY_STATIC, e.Graphics);

            ImageList imageList = m_structureTreeView.ImageList;

            // Without an image list the icon space is still reserved, so text positions do not
            // change.
            if (imageList == null)
            {
                return padding + iconWidth;
            }

            int imageIndex = e.Node.ImageIndex;

            // A negative ImageIndex means no image is assigned, and the default width is returned
            // unchanged.
            if (imageIndex >= 0) 
            {
                Image image = imageList.Images[imageIndex];
                y -= image.Height / 2;
                e.Graphics.DrawImage(image, new Rectangle(x + padding, y, image.Width, image.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                iconWidth = image.Width;
            }

            return padding + iconWidth;
        }

        /// <summary>
        /// Paints the background fill for selection and preselection, then the label. The fill
        /// width depends on the label length through highlightInset.
        /// </summary>
        void DrawNodeText(DrawTreeNodeEventArgs e, int x)
        {
            // Empty rect, nothing to draw.
            if (e.Node.Bounds.IsEmpty) {
                return;
            }

            // In edit mode, the text gets drawn by another control
            if (e.Node.IsEditing) {
                return;
            }

            // Narrows the fill for labels longer than 8 characters. Example: 12 characters give
            // floor((12 − 8) / 2) = 2, so the fill is 6 + 4 = 10 px narrower than the bounds and
            // the text moves 4 px left. 5 characters give 0, a 6 px reduction and a 2 px shift.
            int highlightInset = (int)Math.Floor(Math.Max((e.Node.Text.Length - 8.0) / 2.0, 0.0));

            // Hack!! Super narrow nodes wouldn't show the section's icon inside the proper color, this gives it more room.
            if (IsRootNode(e.Node)) {
                // A negative highlightInset widens root rows instead. With -4 the fill becomes 2 px wider
                // than the bounds.
                highlightInset = -4;
            }

            // All text has the same bounds
            Rectangle textBounds = e.Node.Bounds;
            // Only X is replaced; TreeNode.Bounds supplies the height and width, while owner
            // drawing sets the start to 4 px past the icon.
            textBounds.X = x + 4;

            // Fonts are provided to the node proper
            Font font = e.Node.NodeFont;
            {
                Rectangle bounds = textBounds;
                bounds.Width -= (6 + 2 * highlightInset);

                // Precedence: a node that is both selected and in the first preselection set gets
                // PreSelection1BackColor, a selected node gets SelectionBackColor, and a node in
                // either preselection set alone gets PreSelection2BackColor. The combined test
                // must come first, because a node in both sets would otherwise take the plain
                // selection branch.
                if (m_structureTreeView.SelectedNodes.Contains(e.Node) && m_structureTreeView.PreSelected1Nodes.Contains(e.Node)) {
                    e.Graphics.FillRectangle(new SolidBrush(m_structureTreeView.PreSelection1BackColor), bounds);
                }
                else if (m_structureTreeView.SelectedNodes.Contains(e.Node)) {
                    e.Graphics.FillRectangle(new SolidBrush(m_structureTreeView.SelectionBackColor), bounds);
                }
                else if (m_structureTreeView.PreSelected1Nodes.Contains(e.Node)) {
                    e.Graphics.FillRectangle(new SolidBrush(m_structureTreeView.PreSelection2BackColor), bounds);
                }
                else if (m_structureTreeView.PreSelected2Nodes.Contains(e.Node)) {
                    e.Graphics.FillRectangle(new SolidBrush(m_structureTreeView.PreSelection2BackColor), bounds);
                }
                // Moves the text left by 2 px plus the inset so it stays inside the narrowed fill.
                textBounds.X -= (2 + highlightInset);
                Color textColor = e.Node.ForeColor;
                System.Windows.Forms.TextRenderer.DrawText(e.Graphics, e.Node.Text, font, textBounds, textColor);
            }
        }

        /// <summary>
        /// Level 0 is the simulation node, the only root node this class adds to the tree.
        /// </summary>
        bool IsRootNode(TreeNode Node)
        {
            return Node.Level == 0;
        }

        /// <summary>
        /// Adds every node of each object in the given selection to a highlight set. The objects
        /// come from CustomObjectsWithCustomObjectsFromDesignObjects, so design objects picked in
        /// the viewport are reached through their custom objects.
        /// </summary>
        private void Select(NodesCollection preselection, DynamicsObjectsSelection doss, bool selectParents, DynamicsObjects dos) {
            foreach (CustomObject co in doss.CustomObjectsWithCustomObjectsFromDesignObjects)
            {
                PreSelectionAdd(co, preselection, selectParents);
            }
        }

        /// <summary>
        /// Adds a node to a highlight set, optionally walking up its ancestors. An already selected
        /// node stops the walk, because its selection colour already shows. When walking, only
        /// collapsed nodes are added. Example: for a body under a collapsed group, both the body
        /// and the group are added; under an expanded group only the body is added, since the
        /// visible child carries the mark.
        /// </summary>
        private void PreSelectionAdd(TreeNode node, NodesCollection preselection, bool selectParents)
        {
            if (node == null || node.IsSelected)
            {
                return; // globally selected nodes will now be indicative enough
            }
            if (!node.IsExpanded || !selectParents) // parents will be indicated by selected or selectedpreselected children
            {
                preselection.Add(node);
            }
            if (selectParents)
            {
                PreSelectionAdd(node.Parent, preselection, selectParents);
            }
        }

        /// <summary>
        /// Highlights every node that shows one object, plus the root when the object is the
        /// simulation itself.
        /// </summary>
        private void PreSelectionAdd(CustomObject customObject, NodesCollection preselection, bool selectParents)
        {
            // Highlighting is done only in the BODIES, COMPONENTS and CONSTRAINTS layouts. In
            // SENSORS and the two combined modes no preselection is shown in the tree.
            if (customObject == null || (m_structureMode != StructureMode.BODIES && m_structureMode != StructureMode.COMPONENTS && m_structureMode != StructureMode.CONSTRAINTS))
            {
                return;
            }
            if (m_objectToNodeList.ContainsKey(customObject))
            {
                foreach (TreeNode node in m_objectToNodeList[customObject])
                {
                    PreSelectionAdd(node, preselection, selectParents);
                }
            }
            // The simulation object has no entry in the reverse index, so the root node is added
            // here directly.
            SimulationWrapper simulationWrapper = DynamicsCustomWrapper<SimulationWrapper>.TryGetWrapper(customObject);
            if (simulationWrapper != null)
            {
                preselection.Add(m_simulationNode);
            }
        }

        /// <summary>
        /// Recomputes both highlight sets from the window state. The second set gets the
        /// preselection and the selection together with their collapsed ancestors. The first set
        /// gets the preselection without ancestors, plus the hovered unconstrained or template
        /// library node when flagged. With no controller or active window it returns early and the
        /// old sets stay.
        /// </summary>
        private void RetrievePreselection(bool unconstrainedNodeHovered = false, bool templatesNodeHovered = false)
        {
            // Only change selection if this structure panel is the active window
            if (Window.ActiveWindow == null || m_controller == null)
            {
                return;
            }
            NodesCollection preselection = m_structureTreeView.PreSelected1Nodes;
            NodesCollection preselection2 = m_structureTreeView.PreSelected2Nodes;

            // Both sets are rebuilt from scratch, so a node stays highlighted only while the
            // window still reports its object.
            preselection.Clear();
            preselection2.Clear();

            if (unconstrainedNodeHovered && m_unconstrainedNode != null)
            {
                preselection.Add(m_unconstrainedNode);
            }

            if (templatesNodeHovered && m_templatesNode != null)
            {
                preselection.Add(m_templatesNode);
            }

            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
            DynamicsObjectsSelection activeDynamicObjectsSelection = StructureUtils.LoadActiveDynamicsObjectsSelection();
            DynamicsObjectsSelection activeDynamicObjectsPreselection = StructureUtils.LoadActiveDynamicsObjectsPreselection();

            Select(preselection2, activeDynamicObjectsPreselection, true, dos);
            Select(preselection2, activeDynamicObjectsSelection, true, dos);
            Select(preselection, activeDynamicObjectsPreselection, false, dos);
            return;
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************** EXPAND ALL ROUTINE  ***********************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        public void ExpandAll()
        {
            this.m_structureTreeView.ExpandAll();
        }

        /// <summary>
        /// Sorting is offered only when the requested mode differs from the current one and the
        /// root simulation node is among the selected nodes.
        /// </summary>
        public bool CanDoSorting(StructureMode mode)
        {
            if (mode == m_structureMode)
            {
                return false;
            }
            //Look for the root node of the simulation in the selection nodes
            foreach (TreeNode rootNode in m_structureTreeView.SelectedNodes)
            {
                //If found, the sorting function can be done
                if (rootNode == m_simulationNode)
                {
                    return true;
                }
            }
            //Otherwise, can't
            return false;

        }
        /// <summary>
        /// True when at least one selected node is a rigid body; other node kinds are ignored.
        /// </summary>
        public bool CanDoCenterRender()
        {
            foreach (TreeNode node in m_structureTreeView.SelectedNodes)
            {
                if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when every selected rigid-body node has RenderCenter set. Other nodes are skipped,
        /// so a selection without bodies also gives true.
        /// </summary>
        public bool IsSelectionCenterRenderSet()
        {
            foreach (TreeNode node in m_structureTreeView.SelectedNodes)
            {
                if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    if (!CustomWrapper<RigidBodyWrapper>.GetWrapper(m_nodesToRigidBodies[node]).RenderCenter)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the group whose node holds the object's node, or null. It answers only in BODIES
        /// mode, where groups are tree parents, and only when the object has exactly one node, so
        /// the parent is unambiguous.
        /// </summary>
        public BodyGroupWrapper GetParentOfCustomObject(CustomObject dos)
        {
            if (m_structureMode != StructureMode.BODIES)
            {
                return null;
            }
            if (!m_objectToNodeList.ContainsKey(dos))
            {
                return null;
            }
            List<TreeNode> nodes = m_objectToNodeList[dos];
            if (nodes.Count != 1)
            {
                return null;
            }
            if (m_nodesToGroups.ContainsKey(nodes[0].Parent))
            {
                return CustomWrapper<BodyGroupWrapper>.GetWrapper(m_nodesToGroups[nodes[0].Parent]);
            }
            return null;
        }

        /// <summary>
        /// Makes every node of each given object visible, matching objects by their Master. Objects
        /// without nodes are skipped. EnsureVisible expands collapsed ancestors and scrolls as
        /// needed.
        /// </summary>
        public void Locate(List<ICustomObject> cos)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            foreach (ICustomObject co in cos)
            {
                if (m_objectToNodeList.ContainsKey(co.Master))
                {
                    List<TreeNode> relevantNodes = m_objectToNodeList[co.Master];
                    nodes.AddRange(relevantNodes);
                }
            }
            foreach (TreeNode node in nodes)
            {
                node.EnsureVisible();
            }
        }

        /// <summary>
        /// Toggles the selected bodies together: if every one already renders its center, all are
        /// turned off; otherwise all are turned on. Example: bodies set to true and false give
        /// newState true, so both end up true.
        /// </summary>
        public void SetCenterRender()
        {
            bool newState = !IsSelectionCenterRenderSet();
            foreach (TreeNode node in m_structureTreeView.SelectedNodes)
            {
                if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    CustomWrapper<RigidBodyWrapper>.GetWrapper(m_nodesToRigidBodies[node]).RenderCenter = newState;
                }
            }
        }

        /// <summary>
        /// Same entry as the F2 key; StartRename decides whether the selection can be renamed.
        /// </summary>
        public void RenameSelection()
        {
            StartRename();
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  CHECK TREE FUNCTIONS ***********************************************************
        //***********************************************************************************************
        //***********************************************************************************************


        void SetEnable(TreeNode treeNode, bool enable, DynamicsObjects dos)
        {
            // Entry used by AfterCheck and CheckAllChildNodes; the enable change and node syncing
            // happen in CheckNode.
            CheckNode(treeNode, enable, dos);
        }

        /// <summary>
        /// Applies an enable state to the object behind a node and copies the check mark to every
        /// node that shows that object, so the copies of a joint or body stay consistent. Sub-rigid
        /// bodies, rigid bodies and groups go through SetEnable with the DynamicsObjects; the other
        /// kinds set their Enable property.
        /// </summary>
        void CheckNode(TreeNode treeNode, bool enable, DynamicsObjects dos)
        {
            if (m_nodesToGeometries.Keys.Contains(treeNode))
            {
                CustomWrapper<GeometryWrapper>.GetWrapper(m_nodesToGeometries[treeNode]).Enable = enable;
                // The reverse index always holds an entry for a mapped node's object, because the
                // Create*Node helpers add both entries together.
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToGeometries[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToConveyorBelts.Keys.Contains(treeNode))
            {
                CustomWrapper<ConveyorBeltWrapper>.GetWrapper(m_nodesToConveyorBelts[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToConveyorBelts[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if(m_nodesToEmitters.Keys.Contains(treeNode))
            {
                CustomWrapper<EmitterWrapper>.GetWrapper(m_nodesToEmitters[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToEmitters[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToConstraints.Keys.Contains(treeNode))
            {
                CustomWrapper<ConstraintWrapper>.GetWrapper(m_nodesToConstraints[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToConstraints[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToSubRigidBodies.Keys.Contains(treeNode))
            {
                CustomWrapper<SubRigidBodyWrapper>.GetWrapper(m_nodesToSubRigidBodies[treeNode]).SetEnable(enable, dos);
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToSubRigidBodies[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToRigidBodies.Keys.Contains(treeNode))
            {
                CustomWrapper<RigidBodyWrapper>.GetWrapper(m_nodesToRigidBodies[treeNode]).SetEnable(enable, dos);
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToRigidBodies[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToGroups.Keys.Contains(treeNode))
            {
                CustomWrapper<BodyGroupWrapper>.GetWrapper(m_nodesToGroups[treeNode]).SetEnable(enable, dos);
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToGroups[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }
            if (m_nodesToPythonScripts.Keys.Contains(treeNode)) {
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToPythonScripts[treeNode]]) {
                    otherNode.Checked = enable;
                }
                CustomWrapper<PythonScriptWrapper>.GetWrapper(m_nodesToPythonScripts[treeNode]).Enable = enable;
            }
            // No enable property is changed for observers; only the check marks of their nodes are
            // synced.
            if (m_nodesToObservers.Keys.Contains(treeNode))
            {
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToObservers[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            // The unconstrained node maps to no object, so checking it only changes its own mark.
            // Its bodies are changed through CheckAllChildNodes.
            if (treeNode == m_unconstrainedNode)
            {
                m_unconstrainedNode.Checked = enable;
            }

            if (m_nodesToEmitters.Keys.Contains(treeNode))
            {
                CustomWrapper<EmitterWrapper>.GetWrapper(m_nodesToEmitters[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToEmitters[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToSensors.Keys.Contains(treeNode))
            {
                CustomWrapper<SensorWrapper>.GetWrapper(m_nodesToSensors[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToSensors[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToSurfaceModifiers.Keys.Contains(treeNode))
            {
                CustomWrapper<SurfaceModifierWrapper>.GetWrapper(m_nodesToSurfaceModifiers[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToSurfaceModifiers[treeNode]])
                {
                    otherNode.Checked = enable;
                }
            }

            if (m_nodesToParticleSystems.Keys.Contains(treeNode))
            {
                CustomWrapper<ParticleSystemWrapper>.GetWrapper(m_nodesToParticleSystems[treeNode]).Enable = enable;
                foreach (TreeNode otherNode in m_objectToNodeList[m_nodesToParticleSystems[treeNode]])
                {   
                    otherNode.Checked = enable;
                }
            }
        }

        /// <summary>
        /// Depth-first over all descendants: each child's object is enabled first, then its mark is
        /// set, then its own children are visited. Its only caller is AfterCheck, inside a scope
        /// that detaches the handler, so these Checked assignments do not raise AfterCheck again.
        /// </summary>
        void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked, DynamicsObjects dos)
        {
            foreach (TreeNode node in treeNode.Nodes)
            {
                // Through CheckNode this also updates copies of the same object elsewhere in the
                // tree.
                SetEnable(node, nodeChecked, dos);
                node.Checked = nodeChecked;
                if (node.Nodes.Count > 0)
                {
                    CheckAllChildNodes(node, nodeChecked, dos);
                }
            }
        }
        
        //***********************************************************************************************
        //***********************************************************************************************
        //*************  CHECK TREE EVENTS  *************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        protected virtual void OnChanged(EventArgs e)
        {
            // Raises Changed, skipping the call when nobody has subscribed.
            if (Changed != null) { Changed(this, e); }
        }

        /// <summary>
        /// Handles a check-box change. Inside a scope that detaches this handler, it either applies
        /// the new state to every selected node as one named task, or, when the document is locked
        /// or the change came from code, rebuilds the tree from the model so the box shows the
        /// model's state again. Either way it then reports a session change to the controller.
        /// </summary>
        private void AfterCheck(object sender, TreeViewEventArgs e)
        {
            //NOTE 1
            //This routine needs explaining.  The tree view control when trying to automatically check or unchecked
            //children/parent nodes based on the checked state runs into trouble because we want to indicate a subset
            //check which the control doesn't support.  But what in fact ends up happening is that the control recurses
            //the changes in such a way that it ends up checking and unchecking things in different ways so some children
            //get checked properly and others don't based on the order it processes things.  As such we made it so that it
            //doesn't do that automatically and we manually check children when the parent is checked ourselves.
            //ok now when we make a change like this it causes for us to end up in this loop again immediately.
            //since we've already done our own work here we don't want to do it again.  So this switch is in
            //place to short-circuit this behaviour.

            using(var scope = new ScopeWithoutAfterCheckEvent(this))
            {
                // TreeViewAction.Unknown marks a change made by code rather than by mouse or
                // keyboard. Because of short-circuiting, the lock check runs only for user
                // changes, and a locked document also sends the event to the rebuild branch.
                if (e.Action != TreeViewAction.Unknown && !SpaceClaimUtils.CheckAndJumpBackIfLocked(m_controller.Document))
                {
                    m_structureEditCommandActive = true;
                    // The whole selection follows the clicked node's new state, so clicking one of
                    // several selected boxes changes all of them.
                    NodesCollection selection = m_structureTreeView.SelectedNodes;
                    bool enable = e.Node.Checked;
                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                    SpaceClaimUtils.ExecuteTask(enable ? Properties.Resources.EnableForSimulationText : Properties.Resources.DisableForSimulationText, () =>
                    {
                        foreach (TreeNode node in selection)
                        {
                            // Children are cascaded except under joint nodes and nodes in
                            // m_nodesWithoutAfterCheck. Without the joint exclusion, unchecking a
                            // joint in CONSTRAINTS mode would also disable the rigid bodies listed
                            // beneath it.
                            if (node.Nodes.Count > 0 && !m_nodesToConstraints.ContainsKey(node) && !m_nodesToConstraints.ContainsKey(node) && !m_nodesWithoutAfterCheck.Contains(node))
                            {
                                CheckAllChildNodes(node, enable, dos);
                            }

                            // The node's own object is set after its children.
                            SetEnable(node, enable, dos);
                        }
                    });
                    // The view is updated once, after the whole task.
                    m_controller.UpdateSimulationView();
                }
                else
                {
                    //NOTE 2
                    //In this case we now need to not represent the proper checked state based on the user selection.
                    //This would let us think we have received a command to move something but that command was blocked
                    //because it was determined to be illegal or otherwise in a bad state.  What we need to do is reset
                    //the tree to reflect the truth of what is in fact the model.  Hense a call to SetFromData().
                    //Note that the document may be locked now, so this can't be a simulation control change otherwise the lock verification
                    //tests will fail.  Since ignorePassiveMode can't be changed from here (SimulationStructureView initiated) it must be false
                    //Hence this is a workaround.
                    SetFromData(false, false, true);
                }

                //Needed because the simulation's geometry color changes have no way of triggering an session change.
                SessionChangedEventArgs args = new SessionChangedEventArgs();
                args.Name = "AfterCheck";
                m_controller.SessionChanged(this, args);
            }
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  DELETE ROUTINE *****************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        private void DeleteSelected()
        {
            // Deletes the objects behind the selected nodes. Joints, emitters, particle systems,
            // sensors, surface modifiers and conveyor belts are collected and handed to the
            // controller in a single call at the end. Groups, observers, Python scripts and
            // templates are deleted inside the loop. Rigid-body, sub-body and geometry nodes match
            // no branch and are left untouched.
            NodesCollection selection = m_structureTreeView.SelectedNodes;
            var controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null)
            {
                return;
            }
            List<CustomObject> toDelete = new List<CustomObject>();
            List<CustomObject> toDeleteFromLibrary = new List<CustomObject>();
            foreach (TreeNode node in selection)
            {
                //If Constraint, add the constraint associated.
                if (m_nodesToConstraints.ContainsKey(node))
                {

                    toDelete.Add(m_nodesToConstraints[node]);
                }
                else if (m_nodesToGroups.ContainsKey(node)) //Else if Group, delete the group.
                {
                    if (!m_nodesToGroups[node].IsDeleted)   // Could already have been deleted as child to a group that was in the selection
                    {
                        m_nodesToGroups[node].Delete();
                        TreeNode preparent = node.Parent;
                        if (m_nodesToGroups.ContainsKey(preparent))
                        {
                            // After a nested group is deleted, its parent group drops deleted
                            // children so its child list no longer refers to it.
                            DynamicsCustomWrapper<BodyGroupWrapper>.TryGetWrapper(m_nodesToGroups[preparent]).RemoveDeletedChildren(true);
                        }
                    }
                }
                else if (m_nodesToObservers.ContainsKey(node)) //Else if Observer, delete the Observer.
                {
                    if (!m_nodesToObservers[node].IsDeleted)
                    {
                        m_nodesToObservers[node].Delete();
                    }
                    
                    m_nodesToObservers.Remove(node); // Always remove observers even if deleted 
                }
                else if(m_nodesToPythonScripts.ContainsKey(node)) //Else if PythonScript, delete the PythonScript
                {
                     if(!m_nodesToPythonScripts[node].IsDeleted)
                    {
                        DynamicsCustomWrapper<PythonScriptWrapper>.TryToDelete(m_nodesToPythonScripts[node]);
                    }

                    m_nodesToPythonScripts.Remove(node); // Always remove python scripts even if deleted
                }
                else if (m_nodesToEmitters.ContainsKey(node))
                {
                    toDelete.Add(m_nodesToEmitters[node]);
                }
                else if (m_nodesToTemplates.ContainsKey(node))
                {
                    if (!m_nodesToTemplates[node].IsDeleted)
                    {
                        DynamicsCustomWrapper<TemplateWrapper>.TryToDelete(m_nodesToTemplates[node]);
                    }
                    m_nodesToTemplates.Remove(node);
                }
                else if (m_nodesToParticleSystems.ContainsKey(node))
                {
                    toDelete.Add(m_nodesToParticleSystems[node]);
                }
                else if (m_nodesToSensors.ContainsKey(node))
                {
                    toDelete.Add(m_nodesToSensors[node]);
                }
                else if (m_nodesToSurfaceModifiers.ContainsKey(node))
                {
                    toDelete.Add(m_nodesToSurfaceModifiers[node]);
                }
                else if(m_nodesToConveyorBelts.ContainsKey(node))
                {
                    toDelete.Add(m_nodesToConveyorBelts[node]);
                }
                
            }
            
            // Called even when the list is empty, for example when the selection held only groups
            // or scripts.
            controller.DeleteDynamicsCustomObjects(toDelete);
        }

        /// <summary>
        /// True only when both nodes are in the given dictionary and map to the same object
        /// instance, as the two copies of one joint do.
        /// </summary>
        private bool CheckIfSelectedNodesReferToSameCustomObject(TreeNode n1, TreeNode n2, Dictionary<TreeNode, CustomObject> cObjDictionary)
        {
            return (cObjDictionary.ContainsKey(n1) && cObjDictionary.ContainsKey(n2) && ReferenceEquals(cObjDictionary[n1], cObjDictionary[n2]));
        }

        #region Start Rename
        /// <summary>
        /// Starts in-place label editing when the document is valid and not locked. A single
        /// selected node of a renameable kind is edited directly. Two selected nodes are accepted
        /// only when both show the same joint or the same sensor, which happens because selecting
        /// such an object selects all of its nodes.
        /// </summary>
        private void StartRename()
        {
            if (!SpaceClaimUtils.IsValid(m_controller.Document) || m_controller.Document.IsLocked)
            {
                return;
            }

            NodesCollection selection = m_structureTreeView.SelectedNodes;
            bool singleSelection = selection.Count == 1;
            bool twoSelection = selection.Count == 2;

            if (singleSelection | twoSelection)
            {
                //Check if the selection is a rigidbody, a constraint, or if all its nodes belongs to the same constraint.
                bool isARigidBody = m_nodesToRigidBodies.ContainsKey(selection[0]);
                bool isAConstraint = m_nodesToConstraints.ContainsKey(selection[0]);
                bool isAGroup = m_nodesToGroups.ContainsKey(selection[0]);
                bool isAConveyorBelt = m_nodesToConveyorBelts.ContainsKey(selection[0]);
                bool isAPythonScript = m_nodesToPythonScripts.ContainsKey(selection[0]);
                bool isAnObserver = m_nodesToObservers.ContainsKey(selection[0]);
                bool isAnEmitter = m_nodesToEmitters.ContainsKey(selection[0]);
                bool isAParticleSystem = m_nodesToParticleSystems.ContainsKey(selection[0]);
                bool isASensor = m_nodesToSensors.ContainsKey(selection[0]);
                bool isASurfaceModifier = m_nodesToSurfaceModifiers.ContainsKey(selection[0]);

                // Sub-body, geometry, template and plain component nodes are not in this list and
                // cannot be renamed here.
                if (singleSelection && (isARigidBody | isAConstraint | isAGroup | isAConveyorBelt | isAPythonScript | isAnObserver | isAnEmitter | isAParticleSystem | isASensor | isASurfaceModifier))
                {
                    this.RenameNode(selection[0]);
			    }
			    else if (twoSelection && (isAConstraint|isASensor))
			    {
                    bool secondSelectionIsAConstraint = m_nodesToConstraints.ContainsKey(selection[1]);
                    bool secondSelectionIsASensor = m_nodesToSensors.ContainsKey(selection[1]);
                    // Both nodes must map to the same object instance, so two different joints
                    // never enter edit mode together.
                    if(secondSelectionIsAConstraint && ReferenceEquals(m_nodesToConstraints[selection[0]], m_nodesToConstraints[selection[1]]))
                    {
                        //Check for primary selection so that the selection order doesn't matter. Rename the primary selection between the two
                        if(m_primarySelectionNode==selection[1])
                        {
                            this.RenameNode(selection[1]);
                        }
                        else
                        {
                            this.RenameNode(selection[0]);
                        }
				    }
                    else if(secondSelectionIsASensor && ReferenceEquals(m_nodesToSensors[selection[0]], m_nodesToSensors[selection[1]]))
                    {
                        //Check for primary selection so that the selection order doesn't matter. Rename the primary selection between the two
                        if(m_primarySelectionNode==selection[1])
                        {
                            this.RenameNode(selection[1]);
                        }
                        else
                        {
                            this.RenameNode(selection[0]);
                        }
                    }
				}
            }
        }

        /// <summary>
        /// LabelEdit is switched on only for the duration of an edit, so clicks cannot start one;
        /// AfterLabelEdit switches it off again.
        /// </summary>
        private void RenameNode(TreeNode node)
        {
            this.m_structureTreeView.LabelEdit = true;
            node.BeginEdit();
        }
        #endregion
        
        /// <summary>
        /// Delete removes the selection, F2 renames, and any other key is looked up as a command
        /// shortcut and run if enabled.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == 46) // Delete
            {
                // jumpBack stays false only when every selected node is a read-only Python script;
                // such a selection is deleted without the lock check, inside a
                // ScopeDocumentUnlocker. Example: two read-only scripts give false, while a script
                // plus a body gives true and the lock check applies. An empty selection also
                // leaves it false.
                bool jumpBack = false;
                foreach (TreeNode node in m_structureTreeView.SelectedNodes)
                {
                    if (!m_nodesToPythonScripts.ContainsKey(node) || !PythonScriptWrapper.TryGetIfReadOnly(m_nodesToPythonScripts[node]))
                    {
                        jumpBack = true;
                        break;
                    }
                }
                // Because of short-circuiting, the lock check is evaluated only when jumpBack is
                // true.
                if (!jumpBack || !SpaceClaimUtils.CheckAndJumpBackIfLocked(m_controller.Document))
                {
                    m_structureEditCommandActive = true;
                    SpaceClaimUtils.ExecuteTask(Properties.Resources.DeleteSimulationObjects, () =>
                    {
                        if (jumpBack)
                        {
                            DeleteSelected();
                        }
                        else
                        {
                            using (ScopeDocumentUnlocker unlocker = new ScopeDocumentUnlocker(m_controller))
                            {
                                DeleteSelected();
                            }
                        }
                            
                    });
                }
            }
            else if (e.KeyValue == 113) // F2
            {
                m_structureEditCommandActive = true;
                StartRename();
            }
            else
            {
                // KeyData includes the modifier keys, so the lookup sees the whole shortcut.
                Command command = Command.GetCommand(e.KeyData);
                if (command != null && command.IsEnabled)
                {
                    m_structureEditCommandActive = true;
                    command.Execute();
                }
            }
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  TREE EVENTS 1  *****************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        private void AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selection changes in the tree raise this control's Changed event.
            OnChanged(e);
        }

        /// <summary>
        /// Switches to the new active controller and rebuilds on the control's thread.
        /// controllerChanged is true so a group that merely looks new to this tree is not opened
        /// for renaming, and ignorePassiveMode is true so the rebuild always runs.
        /// </summary>
        private void OnControllerChanged(object obj, EventArgs args)
        {
            this.SimulationController = SimulationController.ActiveSimulationOrNull;
            this.Invoke(new Action(() => {
                this.SetFromData(true, false, true);
            }));
        }

        /// <summary>
        /// A controller change rebuilds the tree. Undo and redo steps suppress the rename of new
        /// groups, and the edit flag lets this panel's own edits refresh even in passive mode.
        /// Invoke runs the rebuild synchronously on the control's thread.
        /// </summary>
        private void OnChanged(object obj, ChangedEventArgs args)
        {
            this.Invoke(new Action(() => {
                this.SetFromData(false, args.IsUndoOrRedoStep, m_structureEditCommandActive);
            }));
        }

        /// <summary>
        /// Script nodes use grey icons and text when scripting is disabled, so toggling scripting
        /// rebuilds the tree to update them.
        /// </summary>
        private void ScriptingEnabledChanged(object sender, ScriptingEnabledChangedEventArgs e) {
            this.Invoke(new Action(() => {
                this.SetFromData();
            }));
        }



        //***********************************************************************************************
        //***********************************************************************************************
        //*************  SET FROM DATA ******************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        private Point GetTreeViewScrollPos(TreeView treeView) => treeView.IsDisposed ? new Point(0, 0) : new Point(GetScrollPos((int) treeView.Handle, SB_HORZ), GetScrollPos((int) treeView.Handle, SB_VERT));
        
        /// <summary>
        /// Restores both scroll-bar positions after a rebuild. GetTreeViewScrollPos reads them and
        /// returns (0, 0) once the tree is disposed, so drawing during teardown does not use the
        /// handle.
        /// </summary>
        private void SetTreeViewScrollPos(TreeView treeView, Point scrollPosition) {
            SetScrollPos(treeView.Handle, SB_HORZ, scrollPosition.X, true);
            SetScrollPos(treeView.Handle, SB_VERT, scrollPosition.Y, true);
        }

        /// <summary>
        /// Rebuilds the whole tree from the controller's document, or empties it when no controller
        /// is set. In order: notify OnRefresh, honour passive mode, save expansion and
        /// template-library state into the wrappers, clear the dictionaries, build new nodes,
        /// restore expansion, compute the root check state, restore scroll and selection, and open
        /// a new group for renaming. controllerChanged and isUndoOrRedoStep only suppress that
        /// rename.
        /// </summary>
        private void SetFromData(bool controllerChanged = false, bool isUndoOrRedoStep = false, bool ignorePassiveMode = false)
        {
            if (this.m_controller != null)
            {
                OnRefresh?.Invoke(this, new StructureRefreshEventArgs { IgnorePassiveMode = ignorePassiveMode });
                // In passive mode the tree is left as it is unless the caller forces the rebuild.
                if (m_controller.IsInPassiveMode && !ignorePassiveMode)
                {
                    return;
                }
                // Cleared only when the rebuild proceeds, so a forced edit refresh happens once
                // and the next ordinary change follows passive mode again.
                m_structureEditCommandActive = false;
                this.SuspendLayout();
                // Scroll offsets are captured before the tree is cleared.
                var savedScrollPosition = GetTreeViewScrollPos(this.m_structureTreeView);

                // Groups before the rebuild, copied to a list because the dictionary is cleared
                // below. It is compared with the new groups to find one that was just created.
                ICollection<CustomObject> oldgroups = m_nodesToGroups.Values.ToList();

                //Update wrapper from buffer
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToGroups)
                {
                    // Expansion is saved into the wrappers first so it survives the rebuild;
                    // wrappers that cannot be found are skipped.
                    BodyGroupWrapper cw = DynamicsCustomWrapper<BodyGroupWrapper>.TryGetWrapper(pair.Value);
                    if (cw != null)
                    {
                        cw.Expanded = pair.Key.IsExpanded;
                    }
                }
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToRigidBodies)
                {
                    RigidBodyWrapper cw = DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper(pair.Value);
                    if (cw != null)
                    {
                        cw.Expanded = pair.Key.IsExpanded;
                    }
                }
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToConstraints)
                {
                    ConstraintWrapper cw = ConstraintWrapper.TryGetConstraintWrapper(pair.Value);
                    if (cw != null)
                    {
                        cw.Expanded = pair.Key.IsExpanded;
                    }
                }
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToSubRigidBodies)
                {
                    SubRigidBodyWrapper cw = DynamicsCustomWrapper<SubRigidBodyWrapper>.TryGetWrapper(pair.Value);
                    if (cw != null)
                    {
                        cw.Expanded = pair.Key.IsExpanded;
                    }
                }

                // Without a document no wrapper is loaded, and the template-library state is
                // neither saved nor restored.
                SimulationWrapper simWrapper = m_controller?.Document != null ? StructureUtils.LoadSimulationWrapper(m_controller.Document) : null;
                
                if (simWrapper != null)
                {
                    // Stored as expanded when the old library node was open, or when a drag-drop
                    // has just added a template; that flag is consumed here. At this point
                    // m_templatesNode still refers to the previous rebuild's node.
                    simWrapper.TemplateLibraryExpanded = m_templatesNode != null && (m_templatesNode.IsExpanded || AddToTemplateCapsule.ToggleTemplateLibraryExpand);
                    AddToTemplateCapsule.ToggleTemplateLibraryExpand = false;
                }

                //clear all current structures
                m_nodesToSubRigidBodies.Clear();
                m_nodesToConstraints.Clear();
                m_nodesToGeometries.Clear();
                m_nodesToRigidBodies.Clear();
                m_nodesToConveyorBelts.Clear();
                m_nodesToEmitters.Clear();
                m_nodesToTemplates.Clear();
                m_nodesToGroups.Clear();
                m_nodesToObservers.Clear();
                m_nodesToPythonScripts.Clear();
                m_nodesToEmitters.Clear();
                m_nodesToParticleSystems.Clear();
                m_nodesToSensors.Clear();
                m_nodesToSurfaceModifiers.Clear();
                // The old index is emptied and replaced by the current one, and a new empty index
                // is started; UpdateExpand compares the two.
                m_oldObjectToNodeList.Clear();
                m_oldObjectToNodeList = m_objectToNodeList;
                m_objectToNodeList = new Dictionary<CustomObject, List<TreeNode>>();
                // Replaced rather than cleared, like the object index.
                m_nodesWithoutAfterCheck = new List<TreeNode>();
                m_structureTreeView.BeginUpdate();
                m_structureTreeView.Nodes.Clear();

                // The mode is read from the controller on every rebuild. The unconstrained node is
                // created before loading because LoadStructureConstraints attaches it.
                m_structureMode = this.m_controller.StructureMode;
                m_simulationNode = CreateSimulationNode();
                m_structureTreeView.Nodes.Add(m_simulationNode);
                m_unconstrainedNode = CreateUnConstrainedNode();
                LoadStructure(m_simulationNode, m_controller.Document, m_structureMode);

                // The root is opened after loading, whatever its previous state.
                m_simulationNode.Expand();

                // A newly created group is opened for renaming
                TreeNode renameNode = null;
                // A group present now but not before counts as newly created. Example: groups {A,
                // B} before and {A, B, C} after pick C, whose first node is opened for editing at
                // the end unless the rebuild came from a controller change or undo/redo.
                CustomObject newgroup = m_nodesToGroups.Values.Except(oldgroups).FirstOrDefault();
                if (newgroup != null && m_objectToNodeList.ContainsKey(newgroup))
                {
                    renameNode = m_objectToNodeList[newgroup].FirstOrDefault();
                }

                // The new library node starts collapsed, so a stored expanded state differs from
                // IsExpanded and the node is opened. A stored collapsed state matches and nothing
                // is done.
                if(simWrapper != null && m_templatesNode != null)
                {
                    if(simWrapper.TemplateLibraryExpanded != m_templatesNode.IsExpanded)
                    {
                        m_templatesNode.Expand();
                    }
                }

                // Each wrapper's saved expansion is applied to its new node, expanding or
                // collapsing only where the two differ.
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToGroups)
                {
                    BodyGroupWrapper cw = DynamicsCustomWrapper<BodyGroupWrapper>.TryGetWrapper(pair.Value);
                    if (cw.Expanded != pair.Key.IsExpanded)
                    {
                        if (cw.Expanded)
                        {
                            pair.Key.Expand();
                        }
                        else
                        {
                            pair.Key.Collapse();
                        }
                    }
                }
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToRigidBodies)
                {
                    RigidBodyWrapper cw = DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper(pair.Value);
                    if (cw.Expanded != pair.Key.IsExpanded)
                    {
                        if (cw.Expanded)
                        {
                            pair.Key.Expand();
                        }
                        else
                        {
                            pair.Key.Collapse();
                        }
                    }
                }
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToConstraints)
                {
                    ConstraintWrapper cw = ConstraintWrapper.TryGetConstraintWrapper(pair.Value);
                    if (cw.Expanded != pair.Key.IsExpanded)
                    {
                        if (cw.Expanded)
                        {
                            pair.Key.Expand();
                        }
                        else
                        {
                            pair.Key.Collapse();
                        }
                    }
                }
                foreach (KeyValuePair<TreeNode, CustomObject> pair in m_nodesToSubRigidBodies)
                {
                    SubRigidBodyWrapper cw = DynamicsCustomWrapper<SubRigidBodyWrapper>.TryGetWrapper(pair.Value);
                    if (cw.Expanded != pair.Key.IsExpanded)
                    {
                        if (cw.Expanded)
                        {
                            pair.Key.Expand();
                        }
                        else
                        {
                            pair.Key.Collapse();
                        }
                    }
                }
                
                // Root check state from the direct children. Checked is true when any child is
                // checked or there are no children; Tag (mixed) is true when any child is
                // unchecked or any checked child is itself mixed. Example: [checked, unchecked]
                // gives checked and mixed, [checked, checked] gives plain checked, and [unchecked,
                // unchecked] gives unchecked.
                bool allChecked = false;
                bool allTrue = false;
            
                if (m_simulationNode.Nodes.Count == 0)
                {
                    allChecked = true;
                }

                for (int i = 0; i < m_simulationNode.Nodes.Count; i++)
                {
                    if (m_simulationNode.Nodes[i].Checked)
                    {
                        allChecked = true;
                        if (m_simulationNode.Nodes[i].Tag as bool? != true)
                        {
                            continue;
                        }
                        else
                        {
                            allTrue = true;
                            break;
                        }
                    }
                    else
                    {
                        allTrue = true;
                    }
                }

                // Setting Checked in code would otherwise raise AfterCheck, whose branch for
                // code-made changes calls SetFromData again.
                using (new ScopeWithoutAfterCheckEvent(this))
                {
                    m_simulationNode.Checked = allChecked;
                    m_simulationNode.Tag = allTrue ? (bool?) true : null;
                }

                // Scroll is restored before EndUpdate so the tree reappears at its previous
                // offset.
                SetTreeViewScrollPos(m_structureTreeView, savedScrollPosition);
                this.ResumeLayout();
                m_structureTreeView.EndUpdate();

                // All previously selected nodes were discarded, so the selection is reapplied from
                // the window.
                this.RetrieveSelection();

                if (renameNode != null && !controllerChanged && !isUndoOrRedoStep)
                {
                    RenameNode(renameNode);
                }
            }
            else
            {
                // Without a controller the tree shows no nodes at all.
                m_structureTreeView.BeginUpdate();
                m_structureTreeView.Nodes.Clear();
                m_structureTreeView.EndUpdate();
            }
        }

        /// <summary>
        /// A right-click up to the right edge of a row's label builds a new context menu from the
        /// commands enabled for the current window selection and shows it at the click point. Any
        /// other click disposes the current menu.
        /// </summary>
        private void NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // This is the right edge of the node's text bounds; clicks further right in the
            // full-row area do not open the menu.
            int iconStart = e.Node.Bounds.X + e.Node.Bounds.Width;

            if (e.Button == MouseButtons.Right && e.X <= iconStart)
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow);

                // A fresh strip is built on every right-click from capsules refreshed with
                // ExternalUpdate, so its entries reflect the state at the moment of the click.
                this.ContextMenuStrip = new ContextMenuStrip();
                ModificationManager.AddToGroupCapsule.ExternalUpdate();
                if (ModificationManager.AddToGroupCapsule.Command.IsEnabled)
                {
                    //Menu items for add to RigidBody Group
                    ModificationManager.AddAddToGroupCommandsToContextMenuStrip(this.ContextMenuStrip, dos, selection);
                }
                GranularModificationManager.AddToDistributionCapsule.ExternalUpdate();
                if (GranularModificationManager.AddToDistributionCapsule.Command.IsEnabled)
                {
                    //Menu items for add to distribution
                    ModificationManager.AddToDistCommandsToContextMenuStrip(this.ContextMenuStrip, dos, selection);
                }

                AddToTemplateCapsule addToTemplateCapsule = GranularModificationManager.AddToTemplateCapsule;
                addToTemplateCapsule.ExternalUpdate();
                if (addToTemplateCapsule.Command.IsEnabled && addToTemplateCapsule.Command.IsVisible)
                {
                    ModificationManager.AddCommandToContextMenuStrip(addToTemplateCapsule, this.ContextMenuStrip);
                }
                RemoveFromTemplateCapsule removeFromTemplateCapsule = GranularModificationManager.RemoveFromTemplateCapsule;
                removeFromTemplateCapsule.ExternalUpdate();
                if (removeFromTemplateCapsule.Command.IsEnabled && removeFromTemplateCapsule.Command.IsVisible)
                {
                    ModificationManager.AddCommandToContextMenuStrip(removeFromTemplateCapsule, this.ContextMenuStrip);
                }

                ModificationManager.AddToFigureSubMenuCapsule.ExternalUpdate();
                if (ModificationManager.AddToFigureSubMenuCapsule.Command.IsVisible)
                {
                    ModificationManager.AddAddToFigureCommandsToContextMenuStrip(this.ContextMenuStrip);
                }
                
                //Menu items for the rest
                foreach (TranslationCommandCapsule capsule in GetCapsulesFromSelection(true))
                {
                    if (capsule is UseInSequenceEditorSelectedCapsule)
                    {
                        ModificationManager.AddCheckCommandToContextMenuStrip(capsule, this.ContextMenuStrip);
                    }
                    else
                    {
                        ModificationManager.AddCommandToContextMenuStrip(capsule, this.ContextMenuStrip);
                    }
                }
                if (m_controller.CanChangeMotionControl(selection))
                {
                    ModificationManager.AddMotionControlCommandsToContextMenuStrip(this.ContextMenuStrip);
                }
                
                // Sorting commands appear only when the root simulation node is selected, matching
                // CanDoSorting.
                if (m_structureTreeView.SelectedNodes.Contains(m_simulationNode))
                {
                    //Menu items for Sorting
                    ModificationManager.AddCommandToContextMenuStrip(ModificationManager.SortingRigidBodyCapsule, this.ContextMenuStrip);
                    ModificationManager.AddCommandToContextMenuStrip(ModificationManager.SortingComponentCapsule, this.ContextMenuStrip);
                    ModificationManager.AddCommandToContextMenuStrip(ModificationManager.SortingConstraintCapsule, this.ContextMenuStrip);
                    ModificationManager.AddCommandToContextMenuStrip(GranularModificationManager.SortingSensorCapsule, this.ContextMenuStrip);
                }

                ModificationManager.AddCommandToContextMenuStrip(ModificationManager.RenameCapsule, this.ContextMenuStrip);
                this.ContextMenuStrip.Show(this.m_structureTreeView, e.Location);
                // The handler is attached after Show and removes itself on the first item click.
                this.ContextMenuStrip.ItemClicked += ContextMenuStrip_ItemClicked;
            }
            else
            {
                if (ContextMenuStrip != null)
                {
                    ContextMenuStrip.Dispose();
                }
            }
        }

        void ContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Acknowledge that the current structure command is from the structure panel so that it
            // doesn't get refreshed before it completes
            m_structureEditCommandActive = true;
            // Detaching here means each menu marks at most one panel edit.
            this.ContextMenuStrip.ItemClicked -= ContextMenuStrip_ItemClicked;
        }

      
        private void AfterExpand(object sender, TreeViewEventArgs args)
        {
        }
        
        //***********************************************************************************************
        //***********************************************************************************************
        //*************  FROM SELECTION TO CAPSULES *****************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        public static List<TranslationCommandCapsule> GetCapsulesFromSelection(bool fromSimulationStructure)
        {
            //Some of the capsules are always enabled even if technically they can't perform.  In that case they are just no-ops.

            List<TranslationCommandCapsule> capsulesFromSelection = new List<TranslationCommandCapsule>();
            // Builds the capsule list for a context menu: shared commands first, then Delete when
            // called from the structure tree or the locate and create commands otherwise, then
            // more shared ones. Each capsule is refreshed and kept only when it is enabled and
            // visible, so menu order follows this list.
            List<TranslationCommandCapsule> toReturn = new List<TranslationCommandCapsule>();

            //Applies to group and no-group option
            capsulesFromSelection.Add(ModificationManager.CreateGroupCapsule);
            capsulesFromSelection.Add(ModificationManager.CreateScriptCapsule);
            capsulesFromSelection.Add(ModificationManager.CreateAnalysisScriptCapsule);
            capsulesFromSelection.Add(ModificationManager.MergeCapsule);
            capsulesFromSelection.Add(ModificationManager.SplitCapsule);
            capsulesFromSelection.Add(ModificationManager.UseControlsSelectedCapsule);
            capsulesFromSelection.Add(ModificationManager.ConvertToHingeCapsule);
            capsulesFromSelection.Add(ModificationManager.ConvertToPrismaticCapsule);
            capsulesFromSelection.Add(ModificationManager.ConvertToCylindricalCapsule);
            capsulesFromSelection.Add(ModificationManager.EnableForSimulationCapsule);
            capsulesFromSelection.Add(ModificationManager.DisableForSimulationCapsule);
            capsulesFromSelection.Add(ModificationManager.SelectAllSimulatedObjectsCapsule);

            if (!fromSimulationStructure)
            {
                //Only applies to group option
                capsulesFromSelection.Add(ModificationManager.LocateInTreeCapsule);
                capsulesFromSelection.Add(ModificationManager.ConvertCableToSplineCapsule);
                capsulesFromSelection.Add(GranularModificationManager.CreateSensorCapsule);
                capsulesFromSelection.Add(GranularModificationManager.CreateEmitterCapsule);
            }
            else
            {
                capsulesFromSelection.Add(ModificationManager.DeleteSelectionCapsule);
            }
            capsulesFromSelection.Add(ModificationManager.SelectAllComponentsCapsule);
            capsulesFromSelection.Add(ModificationManager.SelectAllDesignBodiesCapsule);
            capsulesFromSelection.Add(ModificationManager.SelectAllRigidBodiesCapsule);
            capsulesFromSelection.Add(ModificationManager.ResetJointViolationCapsule);
            capsulesFromSelection.Add(ModificationManager.AddToScriptEditorCapsule);
            capsulesFromSelection.Add(ModificationManager.FlipConstraintCapsule);

            foreach (TranslationCommandCapsule toAdd in capsulesFromSelection)
            {
                toAdd.ExternalUpdate();
                if (toAdd.IsEnabled && toAdd.IsVisible)
                {
                    toReturn.Add(toAdd);
                }
            }

            return toReturn;
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //CREATE NODES
        //***********************************************************************************************
        //***********************************************************************************************

        private TreeNode CreateSimulationNode()
        {
            // Root label: the mode name in parentheses, inserted into the localized
            // SimulationStructureLabel format. CONSTRAINTS_BODIES and BODIES_CONSTRAINTS have no
            // case, so the format receives an empty string for them.
            string modeText = "";
            switch (m_structureMode)
            {
                case StructureMode.COMPONENTS:
                    modeText = Properties.Resources.SortingComponentText;
                    break;
                case StructureMode.BODIES:
                    modeText = Properties.Resources.SortingRigidBodyText;
                    break;
                case StructureMode.CONSTRAINTS:
                    modeText = Properties.Resources.SortingConstraintText;
                    break;
                case StructureMode.SENSORS:
                    modeText = Properties.Resources.SortingSensorsText;
                    break;
                default:
                    break;
            }

            if (modeText != "")
            {
                modeText = "(" + modeText + ")";
            }
            // Image index 0 is IMAGE_SIMULATION.
            return new TreeNode(string.Format(Properties.Resources.SimulationStructureLabel, modeText), 0, 0);
        }

        /// <summary>
        /// Creates a geometry node under parent for a mesh-backed geometry, with check and mixed
        /// state taken from the hierarchy, registers it in both indexes, and adds a conveyor-belt
        /// child when the mesh carries one. For deleted, dead or mesh-less geometry it returns null
        /// and registers nothing.
        /// </summary>
        private TreeNode CreateGeometryNode(TreeNode parent, GeometryWrapper geometry, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (geometry.IsDeleted || !geometry.PublicIsAlive)
            {
                return null;
            }
            TreeNode geometryNode = null;
            DesignBodyMesh dbm = geometry.DesignBodyMesh;
            if (dbm == null)
            {
                return null;
            }
            else
            {
                geometryNode = new TreeNode(geometry.DesignBodyMesh.Name, IMAGE_SOLID, IMAGE_SOLID);
            }
            // Checked follows the hierarchical enable state; Tag true selects the mixed glyph when
            // hierarchical disable is set.
            geometryNode.Checked = geometry.GetHierarchicalEnable(dos);
            geometryNode.Tag = geometry.GetHierarchicalDisable(dos) ? (bool?) true : null;
            m_nodesToGeometries[geometryNode] = geometry.Subject;
            geometryNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(geometry.Subject))
            {
                m_objectToNodeList[geometry.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[geometry.Subject].Add(geometryNode);

            parent.Nodes.Add(geometryNode);

            // Belt nodes are built here rather than in the loaders, so a belt appears under every
            // copy of its geometry.
            if (geometry.DesignBodyMesh != null) {
                ConveyorBeltWrapper conveyorBelt = dos.GetConveyorBeltWrapperFromDesignBodyMesh(geometry.DesignBodyMesh);
                if (conveyorBelt != null) {
                    CreateConveyorBeltNode(geometryNode, conveyorBelt, dos);
                }
            }
            return geometryNode;
        }

        /// <summary>
        /// Observer node with its hierarchical enable state. Observers get no mixed Tag, so a
        /// checked observer is always drawn as fully checked.
        /// </summary>
        private TreeNode CreateObserverNode(TreeNode parent, ObserverWrapper observer, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (observer.IsDeleted || !observer.PublicIsAlive)
            {
                return null;
            }
            TreeNode observerNode = new TreeNode(observer.Name, IMAGE_OBSERVER, IMAGE_OBSERVER);

            observerNode.Checked = observer.GetHierarchicalEnable(dos); ;
            m_nodesToObservers[observerNode] = observer.Subject;
            observerNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(observer.Subject))
            {
                m_objectToNodeList[observer.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[observer.Subject].Add(observerNode);
            parent.Nodes.Add(observerNode);

            return observerNode;
        }

        /// <summary>
        /// Chooses the script icon: read-only scripts use the analysis icons, and either kind
        /// switches to its grey icon when scripting is disabled, which also greys the text.
        /// Example: a read-only script with scripting off runs both branches and ends at
        /// IMAGE_PYTHON_ANALYSIS_SCRIPT_GRAY.
        /// </summary>
        private TreeNode CreatePythonScriptNode(TreeNode parent, PythonScriptWrapper pythonScript, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (pythonScript.IsDeleted || !pythonScript.PublicIsAlive)
            {
                return null;
            }
            TreeNode psNode = new TreeNode(pythonScript.Name, IMAGE_PYTHON_SCRIPT, IMAGE_PYTHON_SCRIPT);

            if (!pythonScript.Controller.IsScriptingEnabled)
            {
                psNode.ImageIndex = IMAGE_PYTHON_SCRIPT_GRAY;
                psNode.SelectedImageIndex = IMAGE_PYTHON_SCRIPT_GRAY;
            }

            if (pythonScript.ReadOnly)
            {//If Analysis Script Change the images to the analysis script images.
                psNode.ImageIndex = IMAGE_PYTHON_ANALYSIS_SCRIPT;
                psNode.SelectedImageIndex = IMAGE_PYTHON_ANALYSIS_SCRIPT;

                if (!pythonScript.Controller.IsScriptingEnabled)
                {
                    psNode.ImageIndex = IMAGE_PYTHON_ANALYSIS_SCRIPT_GRAY;
                    psNode.SelectedImageIndex = IMAGE_PYTHON_ANALYSIS_SCRIPT_GRAY;
                }
            }

            psNode.Checked = pythonScript.Enable; ;
            m_nodesToPythonScripts[psNode] = pythonScript.Subject;
            psNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!pythonScript.Controller.IsScriptingEnabled)
            {
                psNode.ForeColor = System.Drawing.Color.Gray;
            }
            if (!m_objectToNodeList.ContainsKey(pythonScript.Subject))
            {
                m_objectToNodeList[pythonScript.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[pythonScript.Subject].Add(psNode);
            parent.Nodes.Add(psNode);
            return psNode;
        }

        /// <summary>
        /// Picks the joint icon by type and motor state, then registers the node. Cylindrical
        /// joints show the motor icon when either the linear or the angular motor is on; hinge and
        /// prismatic test a single motor flag; lock, ball and distance have no motor variant. Any
        /// other type keeps index 0, the simulation image.
        /// </summary>
        private TreeNode CreateConstraintNode(TreeNode parent, ConstraintWrapper constraint, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (constraint.IsDeleted || !constraint.PublicIsAlive)
            {
                return null;
            }
            int imageIndex = 0;
            if (constraint.CType == ConstraintWrapper.ConstraintType.CYLINDRICAL) // cylindrical
            {
                if (constraint.LinearMotorEnabledWithAttribute || constraint.AngularMotorEnabledWithAttribute)
                {
                    imageIndex = IMAGE_CYLINDRICAL_CONSTRAINT_MOTOR;
                }
                else
                {
                    imageIndex = IMAGE_CYLINDRICAL_CONSTRAINT;
                }

            }
            else if (constraint.CType == ConstraintWrapper.ConstraintType.HINGE) // hinge
            {
                if (constraint.MotorEnabledWithAttribute)
                {
                    imageIndex = IMAGE_HINGE_CONSTRAINT_MOTOR;
                }
                else
                {
                    imageIndex = IMAGE_HINGE_CONSTRAINT;
                }

            }
            else if (constraint.CType == ConstraintWrapper.ConstraintType.PRISMATIC) // prismatic
            {
                if (constraint.MotorEnabledWithAttribute)
                {
                    imageIndex = IMAGE_PRISMATIC_CONSTRAINT_MOTOR;
                }
                else
                {
                    imageIndex = IMAGE_PRISMATIC_CONSTRAINT;
                }

            }
            else if (constraint.CType == ConstraintWrapper.ConstraintType.LOCK) // lock
            {
                imageIndex = IMAGE_LOCK_CONSTRAINT;
            }
            else if (constraint.CType == ConstraintWrapper.ConstraintType.BALL) // ball
            {
                imageIndex = IMAGE_BALL_CONSTRAINT;
            }
            else if(constraint.CType == ConstraintWrapper.ConstraintType.DISTANCE) // distance
            {
                imageIndex = IMAGE_DISTANCE_CONSTRAINT;
            }
            TreeNode constraintNode = new TreeNode(constraint.Name, imageIndex, imageIndex);
            m_nodesToConstraints[constraintNode] = constraint.Subject;
            constraintNode.Checked = constraint.GetHierarchicalEnable(dos);
            constraintNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(constraint.Subject))
            {
                m_objectToNodeList[constraint.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[constraint.Subject].Add(constraintNode);
            parent.Nodes.Add(constraintNode);
            return constraintNode;
        }
        
        /// <summary>
        /// Plain component node for the mirrored COMPONENTS layout, used for components that have
        /// no sub-rigid body. It is drawn checked and is not registered in any dictionary, so it
        /// maps to no object for selection, enabling or renaming.
        /// </summary>
        private TreeNode CreateComponentNode(TreeNode parent, IComponent component)
        {
            TreeNode componentNode = null;
            if (component.Content.Components.Count > 0)
            {
                componentNode = new TreeNode(component.Content.Master.Name, IMAGE_ASSEMBLY, IMAGE_ASSEMBLY);
            } else {
                componentNode = new TreeNode(component.Content.Master.Name, IMAGE_COMPONENT, IMAGE_COMPONENT);
            }
            componentNode.Checked = true;
            componentNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            parent.Nodes.Add(componentNode);
            return componentNode;
        }

        /// <summary>
        /// Same as CreateSubRigidBodyNode but with the assembly icon; LoadComponentRecursively uses
        /// it for sub-bodies whose component has child components.
        /// </summary>
        private TreeNode CreateSubRigidBodyAssemblyNode(TreeNode parent, SubRigidBodyWrapper sub, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (sub.IsDeleted || !sub.PublicIsAlive)
            {
                return null;
            }
            TreeNode subNode = new TreeNode(sub.Name, IMAGE_ASSEMBLY, IMAGE_ASSEMBLY);
            m_nodesToSubRigidBodies[subNode] = sub.Subject;
            subNode.Checked = sub.GetHierarchicalEnable(dos);
            subNode.Tag = sub.GetHierarchicalDisable(dos) ? (bool?) true : null;
            subNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(sub.Subject))
            {
                m_objectToNodeList[sub.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[sub.Subject].Add(subNode);
            parent.Nodes.Add(subNode);
            return subNode;
        }

        /// <summary>
        /// Sub-body node with the component icon and hierarchical check and mixed states,
        /// registered in both indexes. Returns null when the wrapper is deleted or not alive.
        /// </summary>
        private TreeNode CreateSubRigidBodyNode(TreeNode parent, SubRigidBodyWrapper sub, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (sub.IsDeleted || !sub.PublicIsAlive)
            {
                return null;
            }
            TreeNode subNode = new TreeNode(sub.Name, IMAGE_COMPONENT, IMAGE_COMPONENT);
            m_nodesToSubRigidBodies[subNode] = sub.Subject;
            subNode.Checked = sub.GetHierarchicalEnable(dos);
            subNode.Tag = sub.GetHierarchicalDisable(dos) ? (bool?) true : null;
            subNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(sub.Subject))
            {
                m_objectToNodeList[sub.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[sub.Subject].Add(subNode);
            parent.Nodes.Add(subNode);
            return subNode;
        }

        /// <summary>
        /// Group node with hierarchical check and mixed states. It starts empty;
        /// LoadStructureRigidBodies later moves the children's nodes under it.
        /// </summary>
        private TreeNode CreateGroupNode(TreeNode parent, BodyGroupWrapper group, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (group.IsDeleted || !group.PublicIsAlive)
            {
                return null;
            }
            TreeNode rigidBodyNode = new TreeNode(group.Name, IMAGE_GROUP, IMAGE_GROUP);
            m_nodesToGroups[rigidBodyNode] = group.Subject;
            rigidBodyNode.Checked = group.GetHierarchicalEnable(dos);
            rigidBodyNode.Tag = group.GetHierarchicalDisable(dos) ? (bool?) true : null;
            rigidBodyNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(group.Subject))
            {
                m_objectToNodeList[group.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[group.Subject].Add(rigidBodyNode);
            parent.Nodes.Add(rigidBodyNode);
            return rigidBodyNode;
        }

        /// <summary>
        /// Rigid-body node whose icon depends on MotionControl; values other than 1 and 2 use the
        /// plain rigid-body icon.
        /// </summary>
        private TreeNode CreateRigidBodyNode(TreeNode parent, RigidBodyWrapper rigidBody, DynamicsObjects dos)
        {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (rigidBody.IsDeleted || !rigidBody.PublicIsAlive)
            {
                return null;
            }
            TreeNode rigidBodyNode;
            if (rigidBody.MotionControl == 1) // static
            {
                rigidBodyNode = new TreeNode(rigidBody.Name, IMAGE_RIGIDBODY_STATIC, IMAGE_RIGIDBODY_STATIC);
            }
            else if (rigidBody.MotionControl == 2) // kinematic
            {
                rigidBodyNode = new TreeNode(rigidBody.Name, IMAGE_RIGIDBODY_KINEMATIC, IMAGE_RIGIDBODY_KINEMATIC);
            }
            else
            {
                rigidBodyNode = new TreeNode(rigidBody.Name, IMAGE_RIGIDBODY, IMAGE_RIGIDBODY);
            }
            rigidBodyNode.Checked = rigidBody.GetHierarchicalEnable(dos);
            rigidBodyNode.Tag = rigidBody.GetHierarchicalDisable(dos) ? (bool?) true : null;
            rigidBodyNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            m_nodesToRigidBodies[rigidBodyNode] = rigidBody.Subject;
            if (!m_objectToNodeList.ContainsKey(rigidBody.Subject))
            {
                m_objectToNodeList[rigidBody.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[rigidBody.Subject].Add(rigidBodyNode);
            parent.Nodes.Add(rigidBodyNode);
            return rigidBodyNode;
        }

        /// <summary>
        /// Node for rigid bodies that belong to no joint. It starts checked, maps to no object, and
        /// is attached by LoadStructureConstraints.
        /// </summary>
        private TreeNode CreateUnConstrainedNode()
        {
            return new TreeNode(Properties.Resources.UnconstrainedBodies, IMAGE_NO_CONSTRAINT, IMAGE_NO_CONSTRAINT)
            {
                Checked = true,
                NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular)
            };
        }

        /// <summary>
        /// Belt node whose check comes from the belt's own Enable flag rather than from a
        /// hierarchical state.
        /// </summary>
        private TreeNode CreateConveyorBeltNode(TreeNode parent, ConveyorBeltWrapper conveyorBelt, DynamicsObjects dos) {
            // This can happen when a conveyorBelt has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (conveyorBelt.IsDeleted || !conveyorBelt.PublicIsAlive) {
                return null;
            }
            TreeNode conveyorBeltNode = new TreeNode(conveyorBelt.Name, IMAGE_CONVEYORBELT, IMAGE_CONVEYORBELT);
            conveyorBeltNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            conveyorBeltNode.Checked = conveyorBelt.Enable;
            m_nodesToConveyorBelts[conveyorBeltNode] = conveyorBelt.Subject;
            if (!m_objectToNodeList.ContainsKey(conveyorBelt.Subject)) {
                m_objectToNodeList[conveyorBelt.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[conveyorBelt.Subject].Add(conveyorBeltNode);
            parent.Nodes.Add(conveyorBeltNode);
            return conveyorBeltNode;
        }

        /// <summary>
        /// Template node under a given parent. It sets no check state and, through
        /// shouldDrawCheckBox, gets no check box drawn.
        /// </summary>
        private TreeNode CreateTemplateNode(TreeNode parent, TemplateWrapper template, DynamicsObjects dos) {
            if (template.IsDeleted || !template.PublicIsAlive) {
                return null;
            }
            TreeNode templateNode = new TreeNode(template.Name, IMAGE_SHAPE_MODEL, IMAGE_SHAPE_MODEL);
            m_nodesToTemplates[templateNode] = template.Subject;
            templateNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(template.Subject)) {
                m_objectToNodeList[template.Subject] = new List<TreeNode>();
            }
            m_objectToNodeList[template.Subject].Add(templateNode);
            parent.Nodes.Add(templateNode);
            return templateNode;
        }

        /// <summary>
        /// Creates the template library node under the root and moves into it every node of each
        /// valid template's rigid body, wherever the loaders placed it. It must run after the mode
        /// loader, because it finds only bodies that already have nodes.
        /// </summary>
        private TreeNode CreateTemplatesNode(TreeNode parent, DynamicsObjects dos)
        {
            m_templatesNode = new TreeNode(Properties.Resources.TemplateLibraryText, IMAGE_SHAPE_LIBRARY, IMAGE_SHAPE_LIBRARY);
            m_templatesNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Bold);
            parent.Nodes.Add(m_templatesNode);
            foreach (TemplateWrapper template in dos.Templates)
            {
                if (template.RigidBodyWrapper != null && SpaceClaimUtils.IsValid(template.RigidBodyWrapper) && !template.IsDeleted && m_objectToNodeList.ContainsKey(template.RigidBodyWrapper.Subject))
                {
                    foreach (TreeNode node in m_objectToNodeList[template.RigidBodyWrapper.Subject])
                    {
                        // The node is removed from its old parent before being added, so it sits
                        // in one collection. It keeps its dictionary entries and still behaves as
                        // a rigid-body node.
                        node.Parent.Nodes.Remove(node);
                        m_templatesNode.Nodes.Add(node);
                    }
                }
            }
            return m_templatesNode;
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //LOAD STRUCTURE****************************************************************************************
        //***********************************************************************************************
        //***********************************************************************************************/

        void LoadStructure(TreeNode parentNode, Document doc, StructureMode mode)
        {
            // Loads the DynamicsObjects, sets the selection mode and runs the mode's loader, then
            // adds the mode-independent nodes and the template library. When the document has no
            // simulation wrapper nothing is loaded and only the root remains.
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(doc);
            if (dos.SimWrapper != null)
            {
                if (mode == StructureMode.BODIES)
                {
                    m_structureTreeView.SelectionMode = TreeViewSelectionMode.MultiSelectSameLevel;
                    LoadStructureRigidBodies(parentNode, dos);
                }
                else if (mode == StructureMode.CONSTRAINTS)
                {
                    m_structureTreeView.SelectionMode = TreeViewSelectionMode.MultiSelectSameLevel;
                    LoadStructureConstraints(parentNode, dos);
                }
                else if (mode == StructureMode.COMPONENTS)
                {
                    // Only the mirrored component layout allows nodes at different levels to be
                    // selected together; the other layouts limit multi-select to one level.
                    m_structureTreeView.SelectionMode = TreeViewSelectionMode.MultiSelect;
                    LoadMirroredStructure(parentNode, doc.MainPart, dos);
                }
                else if (mode == StructureMode.SENSORS)
                {
                    m_structureTreeView.SelectionMode = TreeViewSelectionMode.MultiSelectSameLevel;
                    LoadStructureSensors(parentNode, dos);
                }
                // SENSORS mode adds its sensors through its loader and shows nothing else. Other
                // modes append emitters, sensors, surface modifiers and particle systems at the
                // root after their own nodes.
                if (mode != StructureMode.SENSORS) {
                    AddEmittersToStructure(parentNode, dos);
                    AddSensorsToStructure(parentNode, dos);
                    AddSurfaceModifiersToStructure(parentNode, dos);
                    foreach (ParticleSystemWrapper particleSystem in dos.ParticleSystems)
                    {
                        CreateParticleSystemNode(parentNode, particleSystem, dos);
                    }
                }
                // The library exists only while granular features are active; otherwise the field
                // is cleared, so hover, drag-drop and selection comparisons against it fail.
                if (StructureUtils.IsGranularActivated(doc))
                {
                    this.CreateTemplatesNode(parentNode, dos);
                }
                else
                {
                    this.m_templatesNode = null;
                }
                // Runs after all nodes exist, so expansion can be restored for every object that
                // was open in the previous rebuild.
                UpdateExpand();
            }
        }

        /// <summary>
        /// For each object present in both indexes, expands all its new nodes when its first old
        /// node was expanded. Objects new to this rebuild, or with an empty old list, keep their
        /// default state. Nodes are only opened here, never collapsed.
        /// </summary>
        private void UpdateExpand()
        {
            foreach(CustomObject co in m_objectToNodeList.Keys)
            {
                List<TreeNode> oldValueList;
                if (m_oldObjectToNodeList.TryGetValue(co, out oldValueList))
                {
                    if (oldValueList.Count > 0)
                    {
                        foreach (TreeNode tn in m_objectToNodeList[co])
                        {
                            if (oldValueList.ElementAt(0).IsExpanded)
                            {
                                tn.Expand();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each emitter with a live mesh gets a root node and a copy of its geometry node under it.
        /// </summary>
        private void AddEmittersToStructure(TreeNode parentNode, DynamicsObjects cos) {
            foreach (KeyValuePair<DesignBodyKey, EmitterWrapper> pair in cos.DesignBodyMeshesToEmitters) {
                EmitterWrapper emitter = pair.Value;
                TreeNode parent = null;
                if (!emitter.IsDeleted && emitter.DesignBodyMesh != null && !emitter.DesignBodyMesh.IsDeleted) {
                    parent = CreateEmitterNode(parentNode, emitter, cos);                       //This has to occur before CreateGeometryNode()
                    CreateGeometryNode(parent, cos.DesignBodyMeshesToGeoms[pair.Key], cos);    //so that the geometry(child) can find the emitter(parent).
                }
            }
        }

        /// <summary>
        /// Adds a root node for each sensor whose mesh and mesh parent are valid, with the mesh's
        /// geometry node beneath it. The outer test skips all sensors when there is no geometry at
        /// all.
        /// </summary>
        private void AddSensorsToStructure(TreeNode parentNode, DynamicsObjects cos)
        {
            if (cos.DesignBodyMeshesToGeoms.Count > 0) {
                foreach (KeyValuePair<DesignBodyKey, SensorWrapper> pair in cos.DesignBodyMeshesToSensors)
                {
                    SensorWrapper sensor = pair.Value;
                    TreeNode parent = null;
                    if (!sensor.IsDeleted && SpaceClaimUtils.IsValid(sensor.DesignBodyMesh) &&
                        SpaceClaimUtils.IsValid(sensor.DesignBodyMesh.Parent))
                    {
                        parent = CreateSensorNode(parentNode, sensor, cos);
                        CreateGeometryNode(parent, cos.DesignBodyMeshesToGeoms[pair.Key], cos);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the sensors, with validity tested only on the mesh.
        /// </summary>
        private void AddSurfaceModifiersToStructure(TreeNode parentNode, DynamicsObjects cos)
        {
            if (cos.DesignBodyMeshesToGeoms.Count > 0) {
                foreach (KeyValuePair<DesignBodyKey, SurfaceModifierWrapper> pair in cos.DesignBodyMeshesToSurfaceModifiers)
                {
                    SurfaceModifierWrapper smw = pair.Value;
                    if (!smw.IsDeleted && SpaceClaimUtils.IsValid(smw.DesignBodyMesh))
                    {
                        TreeNode parent = null;
                        parent = CreateSurfaceModifierNode(parentNode, smw, cos);
                        CreateGeometryNode(parent, cos.DesignBodyMeshesToGeoms[pair.Key], cos);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the BODIES layout in stages whose order matters: group nodes, rigid bodies with
        /// sub-bodies and geometry, then scripts; then group children are moved under their groups;
        /// then joints and observers are attached to whatever sub-body nodes exist, so they follow
        /// bodies into groups; finally sensors are added under rigid bodies. Expansion is restored
        /// before and after the sensors.
        /// </summary>
        private void LoadStructureRigidBodies(TreeNode parentNode, DynamicsObjects dos)
        {
            foreach (BodyGroupWrapper group in dos.BodyGroups)
            {
                CreateGroupNode(parentNode, group, dos);
            }
            foreach (RigidBodyWrapper rigidBody in dos.RigidBodies)
            {
                List<SubRigidBodyWrapper> subRigidBodies = rigidBody.SubRigidBodyWrappers;
                TreeNode rigidBodyNode = CreateRigidBodyNode(parentNode, rigidBody, dos);
                if (rigidBodyNode != null)
                {
                    foreach (SubRigidBodyWrapper sub in subRigidBodies)
                    {
                        TreeNode subNode = CreateSubRigidBodyNode(rigidBodyNode, sub, dos);
                        IComponent comp = sub.Component;
                        if (comp != null)
                        {
                            foreach (DesignBodyKey key in comp.BodyMeshes().Select(b => new DesignBodyKey(b)))
                            {
                                if (dos.DesignBodyMeshesToGeoms.ContainsKey(key))
                                {
                                    CreateGeometryNode(subNode, dos.DesignBodyMeshesToGeoms[key], dos);
                                }
                            }
                        }
                    }
                }
            }

            foreach (PythonScriptWrapper pythonscript in dos.PythonScripts)
            {
                CreatePythonScriptNode(parentNode, pythonscript, dos);
            }

            // Children are collected before being moved. Moving a node carries its subtree, so a
            // nested group's contents travel with it.
            foreach(BodyGroupWrapper group in dos.BodyGroups) //Last thing before we update groups, foreach group:
            {
                List<ICustomObject> children = group.GetAllChildren();
                // The first node is used because in this layout each group gets a single node.
                TreeNode groupNode = m_objectToNodeList[group.Subject][0];
                foreach (ICustomObject Child in children)      //foreach child:
                {
                    if (!Child.IsDeleted && m_objectToNodeList.ContainsKey(Child.Master))
                    {
                        foreach(TreeNode childnode in m_objectToNodeList[Child.Master])
                        {
                            // The child is detached from its current parent, root or another
                            // group, before being added, so it appears once, inside the group.
                            childnode.Parent.Nodes.Remove(childnode); //- Remove child from everywhere,
                            groupNode.Nodes.Add(childnode);           //- Add child to group
                        }
                    }
                }
            }

            // A joint gets a node under every node of its base sub-body and every node of its
            // attachment sub-body, so a joint between two bodies appears twice and both copies
            // share one object entry.
            foreach (ConstraintWrapper joint in dos.Constraints)
            {
                if (joint.Base != null)
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(joint.Base, out sub))
                    {
                        if (m_objectToNodeList.ContainsKey(sub.Subject))
                        {
                            foreach (TreeNode node in m_objectToNodeList[sub.Subject])
                            {
                                CreateConstraintNode(node, joint, dos);
                            }
                        }
                    }
                }
                if (joint.Attachment != null)
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(joint.Attachment, out sub))
                    {
                        if (m_objectToNodeList.ContainsKey(sub.Subject))
                        {
                            foreach (TreeNode node in m_objectToNodeList[sub.Subject])
                            {
                                CreateConstraintNode(node, joint, dos);
                            }
                        }
                    }
                }
            }
            // Observers with no attachment, or attached to a component that is not a sub-rigid
            // body, go under the root; otherwise one copy goes under each node of the attached
            // sub-body.
            foreach (ObserverWrapper observer in dos.Observers)
            {
                List<TreeNode> parents = new List<TreeNode>();
                if (observer.Attachment == null)
                {
                    parents.Add(m_simulationNode);
                }
                else
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(observer.Attachment, out sub))
                    {
                        if (m_objectToNodeList.ContainsKey(sub.Subject))
                        {
                            parents.AddRange(m_objectToNodeList[sub.Subject]);
                        }
                    }
                    else
                    {// no subrigidbody for this comp
                        parents.Add(m_simulationNode);
                    }
                }

                foreach (TreeNode node in parents)
                {
                    CreateObserverNode(node, observer, dos);
                }
            }   

            UpdateExpand();

            // Sensor geometry sits under sub-body nodes at this point, so Parent.Parent is the
            // rigid-body node, and a sensor node is added there for each such geometry copy. The
            // root sensor nodes come later from AddSensorsToStructure.
            foreach (SensorWrapper sensor in dos.DesignBodyMeshesToSensors.Values)
            {
                if (sensor.DesignBodyMesh != null)
                {
                    CustomObject geometry = dos.DesignBodyMeshesToGeoms[
                        new DesignBodyKey(sensor.DesignBodyMesh)].Subject;
                    if (geometry != null)
                    {
                        if (m_objectToNodeList.ContainsKey(geometry))
                        {
                            foreach (TreeNode node in m_objectToNodeList[geometry])
                            {
                                // Geometry directly under the root has no grandparent; the null
                                // test skips it.
                                if (node.Parent.Parent != null &&
                                    m_nodesToRigidBodies.ContainsKey(node.Parent.Parent))
                                {
                                    CreateSensorNode(node.Parent.Parent, sensor, dos);
                                }
                            }
                        }
                    }
                    
                }   
            }

            UpdateExpand();
        }
        
        /// <summary>
        /// Adds a rigid-body node with its sub-bodies, their geometry and the observers attached to
        /// each sub-body, under a joint or the unconstrained node. Observers are scanned once per
        /// sub-body.
        /// </summary>
        private void LoadStructureConstraintWithRigidBody(RigidBodyWrapper rigidBody, TreeNode constraintNode, DynamicsObjects dos) {
            // This can happen when the object has been removed from the doc after state was
            // read but before the simulation structure is created.
            if (rigidBody.IsDeleted || !rigidBody.PublicIsAlive) {
                return;
            }
            TreeNode rigidBodyNode = CreateRigidBodyNode(constraintNode, rigidBody, dos);
            foreach (SubRigidBodyWrapper sub in rigidBody.SubRigidBodyWrappers)
            {
                TreeNode subNode = CreateSubRigidBodyNode(rigidBodyNode, sub, dos);
                IComponent comp = sub.Component;
                if (comp != null)
                {
                    foreach (DesignBodyKey key in comp.BodyMeshes().Select(d => new DesignBodyKey(d)))
                    {
                        if (dos.DesignBodyMeshesToGeoms.ContainsKey(key))
                        {
                            CreateGeometryNode(subNode, dos.DesignBodyMeshesToGeoms[key], dos);
                        }
                    }
                }
                foreach(ObserverWrapper observer in dos.Observers)
                {
                    if(observer.GetSubRigidBodyAttachment(dos).Subject == sub.Subject)
                    {
                        CreateObserverNode(subNode, observer, dos);
                    }
                }
            }
        }
        
        /// <summary>
        /// Resolves a constrained component to its rigid body, takes that body off the
        /// unconstrained list and shows it under the joint. Components without a sub-rigid body are
        /// ignored.
        /// </summary>
        private void LoadStructureConstraintWithComponent(IComponent component, TreeNode constraintNode, List<RigidBodyWrapper> unconstrainedBodies, DynamicsObjects dos)
        {
            Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> rigidBodiesToSubs = dos.SubsToRigidBody;
            SubRigidBodyWrapper sub = null;
            if (dos.ICompToSubRigidBodies.TryGetValue(component, out sub))
            {
                RigidBodyWrapper rigidBody = rigidBodiesToSubs[sub];
                // Only live bodies are taken off, so a dead body stays on the list;
                // LoadStructureConstraintWithRigidBody then skips it wherever it is loaded.
                if (!rigidBody.IsDeleted && rigidBody.PublicIsAlive) {
                    unconstrainedBodies.Remove(rigidBody);
                }
                LoadStructureConstraintWithRigidBody(rigidBody, constraintNode, dos);
            }
        }

        /// <summary>
        /// CONSTRAINTS layout: each joint at the root with its base and attachment bodies beneath,
        /// then bodies in no joint under the unconstrained node, then scripts. Example: bodies A, B
        /// and C with one joint between A and B put A and B under the joint and C under the
        /// unconstrained node.
        /// </summary>
        private void LoadStructureConstraints(TreeNode parentNode, DynamicsObjects dos) {
            List<RigidBodyWrapper> unconstrainedBodies = new List<RigidBodyWrapper>(dos.RigidBodies);
            List<PythonScriptWrapper> psws = new List<PythonScriptWrapper>(dos.PythonScripts);

            foreach (ConstraintWrapper constraint in dos.Constraints) {
                TreeNode constraintNode = CreateConstraintNode(parentNode, constraint, dos);
                if (constraintNode == null) {
                    continue;
                }

                if (constraint.Base != null)
                {
                    LoadStructureConstraintWithComponent(constraint.Base, constraintNode, unconstrainedBodies, dos);
                }
                if (constraint.Attachment != null)
                {
                    LoadStructureConstraintWithComponent(constraint.Attachment, constraintNode, unconstrainedBodies, dos);
                }
            }
            if (unconstrainedBodies.Count > 0)
            {
                // Cleared before filling, so it holds only the bodies found in this pass.
                this.m_unconstrainedNode.Nodes.Clear();
                parentNode.Nodes.Add(this.m_unconstrainedNode);
                foreach (RigidBodyWrapper rigidBody in unconstrainedBodies)
                    {
                    LoadStructureConstraintWithRigidBody(rigidBody, this.m_unconstrainedNode, dos);
                }
            }
            foreach (PythonScriptWrapper psw in psws) {
                CreatePythonScriptNode(parentNode, psw, dos);
            }
            UpdateExpand();
        }

        /// <summary>
        /// Adds the rigid body of a sub-body and that component's geometry as children of the given
        /// node; nothing is added when the sub-body has no component.
        /// </summary>
        private void LoadComponentWithObjects(TreeNode parent, SubRigidBodyWrapper subRigidBody, DynamicsObjects dos)
        {
            Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> rigidBodiesToSubs = dos.SubsToRigidBody;
            IComponent component = subRigidBody.Component;
            if (component != null)
            {
                TreeNode compNode = CreateRigidBodyNode(parent, rigidBodiesToSubs[subRigidBody], dos);
                foreach (DesignBodyKey key in component.BodyMeshes().Select(d => new DesignBodyKey(d)))
                {
                    if (dos.DesignBodyMeshesToGeoms.ContainsKey(key))
                    {
                        CreateGeometryNode(compNode, dos.DesignBodyMeshesToGeoms[key], dos);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the document's component tree depth-first, creating one node per live component: a
        /// sub-body node when the component is simulated, a plain component node otherwise. Child
        /// components are loaded before the rigid-body node and its geometry, so they come first
        /// under each node.
        /// </summary>
        private void LoadComponentRecursively(TreeNode parentNode, IPart part, DynamicsObjects dos)
        {
            TreeNode newParent = null;
            if (!part.IsDeleted) {
                foreach (IComponent component in part.Components)
                {
                    if (!component.IsDeleted)
                    {
                        if (dos.ICompToSubRigidBodies.ContainsKey(component))
                        {
                            // The null-conditional chain treats missing content or component lists
                            // as having no children.
                            if (component.Content?.Components?.Count > 0)
                            {
                                newParent = CreateSubRigidBodyAssemblyNode(parentNode, dos.ICompToSubRigidBodies[component], dos);
                            }
                            else
                            {
                                newParent = CreateSubRigidBodyNode(parentNode, dos.ICompToSubRigidBodies[component], dos);
                            }
                        }
                        else
                        {
                            newParent = CreateComponentNode(parentNode, component);
                        }
                        if (component.Content?.Components?.Count > 0)
                        {
                            LoadComponentRecursively(newParent, component.Content, dos);
                        }
                        if (dos.ICompToSubRigidBodies.ContainsKey(component))
                        {
                            LoadComponentWithObjects(newParent, dos.ICompToSubRigidBodies[component], dos);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// COMPONENTS layout: the document's component tree first, then joints under the sub-body
        /// nodes they connect, on both sides as in the BODIES layout, then scripts at the root.
        /// </summary>
        private void LoadMirroredStructure(TreeNode parentNode, IPart part, DynamicsObjects dos)
        {
            LoadComponentRecursively(parentNode, part, dos);
            foreach(ConstraintWrapper constraint in dos.Constraints)
            { //Default case for already having a joint.
                if (constraint.Base != null)
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(constraint.Base, out sub))
                    {
                        foreach (TreeNode node in m_objectToNodeList[sub.Subject])
                        {
                            CreateConstraintNode(node, constraint, dos);
                        }
                    }
                }
                if (constraint.Attachment != null)
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(constraint.Attachment, out sub))
                    {
                        foreach (TreeNode node in m_objectToNodeList[sub.Subject])
                        {
                            CreateConstraintNode(node, constraint, dos);
                        }
                    }
                }
            }
            
            foreach(PythonScriptWrapper psw in dos.PythonScripts) {
                CreatePythonScriptNode(parentNode, psw, dos);
            }

            UpdateExpand();
        }

        /// <summary>
        /// Flat component layout: one sub-body node per sub-rigid body with its rigid body and
        /// geometry beneath, then joints under the sub-body nodes they connect.
        /// </summary>
        private void LoadStructureComponents(TreeNode parentNode, DynamicsObjects dos)
        {
            Dictionary<SubRigidBodyWrapper, RigidBodyWrapper> rigidBodiesToSubs = dos.SubsToRigidBody;
            foreach (SubRigidBodyWrapper subRigidBody in dos.ICompToSubRigidBodies.Values)
            {
                TreeNode compNode = CreateSubRigidBodyNode(parentNode, subRigidBody, dos);
                IComponent comp = subRigidBody.Component;
                if (comp != null)
                {
                    CreateRigidBodyNode(compNode, rigidBodiesToSubs[subRigidBody], dos);
                    foreach (DesignBodyKey key in comp.BodyMeshes().Select(d => new DesignBodyKey(d)))
                    {
                        if (dos.DesignBodyMeshesToGeoms.ContainsKey(key))
                        {
                            CreateGeometryNode(compNode, dos.DesignBodyMeshesToGeoms[key], dos);
                        }
                    }
                }
            }

            foreach (ConstraintWrapper constraint in dos.Constraints)
            { //Default case for already having a joint.
                if (constraint.Base != null)
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(constraint.Base, out sub))
                    {
                        foreach (TreeNode node in m_objectToNodeList[sub.Subject])
                        {
                            CreateConstraintNode(node, constraint, dos);
                        }
                    }
                }
                if (constraint.Attachment != null)
                {
                    SubRigidBodyWrapper sub = null;
                    if (dos.ICompToSubRigidBodies.TryGetValue(constraint.Attachment, out sub))
                    {
                        foreach (TreeNode node in m_objectToNodeList[sub.Subject])
                        {
                            CreateConstraintNode(node, constraint, dos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SENSORS layout: root-level sensor nodes with their geometry; apart from the template
        /// library, LoadStructure adds nothing else.
        /// </summary>
        private void LoadStructureSensors(TreeNode parentNode, DynamicsObjects co) {
            AddSensorsToStructure(parentNode, co);
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  Tree View Editing  *************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        void AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Applies an in-place rename to the object behind the node as a named task, then
            // schedules rebuilds. A null label means the edit was cancelled and nothing else
            // happens. A label that is empty after trimming renames nothing but still schedules
            // the forced rebuild at the end.
            this.m_structureTreeView.LabelEdit = false;
            if (e.Label == null)
            {
                return;
            }

            // Only leading and trailing spaces are removed; the rest of the name is stored as
            // typed.
            string newName = e.Label.Trim();

            //Need to ensure some checks;
            if (newName.Length > 0)
            {
                //Change the name depending on the object
                if (m_nodesToRigidBodies.ContainsKey(e.Node))
                {
                    CustomObject rigidBodyCO = m_nodesToRigidBodies[e.Node];
                    RigidBodyWrapper rbWrapper = CustomWrapper<RigidBodyWrapper>.GetWrapper(rigidBodyCO);
                    SimulationController controller = rbWrapper.Controller;
                    // Each rename runs as its own task whose description carries the old and new
                    // names.
                    SpaceClaimUtils.ExecuteTask("RigidBody Name Change from '" + rbWrapper.Name + "' to '" + newName + "'", () =>
                    {
                        rbWrapper.Name = newName;
                    });
                    //Update the driving simulation.
                    if (controller != null)
                    {
                        // Rigid-body renames also signal a scene change to the running simulation.
                        controller.SimulationData.SimulationController.signalSceneChanged();
                    }
                }
                else if (m_nodesToConstraints.ContainsKey(e.Node))
                {
                    CustomObject constraintCO = m_nodesToConstraints[e.Node];
                    ConstraintWrapper cWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(constraintCO);
                    SpaceClaimUtils.ExecuteTask("Joint Name Change from '" + cWrapper.Name + "' to '" + newName + "'", () =>
                    {
                        cWrapper.Name = newName;
                    });
                }
                else if (m_nodesToGroups.ContainsKey(e.Node))
                {
                    CustomObject groupCO = m_nodesToGroups[e.Node];
                    BodyGroupWrapper cWrapper = CustomWrapper<BodyGroupWrapper>.GetWrapper(groupCO);
                    SpaceClaimUtils.ExecuteTask("Group Name Change from '" + cWrapper.Name + "' to '" + newName + "'", () =>
                    {
                        cWrapper.Name = newName;
                    });
                }
                else if (m_nodesToConveyorBelts.ContainsKey(e.Node))
                {
                    CustomObject conveyorBeltCO = m_nodesToConveyorBelts[e.Node];
                    ConveyorBeltWrapper cWrapper = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(conveyorBeltCO);
                    SpaceClaimUtils.ExecuteTask("Conveyor Belt Name Change from '" + cWrapper.Name + "' to '" + newName + "'", () =>
                    {
                        cWrapper.Name = newName;
                    });
                }
                else if (m_nodesToPythonScripts.ContainsKey(e.Node))
                {
                    CustomObject psCO = m_nodesToPythonScripts[e.Node];
                    PythonScriptWrapper cWrapper = CustomWrapper<PythonScriptWrapper>.GetWrapper(psCO);
                    SpaceClaimUtils.ExecuteTask("Python Script Name Change from '" + cWrapper.Name + "' to '" + newName + "'", () =>
                    {
                        cWrapper.Name = newName;
                    });
                }
                else if (m_nodesToObservers.ContainsKey(e.Node))
                {
                    CustomObject observerCO = m_nodesToObservers[e.Node];
                    ObserverWrapper cWrapper = CustomWrapper<ObserverWrapper>.GetWrapper(observerCO);
                    SpaceClaimUtils.ExecuteTask("Observer Name Change from '" + cWrapper.Name + "' to '" + newName + "'", () =>
                    {
                        cWrapper.Name = newName;
                    });
                }
                else if (m_nodesToEmitters.ContainsKey(e.Node))
                {
                    CustomObject emitterCO = m_nodesToEmitters[e.Node];
                    EmitterWrapper eWrapper = CustomWrapper<EmitterWrapper>.GetWrapper(emitterCO);
                    SpaceClaimUtils.ExecuteTask("Emitter Name Change from '" + eWrapper.Name + "' to '" + newName + "'", () => {
                        eWrapper.Name = newName;
                    });
                }
                else if (m_nodesToParticleSystems.ContainsKey(e.Node))
                {
                    CustomObject systemCO = m_nodesToParticleSystems[e.Node];
                    ParticleSystemWrapper sWrapper = CustomWrapper<ParticleSystemWrapper>.GetWrapper(systemCO);
                    SpaceClaimUtils.ExecuteTask("ParticleSystem Name Change from '" + sWrapper.Name + "' to '" + newName + "'", () => {
                        sWrapper.Name = newName;
                    });
                }
                else if (m_nodesToSensors.ContainsKey(e.Node))
                {
                    CustomObject sensorCO = m_nodesToSensors[e.Node];
                    SensorWrapper sWrapper = CustomWrapper<SensorWrapper>.GetWrapper(sensorCO);
                    SpaceClaimUtils.ExecuteTask("Sensor Name Change from '" + sWrapper.Name + "' to '" + newName + "'", () => {
                        sWrapper.Name = newName;
                    });
                }
                else if (m_nodesToSurfaceModifiers.ContainsKey(e.Node))
                {
                    CustomObject surfaceCO = m_nodesToSurfaceModifiers[e.Node];
                    SurfaceModifierWrapper sWrapper = CustomWrapper<SurfaceModifierWrapper>.GetWrapper(surfaceCO);
                    SpaceClaimUtils.ExecuteTask("SurfaceModifier Name Change from '" + sWrapper.Name + "' to '" + newName + "'", () => {
                        sWrapper.Name = newName;
                    });
                }
                // The rebuild is posted rather than run here because it clears every node,
                // including the one whose edit event is still being handled. This rebuild respects
                // passive mode; the one below forces one.
                System.Windows.Forms.Application.OpenForms[0].BeginInvoke((Action)(() =>
                {
                    this.SetFromData();
                }));
            }
            SpaceClaimUtils.BeginInvoke(() =>
            {
                this.SetFromData(false, false, true);
            });
        }

        /// <summary>
        /// Writes each node's text to the log, depth-first; it does not change the tree.
        /// </summary>
        private void PrintNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                Logger.Info(null, node.Text);
                PrintNodes(node.Nodes);
            }
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  Resize *************************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        void ParentSizeChanged(object sender, EventArgs e)
        {
            // Keeps the tree filling its parent whenever the parent is resized.
            this.DoResize();
        }

        /// <summary>
        /// Sizes this control and its tree to the parent; like InitializeComponent it needs a
        /// parent to be set.
        /// </summary>
        private void DoResize()
        {
            this.SuspendLayout();
            Control parent = this.Parent;
            this.Size = parent.Size;
            m_structureTreeView.Size = this.Size;
            this.ResumeLayout(false);
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  DRAG DROP  *********************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        void TreeDragEnter(object sender, DragEventArgs e)
        {
            // Any drag over the tree shows the move cursor; TreeDragDropExecute decides whether a
            // drop does anything.
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Marks the drop as a panel edit before running it, so the resulting model change
        /// refreshes the tree even in passive mode.
        /// </summary>
        void TreeDragDrop(object sender, DragEventArgs e)
        {
            m_structureEditCommandActive = true;
            this.TreeDragDropExecute(sender, e);
        }

        /// <summary>
        /// Dispatches a drop by the kind of node under the cursor. Nothing happens when no node is
        /// hit, when the data is not a node collection, when a single node is dropped on itself, or
        /// when the document is locked. Destination kinds without a branch, such as emitters or
        /// scripts, do nothing.
        /// </summary>
        void TreeDragDropExecute(object sender, DragEventArgs e)
        {
            m_structureTreeView.BeginUpdate();
            // A null result, for data of any other type, skips the drop below.
            NodesCollection draggedTreeNodes = (NodesCollection)e.Data.GetData(typeof(NodesCollection));
            Point point = ((TreeView)sender).PointToClient(new Point(e.X, e.Y));
            TreeNode destinationNode = ((TreeView)sender).GetNodeAt(point);

            if (destinationNode != null && draggedTreeNodes != null)
            {
                if (draggedTreeNodes.Count != 1 || !draggedTreeNodes.Contains(destinationNode))
                {
                    if (!SpaceClaimUtils.CheckAndJumpBackIfLocked(m_controller.Document))
                    {
                        if (m_nodesToSubRigidBodies.ContainsKey(destinationNode))
                        {
                            SubRigidBodyDragDrop(draggedTreeNodes, destinationNode);
                        }
                        else if (m_nodesToGeometries.ContainsKey(destinationNode))
                        {
                            GeometryDragDrop(draggedTreeNodes, destinationNode);
                        }
                        else if (m_nodesToConstraints.ContainsKey(destinationNode))
                        {
                            ConstraintDragDrop(draggedTreeNodes, destinationNode);
                        }
                        else if (m_nodesToRigidBodies.ContainsKey(destinationNode))
                        {
                            RigidBodyDragDrop(draggedTreeNodes, destinationNode);
                        }
                        else if (m_nodesToGroups.ContainsKey(destinationNode))
                        {
                            GroupDragDrop(draggedTreeNodes, destinationNode);
                        }
                        else if (m_simulationNode == destinationNode)
                        {
                            SimulationDragDrop(draggedTreeNodes, destinationNode);
                        }
                        else if (m_templatesNode == destinationNode)
                        {
                            TemplateDragDrop(draggedTreeNodes, destinationNode);
                        }
                    }
                }
            }
            m_structureTreeView.EndUpdate();
        }

        /// <summary>
        /// Starts a drag carrying the item the tree supplies; TreeDragDropExecute reads it back as
        /// a NodesCollection.
        /// </summary>
        void TreeItemDrag(object sender, ItemDragEventArgs e)
        {
            DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
        }

        /// <summary>
        /// Merges into the destination rigid body: dragged sub-bodies move one by one, and dragged
        /// rigid bodies hand over all their sub-bodies. The sub-body list is copied first because
        /// removals change the body's own list during the loop. Moves from the destination body
        /// itself are skipped.
        /// </summary>
        private void RigidBodyDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            List<TreeNode> subRigidBodyNodes = new List<TreeNode>();
            List<TreeNode> rigidBodyNodes = new List<TreeNode>();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToSubRigidBodies.ContainsKey(node))
                {
                    subRigidBodyNodes.Add(node);
                }
                else if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    rigidBodyNodes.Add(node);
                }
            }
            SpaceClaimUtils.ExecuteTask("Rigid Body Drag and Drop", () =>
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                RigidBodyWrapper destinationRigidBody = dos.GetBufferedRigidBodyWrapper(m_nodesToRigidBodies[destinationNode]);
                foreach (TreeNode subNode in subRigidBodyNodes)
                {
                    ICustomObject sub = m_nodesToSubRigidBodies[subNode];
                    RigidBodyWrapper fromWrapper = dos.GetRigidBodyWrapperFromSubRigidBody(sub);
                    if (fromWrapper.Subject != destinationRigidBody.Subject)
                    {
                        fromWrapper.RemoveSubRigidBody(sub.Master);
                        destinationRigidBody.AddSubRigidBody(sub, dos);
                    }
                }
                foreach (TreeNode node in rigidBodyNodes)
                {
                    RigidBodyWrapper fromWrapper = dos.GetBufferedRigidBodyWrapper(m_nodesToRigidBodies[node]);
                    foreach (ICustomObject sub in new List<ICustomObject>(fromWrapper.SubRigidBodies(true)))
                    {
                        if (fromWrapper.Subject != destinationRigidBody.Subject)
                        {
                            fromWrapper.RemoveSubRigidBody(sub.Master);
                            destinationRigidBody.AddSubRigidBody(sub, dos);
                        }
                    }
                }
            }, false);
        }

        /// <summary>
        /// Dropping on a geometry node moves dragged sub-bodies into the rigid body that owns the
        /// geometry, found through the mesh's Parent.Parent component and its sub-rigid body.
        /// </summary>
        private void GeometryDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            List<TreeNode> subRigidBodyNodes = new List<TreeNode>();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToSubRigidBodies.ContainsKey(node))
                {
                    subRigidBodyNodes.Add(node);
                }
            }
            SpaceClaimUtils.ExecuteTask("Geometry Drag and Drop", () =>
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                SubRigidBodyWrapper destinationSubRigidBody = dos.GetSubRigidBodyFromComponent(CustomWrapper<GeometryWrapper>.GetWrapper(m_nodesToGeometries[destinationNode]).DesignBodyMesh.Parent.Parent as IComponent);
                if (destinationNode.Parent != null)
                {
                    RigidBodyWrapper destinationRigidBody = dos.GetRigidBodyWrapperFromSubRigidBody(destinationSubRigidBody);
                    foreach (TreeNode subNode in subRigidBodyNodes)
                    {
                        ICustomObject sub = m_nodesToSubRigidBodies[subNode];
                        RigidBodyWrapper fromWrapper = dos.GetRigidBodyWrapperFromSubRigidBody(sub);
                        if (fromWrapper.Subject != destinationRigidBody.Subject)
                        {
                            fromWrapper.RemoveSubRigidBody(sub.Master);
                            destinationRigidBody.AddSubRigidBody(sub, dos);
                        }
                    }
                }
            }, false);
        }

        /// <summary>
        /// Dropping on a joint node moves sub-bodies into the body whose sub-body node holds that
        /// joint. This needs a sub-body parent, as in the BODIES layout; in CONSTRAINTS the joint
        /// hangs off the root and the drop does nothing.
        /// </summary>
        private void ConstraintDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            List<TreeNode> subRigidBodyNodes = new List<TreeNode>();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToSubRigidBodies.ContainsKey(node))
                {
                    subRigidBodyNodes.Add(node);
                }
            }
            TreeNode parentNode = destinationNode.Parent;
            if (m_nodesToSubRigidBodies.ContainsKey(parentNode))
            {
                SpaceClaimUtils.ExecuteTask("Constraint Drag and Drop", () =>
                {
                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                    if (parentNode != null)
                    {
                        RigidBodyWrapper destinationRigidBody = dos.GetRigidBodyWrapperFromSubRigidBody(m_nodesToSubRigidBodies[parentNode]);
                        foreach (TreeNode subNode in subRigidBodyNodes)
                        {
                            ICustomObject sub = m_nodesToSubRigidBodies[subNode];
                            RigidBodyWrapper fromWrapper = dos.GetRigidBodyWrapperFromSubRigidBody(sub);
                            if (fromWrapper.Subject != destinationRigidBody.Subject)
                            {
                                fromWrapper.RemoveSubRigidBody(sub.Master);
                                destinationRigidBody.AddSubRigidBody(sub, dos);
                            }
                        }
                    }
                }, false);
            }
        }

        /// <summary>
        /// Dropping on a sub-body node moves dragged sub-bodies into that sub-body's rigid body;
        /// other dragged kinds are ignored.
        /// </summary>
        private void SubRigidBodyDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            List<TreeNode> subRigidBodyNodes = new List<TreeNode>();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToSubRigidBodies.ContainsKey(node))
                {
                    subRigidBodyNodes.Add(node);
                }
            }
            SpaceClaimUtils.ExecuteTask("Component Drag and Drop", () =>
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                RigidBodyWrapper destinationRigidBody = dos.GetRigidBodyWrapperFromSubRigidBody(m_nodesToSubRigidBodies[destinationNode]);
                foreach (TreeNode subNode in subRigidBodyNodes)
                {
                    ICustomObject sub = m_nodesToSubRigidBodies[subNode];
                    RigidBodyWrapper fromWrapper = dos.GetRigidBodyWrapperFromSubRigidBody(sub);
                    if (fromWrapper.Subject != destinationRigidBody.Subject)
                    {
                        fromWrapper.RemoveSubRigidBody(sub.Master);
                        destinationRigidBody.AddSubRigidBody(sub, dos);
                    }
                }
            }, false);
        }

        /// <summary>
        /// Moves dragged groups, bodies and scripts into the destination group, removing each from
        /// its current parent group first. The drop is refused when the destination is one of the
        /// dragged groups or inside one, since the group would then have to contain itself.
        /// </summary>
        private void GroupDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
            List<TreeNode> groupDragDrop = new List<TreeNode>();
            List<TreeNode> bodyDragDrop = new List<TreeNode>();
            List<TreeNode> scriptDragDrop = new List<TreeNode>();
            DynamicsObjectsSelection selection = new DynamicsObjectsSelection();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToGroups.ContainsKey(node))
                {
                    groupDragDrop.Add(node);
                    selection.Add(m_nodesToGroups[node], dos);
                }
                else if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    bodyDragDrop.Add(node);
                }
                else if (m_nodesToPythonScripts.ContainsKey(node))
                {
                    scriptDragDrop.Add(node);
                }
            }
            BodyGroupWrapper toWrapper = dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[destinationNode]);
            if (!selection.BodyGroupsWithChildBodyGroups.Contains(toWrapper))
            {
                SpaceClaimUtils.ExecuteTask("Component Drag and Drop", () =>
                {
                    //* ************************move group between groups**********************
                    foreach (TreeNode node in groupDragDrop)
                    {
                        BodyGroupWrapper fromWrapper = dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node]);
                        // Items at the root have no parent group, so only the add is performed for
                        // them.
                        if (m_nodesToGroups.ContainsKey(node.Parent))
                        {
                            dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node.Parent]).RemoveGroup(fromWrapper);
                        }
                        toWrapper.AddGroup(fromWrapper);
                    }
                    //* ************************move body between groups**********************
                    foreach (TreeNode node in bodyDragDrop)
                    {
                        RigidBodyWrapper fromWrapper = dos.GetBufferedRigidBodyWrapper(m_nodesToRigidBodies[node]);
                        if (m_nodesToGroups.ContainsKey(node.Parent))
                        {
                            dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node.Parent]).RemoveBody(fromWrapper);
                        }
                        toWrapper.AddBody(fromWrapper);
                    }
                    //* ************************move script between groups**********************
                    foreach (TreeNode node in scriptDragDrop)
                    {
                        PythonScriptWrapper fromWrapper = dos.GetBufferedPythonScriptWrapper(m_nodesToPythonScripts[node]);
                        if (m_nodesToGroups.ContainsKey(node.Parent))
                        {
                            dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node.Parent]).RemoveScript(fromWrapper);
                        }
                        toWrapper.AddScript(fromWrapper);
                    }
                }, false);
            }
        }

        /// <summary>
        /// Dropping on the root takes dragged groups, bodies and scripts out of their parent
        /// groups; bodies are also removed from any template that holds them.
        /// </summary>
        private void SimulationDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            List<TreeNode> groupDragDrop = new List<TreeNode>();
            List<TreeNode> bodyDragDrop = new List<TreeNode>();
            List<TreeNode> pythonScriptDragDrop = new List<TreeNode>();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToGroups.ContainsKey(node))
                {
                    groupDragDrop.Add(node);
                }
                else if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    bodyDragDrop.Add(node);
                }
                else if(m_nodesToPythonScripts.ContainsKey(node))
                {
                    pythonScriptDragDrop.Add(node);
                }
            }
            SpaceClaimUtils.ExecuteTask("Component Drag and Drop", () =>
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                //* ************************remove group from group**********************
                foreach (TreeNode node in groupDragDrop)
                {
                    BodyGroupWrapper fromWrapper = dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node]);
                    if (m_nodesToGroups.ContainsKey(node.Parent))
                    {
                        dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node.Parent]).RemoveGroup(fromWrapper);
                    }
                }
                //* ************************remove body from group**********************
                foreach (TreeNode node in bodyDragDrop)
                {
                    RigidBodyWrapper fromWrapper = dos.GetBufferedRigidBodyWrapper(m_nodesToRigidBodies[node]);
                    if (m_nodesToGroups.ContainsKey(node.Parent))
                    {
                        dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node.Parent]).RemoveBody(fromWrapper);
                    }
                    if (StructureUtils.RigidBodyIsInTemplate(fromWrapper, dos)) 
                    {
                        TemplateWrapper templateWrapper = dos.GetTemplateWrapperFromBodyWrapper(fromWrapper);
                        if (templateWrapper.Contains(fromWrapper))
                        {
                            templateWrapper.RemoveBody(fromWrapper);
                        }
                    }
                }
                //* ************************remove script from group**********************
                foreach (TreeNode node in pythonScriptDragDrop)
                {
                    PythonScriptWrapper fromWrapper = dos.GetBufferedPythonScriptWrapper(m_nodesToPythonScripts[node]);
                    if (m_nodesToGroups.ContainsKey(node.Parent))
                    {
                        dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node.Parent]).RemoveScript(fromWrapper);
                    }
                }
            }, false);
        }

        /// <summary>
        /// Turns each dragged rigid body, and every body of each dragged group, into a template,
        /// and flags the library to open on the next rebuild; invalid bodies are skipped.
        /// </summary>
        private void TemplateDragDrop(NodesCollection dragged, TreeNode destinationNode)
        {
            if (destinationNode != m_templatesNode)
            {
                return;
            }
            List<TreeNode> rigidBodyNodes = new List<TreeNode>();
            List<TreeNode> groupNodes = new List<TreeNode>();
            foreach (TreeNode node in dragged)
            {
                if (m_nodesToRigidBodies.ContainsKey(node))
                {
                    rigidBodyNodes.Add(node);
                }
                if(m_nodesToGroups.ContainsKey(node))
                {
                    groupNodes.Add(node);
                }
            }
            SpaceClaimUtils.ExecuteTask("Template Drag and Drop", () =>
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                List<RigidBodyWrapper> selectedRigidBodyWrappers = new List<RigidBodyWrapper>();
                foreach(TreeNode node in groupNodes)
                {
                    BodyGroupWrapper bodyGroupWrapper = dos.GetBufferedBodyGroupWrapper(m_nodesToGroups[node]);                    
                    selectedRigidBodyWrappers.AddRange(bodyGroupWrapper.GetRigidBodies());
                }
                foreach (TreeNode node in rigidBodyNodes)
                {
                    RigidBodyWrapper fromWrapper = dos.GetBufferedRigidBodyWrapper(m_nodesToRigidBodies[node]);
                    selectedRigidBodyWrappers.Add(fromWrapper);
                }
                foreach (RigidBodyWrapper rigidBodyWrapper in selectedRigidBodyWrappers)
                {
                    if (SpaceClaimUtils.IsValid(rigidBodyWrapper))
                    {
                        AddToTemplateCapsule.CreateTemplateWrapperFromBody(rigidBodyWrapper, dos);
                        AddToTemplateCapsule.ToggleTemplateLibraryExpand = true;
                    }
                }
            }, false);
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  Preselection  ******************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        void WindowSelectionChanged(object sender, SubjectEventArgs<Window> e)
        {
            // A window selection change refreshes both the tree selection and the highlighting.
            RetrieveSelection();
            RetrievePreselection();
        }

        void WindowPreselectionChanged(object sender, EventArgs e)
        {
            RetrievePreselection();
        }

        /// <summary>
        /// Tree selection changes are pushed to the window. RetrieveSelection detaches this handler
        /// while it edits the selection, so the two directions do not echo each other.
        /// </summary>
        void TreeViewSelectionChanged(object sender, EventArgs e)
        {
            BroadcastSelection();
        }

        /// <summary>
        /// Replaces the tree selection with the nodes of the window's active selection. When the
        /// template library node was the primary selection it stays the only selected node, because
        /// it maps to no object. Nothing happens unless the active window shows this controller's
        /// document, and a hidden panel in passive mode is skipped.
        /// </summary>
        private void RetrieveSelection()
        {
            if (m_controller != null && Window.ActiveWindow != null && Window.ActiveWindow.Document == m_controller.Document)
            {
                if (m_controller.IsInPassiveMode && !Visible) { return; }

                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(m_controller.Document);
                DynamicsObjectsSelection activeDynamicObjectsSelection = StructureUtils.LoadActiveDynamicsObjectsSelection();
                NodesCollection active = m_structureTreeView.SelectedNodes;
                m_structureTreeView.SelectionsChanged -= TreeViewSelectionChanged;
                if (m_templatesNode != null && m_primarySelectionNode == m_templatesNode)
                {
                    active.Clear();
                    active.Add(m_templatesNode);
                }
                else
                {
                    active.Clear();
                    Select(active, activeDynamicObjectsSelection, false, dos);
                }
                m_structureTreeView.SelectionsChanged += TreeViewSelectionChanged;
            }
        }

        /// <summary>
        /// Sends the tree selection to the active window as document objects and records the
        /// primary node; the window is changed only when it shows the controller's document.
        /// </summary>
        private void BroadcastSelection()
        {
            Window window = Window.ActiveWindow;
            if(m_structureTreeView.SelectedNodes.Count == 1)
            {
                m_primarySelectionNode = m_structureTreeView.SelectedNodes[0];
            }
            else
            { 
                m_primarySelectionNode = null;
            }
            if (window != null && window.Document == m_controller.Document)
            {
                window.ActiveContext.Selection = GetSelectionFromNodesCollection(m_structureTreeView.SelectedNodes);
            }
        }

        /// <summary>
        /// Wraps one node, or none for null, so the collection mapping below can be reused.
        /// </summary>
        private List<IDocObject> GetSelectionFromNode(TreeNode tnode)
        {
            NodesCollection nodesCollection = new NodesCollection();
            if (tnode != null)
            {
                nodesCollection.Add(tnode);
            }
            return GetSelectionFromNodesCollection(nodesCollection);
        }

        /// <summary>
        /// Maps nodes to document objects by kind: sub-bodies to their components, geometry to the
        /// mesh's document object, joints to their occurrence in the joint's component, the root to
        /// the simulation object, and most other kinds to the custom object itself. Deleted or
        /// invalid objects are skipped, and for each node only the first matching branch runs.
        /// </summary>
        public List<IDocObject> GetSelectionFromNodesCollection(NodesCollection nodes)
        {
            List<IDocObject> selection = new List<IDocObject>();
            foreach (TreeNode selectedNode in nodes)
            {
                //Find out if it is a body, then if it is not an all.
                if (m_nodesToSubRigidBodies.ContainsKey(selectedNode))
                {
                    SubRigidBodyWrapper subRigidBodyWrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper(m_nodesToSubRigidBodies[selectedNode]);
                    if (subRigidBodyWrapper != null)
                    {
                        IComponent comp = subRigidBodyWrapper.Component;
                        if (SpaceClaimUtils.IsValid(comp))
                        {
                            selection.Add(comp);
                        }
                    }
                }
                else if (m_nodesToRigidBodies.ContainsKey(selectedNode))
                {
                    if (!m_nodesToRigidBodies[selectedNode].IsDeleted)
                    {
                        selection.Add(m_nodesToRigidBodies[selectedNode]);
                    }
                }
                else if (m_nodesToGeometries.ContainsKey(selectedNode))
                {
                    GeometryWrapper gWrapper = CustomWrapper<GeometryWrapper>.GetWrapper(m_nodesToGeometries[selectedNode]);
                    if (gWrapper != null)
                    {
                        DesignBodyMesh dbm = gWrapper.DesignBodyMesh;
                        if (SpaceClaimUtils.IsValid(dbm))
                        {
                            selection.Add(dbm.DocObject);
                        }
                    }
                }
                else if (m_nodesToConveyorBelts.ContainsKey(selectedNode)) {
                    ConveyorBeltWrapper conveyorBeltWrapper = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(m_nodesToConveyorBelts[selectedNode]);
                    if (conveyorBeltWrapper != null && SpaceClaimUtils.IsValid(conveyorBeltWrapper.DesignBodyMesh)) {
                        selection.Add(conveyorBeltWrapper.Subject);
                    }
                }
                else if (m_nodesToEmitters.ContainsKey(selectedNode))
                {
                    EmitterWrapper emitterWrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(m_nodesToEmitters[selectedNode]);
                    if (emitterWrapper != null && SpaceClaimUtils.IsValid(emitterWrapper.DesignBodyMesh))
                    {
                        selection.Add(emitterWrapper.Subject);
                    }
                }
                else if (m_nodesToConstraints.ContainsKey(selectedNode))
                {
                    if (!m_nodesToConstraints[selectedNode].IsDeleted)
                    {
                        ConstraintWrapper constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(m_nodesToConstraints[selectedNode]);
                        if (constraintWrapper != null)
                        {
                            IComponent comp = constraintWrapper.Component;
                            if (comp != null) {
                                // The joint is selected as its occurrence in the constraint's
                                // component rather than as the master object.
                                ICustomObject joint = m_nodesToConstraints[selectedNode].GetOccurrence(comp);
                                if(SpaceClaimUtils.IsValid(joint))
                                {
                                    selection.Add(joint);
                                }
                            }
                        }
                    }
                }
                else if (m_nodesToGroups.ContainsKey(selectedNode))
                {
                    if (!m_nodesToGroups[selectedNode].IsDeleted)
                    {
                        selection.Add(m_nodesToGroups[selectedNode]);
                    }
                }
                else if (m_nodesToPythonScripts.ContainsKey(selectedNode))
                {
                    if (!m_nodesToPythonScripts[selectedNode].IsDeleted)
                    {
                        selection.Add(m_nodesToPythonScripts[selectedNode]);
                    }
                }
                else if (m_nodesToObservers.ContainsKey(selectedNode))
                {
                    if (!m_nodesToObservers[selectedNode].IsDeleted)
                    {
                        selection.Add(m_nodesToObservers[selectedNode]);
                    }
                }
                else if (m_nodesToTemplates.ContainsKey(selectedNode))
                {
                    if (!m_nodesToTemplates[selectedNode].IsDeleted)
                    {
                        selection.Add(m_nodesToTemplates[selectedNode]);
                    }
                }else if (m_simulationNode == selectedNode)
                {
                    SimulationWrapper simWrapper = StructureUtils.LoadSimulationWrapper(m_controller.Document);
                    if (simWrapper != null)
                    {
                        ICustomObject simCO = simWrapper.Subject;
                        if (!simCO.IsDeleted)
                        {
                            selection.Add(simCO);
                        }
                    }
                }
                else if (m_nodesToEmitters.ContainsKey(selectedNode))
                {
                    EmitterWrapper ewrapper = CustomWrapper<EmitterWrapper>.GetWrapper(m_nodesToEmitters[selectedNode]);
                    if (ewrapper != null && !ewrapper.IsDeleted)
                    {
                        // Adds the object once for each node that shows it, so an object with two
                        // nodes appears twice in the result.
                        selection.AddRange(m_nodesToEmitters
                            .Where(x => x.Value == ewrapper.Subject)
                            .Select(x => x.Value));
                    }
                }
                else if (m_nodesToParticleSystems.ContainsKey(selectedNode))
                {
                    ParticleSystemWrapper ewrapper = CustomWrapper<ParticleSystemWrapper>.GetWrapper(m_nodesToParticleSystems[selectedNode]);
                    if (ewrapper != null && !ewrapper.IsDeleted)
                    {
                        selection.AddRange(m_nodesToParticleSystems
                            .Where(x => x.Value == ewrapper.Subject)
                            .Select(x => x.Value));
                    }
                }
                else if(m_nodesToSensors.ContainsKey(selectedNode))
                {
                    SensorWrapper swrapper = CustomWrapper<SensorWrapper>.GetWrapper(m_nodesToSensors[selectedNode]);
                    if (swrapper != null && !swrapper.IsDeleted)
                    {
                        selection.AddRange(m_nodesToSensors
                            .Where(x => x.Value == swrapper.Subject)
                            .Select(x => x.Value));
                    }
                }
                else if (m_nodesToSurfaceModifiers.ContainsKey(selectedNode))
                {
                    SurfaceModifierWrapper smwrapper = CustomWrapper<SurfaceModifierWrapper>.GetWrapper(m_nodesToSurfaceModifiers[selectedNode]);
                    if (smwrapper != null && !smwrapper.IsDeleted)
                    {
                        selection.AddRange(m_nodesToSurfaceModifiers
                            .Where(x => x.Value == smwrapper.Subject)
                            .Select(x => x.Value));
                    }
                }
            }
            return selection;
        }

        //***********************************************************************************************
        //***********************************************************************************************
        //*************  Sensor Nodes  ******************************************************************
        //***********************************************************************************************
        //***********************************************************************************************

        private TreeNode CreateSensorNode(TreeNode parent, SensorWrapper sensor, DynamicsObjects co)
        {
            // Creates a sensor node with its hierarchical enable state, registers it in both
            // indexes and in m_nodesWithoutAfterCheck so its check does not cascade to the
            // geometry beneath it, and adds it to parent.
            TreeNode sensorNode = null;
            if (!sensor.IsDeleted)
            {
                sensorNode = new TreeNode(sensor.Name, IMAGE_SENSOR, IMAGE_SENSOR);
            }
            
            m_nodesToSensors[sensorNode] = sensor.Subject;
            sensorNode.Checked = sensor.GetHierarchicalEnable(co);
            sensorNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(sensor.Subject))
            {
                m_objectToNodeList[sensor.Subject] = new List<TreeNode>();
            }

            if (!m_nodesWithoutAfterCheck.Contains(sensorNode))
            {
                m_nodesWithoutAfterCheck.Add(sensorNode);
            }

            m_objectToNodeList[sensor.Subject].Add(sensorNode);
            parent.Nodes.Add(sensorNode);
            return sensorNode;
        }

        
        /// <summary>
        /// Surface-modifier counterpart of CreateSensorNode, with the same registration and check
        /// behaviour.
        /// </summary>
        private TreeNode CreateSurfaceModifierNode(TreeNode parent, SurfaceModifierWrapper surfacew, DynamicsObjects cos)
        {
            TreeNode surfaceNode = null;
            if (!surfacew.IsDeleted)
            {
                surfaceNode = new TreeNode(surfacew.Name, IMAGE_SURFACE_MODIFIER, IMAGE_SURFACE_MODIFIER);
            }

            m_nodesToSurfaceModifiers[surfaceNode] = surfacew.Subject;
            surfaceNode.Checked = surfacew.GetHierarchicalEnable(cos);
            surfaceNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(surfacew.Subject))
            {
                m_objectToNodeList[surfacew.Subject] = new List<TreeNode>();
            }

            if (!m_nodesWithoutAfterCheck.Contains(surfaceNode))
            {
                m_nodesWithoutAfterCheck.Add(surfaceNode);
            }

            m_objectToNodeList[surfacew.Subject].Add(surfaceNode);
            parent.Nodes.Add(surfaceNode);
            return surfaceNode;
        }

        /// <summary>
        /// Emitter counterpart of CreateSensorNode; AddEmittersToStructure creates this node before
        /// its geometry child.
        /// </summary>
        private TreeNode CreateEmitterNode(TreeNode parent, EmitterWrapper emitter, DynamicsObjects co)
        {
            TreeNode emitterNode = null;
            if (!emitter.IsDeleted)
            {
                emitterNode = new TreeNode(emitter.Name, IMAGE_EMITTER, IMAGE_EMITTER);
            }

            m_nodesToEmitters[emitterNode] = emitter.Subject;
            emitterNode.Checked = emitter.GetHierarchicalEnable(co);
            emitterNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(emitter.Subject))
            {
                m_objectToNodeList[emitter.Subject] = new List<TreeNode>();
            }
            
            if (!m_nodesWithoutAfterCheck.Contains(emitterNode))
            {
                m_nodesWithoutAfterCheck.Add(emitterNode);
            }

            m_objectToNodeList[emitter.Subject].Add(emitterNode);
            parent.Nodes.Add(emitterNode);
            return emitterNode;
        }


        /// <summary>
        /// Particle-system node at the root, registered like the sensor nodes.
        /// </summary>
        private TreeNode CreateParticleSystemNode(TreeNode parent, ParticleSystemWrapper system, DynamicsObjects co)
        {
            TreeNode systemNode = null;
            if (!system.IsDeleted)
            {
                systemNode = new TreeNode(system.Name, IMAGE_PARTICLE_SYSTEM, IMAGE_PARTICLE_SYSTEM);
            }

            m_nodesToParticleSystems[systemNode] = system.Subject;
            // Reflects the system's own Enable flag rather than a hierarchical state, and no mixed
            // Tag is set.
            systemNode.Checked = system.Enable;
            systemNode.NodeFont = new Font(m_structureTreeView.Font, FontStyle.Regular);
            if (!m_objectToNodeList.ContainsKey(system.Subject))
            {
                m_objectToNodeList[system.Subject] = new List<TreeNode>();
            }

            if(!m_nodesWithoutAfterCheck.Contains(systemNode))
            {
                m_nodesWithoutAfterCheck.Add(systemNode);
            }

            m_objectToNodeList[system.Subject].Add(systemNode);
            parent.Nodes.Add(systemNode);
            return systemNode;
        }

        /// <summary>
        /// Current controller. The setter moves the Changed and ScriptingEnabledChanged
        /// subscriptions from the old controller to the new one, so only the current controller's
        /// events rebuild the tree. Setting null detaches them, and the next SetFromData then
        /// empties the tree.
        /// </summary>
        public SimulationController SimulationController
        {
            get
            {
                return m_controller;
            }
            set
            {

                if (m_controller != null)
                {
                    m_controller.Changed -= OnChanged;
                    m_controller.ScriptingEnabledChanged -= ScriptingEnabledChanged;
                }

                m_controller = value;

                if (m_controller != null)
                {
                    m_controller.Changed += OnChanged;
                    m_controller.ScriptingEnabledChanged += ScriptingEnabledChanged;
                }

            }
        }
    }
}
