/*
 * Holds one native pointer opaquely, created either from a given address or as zero, and handed to
 * callers only through getCPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Unit_t_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Unit_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Unit_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Passing null gives a zero-pointer handle rather than throwing.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Unit_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
