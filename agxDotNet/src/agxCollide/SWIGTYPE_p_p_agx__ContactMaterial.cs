/*
 * Holds a native pointer with no managed wrapper so it can be passed between native calls
 * unchanged.
 */
namespace agxCollide {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_agx__ContactMaterial {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_p_agx__ContactMaterial(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_p_agx__ContactMaterial() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper gives a zero handle.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_p_agx__ContactMaterial obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
