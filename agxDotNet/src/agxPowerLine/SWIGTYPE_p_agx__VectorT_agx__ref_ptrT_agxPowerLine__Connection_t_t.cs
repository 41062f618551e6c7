/*
 * Keeps a native pointer opaque: one constructor adopts an existing address, the other holds zero,
 * and getCPtr hands it back for native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace agxPowerLine {

public class SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Connection_t_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// Naming this wrapper in the HandleRef keeps it reachable while a platform invoke call uses the
  /// pointer.
  /// </summary>
  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Connection_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Connection_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__VectorT_agx__ref_ptrT_agxPowerLine__Connection_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
