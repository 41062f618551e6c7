using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;


namespace SelsaTo
{
    /// <summary>
    /// Trackes progress with shared information.
    /// In order to prevent overflow of progress trackers from nested methods, only the progress tracker with highest
    /// priority will be shown.
    /// </summary>
    public class SharedProgressTracker : IDisposable
    {
        private Document m_document;

        /// <summary>
        /// Create progress bar. The history allows the user to track progress of other code (lower priority, keep going one)
        /// and return to previous tracker when higher priority tacker is completed (most recent progrgress info)
        /// by useing the history of the shared progress
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="msg"></param>
        /// <param name="stepCount"></param>
        /// <param name="priority"></param>
        /// <returns></returns>
        public static SharedProgressTracker Create(Document doc, string msg, int stepCount, int priority = 0)
        {
            // A step count below 1 is raised to 1, so a bar is never created with zero steps.
            SharedProgressTracker tracker = new SharedProgressTracker(doc, msg, Math.Max(1, stepCount), priority);

            lock (m_progTrackers)
            {
                // Equality is by value: message, step count, priority and document. Creating an
                // identical tracker while one is registered does not replace the bar.
                if (!m_progTrackers.ContainsKey(tracker))
                {
                    if (m_tracker != null)
                    {
                        // Only one bar exists at a time. A new registration always disposes the
                        // current bar and takes over display.
                        m_tracker.Item1.Dispose();
                        m_tracker = null;
                    }
                    m_tracker = tracker.CreateTracker();
                    m_progTrackers.TryAdd(tracker, null);
                    // The first rebuild of the bar is scheduled for 5 seconds after creation.
                    // Later rebuilds come every 120 seconds.
                    tracker.m_refreshTime = DateTime.Now + TimeSpan.FromSeconds(5);
                }
            }

            tracker.UpdateLabel();

            return tracker;
        }

        /// <summary>
        /// Kept per instance, while the bar is shared. Each tracker throttles and rebuilds based on
        /// its own times.
        /// </summary>
        private DateTime m_refreshTime = DateTime.Now;
        private DateTime m_lastUpdate = DateTime.Now;

        /// <summary>
        /// Prevents or allows displaying progress count in the progress messages
        /// </summary>
        public bool ShowProgressCount { get; set; } = true;

        /// <summary>
        /// Creates a tracker for the given document without registering it.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="msg"></param>
        /// <param name="stepCount"></param>
        /// <param name="priority"></param>
        private SharedProgressTracker(Document doc, string msg, int stepCount, int priority)
        {

            Message = msg;
            StepCount = stepCount;
            Priority = priority;
            m_document = doc;
           
        }

        private Tuple<ProgressTracker, Document> CreateTracker()
        {
            return new Tuple<ProgressTracker, Document>(ProgressTracker.Create(Math.Max(1, StepCount), 0), m_document);
        }

        /// <summary>
        /// Adds explanatory text at the beginning of the message.
        /// Useful to explain progress bar, like "Create contact frames (2 / 5)"
        /// </summary>
        public string ConcatSymbol { get; set; }

        /// <summary>
        /// Number of operations to be completed. 
        /// </summary>
        public int StepCount { get; private set; }

        /// <summary>
        /// The label of the progress bar. Description of the operation.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The progress of the operation. From 0 to StepCount
        /// </summary>
        public int Progress
        {
            get { return m_progress; }
            set
            {
                // The value is clamped to the range 0 to StepCount, and every assignment also
                // refreshes the label.
                if (value < 0)
                    m_progress = 0;
                else if (value > StepCount)
                    m_progress = StepCount;
                else
                    m_progress = value;
                UpdateLabel();
            }
        }

        private int m_progress;

        /// <summary>
        /// The priority of the operation. The progress tracker with highest priority will be shown. 
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// Removes progress tracker from the queue.
        /// </summary>
        public void Dispose()
        {
            lock (m_progTrackers)
            {
                // An unregistered instance does nothing here. Disposing any registered tracker
                // removes the shared bar, even when another tracker is the one showing.
                if (m_progTrackers.ContainsKey(this))
                {
                    if (m_tracker != null)
                    {
                        m_tracker.Item1.Dispose();
                        m_tracker = null;
                    }
                    object val;
                    m_progTrackers.TryRemove(this, out val);
                }
            }
        }

        /// <summary>
        /// Replace the progress trackers message.
        /// </summary>
        /// <param name="message"></param>
        public void SetMessage(string message)
        {
            lock (m_progTrackers)
            {
                if (m_progTrackers.ContainsKey(this))
                {
                    // Only trackers at the highest current priority may change the visible
                    // message. Equal priorities all qualify.
                    int currentMaxPriority = m_progTrackers.Keys.Max(p => p.Priority);
                    if (currentMaxPriority == Priority)
                    {
                        if (m_tracker == null)
                        {
                            m_tracker = this.CreateTracker();
                        }
                        m_tracker.Item1.Message = message;
                    }
                }
            }
        }

        /// <summary>
        /// Add a count to the process
        /// </summary>
        public void Increment()
        {
            this.Progress++;
        }

        public override bool Equals(object obj)
        {
            return obj is SharedProgressTracker && (((SharedProgressTracker)obj).Message == this.Message &&
                ((SharedProgressTracker)obj).StepCount == this.StepCount && ((SharedProgressTracker)obj).Priority == this.Priority && ((SharedProgressTracker)obj).m_document == m_document);
        }

        public override int GetHashCode()
        {
            // The document is left out of the hash. Equal trackers still hash equally, because
            // Equals compares a superset of these fields.
            return (Message.GetHashCode() * 31 + StepCount.GetHashCode()) * 31 + Priority.GetHashCode();
        }

        /// <summary>
        /// History of all trackers that have been initiated during the lifetime of the progress bar. 
        /// </summary>
        static ConcurrentDictionary<SharedProgressTracker, object> m_progTrackers = new ConcurrentDictionary<SharedProgressTracker, object>();

        /// <summary>
        /// The current shared process with highest priority.
        /// </summary>
        static Tuple<ProgressTracker, Document> m_tracker = null;

        private void UpdateLabel()
        {
            lock (m_progTrackers)
            {
                SimulationController ctrl = SimulationController.ActiveSimulationOrNull;
                bool docActive = ctrl != null && ctrl.Document == m_document;



                // A tracker is shown only if it is registered, holds the top priority and belongs
                // to the active simulation's document.
                if (m_progTrackers.ContainsKey(this) && ((m_progTrackers.Keys.Max(p => p.Priority) == Priority)) && docActive)
                {
                    if (m_tracker == null)
                    {
                        m_tracker = this.CreateTracker();
                    }

                    DateTime now = DateTime.Now;

                    TimeSpan diff = now - m_lastUpdate;

                    // The bar is periodically disposed and recreated, then filled in by the update
                    // below.
                    if (now > m_refreshTime)
                    {
                        m_tracker.Item1.Dispose();
                        m_tracker = CreateTracker();
                        m_refreshTime = DateTime.Now + TimeSpan.FromSeconds(120);
                    }

                    // Updates are throttled to one every 0.25 s per tracker, so rapid Increment
                    // calls do not flood the UI.
                    if (diff.TotalSeconds > 0.25)
                    {
                        SetProgress(m_tracker.Item1);
                        string concatinatedString = Concatenate(Priority, m_progTrackers);
                        m_tracker.Item1.Message = string.IsNullOrEmpty(concatinatedString) ? ConstructLabel(this) : concatinatedString;
                        m_lastUpdate = now;
                    }
                }
                else
                {
                    if (!docActive)
                    {
                        if (m_tracker != null)
                        {
                            // The bar is dropped only when it belongs to a document other than the
                            // active one. With no active simulation the document comparison is
                            // with null.
                            if (m_tracker.Item2 != ctrl?.Document)
                            {
                                m_tracker.Item1.Dispose();
                                m_tracker = null;
                            }
                        }
                    }
                }
            }
            
        }

        private void SetProgress(ProgressTracker tracker)
        {
            if (Progress < 0)
                tracker.Progress = 0;
            else if (Progress > tracker.StepCount)
                tracker.Progress = tracker.StepCount;
            else
                tracker.Progress = Progress;
        }
        
        private static string Concatenate(int priority, IDictionary<SharedProgressTracker, object> progTrackers)
        {
            // Joined labels are used only when more than one tracker at this priority has a
            // ConcatSymbol. Otherwise an empty string tells the caller to show a single label.
            if (progTrackers.Keys.Count(t => t.Priority == priority && !string.IsNullOrEmpty(t.ConcatSymbol)) > 1)
            {
                List<SharedProgressTracker> progTrackerList = progTrackers.Keys.Where(t => t.Priority == priority).ToList();
                SharedProgressTracker concatTracker = progTrackerList.Find(
                    delegate (SharedProgressTracker t)
                    {
                        return !string.IsNullOrEmpty(t.ConcatSymbol);
                    });
                progTrackerList.Remove(concatTracker);
                // The concat tracker needs so be the first in the string
                progTrackerList.Insert(0, concatTracker);

                string concatSymbol = concatTracker.ConcatSymbol;

                // The first tracker that has a symbol supplies the separator for all the labels,
                // for example "A (1 / 5) | B (2 / 3)".
                return string.Join(concatSymbol, progTrackerList.Select(l => ConstructLabel(l)));
            }
            return "";
        }

        private static string ConstructLabel(SharedProgressTracker progress)
        {
            if (progress.ShowProgressCount)
            {
                return String.Format("{0} ({1} / {2})", progress.Message, progress.Progress, progress.StepCount);
            }
            else
            {
                return progress.Message;
            }
        }
    }
}
