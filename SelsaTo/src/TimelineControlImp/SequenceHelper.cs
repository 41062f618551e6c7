/*
 * Supplies the view-model rows of the sequence editor timeline, plus two converters between a
 * logarithmic double and a TimeSpan counted in seconds. A Field groups FieldAttribute rows under a
 * SequenceObject, and each row holds Operation items. Spans, moves and collapse notices flow from
 * a Field down to its rows' operations. A field's expanded state is read from, and persisted to,
 * the wrapper behind its object's Master, keyed by its field id. Changing that state queues the
 * write and rebuilds the owning SequenceEditor from reloaded dynamics objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using SelsaTo.Wrappers.V1;
using System.ComponentModel;
using SelsaTo;

namespace SelsaTo.TimelineControlImp
{
    /// <summary>
    /// Maps a double x to a span of e^x seconds: 0 gives 1 s, and about 4.094 gives 60 s.
    /// ConvertBack is the inverse, so a 60 s span gives back about 4.094.
    /// </summary>
    public class DoubleToTimeSpanFromMinutesConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Inputs above about 27.5 push e^x past the longest TimeSpan, and FromSeconds then
            // throws OverflowException.
            return TimeSpan.FromSeconds(Math.Exp((double)value));
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A zero span gives negative infinity and a negative span gives NaN, as Math.Log
            // returns for those inputs.
            return Math.Log(((TimeSpan)value).TotalSeconds);
        }
    }


    /// <summary>
    /// The same mapping with the directions swapped: Convert takes a TimeSpan to the natural log of
    /// its seconds, and ConvertBack exponentiates.
    /// </summary>
    public class TimeSpanToDoubleFromMinutesConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return Math.Log(((TimeSpan)value).TotalSeconds);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return TimeSpan.FromSeconds(Math.Exp((double)value));
        }
    }

    /// <summary>
    /// One collapsible group row under a SequenceObject. Its span covers all operations of all its
    /// FieldAttribute rows, and its expanded flag is also persisted on the object's wrapper.
    /// </summary>
    public class Field : BlockTimeLineItem
    {
        /// <summary>
        /// Ids compared with m_fieldID to pick which wrapper flag holds the expanded state and
        /// which icon is shown. Each value is distinct, so exactly one branch of each chain can
        /// match.
        /// </summary>
        public static class FieldType
        {
            public const int MOTOR = 1;
            public const int MOTOR_LINEAR = 5;
            public const int MOTOR_ANGULAR = 6;
            public const int LOCK = 2;
            public const int LOCK_LINEAR = 7;
            public const int LOCK_ANGULAR = 8;

            public const int RANGE = 3;
            public const int RANGE_LINEAR = 9;
            public const int RANGE_ANGULAR = 10;

            public const int GENERAL = 4;
            public const int RATE = 11;
        }

        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        
        /// <summary>
        /// Rows under this field. The same list object is returned by both FieldAttributes and
        /// TreeTasks, so callers fill it directly.
        /// </summary>
        private IList<FieldAttribute> attributes;
        /// <summary>
        /// This field's own expanded flag, seeded from the wrapper. IsChildrenVisible also folds in
        /// the parent's flag.
        /// </summary>
        private bool isChildrenVisible;
        private SequenceObject parent;
        public SequenceObject Parent { get { return parent; } }

        /// <summary>
        /// The FieldType id, fixed at construction.
        /// </summary>
        private int m_fieldID;

        /// <summary>
        /// m_owner and m_timeline are inherited. The parent must be assigned before
        /// GetExpandedFromField runs, since that lookup goes through parent.CustomObject.
        /// </summary>
        public Field(SequenceObject parent, TimelineControl timeline, SequenceEditor owner, int fieldID)
        {
            this.attributes = new List<FieldAttribute>();
            m_owner = owner;
            m_fieldID = fieldID;
            this.parent = parent;
            m_timeline = timeline;
            isChildrenVisible = GetExpandedFromField();
        }

        /// <summary>
        /// True while a click or drag tracked by the base item is in progress.
        /// </summary>
        public bool IsListening
        {
            get
            {
                return m_clicking || m_dragging;
            }
        }

        /// <summary>
        /// Checks the emitter, then the sensor, then the constraint or else the conveyor wrapper,
        /// and returns the first flag that matches the field id. A wrapper present without a
        /// matching id falls through to the next check. If nothing matches, it returns false, so
        /// the field starts collapsed.
        /// </summary>
        private bool GetExpandedFromField()
        {
            var constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(this.parent.CustomObject.Master);
            var conveyorBeltWrapper = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(this.parent.CustomObject.Master);
            var multiFunctionalWrapper = CustomWrapper<EmitterWrapper>.GetWrapper(this.parent.CustomObject.Master);
            var sensorWrapper = CustomWrapper<SensorWrapper>.GetWrapper(this.parent.CustomObject.Master);

            if (multiFunctionalWrapper != null)
            {
                if (m_fieldID == Field.FieldType.GENERAL)
                    return multiFunctionalWrapper.SequenceGeneralExpanded;
                else if (m_fieldID == Field.FieldType.RATE)
                    return multiFunctionalWrapper.SequenceRateExpanded;
            }

            if (sensorWrapper != null)
            {
                if (m_fieldID == Field.FieldType.GENERAL)
                    return sensorWrapper.SequenceGeneralExpanded;
            }

            if (constraintWrapper != null)
            {
                if (m_fieldID == Field.FieldType.MOTOR)
                    return constraintWrapper.SequenceMotorExpanded;
                else if (m_fieldID == Field.FieldType.MOTOR_LINEAR)
                    return constraintWrapper.SequenceMotorLinearExpanded;
                else if (m_fieldID == Field.FieldType.MOTOR_ANGULAR)
                    return constraintWrapper.SequenceMotorAngularExpanded;
                else if (m_fieldID == Field.FieldType.LOCK)
                    return constraintWrapper.SequenceLockExpanded;
                else if (m_fieldID == Field.FieldType.LOCK_LINEAR)
                    return constraintWrapper.SequenceLockLinearExpanded;
                else if (m_fieldID == Field.FieldType.LOCK_ANGULAR)
                    return constraintWrapper.SequenceLockAngularExpanded;
                else if (m_fieldID == Field.FieldType.RANGE)
                    return constraintWrapper.SequenceRangeExpanded;
                else if (m_fieldID == Field.FieldType.RANGE_LINEAR)
                    return constraintWrapper.SequenceRangeLinearExpanded;
                else if (m_fieldID == Field.FieldType.RANGE_ANGULAR)
                    return constraintWrapper.SequenceRangeAngularExpanded;
                else if (m_fieldID == Field.FieldType.GENERAL)
                    return constraintWrapper.SequenceGeneralExpanded;
            }
            else if (conveyorBeltWrapper != null)
            {
                if (m_fieldID == Field.FieldType.GENERAL)
                    return conveyorBeltWrapper.SequenceGeneralExpanded;
            }

            return false;
        }

        /// <summary>
        /// Unlike the read, every wrapper found receives the flag, not just the first one.
        /// </summary>
        private void SetExpandedFromField(bool expanded)
        {
            var multiFunctionalWrapper = CustomWrapper<EmitterWrapper>.GetWrapper(this.parent.CustomObject.Master);
            var constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(this.parent.CustomObject.Master);
            var conveyorBeltWrapper = CustomWrapper<ConveyorBeltWrapper>.GetWrapper(this.parent.CustomObject.Master);
            var sensorWrapper = CustomWrapper<SensorWrapper>.GetWrapper(this.parent.CustomObject.Master);

            if (constraintWrapper != null)
            {
                if (m_fieldID == Field.FieldType.MOTOR)
                {
                    constraintWrapper.SequenceMotorExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.MOTOR_LINEAR)
                {
                    constraintWrapper.SequenceMotorLinearExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.MOTOR_ANGULAR)
                {
                    constraintWrapper.SequenceMotorAngularExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.LOCK)
                {
                    constraintWrapper.SequenceLockExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.LOCK_LINEAR)
                {
                    constraintWrapper.SequenceLockLinearExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.LOCK_ANGULAR)
                {
                    constraintWrapper.SequenceLockAngularExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.RANGE)
                {
                    constraintWrapper.SequenceRangeExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.RANGE_LINEAR)
                {
                    constraintWrapper.SequenceRangeLinearExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.RANGE_ANGULAR)
                {
                    constraintWrapper.SequenceRangeAngularExpanded = expanded;
                }
                else if (m_fieldID == Field.FieldType.GENERAL)
                {
                    constraintWrapper.SequenceGeneralExpanded = expanded;
                }
            }

            if (multiFunctionalWrapper != null)
            {
                if (m_fieldID == Field.FieldType.GENERAL)
                    multiFunctionalWrapper.SequenceGeneralExpanded = expanded;
                else if (m_fieldID == Field.FieldType.RATE)
                    multiFunctionalWrapper.SequenceRateExpanded = expanded;
            }

            if (conveyorBeltWrapper != null)
            {
                if (m_fieldID == Field.FieldType.GENERAL)
                    conveyorBeltWrapper.SequenceGeneralExpanded = expanded;
            }

            if (sensorWrapper != null)
            {
                if (m_fieldID == Field.FieldType.GENERAL)
                    sensorWrapper.SequenceGeneralExpanded = expanded;
            }
        }

        /// <summary>
        /// The getter reports visible only when both this field and its parent SequenceObject are
        /// expanded.
        /// </summary>
        public bool IsChildrenVisible
        {
            get
            {
                return isChildrenVisible && this.parent.IsChildrenVisible;
            }
            set
            {
                // The operations' IsCollapsed depends on this flag, so each one is told to
                // re-raise that property after the change.
                this.isChildrenVisible = value;
                this.OnPropertyChanged("IsChildrenVisible");
                foreach (var attribute in attributes)
                {
                    foreach (var operation in attribute.Operations)
                    {
                        operation.NotifyIsCollapsed();
                    }
                }
                // The wrapper write is queued as a task rather than done inline. The closure
                // captures the new value.
                SpaceClaimUtils.AppendTask(delegate() { SetExpandedFromField(value);  }, false);

                // If the document has a simulation controller, the owner rebuilds from freshly
                // loaded dynamics objects. Without one, no rebuild happens.
                var simulationController = StructureUtils.TryGetSimulationController(this.parent.CustomObject.Document);
                if (simulationController != null)
                {
                    var dynamicsObjects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
                    m_owner.SetFromData(simulationController, dynamicsObjects);
                }
            }
        }

        /// <summary>
        /// Earliest start over every operation of every row. With no operations it returns
        /// DateTime.MinValue instead of letting Min throw on an empty sequence.
        /// </summary>
        public DateTime Start 
        { 
            get 
            {
                var times = attributes.SelectMany((t) => t.Operations, (t, s) => s.Start);
                if (times.Count() == 0)
                    return DateTime.MinValue;

                return times.Min();
            }
        }

        /// <summary>
        /// Latest end over the same operations. An empty field also returns DateTime.MinValue, so
        /// Start equals End in that case.
        /// </summary>
        public DateTime End 
        { 
            get 
            {
                var times = attributes.SelectMany((t) => t.Operations, (t, s) => s.End);
                if (times.Count() == 0)
                    return DateTime.MinValue;

                return times.Max();
            }
        }

        /// <summary>
        /// Icon for the field. GENERAL uses the parent's image, a plain LOCK on a hinge gets the
        /// torsion icon, and a plain LOCK on a prismatic joint gets the linear icon. A plain LOCK
        /// on any other constraint type, and a RATE field, get an empty string.
        /// </summary>
        public string FieldImage
        {
            get
            {
                bool linear = false;
                bool angular = false;

                var constraintWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(this.parent.CustomObject.Master);
                if (constraintWrapper != null)
                {
                    angular = constraintWrapper.CType == ConstraintWrapper.ConstraintType.HINGE;
                    linear = constraintWrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC;
                }

                string imageUri = "";

                if (m_fieldID == FieldType.GENERAL)
                {
                    imageUri = this.Parent.ConstraintImage;
                }
                else if ((m_fieldID == FieldType.LOCK && angular) || m_fieldID == FieldType.LOCK_ANGULAR)
                {
                    var image = Properties.Resources.TorsionSpring16x16Image;
                    // The pack URI is built from the executing assembly's name, so it resolves
                    // against resources compiled into the assembly that holds this code.
                    imageUri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/common/TorsionSpring16x16.png";
                }
                else if ((m_fieldID == FieldType.LOCK && linear) || m_fieldID == FieldType.LOCK_LINEAR)
                {
                    var image = Properties.Resources.LinearSpring16x16Image;
                    imageUri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/common/LinearSpring16x16.png";
                }
                else if (m_fieldID == FieldType.MOTOR || m_fieldID == FieldType.MOTOR_LINEAR || m_fieldID == FieldType.MOTOR_ANGULAR)
                {
                    var image = Properties.Resources.MotorOptionsImage;
                    imageUri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/options/Motor.png";
                }
                else if (m_fieldID == FieldType.RANGE || m_fieldID == FieldType.RANGE_LINEAR || m_fieldID == FieldType.RANGE_ANGULAR)
                {
                    var image = Properties.Resources.RangeOptionsImage;                    
                    imageUri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/options/Range.png";
                }

                return imageUri;
            }
        }

        public string ImagePath
        {
            get
            {
                var image = Properties.Resources.ExpandImage;
                return "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/common/Expand.png";
            }
        }

        public IList<FieldAttribute> FieldAttributes
        {
            get { return attributes; }
        }

        public IList<FieldAttribute> TreeTasks
        {
            get { return attributes; }
        }

        /// <summary>
        /// Makes bindings re-read IsCollapsed after the parent's visibility has changed.
        /// </summary>
        internal void NotifyIsCollapsed()
        {
            OnPropertyChanged("IsCollapsed");
        }

        /// <summary>
        /// Depends only on the parent SequenceObject, not on this field's own flag. A collapsed
        /// field therefore reports not collapsed while its parent is open.
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                return !this.parent.IsChildrenVisible;
            }
        }


        /// <summary>
        /// Clamps delta so the whole field stays between offset 0 and the timeline's maximum date,
        /// then moves every row by the clamped amount. With start 5, end 90 and max 100, a delta of
        /// 20 becomes 10 and a delta of -8 becomes -5. Nothing moves when no maximum date is set.
        /// </summary>
        public override void MoveWithDelta(double delta, bool updateTime)
        {
            var maxDate = m_timeline.MaximumDate;

            if (maxDate != null)
            {
                double start = Timeline.DateToOffset(Start, m_timeline);
                double end = Timeline.DateToOffset(End, m_timeline);
                double maxOffset = Timeline.DateToOffset(maxDate.Value, m_timeline);

                if (start + delta < 0)
                    delta = -start;
                else if (end + delta > maxOffset)
                    delta = maxOffset - end;

                foreach (var attribute in attributes)
                    attribute.MoveWithDelta(delta, updateTime);

            }


        }


        /// <summary>
        /// Raises the change on this item and forwards the same name to the parent SequenceObject,
        /// but only when the inherited HasPropertyChanged allows it.
        /// </summary>
        public override void OnPropertyChangedTimeLine(string name)
        {
            if (HasPropertyChanged)
            {
                this.CallPropertyChanged(this, new PropertyChangedEventArgs(name));
                this.parent.OnPropertyChanged(name);
            }
        }


    }

    /// <summary>
    /// Represents a operation item, which will be displayed in sequence editor.
    /// </summary>
    public class FieldAttribute : INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Initialize a <see cref="FieldAttribute" /> instance.
        /// </summary>
        /// <param name="parent">
        /// The Field object to which this operation belongs.
        /// </param>
        public FieldAttribute(Field parent, SequenceEditor owner)
        {
            this.parent = parent;
            m_owner = owner;
            m_operations = new List<Operation>();
        }
        #endregion

        /// <summary>
        /// The operations drawn on this row. The list is exposed through Operations, so callers
        /// fill it directly.
        /// </summary>
        private List<Operation> m_operations;
        private Field parent;
        private int m_order;
        private int m_attributeID;
        private string m_name;
        private bool m_isSelected;

        private SequenceEditor m_owner;

        /// <summary>
        /// Gets or sets the name of operation
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets display order.
        /// </summary>
        public int DisplayOrder
        {
            get { return m_order; }
            set { m_order = value; }
        }

        /// <summary>
        /// AttributeID
        /// </summary>
        public int AttributeID
        {
            get { return m_attributeID; }
            set { m_attributeID = value; }
        }

        public List<Operation> Operations
        {
            get { return m_operations; }
        }

        /// <summary>
        /// Moves each operation by delta exactly as given; the range clamping is done beforehand by
        /// Field.MoveWithDelta.
        /// </summary>
        public void MoveWithDelta(double delta, bool updateTime)
        {
            foreach (var operation in m_operations)
                operation.MoveWithDelta(delta, updateTime);
        }

        /// <summary>
        /// Gets the collapsed status of parent node.
        /// </summary>
        public bool IsCollapsed
        {
            // Collapsed whenever either the parent field or its SequenceObject is collapsed, since
            // Field.IsChildrenVisible combines both.
            get
            {
                return !parent.IsChildrenVisible;
            }
        }

        /// <summary>
        /// Mirrors IsCollapsed. The setter stores nothing, so assignments do not change the value.
        /// </summary>
        public bool IsChildrenVisible
        {
            get
            {
                return !IsCollapsed;
            }
            set
            {

            }
        }

        public Field Parent
        {
            get
            {
                return parent;
            }
        }        

        /// <summary>
        /// Always DateTime.MinValue. Field.Start and Field.End read the operations directly rather
        /// than these values.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        public DateTime End
        {
            get
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets if is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            // Setting true first asks the owner to unselect all, then sets this flag, so this row
            // ends up selected. Setting false skips the owner call.
            set
            {
                if (value)
                    m_owner.UnselectAll();

                m_isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        
        /// <summary>
        /// Empty placeholder icon, given as a pack URI into this assembly.
        /// </summary>
        public string ImagePath
        {
            get
            {
                var image = Properties.Resources.EmptyImage;
                return "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/common/Empty.bmp";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
