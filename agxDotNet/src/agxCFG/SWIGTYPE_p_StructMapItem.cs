/*
 * Boxes a native pointer as a HandleRef that is set once by a constructor and never changed.
 */
namespace agxCFG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_StructMapItem {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_StructMapItem(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_StructMapItem() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_StructMapItem obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Returns the same handle as getCPtr without clearing the field, so the instance stays usable.
  /// </summary>
  public static HandleRef swigRelease(SWIGTYPE_p_StructMapItem obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
