/*
 * Records a rigid contact or joint that broke during a simulation, keeping the time it happened
 * and the geometries or constraint involved. Each error writes itself into a report text box as a
 * clickable link followed by an explanation.
 */
using agx;
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;

namespace SelsaTo
{
    public abstract class RigidConditionError
    {
        private double m_time;

        public RigidConditionError(double time)
        {
            m_time = time;
        }

        public double Time
        {
            get { return m_time; }
        }

        /// <summary>
        /// Implementations write the link first and then assign SelectedText, so the explanation is
        /// inserted wherever the selection sits after InsertLink returns.
        /// </summary>
        public abstract void AddToTextBox(RichTextBoxEx textBox);
    }

    public class RigidContactError : RigidConditionError
    {
        private agxCollide.Geometry m_geom1;
        private agxCollide.Geometry m_geom2;

        public RigidContactError(double time, agxCollide.Geometry geom1, agxCollide.Geometry geom2) :
            base(time)
        {
            m_geom1 = geom1;
            m_geom2 = geom2;
        }

        public override void AddToTextBox(RichTextBoxEx textBox)
        {
            // The link target joins '|'-separated key#value parts; geometries with IDs 3 and 7
            // give "Time#End|Geometry#3|Geometry#7".
            textBox.InsertLink(string.Format("{0}", Properties.Resources.SimulationReportRigidContactBroken),
            string.Format("Time#End|Geometry#{0}|Geometry#{1}", m_geom1.getId(), m_geom2.getId()));
            textBox.SelectedText = "\n" + Properties.Resources.SimulationReportRigidContactErrorExplination + "\n";
        }
    }

    public class RigidJointError : RigidConditionError
    {
        private agx.Constraint m_constraint;

        public RigidJointError(double time, agx.Constraint constraint) :
            base(time)
        {
            m_constraint = constraint;
        }

        public override void AddToTextBox(RichTextBoxEx textBox)
        {
            // Same target format with one part for the joint, so constraint entity ID 12 gives
            // "Time#End|Joint#12".
            textBox.InsertLink(string.Format("{0}", Properties.Resources.SimulationReportRigidJointBroken),
            string.Format("Time#End|Joint#{0}", m_constraint.getEntityId()));
            textBox.SelectedText = "\n" + Properties.Resources.SimulationReportRigidJointErrorExplination + "\n";
        }
    }
}
