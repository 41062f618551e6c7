/*
 * Wraps a native data series that reads a value through a named function call on a rigid body,
 * constraint, observer frame or contact force reader. Each constructor picks a matching native
 * overload, converts strings to UTF-8 bytes and enums to int, and takes ownership of the new
 * object. Transform and relative functions are then added through the methods after construction,
 * each acting on the same native object through swigCPtr. Like the other wrappers, it keeps its
 * own handle beside the base DataSeries handle and tracks ownership through swigCMemOwn.
 */
namespace agxPlot {

using global::System;
using global::System.Runtime.InteropServices;

public class CallableWithObserverFrameDataSeries : agxPlot.DataSeries {
  /// <summary>
  /// Hides the base field so this class keeps the unconverted native address, while the base uses
  /// the upcast one.
  /// </summary>
  private new HandleRef swigCPtr;
  /// <summary>
  /// The base receives the pointer upcast to DataSeries, and swigCPtr keeps the original for calls
  /// to this type's native functions.
  /// </summary>
  public CallableWithObserverFrameDataSeries(global::System.IntPtr cPtr, bool cMemoryOwn) : base(agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(CallableWithObserverFrameDataSeries obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Both handles are reset together so the wrapper and its base keep referring to the same native
  /// object.
  /// </summary>
  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_SWIGUpcast(cPtr));
  }

  /// <summary>
  /// A null argument yields a zero handle, and a non-owning wrapper throws instead of handing over
  /// memory it does not own. Clearing the flag first keeps Dispose from deleting or unreferencing
  /// the object the caller now owns.
  /// </summary>
  public static HandleRef swigRelease(CallableWithObserverFrameDataSeries obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  /// <summary>
  /// Reference-counted objects are unreferenced, with an AccessViolationException swallowed.
  /// Otherwise an owned object cannot be deleted from here, so this throws after clearing the flag
  /// and never reaches base.Dispose. A second call then finds the flag cleared and does not throw.
  /// </summary>
  protected override void Dispose(bool disposing) {
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          try { unreference(); } catch (global::System.AccessViolationException) { }
        }
      } else {
        if (swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          throw new global::System.MethodAccessException("C++ destructor does not have public access");
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The overloads differ only in the object being observed; after each one, any exception recorded
  /// by native code is rethrown before the wrapper is used.
  /// </summary>
  public CallableWithObserverFrameDataSeries(agx.RigidBody rigidBody, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_0(agx.RigidBody.getCPtr(rigidBody), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public CallableWithObserverFrameDataSeries(agx.Constraint constraint, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_1(agx.Constraint.getCPtr(constraint), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The parameter named constraint is an ObserverFrame, and it selects a native overload other
  /// than the Constraint one above.
  /// </summary>
  public CallableWithObserverFrameDataSeries(agx.ObserverFrame constraint, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_2(agx.ObserverFrame.getCPtr(constraint), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes two rigid bodies and a contact type, which is passed to native code as its int value.
  /// </summary>
  public CallableWithObserverFrameDataSeries(agx.ContactForceReader cfr, string functionCall, agx.RigidBody body1, agx.RigidBody body2const, agx.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_3(agx.ContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.RigidBody.getCPtr(body1), agx.RigidBody.getCPtr(body2const), (int)contactType, agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Mixes a rigid body and a geometry, selecting the fourth contact-reader overload.
  /// </summary>
  public CallableWithObserverFrameDataSeries(agx.ContactForceReader cfr, string functionCall, agx.RigidBody body, agxCollide.Geometry geom, agx.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_4(agx.ContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.RigidBody.getCPtr(body), agxCollide.Geometry.getCPtr(geom), (int)contactType, agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes two geometries, so the series is tied to contacts between geometry pairs rather than
  /// bodies.
  /// </summary>
  public CallableWithObserverFrameDataSeries(agx.ContactForceReader cfr, string functionCall, agxCollide.Geometry geom1, agxCollide.Geometry geom2const, agx.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_5(agx.ContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agxCollide.Geometry.getCPtr(geom1), agxCollide.Geometry.getCPtr(geom2const), (int)contactType, agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Granular contact readers take a single body or geometry with no contact type.
  /// </summary>
  public CallableWithObserverFrameDataSeries(agx.GranularContactForceReader cfr, string functionCall, agx.RigidBody body, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_6(agx.GranularContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.RigidBody.getCPtr(body), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public CallableWithObserverFrameDataSeries(agx.GranularContactForceReader cfr, string functionCall, agxCollide.Geometry geo, string name) : this(agxPlotSWIGPINVOKE.new_CallableWithObserverFrameDataSeries__SWIG_7(agx.GranularContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agxCollide.Geometry.getCPtr(geo), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Forwards the function name and frame to the native series; any native error is rethrown here.
  /// </summary>
  public void addTransformFunction(string transformFunction, agx.ObserverFrame frame) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_addTransformFunction(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(transformFunction), agx.ObserverFrame.getCPtr(frame));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same arguments as addTransformFunction, but forwarded to a separate native entry point.
  /// </summary>
  public void addTransformFunctionInner(string transformFunction, agx.ObserverFrame frame) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_addTransformFunctionInner(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(transformFunction), agx.ObserverFrame.getCPtr(frame));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same arguments again, forwarded to the outer variant of the native call.
  /// </summary>
  public void addTransformFunctionOuter(string transformFunction, agx.ObserverFrame frame) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_addTransformFunctionOuter(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(transformFunction), agx.ObserverFrame.getCPtr(frame));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This overload passes a rigid body as the third argument.
  /// </summary>
  public void setRelativeFunction(string transformFunction, agx.ObserverFrame frame, agx.RigidBody rb) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_setRelativeFunction__SWIG_0(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(transformFunction), agx.ObserverFrame.getCPtr(frame), agx.RigidBody.getCPtr(rb));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// This overload passes a second observer frame in place of the rigid body.
  /// </summary>
  public void setRelativeFunction(string transformFunction, agx.ObserverFrame frame, agx.ObserverFrame obs) {
    agxPlotSWIGPINVOKE.CallableWithObserverFrameDataSeries_setRelativeFunction__SWIG_1(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(transformFunction), agx.ObserverFrame.getCPtr(frame), agx.ObserverFrame.getCPtr(obs));
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
