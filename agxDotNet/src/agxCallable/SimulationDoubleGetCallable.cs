/*
 * Wraps a native callable that is bound to a simulation and returns a double, derived from
 * agx.Referenced. One native object is seen through two handles: swigCPtr for its own calls and an
 * upcast pointer for the base. makeCall returns the native double, isValid returns the native
 * flag, and both turn pending native exceptions into thrown ones. Dispose and swigRelease use
 * swigCMemOwn to make sure the object is freed at most once.
 */
namespace agxCallable {

using System;
using System.Runtime.InteropServices;

public class SimulationDoubleGetCallable : agx.Referenced {
  private HandleRef swigCPtr;

  /// <summary>
  /// Passing false for cMemoryOwn makes this a non-owning view whose Dispose leaves the native
  /// object alone.
  /// </summary>
  public SimulationDoubleGetCallable(IntPtr cPtr, bool cMemoryOwn) : base(agxCallableSWIGPINVOKE.SimulationDoubleGetCallable_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public new static HandleRef getCPtr(SimulationDoubleGetCallable obj) {
    return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxCallableSWIGPINVOKE.SimulationDoubleGetCallable_SWIGUpcast(cPtr));
  }

  public new static HandleRef swigRelease(SimulationDoubleGetCallable obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      // The handle is captured before Dispose so it can still be returned afterwards.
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
        // The check is made under the lock, so only the first disposer acts on an owned, non-zero
        // handle.
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          try { unreference(); } catch (System.AccessViolationException) {}
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          agxCallableSWIGPINVOKE.delete_SimulationDoubleGetCallable(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The simulation argument may be null; getCPtr then passes a zero pointer to the native
  /// constructor.
  /// </summary>
  public SimulationDoubleGetCallable(string callstring, agxSDK.Simulation object_) : this(agxCallableSWIGPINVOKE.new_SimulationDoubleGetCallable__SWIG_0(agx.agxSWIG.StringToUtf8Bytes(callstring), agxSDK.Simulation.getCPtr(object_)), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public SimulationDoubleGetCallable() : this(agxCallableSWIGPINVOKE.new_SimulationDoubleGetCallable__SWIG_1(), true) {
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public double makeCall() {
    // The value is produced on the native side from the bound simulation and returned only after
    // the exception check.
    double ret = agxCallableSWIGPINVOKE.SimulationDoubleGetCallable_makeCall(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool isValid() {
    bool ret = agxCallableSWIGPINVOKE.SimulationDoubleGetCallable_isValid(swigCPtr);
    if (agxCallableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCallableSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
