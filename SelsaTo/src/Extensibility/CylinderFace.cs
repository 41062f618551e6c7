/*
 * Wraps a design face with its cylinder and, on construction, caches the owning component, the
 * face's V parameter range, the axis points at both ends of that range and the axis direction,
 * each multiplied by the matrix returned for that component by GetCompositePlacementMatrix.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo.Extensibility
{
    // Helper class to store both a face and its cylinder
    public class CylinderFace
    {
        public IDesignFace Face;
        public Cylinder Cylinder;

        public IComponent FaceGrandParent;   // This gives us the component of the occurrence
        public Interval Range;
        public Point StPoint;
        public Point EnPoint;
        public Vector UnitVector;

        public ITrimmedSurface Shape { get { return Face.Shape; } }

        public CylinderFace(IDesignFace face, Cylinder cyl)
        {
            Face = face; Cylinder = cyl;
            FaceGrandParent = Face.GetAncestor<IComponent>();
            // Both bounds of this V range are used below as axis parameters for the start and end
            // points.
            Range = Face.Shape.BoxUV.RangeV;

            Matrix compPlacementInv = ConversionUtils.GetCompositePlacementMatrix(FaceGrandParent);

            StPoint = compPlacementInv * Cylinder.Axis.Evaluate(Range.Start).Point;
            EnPoint = compPlacementInv * Cylinder.Axis.Evaluate(Range.End).Point;

            UnitVector = compPlacementInv * Cylinder.Axis.Direction.UnitVector;
        }
    }

}
