/*
 * Passes a native pointer between managed callers and native calls as a HandleRef, treating a null
 * wrapper as a zero pointer.
 */
namespace agxCFG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__VectorT_std__string_t {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__VectorT_std__string_t(IntPtr cPtr, bool futureUse) {
    // The wrapper reference in the HandleRef stops collection of this instance mid-call.
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__VectorT_std__string_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_std__string_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  public static HandleRef swigRelease(SWIGTYPE_p_agx__VectorT_std__string_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
