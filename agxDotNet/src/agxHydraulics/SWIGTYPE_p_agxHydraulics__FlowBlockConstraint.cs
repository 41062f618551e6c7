/*
 * Holds a native pointer that has no managed wrapper so it can be passed between native calls
 * unchanged.
 */
namespace agxHydraulics {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agxHydraulics__FlowBlockConstraint {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agxHydraulics__FlowBlockConstraint(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agxHydraulics__FlowBlockConstraint() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper gives a zero handle.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_agxHydraulics__FlowBlockConstraint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
