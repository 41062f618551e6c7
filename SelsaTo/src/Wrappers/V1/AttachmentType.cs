namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// How a cable segment is attached. The value is stored per segment as an int; a new segment
    /// stores 0, which must be None.
    /// </summary>
    public enum AttachmentType
    {
        None = 0,
        Lock = 1,
        BallJoint = 2,
        Hinge = 3,
        Prismatic = 4
    }
}
