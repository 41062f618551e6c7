/*
 * Displaces the vertices of cylindrical meshes radially by values sampled from a generated
 * Gaussian height map. The map's x-resolution runs around the circumference and its y-resolution
 * along the axis. ModifyTrimeshFromModifierAndGeometry validates the modifier and measures the
 * cylinder face's axial extent from its V parameter range. It then takes a cached or fresh height
 * map from HeightTextureManager and hands the bumping to a native routine.
 * BumpCylinderMeshUsingGaussianHeightMap instead generates its own map and moves the inward-facing
 * vertices of a managed mesh in place, using GetBumpFromHeightMatrix to turn each vertex's angle
 * and axial position into a matrix cell.
 */
using agx;
using agxModel;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix = agxModel.RealMatrix;
using Trimesh = agxCollide.Trimesh;

namespace SelsaTo.Wrappers.V1 {
    public partial class SurfaceModifierUtils
    {
        private static double TWO_PI = 2.0 * Math.PI;

        /// <summary>
        /// Identify the wrapper as a valid one or not
        /// </summary>
        /// <param name="wrapper">SurfaceModifier wrapper</param>
        /// <returns></returns>
        public static bool SurfaceModifierisValid(SurfaceModifierWrapper wrapper)
        {
            // This method returns true or throws, so callers learn the reason from the exception
            // message.
            if (wrapper.Resolution <= 1) {
                throw new Exception("SurfaceModifier has invalid resolution (<=1). Cannot modify surface.");
            }

            if (wrapper.MinWidth > wrapper.MaxWidth)
            {
                throw new Exception("SurfaceModifier minWidth > maxWidth. Cannot modify surface.");
            }

            if (wrapper.MinHeight > wrapper.MaxHeight)
            {
                throw new Exception("SurfaceModifier minHeight > maxHeight. Cannot modify surface.");
            }
            return true;
        }


        /// <summary>
        /// Modify the triMesh using GaussianSettings, but do not change original mesh
        /// </summary>
        /// <param name="trimesh">Defualt trimesh </param>
        /// <param name="geometry">Geometry with a design mesh face</param>
        /// <param name="sModifier">SurfaceModifier to retrieve initalization parameters</param>
        /// <returns></returns>
        public static Trimesh ModifyTrimeshFromModifierAndGeometry(Trimesh trimesh, GeometryWrapper geometry, SurfaceModifierWrapper sModifier, bool geometryWasDirty)
        {
            return ModifyCylinderAgxTrimeshUsingGaussianHeightMap(trimesh, geometry, sModifier, geometryWasDirty);
        }

        private static Trimesh ModifyCylinderAgxTrimeshUsingGaussianHeightMap(Trimesh trimesh, GeometryWrapper geometry, SurfaceModifierWrapper sModifier, bool geometryWasDirty)
        {
            try
            {
                // Validation failures arrive as exceptions, so the catch logs the message as a
                // warning and the method yields null rather than a mesh.
                if (!SurfaceModifierisValid(sModifier))
                {
                    return null;
                }
            }
            catch (Exception e)
            {                
                Logger.Warning(geometry.Subject.Document, e.Message);
                return null;
            }

            var cyl = sModifier.DesignBodyMeshFace.AsCylinder();
            if (cyl == null) return null;
            // The face's V range bounds the cylinder axis, so evaluating the axis at both ends
            // gives the axial extent; for example, end points (0,0,0) and (0,0,4) give length 4
            // and center (0,0,2).
            var v = sModifier.DesignBodyMeshFace.BodyFace.Shape.BoxUV.RangeV;
            var start = cyl.Axis.Evaluate(v.Start).Point;
            var end = cyl.Axis.Evaluate(v.End).Point;
            var circ =  cyl.Radius * TWO_PI;
            var  length = (end - start).Magnitude;
            var axis = (end - start).Direction;
            var center = start.Vector + (axis * (length/2.0));
            if (length < 1E-6) {
                Logger.WarnUser(geometry.Subject.Document, "Face is too small to use for modification. Please remove the surface modifier.");
                return null;
            } 

            //Get heightmap
            Matrix heightmap=null;
            //Only generate heightmaps if surface modifier data is dirty
            try
            {
                //Get or Create the texture from the surface modifier
                var isDirty = (sModifier.IsDirty || !sModifier.IsLocked && geometryWasDirty);
                // The circumference is passed as width and the axial length as height, so the
                // map's x-resolution runs around the cylinder.
                heightmap = HeightTextureManager.GetOrCreateTextureFromSurfaceModifier(sModifier, circ, length, isDirty);
            }
            catch (Exception e)
            {
                Logger.Warning(geometry.Subject.Document, e.Message);
                return null;
            }


            using (new ScopeLogger(geometry.Subject.Document, LogLevel.Info, "Bump vertices with heightdata [C++]"))
            {
                // The axis and an arbitrary perpendicular give the native routine a fixed
                // reference frame: the perpendicular marks angle zero around the axis.
                var normalAgx = new Vec3(axis.X, axis.Y, axis.Z).normal();
                Direction perpendicularSCDirection = axis.ArbitraryPerpendicular;
                var bumpAxisDirAgx = new Vec3(perpendicularSCDirection.X, perpendicularSCDirection.Y, perpendicularSCDirection.Z).normal();
                Direction perpAxisDirSC = Direction.Cross(perpendicularSCDirection, axis);
                var bumpAxisDirAgxPerp = new Vec3(perpAxisDirSC.X, perpAxisDirSC.Y, perpAxisDirSC.Z).normal();

                var centerAgx = new Vec3(center.X, center.Y, center.Z);
                Trimesh bumpedMesh = null;
                try {
                    // Exceptions from the native call are logged and leave bumpedMesh null, which
                    // is then returned.
                    bumpedMesh = agxModelSWIG.bumpCylindricalMeshAroundAnAxisFromHeightData(
                                                                            trimesh, heightmap, normalAgx,
                                                                            bumpAxisDirAgx, length,
                                                                            centerAgx );
                } catch (Exception e) { Logger.Warning(null, e.Message); }

                return bumpedMesh;
            }

        }

        private static double GetBumpFromHeightMatrix(Matrix matrix, double angle, double axisLength, double axisPos)
        {
            // These are cells per radian and cells per unit length. For example, with 100 rows,
            // angle pi maps to row 50, and with 40 columns on length 4, position 2.5 maps to
            // column 25.
            var deltaAngle = (double)matrix.Count / TWO_PI;
            var deltaLengthAxis = (double)matrix.ElementAt(0).Count / axisLength;
            var angleIdx = (int)(angle * deltaAngle);
            var axisIdx = (int)(axisPos * deltaLengthAxis);

            // Only the upper bounds are checked; any index at or past the end yields a bump of 0.
            if (angleIdx < matrix.Count() && axisIdx < matrix.ElementAt(0).Count)
            {
                double bump = 0;
                try {
                    bump = matrix.ElementAt(angleIdx).ElementAt(axisIdx);
                }
                catch (Exception e) {                    
                    Logger.WarnUser(null, e.ToString());
                }
                return bump;
            }
            else
                return 0;            
        }

        /// <summary>
        /// Bump the vertices of a cylindrical mesh using a generated gaussian heightmap
        /// </summary>
        public static bool BumpCylinderMeshUsingGaussianHeightMap(MeshUtils.Mesh mesh, IDesignFace cylinderFace, double minW, double maxW, double minH, double maxH, double bumpDensity, uint resoultion)
        {
            double epsilon = 1E-5;
            // Zero or negative density is rejected before any geometry is read.
            if (bumpDensity <= 0)
            {
                throw new ArgumentException("Cannot pass bump density = 0");
            }

            // The cylinder comes from the master shape, while the V range comes from the face
            // itself; a non-cylindrical face returns false.
            var cyl = cylinderFace.Master.Shape.GetGeometry<Cylinder>();
            if (cyl == null) return false;
            var v = cylinderFace.Shape.BoxUV.RangeV;
            var start = cyl.Axis.Evaluate(v.Start).Point;
            var end = cyl.Axis.Evaluate(v.End).Point;
            var circ = cyl.Radius * TWO_PI;
            var length = (end - start).Magnitude;
            var axis = (end - start).Direction;
            var center = start.Vector + (axis * (length / 2.0));
            if (length < 1E-6)
                return false;

            //Resolution of x_axis 
            uint resx = resoultion;
            //Calculate the y-resolution based upon the true aspect ratio of the area
            var resy = (uint)(resoultion * (length / circ));
            Vec2 area = new Vec2(circ, length);
            Vec2 wRange = new Vec2(minW, maxW);
            Vec2 heightRange = new Vec2(minH, maxH);
            // Here the density is used directly as a bump count, truncated toward zero, without
            // scaling by area.
            uint numBumps = (uint)bumpDensity;

            //Initialize the settings
            var gaussianSettings = new GaussianFunctionSettings(area, wRange, heightRange, numBumps, true);
            //Create a generator from the settings
            var generator = new GaussianHeightMapGenerator(resx, resy, gaussianSettings);

            Matrix heightmap = null;
            using (new TimedLog(null, "GaussianHeightMapGenerator.generateHeightData"))
            {
                //Get the heightdata matrix
                heightmap = generator.generateHeightData();
            }

            //Make some error checks for the data
            if (heightmap.Count != resx && heightmap[0].Count != resy)
            {
                throw new Exception("Height-data dimensions does not correspond to the calculated values.");
            }

            using (new TimedLog(null, "Bump vertices with heightdata [C#]"))
            {
                var insideIndices = new List<int>();
                var centerAgx = new Vec3(center.X, center.Y, center.Z);

                //Collect the vertices facing the cylinder axis
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    // A vertex is kept when its normal points toward the axis center by more than
                    // epsilon, which selects the inward-facing side of the mesh.
                    if ((centerAgx - mesh.Vertices[i]) * mesh.Normals[i] > epsilon)
                        insideIndices.Add(i);
                }

                var normalAgx = new Vec3(axis.X, axis.Y, axis.Z).normal();
                Direction perpendicularSCDirection = axis.ArbitraryPerpendicular;
                var bumpAxisDirAgx = new Vec3(perpendicularSCDirection.X, perpendicularSCDirection.Y, perpendicularSCDirection.Z).normal();
                Direction perpAxisDirSC = Direction.Cross(perpendicularSCDirection, axis);
                var bumpAxisDirAgxPerp = new Vec3(perpAxisDirSC.X, perpAxisDirSC.Y, perpAxisDirSC.Z).normal();

                foreach (int index in insideIndices)
                {
                    var vertex = mesh.Vertices[index];
                    // Removing the axial component of the vector from the vertex to the center
                    // leaves the radial direction pointing toward the axis.
                    var bumpNormal = (centerAgx - vertex - normalAgx * ((centerAgx - vertex) * normalAgx)).normal();
                    // A radial direction must have zero dot product with the axis, so any result
                    // beyond epsilon aborts the whole bump.
                    if (Math.Abs(bumpNormal * normalAgx) > epsilon)
                    {
                        throw new ArithmeticException("The bumpnormal is not perpendicular to the cylinder axis!");
                    }

                    var outward = new Vec3(-bumpNormal.x, -bumpNormal.y, -bumpNormal.z);
                    // Acos gives 0 to pi only, so the sign against the second perpendicular picks
                    // the half. For example, outward along minus that perpendicular gives pi/2
                    // from acos and becomes 3pi/2.
                    double angle = Math.Acos(outward * bumpAxisDirAgx);
                    if (outward * bumpAxisDirAgxPerp < 0)
                        angle = TWO_PI - angle;

                    // The projection onto the axis runs from -length/2 to length/2 relative to the
                    // center; adding length/2 shifts it to 0 to length.
                    double axisPos = (vertex - centerAgx) * normalAgx + length / 2.0;
                    axisPos = Math.Abs(axisPos);

                    double bump = GetBumpFromHeightMatrix(heightmap, angle, length, axisPos);
                    // The vertex moves along bumpNormal, toward the axis, by the sampled height.
                    var bumpedVertex = vertex + bumpNormal * bump;
                    // The vertex is set in place, so the caller's mesh is modified.
                    mesh.Vertices[index].set(bumpedVertex);
                }
            }

            return true;
        }

    }
}
