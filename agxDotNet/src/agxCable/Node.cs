/*
 * Wraps the native cable node base type, which BodyFixedNode extends, forwarding serialization,
 * Uuid and index queries to agxCableSWIGPINVOKE through its own handle. The constructor hands the
 * upcast pointer to agxModel.Deformable1DNode and keeps the original pointer for its own calls.
 * Disposal follows the same ownership rules as BodyFixedNode.
 */
namespace agxCable {
    public class Node : agxModel.Deformable1DNode {
        /// <summary>
        /// Shadows any base handle; only the Node_ entry points in this class use it.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public Node(System.IntPtr cPtr, bool cMemoryOwn) : base(agxCableSWIGPINVOKE.Node_SWIGUpcast(cPtr), cMemoryOwn) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public static System.Runtime.InteropServices.HandleRef getCPtr(Node obj) {
            // A null Node maps to a zero handle rather than throwing.
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, System.IntPtr.Zero) : obj.swigCPtr;
        }

        public override void Dispose() {
            lock(this) {
                if (isReferencedClass()) {
                    if(swigCMemOwn && (swigCPtr.Handle != System.IntPtr.Zero)) {
                        swigCMemOwn = false;
                        try {
                            // Releases one native reference instead of deleting, since the native
                            // object may be shared.
                            unreference();
                        }
                        catch (System.AccessViolationException) {
                        }
                    }
                } else {
                    if(swigCMemOwn && (swigCPtr.Handle != System.IntPtr.Zero)) {
                        swigCMemOwn = false;
                        // Reached only for an owned non-referenced object; the exception leaves
                        // base.Dispose uncalled.
                        throw new System.MethodAccessException("C++ destructor does not have public access");
                    }
                }
                System.GC.SuppressFinalize(this);
                base.Dispose();
            }
        }

        public static Node fromSerializable(agx.Serializable obj) {
            System.IntPtr cPtr = agxCableSWIGPINVOKE.Node_fromSerializable(agx.Serializable.getCPtr(obj));
            // Null is returned when the cast fails natively; the wrapper never owns the object.
            Node ret = (cPtr == System.IntPtr.Zero) ? null : new Node(cPtr, false);
            return ret;
        }

      public agx.Serializable asSerializable() {
    System.IntPtr cPtr = agxCableSWIGPINVOKE.Node_asSerializable(swigCPtr);
    agx.Serializable ret = (cPtr == System.IntPtr.Zero) ? null : new agx.Serializable(cPtr, false);
    return ret;
  }

  public agx.Uuid getUuid() {
    agx.Uuid ret = new agx.Uuid(agxCableSWIGPINVOKE.Node_getUuid(swigCPtr), true);
    return ret;
  }

  public uint getIndex() {
    uint ret = agxCableSWIGPINVOKE.Node_getIndex(swigCPtr);
    return ret;
  }

  public string getClassName() {
    string ret = agxCableSWIGPINVOKE.Node_getClassName(swigCPtr);
    return ret;
  }

  public void setEnableSerialization(bool flag) {
    agxCableSWIGPINVOKE.Node_setEnableSerialization(swigCPtr, flag);
  }

  public void setUuid(agx.Uuid uuid) {
    agxCableSWIGPINVOKE.Node_setUuid(swigCPtr, agx.Uuid.getCPtr(uuid));
    // Rethrows a native exception recorded during the call.
    if (agxCableSWIGPINVOKE.SWIGPendingException.Pending) throw agxCableSWIGPINVOKE.SWIGPendingException.Retrieve();
  }

  public bool getEnableSerialization() {
    bool ret = agxCableSWIGPINVOKE.Node_getEnableSerialization(swigCPtr);
    return ret;
  }

}

}
