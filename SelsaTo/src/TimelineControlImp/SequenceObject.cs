/*
 * One timeline row for a custom object (a constraint, conveyor belt, emitter or sensor), owning
 * the Field rows below it. Start and End are derived from the fields, and a drag moves every field
 * by one delta clamped to the timeline's bounds. The expanded state is read from the object's
 * wrapper at construction. When it is toggled, the fields are notified, the new state is queued
 * back to the wrappers, and the owning editor reloads the whole timeline. The image properties
 * return pack URIs of icons embedded in the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using System.Windows;

namespace SelsaTo.TimelineControlImp {
    /// <summary>
    /// This class abstracts the behaviour of a drive/constraint that has got
    /// a sequence.
    /// </summary>
    public class SequenceObject : BlockTimeLineItem {

        /// <summary>
        /// The live list is returned by Fields, so callers fill and change it directly.
        /// </summary>
        private IList<Field> fields;
        private bool isChildrenVisible;
        private ICustomObject m_customObject;


        /// <summary>
        /// When several wrapper types match, later assignments overwrite earlier ones, so sensor
        /// wins over emitter, emitter over constraint, and constraint over conveyor belt. If no
        /// wrapper matches, isChildrenVisible keeps its default of false.
        /// </summary>
        public SequenceObject(TimelineControl timeline, ICustomObject constraint, SequenceEditor owner) {
            this.fields = new List<Field>();
            this.m_owner = owner;
            this.m_timeline = timeline;
            this.m_customObject = constraint;

            if (SpaceClaimUtils.IsValid(this.m_customObject)) {
                //Depending on the wrapper it has to be decided whether the sequence expander of the object is visible or not
                ConstraintWrapper constraintWrapper = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper(m_customObject.Master);
                ConveyorBeltWrapper conveyorWrapper = DynamicsCustomWrapper<ConveyorBeltWrapper>.TryGetWrapper(m_customObject.Master);
                EmitterWrapper emitterWrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(m_customObject.Master);
                SensorWrapper sensorWrapper = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(m_customObject.Master);

                if (constraintWrapper != null)
                {
                    this.isChildrenVisible = constraintWrapper.SequenceExpanded;
                }

                if (conveyorWrapper != null)
                {
                    this.isChildrenVisible = conveyorWrapper.SequenceExpanded;
                }
                if (constraintWrapper != null)
                {
                    this.isChildrenVisible = constraintWrapper.SequenceExpanded;
                }
                 
                if (emitterWrapper != null)
                {
                    this.isChildrenVisible = emitterWrapper.SequenceExpanded;
                }

                if (sensorWrapper != null)
                {
                    this.isChildrenVisible = sensorWrapper.SequenceExpanded;
                }
            }
            else {
                // An invalid custom object always starts collapsed.
                this.isChildrenVisible = false;
            }
        }

        public string Name { get; set; }

        public int DisplayOrder { get; set; }

        /// <summary>
        /// The setter has no effect when there is no custom object.
        /// </summary>
        public bool IsChildrenVisible {
            get {
                return this.isChildrenVisible;
            }
            set {
                if (m_customObject != null) {
                    this.isChildrenVisible = value;
                    OnPropertyChanged("IsChildrenVisible");
                    // Each field is told the expansion changed so it can update its own collapsed
                    // state.
                    foreach (Field @field in this.fields) {
                        @field.NotifyIsCollapsed();
                    }

                    SimulationController controller = StructureUtils.TryGetSimulationController(m_customObject.Document);

                    ConstraintWrapper wrapper = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper(m_customObject.Master);
                    ConveyorBeltWrapper cWrapper = DynamicsCustomWrapper<ConveyorBeltWrapper>.TryGetWrapper(m_customObject.Master);
                    // The wrapper writes are queued through AppendTask rather than made directly.
                    // Each closure captures the new value.
                    if (wrapper != null) {
                        SpaceClaimUtils.AppendTask(new Task(delegate() {
                            wrapper.SequenceExpanded = value;
                        }), false);
                    }
                    if (cWrapper != null) {
                        SpaceClaimUtils.AppendTask(new Task(delegate() {
                            cWrapper.SequenceExpanded = value;
                        }), false);
                    }

                    EmitterWrapper eWrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(m_customObject.Master);
                    if (eWrapper != null)
                    {
                        SpaceClaimUtils.AppendTask(new Task(delegate() {
                            eWrapper.SequenceExpanded = value;
                        }), false);
                    }

                    SensorWrapper sWrapper = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(m_customObject.Master);
                    if (sWrapper != null)
                    {
                        SpaceClaimUtils.AppendTask(new Task(delegate() {
                            sWrapper.SequenceExpanded = value;
                        }), false);
                    }

                    // The data is reloaded and the owner's timeline rebuilt, so the rows under
                    // this object appear or disappear.
                    DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(controller.Document);

                    m_owner.SetFromData(controller, dynamicsObjects);
                }
            }
        }


        /// <summary>
        /// True while the base item reports a click or a drag in progress.
        /// </summary>
        public bool IsListening {
            get {
                return this.m_clicking || this.m_dragging;
            }
        }

        /// <summary>
        /// Sequence rows never report themselves as collapsed.
        /// </summary>
        public bool IsCollapsed {
            get {
                return false;
            }
        }

        public string ImagePath {
            get {
                string uri = null;

                var expand = SelsaTo.Properties.Resources.ExpandImage;
                uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Expand.png";

                return uri;
            }
        }

        /// <summary>
        /// Fields whose Start is DateTime.MinValue count as unset. For example, field starts of
        /// t0+2s, MinValue and t0+5s give t0+2s. With no fields, or none set, the result is
        /// MinValue.
        /// </summary>
        public DateTime Start {
            get {
                var times = this.fields.Where(t => t.Start != DateTime.MinValue).Select(t => t.Start);

                if (times.Count() == 0) {
                    return DateTime.MinValue;
                }
                return times.Min();
            }
        }

        /// <summary>
        /// Same rule as Start, but it takes the latest set End, and gives MinValue when none is
        /// set.
        /// </summary>
        public DateTime End {
            get {
                var times = this.fields.Where(t => t.End != DateTime.MinValue).Select(t => t.End);

                if (times.Count() == 0) {
                    return DateTime.MinValue;
                }
                return times.Max();
            }
        }


        public IList<Field> Fields {
            get { return this.fields; }
        }

        public ICustomObject CustomObject {
            get {
                return m_customObject;
            }
        }

        /// <summary>
        /// Empty when there is no custom object or no wrapper matches. Later checks overwrite
        /// earlier ones, so a constraint icon beats sensor, sensor beats emitter, and emitter beats
        /// conveyor belt. A constraint type outside the five listed keeps any earlier URI.
        /// </summary>
        public string ConstraintImage {
            get {
                string uri = "";

                if (m_customObject != null) {
                    ConstraintWrapper wrapper = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper(m_customObject.Master);
                    EmitterWrapper ewrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(m_customObject.Master);
                    SensorWrapper swrapper = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(m_customObject.Master);
                    ConveyorBeltWrapper cwrapper = DynamicsCustomWrapper<ConveyorBeltWrapper>.TryGetWrapper(m_customObject.Master);

                    if (cwrapper != null)
                    {
                        var image = SelsaTo.Properties.Resources.ConveyorBelt16x16Image;
                        uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/ConveyorBelt16x16.png";
                       
                    }

                    if (ewrapper != null)
                    {
                        var image = SelsaTo.Properties.Resources.Emitter16x16Image;
                        uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Emitter16x16.png";

                    }

                    if (swrapper != null)
                    {
                        var image = SelsaTo.Properties.Resources.Sensor16x16Image;
                        uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Sensor16x16.png";
                    }

                    if (wrapper != null) {
                        if (wrapper.CType== ConstraintWrapper.ConstraintType.HINGE) {
                            var image = SelsaTo.Properties.Resources.Hinge16x16Image;
                            uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Hinge16x16.png";
                        }
                        else if (wrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC) {
                            var image = SelsaTo.Properties.Resources.Prismatic16x16Image;
                            uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Prismatic16x16.png";
                        }
                        else if (wrapper.CType == ConstraintWrapper.ConstraintType.LOCK) {
                            var image = SelsaTo.Properties.Resources.Lock16x16Image;
                            uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Lock16x16.png";
                        }
                        else if (wrapper.CType == ConstraintWrapper.ConstraintType.CYLINDRICAL) {
                            var image = SelsaTo.Properties.Resources.Cylindrical16x16Image;
                            uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Cylindrical16x16.png";
                        }
                        else if (wrapper.CType == ConstraintWrapper.ConstraintType.BALL) {
                            var image = SelsaTo.Properties.Resources.Ball16x16Image;
                            uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/Ball16x16.png";
                        }
                    }
                }

                return uri;
            }
        }

        /// <summary>
        /// The delete icon shown on the row's remove button.
        /// </summary>
        public string RemoveImage {
            get {
                string uri = null;

                var add = SelsaTo.Properties.Resources.DeleteImage;
                uri = "pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/images/common/delete.png";

                return uri;
            }
        }

        /// <summary>
        /// Nothing moves when the timeline has no maximum date. The delta is clamped so the block
        /// stays between offset 0 and the maximum date. For example, with Start at 10, End at 90
        /// and the maximum at 100, a delta of +20 becomes +10 and a delta of -15 becomes -10. Every
        /// field then moves by the same delta, which keeps their spacing.
        /// </summary>
        public override void MoveWithDelta(double delta, bool updateTime) {

            DateTime? maxDate = m_timeline.MaximumDate;
            if (maxDate.HasValue)
            {
                double pos1 = Timeline.DateToOffset(this.Start, m_timeline);
                double pos2 = Timeline.DateToOffset(this.End, m_timeline);
                double pos3 = Timeline.DateToOffset(maxDate.Value, m_timeline);

                if ((pos1 + delta) < 0)
                {
                    delta = -pos1;
                }
                else if ((pos2 + delta) > pos3)
                {
                    delta = pos3 - pos2;
                }

                foreach (Field field in fields)
                {
                    field.MoveWithDelta(delta, updateTime);
                }
            }
        }

        /// <summary>
        /// PropertyChanged is raised only when HasPropertyChanged reports listeners.
        /// </summary>
        public override void OnPropertyChangedTimeLine(string name) {
            if (HasPropertyChanged)
                CallPropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
