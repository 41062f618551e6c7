// Stands in for the physics engine's .NET bindings: the journal, a file of recorded sessions. A
// session keeps extra data (key/value) and frames: the time and the state of every body. The file is
// plain text, one record per line.
namespace agx
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>The recorded state of the simulation at one time.</summary>
    public class JournalFrame
    {
        internal class BodyState
        {
            public uint Id;
            public string Uuid, Name;
            public bool Enabled;
            public RigidBody.MotionControl Motion;
            public double[] Transform, Velocity, AngularVelocity;
        }

        internal double Time;
        internal readonly List<BodyState> Bodies = new List<BodyState>();

        /// <summary>
        /// Only rigid bodies are captured, with their id, uuid, name, enable flag, motion control,
        /// transform and velocities; constraints, geometries and other simulation state are not
        /// recorded, unlike an AGX journal, which records the whole simulation.
        /// </summary>
        internal static JournalFrame Capture(agxSDK.Simulation simulation)
        {
            JournalFrame f = new JournalFrame { Time = simulation.getTimeStamp() };
            foreach (RigidBody rb in simulation.Bodies)
            {
                f.Bodies.Add(new BodyState
                {
                    Id = rb.getId(),
                    Uuid = rb.S.Uuid.str(),
                    Name = rb.getName(),
                    Enabled = rb.getEnable(),
                    Motion = rb.getMotionControl(),
                    Transform = (double[])rb.S.Transform.Elements.Clone(),
                    Velocity = new[] { rb.S.Velocity.x, rb.S.Velocity.y, rb.S.Velocity.z },
                    AngularVelocity = new[] { rb.S.AngularVelocity.x, rb.S.AngularVelocity.y, rb.S.AngularVelocity.z }
                });
            }
            return f;
        }

        /// <summary>Puts the recorded state back on the bodies of the simulation (matched by id).</summary>
        internal void Restore(agxSDK.Simulation simulation)
        {
            Dictionary<uint, RigidBody> bodies = simulation.Bodies.ToDictionary(b => b.getId());
            foreach (BodyState s in Bodies)
            {
                RigidBody rb;
                if (!bodies.TryGetValue(s.Id, out rb))
                    continue;
                s.Apply(rb);
            }
            simulation.SetTime(Time);
        }
    }

    internal static class BodyStateExtensions
    {
        public static void Apply(this JournalFrame.BodyState s, RigidBody rb)
        {
            Array.Copy(s.Transform, rb.S.Transform.Elements, 16);
            rb.S.Velocity = new Vec3(s.Velocity[0], s.Velocity[1], s.Velocity[2]);
            rb.S.AngularVelocity = new Vec3(s.AngularVelocity[0], s.AngularVelocity[1], s.AngularVelocity[2]);
            rb.S.Enabled = s.Enabled;
        }
    }

    /// <summary>A recorded session of a journal.</summary>
    public class JournalSession
    {
        internal string Name;
        internal readonly Dictionary<string, string> Extra = new Dictionary<string, string>();
        internal readonly List<JournalFrame> Frames = new List<JournalFrame>();
        internal Journal Journal;

        public void recordExtraDataAsJSon(string key, string value)
        {
            Extra[key] = value;
            if (Journal != null)
                Journal.Save();
        }

        public string retrieveExtraDataAsJSon(string key)
        {
            string v;
            return Extra.TryGetValue(key, out v) ? v : "";
        }

        /// <summary>The session of the journal file, or null when file or session is missing.</summary>
        internal static JournalSession Load(string path, string session)
        {
            if (!File.Exists(path))
                return null;
            return JournalFile.Read(path).FirstOrDefault(s => s.Name == session);
        }

        /// <summary>Bodies as recorded in the first frame, with their recorded ids.</summary>
        internal List<RigidBody> CreateBodies()
        {
            List<RigidBody> bodies = new List<RigidBody>();
            if (Frames.Count == 0)
                return bodies;
            foreach (JournalFrame.BodyState s in Frames[0].Bodies)
            {
                RigidBody rb = new RigidBody(s.Name);
                rb.S.Id = s.Id;
                rb.S.Uuid = Uuid.Parse(s.Uuid);
                rb.S.Motion = s.Motion;
                s.Apply(rb);
                bodies.Add(rb);
            }
            return bodies;
        }
    }

    /// <summary>Reads and writes journal files.</summary>
    internal static class JournalFile
    {
        private const string Header = "journal 1";

        private static string F(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        private static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        private static string B64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? "")); }

        private static string Text(string b64) { return Encoding.UTF8.GetString(Convert.FromBase64String(b64)); }

        public static void Write(string path, IEnumerable<JournalSession> sessions)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (StreamWriter w = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                w.WriteLine(Header);
                foreach (JournalSession s in sessions)
                {
                    w.WriteLine("session " + B64(s.Name));
                    foreach (KeyValuePair<string, string> e in s.Extra)
                        w.WriteLine("extra " + B64(e.Key) + " " + B64(e.Value));
                    foreach (JournalFrame f in s.Frames)
                    {
                        w.WriteLine("frame " + F(f.Time));
                        foreach (JournalFrame.BodyState b in f.Bodies)
                            w.WriteLine(string.Join(" ", new[] { "body", b.Id.ToString(CultureInfo.InvariantCulture), b.Uuid, b.Enabled ? "1" : "0", ((int)b.Motion).ToString(CultureInfo.InvariantCulture), B64(b.Name) }
                                .Concat(b.Transform.Concat(b.Velocity).Concat(b.AngularVelocity).Select(F))));
                    }
                }
            }
        }

        public static List<JournalSession> Read(string path)
        {
            List<JournalSession> sessions = new List<JournalSession>();
            JournalSession current = null;
            JournalFrame frame = null;
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0] != Header)
                throw new InvalidDataException("Not a journal file: " + path);
            foreach (string line in lines.Skip(1))
            {
                string[] t = line.Split(' ');
                switch (t[0])
                {
                    case "session":
                        sessions.Add(current = new JournalSession { Name = Text(t[1]) });
                        break;
                    case "extra":
                        current.Extra[Text(t[1])] = Text(t[2]);
                        break;
                    case "frame":
                        current.Frames.Add(frame = new JournalFrame { Time = D(t[1]) });
                        break;
                    case "body":
                        double[] v = t.Skip(6).Select(D).ToArray();
                        frame.Bodies.Add(new JournalFrame.BodyState
                        {
                            Id = uint.Parse(t[1], CultureInfo.InvariantCulture),
                            Uuid = t[2],
                            Enabled = t[3] == "1",
                            Motion = (RigidBody.MotionControl)int.Parse(t[4], CultureInfo.InvariantCulture),
                            Name = Text(t[5]),
                            Transform = v.Take(16).ToArray(),
                            Velocity = v.Skip(16).Take(3).ToArray(),
                            AngularVelocity = v.Skip(19).Take(3).ToArray()
                        });
                        break;
                }
            }
            return sessions;
        }
    }

    /// <summary>The session names of a journal file.</summary>
    public class FileJournal
    {
        private readonly Journal m_journal;

        internal FileJournal(Journal journal) { m_journal = journal; }

        public void listSessionNames(NameVector names)
        {
            names.Clear();
            names.AddRange(m_journal.Sessions.Select(s => s.Name));
        }
    }

    /// <summary>A journal file: its sessions and the current one.</summary>
    public class Journal : Referenced
    {
        public enum ArchiveFormat
        {
            FILEJOURNAL_ARCHIVE_FORMAT
        }

        internal readonly string Path;
        internal readonly List<JournalSession> Sessions;
        private JournalSession m_current;
        private bool m_incremental;

        /// <summary>Opens an existing journal file; throws when it cannot be read.</summary>
        public Journal(string path, ArchiveFormat format)
        {
            Path = path;
            Sessions = JournalFile.Read(path);
            foreach (JournalSession s in Sessions)
                s.Journal = this;
            m_current = Sessions.FirstOrDefault();
        }

        /// <summary>
        /// A journal to record into: the file's sessions, if any, and a new empty session. Without a
        /// path the journal is kept in memory only.
        /// </summary>
        internal Journal(string path, string session)
        {
            Path = path;
            Sessions = path != null && File.Exists(path) ? JournalFile.Read(path) : new List<JournalSession>();
            Sessions.RemoveAll(s => s.Name == session);
            Sessions.Add(m_current = new JournalSession { Name = session });
            foreach (JournalSession s in Sessions)
                s.Journal = this;
        }

        public FileJournal getFileJournal() { return new FileJournal(this); }

        public JournalSession getCurrentSession() { return m_current; }

        public JournalSession setCurrentSession(string name)
        {
            JournalSession s = Sessions.FirstOrDefault(x => x.Name == name);
            if (s != null)
                m_current = s;
            return s;
        }

        public bool renameCurrentSession(string name)
        {
            if (m_current == null || string.IsNullOrEmpty(name) || Sessions.Any(s => s.Name == name))
                return false;
            m_current.Name = name;
            Save();
            return true;
        }

        public bool removeSession(string name)
        {
            JournalSession s = Sessions.FirstOrDefault(x => x.Name == name);
            if (s == null)
                return false;
            Sessions.Remove(s);
            if (m_current == s)
                m_current = Sessions.FirstOrDefault();
            Save();
            return true;
        }

        public void setEnableIncrementalStructure(bool enable) { m_incremental = enable; }

        internal void Save()
        {
            if (Path != null)
                JournalFile.Write(Path, Sessions);
        }
    }
}
