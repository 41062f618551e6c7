using System;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Describes a command capsule: its name, hint and where its image is found in the resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CapsuleInfoAttribute : Attribute
    {
        /// <summary>
        /// Text of the command.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Tooltip of the command.
        /// </summary>
        public string Hint { get; set; }

        /// <summary>
        /// Name of the resource set that holds the capsule's texts.
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// Name of the resource set that holds the capsule's image.
        /// </summary>
        public string ImageResourceName { get; set; }

        /// <summary>
        /// Key of the image in that resource set.
        /// </summary>
        public string ImageResourceID { get; set; }
    }
}
