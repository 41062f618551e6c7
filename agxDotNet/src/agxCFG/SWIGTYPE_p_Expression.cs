/*
 * Carries a native pointer that managed code passes along but cannot inspect.
 */
namespace agxCFG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_Expression {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_Expression(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_Expression() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null argument becomes a zero handle, which native code receives as a null pointer.
  /// </summary>
  public static HandleRef getCPtr(SWIGTYPE_p_Expression obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public static HandleRef swigRelease(SWIGTYPE_p_Expression obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
