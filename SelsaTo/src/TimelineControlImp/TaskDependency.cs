/*
 * Pairs an operation with another one that depends on it, and shows the two as names on separate
 * lines.
 */
using System.Linq;
using System.Text;

namespace SelsaTo.TimelineControlImp {
    public class TaskDependency {
        private Operation prior;

        private Operation depend;

        /// <summary>
        /// Initializes a new instance of the TaskDependency class.
        /// </summary>
        public TaskDependency() {
        }

        public Operation Prior {
            get { return this.prior; }
            set { this.prior = value; }
        }

        public Operation Depend {
            get { return this.depend; }
            set { this.depend = value; }
        }

        /// <summary>
        /// Gives the prior operation's name, a line break, then the dependent one's name. It throws
        /// if either operation is unset.
        /// </summary>
        public string Text {
            get {
                StringBuilder resultStringBuilder = new StringBuilder();
                resultStringBuilder.Append(this.Prior.Name);
                resultStringBuilder.AppendLine();
                resultStringBuilder.Append(this.Depend.Name);
                return resultStringBuilder.ToString();
            }
        }
    }
}
