/*
 * Provides a tool that merges rigid bodies: the user picks rigid bodies, then clicks a face of
 * another body to merge the selection into that body. AdjustSelection turns any hovered face into
 * the rigid body custom object of its component, so preselection and selection hold rigid bodies
 * rather than faces. On a plain click with rigid bodies selected, Merger.DoMerge runs in a write
 * block with the preselected body as the target, and the selection is then cleared. While enabled,
 * the controller draws rigid bodies colored per body, and selection events keep the status prompt
 * current. Bodies passed to StoreSelection are added to the selection on the first window
 * selection change.
 */
using System;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using System.Drawing;
using System.Windows.Input;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    class MergeTool : Tool
    {
        public MergeTool()
            : base(InteractionMode.Solid)
        {
            
        }

        protected override void OnInitialize()
        {
            ResetTool();
            SetupToolGuide();
            // Faces are the pickable type; AdjustSelection then swaps each face for its rigid
            // body.
            SelectionTypes = new Type[] { typeof(IDesignFace) };

            Window.WindowSelectionChanged += Window_WindowSelectionChanged;

            Update();
        }

        /// <summary>
        /// Set to false after the first window selection change and never set back, so the stored
        /// bodies are merged into the selection only once.
        /// </summary>
        bool first = true;

        void Window_WindowSelectionChanged(object sender, SubjectEventArgs<Window> e)
        {
            if (first)
            {
                // Stored bodies go first, then the current selection; for stored {A, B} and
                // current {C} the window selection becomes {A, B, C}.
                List<IDocObject> selected = new List<IDocObject>();
                if (m_storedSelection != null)
                {
                    foreach (RigidBodyWrapper rb in m_storedSelection)
                    {
                        selected.Add(rb.Subject);
                    }
                }
                selected.AddRange(InteractionContext.Selection);
                this.InteractionContext.Selection = selected;
                first = false;
            }
        }

        /// <summary>
        /// Null until StoreSelection is called; the handler skips it while null.
        /// </summary>
        private ICollection<RigidBodyWrapper> m_storedSelection = null;

        /// <summary>
        /// Color mode that was active before the tool was enabled, restored when it is disabled.
        /// </summary>
        private ColorByType m_lastMode;

        public void ResetTool()
        {
        }

        public void StoreSelection(DynamicsObjectsSelection doss)
        {
            m_storedSelection = doss.RigidBodiesWithRigidBodiesFromDesignObjects;
        }

        private void SetupToolGuide()        
        {
            ToolGuideLayout ToolLayout = new ToolGuideLayout();
            SetToolGuideLayout(ToolLayout);
        }

        /// <summary>
        /// Looked up from the window on each access, not cached.
        /// </summary>
        private SimulationController Controller
        {
            get 
            { 
                return StructureUtils.TryGetSimulationController(Window);            
            }
        }

        /// <summary>
        /// Returns null, so nothing is selectable, when the window has no simulation, the object is
        /// null, it has no design body ancestor, or that body's component has no rigid body.
        /// </summary>
        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            SimulationController simulation = StructureUtils.TryGetSimulationController(Window);
            if (simulation == null)
            {
                return null;
            }

            if (docObject == null)
            {
                return null;
            }

            IDesignBody db = docObject.GetAncestor<IDesignBody>();
            if (db != null)
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(Controller.Document);
                // The rigid body is found through the component that owns the design body, so
                // every face of any body in that component maps to the same rigid body.
                RigidBodyWrapper rb = SpaceClaimUtils.GetRBFromComponent(db.GetAncestor<IComponent>(), dos);
                if (rb != null)
                {
                    return rb.Subject;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        protected override bool OnClickEvent(System.Drawing.Point cursorPos, Line cursorRay)
        {
            SimulationController simulation = Controller;
            IDocObject po = InteractionContext.Preselection;
            DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(this.Window);
            // A merge needs at least one selected rigid body; with Control alone held the click is
            // not handled here, leaving it to the normal selection behavior.
            if ((doss.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0) && (Keyboard.Modifiers != ModifierKeys.Control))
            {
                if (po != null)
                {
                    // The preselection is the rigid body subject returned by AdjustSelection,
                    // which is why it is cast to a custom object.
                    ICustomObject co = po as ICustomObject;
                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(simulation.Document);
                    RigidBodyWrapper rb = dos.GetBufferedRigidBodyWrapper(co);
                    // The merge changes the document, so it runs inside a write block named by the
                    // MergeText resource.
                    WriteBlock.ExecuteTask(Properties.Resources.MergeText, delegate()
                    {
                        Merger.DoMerge(simulation.Document, doss, dos, rb);
                    });
                    ResetTool();
                    InteractionContext.Selection = new List<IDocObject>(); // Empty selection
                    return true;
                }
            }

            return false;
        }

        protected override void OnEnable(bool enable)
        {
            if (enable)
            {
                Controller.RenderRigidBodies = true;
                // The current mode is saved before it is overridden so the disable branch can
                // restore it.
                m_lastMode = Controller.ColorByType;
                Controller.ColorByType = ColorByType.RIGID_BODY;
                InteractionContext.Window.SelectionChanged += Window_SelectionChanged;
                // Removing before adding keeps the handler attached once, since OnInitialize has
                // already subscribed it.
                Window.WindowSelectionChanged -= Window_WindowSelectionChanged;
                Window.WindowSelectionChanged += Window_WindowSelectionChanged;
                ResetTool();
            }
            else
            {
                Controller.RenderRigidBodies = false;
                Controller.ColorByType = m_lastMode;
                InteractionContext.Window.SelectionChanged -= Window_SelectionChanged;
                Window.WindowSelectionChanged -= Window_WindowSelectionChanged;
            }
        }

        private void Update()
        {
            // Shows the finish prompt once anything is selected, otherwise the prompt to select.
            if (InteractionContext.Selection.Count > 0)
            {
                StatusText = Properties.Resources.MergeFinishStatusText;
            }
            else
            {
                StatusText = Properties.Resources.MergeSelectStatusText;
            }
        }

        private void Window_SelectionChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void UpdateRendering()
        {
        }
    }
}
