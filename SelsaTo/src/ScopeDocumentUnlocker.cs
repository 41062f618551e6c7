using System.Collections.Generic;
using agx;

namespace SelsaTo
{
    /// <summary>
    ///     This class is meant to be used inside a using statement. Within its lifetime,
    ///     the simulation on the parameter will be writable, which means it won't be playback only.
    ///     At the end of its lifetime, the simulation will be playback only if it's in playback mode.
    /// </summary>
    public class ScopeDocumentUnlocker : System.IDisposable
    {
        public ScopeDocumentUnlocker(SimulationController simulationController)
        {
            m_simulationController = simulationController;

            if (m_simulationController != null)
            {
                if (!m_numEntries.ContainsKey(m_simulationController))
                {
                    m_numEntries[m_simulationController] = 0;
                }

                // Nesting depth for this controller; only the outermost scope's Dispose (count
                // back to 0) may relock.
                ++m_numEntries[m_simulationController];

                SetLockOnDocument(false);
            }
        }

        private void SetLockOnDocument(bool shouldLock)
        {
            if (m_simulationController == null)
            {
                return;
            }

            SpaceClaim.Api.V251.Document doc = m_simulationController.Document;
            bool isLocked = doc.IsLocked;

            // Writes IsLocked only when the state differs.
            if (isLocked && !shouldLock)
            {
                doc.IsLocked = false;
            }
            else if (!isLocked && shouldLock)
            {
                doc.IsLocked = true;
            }
        }

        public void Dispose()
        {
            if (m_simulationController != null)
            {
                // Calling Dispose twice decrements twice; a uint count at 0 would wrap to its
                // maximum.
                --m_numEntries[m_simulationController];

                // Relocks only when the last scope ends, playback is active and the frame is not
                // the first; otherwise the document stays unlocked.
                if (m_numEntries[m_simulationController] == 0 &&
                    m_simulationController.CurrentFrame != 0 &&
                    m_simulationController.PlaybackMode)
                {
                    SetLockOnDocument(true);
                }
            }
        }

        private SimulationController m_simulationController;
        /// <summary>
        /// Shared across all instances so nested scopes on the same controller share one count;
        /// keyed by controller reference, and entries are never removed once added.
        /// </summary>
        private static Dictionary<SimulationController, uint> m_numEntries = new Dictionary<SimulationController, uint>();
    }
}
