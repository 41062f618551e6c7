/*
 * Holds a native pointer that has no managed wrapper so it can be passed between native calls
 * unchanged. getCPtr maps null to a zero handle.
 */
namespace agxData {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__Callback2T_agxData__Buffer_p_agx__IndexRange_const_R_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__Callback2T_agxData__Buffer_p_agx__IndexRange_const_R_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// The parameterless form holds a zero pointer.
  /// </summary>
  public SWIGTYPE_p_agx__Callback2T_agxData__Buffer_p_agx__IndexRange_const_R_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__Callback2T_agxData__Buffer_p_agx__IndexRange_const_R_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
