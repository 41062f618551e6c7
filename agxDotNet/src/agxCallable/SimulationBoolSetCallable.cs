/*
 * Wraps a native callable that is bound to a simulation and takes a bool, with lifetime managed
 * through agx.Referenced. The pointer flow matches its sibling callables: the original pointer is
 * used for calls, the upcast one goes to the base, and swigCMemOwn tracks whether disposal must
 * free the object. makeCall and isValid each rethrow a pending native exception after returning.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class SimulationBoolSetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  public SimulationBoolSetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.SimulationBoolSetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(SimulationBoolSetCallable obj) {
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    // The base is updated after swigCPtr, using the upcast form of the same new pointer.
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.SimulationBoolSetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(SimulationBoolSetCallable obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      // Releasing null yields a zero handle instead of throwing, which mirrors getCPtr.
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          // For referenced classes the native reference is dropped rather than the object being
          // deleted.
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_SimulationBoolSetCallable(swigCPtr);
        }
      }
      // base.Dispose runs whether or not this class freed anything, so the base can clear its own
      // state.
      base.Dispose(disposing);
    }
  }

  public SimulationBoolSetCallable(string callstring, agxSDK.Simulation object_) : this(agxCallableSWIGPINVOKE.new_SimulationBoolSetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agxSDK.Simulation.getCPtr(object_)), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Creates and owns a native callable that has no call string or simulation attached.
  /// </summary>
  public SimulationBoolSetCallable() : this(agxCallableSWIGPINVOKE.new_SimulationBoolSetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void makeCall(bool input) {
    // The bool argument goes to the native callable unchanged, and any native error is rethrown
    // afterwards.
    agxCallableSWIGPINVOKE.SimulationBoolSetCallable_makeCall(swigCPtr, input);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.SimulationBoolSetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
