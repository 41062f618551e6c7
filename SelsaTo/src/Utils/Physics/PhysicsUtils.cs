/*
 * Carries per-object errors, holding the document object, display name, message and severity from
 * rigid-body or constraint wrappers. Factory methods build bad-transformation and
 * mirrored-component errors, taking the name from the component's master when the component passes
 * validity checks. A progress wrapper lets several threads count steps under one lock. It pushes
 * count and label to the host progress tracker at most about every quarter second.
 */
namespace SelsaTo.Utils.Physics
{
    using SelsaTo.Wrappers.V1;
    using SpaceClaim.Api.V251;

    public class PhysicsUtilsException : System.Exception
    {
        /// <summary>
        /// Leaves every property at its default; callers fill them in with initializers.
        /// </summary>
        public PhysicsUtilsException() { }

        /// <summary>
        /// Copies the subject and name from the wrapper and marks the status as an error.
        /// </summary>
        public PhysicsUtilsException(RigidBodyWrapper rigidBody, string statusMessage) : this()
        {
            DocumentObject = rigidBody.Subject;
            StatusMessage = statusMessage;
            Name = rigidBody.Name;
            StatusMessageType = StatusMessageType.Error;
        }

        public PhysicsUtilsException(ConstraintWrapper constraint, string statusMessage) : this()
        {
            DocumentObject = constraint.Subject;
            StatusMessage = statusMessage;
            Name = constraint.Name;
            StatusMessageType = StatusMessageType.Error;
        }
        
        public IDocObject DocumentObject { get; set; }
        public string Name { get; set; }
        public string StatusMessage { get; set; }
        public StatusMessageType StatusMessageType { get; set; }
        
        /// <summary>
        /// DocumentObject stays the rigid body's subject either way. Only Name changes with the
        /// component's validity.
        /// </summary>
        public static PhysicsUtilsException CreateIsBadTransformation(SubRigidBodyWrapper subRigidBodyWrapper, RigidBodyWrapper rigidBody)
        {
            IComponent component = subRigidBodyWrapper.Component;
            // Make sure component is valid for error formatting.
            if (component != null && !component.IsDeleted && SpaceClaimUtils.IsValid(component.Content) && SpaceClaimUtils.IsValid(component.Master))
            {
                // The initializer runs after the constructor and so replaces the rigid body name
                // with the master's name.
                return new PhysicsUtilsException(rigidBody, Properties.Resources.RigidBodyHadBadTransformationText)
                {
                    Name = component.Content?.Master?.Name
                };
            }
            else
            {
                return new PhysicsUtilsException(rigidBody, Properties.Resources.RigidBodyHadBadTransformationText)
                {
                    Name = rigidBody.Name
                };
            }
        }
        
        /// <summary>
        /// DocumentObject is the component even in the fallback, so it may be null. In that case
        /// Name is null and a separate message is used.
        /// </summary>
        public static PhysicsUtilsException CreateIsMirrored(SubRigidBodyWrapper subRigidBodyWrapper)
        {
            IComponent component = subRigidBodyWrapper.Component;
            // Make sure component is valid for error formatting.
            if (component != null && !component.IsDeleted && SpaceClaimUtils.IsValid(component.Content) && SpaceClaimUtils.IsValid(component.Master))
            {
                return new PhysicsUtilsException()
                {
                    DocumentObject = subRigidBodyWrapper.Component,
                    Name = component.Content?.Master?.Name,
                    StatusMessage = Properties.Resources.MirroredObjectMessage,
                    StatusMessageType = StatusMessageType.Error,
                };
            }
            else
            {
                return new PhysicsUtilsException()
                {
                    DocumentObject = subRigidBodyWrapper.Component,
                    Name = null,
                    StatusMessage = Properties.Resources.MirroredUnknownObjectMessage,
                    StatusMessageType = StatusMessageType.Error,
                };
            }
        }
    }

    class ThreadSafeProgressTracker : System.IDisposable
    {
        /// <summary>
        /// Owned by this wrapper and released in Dispose.
        /// </summary>
        private readonly SpaceClaim.Api.V251.ProgressTracker m_progTracker;
        private readonly string m_msg;
        private int m_progress;
        private int m_count;
        /// <summary>
        /// Set at construction, so increments in the first quarter second do not refresh the bar.
        /// </summary>
        private System.DateTime m_lastUpdate = System.DateTime.Now;

        /// <summary>
        /// stepCount and delay go straight to the host tracker, and the label first reads "msg (0 /
        /// stepCount)".
        /// </summary>
        public ThreadSafeProgressTracker(string msg, int stepCount, int delay)
        {
            m_msg = msg;
            m_progress = 0;
            m_count = stepCount;
            m_progTracker = SpaceClaim.Api.V251.ProgressTracker.Create(stepCount, delay);
            UpdateLabel();
        }

        public void Dispose()
        {
            m_progTracker.Dispose();
        }

        public void Increment()
        {
            // The lock covers both the counter and the throttled writes to the host tracker. The
            // bar can trail m_progress by the increments made since the last refresh.
            lock (this)
            {
                m_progress++;
                System.DateTime now = System.DateTime.Now;
                // Only update the progress bar every 1/4th sec to ensure that ui thread is not choked.
                if ((now - m_lastUpdate).TotalSeconds > 0.25)
                {
                    m_progTracker.Progress = m_progress;
                    UpdateLabel();
                    m_lastUpdate = now;
                }
            }
        }

        /// <summary>
        /// Produces text such as "Loading (3 / 10)". It is called from the constructor and from
        /// inside the lock in Increment.
        /// </summary>
        private void UpdateLabel()
        {
            m_progTracker.Message = string.Format("{0} ({1} / {2})", m_msg, m_progress, m_count);
        }
    }
}
