/*
 * Wraps a native buffer-backed data generator so managed code can create it and read values from
 * it. The wrapper keeps its own native handle while the base DataGenerator holds an upcast one.
 * Ownership is tracked by swigCMemOwn, so the native object is released at most once.
 */
namespace agxPlot {

using global::System;
using global::System.Runtime.InteropServices;

public class BufferDataGenerator : agxPlot.DataGenerator {
  private new HandleRef swigCPtr;
  /// <summary>
  /// The base gets the pointer converted to the DataGenerator type, while swigCPtr keeps the
  /// original address for calls specific to this class.
  /// </summary>
  public BufferDataGenerator(global::System.IntPtr cPtr, bool cMemoryOwn) : base(agxPlotSWIGPINVOKE.BufferDataGenerator_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(BufferDataGenerator obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Both handles must change together, or this class and its base would point at different native
  /// objects.
  /// </summary>
  protected new void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxPlotSWIGPINVOKE.BufferDataGenerator_SWIGUpcast(cPtr));
  }

  /// <summary>
  /// Clears the ownership flag before Dispose, so the native object is neither deleted nor
  /// unreferenced and the returned handle stays valid for the new owner.
  /// </summary>
  public static HandleRef swigRelease(BufferDataGenerator obj) {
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
  /// The lock and the flag reset before the native call make a repeat Dispose a no-op.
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
          agxPlotSWIGPINVOKE.delete_BufferDataGenerator(swigCPtr);
        }
      }
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// The path is passed as UTF-8 bytes, and errors raised by native code are rethrown here.
  /// </summary>
  public BufferDataGenerator(agx.Uuid entityId, string dataPath, agxSDK.Simulation simulation) : this(agxPlotSWIGPINVOKE.new_BufferDataGenerator(agx.Uuid.getCPtr(entityId), agx.agxSWIG.StringToUtf8Bytes(dataPath), agxSDK.Simulation.getCPtr(simulation)), true) {
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// The Result wraps the returned pointer with ownership, so disposing it frees the native value.
  /// </summary>
  public override agxPlot.DataGenerator.Result getValue() {
    agxPlot.DataGenerator.Result ret = new agxPlot.DataGenerator.Result(agxPlotSWIGPINVOKE.BufferDataGenerator_getValue(swigCPtr), true);
    if (agxPlotSWIGPINVOKE.SWIGPendingException.Pending) throw agxPlotSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
