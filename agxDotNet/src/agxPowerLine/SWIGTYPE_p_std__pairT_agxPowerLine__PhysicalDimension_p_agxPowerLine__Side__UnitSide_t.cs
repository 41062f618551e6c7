/*
 * Wraps a native pointer opaquely: the address given to the first constructor is kept in a
 * HandleRef and returned unchanged by getCPtr for use in native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_std__pairT_agxPowerLine__PhysicalDimension_p_agxPowerLine__Side__UnitSide_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_std__pairT_agxPowerLine__PhysicalDimension_p_agxPowerLine__Side__UnitSide_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_std__pairT_agxPowerLine__PhysicalDimension_p_agxPowerLine__Side__UnitSide_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null argument becomes a handle over IntPtr.Zero.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_std__pairT_agxPowerLine__PhysicalDimension_p_agxPowerLine__Side__UnitSide_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
