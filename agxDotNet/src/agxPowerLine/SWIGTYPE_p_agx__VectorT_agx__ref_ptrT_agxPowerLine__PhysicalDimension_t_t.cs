/*
 * Wraps a native pointer without exposing anything about what it points to; the only way out is
 * getCPtr, which returns the stored handle.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__PhysicalDimension_t_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__PhysicalDimension_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Leaves the pointer at zero, the same value getCPtr returns for null.
  /// </summary>
  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__PhysicalDimension_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__PhysicalDimension_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
