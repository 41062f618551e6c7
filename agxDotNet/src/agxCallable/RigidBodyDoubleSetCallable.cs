/*
 * Wraps a native callable that is bound to a rigid body and accepts a double, on top of
 * agx.Referenced. A wrapper is made either from an existing pointer with a stated ownership, or by
 * the two constructors that create and own a fresh native object. makeCall passes its argument
 * through unchanged and isValid reports the native answer. Both rethrow pending native exceptions.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class RigidBodyDoubleSetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  public RigidBodyDoubleSetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.RigidBodyDoubleSetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(RigidBodyDoubleSetCallable obj) {
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.RigidBodyDoubleSetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(RigidBodyDoubleSetCallable obj) {
    if (obj != null) {
      // Releasing a wrapper that never owned its object throws, since no ownership exists to pass
      // on.
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    // The lock on the instance keeps two concurrent Dispose calls from both seeing the ownership
    // flag set and freeing the object twice.
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        // Non-referenced objects are destroyed through delete_RigidBodyDoubleSetCallable instead
        // of being unreferenced.
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_RigidBodyDoubleSetCallable(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  public RigidBodyDoubleSetCallable(string callstring, agx.RigidBody object_) : this(agxCallableSWIGPINVOKE.new_RigidBodyDoubleSetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agx.RigidBody.getCPtr(object_)), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The parameterless constructor creates a native callable with no call string or body and owns
  /// it.
  /// </summary>
  public RigidBodyDoubleSetCallable() : this(agxCallableSWIGPINVOKE.new_RigidBodyDoubleSetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void makeCall(double input) {
    // The input is forwarded as is; no range or value checks happen on the managed side.
    agxCallableSWIGPINVOKE.RigidBodyDoubleSetCallable_makeCall(swigCPtr, input);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.RigidBodyDoubleSetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
