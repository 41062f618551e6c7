/*
 * Holds a native pointer with no managed wrapper so it can be passed between native calls.
 */
namespace agxData {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__IndexRange {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__IndexRange(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__IndexRange() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper yields a zero handle.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_agx__IndexRange obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
