/*
 * Shows a live text summary of the active simulation in a read-only monospace box. While the form
 * is visible it turns on statistics gathering and a 250 ms timer that calls UpdateInfo again on
 * each tick; hiding the form turns both off. The timer is static and shared by all instances, so
 * each instance attaches its own Tick handler and removes it when disposed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using agx;
using agxCollide;

namespace SelsaTo
{
    public partial class Info : Form
    {
        /// <summary>
        /// Static, so one timer is shared by every Info form.
        /// </summary>
        private static System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        
        public Info()
        {
            InitializeComponent();

            textBoxDescription.Font = new Font( FontFamily.GenericMonospace, textBoxDescription.Font.Size );
            textBoxDescription.Text = "Simulation info text will go here";

            m_timer.Tick += new EventHandler(TimerEventProcessor);
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added above and stops a disposed form from receiving ticks.
            Disposed += (sender, e) => m_timer.Tick -= new EventHandler(TimerEventProcessor);
            m_timer.Interval = 250;
        }



        protected override void OnVisibleChanged( EventArgs e )
        {
            if ( Visible )
            {
                Statistics.instance().setEnable( true );
                m_timer.Start();

                // Fills the box at once instead of waiting for the first 250 ms tick.
                UpdateInfo();
            }
            else
            {
                Statistics.instance().setEnable( false );
                m_timer.Stop();
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Hide();
        }	

        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            UpdateInfo();
        }

        static private string TimingData( Statistics stats, string provider, string name, string visible_name = "" )
        {
            TimingInfo ti = stats.getTimingInfo(provider, name);
            // A negative current value means there is no timing yet, and the line is left out.
            if (ti.current < 0.0f)
                return "";
            if (visible_name == "")
                visible_name = name;
            // The name is padded to 12 characters and both values are right-aligned to 8; longer
            // names such as "Inter-step time" are not cut.
            return
                string.Format(
                    "{0,-12}: {1,8} (acc: {2,8}) ms{3}",
                    visible_name, ti.current, ti.accumulated, System.Environment.NewLine);
        }



        private void UpdateInfo()
        {

            // With no active simulation the box keeps its previous text.
            SimulationController sc = SimulationController.ActiveSimulationOrNull;
            if (sc != null)
            {
                var stats = Statistics.instance();
                string txt = "";

                // Body, joint and contact counts are only shown while simulating; the statistics
                // printout is always added.
                if( sc.IsSimulating )
                {
                    DynamicsSystem ds = sc.Simulation.getDynamicsSystem();
                    txt += "Bodies:       " + ds.getRigidBodies().Count.ToString() + System.Environment.NewLine;
                    
                    txt += "Joints:       " + (ds.getConstraints().Count()).ToString() + System.Environment.NewLine;

                    GeometryContactPtrVector gcpv = ds.getGeometryContacts();
                    if( gcpv != null )
                        txt += "Contacts:     " + ( gcpv.Count ).ToString() + System.Environment.NewLine;

                    txt += TimingData( stats, "Simulation", "Inter-step time");
                    txt += TimingData( stats, "Space"     , "Narrow-phase time");
                }

                var show_zeroes = false;
                var printed = stats.printed(show_zeroes);
                // Removing "\r" before turning "\n" into NewLine gives one consistent line break,
                // so the multi-line TextBox shows each line separately.
                printed = printed.Replace("\r", "").Replace("\n", System.Environment.NewLine);
                txt += System.Environment.NewLine + printed;

                textBoxDescription.Text = txt;

            }


        }

    }

}
