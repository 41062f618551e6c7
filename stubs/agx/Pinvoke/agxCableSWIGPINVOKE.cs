// Stands in for the physics engine's .NET bindings: the native entry points behind the agxCable route
// nodes, written as plain static methods over models in the handle table.
namespace agxCable
{
    using System;
    using System.Runtime.InteropServices;
    using agx;

    /// <summary>
    /// Keeps cable route nodes as models in the Native handle table: each constructor stores a
    /// class name, an optional body and a relative transform, and the Node, FreeNode and
    /// BodyFixedNode entry points all read that same model, so a FreeNode handle also answers every
    /// Node call. The fromSerializable calls compare only the stored class name and give a zero
    /// pointer on a mismatch or an unknown handle.
    /// </summary>
    public class agxCableSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        private static agxModel.Deformable1DNode.Model M(HandleRef h) { return Native.Get<agxModel.Deformable1DNode.Model>(h); }

        public static IntPtr new_FreeNode__SWIG_0(HandleRef worldPosition)
        {
            Vec3 p = new Vec3(new Vec3(worldPosition.Handle, false));
            return Native.Keep(new agxModel.Deformable1DNode.Model { ClassName = "FreeNode", Relative = AffineMatrix4x4.translate(p) });
        }

        public static IntPtr new_FreeNode__SWIG_1(double x, double y, double z)
        {
            return Native.Keep(new agxModel.Deformable1DNode.Model { ClassName = "FreeNode", Relative = AffineMatrix4x4.translate(new Vec3(x, y, z)) });
        }

        public static IntPtr new_BodyFixedNode__SWIG_0(HandleRef rb, HandleRef relativeTranslate)
        {
            Vec3 p = new Vec3(new Vec3(relativeTranslate.Handle, false));
            return Native.Keep(new agxModel.Deformable1DNode.Model { ClassName = "BodyFixedNode", Body = Native.Get<RigidBody>(rb), Relative = AffineMatrix4x4.translate(p) });
        }

        public static IntPtr new_BodyFixedNode__SWIG_1(HandleRef rb, HandleRef relativeTransform)
        {
            AffineMatrix4x4 m = Native.Get<AffineMatrix4x4>(relativeTransform) ?? new AffineMatrix4x4();
            return Native.Keep(new agxModel.Deformable1DNode.Model { ClassName = "BodyFixedNode", Body = Native.Get<RigidBody>(rb), Relative = new AffineMatrix4x4(m) });
        }

        private static IntPtr Cast(HandleRef serializable, string className)
        {
            agxModel.Deformable1DNode.Model m = Native.Get<agxModel.Deformable1DNode.Model>(serializable);
            return m != null && (className == null || m.ClassName == className) ? serializable.Handle : IntPtr.Zero;
        }

        public static IntPtr Node_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr Node_fromSerializable(HandleRef obj) { return Cast(obj, null); }
        public static IntPtr Node_asSerializable(HandleRef self) { return self.Handle; }
        public static IntPtr Node_getUuid(HandleRef self) { return Native.Keep(new Uuid(M(self).Uuid)); }
        public static uint Node_getIndex(HandleRef self) { return M(self).Index; }
        public static string Node_getClassName(HandleRef self) { return M(self).ClassName; }
        public static void Node_setEnableSerialization(HandleRef self, bool flag) { M(self).Serialize = flag; }
        public static void Node_setUuid(HandleRef self, HandleRef uuid) { M(self).Uuid = new Uuid(Native.Get<Uuid>(uuid)); }
        public static bool Node_getEnableSerialization(HandleRef self) { return M(self).Serialize; }

        public static IntPtr FreeNode_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr FreeNode_fromSerializable(HandleRef obj) { return Cast(obj, "FreeNode"); }
        public static IntPtr FreeNode_asSerializable(HandleRef self) { return self.Handle; }
        public static IntPtr FreeNode_getUuid(HandleRef self) { return Node_getUuid(self); }
        public static uint FreeNode_getIndex(HandleRef self) { return Node_getIndex(self); }
        public static string FreeNode_getClassName(HandleRef self) { return Node_getClassName(self); }
        public static void FreeNode_setEnableSerialization(HandleRef self, bool flag) { Node_setEnableSerialization(self, flag); }
        public static void FreeNode_setUuid(HandleRef self, HandleRef uuid) { Node_setUuid(self, uuid); }
        public static bool FreeNode_getEnableSerialization(HandleRef self) { return Node_getEnableSerialization(self); }

        public static IntPtr BodyFixedNode_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr BodyFixedNode_fromSerializable(HandleRef obj) { return Cast(obj, "BodyFixedNode"); }
        public static IntPtr BodyFixedNode_asSerializable(HandleRef self) { return self.Handle; }
        public static IntPtr BodyFixedNode_getUuid(HandleRef self) { return Node_getUuid(self); }
        public static uint BodyFixedNode_getIndex(HandleRef self) { return Node_getIndex(self); }
        public static string BodyFixedNode_getClassName(HandleRef self) { return Node_getClassName(self); }
        public static void BodyFixedNode_setEnableSerialization(HandleRef self, bool flag) { Node_setEnableSerialization(self, flag); }
        public static void BodyFixedNode_setUuid(HandleRef self, HandleRef uuid) { Node_setUuid(self, uuid); }
        public static bool BodyFixedNode_getEnableSerialization(HandleRef self) { return Node_getEnableSerialization(self); }
    }
}
