/*
 * Wraps a native data generator that gets its values from a DataListener callback. Construction
 * passes the listener's native handle and takes ownership of the new object. getValue returns an
 * owning Result. Ownership and disposal follow the same swigCMemOwn and handle pattern as the
 * other generators.
 */
namespace agxPlot {

using global::System;
using global::System.Runtime.InteropServices;

/// <summary>
/// Keeps its own native handle beside the base DataGenerator's upcast handle, and
/// ReconfigureSwigPointer resets both together.
/// </summary>
public class CallbackDataGenerator : DataGenerator {
  private new HandleRef swigCPtr;

  public CallbackDataGenerator(global::System.IntPtr cPtr, bool cMemoryOwn) : base(agxPlotSWIGPINVOKE.CallbackDataGenerator_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(CallbackDataGenerator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxPlotSWIGPINVOKE.CallbackDataGenerator_SWIGUpcast(cPtr));
  }

  /// <summary>
  /// Clearing the flag before Dispose leaves the native object alive for the caller who takes the
  /// returned handle.
  /// </summary>
  public static HandleRef swigRelease(CallbackDataGenerator obj) {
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
  /// An owned object that is not reference-counted cannot be deleted from here, so Dispose throws
  /// and base.Dispose is skipped. Since the flag is already cleared, a second call passes through
  /// to the base.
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
  /// The listener is passed by native handle only, and native errors are rethrown after the call.
  /// </summary>
  public CallbackDataGenerator(DataListener callback) : this(agxPlotSWIGPINVOKE.new_CallbackDataGenerator(DataListener.getCPtr(callback)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The Result owns the returned native pointer and frees it when disposed.
  /// </summary>
  public override agxPlot.DataGenerator.Result getValue() {
    agxPlot.DataGenerator.Result ret = new agxPlot.DataGenerator.Result(agxPlotSWIGPINVOKE.CallbackDataGenerator_getValue(swigCPtr), true);
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
