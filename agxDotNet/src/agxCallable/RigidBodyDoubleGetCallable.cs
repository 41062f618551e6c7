/*
 * Wraps a native callable that is bound to a rigid body and returns a double, on top of
 * agx.Referenced. The constructors create the native object, and makeCall and isValid forward the
 * stored handle. After each native call a pending native exception is checked and rethrown, so
 * errors surface as .NET exceptions. Disposal either drops a reference or deletes the object,
 * depending on what the base reports.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class RigidBodyDoubleGetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  public RigidBodyDoubleGetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.RigidBodyDoubleGetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(RigidBodyDoubleGetCallable obj) {
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    // The derived handle and the base's upcast pointer are replaced together, which keeps the two
    // views of the object consistent.
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.RigidBodyDoubleGetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(RigidBodyDoubleGetCallable obj) {
    if (obj != null) {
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
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          // An AccessViolationException from unreference is caught, so base.Dispose still runs.
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_RigidBodyDoubleGetCallable(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The string is passed as UTF-8 bytes together with the body's native pointer. A null body
  /// becomes a zero pointer through getCPtr. The new object is owned, so Dispose releases it.
  /// </summary>
  public RigidBodyDoubleGetCallable(string callstring, agx.RigidBody object_) : this(agxCallableSWIGPINVOKE.new_RigidBodyDoubleGetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agx.RigidBody.getCPtr(object_)), true) {
    // The pending-exception check runs only after the native object exists, so a failure in the
    // native constructor is thrown from new.
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public RigidBodyDoubleGetCallable() : this(agxCallableSWIGPINVOKE.new_RigidBodyDoubleGetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public double makeCall() {
    // The double comes straight from the native call and is returned only if no native exception
    // is pending.
    double ret = agxCallableSWIGPINVOKE.RigidBodyDoubleGetCallable_makeCall(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.RigidBodyDoubleGetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
