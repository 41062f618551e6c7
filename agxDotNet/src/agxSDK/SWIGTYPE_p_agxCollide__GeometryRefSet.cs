/*
 * Holds a native GeometryRefSet pointer as an opaque handle. The class gives no way to read or
 * change what the pointer refers to.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agxCollide__GeometryRefSet {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agxCollide__GeometryRefSet(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agxCollide__GeometryRefSet() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agxCollide__GeometryRefSet obj) {
    // A null wrapper maps to a zero pointer, so null can be passed on wherever a handle is
    // expected.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
