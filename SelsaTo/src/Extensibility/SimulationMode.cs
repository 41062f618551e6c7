namespace SelsaTo.Extensibility
{
    /// <summary>
    /// How a simulation is launched. The value is stored in documents; values 0 to 3 are the
    /// built-in launch modes and anything else except ExternalCustom falls back to Internal.
    /// </summary>
    public enum SimulationMode
    {
        /// <summary>
        /// Simulated inside the host.
        /// </summary>
        Internal = 0,

        /// <summary>
        /// Simulated in an external process started with custom settings.
        /// </summary>
        ExternalCustom = 4
    }
}
