// Stands in for the physics engine's .NET bindings (core): the handle table behind the SWIG-shaped
// classes, the SWIG base classes and the pending-exception slot. Plain managed code, no native library.
namespace agx
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Handle table: an IntPtr handed out here names a managed object (the "native" side of a wrapper).
    /// Models created for a wrapper are held strongly until deleted; objects that are their own model
    /// are named through a weak handle, so the table does not keep them alive.
    /// </summary>
    internal static class Native
    {
        public static IntPtr Keep(object model)
        {
            return model == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(model));
        }

        public static IntPtr Weak(object self)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(self, GCHandleType.Weak));
        }

        public static object Get(IntPtr p)
        {
            return p == IntPtr.Zero ? null : GCHandle.FromIntPtr(p).Target;
        }

        public static T Get<T>(HandleRef h) where T : class
        {
            return Get(h.Handle) as T;
        }

        public static void Free(HandleRef h)
        {
            if (h.Handle != IntPtr.Zero)
                GCHandle.FromIntPtr(h.Handle).Free();
        }

        /// <summary>The pointer of a stand-in object (its own model), or zero for null.</summary>
        public static IntPtr Of(Referenced r)
        {
            return Referenced.getCPtr(r).Handle;
        }

        public static string Str(byte[] utf8)
        {
            if (utf8 == null)
                return null;
            int n = Array.IndexOf(utf8, (byte)0);
            return Encoding.UTF8.GetString(utf8, 0, n < 0 ? utf8.Length : n);
        }

        /// <summary>Runs a call the way the bindings do: an exception becomes the pending exception.</summary>
        public static T Call<T>(Func<T> f)
        {
            try { return f(); }
            catch (Exception e) { PendingException.Set(e); return default(T); }
        }

        public static void Call(Action f)
        {
            try { f(); }
            catch (Exception e) { PendingException.Set(e); }
        }
    }

    /// <summary>The exception raised by the last call, rethrown by the wrapper after the call returns.</summary>
    public class PendingException
    {
        [ThreadStatic] private static Exception s_pending;

        public static bool Pending { get { return s_pending != null; } }

        public static void Set(Exception e) { s_pending = e; }

        public static Exception Retrieve()
        {
            Exception e = s_pending;
            s_pending = null;
            return e;
        }
    }

    /// <summary>Base of every wrapper.</summary>
    public class CSBase : IDisposable
    {
        public CSBase(bool unused) { }

        public virtual bool isReferencedClass() { return false; }

        public virtual void reference() { }

        public virtual void unreference() { }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>
    /// Base of the reference counted wrappers. A wrapper either names a model by pointer (the 001 classes
    /// and objects re-wrapped from a pointer) or is its own model (stand-in objects created with new);
    /// two wrappers are equal when they name the same object.
    /// </summary>
    public class Referenced : CSBase
    {
        private HandleRef swigCPtr;
        protected bool swigCMemOwn;

        public Referenced(IntPtr cPtr, bool cMemoryOwn) : base(false)
        {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = new HandleRef(this, cPtr);
        }

        /// <summary>A stand-in object that is its own model; its pointer is made when first asked for.</summary>
        protected Referenced() : base(false)
        {
            swigCMemOwn = true;
            GC.SuppressFinalize(this);
        }

        public static HandleRef getCPtr(Referenced obj)
        {
            if ((object)obj == null)
                return new HandleRef(null, IntPtr.Zero);
            lock (obj)
            {
                if (obj.swigCPtr.Handle == IntPtr.Zero)
                    obj.swigCPtr = new HandleRef(obj, Native.Weak(obj));
            }
            return obj.swigCPtr;
        }

        protected void ReconfigureSwigPointer(IntPtr cPtr)
        {
            swigCPtr = new HandleRef(this, cPtr);
        }

        ~Referenced()
        {
            Dispose(false);
        }

        public override bool isReferencedClass() { return true; }

        /// <summary>Drops the model this wrapper owned (nothing for an object that is its own model).</summary>
        public override void unreference()
        {
            IntPtr p = swigCPtr.Handle;
            if (p != IntPtr.Zero && !ReferenceEquals(Native.Get(p), this))
            {
                swigCPtr = new HandleRef(this, IntPtr.Zero);
                Native.Free(new HandleRef(null, p));
            }
        }

        /// <summary>An owning wrapper drops its model (the SWIG subclasses do this themselves first).</summary>
        protected override void Dispose(bool disposing)
        {
            if (swigCMemOwn)
            {
                swigCMemOwn = false;
                unreference();
            }
        }

        /// <summary>The object this wrapper names: its model, or itself.</summary>
        internal object Target
        {
            get { return swigCPtr.Handle == IntPtr.Zero ? this : (Native.Get(swigCPtr.Handle) ?? this); }
        }

        public override bool Equals(object obj)
        {
            Referenced r = obj as Referenced;
            return (object)r != null && ReferenceEquals(Target, r.Target);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Target);
        }

        public static bool operator ==(Referenced a, Referenced b)
        {
            if ((object)a == null || (object)b == null)
                return (object)a == (object)b;
            return a.Equals(b);
        }

        public static bool operator !=(Referenced a, Referenced b)
        {
            return !(a == b);
        }
    }

    /// <summary>Opaque pointer to doubles (the Vec3 constructor reads three of them).</summary>
    public class SWIGTYPE_p_double
    {
        private HandleRef swigCPtr;

        public static HandleRef getCPtr(SWIGTYPE_p_double obj)
        {
            return obj == null ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
        }
    }
}
