/*
 * Carries a native pointer to a vector of Emitter references as an opaque handle. Nothing here
 * indexes or resizes that vector.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agx__Emitter_t_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agx__Emitter_t_t(IntPtr cPtr, bool futureUse) {
    // Pairing the pointer with this object keeps the wrapper reachable while a platform call is
    // using the handle.
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agx__Emitter_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agx__Emitter_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
