/*
 * Wraps a native action, derived from agxControl.Action, that is built from a conveyor belt, a
 * function name, a real value and a time. Its one constructor creates and owns the native object,
 * and the remaining members query that object or its class. getStorageAgent and create wrap the
 * returned pointers without taking ownership and return null when the pointer is zero. Disposal
 * follows the same ownership rules as the callable wrappers, except that the non-referenced branch
 * has no delete call.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class SurfaceVelocityConveyorBeltSetRealAction : agxControl.Action {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base action receives the upcast pointer while swigCPtr keeps the derived one for the
  /// action-specific calls below.
  /// </summary>
  public SurfaceVelocityConveyorBeltSetRealAction(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(SurfaceVelocityConveyorBeltSetRealAction obj) {
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(SurfaceVelocityConveyorBeltSetRealAction obj) {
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
          // The native reference is dropped through unreference from the base, and an access
          // violation it raises is ignored.
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          // Ownership is cleared first, and then a MethodAccessException is thrown without
          // deleting. Because the throw happens inside the lock, base.Dispose is skipped on this
          // path.
          swigCMemOwn = false;
          throw new MethodAccessException("C++ destructor does not have public access");
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The belt's pointer, the function name as UTF-8 bytes, the value and the time are all passed to
  /// the native constructor. The wrapper owns the new action.
  /// </summary>
  public SurfaceVelocityConveyorBeltSetRealAction(agxModel.SurfaceVelocityConveyorBelt callableObject, string functionName, double value, double time) : this(agxCallableSWIGPINVOKE.new_SurfaceVelocityConveyorBeltSetRealAction(agxModel.SurfaceVelocityConveyorBelt.getCPtr(callableObject), agx.agxSWIG.StringToUtf8Bytes(functionName), value, time), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public SWIGTYPE_p_agxStream__StorageAgent getStorageAgent() {
    IntPtr cPtr = agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_getStorageAgent(swigCPtr);
    // The storage agent wrapper is created with ownership false, so disposing it never frees the
    // native agent. A zero pointer yields null.
    SWIGTYPE_p_agxStream__StorageAgent ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_agxStream__StorageAgent(cPtr, false);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static string getConstructClassId() {
    // Static, so it needs no instance. The class id string comes straight from the native side.
    string ret = agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_getConstructClassId();
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getClassName() {
    // The class name is read from this particular native object through swigCPtr.
    string ret = agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_getClassName(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static agx.Serializable create() {
    IntPtr cPtr = agxCallableSWIGPINVOKE.SurfaceVelocityConveyorBeltSetRealAction_create();
    // The new object is wrapped only as an agx.Serializable that does not own it, so disposing the
    // wrapper leaves the native object alive. A zero pointer gives null.
    agx.Serializable ret = (cPtr == IntPtr.Zero) ? null : new agx.Serializable(cPtr, false);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
