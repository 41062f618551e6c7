/*
 * Wraps a native callable that is bound to a simulation and accepts a double, on top of
 * agx.Referenced. Every operation goes through agxCallableSWIGPINVOKE with the stored handle,
 * followed by a check that rethrows a pending native exception. Wrappers made by the public
 * constructors own their native object. Wrappers made from an existing pointer own it only when
 * cMemoryOwn is true.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class SimulationDoubleSetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  /// <summary>
  /// The upcast is done by the native side before the base constructor runs, so the base never
  /// holds the derived-type address.
  /// </summary>
  public SimulationDoubleSetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.SimulationDoubleSetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(SimulationDoubleSetCallable obj) {
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.SimulationDoubleSetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(SimulationDoubleSetCallable obj) {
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
          // A thrown access violation is swallowed here so disposal can still reach base.Dispose.
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        // Objects that are not referenced classes are deleted outright through
        // delete_SimulationDoubleSetCallable.
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_SimulationDoubleSetCallable(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The native constructor receives the call string as UTF-8 bytes and the simulation pointer. The
  /// wrapper owns the result.
  /// </summary>
  public SimulationDoubleSetCallable(string callstring, agxSDK.Simulation object_) : this(agxCallableSWIGPINVOKE.new_SimulationDoubleSetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agxSDK.Simulation.getCPtr(object_)), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public SimulationDoubleSetCallable() : this(agxCallableSWIGPINVOKE.new_SimulationDoubleSetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void makeCall(double input) {
    // The double input is sent to the native callable. This method returns nothing, and errors
    // arrive only as rethrown pending exceptions.
    agxCallableSWIGPINVOKE.SimulationDoubleSetCallable_makeCall(swigCPtr, input);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.SimulationDoubleSetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
