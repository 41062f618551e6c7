/*
 * Wraps one keyframe operation of a field attribute for a WPF timeline. It exposes the keyframe's
 * time, label, value text and selection state through property-change notifications, and turns
 * mouse input into selection, a context menu, a double-click edit command or a drag that moves the
 * keyframe. A press starts a 400 ms drag timer. If that timer fires, or the pointer moves more
 * than 30 units before release, the press becomes a drag; otherwise the release counts as a click.
 * Moved times are written back, as seconds after the fixed time zero, through the first wrapper
 * found on the owning object's master, and then the owning SequenceEditor is told that the time
 * changed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using Timer = System.Windows.Forms.Timer;
using SelsaTo.Properties;


namespace SelsaTo.TimelineControlImp
{
    /// <summary>
    /// Represents a FieldOperation in an ObservableCollection
    /// That exposes the data needed by a TimelineControl
    /// </summary>
    public class Operation : INotifyPropertyChanged, IClickableTimelineItem
    {
        #region Fields

        /// <summary>
        /// The chain parent.Parent.Parent.CustomObject is how this class reaches the document (for
        /// units) and the master (for the wrappers).
        /// </summary>
        FieldAttribute parent;
        bool m_isHovering;
        private bool m_dragging;
        private bool m_clicking;
        /// <summary>
        /// Set after a left click that selects this item, and cleared after 500 ms, so a second
        /// left release inside that window counts as a double click.
        /// </summary>
        private bool m_doubleClick;
        private Org.Dna.Aurora.UIFramework.Wpf.Timeline.TimelineControl m_timeline;
        /// <summary>
        /// Horizontal distance from the press point to the keyframe's own offset, so dragging keeps
        /// that gap instead of jumping the keyframe under the cursor.
        /// </summary>
        private double m_offsetDelta;
        private SequenceEditor m_owner;
        private int m_index;
        /// <summary>
        /// Date that stands for time zero; every time in seconds here is Start minus this.
        /// </summary>
        private DateTime m_fixedTime;
        private bool m_isSelected;
        /// <summary>
        /// Created on press and cleared when the press resolves, so a non-null value means a press
        /// is still pending or being dragged.
        /// </summary>
        private System.Windows.Forms.Timer m_dragTimer;
        private System.Windows.Forms.Timer m_recentClickTimer;
        private System.Windows.Point m_startPosition;
        private System.Windows.Point m_lastPosition;

        #endregion

        #region Constructors

        /// <summary>
        /// C-tor.
        /// </summary>
        /// <param name="parent">The field attribute wrapper.</param>
        /// <param name="timeline">The TimelineControl.</param>
        /// <param name="owner">The owning SequenceEditor.</param>
        /// <param name="index">The index of the operation.</param>
        /// <param name="fixedTime">The fixed time of the time zero.</param>
        public Operation(FieldAttribute parent, TimelineControl timeline, SequenceEditor owner, int index, DateTime fixedTime)
        {
            this.parent = parent;
            m_isHovering = false;
            m_timeline = timeline;
            m_owner = owner;
            m_index = index;
            m_fixedTime = fixedTime;
            m_dragTimer = null;
            m_doubleClick = false;
            }
        #endregion

        #region Properties

        /// <summary>
        /// The name of the operation attribute.
        /// </summary>
        public string Name
        {
            get { return parent.Name; }
        }

        /// <summary>
        /// The path of the image to be used as a timeline icon.
        /// </summary>
        public string ImagePath
        {
            get
            {
                _ = Resources.KeyframeImage;
                // Builds a pack URI from the executing assembly's name, so WPF loads the
                // Keyframe.png resource compiled into that assembly.
                return "pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/common/Keyframe" + ".png";
            }
        }

        /// <summary>
        /// The drive name.
        /// </summary>
        public string ParentName
        {
            get { return parent.Parent.Name; }
        }

        /// <summary>
        /// Start time of the operation.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// End time of the operation.
        /// </summary>
        public DateTime End { get; set; }

        public string TimeFromStart
        {
            get
            {
                // Without a document there is no unit system, so the time falls back to plain
                // seconds; for example, Start 2.5 s after zero gives "2.5".
                TimeMeasurementUnit timeUnit = null;
                if (parent.Parent.Parent.CustomObject.Document != null)
                {
                    timeUnit = new TimeMeasurementUnit(parent.Parent.Parent.CustomObject.Document.Units);
                }

                // Comes out negative if Start lies before the fixed time.
                TimeSpan timeSinceStart = Start - m_fixedTime;
                if (timeUnit == null)
                {
                    return timeSinceStart.TotalSeconds.ToString();
                }
                return timeUnit.Format(timeSinceStart.TotalSeconds);
            }
        }

        public string ValueString
        {
            get
            {
                // Checked in the order constraint, conveyor belt, sensor, emitter; the first
                // non-null wrapper formats the value, and an empty string results if none exist.
                ConstraintWrapper cWrapper = parent.Parent.Parent.CustomObject.Master.GetWrapper<ConstraintWrapper>();
                EmitterWrapper eWrapper = parent.Parent.Parent.CustomObject.Master.GetWrapper<EmitterWrapper>();
                SensorWrapper sWrapper = parent.Parent.Parent.CustomObject.Master.GetWrapper<SensorWrapper>();
                ConveyorBeltWrapper coWrapper = parent.Parent.Parent.CustomObject.Master.GetWrapper<ConveyorBeltWrapper>();

                if (cWrapper != null)
                {
                    ConstraintWrapper.Operation operation = cWrapper.GetOperation(m_index);
                    return cWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
                }
                else if (coWrapper != null)
                {
                    ConstraintWrapper.Operation operation = coWrapper.GetOperation(m_index);
                    return coWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
                }
                else if (sWrapper != null)
                {
                    ConstraintWrapper.Operation operation = sWrapper.GetOperation(m_index);
                    return sWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
                }
                else if (eWrapper != null)
                {
                    ConstraintWrapper.Operation operation = eWrapper.GetOperation(m_index);
                    return eWrapper.StringFromValue(operation.Value, operation.Attribute, operation.UseState);
                }
                return "";
            }
        }

        /// <summary>
        /// The DisplayOrder of the FieldAttribute.
        /// </summary>
        public int DisplayOrder
        {
            get { return parent.DisplayOrder; }
        }

        /// <summary>
        /// True if owned FieldAttribute is collapsed.
        /// </summary>
        public bool IsCollapsed
        {
            get { return parent.IsCollapsed; }
        }

        /// <summary>
        /// True if this operation is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            // Selecting asks the owner to unselect everything first, while deselecting leaves the
            // others alone; the change is announced even when the value is unchanged.
            set
            {
                if (value)
                {
                    m_owner.UnselectAll();
                }

                m_isSelected = value;
                OnPropertyChanged("IsSelected");
                
            }
        }

        /// <summary>
        /// True if the mouse is hovering over this item.
        /// </summary>
        public bool IsHovering
        {
            get { return m_isHovering; }
            set { m_isHovering = value; }
        }

        /// <summary>
        /// The parent FieldAttribute.
        /// </summary>
        public FieldAttribute Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// The index of the operation.
        /// </summary>
        public int Index
        {
            get { return m_index; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// String representation of this object.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return string.Format("{0} {1}", GetType().Name, Name);
        }
        #endregion

        /// <summary>
        /// IsCollapsed is read from the parent, so the owner calls this to raise the change for
        /// bindings on this item.
        /// </summary>
        internal void NotifyIsCollapsed()
        {
            OnPropertyChanged("IsCollapsed");
        }

        
        #region Editing

        /// <summary>
        /// Does nothing while the owner has interaction disabled; the check on the timer keeps a
        /// second press from creating a second timer while one is pending.
        /// </summary>
        public void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_owner.InteractionEnabled)
                return;

            if (m_dragTimer == null)
            {
                m_dragTimer = new System.Windows.Forms.Timer();
                m_dragTimer.Interval = 400;
                m_dragTimer.Tick += new EventHandler(m_dragTimer_Tick);
                m_dragTimer.Start();
                e.Handled = true;
            }

            // A press that is not already a drag becomes a click candidate, and both positions are
            // recorded for the timer tick and the move threshold.
            if (!m_dragging)
            {
                m_clicking = true;
                m_startPosition = e.GetPosition(m_timeline);
                m_lastPosition = m_startPosition;

                e.Handled = true;
            }
        }

        /// <summary>
        /// Holding the press for 400 ms starts a drag. For example, with the keyframe at offset 120
        /// and the press at 100, the delta is 20; if the pointer had reached 110, Start moves to
        /// offset 130. This position is unsnapped and raises no notification, and stopping the
        /// timer makes it fire once.
        /// </summary>
        private void m_dragTimer_Tick(object sender, EventArgs e)
        {
            m_dragging = true;
            var startDate = m_startPosition.X;
            var deltaDate = Timeline.DateToOffset(Start, m_timeline);
            m_offsetDelta = deltaDate - startDate;

            Start = End = Timeline.OffsetToDate(m_lastPosition.X + m_offsetDelta, m_timeline);

            m_clicking = false;

            m_dragTimer.Stop();
        }

        /// <summary>
        /// Commits the current Start as an undoable task through UpdateTime(true), then resets the
        /// press state and drops the drag timer.
        /// </summary>
        private void StopDrag()
        {
            UpdateTime(true);
            
            m_dragging = false;
            m_clicking = false;


            if (m_dragTimer != null)
            {
                m_dragTimer.Stop();
            }
            m_dragTimer = null;
        }

        public void MouseUp(object sender, MouseButtonEventArgs e)
        {
            // apply the changes.

            if (m_dragging)
            {
                // Final position is snapped by the owner using the same offset delta as during
                // moves, then committed by StopDrag.
                End = Start = m_owner.SnapToDate(e.GetPosition(m_timeline).X + m_offsetDelta, this);
                StopDrag();
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Right && m_clicking)
            {
                m_dragging = false;
                m_clicking = false;
                Point p = e.GetPosition(m_timeline);

                System.Drawing.Point pos = new System.Drawing.Point(Convert.ToInt32(p.X), Convert.ToInt32(p.Y));
                // The seconds passed to the menu are the pointer's time at the click, not the
                // keyframe's own time.
                m_owner.OpenContextMenu(pos, this, (Timeline.OffsetToDate(p.X, m_timeline) - m_fixedTime).TotalSeconds);
                m_dragTimer.Stop();
                m_dragTimer = null;
                e.Handled = true;

            }
            else if (e.ChangedButton == MouseButton.Left && m_clicking)
            {
                // A second left release on an already selected item inside the 500 ms window is a
                // double click: it makes this the owner's selected operation and runs the edit
                // command at the pointer's time in seconds.
                if (IsSelected && m_doubleClick)
                {
                    m_recentClickTimer.Stop();
                    m_doubleClick = false;
                    m_dragging = false;
                    m_clicking = false;
                    if (m_dragTimer != null)
                    {
                        m_dragTimer.Stop();
                    }
                    m_dragTimer = null;

                    m_owner.SelectedOperation = this;
                    Point p = e.GetPosition(m_timeline);

                    ModificationManager.EditCurrentOperationCapsule.CurrentTime = (Timeline.OffsetToDate(p.X, m_timeline) - m_fixedTime).TotalSeconds;
                    ModificationManager.EditCurrentOperationCapsule.ExternalUpdate();
                    ModificationManager.EditCurrentOperationCapsule.Command.Execute();
                    
                }
                else
                {
                    // A single left click selects this item and opens a fresh 500 ms double-click
                    // window with a new timer.
                    IsSelected = true;
                    m_dragging = false;
                    m_clicking = false;

                    m_recentClickTimer = new Timer();
                    m_recentClickTimer.Interval = 500;
                    m_recentClickTimer.Tick += new EventHandler(m_recentClickTimer_Tick);
                    m_doubleClick = true;

                    m_recentClickTimer.Start();
                    
                    m_dragTimer.Stop();
                    m_dragTimer = null;
                }
                

                e.Handled = true;
            }
            else if (m_clicking)
            {
                // Any other button: the pending drag timer is dropped so the press cannot become a
                // drag later.
                m_clicking = false;
                m_dragTimer.Stop();
                m_dragTimer = null;
            }


        }
        /// <summary>
        /// A drag cut short by losing focus is committed at its current Start rather than thrown
        /// away.
        /// </summary>
        public void OnLostFocus(object sender, EventArgs e)
        {
            if (m_dragging)
            {
                StopDrag();
            }
        }

        /// <summary>
        /// True while a press is still undecided or a drag is under way.
        /// </summary>
        public bool IsListening { get { return m_clicking || m_dragging; } }
        /// <summary>
        /// Closes the double-click window, so a later click counts as a new single click.
        /// </summary>
        private void m_recentClickTimer_Tick(object sender, EventArgs e)
        {
            m_doubleClick = false;
            m_recentClickTimer.Stop();
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            // Squared distance is compared with 900, which is 30 squared. A move of (20, 25) gives
            // 400 + 625 = 1025, which exceeds 900, so the press becomes a drag at once without
            // waiting for the timer.
            if (m_clicking && (e.GetPosition(m_timeline) - m_startPosition).LengthSquared > 30 * 30)
            {
                m_dragTimer.Stop();
                m_dragging = true;
                var startDate = m_startPosition.X;
                var deltaDate = Timeline.DateToOffset(Start, m_timeline);
                m_offsetDelta = deltaDate - startDate;
                m_clicking = false;
                e.Handled = true;
            }

            if (m_clicking)
            {
                // Tracked only while undecided, so the timer tick can place the keyframe where the
                // pointer went.
                m_lastPosition = e.GetPosition(m_timeline);
            }

            // While dragging, each move snaps and announces Start and End; nothing is written to
            // the model until release or loss of focus.
            if (m_dragging)
            {
                End = Start = m_owner.SnapToDate(e.GetPosition(m_timeline).X + m_offsetDelta, this);
                OnPropertyChanged("Start");
                OnPropertyChanged("End");
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the keyframe by delta in timeline offset units, clamped between offset 0 and the
        /// offset of MaximumDate. For example, from offset 50 a delta of −80 becomes −50 and lands
        /// at 0. Nothing happens when the timeline has no maximum date.
        /// </summary>
        public void MoveWithDelta(double delta, bool updateTime)
        {
            double date = Timeline.DateToOffset(Start, m_timeline);
            var maxDate = m_timeline.MaximumDate;
            if (maxDate != null)
            {
                var maxPos = Timeline.DateToOffset(maxDate.Value, m_timeline);
                if (date + delta < 0)
                {
                    delta = -date;
                }
                else if (date + delta > maxPos)
                {
                    delta = maxPos - date;
                }

                Start = End = Timeline.OffsetToDate(date + delta, m_timeline);
                if (updateTime)
                {
                    // Writes directly, without a task, when the caller asks for an update.
                    UpdateTime(false);
                }
                OnPropertyChanged("Start");
                OnPropertyChanged("End");
            }
        }

        /// <summary>
        /// Writes Start minus the fixed time, in seconds, to the first wrapper found in the order
        /// constraint, conveyor belt, sensor, emitter. With doWriteblock true, the write runs
        /// inside ExecuteTask labelled with the moved-operation text; otherwise it is called
        /// directly. The owner's TimeChanged runs in every case, even when no wrapper exists.
        /// </summary>
        public void UpdateTime(bool doWriteblock)
        {
            ConveyorBeltWrapper coWrapper = Parent.Parent.Parent.CustomObject.Master.TryGetWrapper<ConveyorBeltWrapper>();
            ConstraintWrapper wrapper = Parent.Parent.Parent.CustomObject.Master.GetWrapper<ConstraintWrapper>();
            EmitterWrapper eWrapper = Parent.Parent.Parent.CustomObject.Master.TryGetWrapper<EmitterWrapper>();
            SensorWrapper sWrapper = Parent.Parent.Parent.CustomObject.Master.TryGetWrapper<SensorWrapper>();

            // Loaded once and captured by whichever write runs, including the deferred task
            // lambdas.
            var dos = StructureUtils.LoadDynamicsObjects(Parent.Parent.Parent.CustomObject.Document);

            if (wrapper != null)
            {
                if (doWriteblock)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.MovedOperationText, new Task(() => { wrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds); }));
                }
                else
                {
                    wrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds);
                }
                    
            }
            else if (coWrapper != null)
            {
                if (doWriteblock)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.MovedOperationText, new Task(() => { coWrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds); }));
                }
                else
                {
                    coWrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds);
                }
            }
            else if (sWrapper != null)
            {
                if (doWriteblock)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.MovedOperationText, new Task(() => { sWrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds); }));
                }
                else
                {
                    sWrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds);
                }
            }
            else if (eWrapper != null)
            {
                if (doWriteblock)
                {
                    SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.MovedOperationText, new Task(() => { eWrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds); }));
                }
                else
                {
                    eWrapper.SetOperationTime(dos, Index, (Start - m_fixedTime).TotalSeconds);
                }
            }
            m_owner.TimeChanged();
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parent's parent is notified with the same name only when this item has subscribers,
        /// so without any binding neither level hears the change.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
                parent.Parent.OnPropertyChanged(name);
            }
        }



        #endregion
    }
}
