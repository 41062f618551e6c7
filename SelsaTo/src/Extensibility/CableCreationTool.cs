/*
 * Turns design curves into cables and opens an existing cable for editing. Hovering a curve
 * previews the cable it would become, using the static radius and max segment length that the
 * mouse wheel or the option text boxes change. Clicking or selecting the curve builds the cable
 * inside a task, deletes the curve, selects the cable and switches to CableAttachmentCreationTool.
 * Option boxes for radius, segment length and per-direction bulk properties are initialized in
 * OnInitialize, and their handlers are stored in a dictionary and subscribed only while the tool
 * is enabled. OptionsXml describes the panel those boxes sit in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using RectangleF = System.Drawing.RectangleF;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility
{
    public class CableCreationTool : CableToolBase<CableCreationTool>
    {
        /// <summary>
        /// Tracks whether Ctrl is held, so the mouse wheel changes the max segment length instead
        /// of the radius; it is reset on each initialization.
        /// </summary>
        private bool m_isControlPressed;
        /// <summary>
        /// Maps each option text box to its TextChanged handler; it is filled in OnInitialize and
        /// read by OnEnable, which must subscribe and unsubscribe the same delegate instances, so
        /// they are stored rather than recreated.
        /// </summary>
        private Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> m_doubleTextChangedEventHandles = new Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>>();

        public CableCreationTool() : base(InteractionMode.Section, InteractionMode.Sketch, InteractionMode.Solid)
        { }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            m_isControlPressed= false;
            this.SelectionTypes = new List<Type> { typeof(SpaceClaim.Api.V251.IDesignCurve), typeof(SpaceClaim.Api.V251.ICustomObject) };
            this.StatusText = Properties.Resources.CableCreationToolStatusText;
            this.Rendering = null;
            // The getter and setter lambdas read and write the static settings, so edits in the
            // boxes persist across tool instances.
            InitializeAndAddTextBox<RadiusTextBox>(() => m_radius, (double value) => m_radius = value);
            InitializeAndAddTextBox<MaxSegmentLengthTextBox>(() => m_maxSegmentLength, (double value) => m_maxSegmentLength = value);
            // Bulk properties are indexed by direction: each lambda receives the direction as an
            // int and accesses that slot of the property array.
            InitializeAndAddBulkPropertyTextBox<BreakPointTextBox>((int dir) => m_bulkProperties.BreakPoint[dir], (int dir, double value) => m_bulkProperties.BreakPoint[dir] = value);
            InitializeAndAddBulkPropertyTextBox<PoissonsRatioTextBox>((int dir) => m_bulkProperties.PoissonsRatio[dir], (int dir, double value) => m_bulkProperties.PoissonsRatio[dir] = value);
            InitializeAndAddBulkPropertyTextBox<YieldPointTextBox>((int dir) => m_bulkProperties.YieldPoint[dir], (int dir, double value) => m_bulkProperties.YieldPoint[dir] = value);
            InitializeAndAddBulkPropertyTextBox<YoungsModulusTextBox>((int dir) => m_bulkProperties.YoungsModulus[dir], (int dir, double value) => m_bulkProperties.YoungsModulus[dir] = value);
        }

        protected override bool OnMouseMove(System.Drawing.Point cursorPos, SpaceClaim.Api.V251.Geometry.Line cursorRay, System.Windows.Forms.MouseButtons button)
        {
            UpdateRendering();
            return base.OnMouseMove(cursorPos, cursorRay, button);
        }

        protected override bool OnClickEvent(System.Drawing.Point cursorPos, SpaceClaim.Api.V251.Geometry.Line cursorRay)
        {
            CableWrapper cable = null;
            // A single preselected cable is taken first; a preselected design curve overrides it
            // by being converted into a new cable.
            if (StructureUtils.LoadDynamicsObjectsPreselection(this.Window).Cables.Count > 0 && StructureUtils.LoadDynamicsObjectsPreselection(this.Window).HasSingleSelection)
            {
                cable = StructureUtils.LoadDynamicsObjectsPreselection(this.Window).Cables.First();
            }

            var designCurve = this.Window.ActiveContext.Preselection as SpaceClaim.Api.V251.IDesignCurve;
            if (designCurve != null)
            {
                cable = CreateCable(designCurve);
            }
            // Returns true only when a usable cable was found or created, which also switches the
            // tool.
            return SelectCable(cable);
        }

        protected override bool OnKeyDown(System.Windows.Forms.Keys modifiers, System.Windows.Forms.Keys code)
        {
            if(modifiers.HasFlag(System.Windows.Forms.Keys.Control))
            {
                // Ctrl as a modifier of any key press sets the flag; it is cleared only on a key
                // release without Ctrl.
                m_isControlPressed = true;
            }
            return false;
        }

        protected override bool OnKeyUp(System.Windows.Forms.Keys modifiers, System.Windows.Forms.Keys code)
        {
            if (!modifiers.HasFlag(System.Windows.Forms.Keys.Control))
            {
                m_isControlPressed = false;
            }
            return false;
        }


        protected RadiusTextBox RadiusTextBox
        {
            get
            {
                return RadiusTextBox.Instance;
            }
        }

        protected MaxSegmentLengthTextBox MaxSegmentLengthTextBox
        {
            get
            {
                return MaxSegmentLengthTextBox.Instance;
            }
        }

        public override string OptionsXml
        {
            get
            {
                string cableTypeLabel = "SelsaTo.CableTool.Options";
                int textBoxWidth = 110;
                List<CustomUI.CT_Group> groups = new List<CustomUI.CT_Group>();
                //Size group:
                var sizeGroup = CustomUI.CT_Group.CreateContainerGroup(cableTypeLabel, new CustomUI.CT_ItemContainer[] {
                                CustomUI.CT_ItemContainer.CreateLabelTextBoxContainer(cableTypeLabel, new CustomUI.CT_ItemContainer[] {
                                
                                    CustomUI.CT_ItemContainer.CreateLabelTextBox(cableTypeLabel, "Radius", textBoxWidth, ""),
                                    CustomUI.CT_ItemContainer.CreateLabelTextBox(cableTypeLabel, "MaxSegmentLength", textBoxWidth, "")
                                })
                            });
                groups.Add(sizeGroup);

                // One option group per enabled direction; its name joins the base label and the
                // direction name, e.g. "SelsaTo.CableTool.Options.<direction>", giving each
                // direction its own text boxes.
                foreach (CableDirection cableDirection in CableWrapper.EnabledCableDirections)
                {
                    string groupName = cableTypeLabel + "." + cableDirection.ToString();
                    List<CustomUI.CT_ItemContainer> boxes = new List<CustomUI.CT_ItemContainer>();
                    foreach (var propertyName in new string[] { "BreakPoint", "PoissonsRatio", "YieldPoint", "YoungsModulus" })
                    {
                        // The last argument is the base label plus the property name and is the
                        // same for every direction, while the box itself is keyed by the
                        // direction-specific group name.
                        boxes.Add(CustomUI.CT_ItemContainer.CreateLabelTextBox(groupName, propertyName, textBoxWidth, cableTypeLabel + "." + propertyName));
                    }
                    var group = CustomUI.CT_Group.CreateContainerGroup(groupName, new CustomUI.CT_ItemContainer[] {
                        CustomUI.CT_ItemContainer.CreateLabelTextBoxContainer(groupName,boxes)
                    });
                    groups.Add(group);
                }

                // Groups are serialized in order: the size group first, then one group per enabled
                // direction.
                return CustomUI.Extensions.SerializeToString(CustomUI.CT_CustomUI.Create(CustomUI.CT_Panel.Create(groups)));
            }
        }

        private void InitializeAndAddTextBox<T>(Func<double> getProperty, Action<double> setProperty)
            where T : OptionUtils.DynamicsTextBox<T>, new()
        {
            // Text boxes are per-type singletons, so each tool instance reinitializes the same
            // box; Dictionary.Add throws ArgumentException if the same box is added twice to one
            // dictionary.
            var textBox = OptionUtils.DynamicsControl<T>.Instance;
            textBox.Initialize();
            m_doubleTextChangedEventHandles.Add(textBox, OptionUtils.GetDoubleTextChangedEventHandler<T>(getProperty, setProperty));
        }

        private void InitializeAndAddBulkPropertyTextBox<T>(Func<int, double> getProperty, Action<int, double> setProperty)
            where T : BulkPropertyTextBox<T>, new()
        {
            foreach (var cableDirection in CableWrapper.EnabledCableDirections)
            {
                var textBox = BulkPropertyTextBox<T>.GetInstance(cableDirection);
                textBox.Initialize();
                // cableDirection is a foreach variable, so each closure captures its own
                // direction, and the handler for a direction's box updates only that direction's
                // index.
                m_doubleTextChangedEventHandles.Add(textBox, GetCableDoubleTextChangedEventHandler<T>(cableDirection, () => getProperty((int)cableDirection), (double value) => setProperty((int)cableDirection, value)));
            }
        }

        private static EventHandler<SpaceClaim.Api.V251.CommandTextChangedEventArgs> GetCableDoubleTextChangedEventHandler<T>(CableDirection cableDirection, Func<double> getProperty, Action<double> setProperty)
            where T : BulkPropertyTextBox<T>, new()
        {
            // The box is looked up again on every event instead of being captured, and the new
            // text and the accessors are passed to OptionUtils.double_TextChanged.
            return (object sender, CommandTextChangedEventArgs e) => OptionUtils.double_TextChanged<T>(() => BulkPropertyTextBox<T>.GetInstance(cableDirection), e.NewValue, getProperty, setProperty);
        }

        private double FilterDeltaValue(double startValue, double delta, bool canBeZero = true)
        {
            // Each wheel step makes a small change: a notch of 120 adds 0.0012 and -120 subtracts
            // it.
            startValue += delta * 0.00001;
            // Results below zero or within the length tolerance are clamped, to 0 when allowed and
            // otherwise to three times the linear resolution so the value stays positive; for
            // example, 0.001 with delta -120 gives -0.0002, which becomes 0 or 3×LinearResolution.
            if (startValue < 0.0 || SpaceClaim.Api.V251.Geometry.Accuracy.LengthIsZero(startValue))
            {
                if (canBeZero)
                    startValue = 0.0;
                else
                    startValue = SpaceClaim.Api.V251.Geometry.Accuracy.LinearResolution*3.0;



            }
            return startValue;
        }

        protected override bool OnMouseWheel(System.Drawing.Point cursorPos, int delta)
        {
            var designCurve = this.Window.ActiveContext.Preselection as SpaceClaim.Api.V251.IDesignCurve;
            if (designCurve != null)
            {
                if (m_isControlPressed)
                {
                    // The segment length may drop to zero; the radius may not.
                    m_maxSegmentLength = FilterDeltaValue(m_maxSegmentLength, delta);
                    // The text box is updated so the option panel shows the wheel-adjusted value
                    // in document units.
                    MaxSegmentLengthTextBox.SetText(m_maxSegmentLength, this.Window.Document.Units);
                }
                else
                {
                    m_radius = FilterDeltaValue(m_radius, delta, false);
                    RadiusTextBox.SetText(m_radius, this.Window.Document.Units);
                }
                UpdateRendering();
            }
            // The wheel is consumed only over a design curve.
            return (designCurve != null) ? true : false;
        }

        protected override void OnEnable(bool enable)
        {
            if (enable)
            {
                // Handlers are attached while the tool is enabled and detached with the same
                // delegates when it is disabled, so a disabled tool does not react to option
                // edits.
                foreach (var pair in m_doubleTextChangedEventHandles)
                {
                    pair.Key.Command.TextChanged += pair.Value;
                }
            }
            else
            {
                foreach (var pair in m_doubleTextChangedEventHandles)
                {
                    pair.Key.Command.TextChanged -= pair.Value;
                }
            }
        }

        protected override void SelectionChanged(object sender, EventArgs e)
        {
            CableWrapper cable = null;
            // Mirrors OnClickEvent for the selection: a selected design curve is turned into a
            // cable, and the result is selected.
            if (StructureUtils.LoadDynamicsObjectsSelection(this.Window).Cables.Count > 0 && StructureUtils.LoadDynamicsObjectsSelection(this.Window).HasSingleSelection)
            {
                cable = StructureUtils.LoadDynamicsObjectsSelection(this.Window).Cables.First();
            }

            var designCurve = this.Window.ActiveContext.SingleSelection as SpaceClaim.Api.V251.IDesignCurve;
            if (designCurve != null)
            {
                cable = CreateCable(designCurve);
            }
            SelectCable(cable);
        }

        protected override SpaceClaim.Api.V251.IDocObject AdjustSelection(SpaceClaim.Api.V251.IDocObject docObject)
        {
            if (StructureUtils.LoadDynamicsObjectsSingleSelection(docObject).Cables.Count > 0 && StructureUtils.LoadDynamicsObjectsSingleSelection(docObject).HasSingleSelection)
            {
                return StructureUtils.LoadDynamicsObjectsSingleSelection(docObject).Cables.First().Subject;
            }
            // Anything that is not a single cable resolves to a design curve, or to null for other
            // object types.
            return docObject as SpaceClaim.Api.V251.IDesignCurve;
        }

        private bool SelectCable(CableWrapper cable)
        {
            if (cable != null && !cable.IsDeleted)
            {
                UnregisterEvents();
                this.Window.ActiveContext.SingleSelection = cable.Subject;
                // The next tool reads this single selected cable in its OnInitialize.
                SetTool(new CableAttachmentCreationTool());
                return true;
            }
            return false;

        }


        private CableWrapper CreateCable(SpaceClaim.Api.V251.IDesignCurve designCurve)
        {
            CableWrapper cable = null;
            // The lambda assigns the captured cable; if the body has not run when ExecuteTask
            // returns, null is returned and SelectCable does nothing.
            SpaceClaimUtils.ExecuteTask(Properties.Resources.CreateCableFromSpline, new SpaceClaim.Api.V251.Task(() =>
            {
                double tailLength;
                var positionDirections = StructureUtils.GetPositionDirections(designCurve, m_maxSegmentLength, out tailLength);

                cable = CableWrapper.Create(this.Window.Document.MainPart, positionDirections, m_radius, tailLength, m_maxSegmentLength, m_bulkProperties);
                // The source curve is deleted once the cable has been built from its sampled
                // positions, so the curve is replaced rather than kept.
                designCurve.Delete();
            }), false);
            return cable;
        }


        private void UpdateRendering()
        {

            // The preview follows the preselection only; with no curve under the cursor the
            // rendering is cleared.
            var designCurve = this.Window.ActiveContext.Preselection as SpaceClaim.Api.V251.IDesignCurve;
            if (designCurve == null)
            {
                this.Rendering = null;
                return;
            }
            double tailLength;
            // Uses the same sampling as CreateCable, so the preview matches the cable a click
            // would create.
            var positionDirections = StructureUtils.GetPositionDirections(designCurve, m_maxSegmentLength, out tailLength);
            var graphics = new List<SpaceClaim.Api.V251.Display.Graphic>();
            // The white style draws without the depth buffer, so it stays visible through other
            // geometry.
            var surfaceStyle = new SpaceClaim.Api.V251.Display.GraphicStyle
            {
                EnableDepthBuffer = false,
                EnableCulling = true,
                FillColor = System.Drawing.Color.White
            };
            var wireStyle = new SpaceClaim.Api.V251.Display.GraphicStyle
            {
                EnableDepthBuffer = true,
                EnableCulling = true,
                FillColor = System.Drawing.Color.FromArgb(128, 128, 146)
            };
            // Each segment is drawn twice: first with the depth-buffered grey style, then with the
            // white style using different size arguments.
            foreach (var item in positionDirections)
            {
                graphics.Add(SpaceClaim.Api.V251.Display.Graphic.Create(wireStyle, CableWrapper.CreateSegmentGraphics(item.Position, item.Direction, tailLength, m_radius, 1.0, 1.0, false)));
            }

            foreach (var item in positionDirections)
            {
                graphics.Add(SpaceClaim.Api.V251.Display.Graphic.Create(surfaceStyle, CableWrapper.CreateSegmentGraphics(item.Position, item.Direction, tailLength, m_radius, 0.5, 0.6, false)));
            }

            this.Rendering = SpaceClaim.Api.V251.Display.Graphic.Create(null, null, graphics, SpaceClaim.Api.V251.Geometry.Matrix.Identity);

        }

        /// <summary>
        /// Static settings shared by every instance, so the radius, segment length and bulk
        /// properties chosen last are reused when the tool is reopened.
        /// </summary>
        static double m_radius = CableWrapper.DEFAULT_RADIUS;
        static double m_maxSegmentLength = CableWrapper.DEFAULT_MAX_SEGMENT_LENGTH;
        static BulkProperties m_bulkProperties = new BulkProperties();
    }
}
