using System.Collections.Generic;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Display;

using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// One segment of a cable, as the cable tools and the physics setup see it.
    /// </summary>
    public interface ICableSegment
    {
        /// <summary>
        /// The cable the segment belongs to.
        /// </summary>
        CableWrapper CableWrapper { get; }

        /// <summary>
        /// Position of the segment in the cable, counted from 0.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// True for the cable's last segment.
        /// </summary>
        bool IsLastSegment { get; }

        Point StartPosition { get; }

        Point EndPosition { get; }

        Direction Direction { get; }

        /// <summary>
        /// True when the attachment type is not None.
        /// </summary>
        bool IsAttached { get; }

        AttachmentType AttachmentType { get; set; }

        /// <summary>
        /// The rigid body the segment is attached to, or null when attached to the world.
        /// </summary>
        ICustomObject RigidBody { get; }

        /// <summary>
        /// The attachment point in the rigid body's frame, or in world coordinates without a body.
        /// </summary>
        Point RigidBodyRelativePosition { get; }

        void AttachToRigidBody(Point worldPosition, RigidBodyWrapper rigidBody, AttachmentType attachmentType);

        void RemoveAttachment();

        /// <summary>
        /// Clears the rigid body reference without committing.
        /// </summary>
        void NullifyRigidBody();

        List<Graphic> CreateHoverGraphics();

        List<Graphic> CreateSelectedGraphics(bool saving = false);
    }
}
