/*
 * Manages one agx.Journal through a shared static Manager. LoadJournal disposes any open journal,
 * stores the new disk path and opens the file. While no journal is loaded, the session methods
 * return an empty list, null or false. The nested RecordJournalPathHandler keeps a static map of
 * recording paths per SimulationController, falling back to a path derived from the controller's
 * document.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SelsaTo.Extensibility
{
    public class JournalManager
    {
        /// <summary>
        /// Shared instance. The constructor is public, so other instances with their own state can
        /// exist.
        /// </summary>
        public static JournalManager Manager = new JournalManager();

        private agx.Journal m_journal;
        private string m_journalPath;
        
        public JournalManager()
        {
            m_journal = null;
            m_journalPath = "";
        }


        public bool LoadJournal(string diskPath)
        {
            // Any previous journal is disposed first. The new path is stored even if opening then
            // fails, so ReloadJournal can retry that path later.
            ClearJournal();
            m_journalPath = diskPath;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            try
            {
                m_journal = new agx.Journal(diskPath, agx.Journal.ArchiveFormat.FILEJOURNAL_ARCHIVE_FORMAT);
            }
            catch (System.Exception ex)
            {
                // An exception from opening is reported to the user and leaves m_journal null, so
                // the method returns false instead of throwing.
                Logger.WarnUser(controller, "Could not open specified journal-file: {0}", ex.Message);
            }

            if (m_journal == null)
            {
                return false;
            }
            return true;
        }

        public List<string> GetSessionNames()
        {
            // The vector is created even when no journal is loaded, so callers get an empty list
            // rather than null.
            var names = new agx.NameVector();
            if (m_journal != null)
                m_journal.getFileJournal().listSessionNames(names);
            else
                Logger.Warning(null, "Tried to list names when no journal i loaded");
            return names.ToList();
        }

        public string GetFirstSessionName()
        {
            List<string> names = GetSessionNames();
            if (names.Count > 0)
            {
                return names[0];
            }
            return null;
        }

        
        public string LoadedJournalPath { get { return m_journalPath; } }

        public bool ReloadJournal()
        {
            
            // An empty path fails File.Exists, so when nothing was stored this clears the state
            // and returns false.
            if (m_journalPath != null)
            {
                if (JournalExists())
                {
                    return LoadJournal(m_journalPath);
                }
                ClearJournal();
            }
            return false;
        }
        public void CloseJournalFile()
        {
            if (HasLoadedJournal())
            {
                // Setting the field to null after Dispose makes HasLoadedJournal false and turns
                // repeated calls into no-ops.
                m_journal.Dispose();
                m_journal = null;
            }
        }
        private void ClearJournal()
        {
            m_journalPath = "";
            CloseJournalFile();
        }

        private bool JournalExists()
        {
            if (!File.Exists(LoadedJournalPath))
            {
                return false;
            }
            return true;
        }

        public bool HasLoadedJournal()
        {
            return m_journal != null;
        }

        public string GetSessionDiskPath(string session)
        {
            // The result includes the quotes: path J and session s1 give "J\Sessions\s1".
            return "\"" + m_journalPath + "\\Sessions\\" + session + "\"";
        }

        public bool RenameSession(string oldname, string newName)
        {
            if (!HasLoadedJournal())
                return false;
            // Renaming acts on the current session, so the old name is made current first. A null
            // result ends the call with false.
            if (m_journal.setCurrentSession(oldname) == null)
                return false;
            if (!m_journal.renameCurrentSession(newName))
                return false;
            
            return true;
        }

        public bool DeleteSession(string sessionname)
        {
            if (!HasLoadedJournal())
                return false;
            if (!m_journal.removeSession(sessionname))
                return false;
            return true;
        }


        public class RecordJournalPathHandler
        {
            public static Dictionary<SimulationController, string> RecordJournalPaths = new Dictionary<SimulationController, string>();
            public static string getPathFromController(SimulationController controller)
            {
                if (controller == null)
                    return "";
                updateControllers();
                // An unsaved document (empty Path) gets the temp-folder default on every call, and
                // that path is never stored in the map.
                if (controller.Document.Path == "")
                    return GetDefaultJournalPathFromDoc(controller.Document);
                if (RecordJournalPaths.ContainsKey(controller))
                    return RecordJournalPaths[controller];
                // The first request for a saved document stores its default path. Later calls
                // return whatever is stored, including a path set through setRecordJournalPath.
                setRecordJournalPath(controller, GetDefaultJournalPathFromDoc(controller.Document));
                return RecordJournalPaths[controller];
            }
            public static bool JournalFileExists(SimulationController controller)
            {
                return File.Exists(getPathFromController(controller));
            }
            public static void setRecordJournalPath(SimulationController controller, string path)
            {
                updateControllers();
                if (RecordJournalPaths.ContainsKey(controller))
                {
                    RecordJournalPaths[controller] = path;
                }
                else
                {
                    RecordJournalPaths.Add(controller, path);
                }
            }
            public static string GetDefaultJournalPathFromDoc(SpaceClaim.Api.V251.Document document)
            {
                if (document.Path != "")
                {
                    // "Journal" is appended directly to the file name without its extension, with
                    // no separator. For example, D\Plant.scdoc gives D\PlantJournal.agxJournal.
                    return System.IO.Path.GetDirectoryName(document.Path) + "\\" + System.IO.Path.GetFileNameWithoutExtension(document.Path) + "Journal.agxJournal";
                }
                return SelsaToPlugin.TempJournalPath + "\\Journal.agxJournal";
            }
            /// <summary>
            /// Builds a new Dictionary from the entries whose key is not null, then replaces the
            /// static field with it.
            /// </summary>
            private static void updateControllers()
            {
                Dictionary<SimulationController, string> newList = new Dictionary<SimulationController, string>();
                foreach (KeyValuePair<SimulationController, string> pair in RecordJournalPaths)
                {
                    if (pair.Key != null)
                        newList.Add(pair.Key, pair.Value);
                }
                RecordJournalPaths = newList;
            }
        }


    }
}
