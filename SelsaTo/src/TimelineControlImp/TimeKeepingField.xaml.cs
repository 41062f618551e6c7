/*
 * Draws a rectangle across the timeline from the start date up to the simulation's end time, shown
 * only while a simulation is active.
 */
using System;
using System.Windows.Controls;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using System.Windows;
using System.Windows.Media;

namespace SelsaTo.TimelineControlImp {
    public partial class TimeKeepingField : UserControl {

        private TimelineControl m_timeline;

        public TimeKeepingField()
        {
            InitializeComponent();
        }

        public TimelineControl TimelineControl {
            get { return m_timeline; }
            set { m_timeline = value; }
        }

        /// <summary>
        /// The height is always applied. When the timeline has no minimum date, the visibility and
        /// position are left unchanged.
        /// </summary>
        public void Update(Point offset, double height, double scrollOffset) {

            SimulationController controller = SimulationController.ActiveSimulationOrNull;

            DateTime? minimumDate = Timeline.GetMinimumDate(m_timeline);
            this.CanvasRectangle.Height = height;

            if (minimumDate.HasValue)
            {
                if (controller == null) {
                   this.CanvasRectangle.Visibility = System.Windows.Visibility.Hidden;
                   return;
                }

                if (!controller.IsSimulating) {
                    this.CanvasRectangle.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                else {
                    this.CanvasRectangle.Visibility = System.Windows.Visibility.Visible;
                }
                // The width runs from the scroll offset to the end-time offset and never goes
                // below zero. For example, an end offset of 300 and a scroll of 120 give a width
                // of 180, drawn from offset.X + 120.
                var pos = Timeline.DateToOffset(minimumDate.Value.AddSeconds(
                        controller.EndTime), m_timeline);
                
                var delta = pos - scrollOffset;
                this.CanvasRectangle.Width = delta < 0 ? 0 : delta;
                this.RenderTransform = new TranslateTransform(offset.X + scrollOffset, offset.Y);
            }
        }
    }
}
