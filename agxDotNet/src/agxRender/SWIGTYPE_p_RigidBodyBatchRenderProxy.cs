/*
 * Wraps a native address as an opaque handle; getCPtr returns it, or a zero handle when the
 * wrapper itself is null.
 */
using System;
using System.Runtime.InteropServices;

namespace agxRender {

public class SWIGTYPE_p_RigidBodyBatchRenderProxy {
  private HandleRef swigCPtr;

  /// <summary>
  /// Pairing the pointer with this keeps the wrapper reachable during a call.
  /// </summary>
  public SWIGTYPE_p_RigidBodyBatchRenderProxy(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_RigidBodyBatchRenderProxy() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_RigidBodyBatchRenderProxy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
