namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// The part of a simulation wrapper that does not depend on its wrapper type.
    /// </summary>
    public interface IDynamicsCustomWrapper
    {
        /// <summary>
        /// True while the wrapped object is part of the simulation.
        /// </summary>
        bool PublicIsAlive { get; }

        /// <summary>
        /// Text that identifies the object in exported files.
        /// </summary>
        string GetExportUUID();
    }
}
