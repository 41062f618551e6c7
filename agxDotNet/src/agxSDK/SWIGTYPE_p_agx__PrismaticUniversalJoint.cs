/*
 * Wraps a native PrismaticUniversalJoint pointer in an opaque handle. The class has no members
 * that read or change the pointed-to object.
 */
#pragma warning disable 1591

namespace agxSDK {

using global::System;
using global::System.Runtime.InteropServices;

public class SWIGTYPE_p_agx__PrismaticUniversalJoint {
  private HandleRef swigCPtr;

  public SWIGTYPE_p_agx__PrismaticUniversalJoint(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public SWIGTYPE_p_agx__PrismaticUniversalJoint() {
    // With no owner and a zero pointer, this wrapper stands for a null native object.
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  public static HandleRef getCPtr(SWIGTYPE_p_agx__PrismaticUniversalJoint obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
