/*
 * Holds a native StrongInteraction pointer in an opaque handle, set once at construction and read
 * back only through getCPtr.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__StrongInteraction {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__StrongInteraction(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__StrongInteraction() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__StrongInteraction obj) {
    // Yields the stored handle unchanged, or a zero handle with no owner when the argument is
    // null.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
