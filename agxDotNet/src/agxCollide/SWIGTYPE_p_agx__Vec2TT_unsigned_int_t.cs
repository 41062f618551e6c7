/*
 * Holds a native pointer whose type has no managed wrapper, so it can be handed between native
 * calls unchanged.
 */
namespace agxCollide {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__Vec2TT_unsigned_int_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// Stores the given pointer in a handle tied to this wrapper.
  /// </summary>
  public SWIGTYPE_p_agx__Vec2TT_unsigned_int_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__Vec2TT_unsigned_int_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__Vec2TT_unsigned_int_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
