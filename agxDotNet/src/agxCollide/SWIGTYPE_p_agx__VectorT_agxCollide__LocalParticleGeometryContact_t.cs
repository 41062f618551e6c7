/*
 * Holds an untyped native pointer so it can pass between native calls without a managed wrapper.
 * getCPtr gives a zero handle for null.
 */
namespace agxCollide {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__VectorT_agxCollide__LocalParticleGeometryContact_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_agxCollide__LocalParticleGeometryContact_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// The parameterless form holds a zero pointer.
  /// </summary>
  public SWIGTYPE_p_agx__VectorT_agxCollide__LocalParticleGeometryContact_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agxCollide__LocalParticleGeometryContact_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
