namespace SelsaTo
{
    /// <summary>
    /// What a launched viewer process does with a journal: nothing, record one or play one back.
    /// </summary>
    public enum AgxJournalState
    {
        NOJOURNAL,
        JOURNALRECORD,
        JOURNALPLAYBACK
    }

    /// <summary>
    /// File format of a recorded journal, passed to the viewer as --journalFormat.
    /// </summary>
    public enum AgxJournalFormat
    {
        CUSTOM,
        HDF5
    }

    /// <summary>
    /// Whether a new viewer process may run beside the ones already running.
    /// </summary>
    public enum AgxConflictCode
    {
        NOCONFLICT,
        WRITETOSAME
    }
}
