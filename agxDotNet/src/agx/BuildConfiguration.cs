/*
 * Lists named configuration flags as enum values, numbered from zero in declaration order.
 */
namespace agx {
public enum BuildConfiguration {
	  USE_64BIT_ARCHITECTURE,
	  SABRE_USE_METIS,
	  USE_OPENGL_INSTANCING,
	  USE_PREFETCHING,
	  USE_SSE,
	  SABRE_USE_SSE3,
	  SABRE_USE_PADDING,
	  USE_TINYXML,
	  USE_OPENGL,
	  USE_OSG,
	  UNITTEST_ENABLED,
	  USE_AGXSENSOR,
	  USE_AGXCALLABLE,
	  USE_PARTICLE_SYSTEM,
	  USE_OPENCL,
	  USE_DEBUG,
	  USE_COMPOSITE,
	  WINDOWS_PLATFORM,
	  USE_ASSIMP,
	  USE_GDAL,
	  /// <summary>
	  /// Its value, 20, equals the number of members above it, so new flags belong before it.
	  /// </summary>
	  NUM_BUILD_CONFIGURATIONS
};
} // namespace agx
