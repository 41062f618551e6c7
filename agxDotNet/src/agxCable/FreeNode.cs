namespace agxCable {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Class FreeNode.
/// This class has native code
/// </summary>
public class FreeNode : agxCable.Node {
  /// <summary>
  /// Pointer typed as FreeNode. The base class holds the upcast Node pointer instead, so calls
  /// declared here must use this one.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// The base gets the upcast address because the Node part of a native FreeNode may sit at a
  /// different address. cMemoryOwn decides whether Dispose releases the native object.
  /// </summary>
  public FreeNode(IntPtr cPtr, bool cMemoryOwn) : base(agxCableSWIGPINVOKE.FreeNode_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(FreeNode obj) {
    // A null wrapper becomes a zero handle, so native calls receive a null pointer rather than a
    // managed NullReferenceException.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Releases any resources used by this object
  /// </summary>
  public override void Dispose() {
    // The lock stops two threads from both seeing swigCMemOwn as true and releasing the same
    // native object twice.
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          // The flag is cleared before unreference(), so a second Dispose does not release the
          // object again.
          swigCMemOwn = false;
          try {
          unreference();
          } catch(System.AccessViolationException) {}
        }
      }
      else {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          // The flag is cleared before throwing. When this throws, SuppressFinalize and
          // base.Dispose are skipped.
          throw new System.MethodAccessException("C++ destructor does not have public access");
        }
      }
      // Must come after the release above. base.Dispose then handles the upcast pointer the base
      // class holds.
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>Constructor that creates a FreeNode at the given world position.<para>
  /// <returns>Value of type FreeNode</returns>
  /// <para></summary>
  /// <param name="worldPosition"></param>
  /// <returns>Value of type FreeNode</returns>
  /// <para></para>
  public FreeNode(agx.Vec3 worldPosition) : this(agxCableSWIGPINVOKE.new_FreeNode__SWIG_0(agx.Vec3.getCPtr(worldPosition)), true) {
    // Native errors are queued as a pending exception and are only raised by this check.
    if (agxCableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>Constructor that creates a FreeNode<para>
  /// <returns>Value of type FreeNode</returns>
  /// <para></summary>
  /// <param name="worldX"></param>
  /// <param name="worldY"></param>
  /// <param name="worldZ"></param>
  /// <returns>Value of type FreeNode</returns>
  /// <para></para>
  public FreeNode(double worldX, double worldY, double worldZ) : this(agxCableSWIGPINVOKE.new_FreeNode__SWIG_1(worldX, worldY, worldZ), true) {
  }

  /// <summary>
  /// <returns>Value of type FreeNode</returns>
  /// <para></summary>
  /// <param name="obj"></param>
  /// <returns>Value of type FreeNode</returns>
  /// <para></para>
  public static FreeNode fromSerializable(agx.Serializable obj) {
    IntPtr cPtr = agxCableSWIGPINVOKE.FreeNode_fromSerializable(agx.Serializable.getCPtr(obj));
    // Wrapped without ownership, so disposing the result never releases the native object. A zero
    // pointer yields null.
    FreeNode ret = (cPtr == IntPtr.Zero) ? null : new FreeNode(cPtr, false);
    return ret;
  }

  /// <summary>
  /// <returns>Value of type Serializable</returns>
  /// <para></summary>
  /// <returns>Value of type Serializable</returns>
  /// <para></para>
  public new agx.Serializable asSerializable() {
    IntPtr cPtr = agxCableSWIGPINVOKE.FreeNode_asSerializable(swigCPtr);
    // Not owned, so disposing this view leaves the node's native object untouched.
    agx.Serializable ret = (cPtr == IntPtr.Zero) ? null : new agx.Serializable(cPtr, false);
    return ret;
  }

  /// <summary>
  /// <returns>Value of type Uuid</returns>
  /// <para></summary>
  /// <returns>Value of type Uuid</returns>
  /// <para></para>
  public new agx.Uuid getUuid() {
    // The Uuid comes back as a new native value owned by the wrapper, so disposing it frees only
    // that copy.
    agx.Uuid ret = new agx.Uuid(agxCableSWIGPINVOKE.FreeNode_getUuid(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// <returns>Value of type unsignedInt</returns>
  /// <para></summary>
  /// <returns>Value of type unsignedInt</returns>
  /// <para></para>
  public new uint getIndex() {
    uint ret = agxCableSWIGPINVOKE.FreeNode_getIndex(swigCPtr);
    return ret;
  }

  /// <summary>
  /// <returns>Value of type string</returns>
  /// <para></summary>
  /// <returns>Value of type string</returns>
  /// <para></para>
  public new string getClassName() {
    string ret = agxCableSWIGPINVOKE.FreeNode_getClassName(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Enable or disable serialization.
  /// <para></summary>
  /// <param name="flag"></param>
  /// <returns>Value of type void</returns>
  /// <para></para>
  public new void setEnableSerialization(bool flag) {
    agxCableSWIGPINVOKE.FreeNode_setEnableSerialization(swigCPtr, flag);
  }

  /// <summary>User defined uuid.
  /// <para></summary>
  /// <param name="uuid"></param>
  /// <returns>Value of type void</returns>
  /// <para></para>
  public new void setUuid(agx.Uuid uuid) {
    agxCableSWIGPINVOKE.FreeNode_setUuid(swigCPtr, agx.Uuid.getCPtr(uuid));
    // Errors from the native setter surface only through this pending-exception check.
    if (agxCableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// <returns>Value of type bool</returns>
  /// <para></summary>
  /// <returns>Value of type bool</returns>
  /// <para></para>
  public new bool getEnableSerialization() {
    bool ret = agxCableSWIGPINVOKE.FreeNode_getEnableSerialization(swigCPtr);
    return ret;
  }
}

}
