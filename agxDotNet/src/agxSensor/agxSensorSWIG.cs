/*
 * Offers helpers for a native int array. new_intArray allocates it, intArray_getitem and
 * intArray_setitem read or write one element by index, and delete_intArray frees it. Each helper
 * forwards straight to agxSensorSWIGPINVOKE.
 */
#pragma warning disable 1591

namespace agxSensor {

using global::System;
using global::System.Runtime.InteropServices;
using SWIGTYPE_p_int = agx.SWIGTYPE_p_int;

public class agxSensorSWIG {
  public static SWIGTYPE_p_int new_intArray(int nelements) {
    IntPtr cPtr = agxSensorSWIGPINVOKE.new_intArray(nelements);
    // If native allocation returns a zero pointer, the result is null rather than a wrapper around
    // address zero.
    SWIGTYPE_p_int ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_int(cPtr, false);
    return ret;
  }

  public static void delete_intArray(ref int ary) {
    agxSensorSWIGPINVOKE.delete_intArray(ref ary);
  }

  public static int intArray_getitem(ref int ary, int index) {
    int ret = agxSensorSWIGPINVOKE.intArray_getitem(ref ary, index);
    return ret;
  }

  public static void intArray_setitem(ref int ary, int index, int value) {
    agxSensorSWIGPINVOKE.intArray_setitem(ref ary, index, value);
  }

}

}
