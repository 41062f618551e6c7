/*
 * Wraps a native callable that is bound to a rigid body and takes a bool, and exposes it to .NET
 * through the agx.Referenced base. Each instance holds two views of one native pointer: its own
 * handle for calls into agxCallableSWIGPINVOKE, and an upcast pointer handed to the base class.
 * Every call forwards the handle and then rethrows any exception the native side left pending.
 * Ownership decides what Dispose does: an owned instance is unreferenced or deleted once, and
 * swigRelease hands that ownership to the caller instead.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class RigidBodyBoolSetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the upcast pointer while swigCPtr keeps the original one, because the two
  /// addresses need not be equal. cMemoryOwn decides whether disposal frees the native object.
  /// </summary>
  public RigidBodyBoolSetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.RigidBodyBoolSetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(RigidBodyBoolSetCallable obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of
    // failing on the managed side.
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.RigidBodyBoolSetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(RigidBodyBoolSetCallable obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Ownership is cleared before Dispose, so the native object survives and the returned handle
      // becomes the caller's to free.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          // Clearing the flag first turns any later Dispose call into a no-op on the native side.
          swigCMemOwn = false;
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_RigidBodyBoolSetCallable(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  public RigidBodyBoolSetCallable(string callstring, agx.RigidBody object_) : this(agxCallableSWIGPINVOKE.new_RigidBodyBoolSetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agx.RigidBody.getCPtr(object_)), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public RigidBodyBoolSetCallable() : this(agxCallableSWIGPINVOKE.new_RigidBodyBoolSetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void makeCall(bool input) {
    agxCallableSWIGPINVOKE.RigidBodyBoolSetCallable_makeCall(swigCPtr, input);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.RigidBodyBoolSetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
