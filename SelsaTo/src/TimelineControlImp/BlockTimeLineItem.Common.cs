using Org.Dna.Aurora.UIFramework.Wpf.Timeline;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SWF = System.Windows.Forms;

namespace SelsaTo.TimelineControlImp
{
    /// <summary>
    /// Base for a timeline block that is clicked to select it or dragged to a new time. A press
    /// starts a 400 ms timer. A release before it fires is a click. The timer firing, or a move
    /// over 30 px (900 = 30²), makes the press a drag.
    /// </summary>
    public abstract class BlockTimeLineItem : INotifyPropertyChanged, IClickableTimelineItem
    {
        protected bool m_clicking;
        protected bool m_dragging;
        protected bool m_isSelected;//unified property for the color state.
        protected SequenceEditor m_owner;
        protected Point m_startPosition;
        protected Point m_lastPosition;
        protected System.Windows.Forms.Timer m_dragTimer;
        protected TimelineControl m_timeline;

        /// <summary>
        /// The delta is in timeline pixels along X. updateTime is true only in the final call from
        /// DragEnd.
        /// </summary>
        public abstract void MoveWithDelta(double delta, bool updateTime);
        public abstract void OnPropertyChangedTimeLine(string name);
        /// <summary>
        /// The press was held past the interval, so it becomes a drag. Movement recorded while it
        /// was still a click is applied now.
        /// </summary>
        void m_dragTimer_Tick(object sender, EventArgs e)
        {
            m_dragging = true;
            double oldPosi = m_startPosition.X;
            double newPosi = m_lastPosition.X;
            m_startPosition = m_lastPosition;
            double delta = newPosi - oldPosi;
            MoveWithDelta(delta, false);
            m_clicking = false;
            m_dragTimer.Stop();
        }

        public void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_owner.InteractionEnabled)
            {
                // The timer is nulled after every drag or click, so each press gets a fresh timer.
                // A press while one is pending keeps the running one.
                if (m_dragTimer == null)
                {
                    //it is very important here we create a new timer instance each time 
                    //becuase we don't know when the timer gets hits last time.
                    m_dragTimer = new SWF.Timer();
                    //we won't allow the user to move with the flicking, so we put this interval a little longer.
                    //By doing this we may solve problem of mouse down then directly mouse up cases
                    m_dragTimer.Interval = 400;
                    m_dragTimer.Tick += new EventHandler(m_dragTimer_Tick);
                    m_dragTimer.Start();
                    e.Handled = true;
                }
                // During a drag the anchor is left alone, so a second press does not reset it.
                if (!m_dragging)
                {
                    m_clicking = true;
                    m_startPosition = e.GetPosition(m_timeline);
                    m_lastPosition = m_startPosition;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only movement since the last MouseMove is left, because earlier moves were already
        /// applied with updateTime false. For example, moves to x=100, 103 and then release at 110
        /// give deltas 3, then 7 here.
        /// </summary>
        void DragEnd()
        {
            double oldPosi = m_startPosition.X;
            double newPosi = m_lastPosition.X;
            m_startPosition = m_lastPosition;
            double delta = newPosi - oldPosi;
            SpaceClaimUtils.ExecuteTask(Properties.Resources.MovedOperationText, new Task(() =>
            {
                MoveWithDelta(delta, true);
            }), false);
            // Reset after the task so that the next press starts a new timer and a new click.
            m_dragging = false;
            m_clicking = false;
            m_dragTimer.Stop();
            m_dragTimer = null;


        }
        public void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_dragging)
            {
                m_lastPosition = e.GetPosition(m_timeline);
                DragEnd();
                e.Handled = true;
            }
            else if (m_clicking)
            {
                // Released before the timer fired, so this is a click. The timer is dropped so
                // that it cannot turn this press into a drag later.
                // Only a left click selects; other buttons stay unhandled so the context menu opens.
                if (e.ChangedButton == MouseButton.Left)
                {
                    IsSelected = true;
                    e.Handled = true;
                }
                m_dragging = false;
                m_clicking = false;
                //cancel the flicking thought.
                m_dragTimer.Stop();
                m_dragTimer = null;
            }
        }

        public void OnLostFocus(object sender, EventArgs e)
        {
            // A drag cut short by focus loss still ends with the updateTime call, at the last
            // recorded position.
            if (m_dragging)
            {
                DragEnd();
            }
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (m_clicking)
            {
                //flicking the mouse. // if the drag timer has not gone to the time yet
                //even though we are not dragging, the movements will still be recorded.
                if ((e.GetPosition(m_timeline) - m_startPosition).LengthSquared > 900)
                {
                    // A fast flick drags at once. The start position is still the press point, so
                    // the block below applies the whole distance in this same event.
                    m_dragTimer.Stop();
                    m_dragging = true;// preemptive decision to drag. flicking too fast.
                    m_clicking = false;
                    e.Handled = true;

                }
            }
            //not flicking the mouse
            if (m_clicking)
            {
                // Recorded so the timer tick can apply any movement made before it fired.
                m_lastPosition = e.GetPosition(m_timeline);
                e.Handled = true;
            }
            if (m_dragging)
            {
                m_lastPosition = e.GetPosition(m_timeline);
                double oldPosi = m_startPosition.X;
                double newPosi = m_lastPosition.X;
                // Rebase after each move so that every call gets only the change since the
                // previous one.
                m_startPosition = m_lastPosition;
                double delta = newPosi - oldPosi;
                MoveWithDelta(delta, false);
                OnPropertyChanged("Start");
                OnPropertyChanged("End");
                e.Handled = true;
            }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // Others are cleared before assigning, so clearing through the owner cannot undo
                // this block's new true value.
                if (value)//a hack, when true, all the other one need to be removed.
                {
                    m_owner.UnselectAll();
                }
                m_isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasPropertyChanged
        {
            // CallPropertyChanged invokes the event directly and throws when no handler is
            // attached. Check this first.
            get { return PropertyChanged != null; }
        }

        public void CallPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged(sender, e);
        }

        public void OnPropertyChanged(string name)
        {
            OnPropertyChangedTimeLine(name);
        }

    }
}
