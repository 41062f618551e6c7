/*
 * Builds and caches Gaussian bump height maps for surface modifiers, keyed by each modifier's
 * custom object. GetOrCreateTextureFromSurfaceModifier returns the cached matrix unless the caller
 * marks it dirty or none exists yet. In that case it derives the grid resolution and bump count
 * from the area, runs the height map generator with the modifier's seed, and stores the result
 * back in the shared static dictionary that TextureBuffer exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using agx;
using agxModel;
using Matrix = agxModel.RealMatrix;

namespace SelsaTo.Wrappers.V1 {
    public partial class SurfaceModifierUtils
    {
        public class HeightTextureManager
        {
            public static Matrix GetOrCreateTextureFromSurfaceModifier(SurfaceModifierWrapper wrapper, double areaWidth, double areaHeight, bool isDirty = false)
            {
                Matrix mat;
                // A dirty flag skips the lookup, so an existing entry is regenerated and
                // overwritten below instead of being returned.
                if (isDirty || !m_textureBuffer.TryGetValue(wrapper.Subject, out mat))
                {
                    mat = null;
                    //Resolution of x_axis 
                    uint resx = wrapper.Resolution;
                    //Calculate the y-resolution based upon the true aspect ratio of the area                    
                    var resy = (uint)(wrapper.Resolution * (areaHeight / areaWidth));
                    Vec2 area = new Vec2(areaWidth, areaHeight);
                    Vec2 wRange = new Vec2(wrapper.MinWidth, wrapper.MaxWidth);
                    Vec2 heightRange = new Vec2(wrapper.MinHeight, wrapper.MaxHeight);

                    // The bump count scales with area and is truncated, so density 0.5 over a 10
                    // by 4 area gives 20 bumps. The y-resolution above follows the aspect ratio,
                    // so resolution 200 on an area 10 wide and 5 high gives 100 rows.
                    uint numBumps = (uint)(wrapper.BumpDensity * areaWidth * areaHeight);

                    //Initialize the settings
                    var gaussianSettings = new GaussianFunctionSettings(area, wRange, heightRange, numBumps, true, false, wrapper.MaxTotalHeight);
                    //Create a generator from the settings
                    var generator = new GaussianHeightMapGenerator(resx, resy, gaussianSettings);
                    generator.setSeed((ulong)wrapper.Seed);

                    using (new ScopeLogger(null, LogLevel.Info, "GaussianHeightMapGenerator.generateHeightData"))
                    {
                        //Get the heightdata matrix
                        mat = generator.generateHeightData();
                    }
                        //Make some error checks for the data
                        if (mat.Count != resx && mat[0].Count != resy)
                        {
                            throw new Exception("Height-data dimensions does not correspond to the calculated values.");
                        }

                    // Storing under the subject replaces any earlier map for that modifier.
                    m_textureBuffer[wrapper.Subject] = mat;
                }
                
                return mat;
            }

            private static Dictionary<ICustomObject, Matrix> m_textureBuffer =
                new Dictionary<ICustomObject, Matrix>();

            public static Dictionary<ICustomObject, Matrix> TextureBuffer
            {
                get { return m_textureBuffer; }
            }
        }
    }
}
