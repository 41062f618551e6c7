namespace SelsaTo
{
    /// <summary>
    /// Outcome of the checks made before a simulation is built: go on, or stop because the user
    /// cancelled or the document is not fit to simulate.
    /// </summary>
    public enum Result
    {
        Continue,
        Abort
    }
}
