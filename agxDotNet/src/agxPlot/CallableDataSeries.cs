/*
 * Wraps a native data series object in a managed class derived from DataSeries. Each public
 * constructor converts its arguments and calls a native factory: objects become native pointers
 * through getCPtr, strings become UTF-8 bytes and enums become ints. The returned pointer goes to
 * the pointer constructor with ownership set to true. That constructor keeps the raw pointer and
 * gives the base class an upcast one. Ownership is tracked in swigCMemOwn: swigRelease hands it to
 * the caller, and Dispose either unreferences the native object or throws if the object is not
 * reference counted.
 */
namespace agxPlot {
    public class CallableDataSeries : DataSeries {
        /// <summary>
        /// Holds the pointer for this derived type, while the base holds the upcast one; the
        /// HandleRef keeps this wrapper reachable during native calls.
        /// </summary>
        private global::System.Runtime.InteropServices.HandleRef swigCPtr;

        /// <summary>
        /// When cMemoryOwn is true, Dispose gives up the native reference; when it is false,
        /// Dispose leaves the native object alone.
        /// </summary>
        public CallableDataSeries(global::System.IntPtr cPtr, bool cMemoryOwn) : base(agxPlotSWIGPINVOKE.CallableDataSeries_SWIGUpcast(cPtr), cMemoryOwn)
        {
            swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        /// <summary>
        /// A null wrapper maps to a zero pointer, so native calls receive "no object" instead of a
        /// managed NullReferenceException.
        /// </summary>
        public static global::System.Runtime.InteropServices.HandleRef getCPtr(CallableDataSeries obj) {
            return (obj == null) ? new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
        }

        /// <summary>
        /// Replaces both pointers together, this class's handle and the base's upcast handle, so
        /// the two views keep referring to the same native object.
        /// </summary>
        protected void ReconfigureSwigPointer(global::System.IntPtr cPtr) {
            swigCPtr = new global::System.Runtime.InteropServices.HandleRef(this, cPtr);            base.ReconfigureSwigPointer(agxPlotSWIGPINVOKE.CallableDataSeries_SWIGUpcast(cPtr));
        }

        /// <summary>
        /// Clears ownership before calling Dispose, so Dispose neither unreferences nor throws, and
        /// the returned pointer stays valid for its new owner. A non-owning wrapper throws, and
        /// null gives a zero handle.
        /// </summary>
        public static global::System.Runtime.InteropServices.HandleRef swigRelease(CallableDataSeries obj) {
            if (obj != null) {
                if (!obj.swigCMemOwn)
                    throw new global::System.ApplicationException("Cannot release ownership as memory is not owned");
                global::System.Runtime.InteropServices.HandleRef ptr = obj.swigCPtr;
                obj.swigCMemOwn = false;
                obj.Dispose();
                return ptr;
            } else {
                return new global::System.Runtime.InteropServices.HandleRef(null, global::System.IntPtr.Zero);
            }
        }

        /// <summary>
        /// The lock serializes disposal on one instance; clearing swigCMemOwn first makes any
        /// repeated call skip the native release.
        /// </summary>
        protected override void Dispose(bool disposing) {
            lock(this) {
                // Reference-counted objects are released by unreference; an
                // AccessViolationException from that call is swallowed.
                if (isReferencedClass()) {
                    if (swigCMemOwn && (swigCPtr.Handle != global::System.IntPtr.Zero)) {
                        swigCMemOwn = false;
                        try {
                            unreference();
                        } catch (global::System.AccessViolationException) {
                        }
                    }
                } else if (swigCMemOwn && (swigCPtr.Handle != global::System.IntPtr.Zero)) {
                    // The flag is cleared before throwing, so a second Dispose passes straight to
                    // the base instead of throwing again.
                    swigCMemOwn = false;
                    throw new global::System.MethodAccessException("C++ destructor does not have public access");
                }
                // The base releases its own state only after this class has dealt with its
                // pointer.
                base.Dispose(disposing);
            }
        }

  /// <summary>
  /// Any native exception left pending by the factory is rethrown here in managed code, before the
  /// caller gets the object.
  /// </summary>
  public CallableDataSeries(agx.RigidBody rigidBody, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_0(agx.RigidBody.getCPtr(rigidBody), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same pattern as the rigid body overload, with the constraint passed as its native pointer.
  /// </summary>
  public CallableDataSeries(agx.Constraint constraint, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_1(agx.Constraint.getCPtr(constraint), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Converts the conveyor belt through its own getCPtr and otherwise matches the other overloads.
  /// </summary>
  public CallableDataSeries(agxModel.SurfaceVelocityConveyorBelt conveyorBelt, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_2(agxModel.SurfaceVelocityConveyorBelt.getCPtr(conveyorBelt), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The observer frame variant calls the native factory with index 3.
  /// </summary>
  public CallableDataSeries(agx.ObserverFrame observerFrame, string functionCall, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_3(agx.ObserverFrame.getCPtr(observerFrame), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The contact type is passed as the integer value of the enum, together with a reader and two
  /// bodies.
  /// </summary>
  public CallableDataSeries(agx.ContactForceReader cfr, string functionCall, agx.RigidBody body1, agx.RigidBody body2, agx.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_4(agx.ContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.RigidBody.getCPtr(body1), agx.RigidBody.getCPtr(body2), (int)contactType, agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The body-and-geometry pairing uses its own native factory; arguments are converted in
  /// declaration order.
  /// </summary>
  public CallableDataSeries(agx.ContactForceReader cfr, string functionCall, agx.RigidBody body, agxCollide.Geometry geo, agx.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_5(agx.ContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.RigidBody.getCPtr(body), agxCollide.Geometry.getCPtr(geo), (int)contactType, agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Takes two geometries; if either is null, a zero pointer is passed for it.
  /// </summary>
  public CallableDataSeries(agx.ContactForceReader cfr, string functionCall, agxCollide.Geometry geo1, agxCollide.Geometry geo2, agx.ContactForceReader.ContactType contactType, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_6(agx.ContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agxCollide.Geometry.getCPtr(geo1), agxCollide.Geometry.getCPtr(geo2), (int)contactType, agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The granular reader overload pairs the reader with a single body and no contact type.
  /// </summary>
  public CallableDataSeries(agx.GranularContactForceReader cfr, string functionCall, agx.RigidBody body, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_7(agx.GranularContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agx.RigidBody.getCPtr(body), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Same as the granular body overload, but for a single geometry.
  /// </summary>
  public CallableDataSeries(agx.GranularContactForceReader cfr, string functionCall, agxCollide.Geometry geo, string name) : this(agxPlotSWIGPINVOKE.new_CallableDataSeries__SWIG_8(agx.GranularContactForceReader.getCPtr(cfr), agx.agxSWIG.StringToUtf8Bytes(functionCall), agxCollide.Geometry.getCPtr(geo), agx.agxSWIG.StringToUtf8Bytes(name)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

}

}
