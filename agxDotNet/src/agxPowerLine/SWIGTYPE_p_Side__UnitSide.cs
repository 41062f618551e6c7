/*
 * Carries a native pointer as an opaque value whose only use is being passed back through getCPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_Side__UnitSide {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_Side__UnitSide(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Builds a handle over a zero pointer.
  /// </summary>
  public SWIGTYPE_p_Side__UnitSide() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_Side__UnitSide obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
