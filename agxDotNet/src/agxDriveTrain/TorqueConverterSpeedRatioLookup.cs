/*
 * Wraps a native lookup table object that derives from LinearLookupTable. Its
 * variableLookupFunction override asks the native object for its value and returns it. The base
 * class is handed the upcast pointer, while this class keeps its own typed pointer for its calls.
 * Dispose drops a native reference when the wrapper owns the object.
 */
namespace agxDriveTrain {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Class TorqueConverterSpeedRatioLookup.
/// This class has native code
/// </summary>
public class TorqueConverterSpeedRatioLookup : agxPowerLine.LinearLookupTable {
  private HandleRef swigCPtr;

  public TorqueConverterSpeedRatioLookup(IntPtr cPtr, bool cMemoryOwn) : base(agxDriveTrainSWIGPINVOKE.TorqueConverterSpeedRatioLookup_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(TorqueConverterSpeedRatioLookup obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Releases any resources used by this object
  /// </summary>
  public override void Dispose() {
    // The lock and the early clearing of swigCMemOwn make repeated Dispose calls skip the release.
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          try {
          unreference();
          } catch(System.AccessViolationException) {}
        }
      }
      else {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          throw new System.MethodAccessException("C++ destructor does not have public access");
        }
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// The wrapper owns the new native object (true).
  /// </summary>
  public TorqueConverterSpeedRatioLookup() : this(agxDriveTrainSWIGPINVOKE.new_TorqueConverterSpeedRatioLookup(), true) {
  }

  /// <summary>
  /// <returns>Value of type double</returns>
  /// <para></summary>
  /// <returns>Value of type double</returns>
  /// <para></para>
  public override double variableLookupFunction() {
    // The value comes straight from the native object, passed through its typed pointer.
    double ret = agxDriveTrainSWIGPINVOKE.TorqueConverterSpeedRatioLookup_variableLookupFunction(swigCPtr);
    return ret;
  }
}

}
