/*
 * Wraps a native three-component vector of doubles, reached through agxSWIGPINVOKE with the
 * address held in swigCPtr. Each member passes its own handle and any argument's handle (from
 * getCPtr) to one native entry point; for most members that take a Vec3 or Vec2 it then rethrows
 * whatever agxSWIGPINVOKE.SWIGPendingException has queued. A new vector result comes back as a raw
 * pointer wrapped with ownership true, so disposing it frees the native object; the ...Assign
 * results are wrapped with ownership false. The operators route to Plus, Minus and Multiply, and
 * x, y, z and the indexer route to get and set.
 */
namespace agx {

using System;
using System.Runtime.InteropServices;

public class Vec3 : CSBase, IDisposable {
  /// <summary>
  /// Native address of the vector. HandleRef keeps this wrapper reachable while a native call that
  /// uses the address is running.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must release the native object. Dispose clears it before releasing, so
  /// a second Dispose, or the finalizer after Dispose, releases nothing.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Every other constructor and every method that returns a new Vec3 goes through this one;
  /// cMemoryOwn decides whether Dispose will release the native object.
  /// </summary>
  public Vec3(IntPtr cPtr, bool cMemoryOwn) : base(false) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null Vec3 becomes a handle holding IntPtr.Zero, so callers can pass null without a
  /// NullReferenceException on the C# side.
  /// </summary>
  public static HandleRef getCPtr(Vec3 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Covers owned wrappers that were never disposed; Dispose checks the ownership flag itself, so
  /// this is harmless after an explicit Dispose.
  /// </summary>
  ~Vec3() {
    Dispose();
  }

  /// <summary>
  /// Runs under lock(this) so Dispose and the finalizer cannot both release at once. A referenced
  /// object is released through unreference, with an AccessViolationException swallowed; any other
  /// object is released through delete_Vec3. Either way the release happens only when this wrapper
  /// owns a nonzero pointer.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (isReferencedClass()) {
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          try {
            unreference();
          } catch (System.AccessViolationException) {
          }
        }
      } else { 
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          agxSWIGPINVOKE.delete_Vec3(swigCPtr);
        }
      }
      // Finalization is suppressed whether or not anything was released, so the finalizer never
      // runs after an explicit Dispose.
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// The left operand's instance method is called, so a null left operand throws
  /// NullReferenceException; a null right operand goes through getCPtr as a zero handle.
  /// </summary>
  public static agx.Vec3 operator+(agx.Vec3 op, agx.Vec3 op2)
  {
    return op.Plus(op2);
  }

  public static agx.Vec3 operator-(agx.Vec3 op, agx.Vec3 op2)
  {
    return op.Minus(op2);
  }

  /// <summary>
  /// Vector times scalar returns a new owned Vec3 via Multiply(double).
  /// </summary>
  public static agx.Vec3 operator*(agx.Vec3 op, double op2)
  {
    return op.Multiply(op2);
  }

  /// <summary>
  /// Vector times vector returns a double via Multiply(Vec3), not a vector.
  /// </summary>
  public static double operator*(agx.Vec3 op, agx.Vec3 op2)
  {
    return op.Multiply(op2);
  }

  /// <summary>
  /// Uses the int-index get and set pair, not at(uint) or set(double, uint).
  /// </summary>
  public double this[int i] {
    set {
      set(value, i);
    } get {
      return get(i);
    }
  }

  /// <summary>
  /// x, y and z read and write indices 0, 1 and 2 through the same native calls on every access; no
  /// value is cached on the C# side.
  /// </summary>
  public double x {
    set {
      set(value, 0);
    } get {
      return get(0);
    }
  }

  public double y {
    set {
      set(value, 1);
    } get {
      return get(1);
    }
  }

  public double z {
    set {
      set(value, 2);
    } get {
      return get(2);
    }
  }


  /// <summary>
  /// The base constructor has already wrapped the native result with ownership before the pending
  /// exception is checked, so a thrown exception leaves that wrapper for the finalizer.
  /// </summary>
  public Vec3(Vec3 copy) : this(agxSWIGPINVOKE.new_Vec3__SWIG_0(Vec3.getCPtr(copy)), true) {
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public Vec3(Vec3 copy, double length) : this(agxSWIGPINVOKE.new_Vec3__SWIG_1(Vec3.getCPtr(copy), length), true) {
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public Vec3(Vec3 copy, double value, uint i) : this(agxSWIGPINVOKE.new_Vec3__SWIG_2(Vec3.getCPtr(copy), value, i), true) {
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Each random overload returns a new owned vector; only the Vec3-bounds overload checks for a
  /// pending exception.
  /// </summary>
  public static agx.Vec3 random(double min, double max) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_random__SWIG_0(min, max), true);
    return ret;
  }

  public static agx.Vec3 random(double min) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_random__SWIG_1(min), true);
    return ret;
  }

  public static agx.Vec3 random() {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_random__SWIG_2(), true);
    return ret;
  }

  public static agx.Vec3 random(Vec3 min, Vec3 max) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_random__SWIG_3(Vec3.getCPtr(min), Vec3.getCPtr(max)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Constructors taking only numbers skip the pending-exception check; those taking a Vec3, Vec2
  /// wrapper perform it.
  /// </summary>
  public Vec3() : this(agxSWIGPINVOKE.new_Vec3__SWIG_3(), true) {
  }

  public Vec3(double r) : this(agxSWIGPINVOKE.new_Vec3__SWIG_4(r), true) {
  }

  public Vec3(double x, double y, double z) : this(agxSWIGPINVOKE.new_Vec3__SWIG_5(x, y, z), true) {
  }

  /// <summary>
  /// Passes the address held by the SWIGTYPE_p_double wrapper to the native constructor.
  /// </summary>
  public Vec3(SWIGTYPE_p_double v) : this(agxSWIGPINVOKE.new_Vec3__SWIG_6(SWIGTYPE_p_double.getCPtr(v)), true) {
  }

  public Vec3(Vec2 v2, double zz) : this(agxSWIGPINVOKE.new_Vec3__SWIG_7(Vec2.getCPtr(v2), zz), true) {
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// EqualWith and NotEqualWith are separate native calls; neither is derived from the other here.
  /// </summary>
  public bool EqualWith(Vec3 v) {
    bool ret = agxSWIGPINVOKE.Vec3_EqualWith(swigCPtr, Vec3.getCPtr(v));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool NotEqualWith(Vec3 v) {
    bool ret = agxSWIGPINVOKE.Vec3_NotEqualWith(swigCPtr, Vec3.getCPtr(v));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// componentMin and componentMax take both inputs by handle and return a new owned vector.
  /// </summary>
  public static agx.Vec3 componentMin(Vec3 v1, Vec3 v2) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_componentMin(Vec3.getCPtr(v1), Vec3.getCPtr(v2)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static agx.Vec3 componentMax(Vec3 v1, Vec3 v2) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_componentMax(Vec3.getCPtr(v1), Vec3.getCPtr(v2)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public double minComponent() {
    double ret = agxSWIGPINVOKE.Vec3_minComponent(swigCPtr);
    return ret;
  }

  public double maxComponent() {
    double ret = agxSWIGPINVOKE.Vec3_maxComponent(swigCPtr);
    return ret;
  }

  /// <summary>
  /// minElement and maxElement return a uint, whereas minComponent and maxComponent return a
  /// double.
  /// </summary>
  public uint minElement() {
    uint ret = agxSWIGPINVOKE.Vec3_minElement(swigCPtr);
    return ret;
  }

  public uint maxElement() {
    uint ret = agxSWIGPINVOKE.Vec3_maxElement(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Acts on this vector through its handle and returns nothing.
  /// </summary>
  public void clamp(Vec3 min, Vec3 max) {
    agxSWIGPINVOKE.Vec3_clamp(swigCPtr, Vec3.getCPtr(min), Vec3.getCPtr(max));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool equalsZero() {
    bool ret = agxSWIGPINVOKE.Vec3_equalsZero(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The set overloads act on this vector in place; only the Vec3 overload checks for a pending
  /// exception.
  /// </summary>
  public void set(double x, double y, double z) {
    agxSWIGPINVOKE.Vec3_set__SWIG_0(swigCPtr, x, y, z);
  }

  public void set(double value) {
    agxSWIGPINVOKE.Vec3_set__SWIG_1(swigCPtr, value);
  }

  public void set(Vec3 rhs) {
    agxSWIGPINVOKE.Vec3_set__SWIG_2(swigCPtr, Vec3.getCPtr(rhs));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = agxSWIGPINVOKE.Vec3_isValid(swigCPtr);
    return ret;
  }

  public bool isNaN() {
    bool ret = agxSWIGPINVOKE.Vec3_isNaN(swigCPtr);
    return ret;
  }

  public bool isFinite() {
    bool ret = agxSWIGPINVOKE.Vec3_isFinite(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The double-returning overload that operator* with two vectors relies on.
  /// </summary>
  public double Multiply(Vec3 rhs) {
    double ret = agxSWIGPINVOKE.Vec3_Multiply__SWIG_0(swigCPtr, Vec3.getCPtr(rhs));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Raised(Vec3 rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Raised(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 cross(Vec3 rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_cross(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static agx.Vec3 mul(Vec3 lhs, Vec3 rhs) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_mul(Vec3.getCPtr(lhs), Vec3.getCPtr(rhs)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static agx.Vec3 div(Vec3 lhs, Vec3 rhs) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_div(Vec3.getCPtr(lhs), Vec3.getCPtr(rhs)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Multiply(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Multiply__SWIG_1(swigCPtr, rhs), true);
    return ret;
  }

  /// <summary>
  /// Wrapped with cMemoryOwn false, so disposing the returned Vec3 never frees native memory. The
  /// same holds for DivideAssign, PlusAssign and MinusAssign.
  /// </summary>
  public Vec3 MultiplyAssign(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_MultiplyAssign(swigCPtr, rhs), false);
    return ret;
  }

  public Vec3 Divide(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Divide(swigCPtr, rhs), true);
    return ret;
  }

  public Vec3 DivideAssign(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_DivideAssign(swigCPtr, rhs), false);
    return ret;
  }

  /// <summary>
  /// Plus and Minus with a Vec3 back operator+ and operator-, each returning a new owned vector.
  /// </summary>
  public Vec3 Plus(Vec3 rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Plus__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 PlusAssign(Vec3 rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_PlusAssign__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), false);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Minus(Vec3 rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Minus__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 MinusAssign(Vec3 rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_MinusAssign__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), false);
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Plus(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Plus__SWIG_1(swigCPtr, rhs), true);
    return ret;
  }

  public Vec3 PlusAssign(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_PlusAssign__SWIG_1(swigCPtr, rhs), false);
    return ret;
  }

  public Vec3 Minus(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Minus__SWIG_1(swigCPtr, rhs), true);
    return ret;
  }

  public Vec3 MinusAssign(double rhs) {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_MinusAssign__SWIG_1(swigCPtr, rhs), false);
    return ret;
  }

  /// <summary>
  /// The overload with no argument passes only this vector's handle and returns a new owned vector.
  /// </summary>
  public Vec3 Minus() {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_Minus__SWIG_2(swigCPtr), true);
    return ret;
  }

  public double length() {
    double ret = agxSWIGPINVOKE.Vec3_length(swigCPtr);
    return ret;
  }

  public double length2() {
    double ret = agxSWIGPINVOKE.Vec3_length2(swigCPtr);
    return ret;
  }

  public double distance2(Vec3 v2) {
    double ret = agxSWIGPINVOKE.Vec3_distance2(swigCPtr, Vec3.getCPtr(v2));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public double distance(Vec3 v2) {
    double ret = agxSWIGPINVOKE.Vec3_distance(swigCPtr, Vec3.getCPtr(v2));
    if (agxSWIGPINVOKE.SWIGPendingException.Pending) throw agxSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// normalize and setLength return only a double, while normal wraps a new owned vector.
  /// </summary>
  public double normalize() {
    double ret = agxSWIGPINVOKE.Vec3_normalize(swigCPtr);
    return ret;
  }

  public double setLength(double l) {
    double ret = agxSWIGPINVOKE.Vec3_setLength(swigCPtr, l);
    return ret;
  }

  public Vec3 normal() {
    Vec3 ret = new Vec3(agxSWIGPINVOKE.Vec3_normal(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// Each axis call wraps a fresh native vector with ownership, so every returned instance is
  /// disposed separately.
  /// </summary>
  public static agx.Vec3 X_AXIS() {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_X_AXIS(), true);
    return ret;
  }

  public static agx.Vec3 Y_AXIS() {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_Y_AXIS(), true);
    return ret;
  }

  public static agx.Vec3 Z_AXIS() {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_Z_AXIS(), true);
    return ret;
  }

  public static agx.Vec3 AXIS(uint i) {
    agx.Vec3 ret = new agx.Vec3(agxSWIGPINVOKE.Vec3_AXIS(i), true);
    return ret;
  }

  /// <summary>
  /// at and set(double, uint) take a uint index, unlike get and set(double, int), which take an
  /// int.
  /// </summary>
  public double at(uint i) {
    double ret = agxSWIGPINVOKE.Vec3_at(swigCPtr, i);
    return ret;
  }

  public void set(double val, uint i) {
    agxSWIGPINVOKE.Vec3_set__SWIG_3(swigCPtr, val, i);
  }

  /// <summary>
  /// storage is passed by ref, so the native side receives the address of that one double.
  /// </summary>
  public void store3(ref double storage) {
    agxSWIGPINVOKE.Vec3_store3(swigCPtr, ref storage);
  }

  /// <summary>
  /// Backs the indexer and the x, y and z getters.
  /// </summary>
  public double get(int index) {
    double ret = agxSWIGPINVOKE.Vec3_get(swigCPtr, index);
    return ret;
  }

  /// <summary>
  /// Backs the indexer and the x, y and z setters.
  /// </summary>
  public void set(double a, int index) {
    agxSWIGPINVOKE.Vec3_set__SWIG_4(swigCPtr, a, index);
  }

}

}
