/*
 * Wraps a raw native pointer in an opaque handle that managed code cannot inspect, only pass back
 * to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_Side__ConnectorSide {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_Side__ConnectorSide(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_Side__ConnectorSide() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper yields a zero pointer instead of throwing.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_Side__ConnectorSide obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
