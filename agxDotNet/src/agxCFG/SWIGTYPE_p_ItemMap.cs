/*
 * Keeps a native pointer inside a HandleRef and exposes it only through static helpers that also
 * accept null.
 */
namespace agxCFG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_ItemMap {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_ItemMap(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Empty instance: a zero pointer with no wrapper object.
  /// </summary>
  public SWIGTYPE_p_ItemMap() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_ItemMap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public static HandleRef swigRelease(SWIGTYPE_p_ItemMap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
