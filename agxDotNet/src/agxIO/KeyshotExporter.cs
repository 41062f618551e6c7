/*
 * Wraps a native exporter behind a managed class. Each public method passes the stored native
 * pointer and its arguments to a matching entry point on agxIOSWIGPINVOKE. It then checks
 * SWIGPendingException and rethrows any exception the native side queued before returning. Strings
 * cross as UTF-8 byte arrays. The wrapper keeps a HandleRef plus an ownership flag, and Dispose
 * uses both to release the native instance. Objects handed back by native calls are wrapped
 * without ownership, so disposing them leaves the native data alone.
 */
using System;
using System.Runtime.InteropServices;

namespace agxIO {

public class KeyshotExporter : agx.Referenced {
  /// <summary>
  /// Pointer typed for this class; the base class is instead given the pointer returned by
  /// KeyshotExporter_SWIGUpcast, so both must be updated together.
  /// </summary>
  private HandleRef swigCPtr;

  /// <summary>
  /// cMemoryOwn true makes this wrapper responsible for releasing the native object in Dispose;
  /// false leaves that to another owner.
  /// </summary>
  public KeyshotExporter(IntPtr cPtr, bool cMemoryOwn) : base(agxIOSWIGPINVOKE.KeyshotExporter_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(KeyshotExporter obj) {
    // A null wrapper maps to a zero handle, so native calls receive a null pointer instead of the
    // managed side throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Repoints this wrapper and its base at another native object together; the ownership flag is
  /// left as it was.
  /// </summary>
  protected void ReconfigureSwigPointer(IntPtr cPtr) {
    swigCPtr = new HandleRef(this, cPtr);
    base.ReconfigureSwigPointer(agxIOSWIGPINVOKE.KeyshotExporter_SWIGUpcast(cPtr));
  }

  /// <summary>
  /// Hands the native pointer to the caller: the flag is cleared before Dispose so Dispose skips
  /// releasing, and the returned handle stays usable. A null argument yields a zero handle.
  /// </summary>
  public static HandleRef swigRelease(KeyshotExporter obj) {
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
    // The lock serializes concurrent disposal; because swigCMemOwn is cleared before releasing, a
    // second Dispose finds nothing left to release.
    lock(this) {
      // Reference-counted instances are dropped through unreference rather than deleted directly.
      if (this.isReferencedClass()) {
        if(swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
          swigCMemOwn = false;
          try {
            unreference();
          } catch (AccessViolationException) { }
        }
      } else if(swigCMemOwn && swigCPtr.Handle != IntPtr.Zero) {
        swigCMemOwn = false;
        // Owned instances that are not reference-counted are deleted outright.
        agxIOSWIGPINVOKE.delete_KeyshotExporter(swigCPtr);
      }
      base.Dispose(disposing);
    }
  }

    /// <summary>
    /// Both constructors take ownership (true) of the new native instance; the pending check turns
    /// a native construction error into a managed throw after the wrapper exists.
    /// </summary>
    public KeyshotExporter(bool binaryMode) : this(agxIOSWIGPINVOKE.new_KeyshotExporter__SWIG_0(binaryMode), true) {
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public KeyshotExporter() : this(agxIOSWIGPINVOKE.new_KeyshotExporter__SWIG_1(), true) {
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public bool open(string path) {
      bool ret = agxIOSWIGPINVOKE.KeyshotExporter_open(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(path));
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool connectToJournal(string journalPath, string sessionName, int singleFrameIndex) {
      bool ret = agxIOSWIGPINVOKE.KeyshotExporter_connectToJournal__SWIG_0(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(journalPath), agx.agxSWIG.StringToUtf8Bytes(sessionName), singleFrameIndex);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool connectToJournal(string journalPath, string sessionName) {
      bool ret = agxIOSWIGPINVOKE.KeyshotExporter_connectToJournal__SWIG_1(swigCPtr, agx.agxSWIG.StringToUtf8Bytes(journalPath), agx.agxSWIG.StringToUtf8Bytes(sessionName));
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint getNumParticles() {
      uint ret = agxIOSWIGPINVOKE.KeyshotExporter_getNumParticles(swigCPtr);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public agx.ParticleSystem getParticleSystem() {
      IntPtr cPtr = agxIOSWIGPINVOKE.KeyshotExporter_getParticleSystem(swigCPtr);
      // Wrapped without ownership; a zero pointer becomes null.
      agx.ParticleSystem ret = (cPtr == IntPtr.Zero) ? null : new agx.ParticleSystem(cPtr, false);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public uint getNumBodies() {
      uint ret = agxIOSWIGPINVOKE.KeyshotExporter_getNumBodies(swigCPtr);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public agx.RigidBody getBody(uint i) {
      IntPtr cPtr = agxIOSWIGPINVOKE.KeyshotExporter_getBody(swigCPtr, i);
      // Unlike getParticleSystem, the pending exception is checked before any wrapper is built, so
      // a failed call takes nothing from the pool.
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      agx.RigidBody ret = null;
      if (cPtr != IntPtr.Zero)
      {
          // A pooled RigidBody wrapper is reused and repointed at the native body without
          // ownership, instead of allocating a new wrapper per call; a zero pointer returns null.
          ret = agx.RigidBody.GetObjectPool().GetItem();
          ret.ReconfigurePooledObject(cPtr, false);
      }
      return ret;
    }

    public void setTimeMultiplier(double multiplier) {
      agxIOSWIGPINVOKE.KeyshotExporter_setTimeMultiplier__SWIG_0(swigCPtr, multiplier);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public void setTimeMultiplier() {
      // Calls the native overload that takes no multiplier; which value results is decided on the
      // native side.
      agxIOSWIGPINVOKE.KeyshotExporter_setTimeMultiplier__SWIG_1(swigCPtr);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public double getTimeMultiplier() {
      double ret = agxIOSWIGPINVOKE.KeyshotExporter_getTimeMultiplier(swigCPtr);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public void setCamera(agx.Vec3 position, agx.Vec3 lookAt, agx.Vec3 upDirection, float fov) {
      agxIOSWIGPINVOKE.KeyshotExporter_setCamera(swigCPtr, position, lookAt, upDirection, fov);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public void setFps(ulong fps) {
      agxIOSWIGPINVOKE.KeyshotExporter_setFps(swigCPtr, fps);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public ulong getFps() {
      ulong ret = agxIOSWIGPINVOKE.KeyshotExporter_getFps(swigCPtr);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public void setImage(uint width, uint height) {
      agxIOSWIGPINVOKE.KeyshotExporter_setImage(swigCPtr, width, height);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
    }

    public bool addMesh(agx.RigidBody body, agx.Vec3Vector vertices, agx.UInt32Vector indices, agx.Vec3Vector normals, agx.Vec2Vector texCoordinates, agx.AffineMatrix4x4 relative_transform, agxCollide.RenderMaterial renderMaterial) {
      // Each reference argument goes through its own getCPtr, so a null one arrives natively as a
      // zero handle; relative_transform is passed as is rather than through getCPtr.
      bool ret = agxIOSWIGPINVOKE.KeyshotExporter_addMesh(swigCPtr, agx.RigidBody.getCPtr(body), agx.Vec3Vector.getCPtr(vertices), agx.UInt32Vector.getCPtr(indices), agx.Vec3Vector.getCPtr(normals), agx.Vec2Vector.getCPtr(texCoordinates), relative_transform, agxCollide.RenderMaterial.getCPtr(renderMaterial));
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool addSpheres(agx.Vec3Vector centers, agx.RealVector radiuses, agx.Vec3Vector colors) {
      // centers, radiuses and colors are separate vectors handed over together; how their lengths
      // must match is left to the native call.
      bool ret = agxIOSWIGPINVOKE.KeyshotExporter_addSpheres(swigCPtr, agx.Vec3Vector.getCPtr(centers), agx.RealVector.getCPtr(radiuses), agx.Vec3Vector.getCPtr(colors));
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public bool writeParticleShadingMaterial() {
      bool ret = agxIOSWIGPINVOKE.KeyshotExporter_writeParticleShadingMaterial(swigCPtr);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

    public static agxCollide.RenderMaterial parseKeyshotMaterial(string material) {
      // Static, so no exporter instance is needed; the material string crosses as UTF-8.
      IntPtr cPtr = agxIOSWIGPINVOKE.KeyshotExporter_parseKeyshotMaterial(agx.agxSWIG.StringToUtf8Bytes(material));
      // The returned material is not owned by its wrapper, and a zero pointer yields null.
      agxCollide.RenderMaterial ret = (cPtr == IntPtr.Zero) ? null : new agxCollide.RenderMaterial(cPtr, false);
      if (agxIOSWIGPINVOKE.SWIGPendingException.Pending) throw agxIOSWIGPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    }

}

}
