namespace ixdedor {

using System;
using System.Runtime.InteropServices;

public class Vec3 : CSBase, IDisposable {
  /// <summary>
  /// HandleRef keeps this wrapper reachable while a native call runs, so the finalizer cannot free
  /// the vector mid-call.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// When cMemoryOwn is true, this wrapper frees the native vector on Dispose; when false, the
  /// native memory is owned elsewhere.
  /// </summary>
  public Vec3(IntPtr cPtr, bool cMemoryOwn) : base(false) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null Vec3 becomes a zero handle, so the native call receives a null pointer instead of this
  /// method throwing.
  /// </summary>
  public static HandleRef getCPtr(Vec3 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~Vec3() {
    Dispose();
  }

  /// <summary>
  /// Releases the native vector once; both an explicit call and the finalizer end up here, and the
  /// lock keeps two callers from releasing it together.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (isReferencedClass()) {
        // Ownership is cleared before the release, so a second Dispose sees false and neither
        // unreferences nor deletes again.
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          try {
            unreference();
          } catch (System.AccessViolationException) {
          }
        }
      } else { 
        // Only a wrapper created with ownership true frees the native memory; wrappers that borrow
        // a pointer leave it alone.
        if (swigCMemOwn && (swigCPtr.Handle != IntPtr.Zero)) {
          swigCMemOwn = false;
          ixdedorSWIGPINVOKE.delete_Vec3(swigCPtr);
        }
      }
      // After an explicit Dispose the finalizer has nothing left to do, so it is not queued again.
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public static ixdedor.Vec3 operator+(ixdedor.Vec3 op, ixdedor.Vec3 op2)
  {
    return op.Plus(op2);
  }

  public static ixdedor.Vec3 operator-(ixdedor.Vec3 op, ixdedor.Vec3 op2)
  {
    return op.Minus(op2);
  }

  public static ixdedor.Vec3 operator*(ixdedor.Vec3 op, double op2)
  {
    return op.Multiply(op2);
  }

  /// <summary>
  /// Vec3 times Vec3 yields a double, while Vec3 times double yields a new Vec3; the overloads are
  /// chosen by the right operand's type.
  /// </summary>
  public static double operator*(ixdedor.Vec3 op, ixdedor.Vec3 op2)
  {
    return op.Multiply(op2);
  }

  /// <summary>
  /// The index is an int, so this binds to the int overloads of get and set, not to at or the uint
  /// set.
  /// </summary>
  public double this[int i] {
    set {
      set(value, i);
    } get {
      return get(i);
    }
  }

  /// <summary>
  /// The literal 0 is an int, so this also uses the int overload; x, y and z are indices 0, 1 and
  /// 2.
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
  /// Calls that take a Vec3 argument can leave a native error pending, which is rethrown here as a
  /// managed exception; calls without one skip the check.
  /// </summary>
  public Vec3(Vec3 copy) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_0(Vec3.getCPtr(copy)), true) {
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public Vec3(Vec3 copy, double length) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_1(Vec3.getCPtr(copy), length), true) {
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public Vec3(Vec3 copy, double value, uint i) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_2(Vec3.getCPtr(copy), value, i), true) {
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// Every random overload returns a new vector owned by the caller, which Dispose will free.
  /// </summary>
  public static ixdedor.Vec3 random(double min, double max) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_random__SWIG_0(min, max), true);
    return ret;
  }

  public static ixdedor.Vec3 random(double min) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_random__SWIG_1(min), true);
    return ret;
  }

  public static ixdedor.Vec3 random() {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_random__SWIG_2(), true);
    return ret;
  }

  public static ixdedor.Vec3 random(Vec3 min, Vec3 max) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_random__SWIG_3(Vec3.getCPtr(min), Vec3.getCPtr(max)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Each constructor wraps a freshly allocated native vector and takes ownership of it.
  /// </summary>
  public Vec3() : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_3(), true) {
  }

  public Vec3(double r) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_4(r), true) {
  }

  public Vec3(double x, double y, double z) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_5(x, y, z), true) {
  }

  public Vec3(SWIGTYPE_p_double v) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_6(SWIGTYPE_p_double.getCPtr(v)), true) {
  }

  public Vec3(Vec2 v2, double zz) : this(ixdedorSWIGPINVOKE.new_Vec3__SWIG_7(Vec2.getCPtr(v2), zz), true) {
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool EqualWith(Vec3 v) {
    bool ret = ixdedorSWIGPINVOKE.Vec3_EqualWith(swigCPtr, Vec3.getCPtr(v));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool NotEqualWith(Vec3 v) {
    bool ret = ixdedorSWIGPINVOKE.Vec3_NotEqualWith(swigCPtr, Vec3.getCPtr(v));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ixdedor.Vec3 componentMin(Vec3 v1, Vec3 v2) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_componentMin(Vec3.getCPtr(v1), Vec3.getCPtr(v2)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ixdedor.Vec3 componentMax(Vec3 v1, Vec3 v2) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_componentMax(Vec3.getCPtr(v1), Vec3.getCPtr(v2)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public double minComponent() {
    double ret = ixdedorSWIGPINVOKE.Vec3_minComponent(swigCPtr);
    return ret;
  }

  public double maxComponent() {
    double ret = ixdedorSWIGPINVOKE.Vec3_maxComponent(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Returns a component index, not a value; minComponent and maxComponent return the values.
  /// </summary>
  public uint minElement() {
    uint ret = ixdedorSWIGPINVOKE.Vec3_minElement(swigCPtr);
    return ret;
  }

  public uint maxElement() {
    uint ret = ixdedorSWIGPINVOKE.Vec3_maxElement(swigCPtr);
    return ret;
  }

  public void clamp(Vec3 min, Vec3 max) {
    ixdedorSWIGPINVOKE.Vec3_clamp(swigCPtr, Vec3.getCPtr(min), Vec3.getCPtr(max));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool equalsZero() {
    bool ret = ixdedorSWIGPINVOKE.Vec3_equalsZero(swigCPtr);
    return ret;
  }

  public void set(double x, double y, double z) {
    ixdedorSWIGPINVOKE.Vec3_set__SWIG_0(swigCPtr, x, y, z);
  }

  public void set(double value) {
    ixdedorSWIGPINVOKE.Vec3_set__SWIG_1(swigCPtr, value);
  }

  public void set(Vec3 rhs) {
    ixdedorSWIGPINVOKE.Vec3_set__SWIG_2(swigCPtr, Vec3.getCPtr(rhs));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool isValid() {
    bool ret = ixdedorSWIGPINVOKE.Vec3_isValid(swigCPtr);
    return ret;
  }

  public bool isNaN() {
    bool ret = ixdedorSWIGPINVOKE.Vec3_isNaN(swigCPtr);
    return ret;
  }

  public bool isFinite() {
    bool ret = ixdedorSWIGPINVOKE.Vec3_isFinite(swigCPtr);
    return ret;
  }

  public double Multiply(Vec3 rhs) {
    double ret = ixdedorSWIGPINVOKE.Vec3_Multiply__SWIG_0(swigCPtr, Vec3.getCPtr(rhs));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Raised(Vec3 rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Raised(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 cross(Vec3 rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_cross(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ixdedor.Vec3 mul(Vec3 lhs, Vec3 rhs) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_mul(Vec3.getCPtr(lhs), Vec3.getCPtr(rhs)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public static ixdedor.Vec3 div(Vec3 lhs, Vec3 rhs) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_div(Vec3.getCPtr(lhs), Vec3.getCPtr(rhs)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Returns a new owned vector; this vector is passed by handle to the native call that produces
  /// it.
  /// </summary>
  public Vec3 Multiply(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Multiply__SWIG_1(swigCPtr, rhs), true);
    return ret;
  }

  /// <summary>
  /// The result is wrapped with ownership false, so disposing it never frees the native memory; the
  /// same holds for the other Assign methods.
  /// </summary>
  public Vec3 MultiplyAssign(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_MultiplyAssign(swigCPtr, rhs), false);
    return ret;
  }

  public Vec3 Divide(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Divide(swigCPtr, rhs), true);
    return ret;
  }

  public Vec3 DivideAssign(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_DivideAssign(swigCPtr, rhs), false);
    return ret;
  }

  public Vec3 Plus(Vec3 rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Plus__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 PlusAssign(Vec3 rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_PlusAssign__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), false);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Minus(Vec3 rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Minus__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), true);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 MinusAssign(Vec3 rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_MinusAssign__SWIG_0(swigCPtr, Vec3.getCPtr(rhs)), false);
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public Vec3 Plus(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Plus__SWIG_1(swigCPtr, rhs), true);
    return ret;
  }

  public Vec3 PlusAssign(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_PlusAssign__SWIG_1(swigCPtr, rhs), false);
    return ret;
  }

  public Vec3 Minus(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Minus__SWIG_1(swigCPtr, rhs), true);
    return ret;
  }

  public Vec3 MinusAssign(double rhs) {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_MinusAssign__SWIG_1(swigCPtr, rhs), false);
    return ret;
  }

  public Vec3 Minus() {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_Minus__SWIG_2(swigCPtr), true);
    return ret;
  }

  public double length() {
    double ret = ixdedorSWIGPINVOKE.Vec3_length(swigCPtr);
    return ret;
  }

  /// <summary>
  /// length2 and distance2 return double results without the Vec3 pending-error check that distance
  /// makes.
  /// </summary>
  public double length2() {
    double ret = ixdedorSWIGPINVOKE.Vec3_length2(swigCPtr);
    return ret;
  }

  public double distance2(Vec3 v2) {
    double ret = ixdedorSWIGPINVOKE.Vec3_distance2(swigCPtr, Vec3.getCPtr(v2));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public double distance(Vec3 v2) {
    double ret = ixdedorSWIGPINVOKE.Vec3_distance(swigCPtr, Vec3.getCPtr(v2));
    if (ixdedorSWIGPINVOKE.SWIGPendingException.Pending) throw ixdedorSWIGPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The native call receives this vector by handle and returns a double; the same holds for
  /// setLength.
  /// </summary>
  public double normalize() {
    double ret = ixdedorSWIGPINVOKE.Vec3_normalize(swigCPtr);
    return ret;
  }

  public double setLength(double l) {
    double ret = ixdedorSWIGPINVOKE.Vec3_setLength(swigCPtr, l);
    return ret;
  }

  /// <summary>
  /// Returns a new owned vector, unlike normalize, which returns a double.
  /// </summary>
  public Vec3 normal() {
    Vec3 ret = new Vec3(ixdedorSWIGPINVOKE.Vec3_normal(swigCPtr), true);
    return ret;
  }

  /// <summary>
  /// Each call creates a new owned vector, so callers may modify the result freely.
  /// </summary>
  public static ixdedor.Vec3 X_AXIS() {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_X_AXIS(), true);
    return ret;
  }

  public static ixdedor.Vec3 Y_AXIS() {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_Y_AXIS(), true);
    return ret;
  }

  public static ixdedor.Vec3 Z_AXIS() {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_Z_AXIS(), true);
    return ret;
  }

  public static ixdedor.Vec3 AXIS(uint i) {
    ixdedor.Vec3 ret = new ixdedor.Vec3(ixdedorSWIGPINVOKE.Vec3_AXIS(i), true);
    return ret;
  }

  public double at(uint i) {
    double ret = ixdedorSWIGPINVOKE.Vec3_at(swigCPtr, i);
    return ret;
  }

  public void set(double val, uint i) {
    ixdedorSWIGPINVOKE.Vec3_set__SWIG_3(swigCPtr, val, i);
  }

  /// <summary>
  /// Passes one double by reference to the native call.
  /// </summary>
  public void store3(ref double storage) {
    ixdedorSWIGPINVOKE.Vec3_store3(swigCPtr, ref storage);
  }

  public double get(int index) {
    double ret = ixdedorSWIGPINVOKE.Vec3_get(swigCPtr, index);
    return ret;
  }

  public void set(double a, int index) {
    ixdedorSWIGPINVOKE.Vec3_set__SWIG_4(swigCPtr, a, index);
  }

}

}
