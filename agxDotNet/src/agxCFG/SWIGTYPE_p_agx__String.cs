/*
 * Opaque holder for a native pointer, readable only as a HandleRef through the static getCPtr and
 * swigRelease methods.
 */
namespace agxCFG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__String {
  /// <summary>
  /// No finalizer or Dispose exists here, so this class never deletes the native object.
  /// </summary>
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__String(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__String() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__String obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public static HandleRef swigRelease(SWIGTYPE_p_agx__String obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
