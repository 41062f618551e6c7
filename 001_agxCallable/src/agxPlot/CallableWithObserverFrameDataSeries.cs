namespace agxPlot {

using global::System;
using global::System.Runtime.InteropServices;

/// <summary>
/// Series computed from a body, constraint, frame or contact force reader, optionally transformed
/// into observer frames.
/// </summary>
public class CallableWithObserverFrameDataSeries : agxPlot.DataSeries {
  private new HandleRef swigCPtr;
  public CallableWithObserverFrameDataSeries(global::System.IntPtr cPtr, bool cMemoryOwn) : base(agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(CallableWithObserverFrameDataSeries obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Updates both handles together: this one to the derived pointer and the base one to the upcast
  /// pointer, so they never point at different objects.
  /// </summary>
  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_SWIGUpcast(cPtr));
  }

  /// <summary>
  /// Hands the native pointer to a new owner; throws when this proxy does not own it, because then
  /// there is no ownership to pass on.
  /// </summary>
  public static HandleRef swigRelease(CallableWithObserverFrameDataSeries obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Ownership is cleared before Dispose so Dispose neither unreferences nor deletes the native
      // object being handed over.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Locked so concurrent disposal cannot release the native object twice.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      // Reference-counted natives are released by dropping one reference; destruction is left to
      // the count.
      if (isReferencedClass()) {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          try { unreference(); } catch (global::System.AccessViolationException) { }
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          // An owned native object that is not reference counted cannot be deleted from here, so
          // disposal throws, after ownership is cleared, and the base dispose below is skipped.
          throw new global::System.MethodAccessException("C++ destructor does not have public access");
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The function call string and name are passed as UTF-8 bytes; an error raised natively during
  /// construction is rethrown here as a pending exception.
  /// </summary>
  public CallableWithObserverFrameDataSeries(ixdedor.RigidBody rigidBody, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_0(ixdedor.RigidBody.getCPtr(rigidBody), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public CallableWithObserverFrameDataSeries(ixdedor.Constraint constraint, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_1(ixdedor.Constraint.getCPtr(constraint), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public CallableWithObserverFrameDataSeries(ixdedor.ObserverFrame constraint, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_2(ixdedor.ObserverFrame.getCPtr(constraint), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Contact forces are read between two bodies and filtered by contact type, which is passed as
  /// its int value.
  /// </summary>
  public CallableWithObserverFrameDataSeries(ixdedor.ContactForceReader cfr, string functionCall, ixdedor.RigidBody body1, ixdedor.RigidBody body2const, ixdedor.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_3(ixdedor.ContactForceReader.getCPtr(cfr), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), ixdedor.RigidBody.getCPtr(body1), ixdedor.RigidBody.getCPtr(body2const), (int)contactType, ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Contact forces are read between a body and a geometry and filtered by contact type.
  /// </summary>
  public CallableWithObserverFrameDataSeries(ixdedor.ContactForceReader cfr, string functionCall, ixdedor.RigidBody body, agxCollide.Geometry geom, ixdedor.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_4(ixdedor.ContactForceReader.getCPtr(cfr), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), ixdedor.RigidBody.getCPtr(body), agxCollide.Geometry.getCPtr(geom), (int)contactType, ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Contact forces are read between two geometries and filtered by contact type.
  /// </summary>
  public CallableWithObserverFrameDataSeries(ixdedor.ContactForceReader cfr, string functionCall, agxCollide.Geometry geom1, agxCollide.Geometry geom2const, ixdedor.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_5(ixdedor.ContactForceReader.getCPtr(cfr), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), agxCollide.Geometry.getCPtr(geom1), agxCollide.Geometry.getCPtr(geom2const), (int)contactType, ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Granular contact forces are read for a single body; no contact type applies here.
  /// </summary>
  public CallableWithObserverFrameDataSeries(ixdedor.GranularContactForceReader cfr, string functionCall, ixdedor.RigidBody body, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_6(ixdedor.GranularContactForceReader.getCPtr(cfr), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), ixdedor.RigidBody.getCPtr(body), ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public CallableWithObserverFrameDataSeries(ixdedor.GranularContactForceReader cfr, string functionCall, agxCollide.Geometry geo, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_7(ixdedor.GranularContactForceReader.getCPtr(cfr), ixdedor.agxSWIG.StringToUtf8Bytes(functionCall), agxCollide.Geometry.getCPtr(geo), ixdedor.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Adds a transform that evaluates the series in the given observer frame.
  /// </summary>
  public void addTransformFunction(string transformFunction, ixdedor.ObserverFrame frame) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_addTransformFunction(swigCPtr, ixdedor.agxSWIG.StringToUtf8Bytes(transformFunction), ixdedor.ObserverFrame.getCPtr(frame));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void addTransformFunctionInner(string transformFunction, ixdedor.ObserverFrame frame) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_addTransformFunctionInner(swigCPtr, ixdedor.agxSWIG.StringToUtf8Bytes(transformFunction), ixdedor.ObserverFrame.getCPtr(frame));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void addTransformFunctionOuter(string transformFunction, ixdedor.ObserverFrame frame) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_addTransformFunctionOuter(swigCPtr, ixdedor.agxSWIG.StringToUtf8Bytes(transformFunction), ixdedor.ObserverFrame.getCPtr(frame));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The two overloads differ only in the reference passed: a rigid body here, an observer frame in
  /// the next one.
  /// </summary>
  public void setRelativeFunction(string transformFunction, ixdedor.ObserverFrame frame, ixdedor.RigidBody rb) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_setRelativeFunction__SWIG_0(swigCPtr, ixdedor.agxSWIG.StringToUtf8Bytes(transformFunction), ixdedor.ObserverFrame.getCPtr(frame), ixdedor.RigidBody.getCPtr(rb));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void setRelativeFunction(string transformFunction, ixdedor.ObserverFrame frame, ixdedor.ObserverFrame obs) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_setRelativeFunction__SWIG_1(swigCPtr, ixdedor.agxSWIG.StringToUtf8Bytes(transformFunction), ixdedor.ObserverFrame.getCPtr(frame), ixdedor.ObserverFrame.getCPtr(obs));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
