/*
 * Holds an opaque native pointer in a HandleRef so managed code can carry it and hand it back to
 * native calls.
 */
namespace agxOSG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agxOSG__FBXInterface {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agxOSG__FBXInterface(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agxOSG__FBXInterface() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agxOSG__FBXInterface obj) {
    // A null wrapper yields a zero pointer rather than throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
