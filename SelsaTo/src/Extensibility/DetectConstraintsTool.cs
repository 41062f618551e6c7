/*
 * Lets the user review candidate joint axes found by constraint detection, pick them by clicking
 * faces, and tune the detection thresholds. The constructor receives the candidate list and menu,
 * and hooks menu and joint-creation events. Each of those events calls UpdateRendering, which
 * first drops candidates whose faces are no longer valid. It then draws a marker for every
 * candidate that has no valid constraint yet, darker when the candidate is selected in the menu.
 * The static threshold properties are shared by all instances and edited through option text
 * boxes. The update and reset buttons either rerun detection or restore the defaults.
 */
namespace SelsaTo.Extensibility
{
    using Gui;
    using static OptionUtils;
    using Properties;
    using SpaceClaim.Api.V251;
    using SpaceClaim.Api.V251.Display;
    using SpaceClaim.Api.V251.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using System.Drawing;
    using Point = System.Drawing.Point;
    using System.Windows.Forms;
    using SelsaTo.Wrappers.V1;

    public class DetectConstraintsTool : Tool
    {
        /// <summary>
        /// Candidate axes from detection; RemoveInvalidAxis shrinks this list in place, so the
        /// caller's list changes too.
        /// </summary>
        private List<DetectConstraintsCapsule.AxisInformation> m_constraints;
        private DetectConstraintsMenu m_menu;
        /// <summary>
        /// Track whether Shift or Control is held, set and cleared by the key handlers, so a click
        /// can toggle the selection instead of replacing it.
        /// </summary>
        private bool m_shift, m_control;

        /// <summary>
        /// Five degrees in radians: 5 * 2π / 360 ≈ 0.0873.
        /// </summary>
        public static double DEFAULT_MAX_ANGLE = 5 * 2 * Math.PI / 360;
        public static double DEFAULT_MAX_DIAMETER_DIFFERENCE_FACTOR = 0.03;
        public static double DEFAULT_MAX_AXIAL_DISTANCE_FACTOR = 0.01;
        public static double DEFAULT_MIN_CYLINDER_OVERLAP_FACTOR = 0.01;

        private static double m_maxAngle = DEFAULT_MAX_ANGLE;
        /// <summary>
        /// Cached cosine of the angle limit, kept in sync by the MaxAngle setter; for the default,
        /// cos(0.0873) ≈ 0.9962.
        /// </summary>
        private static double m_maxAngleCos = Math.Cos(DEFAULT_MAX_ANGLE);
        public static double MaxAngle {
            get { return m_maxAngle; }
            set {
                // Zero or negative angles are ignored, leaving both the angle and its cosine
                // unchanged.
                if (value > 0) {
                    m_maxAngle = value;
                    m_maxAngleCos = Math.Cos(m_maxAngle);
                }
            }
        }
        public static double MaxAngleCos {
            get { return m_maxAngleCos; }
        }


        private static double m_maxDiameterDifferenceFactor = DEFAULT_MAX_DIAMETER_DIFFERENCE_FACTOR;
        public static double MaxDiameterDifferenceFactor {
            get { return m_maxDiameterDifferenceFactor; }
            set {
                // Zero is accepted here, unlike the axial distance and angle limits, which require
                // a strictly positive value.
                if (value >= 0)
                {
                    m_maxDiameterDifferenceFactor = value;
                }
            }
        }
        private static double m_maxAxialDistanceFactor = DEFAULT_MAX_AXIAL_DISTANCE_FACTOR;
        public static double MaxAxialDistanceFactor
        {
            get { return m_maxAxialDistanceFactor; }
            set
            {
                // Values of zero or below are silently ignored.
                if (value > 0)
                {
                    m_maxAxialDistanceFactor = value;
                }
            }
        }
        private static double m_minCylinderOverlapFactor = DEFAULT_MIN_CYLINDER_OVERLAP_FACTOR;
        public static double MinCylinderOverlapFactor
        {
            get { return m_minCylinderOverlapFactor; }
            set
            {
                // Any value is stored, with no range check.
                m_minCylinderOverlapFactor = value;
            }
        }

        public DetectConstraintsTool(List<DetectConstraintsCapsule.AxisInformation> possibleConstraints, DetectConstraintsMenu menu) : base(InteractionMode.Solid)
        {
            // Reassigning through the setter also recomputes MaxAngleCos from the default angle.
            MaxAngle = DEFAULT_MAX_ANGLE;
            m_constraints = possibleConstraints;
            m_menu = menu;
            // These subscriptions are removed and re-added by SetMenuAndCommandHandlers when the
            // tool is enabled or disabled.
            m_menu.SelectionChanged += M_menu_SelectionChanged;
            
            ModificationManager.CreateHingeFromSelectionCapsule.Command.Executed += Command_Executed;
            ModificationManager.CreatePrismaticFromSelectionCapsule.Command.Executed += Command_Executed;
            ModificationManager.CreateCylindricalFromSelectionCapsule.Command.Executed += Command_Executed;
            ModificationManager.CreateLockJointFromSelectionCapsule.Command.Executed += Command_Executed;

            m_shift = m_control = false;
        }

        private void Command_Executed(object sender, EventArgs e)
        {
            UpdateRendering();
        }

        private void M_menu_SelectionChanged(object sender, EventArgs e)
        {
            UpdateRendering();
        }

        /// <summary>
        /// Always unsubscribes first, so enabling twice never attaches a handler twice; attaching
        /// again only happens when attach is true.
        /// </summary>
        private void SetMenuAndCommandHandlers(bool attach)
        {
            m_menu.SelectionChanged -= M_menu_SelectionChanged;
            ModificationManager.CreateHingeFromSelectionCapsule.Command.Executed -= Command_Executed;
            ModificationManager.CreatePrismaticFromSelectionCapsule.Command.Executed -= Command_Executed;
            ModificationManager.CreateCylindricalFromSelectionCapsule.Command.Executed -= Command_Executed;
            ModificationManager.CreateLockJointFromSelectionCapsule.Command.Executed -= Command_Executed;
            if (attach)
            {
                m_menu.SelectionChanged += M_menu_SelectionChanged;
                ModificationManager.CreateHingeFromSelectionCapsule.Command.Executed += Command_Executed;
                ModificationManager.CreatePrismaticFromSelectionCapsule.Command.Executed += Command_Executed;
                ModificationManager.CreateCylindricalFromSelectionCapsule.Command.Executed += Command_Executed;
                ModificationManager.CreateLockJointFromSelectionCapsule.Command.Executed += Command_Executed;
            }
        }

        /// <summary>
        /// Text-changed handlers built once in OnInitialize and kept so that OnEnable can attach
        /// and detach the same delegate instances.
        /// </summary>
        private Dictionary<IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs> > m_doubleTextChangedEventHandles = new Dictionary<IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>>();

        /// <summary>
        /// Takes the shared singleton text box for T and binds it to a getter and setter pair.
        /// Dictionary.Add throws if the same box is added twice, so this must run once per box
        /// type.
        /// </summary>
        private void InitializeAndAddTextBox<T>(Func<double> getProperty, Action<double> setProperty) where T : DynamicsTextBox<T>, new()
        {
            T MaxGapText = DynamicsControl<T>.Instance;
            MaxGapText.Initialize();
            m_doubleTextChangedEventHandles.Add(MaxGapText, OptionUtils.GetDoubleTextChangedEventHandler<T>(getProperty, setProperty));
        }
        
        protected override void OnInitialize()
        {
            SetupToolGuide();
            // Status text always shows the candidate count; the click instruction is appended only
            // when at least one candidate exists.
            string statusText = String.Format(Properties.Resources.DetectNumberOfConstraintsFoundText, m_constraints.Count);
            if (m_constraints.Count > 0)
            {
                statusText += " " + Properties.Resources.DetectConstraintsInstructionText;
            }
            StatusText = statusText;

            // Only faces and axes can be picked; AdjustSelection narrows these further to faces of
            // known candidates.
            this.SelectionTypes = new List<Type> { typeof(IDesignFace), typeof(IDesignAxis) };
            this.Rendering = null;

            InitializeAndAddTextBox<MaxDiameterDifferenceTextBox>(() => MaxDiameterDifferenceFactor, value => { MaxDiameterDifferenceFactor = value; });
            InitializeAndAddTextBox<MaxAxialDistanceTextBox>(() => MaxAxialDistanceFactor, value => { MaxAxialDistanceFactor = value; });
            InitializeAndAddTextBox<MinCylinderOverlapTextBox>(() => MinCylinderOverlapFactor, value => { MinCylinderOverlapFactor = value; });
            InitializeAndAddTextBox<MaxAngleTextBox>(() => MaxAngle, value => { MaxAngle = value; });

            UpdateRendering();
        }

        /// <summary>
        /// Rebuilds the candidates by closing this tool and running the detection command again,
        /// which picks up the current thresholds.
        /// </summary>
        private void Refresh()
        {
            ModificationManager.DetectConstraintsCapsule.CloseTool();
            ModificationManager.DetectConstraintsCapsule.Command.Execute();
        }
        private void Reset()
        {
            MaxDiameterDifferenceFactor = DEFAULT_MAX_ANGLE;
            // Each assignment goes through its property setter, so the defaults are subject to the
            // same range checks as user input.
            MaxAngle = DEFAULT_MAX_ANGLE;
            MaxDiameterDifferenceFactor = DEFAULT_MAX_DIAMETER_DIFFERENCE_FACTOR;
            MaxAxialDistanceFactor = DEFAULT_MAX_AXIAL_DISTANCE_FACTOR;
            MinCylinderOverlapFactor = DEFAULT_MIN_CYLINDER_OVERLAP_FACTOR;
            // The text boxes are refreshed only when a document is available, because its Units
            // are needed to format the values.
            if (Window.ActiveWindow != null && Window.ActiveWindow.Document != null) {
                DynamicsControl<MaxDiameterDifferenceTextBox>.Instance.SetText(MaxDiameterDifferenceFactor, Window.ActiveWindow.Document.Units);
                DynamicsControl<MaxAngleTextBox>.Instance.SetText(MaxAngle, Window.ActiveWindow.Document.Units);
                DynamicsControl<MaxAxialDistanceTextBox>.Instance.SetText(MaxAxialDistanceFactor, Window.ActiveWindow.Document.Units);
                DynamicsControl<MinCylinderOverlapTextBox>.Instance.SetText(MinCylinderOverlapFactor, Window.ActiveWindow.Document.Units);
            }
        }

        /// <summary>
        /// Every key is reported as handled because the method always returns true.
        /// </summary>
        protected override bool OnKeyDown(Keys modifiers, Keys code)
        {
            if (code == Keys.ShiftKey)
            {
                m_shift = true;
            } else if (code == Keys.ControlKey)
            {
                m_control = true;
            }
            else if ((modifiers == Keys.Control && code == Keys.R) || code == Keys.Return) //Refresh
            {
                Refresh();
            }
            return true;
        }
        protected override bool OnKeyUp(Keys modifiers, Keys code)
        {
            if (code == Keys.ShiftKey)
            {
                m_shift = false;
            }
            else if (code == Keys.ControlKey)
            {
                m_control = false;
            }
            return true;
        }

        protected override bool OnClickEvent(Point cursorPos, Line cursorRay)
        {
            // Clicks count only when the preselected object is a face; otherwise the menu
            // selection is left unchanged.
            if ((this.Window.ActiveContext.Preselection as IDesignFace) is IDesignFace face)
            {
                List<DetectConstraintsCapsule.AxisInformation> allConstraint = GetAllConstraints(face);

                // With Shift or Control held, the click toggles the candidates that touch this
                // face. If all of them are already selected they are removed; otherwise the
                // missing ones are added. Example: the face belongs to A and B and only A is
                // selected, so B is added. If the face touches no candidate, addAll stays true and
                // nothing is removed.
                if (m_shift || m_control)
                {
                    List <DetectConstraintsCapsule.AxisInformation> selection = m_menu.Selection;

                    bool addAll = true;
                    for (int i = 0; i < allConstraint.Count && addAll; i++)
                    {
                        if (!selection.Contains(allConstraint[i]))
                        {
                            addAll = false;
                        }
                    }
                    if (addAll)
                    {
                        foreach (var constraint in allConstraint)
                        {
                            selection.Remove(constraint);
                        }
                    }
                    else {
                        foreach (var constraint in allConstraint)
                        {
                            if (!selection.Contains(constraint))
                            {
                                selection.Add(constraint);
                            }
                        }
                    }
                    // Assigned back so the menu receives the edited list through its Selection
                    // setter.
                    m_menu.Selection = selection;
                }
                else
                {
                    // A plain click replaces the selection with every candidate that touches the
                    // face.
                    m_menu.Selection = allConstraint;
                }
            }

            return true;
        }

        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            // Nothing can be selected while there is no simulation controller for the window.
            if (StructureUtils.TryGetSimulationController(this.Window) == null)
            {
                return null;
            }

            IDesignFace face = docObject as IDesignFace;
            if (face == null)
            {
                // An axis is mapped to its parent face, so picking a cylinder's axis selects the
                // face itself.
                var axis = docObject as IDesignAxis;
                if( axis != null)
                {
                    face = axis.Parent as IDesignFace;
                }
            }

            // Only faces that belong to at least one candidate are selectable; any other object
            // gives null.
            if (face != null && HasFace(face))
            {
                return face;
            }
            return null;
        }

        private void UpdateRendering()
        {
            SimulationController simulation = SimulationController.ActiveSimulationOrNull;
            Window window = null;
            Document document = null;
            if (simulation != null)
            {
                // Reading Window can throw; the error is logged and treated like a missing window,
                // so the tool is then disabled.
                try
                {
                    window = this.Window;
                    if (window != null)
                    {
                        document = window.Document;
                    }
                    else
                    {
                        document = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.Warning(simulation, "DetectConstraintsTool.UpdateRendering: exception when retreiving window: {0}", e);
                    window = null;
                    document = null;
                }

            }
            if (simulation == null || window == null || document == null)
            {
                // If document is null, the tool is the main 'vehicle' for keeping track of SC's selection and edit state, so
                // it has to be closed
                this.Rendering = null;
                SpaceClaimUtils.DisableTool();
                return;
            }
            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(document);

            List<Graphic> graphics = new List<Graphic>();

            // Light gray marks unselected candidates and the darker gray below marks selected
            // ones. Depth testing is off so markers stay visible behind geometry.
            GraphicStyle grayStyle = new GraphicStyle()
            {
                LineWidth = 1,
                EnableDepthBuffer = false,
                FillColor = System.Drawing.Color.LightGray,
                LineColor = System.Drawing.Color.Transparent,
                IsPixelSpace = false
            };
            GraphicStyle darkGrayStyle = new GraphicStyle()
            {
                LineWidth = 1,
                EnableDepthBuffer = false,
                FillColor = System.Drawing.Color.Gray,
                LineColor = System.Drawing.Color.Transparent,
                IsPixelSpace = false
            };

            var selection = m_menu.Selection;
            // Pruning runs before drawing so that no marker is built from a face that is no longer
            // valid.
            RemoveInvalidAxis();

            foreach (var constraint in m_constraints)
            {
                // Markers are drawn only for candidates whose Constraint is not valid, that is,
                // candidates not yet turned into a joint.
                if (!SpaceClaimUtils.IsValid(constraint.Constraint))
                {
                    List<Graphic> childGraphics = new List<Graphic>();
                    childGraphics.Add(SelsaToPlugin.RotateGraphic);
                    // The marker position comes from the first face of SolidA; when no valid axis
                    // can be found from it, the candidate is skipped.
                    var axisPoints = ConstraintWrapper.GetPointsFromFace(constraint.SolidA[0], out var axisValid, dynamicsObjects);
                    if (axisValid)
                    {
                        // The marker graphic is placed by the transform built from the axis points
                        // and shrunk by a factor of 0.03.
                        var txMatrix = ConstraintWrapper.GetTransformationFromPoints(axisPoints.Key, axisPoints.Value, 0.5, null) * Matrix.CreateScale(0.03);
                        Graphic graphic;
                        if (selection.Contains(constraint))
                        {
                            graphic = Graphic.Create(darkGrayStyle, null, childGraphics, txMatrix);
                        }
                        else
                        {
                            graphic = Graphic.Create(grayStyle, null, childGraphics, txMatrix);
                        }
                        graphics.Add(graphic);
                    }
                    
                    
                }
            }

            // All markers are grouped under one identity-transformed parent and replace the
            // previous rendering.
            Graphic result = Graphic.Create(null, null, graphics, Matrix.Identity);

            this.Rendering = result;
        }

        /// <summary>
        /// A candidate is removed when any face in SolidA or SolidB fails IsValid, despite the flag
        /// being named isValid.
        /// </summary>
        private void RemoveInvalidAxis()
        {
            List<DetectConstraintsCapsule.AxisInformation> toBeRemoved = new List<DetectConstraintsCapsule.AxisInformation>();
            
            foreach (var constraint in m_constraints)
            {
                bool isValid = false;
                foreach (var face in constraint.SolidA)
                {
                    if (!SpaceClaimUtils.IsValid(face))
                    {
                        isValid = true;
                    }
                }
                foreach (var face in constraint.SolidB)
                {
                    if (!SpaceClaimUtils.IsValid(face))
                    {
                        isValid = true;
                    }
                }
                if (isValid)
                {
                    toBeRemoved.Add(constraint);
                }
            }
            // Removal happens after the loop because changing m_constraints while iterating over
            // it would throw.
            foreach(var constraint in toBeRemoved)
            {
                m_constraints.Remove(constraint);
            }
            // The menu rows are rebuilt only when something was actually removed.
            if (toBeRemoved.Count > 0)
            {
                m_menu.UpdateRows();
            }
        }

        private void SetupToolGuide() {

            // Puts the four joint-creation commands in a single tool guide button group; their
            // execution also triggers a redraw through Command_Executed.
            ToolGuideLayout layout = new ToolGuideLayout();
            List<Command> commands = new List<Command>();
            commands.Add(ModificationManager.CreateHingeFromSelectionCapsule.Command);
            commands.Add(ModificationManager.CreatePrismaticFromSelectionCapsule.Command);
            commands.Add(ModificationManager.CreateCylindricalFromSelectionCapsule.Command);
            commands.Add(ModificationManager.CreateLockJointFromSelectionCapsule.Command);
            layout.AddButtonGroup(1, commands);
            SetToolGuideLayout(layout);
        }

        private bool HasFace(IDesignFace iFace)
        {
            // Quick mode stops at the first matching candidate, which is enough for a yes/no
            // answer.
            return GetConstraint(iFace, true) != null;
        }

        /// <summary>
        /// Collects every candidate that has this face on either side, in list order; the result is
        /// empty when the face touches none.
        /// </summary>
        private List<DetectConstraintsCapsule.AxisInformation> GetAllConstraints(IDesignFace iFace)
        {
            List<DetectConstraintsCapsule.AxisInformation> allConstraints = new List<DetectConstraintsCapsule.AxisInformation>();
            foreach (var constraint in m_constraints)
            {
                if (constraint.SolidA.Contains(iFace) || constraint.SolidB.Contains(iFace))
                {
                    allConstraints.Add(constraint);
                }
            }
            return allConstraints;
        }

        /// <summary>
        /// Without quick mode, a candidate with no constraint yet is preferred over ones that
        /// already have one. If every match already has a constraint, the first match is returned.
        /// </summary>
        private DetectConstraintsCapsule.AxisInformation GetConstraint(IDesignFace iFace, bool quick = false)
        {
            List<DetectConstraintsCapsule.AxisInformation> allConstraints = GetAllConstraints(iFace);
            if (quick)
            {
                if (allConstraints.Count == 0)
                {
                    return null;
                }
                else
                {
                    return allConstraints[0];
                }
            }
            else 
            {
                if (allConstraints.Count == 0)
                {
                    return null;
                }
                else if (allConstraints.Count == 1)
                {
                    return allConstraints[0];
                }
                else
                {
                    foreach (var constraint in allConstraints)
                    {
                        if (!constraint.HasConstraint)
                        {
                            return constraint;
                        }
                    }
                }

                return allConstraints[0];
            }
        }

        public override string OptionsXml
        {
            get
            {
                return Resources.DetectConstraintsOptions;
            }
        }

        /// <summary>
        /// Besides the menu and command handlers, enabling attaches the threshold text box handlers
        /// and the update and reset button handlers, and disabling detaches the same delegates.
        /// </summary>
        protected override void OnEnable(bool enable)
        {
            SetMenuAndCommandHandlers(enable);
            if (enable)
            {

                foreach (var kv in m_doubleTextChangedEventHandles)
                {
                    kv.Key.Command.TextChanged += kv.Value;
                }
                ModificationManager.UpdateDetectConstraintsButton.Command.Executing += UpdateDetectConstraintsButton_Executing;
                ModificationManager.ResetDetectConstraintsButton.Command.Executing += ResetDetectConstraintsButton_Executing;
            }
            else
            {
                foreach (var kv in m_doubleTextChangedEventHandles)
                {
                    kv.Key.Command.TextChanged -= kv.Value;
                }
                ModificationManager.UpdateDetectConstraintsButton.Command.Executing -= UpdateDetectConstraintsButton_Executing;
                ModificationManager.ResetDetectConstraintsButton.Command.Executing -= ResetDetectConstraintsButton_Executing;
            }
        }

        /// <summary>
        /// Handled in Executing, so the button reruns detection through Refresh.
        /// </summary>
        private void UpdateDetectConstraintsButton_Executing(object sender, CommandExecutingEventArgs e)
        {
            Refresh();
        }

        private void ResetDetectConstraintsButton_Executing(object sender, CommandExecutingEventArgs e)
        {
            Reset();
        }
    }
}
