namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// Direction of a cable's bulk properties. The six directions are the indices 0 to 5 of the
    /// per-direction arrays (BulkProperties, CableWrapper), so their values must not change.
    /// AllDirections stands for every direction at once and has no array slot.
    /// </summary>
    public enum CableDirection
    {
        Lateral = 0,
        Vertical = 1,
        Torsional = 2,
        Tensile = 3,
        ShearX = 4,
        ShearY = 5,
        AllDirections = 6
    }
}
