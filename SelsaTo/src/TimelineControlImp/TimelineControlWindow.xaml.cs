/*
 * Hosts the sequence editor's timeline. SetFromData rebuilds rows from a DynamicsObjects snapshot:
 * a SequenceObject for each enabled constraint, conveyor belt, emitter or sensor, then its Field
 * groups, its FieldAttribute rows and point-in-time Operation markers. Each row gets a unique
 * DisplayOrder, which is also its dictionary key and its row number. Mouse and key events from the
 * chart, the tree and the zoom slider are passed to every item, and RowFromPoint maps clicks back
 * to rows so operations can be added or context menus opened through the parent SequenceEditor.
 * Selection flows both ways between rows and the active SpaceClaim window, with handlers detached
 * around each write so the two sides do not feed each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline.TreeListViewControl;
using System.Windows.Controls.Primitives;
using System.Reflection;
using SpaceClaim.Api.V251;
using System.Xml.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.TimelineControlImp
{
    public partial class TimelineControlWindow : UserControl
    {
        /// <summary>
        /// Holds the object that links the tree's scroll viewer to the chart's scroll viewer,
        /// keeping it referenced for the control's lifetime; it stays null if either scroll viewer
        /// was not found when SyncScrollViewers ran.
        /// </summary>
        private ScrollViewerSyncer syncher = null;

        /// <summary>
        /// The constructor wires every input event of the chart, the tree, the slider and the
        /// control itself to the same handlers, so modifier tracking and item forwarding work
        /// wherever focus is. dos may be null, or have no SimWrapper; the slider then keeps its
        /// XAML default.
        /// </summary>
        public TimelineControlWindow(SequenceEditor parent, DynamicsObjects dos)
        {
            InitializeComponent();

            m_parent = parent;

            m_allowSelectionModification = true;

            // Each tick on the time axis spans one minute of timeline time.
            TheGantt.TickTimeSpan = TimeSpan.FromSeconds(60);
            TheGantt.MouseDown += TheGantt_MouseDown;

            TheGantt.MouseMove += TheGantt_MouseMove;
            TheGantt.MouseUp += TheGantt_MouseUp;

            TheGantt.MouseDoubleClick += TheGantt_MouseDoubleClick;
            TheGantt.KeyUp += TheGantt_KeyUp;
            TheGantt.KeyDown += TheGantt_KeyDown;
            // When the mouse leaves the whole control, every item gets its lost-focus call, so no
            // item keeps a drag or edit state that expects the mouse to come back.
            this.MouseLeave += TheGantt_LostMouseCapture;
            Slid.KeyUp += TheGantt_KeyUp;
            Slid.KeyDown += TheGantt_KeyDown;
            // Key handlers are attached to this control as well as its children. Setting e.Handled
            // in TheGantt_KeyDown stops a bubbling key event from running the same handler again
            // on the enclosing control.
            this.KeyDown += TheGantt_KeyDown;
            this.KeyUp += TheGantt_KeyUp;
            ContentTree.KeyUp += TheGantt_KeyUp;
            ContentTree.KeyDown += TheGantt_KeyDown;
            ContentTree.MouseMove += TheGantt_MouseMove;
            ContentTree.MouseDown += TheGantt_MouseDown;
            ContentTree.MouseUp += TheGantt_MouseUp;
            // The handler attached here has an empty body, so tree selection changes have no
            // effect of their own here; row selection reaches SpaceClaim through the
            // PropertyChanged handler instead.
            ContentTree.SelectedItemChanged += ContentTree_SelectedItemChanged;

            // All modifier flags start cleared. A modifier held down before this control first
            // gets a key event is not seen until it is released and pressed again.
            m_ctrlHeld = m_altHeld = m_shiftHeld = false;

            // Both time markers need the chart reference before UpdateTime below calls their
            // Update methods.
            TimeKeepingLine.TimelineControl = TheGantt;
            TimeKeepingField.TimelineControl = TheGantt;

            if (dos != null && dos.SimWrapper != null)
            {
                // Restores the zoom level saved with the simulation. This runs before ValueChanged
                // is subscribed, so the restore alone does not call UpdateTime; the explicit call
                // further down does.
                Slid.Value = dos.SimWrapper.SequenceEditorZoom;
            }
            Slid.ValueChanged += Slid_ValueChanged;

            // Reversed, so moving the slider one way increases the value while the visual
            // direction is flipped.
            Slid.IsDirectionReversed = true;

            ZoomIn.Source = new BitmapImage(new Uri(ZoomInImage));
            ZoomOut.Source = new BitmapImage(new Uri(ZoomOutImage));

            // Positions the time markers once against the initial layout; later scrolls and slider
            // moves call it again.
            UpdateTime();

            // Must run before TheGantt.ScrollViewer is used on the next line, because it forces
            // both templates to be applied so their scroll viewers exist.
            SyncScrollViewers();

            TheGantt.ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            // Static SpaceClaim event: this instance receives window selection changes until it is
            // unsubscribed.
            SpaceClaim.Api.V251.Window.WindowSelectionChanged += Window_WindowSelectionChanged;
        }

        /// <summary>
        /// Despite its name, this is subscribed to MouseLeave. It passes the event to OnLostFocus,
        /// which tells every operation, field and sequence object.
        /// </summary>
        private void TheGantt_LostMouseCapture(object sender, EventArgs e)
        {
            this.OnLostFocus(sender, e);
        }

        /// <summary>
        /// Mirrors the SpaceClaim selection into the rows. Only a single selection containing
        /// exactly one constraint highlights a row, and any other selection clears all rows.
        /// SelectConstraint detaches this handler while it writes the window selection, so a row
        /// selected here cannot loop back.
        /// </summary>
        private void Window_WindowSelectionChanged(object sender, SpaceClaim.Api.V251.SubjectEventArgs<SpaceClaim.Api.V251.Window> e)
        {
            if (e.Subject != null)
            {
                // ic and sel are read but not used further here; the decision rests on the
                // dynamics selection loaded from the window.
                var ic = e.Subject.ActiveContext;
                var sel = ic.Selection;
                DynamicsObjectsSelection dosSel = StructureUtils.LoadDynamicsObjectsSelection(e.Subject);
                // HasSingleSelection plus a count of one means the loop below runs once and
                // selects exactly one sequence object.
                if (dosSel.HasSingleSelection && dosSel.Constraints.Count == 1)
                {
                    foreach (var c in dosSel.Constraints)
                    {
                        this.SetSelection(c.Subject);
                    }
                }
                else
                {
                    // Passing null deselects every row whose CustomObject is not null, by the
                    // equality test in SetSelection.
                    this.SetSelection(null);
                }
            }
        }


        private void ContentTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        /// <summary>
        /// Keeps the time markers aligned after every scroll. The handler detaches itself while
        /// UpdateTime runs, so any scroll change raised during that call does not re-enter it.
        /// </summary>
        void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            TheGantt.ScrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            UpdateTime();
            TheGantt.ScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            // During the UpdateLayout inside SetFromData, the rebuilt item list can reset the
            // scroll position. Restoring the offsets saved before the rebuild keeps the view where
            // the user left it.
            if (m_refreshing)
            {
                TheGantt.ScrollViewer.ScrollToHorizontalOffset(m_hOffset);
                TheGantt.ScrollViewer.ScrollToVerticalOffset(m_vOffset);
            }
        }

        public string ZoomInImage
        {
            get
            {
                var img = Properties.Resources.ZoomInImage;
                var resName = Assembly.GetExecutingAssembly().GetName().Name;
                return "pack://application:,,,/" + resName + ";component/Resources/images/common/ZoomIn.png";
            }
        }

        /// <summary>
        /// Same scheme as ZoomInImage, but for the zoom-out image. The path is resolved against
        /// whichever assembly is executing this getter.
        /// </summary>
        public string ZoomOutImage
        {
            get
            {
                var img = Properties.Resources.ZoomOutImage;
                var resName = Assembly.GetExecutingAssembly().GetName().Name;
                return "pack://application:,,,/" + resName + ";component/Resources/images/common/ZoomOut.png";
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Handles Delete for the whole editor and tracks modifier keys; any other key is turned
        /// into a Windows Forms key chord and run as a SpaceClaim command if one is bound to it.
        /// Delete is only acted on while the parent editor allows interaction; otherwise it is
        /// treated as an ordinary key below.
        /// </summary>
        void TheGantt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Delete && m_parent.InteractionEnabled)
            {
                // possible becomes true if at least one operation, field or sequence object is
                // selected. The loops keep running after a match but change nothing further.
                bool possible = false;
                foreach (var op in operationsMap)
                {
                    if (!possible && op.IsSelected)
                    {
                        possible = true;
                    }
                }
                foreach (var field in fields.Values)
                {
                    if (!possible && field.IsSelected)
                    {
                        possible = true;
                    }
                }
                foreach (var seqObj in sequenceObjects.Values)
                {
                    if (!possible && seqObj.IsSelected)
                    {
                        possible = true;
                    }
                }
                // With nothing selected, no document change is made, but the event is still marked
                // handled below so Delete is not forwarded as a command.
                if (possible)
                {
                    SimulationController sc = SimulationController.ActiveSimulationOrNull;
                    if (sc == null)
                    {
                        // Without an active simulation this returns before e.Handled is set, so
                        // the Delete key keeps bubbling.
                        return;
                    }
                    // Loaded outside the task and captured by the lambda, so every removal and the
                    // rebuild afterwards use the same DynamicsObjects instance.
                    var dos = StructureUtils.LoadDynamicsObjects(sc.Document);
                    // All removals run inside one SpaceClaim task titled with the delete text.
                    // Operations go first, then whole attribute sets of selected fields, then
                    // every operation of selected sequence objects.
                    SpaceClaimUtils.ExecuteTask( Properties.Resources.DeleteOperationsText , () => 
                    {
                        foreach (var op in operationsMap)
                        {
                            if (op.IsSelected)
                            {
                                // Climbs Operation to FieldAttribute to Field to SequenceObject to
                                // reach the custom object whose Master identifies the owning
                                // wrapper.
                                var ct = op.Parent.Parent.Parent.CustomObject;
                                var constraint = ConstraintWrapper.GetWrapper(ct.Master);
                                var cb = ConveyorBeltWrapper.GetWrapper(ct.Master);
                                var emitter = EmitterWrapper.TryGetWrapper(ct.Master);
                                var sensor = SensorWrapper.TryGetWrapper(ct.Master);
                                // At most one branch runs, tried in the order constraint, conveyor
                                // belt, emitter, sensor. A master matching none of them removes
                                // nothing.
                                if (constraint != null)
                                {
                                    constraint.RemoveOperation(dos, op.Index);
                                }
                                else if (cb != null)
                                {
                                    cb.RemoveOperation(dos, op.Index);
                                }
                                else if (emitter != null)
                                {
                                    emitter.RemoveOperation(dos, op.Index);
                                }
                                else if (sensor != null)
                                {
                                    sensor.RemoveOperation(dos, op.Index);
                                }
                            }
                        }
                        foreach (var field in fields.Values)
                        {
                            if (field.IsSelected)
                            {
                                var ct = field.Parent.CustomObject;
                                var constraint = ConstraintWrapper.GetWrapper(ct.Master);
                                var emitter = EmitterWrapper.TryGetWrapper(ct.Master);
                                var cb = ConveyorBeltWrapper.GetWrapper(ct.Master);
                                var sensor = SensorWrapper.TryGetWrapper(ct.Master);
                                // Collects the index of every operation under every attribute of
                                // the field, so the whole field is cleared in one RemoveOperations
                                // call per wrapper.
                                List<int> indices = new List<int>();
                                foreach (var attribute in field.FieldAttributes)
                                {
                                    foreach (var op in attribute.Operations)
                                    {
                                        indices.Add(op.Index);
                                    }
                                }
                                if (constraint != null)
                                {
                                    constraint.RemoveOperations(dos, indices);
                                }
                                else if (cb != null)
                                {
                                    cb.RemoveOperations(dos, indices);
                                }
                                else if (emitter != null)
                                {
                                    emitter.RemoveOperations(dos, indices);
                                }
                                else if (sensor != null)
                                {
                                    sensor.RemoveOperations(dos, indices);
                                }
                            }
                        }
                        foreach (var seqObj in sequenceObjects.Values)
                        {
                            if (seqObj.IsSelected)
                            {
                                var ct = seqObj.CustomObject;
                                var constraint = ConstraintWrapper.GetWrapper(ct.Master);
                                var emitter = EmitterWrapper.TryGetWrapper(ct.Master);
                                var cb = ConveyorBeltWrapper.GetWrapper(ct.Master);
                                var sensor = SensorWrapper.TryGetWrapper(ct.Master);
                                // A selected sequence object loses all of its operations. Emitters
                                // and sensors clear without taking the DynamicsObjects argument
                                // that constraints and belts take.
                                if (constraint != null)
                                {
                                    constraint.ClearOperations(dos);
                                }
                                else if (cb != null)
                                {
                                    cb.ClearOperations(dos);
                                }
                                else if (emitter != null)
                                {
                                    emitter.ClearOperations();
                                }
                                else if (sensor != null)
                                {
                                    sensor.ClearOperations();
                                }
                            }
                        }
                    }, false);
                    // Rebuilds every row from the changed data, which also drops the selection
                    // state the deleted items had.
                    this.SetFromData(sc, dos);
                }
                e.Handled = true;
                return;
            }
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // this unwraps it before comparing.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Modifier presses only set a flag and return. They are never forwarded as commands on
            // their own; the flags are combined with the next ordinary key.
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
            {
                m_ctrlHeld = true;
                return;
            }
            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                m_altHeld = true;
                return;
            }
            if (key == Key.LeftShift || key == Key.RightShift)
            {
                m_shiftHeld = true;
                return;
            }

            // KeyInterop gives the Win32 virtual-key code, which is the value Forms Keys uses for
            // the key part. Modifier bits are then ORed in, so Ctrl+Z becomes Keys.Z |
            // Keys.Control.
            System.Windows.Forms.Keys forms_key = (System.Windows.Forms.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(key);
            if (m_ctrlHeld) forms_key |= System.Windows.Forms.Keys.Control;
            if (m_altHeld) forms_key |= System.Windows.Forms.Keys.Alt;
            if (m_shiftHeld) forms_key |= System.Windows.Forms.Keys.Shift;

            // This just forwards the keypress to the main window
            Command cmd = Command.GetCommand(forms_key);
            // Only a key chord bound to a command is consumed; an unbound key leaves e.Handled
            // unchanged and keeps bubbling.
            if (cmd != null)
            {
                cmd.Execute();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the modifier flag set by TheGantt_KeyDown. It never sets e.Handled, so with
        /// handlers on both child and parent it can run more than once for one release, which is
        /// harmless because it only assigns false.
        /// </summary>
        void TheGantt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
            {
                m_ctrlHeld = false;
                return;
            }
            if (key == Key.LeftAlt || key == Key.RightAlt)
            {
                m_altHeld = false;
                return;
            }
            if (key == Key.LeftShift || key == Key.RightShift)
            {
                m_shiftHeld = false;
                return;
            }
        }

        /// <summary>
        /// Rebuilds every row from dos. It clears all four collections and the chart items, adds
        /// sorted constraints and belts, then emitters and sensors, sets the time range, binds the
        /// chart and tree, and restores zoom, scroll and window selection. controller == null
        /// leaves the lists empty apart from a placeholder row.
        /// </summary>
        public void SetFromData(SimulationController controller, DynamicsObjects dos)
        {
            bool hadMinimumDate = TheGantt.MinimumDate != null;
            // The scroll offsets are saved here and reapplied by ScrollViewer_ScrollChanged while
            // m_refreshing is set near the end.
            m_hOffset = TheGantt.ScrollViewer.HorizontalOffset;
            m_vOffset = TheGantt.ScrollViewer.VerticalOffset;
            // The window selection is captured before rebuilding, because binding and selecting
            // rows can rewrite it; it is restored as the last step.
            var selection = SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext.Selection;
            sequenceObjects.Clear();
            fields.Clear();
            fieldAttributes.Clear();
            operationsMap.Clear();
            TheGantt.Items.Clear();

            // One counter is threaded through every Add method, so sequence objects, fields and
            // attributes all get distinct DisplayOrder values. That lets the dictionaries share
            // keys with row numbers and means each Add call never meets a duplicate key.
            int counter = 0;
            if (controller != null)
            {
                var constraints = new List<ConstraintWrapper>(dos.Constraints);
                // Sorts by name with string.Compare. Invalid wrappers compare as an empty name and
                // sort before the named ones; AddConstraint then skips them anyway.
                constraints.Sort((x, y) => string.Compare(x.IsValid() ? x.Name : "", y.IsValid() ? y.Name : ""));
                foreach (var item in constraints)
                {
                    // Deleted constraints and ones with the sequence editor turned off get no rows
                    // and use up no DisplayOrder values.
                    if (!item.IsDeleted && item.SequenceEditorEnabled)
                    {
                        counter = AddConstraint(item, counter);
                    }
                }
                var cblist = new List<ConveyorBeltWrapper>(dos.ConveyorBelts);
                cblist.Sort((x, y) => string.Compare(x.IsValid() ? x.Name : "", y.IsValid() ? y.Name : ""));
                foreach (var item in cblist)
                {
                    if (!item.IsDeleted && item.SequenceEditorEnabled)
                    {
                        counter = AddConveyorBelt(item, counter);
                    }
                }
                // Emitters and sensors are not sorted; they follow the enumeration order of the
                // dictionaries' values.
                foreach (var item in dos.DesignBodyMeshesToEmitters.Values)
                {
                    if (item.SequenceEditorEnabled)
                    {
                        counter = AddEmitter(item, counter);
                    }
                }
                foreach (var item in dos.DesignBodyMeshesToSensors.Values)
                {
                    if (item.SequenceEditorEnabled)
                    {
                        counter = AddSensor(item, counter);
                    }
                }
                // The visible time range starts at the shared origin. With a simulation it spans
                // Duration seconds, so a 12.5 second simulation shows FixedTime to FixedTime +
                // 12.5 s; otherwise it falls back to 2 seconds.
                TheGantt.MinimumDate = FixedTime;
                if (dos.SimWrapper != null) //this is the best guess, but only works if simulation data is loaded to the scene
                {
                    TheGantt.MaximumDate = FixedTime.AddSeconds(dos.SimWrapper.Duration);
                }
                else
                {
                    TheGantt.MaximumDate = FixedTime.AddSeconds(2.0);
                }
            }
            // If nothing was added, a single placeholder row with no custom object shows the
            // no-joints text, so the chart is never empty. Its key is counter, which is 0 when the
            // controller is null.
            if (sequenceObjects.Count == 0)
            {
                SequenceObject so = new SequenceObject(TheGantt, null, m_parent);
                so.Name = Properties.Resources.SequenceEditorNoJointsEnabledText;
                so.DisplayOrder = counter;
                sequenceObjects.Add(counter, so);
            }
            // Binding the new items can raise IsSelected changes. With this flag off,
            // PropertyChanged does not push them to the SpaceClaim selection.
            m_allowSelectionModification = false;
            // The chart shows all item kinds in one flat sequence: sequence objects, then fields,
            // attributes and operations. The tree gets only the top-level sequence objects and
            // reaches the rest through their children.
            TheGantt.ItemsSource = sequenceObjects.Values.Cast<object>()
                .Concat(fields.Values.Cast<object>()
                .Concat(fieldAttributes.Values.Cast<object>())
                .Concat(operationsMap.Cast<object>()));
            ContentTree.ItemsSource = new List<SequenceObject>(sequenceObjects.Values);
            m_allowSelectionModification = true;
            // Runs after selection pushing is re-enabled, but PropertyChanged only reacts to items
            // becoming selected, so deselecting here writes nothing to SpaceClaim.
            UnselectAll();

            if (dos != null && dos.SimWrapper != null)
            {
                Slid.Value = dos.SimWrapper.SequenceEditorZoom;
            }

            // While this is true, scroll changes raised by the layout pass snap back to the
            // offsets saved at the start of this method.
            m_refreshing = true;
            TheGantt.UpdateLayout();
            m_refreshing = false;
            SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext.Selection = selection;
        }

        /// <summary>
        /// Each zoom slider change repositions the time markers. Saving the zoom value is done
        /// separately in Slid_LostMouseCapture.
        /// </summary>
        void Slid_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTime();

        }

        /// <summary>
        /// Computes where the time area starts and how tall it is, then moves the time line and
        /// time field to match. The origin is the tree's top-left translated into this control,
        /// moved right by the tree's width to reach the chart's left edge and up by this control's
        /// height.
        /// </summary>
        public void UpdateTime()
        {
            Point pos = ContentTree.TranslatePoint(new Point(0, 0), this);
            double height;
            if (TheGantt.ScrollViewer != null && TheGantt.ScrollViewer.Visibility == System.Windows.Visibility.Visible)
            {
                // 16 is the scrollbar allowance also used as the header height in RowFromPoint. A
                // chart 300 high with its scroll viewer visible gives a marker height of 284.
                height = TheGantt.ActualHeight - 16; // remove scrollbar width
            }
            else
            {
                height = TheGantt.ActualHeight;
            }

            pos.Offset(ContentTree.ActualWidth, -this.ActualHeight);
            // Small or not-yet-measured layouts would otherwise give a negative height.
            if (height < 0) height = 0;

            // Shifting left by the horizontal scroll offset makes the time origin move with the
            // scrolled content; scrolled 120 px, an origin at x 200 is reported at x 80.
            pos.X = pos.X - (TheGantt.ScrollViewer == null ? 0 : TheGantt.ScrollViewer.HorizontalOffset);

            TimeKeepingLine.Update(pos, height, ContentTree.ActualWidth);
            TimeKeepingField.Update(pos, height, TheGantt.ScrollViewer == null ? 0 : TheGantt.ScrollViewer.HorizontalOffset);
        }

        /// <summary>
        /// Clears the selection flag on every item of every kind, operations first and sequence
        /// objects last.
        /// </summary>
        public void UnselectAll()
        {
            foreach (var op in operationsMap)
            {
                op.IsSelected = false;
            }
            foreach (var attr in fieldAttributes.Values)
            {
                attr.IsSelected = false;
            }
            foreach (var field in fields.Values)
            {
                field.IsSelected = false;
            }
            foreach (var seqObj in sequenceObjects.Values)
            {
                seqObj.IsSelected = false;
            }
        }

        /// <summary>
        /// Snaps a dragged operation to the start of any other operation within 8 pixels
        /// horizontally, so markers line up across rows; otherwise the offset is converted to a
        /// date directly. Collapsed operations and operations of the same attribute row as sender
        /// are skipped. The first match in operationsMap order wins, so with markers at 95 and 105
        /// and a drag to 100, the one listed first is used. Exactly 8 pixels apart does not snap.
        /// </summary>
        public DateTime SnapToDate(double offset, Operation sender)
        {
            foreach (var op in operationsMap)
            {
                if (op.IsCollapsed || op.Parent == sender.Parent) continue;
                if (Math.Abs(Timeline.DateToOffset(op.Start, TheGantt) - offset) < 8.0)
                {
                    return op.Start;
                }
            }
            return Timeline.OffsetToDate(offset, TheGantt);
        }

        /// <summary>
        /// The four AddAttribute overloads differ only in the wrapper passed on to
        /// CreateOperations. Each one registers one attribute row under field at order, subscribes
        /// it to selection pushing, loads its stored operations, and returns order + 1 for the next
        /// row.
        /// </summary>
        int AddAttribute(ConstraintWrapper constraint, Field field, string name, int attribute, int order)
        {
            var fieldAttribute = new FieldAttribute(field, m_parent) { Name = name, DisplayOrder = order, AttributeID = attribute };
            fieldAttribute.PropertyChanged += PropertyChanged;
            ++order;
            // Stored by DisplayOrder so RowFromPoint results can be looked up directly. The
            // indexer overwrites rather than throws, but the shared counter never repeats a key.
            fieldAttributes[fieldAttribute.DisplayOrder] = fieldAttribute;
            field.FieldAttributes.Add(fieldAttribute);
            CreateOperations(constraint, fieldAttribute);
            return order;
        }

        int AddAttribute(ConveyorBeltWrapper conveyorBelt, Field field, string name, int attribute, int order)
        {
            var fieldAttribute = new FieldAttribute(field, m_parent) { Name = name, DisplayOrder = order, AttributeID = attribute };
            fieldAttribute.PropertyChanged += PropertyChanged;
            ++order;
            fieldAttributes[fieldAttribute.DisplayOrder] = fieldAttribute;
            field.FieldAttributes.Add(fieldAttribute);
            CreateOperations(conveyorBelt, fieldAttribute);
            return order;
        }

        int AddAttribute(EmitterWrapper emitter, Field field, string name, int attribute, int order)
        {
            var fieldAttribute = new FieldAttribute(field, m_parent) { Name = name, DisplayOrder = order, AttributeID = attribute };
            fieldAttribute.PropertyChanged += PropertyChanged;
            ++order;
            fieldAttributes[fieldAttribute.DisplayOrder] = fieldAttribute;
            field.FieldAttributes.Add(fieldAttribute);
            CreateOperations(emitter, fieldAttribute);
            return order;
        }

        int AddAttribute(SensorWrapper sensor, Field field, string name, int attribute, int order)
        {
            var fieldAttribute = new FieldAttribute(field, m_parent) { Name = name, DisplayOrder = order, AttributeID = attribute };
            fieldAttribute.PropertyChanged += PropertyChanged;
            ++order;
            fieldAttributes[fieldAttribute.DisplayOrder] = fieldAttribute;
            field.FieldAttributes.Add(fieldAttribute);
            CreateOperations(sensor, fieldAttribute);
            return order;
        }

        /// <summary>
        /// Adds one constraint with its groups and returns the next free DisplayOrder. An invalid
        /// constraint adds nothing and returns order unchanged. For a hinge starting at 0: sequence
        /// object 0, General 1 with Enable 2, Motor 3 with attributes 4 to 8, Lock 9 with 10 to 14,
        /// Range 15 with 16 to 20, returning 21.
        /// </summary>
        int AddConstraint(ConstraintWrapper constraint, int order)
        {
            if (!constraint.IsValid())
            {
                return order;
            }
            SequenceObject seqObj = new SequenceObject(TheGantt, constraint.Subject, m_parent);
            seqObj.Name = constraint.Name;
            seqObj.DisplayOrder = order;
            // Dictionary.Add throws on a duplicate key, so order must always be a value no earlier
            // call has used.
            sequenceObjects.Add(order, seqObj);
            ++order;
            seqObj.PropertyChanged += PropertyChanged;

            // Every constraint type gets the General group with its enable attribute. Types other
            // than hinge, prismatic and cylindrical get only this group.
            var enableField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.GENERAL) { Name = Properties.Resources.GeneralText, DisplayOrder = order };
            seqObj.Fields.Add(enableField);
            fields.Add(order, enableField);
            ++order;
            enableField.PropertyChanged += PropertyChanged;
            order = AddAttribute(constraint, enableField, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.GENERAL_ENABLED, order);

            //strings for torque and force limits depending on constraint type
            String torqueForceLimitText = ((constraint.CType == ConstraintWrapper.ConstraintType.HINGE) ? Properties.Resources.TorqueLimitPropertyText : Properties.Resources.ForceLimitPropertyText);

            // Hinge and prismatic constraints share one motor, one lock and one range group of
            // five attributes each. The force-or-torque label above is the only difference between
            // them.
            if (constraint.CType == ConstraintWrapper.ConstraintType.HINGE || 
                constraint.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
            {
                var motorField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.MOTOR) { Name = Properties.Resources.MotorText, DisplayOrder = order };
                motorField.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(motorField);
                fields.Add(order, motorField);
                ++order;
                order = AddAttribute(constraint, motorField, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED, order);
                order = AddAttribute(constraint, motorField, Properties.Resources.SimulationSpeedPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY, order);
                order = AddAttribute(constraint, motorField, torqueForceLimitText, ConstraintWrapper.SequenceAttributes.MOTOR_FORCE, order);

                order = AddAttribute(constraint, motorField, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY, order);
                order = AddAttribute(constraint, motorField, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING, order);

                var lockField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.LOCK) { Name = Properties.Resources.ConstraintLockOptions, DisplayOrder = order };
                lockField.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(lockField);
                fields.Add(order, lockField);
                ++order;
                order = AddAttribute(constraint, lockField, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.LOCK_ENABLED, order);
                order = AddAttribute(constraint, lockField, Properties.Resources.PositionPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_POSITION, order);
                order = AddAttribute(constraint, lockField, torqueForceLimitText, ConstraintWrapper.SequenceAttributes.LOCK_FORCE, order);

                order = AddAttribute(constraint, lockField, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY, order);
                order = AddAttribute(constraint, lockField, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_DAMPING, order);

                var limitField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.RANGE) { Name = Properties.Resources.RangeText, DisplayOrder = order };
                limitField.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(limitField);
                fields.Add(order, limitField);
                ++order;
                order = AddAttribute(constraint, limitField, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.RANGE_ENABLED, order);
                order = AddAttribute(constraint, limitField, Properties.Resources.RangePropertyText, ConstraintWrapper.SequenceAttributes.RANGE_RANGE, order);
                order = AddAttribute(constraint, limitField, torqueForceLimitText, ConstraintWrapper.SequenceAttributes.RANGE_FORCE, order);

                order = AddAttribute(constraint, limitField, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY, order);
                order = AddAttribute(constraint, limitField, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_DAMPING, order);
            }
            else  if (constraint.CType == ConstraintWrapper.ConstraintType.CYLINDRICAL) //does only work with universal constraints!
            {
                // Cylindrical constraints get separate linear and angular groups for motor, spring
                // and range: six groups of five attributes each, with force labels on linear
                // groups and torque labels on angular ones. Starting at 0 this uses 0 to 38 and
                // returns 39.
                var motorField1 = new Field(seqObj, TheGantt, m_parent, Field.FieldType.MOTOR_LINEAR) { Name = Properties.Resources.LinearPropertyText + " " + Properties.Resources.MotorText, DisplayOrder = order };
                motorField1.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(motorField1);
                fields.Add(order, motorField1);
                ++order;
                order = AddAttribute(constraint, motorField1, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED_LINEAR, order);
                order = AddAttribute(constraint, motorField1, Properties.Resources.SimulationSpeedPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY_LINEAR, order);
                order = AddAttribute(constraint, motorField1, Properties.Resources.ForceLimitPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_LINEAR, order);

                order = AddAttribute(constraint, motorField1, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY_LINEAR, order);
                order = AddAttribute(constraint, motorField1, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING_LINEAR, order);

                var motorField2 = new Field(seqObj, TheGantt, m_parent, Field.FieldType.MOTOR_ANGULAR) { Name = Properties.Resources.AngularPropertyText + " " + Properties.Resources.MotorText, DisplayOrder = order };
                motorField2.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(motorField2);
                fields.Add(order, motorField2);
                ++order;
                order = AddAttribute(constraint, motorField2, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED_ANGULAR, order);
                order = AddAttribute(constraint, motorField2, Properties.Resources.SimulationSpeedPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY_ANGULAR, order);
                order = AddAttribute(constraint, motorField2, Properties.Resources.TorqueLimitPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_ANGULAR, order);

                order = AddAttribute(constraint, motorField2, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY_ANGULAR, order);
                order = AddAttribute(constraint, motorField2, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING_ANGULAR, order);

                var lockField1 = new Field(seqObj, TheGantt, m_parent, Field.FieldType.LOCK_LINEAR) { Name = Properties.Resources.LinearPropertyText + " " + Properties.Resources.SpringText, DisplayOrder = order };
                lockField1.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(lockField1);
                fields.Add(order, lockField1);
                ++order;
                order = AddAttribute(constraint, lockField1, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.LOCK_ENABLED_LINEAR, order);
                order = AddAttribute(constraint, lockField1, Properties.Resources.PositionPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_POSITION_LINEAR, order);
                order = AddAttribute(constraint, lockField1, Properties.Resources.ForceLimitPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_FORCE_LINEAR, order);

                order = AddAttribute(constraint, lockField1, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY_LINEAR, order);
                order = AddAttribute(constraint, lockField1, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_DAMPING_LINEAR, order);

                var lockField2 = new Field(seqObj, TheGantt, m_parent, Field.FieldType.LOCK_ANGULAR) { Name = Properties.Resources.AngularPropertyText + " " + Properties.Resources.SpringText, DisplayOrder = order };
                lockField2.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(lockField2);
                fields.Add(order, lockField2);
                ++order;
                order = AddAttribute(constraint, lockField2, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.LOCK_ENABLED_ANGULAR, order);
                order = AddAttribute(constraint, lockField2, Properties.Resources.PositionPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_POSITION_ANGULAR, order);
                order = AddAttribute(constraint, lockField2, Properties.Resources.TorqueLimitPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_FORCE_ANGULAR, order);

                order = AddAttribute(constraint, lockField2, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY_ANGULAR, order);
                order = AddAttribute(constraint, lockField2, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.LOCK_DAMPING_ANGULAR, order);

                var limitField1 = new Field(seqObj, TheGantt, m_parent, Field.FieldType.RANGE_LINEAR) { Name = Properties.Resources.LinearPropertyText + " " + Properties.Resources.RangeText, DisplayOrder = order };
                limitField1.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(limitField1);
                fields.Add(order, limitField1);
                ++order;
                order = AddAttribute(constraint, limitField1, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.RANGE_ENABLED_LINEAR, order);
                order = AddAttribute(constraint, limitField1, Properties.Resources.RangePropertyText, ConstraintWrapper.SequenceAttributes.RANGE_RANGE_LINEAR, order);
                order = AddAttribute(constraint, limitField1, Properties.Resources.ForceLimitPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_FORCE_LINEAR, order);

                order = AddAttribute(constraint, limitField1, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY_LINEAR, order);
                order = AddAttribute(constraint, limitField1, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_DAMPING_LINEAR, order);

                var limitField2 = new Field(seqObj, TheGantt, m_parent, Field.FieldType.RANGE_ANGULAR) { Name = Properties.Resources.AngularPropertyText + " " + Properties.Resources.RangeText, DisplayOrder = order };
                limitField2.PropertyChanged += PropertyChanged;
                seqObj.Fields.Add(limitField2);
                fields.Add(order, limitField2);
                ++order;
                order = AddAttribute(constraint, limitField2, Properties.Resources.EnablePropertyText, ConstraintWrapper.SequenceAttributes.RANGE_ENABLED_ANGULAR, order);
                order = AddAttribute(constraint, limitField2, Properties.Resources.RangePropertyText, ConstraintWrapper.SequenceAttributes.RANGE_RANGE_ANGULAR, order);
                order = AddAttribute(constraint, limitField2, Properties.Resources.TorqueLimitPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_FORCE_ANGULAR, order);

                order = AddAttribute(constraint, limitField2, Properties.Resources.ElasticityPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY_ANGULAR, order);
                order = AddAttribute(constraint, limitField2, Properties.Resources.DampingPropertyText, ConstraintWrapper.SequenceAttributes.RANGE_DAMPING_ANGULAR, order);
            }
            return order;
        }

        /// <summary>
        /// A conveyor belt row has one General group holding a single speed attribute. Starting at
        /// n it uses n to n+2 and returns n+3. Unlike AddConstraint, validity is not checked here.
        /// </summary>
        int AddConveyorBelt(ConveyorBeltWrapper conveyorBelt, int order)
        {
            SequenceObject seqObj = new SequenceObject(TheGantt, conveyorBelt.Subject, m_parent);
            seqObj.Name = conveyorBelt.Name;
            seqObj.DisplayOrder = order;
            sequenceObjects.Add(order, seqObj);
            ++order;
            seqObj.PropertyChanged += PropertyChanged;

            var settingsField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.GENERAL) { Name = Properties.Resources.GeneralText, DisplayOrder = order };
            seqObj.Fields.Add(settingsField);
            fields.Add(order, settingsField);
            ++order;
            settingsField.PropertyChanged += PropertyChanged;
            order = AddAttribute(conveyorBelt, settingsField, Properties.Resources.SpeedText, ConveyorBeltWrapper.SequenceAttributes.GENERAL_SPEED, order);
            return order;
        }

        /// <summary>
        /// An emitter row has a General group with an enable attribute and a Rate group with a mass
        /// flow attribute. Starting at n it uses n to n+4 and returns n+5.
        /// </summary>
        int AddEmitter(EmitterWrapper emitter, int order)
        {
            SequenceObject seqObj = new SequenceObject(TheGantt, emitter.Subject, m_parent);
            seqObj.Name = emitter.Name;
            seqObj.DisplayOrder = order;
            sequenceObjects.Add(order, seqObj);
            ++order;
            seqObj.PropertyChanged += PropertyChanged;

            var enableField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.GENERAL) { Name = Properties.Resources.GeneralText, DisplayOrder = order };
            seqObj.Fields.Add(enableField);
            fields.Add(order, enableField);
            ++order;
            enableField.PropertyChanged += PropertyChanged;
            order = AddAttribute(emitter, enableField, Properties.Resources.EnablePropertyText, EmitterWrapper.SequenceAttributes.GENERAL_ENABLED, order);

            // The Rate group and its Mass Flow attribute use literal names instead of resource
            // strings.
            var massFlowField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.RATE) { Name = "Rate", DisplayOrder = order };
            seqObj.Fields.Add(massFlowField);
            fields.Add(order, massFlowField);
            ++order;
            massFlowField.PropertyChanged += PropertyChanged;
            order = AddAttribute(emitter, massFlowField, "Mass Flow", EmitterWrapper.SequenceAttributes.RATE_MASSFLOW, order);
            return order;
        }

        /// <summary>
        /// A sensor row has only a General group with an enable attribute. Starting at n it uses n
        /// to n+2 and returns n+3.
        /// </summary>
        int AddSensor(SensorWrapper sensor, int order)
        {
            SequenceObject seqObj = new SequenceObject(TheGantt, sensor.Subject, m_parent);
            seqObj.Name = sensor.Name;
            seqObj.DisplayOrder = order;
            sequenceObjects.Add(order, seqObj);
            ++order;
            seqObj.PropertyChanged += PropertyChanged;

            var enableField = new Field(seqObj, TheGantt, m_parent, Field.FieldType.GENERAL) { Name = Properties.Resources.GeneralText, DisplayOrder = order };
            seqObj.Fields.Add(enableField);
            fields.Add(order, enableField);
            ++order;
            enableField.PropertyChanged += PropertyChanged;
            order = AddAttribute(sensor, enableField, Properties.Resources.EnablePropertyText, SensorWrapper.SequenceAttributes.GENERAL_ENABLED, order);
            return order;
        }

        /// <summary>
        /// Marks exactly the sequence objects whose custom object equals selectedConstraint and
        /// deselects the rest. A row that becomes selected raises PropertyChanged, which pushes the
        /// object back to the window through SelectConstraint while selection pushing is allowed.
        /// </summary>
        public void SetSelection(ICustomObject selectedConstraint)
        {
            foreach (var seqObj in sequenceObjects.Values)
            {
                seqObj.IsSelected = seqObj.CustomObject == selectedConstraint;
            }
        }

        /// <summary>
        /// Pushes a newly selected row's owning custom object to the SpaceClaim selection. A field
        /// walks to its parent sequence object; an attribute walks through its field to the
        /// sequence object. Operations are not subscribed to this handler, and deselection changes
        /// are ignored.
        /// </summary>
        void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && m_allowSelectionModification)
            {
                var seqObj = sender as SequenceObject;
                if (seqObj != null && seqObj.IsSelected)
                {
                    this.SelectConstraint(seqObj.CustomObject);
                    return;
                }
                var field = sender as Field;
                if (field != null && field.IsSelected)
                {
                    this.SelectConstraint(field.Parent.CustomObject);
                    return;
                }
                var attribute = sender as FieldAttribute;
                if (attribute != null && attribute.IsSelected)
                {
                    this.SelectConstraint(attribute.Parent.Parent.CustomObject);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces the active window's selection with the single given object. Detaching
        /// Window_WindowSelectionChanged around the write keeps the resulting event from
        /// re-entering SetSelection.
        /// </summary>
        void SelectConstraint(SpaceClaim.Api.V251.ICustomObject constraint)
        {
            var ic = SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext;
            List<SpaceClaim.Api.V251.IDocObject> selection = new List<SpaceClaim.Api.V251.IDocObject>();
            selection.Add(constraint);
            //DO NOT call SetAndFireEvent here, the frame selection changed event will redisplay the
            //the gantt chart as a selection is rendered empty prior to the frame selected event firing
            //this can also cause a stack overflow scenario
            SpaceClaim.Api.V251.Window.WindowSelectionChanged -= Window_WindowSelectionChanged;
            ic.Selection = selection;
            SpaceClaim.Api.V251.Window.WindowSelectionChanged += Window_WindowSelectionChanged;
        }

        /// <summary>
        /// The four CreateOperations overloads differ only in the wrapper queried. Each stored
        /// operation becomes a zero-length marker, with Start equal to End at FixedTime plus its
        /// time in seconds, so one stored at 2.5 s sits 2.5 s after the origin. It keeps its stored
        /// index for later removal, and is added to the attribute, to the flat operationsMap and to
        /// the returned list.
        /// </summary>
        private List<Operation> CreateOperations(ConstraintWrapper constraint, FieldAttribute attribute)
        {
            List<Operation> ops = new List<Operation>();
            var ctrOps = constraint.GetOperations(attribute.AttributeID);
            foreach (var ctrOp in ctrOps)
            {
                Operation op = new Operation(attribute, TheGantt, m_parent, ctrOp.Index, FixedTime);
                op.Start = FixedTime.AddSeconds(ctrOp.Time);
                op.End = FixedTime.AddSeconds(ctrOp.Time);
                attribute.Operations.Add(op);
                operationsMap.Add(op);
                ops.Add(op);
            }
            return ops;
        }

        private List<Operation> CreateOperations(ConveyorBeltWrapper conveyorBeltWrapper, FieldAttribute attribute)
        {
            List<Operation> ops = new List<Operation>();
            var ctrOps = conveyorBeltWrapper.GetOperations(attribute.AttributeID);
            foreach (var ctrOp in ctrOps)
            {
                Operation op = new Operation(attribute, TheGantt, m_parent, ctrOp.Index, FixedTime);
                op.Start = FixedTime.AddSeconds(ctrOp.Time);
                op.End = FixedTime.AddSeconds(ctrOp.Time);
                attribute.Operations.Add(op);
                operationsMap.Add(op);
                ops.Add(op);
            }
            return ops;
        }

        private List<Operation> CreateOperations(EmitterWrapper emitter, FieldAttribute attribute)
        {
            List<Operation> ops = new List<Operation>();
            var ctrOps = emitter.GetOperations(attribute.AttributeID);
            foreach (var ctrOp in ctrOps)
            {
                Operation op = new Operation(attribute, TheGantt, m_parent, ctrOp.Index, FixedTime);
                op.Start = FixedTime.AddSeconds(ctrOp.Time);
                op.End = FixedTime.AddSeconds(ctrOp.Time);
                attribute.Operations.Add(op);
                operationsMap.Add(op);
                ops.Add(op);
            }
            return ops;
        }

        private List<Operation> CreateOperations(SensorWrapper sensor, FieldAttribute attribute)
        {
            List<Operation> ops = new List<Operation>();
            var ctrOps = sensor.GetOperations(attribute.AttributeID);
            foreach (var ctrOp in ctrOps)
            {
                Operation op = new Operation(attribute, TheGantt, m_parent, ctrOp.Index, FixedTime);
                op.Start = FixedTime.AddSeconds(ctrOp.Time);
                op.End = FixedTime.AddSeconds(ctrOp.Time);
                attribute.Operations.Add(op);
                operationsMap.Add(op);
                ops.Add(op);
            }
            return ops;
        }


        /// <summary>
        /// Double-clicking an attribute row adds an operation at the clicked time and opens it for
        /// editing. Nothing happens while any item is listening for input or interaction is
        /// disabled, and clicks on sequence object or field rows are ignored.
        /// </summary>
        void TheGantt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsAnyComponentListening() || !m_parent.InteractionEnabled)
            {
                return;
            }
            Point wpfPoint = e.GetPosition(TheGantt);
            System.Drawing.Point formsPoint = new System.Drawing.Point(Convert.ToInt32(wpfPoint.X), Convert.ToInt32(wpfPoint.Y));
            FieldAttribute relevantAttribute;
            // Rows are matched by DisplayOrder. -1, returned for points below the last row, is
            // never a key because the counter starts at 0.
            int row = RowFromPoint(wpfPoint);
            if (fieldAttributes.ContainsKey(row))
            {
                relevantAttribute = fieldAttributes[row];
            }
            else
            {
                relevantAttribute = null;
            }
            if(relevantAttribute != null)
            {
                // The add runs as one SpaceClaim task. The time is the clicked x plus the
                // horizontal scroll, converted to a date and measured in seconds from FixedTime,
                // so the operation lands at the point under the cursor in content coordinates.
                SpaceClaimUtils.ExecuteTask(Properties.Resources.AddNewOperationToSequenceEditorText, () =>
                {
                    var ct = relevantAttribute.Parent.Parent.CustomObject;
                    var dos = StructureUtils.LoadDynamicsObjects(ct.Document);
                    var constraint = ConstraintWrapper.GetWrapper(ct.Master);
                    var cb = ConveyorBeltWrapper.GetWrapper(ct.Master);
                    var emitter = EmitterWrapper.TryGetWrapper(ct.Master);
                    var sensor = SensorWrapper.TryGetWrapper(ct.Master);
                    // This chain handles constraints and conveyor belts and is followed by one
                    // rebuild; the chain after it handles emitters and sensors and is followed by
                    // another rebuild. The two chains are independent, so a master matching both a
                    // belt and an emitter would add to both.
                    if (constraint != null)
                    {
                        var idx = constraint.AddOperation(dos, relevantAttribute.AttributeID, (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                        var edit = OperationEdit.Create(constraint.Subject, idx);
                        // Opens the edit form for the operation at the index AddOperation
                        // returned.
                        ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(edit);
                    }
                    else if (cb != null)
                    {
                        var idx = cb.AddOperation(dos, relevantAttribute.AttributeID, (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                        var edit = OperationEdit.Create(cb.Subject, idx);
                        ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(edit);
                    }
                    // Rebuilds through the editor's static accessor rather than this instance
                    // directly, using the same DynamicsObjects the new operation was written to.
                    SequenceEditor.GetSequenceEditor().SetFromData(SimulationController.ActiveSimulationOrNull, dos);

                    if (emitter != null)
                    {
                        var idx = emitter.AddOperation(dos, relevantAttribute.AttributeID, (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                        var edit = OperationEdit.Create(emitter.Subject, idx);
                        ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(edit);
                    }
                    else if (sensor != null)
                    {
                        var idx = sensor.AddOperation(dos, relevantAttribute.AttributeID, (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                        var edit = OperationEdit.Create(sensor.Subject, idx);
                        ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(edit);
                    }
                    SequenceEditor.GetSequenceEditor().SetFromData(SimulationController.ActiveSimulationOrNull, dos);
                }, false);
            }
        }

        /// <summary>
        /// Returns true as soon as any operation, field or sequence object reports it is listening.
        /// Field attributes are not checked.
        /// </summary>
        private bool IsAnyComponentListening()
        {
            foreach (var op in operationsMap)
            {
                if (op.IsListening)
                {
                    return true;
                }
            }
            foreach (var field in fields.Values)
            {
                if (field.IsListening)
                {
                    return true;
                }
            }
            foreach (var seqObj in sequenceObjects.Values)
            {
                if (seqObj.IsListening)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Notifies every operation, field and sequence object in that order. Each loop runs over a
        /// copy, so a callee that changes these collections does not break the enumeration.
        /// </summary>
        public void OnLostFocus(object sender, EventArgs e)
        {
            var operationsToReact = new List<Operation>(this.operationsMap);
            foreach (var op in operationsToReact)
            {
                    op.OnLostFocus(sender, e);
            }
            var fieldsToReact = new List<Field>(this.fields.Values);
            foreach (var field in fieldsToReact)
            {
                field.OnLostFocus(sender, e);
            }
            var sequenceObjectsToReact = new List<SequenceObject>(this.sequenceObjects.Values);
            foreach (var seqObj in sequenceObjectsToReact)
            {
                    seqObj.OnLostFocus(sender, e);
            }
        }

        /// <summary>
        /// Passes a mouse-up to every item while interaction is enabled, iterating copies as in
        /// OnLostFocus. If no item handled it, a right click or a left double click opens a context
        /// menu for the row under the cursor.
        /// </summary>
        void TheGantt_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_parent.InteractionEnabled)
            {
                var operationsToReact = new List<Operation>(this.operationsMap);
                foreach (var op in operationsToReact)
                {
                    op.MouseUp(sender, e);
                }
                var fieldsToReact = new List<Field>(this.fields.Values);
                foreach (var field in fieldsToReact)
                {
                    field.MouseUp(sender, e);
                }
                var sequenceObjectsToReact = new List<SequenceObject>(this.sequenceObjects.Values);
                foreach (var seqObj in sequenceObjectsToReact)
                {
                    seqObj.MouseUp(sender, e);
                }
                // An item that took the click, for example by finishing a drag, sets Handled, and
                // then no context menu is opened.
                if (!e.Handled)
                {
                    if (e.ChangedButton == MouseButton.Right || (e.ChangedButton == MouseButton.Left && e.ClickCount == 2))
                    {
                        var wpfPoint = e.GetPosition(TheGantt);
                        System.Drawing.Point formsPoint = new System.Drawing.Point(Convert.ToInt32(wpfPoint.X), Convert.ToInt32(wpfPoint.Y));
                        int row = RowFromPoint(wpfPoint);
                        // Keys are unique across the three dictionaries, so at most one of these
                        // lookups matches. The menu gets the row item and the clicked time in
                        // seconds from FixedTime.
                        if (fieldAttributes.ContainsKey(row))
                        {
                            this.m_parent.OpenContextMenu(formsPoint, fieldAttributes[row], (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                            return;
                        }
                        if (sequenceObjects.ContainsKey(row))
                        {
                            this.m_parent.OpenContextMenu(formsPoint, sequenceObjects[row], (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                            return;
                        }
                        if (fields.ContainsKey(row))
                        {
                            this.m_parent.OpenContextMenu(formsPoint, fields[row], (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                            return;
                        }
                        // no constraint found with the right unwrapped mouse point
                        m_parent.OpenContextMenuNoItem(formsPoint, (Timeline.OffsetToDate(wpfPoint.X + TheGantt.ScrollViewer.HorizontalOffset, TheGantt) - FixedTime).TotalSeconds);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a point in chart coordinates into the DisplayOrder of the row under it, walking
        /// rows top to bottom as displayed. A 16 pixel header is followed by rows of 18 pixels, and
        /// children count only when their parent's IsChildrenVisible is set. At y 40 with no
        /// scroll, the first sequence object ends at 34, so an expanded first field, ending at 52,
        /// is returned. Returns -1 below the last row.
        /// </summary>
        private int RowFromPoint(Point p)
        {
            // Adds the vertical scroll so the point is measured against the full content rather
            // than the visible part.
            double offset = p.Y + TheGantt.ScrollViewer.ContentVerticalOffset;
            double current = 16; // 16 => header
            foreach (var seqObj in sequenceObjects.Values.OrderBy(t => t.DisplayOrder))
            {
                current += 18;
                if (current > offset)
                {
                    return seqObj.DisplayOrder;
                }
                if (seqObj.IsChildrenVisible)
                {
                    foreach (var field in seqObj.Fields.OrderBy(t => t.DisplayOrder))
                    {
                        current += 18;
                        if (current > offset)
                        {
                            return field.DisplayOrder;
                        }

                        if (field.IsChildrenVisible)
                        {
                            foreach (var attribute in field.FieldAttributes.OrderBy(t => t.DisplayOrder))
                            {
                                current += 18;
                                if (current > offset)
                                {
                                    return attribute.DisplayOrder;
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Passes mouse moves to every item, operations first, over the live collections rather
        /// than copies.
        /// </summary>
        void TheGantt_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            foreach (var op in operationsMap)
            {
                op.MouseMove(sender, e);
            }
            foreach (var field in fields.Values)
            {
                field.MouseMove(sender, e);
            }
            foreach (var seqObj in sequenceObjects.Values)
            {
                seqObj.MouseMove(sender, e);
            }
        }

        void TheGantt_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Finds the first ScrollViewer inside the tree and inside the chart after forcing their
        /// templates, and links them so both scroll together. If either is missing, no syncer is
        /// created.
        /// </summary>
        private void SyncScrollViewers()
        {
            ContentTree.ApplyTemplate();
            TheGantt.ApplyTemplate();

            ScrollViewer sv1 = WpfUtility.FindVisualChild<ScrollViewer>(ContentTree);
            ScrollViewer sv2 = WpfUtility.FindVisualChild<ScrollViewer>(TheGantt);
            if (sv1 != null && sv2 != null)
            {
                syncher = new ScrollViewerSyncer(sv1, sv2);
            }
        }

        /// <summary>
        /// Shared time origin for all instances, taken once when the type is first initialized.
        /// Operation times, the visible range and clicked positions are all seconds measured from
        /// this value, so only differences from it carry meaning.
        /// </summary>
        static DateTime FixedTime = DateTime.Now;

        /// <summary>
        /// Modifier state set by TheGantt_KeyDown and cleared by TheGantt_KeyUp; it is used to
        /// build the key chord passed to Command.GetCommand.
        /// </summary>
        private bool m_ctrlHeld, m_altHeld, m_shiftHeld;
        /// <summary>
        /// While false, PropertyChanged does not copy row selection to the SpaceClaim window;
        /// SetFromData turns it off while binding the items.
        /// </summary>
        private bool m_allowSelectionModification;
        /// <summary>
        /// True only around the UpdateLayout call in SetFromData, telling
        /// ScrollViewer_ScrollChanged to restore m_hOffset and m_vOffset.
        /// </summary>
        private bool m_refreshing;
        private double m_hOffset;
        private double m_vOffset;

        /// <summary>
        /// Fields, sequence objects and field attributes are keyed by DisplayOrder, which is also
        /// what RowFromPoint returns. Operations have no row of their own and sit in a plain list.
        /// </summary>
        private Dictionary<int, SelsaTo.TimelineControlImp.Field> fields = new Dictionary<int, SelsaTo.TimelineControlImp.Field>();
        private Dictionary<int, SequenceObject> sequenceObjects = new Dictionary<int, SequenceObject>();
        private List<SelsaTo.TimelineControlImp.Operation> operationsMap = new List<Operation>();
        private Dictionary<int, FieldAttribute> fieldAttributes = new Dictionary<int, FieldAttribute>();

        /// <summary>
        /// The owning editor, used for the interaction-enabled check and for opening context menus.
        /// </summary>
        SequenceEditor m_parent;

        /// <summary>
        /// Saves the slider's zoom into the simulation data after a drag. The write is appended as
        /// a task, and the lambda reads Slid.Value when that task runs, not when it is queued.
        /// Nothing is saved without an active simulation or when the loaded data has no SimWrapper.
        /// </summary>
        private void Slid_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SimulationController sc = SimulationController.ActiveSimulationOrNull;
            if (sc != null)
            {
                var dos = StructureUtils.LoadDynamicsObjects(sc.Document);
                WriteBlock.AppendTask(() =>
                {
                    if (dos.SimWrapper != null)
                    {
                        dos.SimWrapper.SequenceEditorZoom = Slid.Value;
                    }
                });
            }
        }
    }
}
