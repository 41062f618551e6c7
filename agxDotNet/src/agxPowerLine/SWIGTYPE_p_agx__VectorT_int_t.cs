/*
 * Keeps a native pointer as an opaque handle that managed code passes back through getCPtr without
 * reading.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_agx__VectorT_int_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// Ties the pointer to this wrapper so it stays alive during a call.
  /// </summary>
  public SWIGTYPE_p_agx__VectorT_int_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__VectorT_int_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_int_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
