/*
 * Holds a native pointer that has no managed wrapper, so it can be passed between native calls.
 * getCPtr gives a zero handle for a null wrapper.
 */
namespace agxCollide {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__VectorT_agx__Physics__ParticleGeometryContactPtr_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_agx__Physics__ParticleGeometryContactPtr_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// The parameterless form wraps a zero pointer.
  /// </summary>
  public SWIGTYPE_p_agx__VectorT_agx__Physics__ParticleGeometryContactPtr_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agx__Physics__ParticleGeometryContactPtr_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
