/*
 * Wraps a native FBX writer object behind a managed handle and forwards each public method to a
 * matching agxOSGSWIGPINVOKE entry point, passing the stored handle. After each native call it
 * checks for an exception the native side left pending and rethrows it. Ownership of the native
 * object follows a flag that Dispose and swigRelease both clear, so only one of them releases the
 * object.
 */
namespace agxOSG {

using System;
using System.Runtime.InteropServices;

public class FBXWriter : agx.Referenced {
  /// <summary>
  /// Holds this type's own native pointer, while the base class receives the upcast pointer from
  /// FBXWriter_SWIGUpcast.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// cMemoryOwn decides whether Dispose later releases the native object.
  /// </summary>
  public FBXWriter(IntPtr cPtr, bool cMemoryOwn) : base(agxOSGSWIGPINVOKE.FBXWriter_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(FBXWriter obj) {
    // A null wrapper gives a zero handle, so the native side receives a null pointer instead of
    // the caller getting a managed exception.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands ownership to the caller: the flag is cleared before Dispose, so Dispose skips the
  /// release and the returned handle still points at a live object.
  /// </summary>
  public static HandleRef swigRelease(FBXWriter obj) {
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
    // The flag is cleared before releasing, so a second Dispose finds nothing owned and neither
    // unreferences nor throws again.
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          try {
            // Reference-counted objects drop one reference here, and an AccessViolationException
            // from that call is swallowed.
            unreference();
          } catch (AccessViolationException) {
          }
        }
      } else {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          throw new MethodAccessException("C++ destructor does not have public access");
        }
      }
      base.Dispose(disposing);
    }
  }

  public FBXWriter() : this(agxOSGSWIGPINVOKE.new_FBXWriter(), true) {
    // An error raised natively during construction surfaces here as a managed exception.
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public void init(string path) {
    // The path is passed to native code as UTF-8 bytes.
    agxOSGSWIGPINVOKE.FBXWriter_init(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(path));
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool connect(agxSDK.Simulation simulation) {
    bool ret = agxOSGSWIGPINVOKE.FBXWriter_connect__SWIG_0(swigCPtr, agxSDK.Simulation.getCPtr(simulation));
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// This overload reaches a separate native entry point from the Simulation overload.
  /// </summary>
  public bool connect(agxSDK.SimulationController simulationController) {
    bool ret = agxOSGSWIGPINVOKE.FBXWriter_connect__SWIG_1(swigCPtr, agxSDK.SimulationController.getCPtr(simulationController));
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool disconnect() {
    bool ret = agxOSGSWIGPINVOKE.FBXWriter_disconnect(swigCPtr);
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool addMesh(uint id, agx.Vec3Vector vertices, agx.UInt32Vector indices, agx.Vec3Vector normals, agx.Vec2Vector texCoordinates, agx.AffineMatrix4x4 transform, agxCollide.RenderMaterial material) {
    bool ret = agxOSGSWIGPINVOKE.FBXWriter_addMesh__SWIG_0(swigCPtr, id, agx.Vec3Vector.getCPtr(vertices), agx.UInt32Vector.getCPtr(indices), agx.Vec3Vector.getCPtr(normals), agx.Vec2Vector.getCPtr(texCoordinates), transform, agxCollide.RenderMaterial.getCPtr(material));
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same as the overload above, minus the material argument, through its own native entry point.
  /// </summary>
  public bool addMesh(uint id, agx.Vec3Vector vertices, agx.UInt32Vector indices, agx.Vec3Vector normals, agx.Vec2Vector texCoordinates, agx.AffineMatrix4x4 transform) {
    bool ret = agxOSGSWIGPINVOKE.FBXWriter_addMesh__SWIG_1(swigCPtr, id, agx.Vec3Vector.getCPtr(vertices), agx.UInt32Vector.getCPtr(indices), agx.Vec3Vector.getCPtr(normals), agx.Vec2Vector.getCPtr(texCoordinates), transform);
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool writeToFile() {
    bool ret = agxOSGSWIGPINVOKE.FBXWriter_writeToFile(swigCPtr);
    if (agxOSGSWIGPINVOKE.SWIGPendingException.Pending) throw agxOSGSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
