/*
 * Holds a native pointer with no managed wrapper so it can be passed between native calls.
 */
namespace agxHydraulics {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_FlowConnector {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_FlowConnector(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_FlowConnector() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper gives a zero handle.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_FlowConnector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
