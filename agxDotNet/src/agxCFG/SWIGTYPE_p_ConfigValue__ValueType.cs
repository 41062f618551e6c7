/*
 * Stores an opaque native pointer and turns it, or a null reference, into a HandleRef for native
 * calls.
 */
namespace agxCFG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_ConfigValue__ValueType {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_ConfigValue__ValueType(IntPtr cPtr, bool futureUse) {
    // Naming this as the wrapper keeps the object reachable while a native call uses the handle.
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_ConfigValue__ValueType() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_ConfigValue__ValueType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public static HandleRef swigRelease(SWIGTYPE_p_ConfigValue__ValueType obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
