// Stands in for the physics engine's .NET bindings (agxSDK): the simulation controller. It steps its
// simulation on a run loop thread (play/pause/single steps), calls the step and error callbacks,
// records frames into a journal and plays them back, jumping to any recorded frame.
namespace agxSDK
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using agx;

    public class SimulationController : Referenced
    {
        private readonly object m_access = new object();
        private readonly object m_signal = new object();
        private readonly List<CallbackWrapper_Real> m_preStep = new List<CallbackWrapper_Real>();
        private readonly List<CallbackWrapper_Real> m_postStep = new List<CallbackWrapper_Real>();
        private readonly List<CallbackWrapper_String> m_error = new List<CallbackWrapper_String>();
        private readonly int m_port;
        private Simulation m_simulation = new Simulation();
        private System.Threading.Thread m_loop;
        private bool m_playing, m_stop, m_realTime, m_repeat, m_recording, m_playback;
        private int m_pendingSteps;
        private Journal m_journal = new Journal(null, "");
        private JournalSession m_session;
        private int m_current = -1;
        private double m_frequency = 60;
        private int m_remotePort = -1;
        private bool m_saveScene, m_statistics;

        public SimulationController() { m_session = m_journal.getCurrentSession(); }

        /// <summary>
        /// In this stub, startRemoteServer and blocking are ignored: only the port is kept and no
        /// server is started, whereas the engine starts a remote server on that port when asked.
        /// </summary>
        public SimulationController(bool startRemoteServer, ushort port, bool blocking) : this() { m_port = port; }

        public Simulation getSimulation() { return m_simulation; }

        public int getPort() { return m_port; }

        /// <summary>
        /// Only the port is stored and nothing reads it. No command server is started here, unlike
        /// the engine, and getPort still reports the constructor's port.
        /// </summary>
        public void setupRemoteCommandServer(int port, bool blocking) { m_remotePort = port; }

        public void setSaveSceneToDisk(bool flag) { m_saveScene = flag; }

        /// <summary>
        /// The flag is only stored in this stub. Simulation.Step updates the statistics listener on
        /// every step either way, whereas in the engine this switch turns statistics collection on
        /// or off.
        /// </summary>
        public void setEnableSimulationStatisticsListener(bool flag) { m_statistics = flag; }

        public void signalSceneChanged() { }

        public void setRealTimeSync(bool flag) { m_realTime = flag; }

        public void registerPreStepSignalCallback(CallbackWrapper_Real callback) { lock (m_preStep) m_preStep.Add(callback); }

        public void registerPostStepSignalCallback(CallbackWrapper_Real callback) { lock (m_postStep) m_postStep.Add(callback); }

        public void unregisterPostStepSignalCallback(CallbackWrapper_Real callback) { lock (m_postStep) m_postStep.Remove(callback); }

        public void registerErrorSignalCallback(CallbackWrapper_String callback) { lock (m_error) m_error.Add(callback); }

        public void requestExclusiveAccess() { System.Threading.Monitor.Enter(m_access); }

        public void relinquishExclusiveAccess() { System.Threading.Monitor.Exit(m_access); }

        /// <summary>Replaces the simulation by a new, empty one.</summary>
        public void clearSimulation()
        {
            lock (m_access)
            {
                m_simulation = new Simulation();
                m_simulation.SetJournal(m_journal);
            }
        }

        /// <summary>Drops the journal and replaces the simulation by a new, empty one.</summary>
        public void clear()
        {
            lock (m_access)
            {
                m_simulation = new Simulation();
                m_journal = new Journal(null, "");
                m_session = m_journal.getCurrentSession();
                m_recording = m_playback = false;
                m_current = -1;
            }
        }

        /// <summary>
        /// In this stub the three vectors are always emptied and false is returned, so no contacts
        /// are ever reported, whereas the engine fills them from the simulation's contacts.
        /// </summary>
        public bool getContacts(Vec3StdVector points, Vec3StdVector normals, RealStdVector depths)
        {
            points.Clear();
            normals.Clear();
            depths.Clear();
            return false;
        }

        /// <summary>
        /// This is a fixed zero in this stub, which solves no contacts, whereas the engine counts
        /// the directly solved contacts.
        /// </summary>
        public uint calculateDirectSolvedContacts() { return 0; }

        // ---- run loop -------------------------------------------------------------------------

        public void startRunLoopThread()
        {
            lock (m_signal)
            {
                if (m_loop != null)
                    return;
                m_stop = false;
                m_loop = new System.Threading.Thread(RunLoop) { IsBackground = true, Name = "Simulation run loop" };
                m_loop.Start();
            }
        }

        public void stopRunLoop()
        {
            System.Threading.Thread loop;
            lock (m_signal)
            {
                m_stop = true;
                m_playing = false;
                loop = m_loop;
                m_loop = null;
                System.Threading.Monitor.PulseAll(m_signal);
            }
            if (loop != null && loop != System.Threading.Thread.CurrentThread)
                loop.Join();
        }

        public void play() { play(false); }

        public void play(bool temporary)
        {
            lock (m_signal)
            {
                m_playing = true;
                System.Threading.Monitor.PulseAll(m_signal);
            }
        }

        public void pause() { pause(false); }

        public void pause(bool temporary)
        {
            lock (m_signal)
                m_playing = false;
            if (!temporary)
                SaveJournal();
        }

        public bool isRunning() { return m_playing; }

        /// <summary>One step: on the run loop when asynchronous and the loop runs, else here and now.</summary>
        public void singleStep(bool asynchronous)
        {
            if (asynchronous && m_loop != null)
            {
                lock (m_signal)
                {
                    m_pendingSteps++;
                    System.Threading.Monitor.PulseAll(m_signal);
                }
            }
            else
            {
                DoStep();
            }
        }

        private void RunLoop()
        {
            while (true)
            {
                lock (m_signal)
                {
                    while (!m_stop && !m_playing && m_pendingSteps == 0)
                        System.Threading.Monitor.Wait(m_signal);
                    if (m_stop)
                        return;
                    if (!m_playing)
                        m_pendingSteps--;
                }
                DateTime start = DateTime.UtcNow;
                DoStep();
                if (m_realTime)
                {
                    TimeSpan rest = TimeSpan.FromSeconds(m_simulation.getTimeStep()) - (DateTime.UtcNow - start);
                    if (rest > TimeSpan.Zero)
                        System.Threading.Thread.Sleep(rest);
                }
            }
        }

        /// <summary>A simulation step (or, in playback, the next recorded frame) with its callbacks.</summary>
        private void DoStep()
        {
            double time;
            try
            {
                lock (m_access)
                {
                    time = m_simulation.getTimeStamp();
                    Call(m_preStep, time);
                    if (m_playback)
                    {
                        if (!NextFrame())
                            return;
                    }
                    else
                    {
                        m_simulation.Step();
                        Record();
                    }
                    time = m_simulation.getTimeStamp();
                }
                Call(m_postStep, time);
            }
            catch (Exception e)
            {
                lock (m_signal)
                    m_playing = false;
                List<CallbackWrapper_String> callbacks;
                lock (m_error)
                    callbacks = m_error.ToList();
                foreach (CallbackWrapper_String c in callbacks)
                    c.callback(this, e.Message);
            }
        }

        private void Call(List<CallbackWrapper_Real> list, double time)
        {
            List<CallbackWrapper_Real> callbacks;
            lock (list)
                callbacks = list.ToList();
            foreach (CallbackWrapper_Real c in callbacks)
                c.callback(this, time);
        }

        // ---- journal --------------------------------------------------------------------------

        public Journal getJournal() { return m_journal; }

        public string getCurrentSessionName() { return m_session == null ? "" : m_session.Name; }

        /// <summary>
        /// The journal keeps one frame per simulation step, so it cannot record more often than the
        /// simulation steps: the frequency given, at most the step frequency, is returned.
        /// </summary>
        public double setJournalFrequency(double frequency)
        {
            m_frequency = Math.Min(frequency, 1.0 / m_simulation.getTimeStep());
            return m_frequency;
        }

        /// <summary>Starts recording the simulation into a new session of the journal file at path.</summary>
        public bool startRecording(string configuration, string path, string session)
        {
            lock (m_access)
            {
                try
                {
                    m_journal = new Journal(path, session);
                    m_session = m_journal.getCurrentSession();
                    m_journal.Save();
                }
                catch (Exception)
                {
                    return false;
                }
                m_simulation.SetJournal(m_journal);
                m_recording = true;
                m_playback = false;
                Record();
                return true;
            }
        }

        /// <summary>Continues recording into the named session after the current frame.</summary>
        public void resumeRecording(string session, string configuration)
        {
            lock (m_access)
            {
                if (m_journal == null)
                    return;
                m_session = m_journal.setCurrentSession(session) ?? m_session;
                if (m_session != null && m_current >= 0 && m_current < m_session.Frames.Count - 1)
                    m_session.Frames.RemoveRange(m_current + 1, m_session.Frames.Count - m_current - 1);
                m_recording = m_session != null;
                m_playback = false;
            }
        }

        /// <summary>Stops recording and switches to playback of the recorded frames.</summary>
        public bool stopRecording(bool jumpBack, bool save)
        {
            lock (m_access)
            {
                if (!m_recording || m_session == null)
                    return false;
                m_recording = false;
                m_playback = true;
                if (save)
                    m_journal.Save();
                if (jumpBack)
                    Jump(0);
                return true;
            }
        }

        /// <summary>
        /// Opens a session of a journal file for playback into this controller's simulation: recorded
        /// bodies that the simulation has (same id) are played back, the others are created.
        /// </summary>
        public bool openJournal(string path, string session, bool playback) { return openJournal(path, session, playback, true); }

        public bool openJournal(string path, string session, bool playback, bool attach)
        {
            lock (m_access)
            {
                Journal journal;
                try
                {
                    journal = new Journal(path, Journal.ArchiveFormat.FILEJOURNAL_ARCHIVE_FORMAT);
                }
                catch (Exception)
                {
                    return false;
                }
                JournalSession s = journal.setCurrentSession(session);
                if (s == null || s.Frames.Count == 0)
                    return false;
                m_journal = journal;
                m_session = s;
                m_recording = false;
                m_playback = true;
                HashSet<uint> present = new HashSet<uint>(m_simulation.Bodies.Select(b => b.getId()));
                foreach (RigidBody rb in s.CreateBodies().Where(b => !present.Contains(b.getId())))
                    m_simulation.add(rb);
                m_simulation.SetJournal(journal);
                if (attach)
                    Jump(0);
                return true;
            }
        }

        /// <summary>Puts the simulation on the first frame of the opened session.</summary>
        public void attach()
        {
            lock (m_access)
            {
                if (m_session != null && m_session.Frames.Count > 0)
                    Jump(Math.Max(0, m_current));
            }
        }

        /// <summary>True when a session is open and its frames hold every body of the first frame.</summary>
        public bool sanityCheck()
        {
            lock (m_access)
            {
                if (m_session == null || m_session.Frames.Count == 0)
                    return false;
                HashSet<uint> ids = new HashSet<uint>(m_session.Frames[0].Bodies.Select(b => b.Id));
                return m_session.Frames.All(f => f.Bodies.Count == ids.Count && f.Bodies.All(b => ids.Contains(b.Id)));
            }
        }

        public void endPlayback(bool dirty)
        {
            lock (m_access)
                m_playback = false;
        }

        public ulong getFirstFrameIndex() { return 0; }

        public ulong getLastFrameIndex() { return m_session == null || m_session.Frames.Count == 0 ? 0 : (ulong)(m_session.Frames.Count - 1); }

        public ulong getCurrentFrameIndex() { return m_current < 0 ? 0 : (ulong)m_current; }

        public double getTime() { return m_simulation.getTimeStamp(); }

        public double getLastFrameTimeStamp()
        {
            return m_session == null || m_session.Frames.Count == 0 ? 0 : m_session.Frames[m_session.Frames.Count - 1].Time;
        }

        /// <summary>Restores a recorded frame; the post-step callbacks see it like a step.</summary>
        public bool jumpToFrame(uint frame)
        {
            double time;
            lock (m_access)
            {
                if (m_session == null || frame >= m_session.Frames.Count)
                    return false;
                Jump((int)frame);
                time = m_simulation.getTimeStamp();
            }
            Call(m_postStep, time);
            return true;
        }

        /// <summary>Drops the frames after the given one.</summary>
        public bool truncate(ulong frame)
        {
            lock (m_access)
            {
                if (m_session == null || frame >= (ulong)m_session.Frames.Count)
                    return false;
                m_session.Frames.RemoveRange((int)frame + 1, m_session.Frames.Count - (int)frame - 1);
                m_current = Math.Min(m_current, (int)frame);
                m_journal.Save();
                return true;
            }
        }

        public void setRepeat(bool repeat) { m_repeat = repeat; }

        public void startTrack()
        {
            if (m_playback)
                play();
        }

        public void stopTrack()
        {
            if (m_playback)
                pause();
        }

        public bool isTrackRunning() { return m_playback && m_playing; }

        public void recordExtraData(string key, string value)
        {
            if (m_session != null)
                m_session.recordExtraDataAsJSon(key, value);
        }

        public string retrieveExtraData(string key) { return m_session == null ? "" : m_session.retrieveExtraDataAsJSon(key); }

        private void Jump(int frame)
        {
            m_session.Frames[frame].Restore(m_simulation);
            m_current = frame;
        }

        /// <summary>Playback: the next frame, wrapping with repeat, pausing at the end.</summary>
        private bool NextFrame()
        {
            if (m_session == null || m_session.Frames.Count == 0)
                return false;
            int next = m_current + 1;
            if (next >= m_session.Frames.Count)
            {
                if (!m_repeat)
                {
                    lock (m_signal)
                        m_playing = false;
                    return false;
                }
                next = 0;
            }
            Jump(next);
            return true;
        }

        /// <summary>Recording: keeps a frame of the simulation's state (one per step).</summary>
        private void Record()
        {
            if (!m_recording || m_session == null)
                return;
            m_session.Frames.Add(JournalFrame.Capture(m_simulation));
            m_current = m_session.Frames.Count - 1;
        }

        private void SaveJournal()
        {
            lock (m_access)
            {
                if (m_journal != null && m_recording)
                    m_journal.Save();
            }
        }
    }
}
