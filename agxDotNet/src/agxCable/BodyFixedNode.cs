/*
 * Wraps a native cable node that is fixed to a rigid body, forwarding every call through
 * agxCableSWIGPINVOKE with the stored native handle. The constructors create the native object and
 * take ownership of it. fromSerializable and asSerializable wrap existing pointers without
 * ownership, so disposing those wrappers leaves the native object alone. Dispose releases owned
 * memory by unreferencing when the class is reference-counted, and throws otherwise.
 */
namespace agxCable {
    public class BodyFixedNode : Node {
      /// <summary>
      /// Points at the native object typed as this derived class; the base class receives the
      /// pointer converted by BodyFixedNode_SWIGUpcast instead.
      /// </summary>
      private System.Runtime.InteropServices.HandleRef swigCPtr;

      public BodyFixedNode(System.IntPtr cPtr, bool cMemoryOwn) : base(agxCableSWIGPINVOKE.BodyFixedNode_SWIGUpcast(cPtr), cMemoryOwn) {
        swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
      }

      public static System.Runtime.InteropServices.HandleRef getCPtr(BodyFixedNode obj) {
        // A null wrapper becomes a zero handle, so native calls receive a null pointer rather than
        // a managed NullReferenceException.
        return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero) : obj.swigCPtr;
      }

      public override void Dispose() {
        // The lock serializes concurrent Dispose calls, and swigCMemOwn is cleared before the
        // release so a repeated call skips it.
        lock(this) {
          if (isReferencedClass()) {
            if(swigCMemOwn && (swigCPtr.Handle != System.IntPtr.Zero)) {
              swigCMemOwn = false;
              try {
                unreference();
              } catch (System.AccessViolationException) {
              }
            }
          } else {
            if(swigCMemOwn && (swigCPtr.Handle != System.IntPtr.Zero)) {
              swigCMemOwn = false;
              // This throws before SuppressFinalize and base.Dispose run, but swigCMemOwn is
              // already false, so a retry does not throw again.
              throw new System.MethodAccessException("C++ destructor does not have public access");
            }
          }
          System.GC.SuppressFinalize(this);
          base.Dispose();
        }
      }

      public BodyFixedNode(agx.RigidBody rb, agx.Vec3 relativeTranslate) : this(agxCableSWIGPINVOKE.new_BodyFixedNode__SWIG_0(agx.RigidBody.getCPtr(rb), agx.Vec3.getCPtr(relativeTranslate)), true) {
        // Passing true makes this wrapper the owner; an exception recorded by the native
        // constructor is rethrown here.
        if (agxCableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCableSWIGPINVOKE.SWIGPendingException.Retrieve();
      }

      public BodyFixedNode(agx.RigidBody rb, agx.AffineMatrix4x4 relativeTransform) : this(agxCableSWIGPINVOKE.new_BodyFixedNode__SWIG_1(agx.RigidBody.getCPtr(rb), agx.AffineMatrix4x4.getCPtr(relativeTransform)), true) {
        if (agxCableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCableSWIGPINVOKE.SWIGPendingException.Retrieve();
      }

      public static BodyFixedNode fromSerializable(agx.Serializable obj) {
        System.IntPtr cPtr = agxCableSWIGPINVOKE.BodyFixedNode_fromSerializable(agx.Serializable.getCPtr(obj));
        // A zero pointer means the object is not a BodyFixedNode, so null is returned; a non-null
        // result does not own the native object.
        BodyFixedNode ret = (cPtr == System.IntPtr.Zero) ? null : new BodyFixedNode(cPtr, false);
        return ret;
      }

      public agx.Serializable asSerializable() {
        System.IntPtr cPtr = agxCableSWIGPINVOKE.BodyFixedNode_asSerializable(swigCPtr);
        agx.Serializable ret = (cPtr == System.IntPtr.Zero) ? null : new agx.Serializable(cPtr, false);
        return ret;
      }

      public agx.Uuid getUuid() {
        // The Uuid comes back as a new native value, so its wrapper is created as owner.
        agx.Uuid ret = new agx.Uuid(agxCableSWIGPINVOKE.BodyFixedNode_getUuid(swigCPtr), true);
        return ret;
      }

      public uint getIndex() {
        uint ret = agxCableSWIGPINVOKE.BodyFixedNode_getIndex(swigCPtr);
        return ret;
      }

      public string getClassName() {
        string ret = agxCableSWIGPINVOKE.BodyFixedNode_getClassName(swigCPtr);
        return ret;
      }

      public void setEnableSerialization(bool flag) {
        agxCableSWIGPINVOKE.BodyFixedNode_setEnableSerialization(swigCPtr, flag);
      }

      public void setUuid(agx.Uuid uuid) {
        agxCableSWIGPINVOKE.BodyFixedNode_setUuid(swigCPtr, agx.Uuid.getCPtr(uuid));
        // Exceptions raised natively while setting the Uuid are rethrown here.
        if (agxCableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCableSWIGPINVOKE.SWIGPendingException.Retrieve();
      }

      public bool getEnableSerialization() {
        bool ret = agxCableSWIGPINVOKE.BodyFixedNode_getEnableSerialization(swigCPtr);
        return ret;
      }

    }

}
