/*
 * Carries an opaque native pointer with no members beyond the handle, which getCPtr returns for
 * native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace agxRender {

public class SWIGTYPE_p_ContactsProxy {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_ContactsProxy(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Creates a wrapper around a zero pointer.
  /// </summary>
  public SWIGTYPE_p_ContactsProxy() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_ContactsProxy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
