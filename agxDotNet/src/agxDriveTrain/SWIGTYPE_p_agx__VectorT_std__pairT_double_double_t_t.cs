/*
 * Holds a native pointer that has no managed wrapper so it can be passed between native calls
 * unchanged.
 */
namespace agxDriveTrain {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__VectorT_std__pairT_double_double_t_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_std__pairT_double_double_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__VectorT_std__pairT_double_double_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Null gives a zero handle, so native code receives a null pointer.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_std__pairT_double_double_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
