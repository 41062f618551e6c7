/*
 * Stores a native pointer as an opaque handle that managed code only forwards, through getCPtr, to
 * native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace agxRender {

public class SWIGTYPE_p_WireRenderProxy {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_WireRenderProxy(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_WireRenderProxy() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Null maps to IntPtr.Zero rather than an exception.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_WireRenderProxy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
