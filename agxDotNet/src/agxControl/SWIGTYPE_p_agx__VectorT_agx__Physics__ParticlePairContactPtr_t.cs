/*
 * Holds a native pointer with no managed wrapper so it can travel between native calls. getCPtr
 * maps a null wrapper to a zero handle.
 */
namespace agxControl {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__VectorT_agx__Physics__ParticlePairContactPtr_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_agx__Physics__ParticlePairContactPtr_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// The parameterless form holds a zero pointer.
  /// </summary>
  public SWIGTYPE_p_agx__VectorT_agx__Physics__ParticlePairContactPtr_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agx__Physics__ParticlePairContactPtr_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
