/*
 * Keeps a native MergeSplitHandler pointer as an opaque handle that is only stored and handed back
 * through getCPtr.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agxSDK__MergeSplitHandler {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agxSDK__MergeSplitHandler(IntPtr cPtr, bool futureUse) {
    // HandleRef ties the pointer to this wrapper, keeping the wrapper reachable while a platform
    // call uses the handle.
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agxSDK__MergeSplitHandler() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agxSDK__MergeSplitHandler obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
