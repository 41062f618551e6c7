/*
 * Carries a native pointer to a set-vector of Interaction references as an opaque handle. The
 * handle is set once in a constructor and never changed afterwards.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Interaction_t_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Interaction_t_t(IntPtr cPtr, bool futureUse) {
    // The pointer is stored as given, with no check for zero, and this wrapper is recorded as the
    // handle's owner.
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Interaction_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__SetVectorT_agx__ref_ptrT_agx__Interaction_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
