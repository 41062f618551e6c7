/*
 * Holds a native pointer with no managed wrapper so it can be passed between native calls
 * unchanged.
 */
namespace agxHydraulics {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agxPowerLine__detail__Translational1DofState {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agxPowerLine__detail__Translational1DofState(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agxPowerLine__detail__Translational1DofState() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Null yields a zero handle, so native code receives a null pointer.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_agxPowerLine__detail__Translational1DofState obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
