/*
 * Keeps a native pointer to a ContactMaterial reference holder as an opaque handle, so it can be
 * held and passed around.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__ref_ptrT_agx__ContactMaterial_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__ref_ptrT_agx__ContactMaterial_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__ref_ptrT_agx__ContactMaterial_t() {
    // The parameterless form produces a wrapper whose handle is a zero pointer with no owner.
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__ref_ptrT_agx__ContactMaterial_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
