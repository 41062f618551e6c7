/*
 * Wraps raw native addresses in small typed holder classes, so each kind of pointer can be passed
 * around on the managed side without mixing them up. Every class here follows one pattern. A
 * private HandleRef holds the address, and a static getCPtr turns an instance, or null, into a
 * HandleRef for interop calls. Two constructors either adopt an IntPtr or start empty. None of
 * these classes reads, copies or frees the memory behind the address, so releasing it stays with
 * whatever created it.
 */
namespace agx {
    using System;
    /// <summary>
    /// Holds only the address and exposes nothing about the pointed-to value, so the pointer can
    /// only be handed back to native calls through getCPtr.
    /// </summary>
    public class SWIGTYPE_p_EulerConvention__Convention {
        /// <summary>
        /// A null instance maps to a HandleRef with IntPtr.Zero and no wrapper object, so callers
        /// can pass null where native code expects a null pointer instead of getting an exception.
        /// </summary>
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_EulerConvention__Convention obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        /// <summary>
        /// HandleRef pairs the address with its wrapper object, so the garbage collector keeps this
        /// holder alive until a platform invoke call that receives it returns.
        /// </summary>
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        /// <summary>
        /// Stores the address as given, with this instance as the wrapper; IntPtr.Zero is accepted
        /// and yields a zero address just like the parameterless constructor.
        /// </summary>
        public SWIGTYPE_p_EulerConvention__Convention(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        /// <summary>
        /// Produces a holder whose getCPtr returns a zero address, the same value getCPtr gives for
        /// a null reference.
        /// </summary>
        public SWIGTYPE_p_EulerConvention__Convention() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// Same pattern as above; two holders built from one IntPtr carry equal addresses but remain
    /// separate objects with default reference equality.
    /// </summary>
    public class SWIGTYPE_p_Event1T_agx__Task_p_t {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_Event1T_agx__Task_p_t obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_Event1T_agx__Task_p_t(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_Event1T_agx__Task_p_t() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// Because each pointer kind has its own class, the compiler rejects passing this holder where
    /// another holder type is expected, even though all of them carry just an IntPtr.
    /// </summary>
    public class SWIGTYPE_p_Event2T_agx__Component_p_agx__Object_p_t {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_Event2T_agx__Component_p_agx__Object_p_t obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_Event2T_agx__Component_p_agx__Object_p_t(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_Event2T_agx__Component_p_agx__Object_p_t() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// The handle field is set once in each constructor and never reassigned, so getCPtr always
    /// returns the address given at construction.
    /// </summary>
    public class SWIGTYPE_p_Event2T_agx__ParticleEmitter_p_agxData__EntityRange_t {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_Event2T_agx__ParticleEmitter_p_agxData__EntityRange_t obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_Event2T_agx__ParticleEmitter_p_agxData__EntityRange_t(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_Event2T_agx__ParticleEmitter_p_agxData__EntityRange_t() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// Identical in behavior to the other holders; only its type differs.
    /// </summary>
    public class SWIGTYPE_p_Event2T_agx__RigidBodyEmitter_p_agx__RigidBody_p_t {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_Event2T_agx__RigidBodyEmitter_p_agx__RigidBody_p_t obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_Event2T_agx__RigidBodyEmitter_p_agx__RigidBody_p_t(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_Event2T_agx__RigidBodyEmitter_p_agx__RigidBody_p_t() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// A zero or stale address is passed through unchanged; getCPtr performs no validity check.
    /// </summary>
    public class SWIGTYPE_p_Event2T_agx__Task_p_Parameter_p_t {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_Event2T_agx__Task_p_Parameter_p_t obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_Event2T_agx__Task_p_Parameter_p_t(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_Event2T_agx__Task_p_Parameter_p_t() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// Even for this int pointer the value is never dereferenced here; reading or writing the int
    /// must go through native code using the address from getCPtr.
    /// </summary>
    public class SWIGTYPE_p_int {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_int obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_int(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_int() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// Same single-field pattern; nothing here interprets what the address points to.
    /// </summary>
    public class SWIGTYPE_p_MergeSplitThreshold {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_MergeSplitThreshold obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_MergeSplitThreshold(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_MergeSplitThreshold() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
    /// <summary>
    /// Passing an instance built with the parameterless constructor hands native code a zero
    /// address.
    /// </summary>
    public class SWIGTYPE_p_std__stringstream {
        public static System.Runtime.InteropServices.HandleRef getCPtr(SWIGTYPE_p_std__stringstream obj) {
            return (obj == null) ? new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
        private System.Runtime.InteropServices.HandleRef swigCPtr;

        public SWIGTYPE_p_std__stringstream(IntPtr cPtr, bool futureUse) {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(this, cPtr);
        }

        public SWIGTYPE_p_std__stringstream() {
            swigCPtr = new System.Runtime.InteropServices.HandleRef(null, IntPtr.Zero);
        }
    }
}
