/*
 * Wraps a native convex builder object and forwards every call to it through agxCollideSWIGPINVOKE
 * using the stored pointer. A mesh goes in through one of the two build overloads, either as
 * vertex and index vectors with a triangle count or as a MeshReader, and each returns a count from
 * the native side. The resulting shapes are then read through getNumShapes, getShape and
 * getConvexShapes. Each setting (max vertices, depth, concavity percent, volume percent, skin
 * width) has a setter that takes a value, a setter with no argument, and a getter.
 */
namespace agxCollide {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Class ConvexBuilder.
/// This class has native code
/// </summary>
public class ConvexBuilder : agx.Referenced {
  /// <summary>
  /// Pointer to the native object as this class, while the base class is handed the upcast pointer.
  /// </summary>
  private HandleRef swigCPtr;

  public ConvexBuilder(IntPtr cPtr, bool cMemoryOwn) : base(agxCollideSWIGPINVOKE.ConvexBuilder_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  public static HandleRef getCPtr(ConvexBuilder obj) {
    // A null wrapper gives a zero handle, so native calls receive a null pointer rather than the
    // wrapper throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Releases any resources used by this object
  /// </summary>
  public override void Dispose() {
    // The lock serializes concurrent Dispose calls, and swigCMemOwn is cleared before releasing,
    // so a second call skips the release.
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          try {
          // Referenced objects are released by dropping a reference, not by deleting them, and an
          // access violation raised here is swallowed.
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
  /// The wrapper owns the new native builder (true), so Dispose releases it.
  /// </summary>
  public ConvexBuilder() : this(agxCollideSWIGPINVOKE.new_ConvexBuilder(), true) {
  }

  public uint build(agx.Vec3Vector vertices, agx.UInt32Vector indices, uint numTriangles) {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_build__SWIG_0(swigCPtr, agx.Vec3Vector.getCPtr(vertices), agx.UInt32Vector.getCPtr(indices), numTriangles);
    // The vector overload passes native errors back as a pending exception, which is rethrown here
    // as a .NET exception.
    if (agxCollideSWIGPINVOKE.SWIGPendingException.Pending) throw agxCollideSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public uint build(agxIO.MeshReader reader) {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_build__SWIG_1(swigCPtr, agxIO.MeshReader.getCPtr(reader));
    return ret;
  }

  public ConvexVector getConvexShapes() {
    // false means this wrapper does not own the native vector and will not free it.
    ConvexVector ret = new ConvexVector(agxCollideSWIGPINVOKE.ConvexBuilder_getConvexShapes(swigCPtr), false);
    return ret;
  }

  public ConvexRef getShape(uint i) {
    // true means the returned ConvexRef wrapper owns what the native call returned.
    ConvexRef ret = new ConvexRef(agxCollideSWIGPINVOKE.ConvexBuilder_getShape(swigCPtr, i), true);
    return ret;
  }

  public uint getNumShapes() {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_getNumShapes(swigCPtr);
    return ret;
  }

  public void setMaxVertices(uint n) {
    agxCollideSWIGPINVOKE.ConvexBuilder_setMaxVertices__SWIG_0(swigCPtr, n);
  }

  /// <summary>
  /// With no argument, the native overload is called without a value, so the native side picks it.
  /// The same holds for the other parameterless setters.
  /// </summary>
  public void setMaxVertices() {
    agxCollideSWIGPINVOKE.ConvexBuilder_setMaxVertices__SWIG_1(swigCPtr);
  }

  public uint getMaxVertices() {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_getMaxVertices(swigCPtr);
    return ret;
  }

  public void setDepth(uint depth) {
    agxCollideSWIGPINVOKE.ConvexBuilder_setDepth__SWIG_0(swigCPtr, depth);
  }

  public void setDepth() {
    agxCollideSWIGPINVOKE.ConvexBuilder_setDepth__SWIG_1(swigCPtr);
  }

  public uint getDepth() {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_getDepth(swigCPtr);
    return ret;
  }

  public void setConcavityPercent(uint concPercent) {
    agxCollideSWIGPINVOKE.ConvexBuilder_setConcavityPercent__SWIG_0(swigCPtr, concPercent);
  }

  public void setConcavityPercent() {
    agxCollideSWIGPINVOKE.ConvexBuilder_setConcavityPercent__SWIG_1(swigCPtr);
  }

  public uint getConcavityPercent() {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_getConcavityPercent(swigCPtr);
    return ret;
  }

  public void setVolumePercent(uint volumePercent) {
    agxCollideSWIGPINVOKE.ConvexBuilder_setVolumePercent__SWIG_0(swigCPtr, volumePercent);
  }

  public void setVolumePercent() {
    agxCollideSWIGPINVOKE.ConvexBuilder_setVolumePercent__SWIG_1(swigCPtr);
  }

  public uint getVolumePercent() {
    uint ret = agxCollideSWIGPINVOKE.ConvexBuilder_getVolumePercent(swigCPtr);
    return ret;
  }

  public void setSkinWidth(double swidth) {
    agxCollideSWIGPINVOKE.ConvexBuilder_setSkinWidth__SWIG_0(swigCPtr, swidth);
  }

  public void setSkinWidth() {
    agxCollideSWIGPINVOKE.ConvexBuilder_setSkinWidth__SWIG_1(swigCPtr);
  }

  public double getSkinWidth() {
    double ret = agxCollideSWIGPINVOKE.ConvexBuilder_getSkinWidth(swigCPtr);
    return ret;
  }
}

}
