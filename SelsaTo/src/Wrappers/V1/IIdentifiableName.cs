namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// An object that can be told apart from its siblings by a name.
    /// </summary>
    public interface IIdentifiableName
    {
        /// <summary>
        /// The name that identifies the object.
        /// </summary>
        string IdentifierName { get; }
    }
}
