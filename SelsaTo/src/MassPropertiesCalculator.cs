/*
 * Computes mass properties for queued design bodies and stores them in a shared cache, either
 * blocking the caller or on a background task. Callers Post keys into a pool. Complete or
 * CompleteSynchronous cancels any running task, snapshots the pooled keys not yet cached, and runs
 * DoCalculations over them, which caches results, removes keys from the pool and advances a
 * progress tracker. Between bodies the loop sleeps briefly, and pauses longer after Sleep or a
 * session change. Cache removals prune the pool, and completion is signalled through
 * CalculationFinishedEvent.
 */
using SpaceClaim.Api.V251;

using SelsaTo.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace SelsaTo
{
    /// <summary>
    /// Calculates and holds all mass properties of all DesignBodyMesh
    /// in the SpaceClaim document.
    /// </summary>
    public class MassPropertiesCalculator
    {
        public event EventHandler<FinnishedEventArgs> CalculationFinishedEvent;
        /// <summary>
        /// Post adds keys with a null value and only the keys are read here; it is concurrent
        /// because Post, cache events and a background loop may all touch it at once.
        /// </summary>
        public ConcurrentDictionary<DesignBodyKey, object> m_designBodiesPool;
        public bool IsCalculating { get; private set; }

        private MassPropertiesCache m_cache;

        /// <summary>
        /// Throttle after each freshly calculated body: 20 ms by default, and 0 during
        /// CompleteSynchronous so the blocking run is not slowed.
        /// </summary>
        private int SleepDurationMs { get; set; }
        /// <summary>
        /// One-shot extra pause: Sleep or a session change sets it to 100 ms, and
        /// PauseCurrentThread zeroes it, so each request delays the loop once.
        /// </summary>
        private TimeSpan m_pauseTime;
        /// <summary>
        /// Running background tasks with their cancellation sources, guarded by locking this list
        /// and drained by Cancel.
        /// </summary>
        private List<Tuple<Task, CancellationTokenSource>> m_backgroundTasks;

        private readonly static TimeSpan DEFAULT_PAUSE_DURATION = TimeSpan.FromMilliseconds(100);
        private readonly static TimeSpan DEFAULT_SLEEP_DURATION = TimeSpan.FromMilliseconds(20);

        /// <summary>
        /// Because this wait checks the token, a later Complete that cancels the task within these
        /// 3 s ends it before any body is calculated.
        /// </summary>
        private readonly static TimeSpan CALCULATION_DELAY = TimeSpan.FromSeconds(3);

        public class FinnishedEventArgs : EventArgs
        {
            public DynamicsObjects DynamicsObjects { get; set; }
        }

        public MassPropertiesCalculator(MassPropertiesCache cache)
        {
            m_cache = cache;
            m_designBodiesPool = new ConcurrentDictionary<DesignBodyKey, object>();
            m_backgroundTasks = new List<Tuple<Task, CancellationTokenSource>>();
            ResetSleepDuration();
            m_cache.DesignBodyRemoved += DesignBodyRemoved;
            Application.SessionChanged += OnSessionChanged;
        }

        /// <summary>
        /// Null and already cached keys are ignored; TryAdd also ignores duplicates, so posting the
        /// same key twice queues it once.
        /// </summary>
        public void Post(DesignBodyKey designBody)
        {
            if (designBody != null
                && !m_cache.Has(designBody))
            {
                m_designBodiesPool.TryAdd(designBody, null);
            }
        }

        public void Cancel()
        {
            List<Tuple<Task, CancellationTokenSource>> tasks;
            // The collection "is" thread-safe but the Task itself
            // needs to finnish before another one can run, even
            // if it is cancelled.
            lock (m_backgroundTasks)
            {
                // Snapshot and clear under the lock, so tasks added after this point are neither
                // cancelled nor waited on here.
                tasks = m_backgroundTasks.ToList();
                m_backgroundTasks.Clear();
            }
            // Cancellation is requested outside the lock; a running loop notices it before the
            // next body or during a pause, and a task cancelled before it started makes WaitAll
            // throw AggregateException, caught below.
            tasks.ForEach((task) => task.Item2.Cancel());
            try
            {
                Task.WaitAll(tasks.Select((task) => task.Item1).ToArray());
            }
            // Interacting with meshes while calculating can 
            // cause problems. The threads needs to be cancelled.
            // These exceptions are thrown as a consequence of
            // this.
            catch (ObjectDisposedException)
            {
                Logger.Info(null, "ObjectDisposedException");
            }
            catch (ArgumentNullException)
            {
                Logger.Info(null, "ArgumentNullException");
            }
            catch (ArgumentException)
            {
                Logger.Info(null, "ArgumentException");
            }
            catch (AggregateException)
            {
                Logger.Info(null, "AggregateException");
            }
        }

        public void CompleteSynchronous(DynamicsObjects dos)
        {
            // Unlike Complete, an empty pool raises no finished event here.
            if (!HasBodies()) return;

            Cancel();
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken cancellationToken = cts.Token;
            // Disables only the per-body throttle; a pending m_pauseTime still applies, and
            // ResetSleepDuration restores 20 ms at the end.
            SleepDurationMs = 0;
            // Only uncached keys are processed: a pool of {A, B} with A cached gives {B} and a
            // tracker total of 1.
            HashSet<DesignBodyKey> designBodies = new HashSet<DesignBodyKey>(m_designBodiesPool.Keys.Where((body) => !m_cache.Has(body)));
            using (SharedProgressTracker tracker = SharedProgressTracker.Create(dos.Document, Resources.CenterOfMassCalculationMessage, designBodies.Count, 0))
            {
                IsCalculating = true;
                DoCalculations(cancellationToken, tracker, designBodies);
                IsCalculating = false;
            }
            // Raised on the calling thread with the caller's objects, whereas the asynchronous
            // path reloads them from the document.
            CalculationFinishedEvent?.Invoke(this, new FinnishedEventArgs { DynamicsObjects = dos });
            ResetSleepDuration();
        }

        private void ResetSleepDuration()
        {
            SleepDurationMs = (int)DEFAULT_SLEEP_DURATION.TotalMilliseconds;
        }

        public void Complete(DynamicsObjects dos)
        {
            // An empty pool still notifies listeners that calculation is finished.
            if (!HasBodies())
            {
                DoCalculationFinishedEvent(dos.Document);
                return;
            }

            Cancel();
            CancellationTokenSource cts = new CancellationTokenSource();
            CancellationToken cancellationToken = cts.Token;
            HashSet<DesignBodyKey> designBodies = new HashSet<DesignBodyKey>(m_designBodiesPool.Keys.Where((body) => !m_cache.Has(body)));

            // The token passed to Task.Run keeps the task from starting if it is cancelled first;
            // once running, the body checks the token itself.
            Task lastTask = Task.Run(() =>
            {
                IsCalculating = true;
                using (SharedProgressTracker tracker = SetupAsyncCalculations(dos.Document, cancellationToken, designBodies))
                {
                    // Only a loop that ran to the end raises the event; a cancelled run stays
                    // silent and leaves its unprocessed keys pooled for the next Complete.
                    if (DoCalculations(cancellationToken, tracker, designBodies))
                    {
                        IsCalculating = false;
                        DoCalculationFinishedEvent(dos.Document);
                    }
                }
                IsCalculating = false;
            }, cancellationToken);
            // Registered after starting, so a following Cancel can cancel and wait for it.
            lock (m_backgroundTasks)
            {
                m_backgroundTasks.Add(new Tuple<Task, CancellationTokenSource>(lastTask, cts));
            }
        }

        private void DoCalculationFinishedEvent(Document document)
        {
            // Dynamics objects are reloaded from the document inside the invoked delegate; a null
            // document raises nothing.
            SpaceClaimUtils.BeginInvokeIfNeeded(() =>
            {
                if (document != null)
                {
                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(document);
                    CalculationFinishedEvent?.Invoke(this, new FinnishedEventArgs { DynamicsObjects = dos });
                }
            });
        }

        /// <summary>
        /// Single-body path: on a cache miss it calculates, records timing, logs any non-success
        /// status, caches the result even when it is null, and drops the key from the pool.
        /// </summary>
        public MassProperties GetOrCalculate(DesignBodyKey dBodyMesh)
        {
            if (dBodyMesh == null)
            {
                return null;
            }

            if (!m_cache.Has(dBodyMesh))
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                MassProperties massProps = Calculate(dBodyMesh, out CalculationStatus status);
                m_cache.GeometryComplexity.Add(dBodyMesh.DesignBodyMesh, stopwatch.Elapsed);
                if (status != CalculationStatus.SUCCESS)
                {
                    LogStatus(dBodyMesh, status);
                }
                m_cache.Put(dBodyMesh, massProps, stopwatch.Elapsed);
                m_designBodiesPool.TryRemove(dBodyMesh, out _);
                return massProps;
            }
            return m_cache.Get(dBodyMesh);
        }

        /// <summary>
        /// Adds a 100 ms pause after the body being calculated; it does not stop a run.
        /// </summary>
        public void Sleep()
        {
            m_pauseTime = DEFAULT_PAUSE_DURATION;
        }

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            m_pauseTime = DEFAULT_PAUSE_DURATION;
        }

        /// <summary>
        /// SUCCESS, ISDESIGNMESH and ISREMOVED fall through to default and log nothing.
        /// </summary>
        private void LogStatus(DesignBodyKey dBodyMeshKey, CalculationStatus status)
        {
            DesignBodyMesh dBodyMesh = dBodyMeshKey.DesignBodyMesh;

            switch (status)
            {
                case CalculationStatus.ISOPEN:
                    Logger.Warning(dBodyMesh?.Document, "DesignBody in DesignBodyMesh is open and has no MassProperties. The geometry is not closed." + dBodyMeshKey.ToString());
                    break;
                case CalculationStatus.ISEMPTY:
                    Logger.Warning(dBodyMesh?.Document, "DesignBody/DesignMesh in DesignBodyMesh is invalid, MassProperties is null. The geometry is empty." + dBodyMeshKey.ToString());
                    break;
                case CalculationStatus.CAUGHT_EXCEPTION:
                    Logger.Warning(dBodyMesh?.Document, "MassProperties of DesignBody in DesignBodyMesh threw an exception. " + dBodyMeshKey.ToString());
                    break;
                default:
                    break;
            }
        }

        private bool HasBodies()
        {
            return m_designBodiesPool.Count > 0;
        }

        /// <summary>
        /// Waits CALCULATION_DELAY on the worker, then creates the tracker through
        /// BeginInvokeIfNeeded and polls in 20 ms slices; returns null when cancelled first.
        /// </summary>
        private SharedProgressTracker SetupAsyncCalculations(Document doc, CancellationToken cancellationToken, HashSet<DesignBodyKey> designBodies)
        {
            PauseCurrentThread(cancellationToken, CALCULATION_DELAY);
            AutoResetEvent progressBarCreated = new AutoResetEvent(false);
            SharedProgressTracker progressTracker = null;
            SpaceClaimUtils.BeginInvokeIfNeeded(() =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    progressTracker = SharedProgressTracker.Create(doc, Resources.CenterOfMassCalculationMessage, designBodies.Count, 0);
                }
                // Signalled in both branches; the loop below also rechecks progressTracker, so a
                // wait that times out just before the assignment only costs another slice.
                progressBarCreated.Set();
            });
            while (progressTracker == null && !cancellationToken.IsCancellationRequested)
            {
                progressBarCreated.WaitOne((int)DEFAULT_SLEEP_DURATION.TotalMilliseconds);
            }
            return progressTracker;
        }

        private void PauseCurrentThread(CancellationToken cancellationToken, TimeSpan duration)
        {
            // Clearing first makes a requested pause one-shot, since the caller already passed
            // m_pauseTime by value; a Sleep during this pause applies after the next body.
            m_pauseTime = TimeSpan.FromMilliseconds(0);
            if (duration.TotalMilliseconds > 0)
            {
                for (int count = 0; count < 20; count++)
                {
                    // Twenty slices allow cancellation checks: 3 s gives 150 ms slices and 100 ms
                    // gives 5 ms; with integer division, durations under 20 ms sleep 0 per slice.
                    Thread.Sleep((int)duration.TotalMilliseconds / 20);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only on cancellation, checked before each body. Each key is rechecked
        /// against the pool and cache, because removals, GetOrCalculate or another run may have
        /// handled it since the snapshot.
        /// </summary>
        private bool DoCalculations(CancellationToken cancellationToken, SharedProgressTracker progressTracker, HashSet<DesignBodyKey> designBodies)
        {
            foreach (DesignBodyKey body in designBodies)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }
                bool fromCalculation = false;
                if (m_designBodiesPool.ContainsKey(body) && !m_cache.Has(body))
                {
                    fromCalculation = true;
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    MassProperties massProp = Calculate(body, out CalculationStatus status);
                    m_cache.GeometryComplexity.Add(body.DesignBodyMesh, stopwatch.Elapsed);
                    if (status == CalculationStatus.SUCCESS || status == CalculationStatus.ISDESIGNMESH)
                    {
                        // Design meshes are stored with null properties alongside successes; other
                        // statuses are only logged, not stored.
                        m_cache.Put(body, massProp, stopwatch.Elapsed);
                    }
                    else
                    {
                        LogStatus(body, status);
                    }
                }
                // Removed whether calculated, skipped or failed, so a failed body is retried only
                // if posted again.
                m_designBodiesPool.TryRemove(body, out _);
                progressTracker?.Increment();
                // Only bodies actually calculated are throttled; skipped keys move on at once.
                if (fromCalculation && SleepDurationMs > 0)
                {
                    Thread.Sleep(SleepDurationMs);
                }
                PauseCurrentThread(cancellationToken, m_pauseTime);
            }
            return true;
        }

        /// <summary>
        /// AllRemoved empties the whole queue; a single removal drops its key, so a pending run
        /// skips it at the pool check.
        /// </summary>
        private void DesignBodyRemoved(object sender, MassPropertiesCache.MassPropertiesCacheEvent e)
        {
            if (e.AllRemoved)
            {
                m_designBodiesPool.Clear();
            }
            else if (e.DesignBodyRemoved != null)
            {
                if (m_designBodiesPool.ContainsKey(e.DesignBodyRemoved))
                {
                    m_designBodiesPool.TryRemove(e.DesignBodyRemoved, out _);
                }
            }
        }

        /// <summary>
        /// Outcome of Calculate; only SUCCESS comes with properties, every other status returns
        /// null.
        /// </summary>
        public enum CalculationStatus
        {
            SUCCESS,
            ISOPEN,
            ISEMPTY,
            ISDESIGNMESH,
            CAUGHT_EXCEPTION,
            ISREMOVED
        }

        /// <summary>
        /// Checks run in order: closed design body gives SUCCESS, design mesh ISDESIGNMESH, invalid
        /// ISEMPTY, otherwise ISOPEN. An exception gives CAUGHT_EXCEPTION while the document and
        /// object are still valid, and ISREMOVED when they are not.
        /// </summary>
        private static MassProperties Calculate(DesignBodyKey dBodyMeshKey, out CalculationStatus status)
        {
            DesignBodyMesh dBodyMesh = dBodyMeshKey.DesignBodyMesh;

            try
            {
                MassProperties calculated;
                if (dBodyMesh.IsClosed() && dBodyMesh.IsDesignBody)
                {
                    calculated = ((IHasMassProperties)dBodyMesh.DesignBody).MassProperties;
                    status = CalculationStatus.SUCCESS;
                }
                else if (dBodyMesh.IsDesignMesh)
                {
                    calculated = null;
                    status = CalculationStatus.ISDESIGNMESH;
                }
                else if (!SpaceClaimUtils.IsValid(dBodyMesh))
                {
                    status = CalculationStatus.ISEMPTY;
                    calculated = null;
                }
                else
                {
                    status = CalculationStatus.ISOPEN;
                    calculated = null;
                }
                return calculated;
            }
            catch (Exception e)
            {
                if (dBodyMesh.Document != null
                    && SpaceClaimUtils.IsValid(dBodyMesh.Document)
                    && dBodyMesh.DocObject != null
                    && SpaceClaimUtils.IsValid(dBodyMesh.DocObject))
                {
                    status = CalculationStatus.CAUGHT_EXCEPTION;
                    Logger.Warning(dBodyMesh.Document, "MassPropertiesCalculator.Calculate caught an exception in CAD kernel: {0} - {1}", e.GetType().ToString(), e.Message);
                }
                else
                {
                    status = CalculationStatus.ISREMOVED;
                }
                return null;
            }
        }
    }
}
