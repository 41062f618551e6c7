/*
 * Carries a native pointer to a set-vector of Emitter references as an opaque handle. Code can
 * hold it and pass it back, but cannot inspect its elements.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Emitter_t_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Emitter_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Emitter_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Emitter_t_t obj) {
    // Returns a zero handle for a null argument rather than throwing, so a missing wrapper reaches
    // native code as a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
