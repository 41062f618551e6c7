namespace SelsaTo.Extensibility
{
    /// <summary>
    /// A signed world axis, used as the direction of gravity.
    /// </summary>
    public enum Axis
    {
        POS_X,
        NEG_X,
        POS_Y,
        NEG_Y,
        POS_Z,
        NEG_Z
    }
}
