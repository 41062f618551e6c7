/*
 * Wraps a native callable that is bound to a simulation and returns a bool, derived from
 * agx.Referenced. Construction goes through agxCallableSWIGPINVOKE, and the resulting pointer is
 * stored both here and, upcast, in the base. Each public operation calls the native side with
 * swigCPtr and then rethrows any pending native exception. Dispose frees the native object only
 * while this wrapper still owns it.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class SimulationBoolGetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  public SimulationBoolGetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.SimulationBoolGetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(SimulationBoolGetCallable obj) {
    // The returned HandleRef also references the wrapper, which keeps it from being collected
    // while a native call that uses the pointer is running.
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.SimulationBoolGetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(SimulationBoolGetCallable obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      // Dispose runs with ownership already false, so it skips both unreference and delete and
      // only calls base.Dispose.
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  protected override void Dispose(bool disposing) {
    lock(this) {
      if (isReferencedClass()) {
        // Both the ownership flag and a non-zero handle are required, so wrappers built from a
        // zero pointer are never freed.
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_SimulationBoolGetCallable(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The simulation's pointer comes from agxSDK.Simulation.getCPtr, and the call string is
  /// converted to UTF-8 bytes before the native constructor sees it.
  /// </summary>
  public SimulationBoolGetCallable(string callstring, agxSDK.Simulation object_) : this(agxCallableSWIGPINVOKE.new_SimulationBoolGetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agxSDK.Simulation.getCPtr(object_)), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public SimulationBoolGetCallable() : this(agxCallableSWIGPINVOKE.new_SimulationBoolGetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool makeCall() {
    // The bool result is read before the exception check, but it is discarded if a native
    // exception is pending.
    bool ret = agxCallableSWIGPINVOKE.SimulationBoolGetCallable_makeCall(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.SimulationBoolGetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
