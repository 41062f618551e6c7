/*
 * Places a vertical line at the simulation's current time on the timeline, shown only while a
 * simulation is active and the time lies right of a fixed margin.
 */
using System;
using System.Windows.Controls;
using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using System.Windows;
using System.Windows.Media;

namespace SelsaTo.TimelineControlImp {
    public partial class TimeKeepingLine : UserControl {

        private TimelineControl m_timeline;

        public TimeKeepingLine() {
            InitializeComponent();
        }

        public TimelineControl TimelineControl {
            get { return m_timeline; }
            set { m_timeline = value; }
        }

        /// <summary>
        /// The line length is always applied. When the timeline has no minimum date, the visibility
        /// and position are left unchanged.
        /// </summary>
        public void Update(Point offset, double height, double fixedOffset) {

            SimulationController controller = SimulationController.ActiveSimulationOrNull;

            DateTime? minimumDate = Timeline.GetMinimumDate(m_timeline);
            this.CanvasLine.Y2 = height;

            if (minimumDate.HasValue)
            {
                if (controller == null) {
                    this.CanvasLine.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }

                if (!controller.IsSimulating) {
                    this.CanvasLine.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                else {
                    this.CanvasLine.Visibility = System.Windows.Visibility.Visible;
                }
               
                // The x position is the offset of the minimum date plus CurrentTime seconds,
                // shifted by offset.
                Point location = new Point(Timeline.DateToOffset(minimumDate.Value.AddSeconds(
                        controller.CurrentTime), m_timeline),0);
                location.Offset(offset.X, offset.Y);
                // A line left of fixedOffset would overlap the fixed left area, so it is hidden.
                // For example, an x of 40 with a fixedOffset of 50 hides it.
                if (location.X < fixedOffset) {
                    this.CanvasLine.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                this.RenderTransform = new TranslateTransform(location.X, location.Y);
            }
        }
    }
}
