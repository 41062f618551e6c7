// Stands in for the physics engine's .NET bindings: the native entry points behind the agxCallable
// classes (callables that read or write a value named by a call string, and the conveyor belt action),
// written as plain static methods over models in the handle table.
namespace agxCallable
{
    using System;
    using System.Runtime.InteropServices;
    using agx;

    /// <summary>
    /// Binds a call string to an object and evaluates it through CallPath on each get or set, so
    /// isValid reflects whether that path can currently be read or written. The Rigid body,
    /// Simulation and constraint getters and setters all share one Callable model, and the conveyor
    /// belt action wraps one in an action model that fires at a given time.
    /// </summary>
    public class agxCallableSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        /// <summary>A call string bound to the object it is evaluated on.</summary>
        internal class Callable
        {
            public string Call;
            public object Target;

            public bool CanGet { get { return CallPath.IsReadable(Target, Call); } }

            public bool CanSet { get { return CallPath.IsWritable(Target, Call); } }

            public object Get() { return CallPath.Get(Target, Call); }

            public void Set(object value)
            {
                if (!CallPath.Set(Target, Call, value))
                    throw new InvalidOperationException("Cannot set '" + Call + "'");
            }
        }

        private static Callable M(HandleRef self)
        {
            return Native.Get<Callable>(self);
        }

        private static IntPtr New(byte[] call, HandleRef target)
        {
            Referenced r = Native.Get(target.Handle) as Referenced;
            // A target that is not a Referenced wrapper leaves Target null, so the callable has
            // nothing to evaluate against.
            return Native.Keep(new Callable { Call = Native.Str(call), Target = r == null ? null : r.Target });
        }

        public static IntPtr RigidBodyBoolGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_RigidBodyBoolGetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_RigidBodyBoolGetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_RigidBodyBoolGetCallable(HandleRef self) { Native.Free(self); }
        public static bool RigidBodyBoolGetCallable_isValid(HandleRef self) { return M(self).CanGet; }
        public static bool RigidBodyBoolGetCallable_makeCall(HandleRef self) { return Native.Call(() => Convert.ToBoolean(M(self).Get())); }

        public static IntPtr RigidBodyBoolSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_RigidBodyBoolSetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_RigidBodyBoolSetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_RigidBodyBoolSetCallable(HandleRef self) { Native.Free(self); }
        public static bool RigidBodyBoolSetCallable_isValid(HandleRef self) { return M(self).CanSet; }
        public static void RigidBodyBoolSetCallable_makeCall(HandleRef self, bool value) { Native.Call(() => M(self).Set(value)); }

        public static IntPtr RigidBodyDoubleGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_RigidBodyDoubleGetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_RigidBodyDoubleGetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_RigidBodyDoubleGetCallable(HandleRef self) { Native.Free(self); }
        public static bool RigidBodyDoubleGetCallable_isValid(HandleRef self) { return M(self).CanGet; }
        public static double RigidBodyDoubleGetCallable_makeCall(HandleRef self) { return Native.Call(() => Convert.ToDouble(M(self).Get())); }

        public static IntPtr RigidBodyDoubleSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_RigidBodyDoubleSetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_RigidBodyDoubleSetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_RigidBodyDoubleSetCallable(HandleRef self) { Native.Free(self); }
        public static bool RigidBodyDoubleSetCallable_isValid(HandleRef self) { return M(self).CanSet; }
        public static void RigidBodyDoubleSetCallable_makeCall(HandleRef self, double value) { Native.Call(() => M(self).Set(value)); }

        public static IntPtr SimulationBoolGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_SimulationBoolGetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_SimulationBoolGetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_SimulationBoolGetCallable(HandleRef self) { Native.Free(self); }
        public static bool SimulationBoolGetCallable_isValid(HandleRef self) { return M(self).CanGet; }
        public static bool SimulationBoolGetCallable_makeCall(HandleRef self) { return Native.Call(() => Convert.ToBoolean(M(self).Get())); }

        public static IntPtr SimulationBoolSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_SimulationBoolSetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_SimulationBoolSetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_SimulationBoolSetCallable(HandleRef self) { Native.Free(self); }
        public static bool SimulationBoolSetCallable_isValid(HandleRef self) { return M(self).CanSet; }
        public static void SimulationBoolSetCallable_makeCall(HandleRef self, bool value) { Native.Call(() => M(self).Set(value)); }

        public static IntPtr SimulationDoubleGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_SimulationDoubleGetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_SimulationDoubleGetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_SimulationDoubleGetCallable(HandleRef self) { Native.Free(self); }
        public static bool SimulationDoubleGetCallable_isValid(HandleRef self) { return M(self).CanGet; }
        public static double SimulationDoubleGetCallable_makeCall(HandleRef self) { return Native.Call(() => Convert.ToDouble(M(self).Get())); }

        public static IntPtr SimulationDoubleSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_SimulationDoubleSetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_SimulationDoubleSetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_SimulationDoubleSetCallable(HandleRef self) { Native.Free(self); }
        public static bool SimulationDoubleSetCallable_isValid(HandleRef self) { return M(self).CanSet; }
        public static void SimulationDoubleSetCallable_makeCall(HandleRef self, double value) { Native.Call(() => M(self).Set(value)); }

        public static IntPtr BaseConstraintBoolGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_BaseConstraintBoolGetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_BaseConstraintBoolGetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_BaseConstraintBoolGetCallable(HandleRef self) { Native.Free(self); }
        public static bool BaseConstraintBoolGetCallable_isValid(HandleRef self) { return M(self).CanGet; }
        public static bool BaseConstraintBoolGetCallable_makeCall(HandleRef self) { return Native.Call(() => Convert.ToBoolean(M(self).Get())); }

        public static IntPtr BaseConstraintBoolSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_BaseConstraintBoolSetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_BaseConstraintBoolSetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_BaseConstraintBoolSetCallable(HandleRef self) { Native.Free(self); }
        public static bool BaseConstraintBoolSetCallable_isValid(HandleRef self) { return M(self).CanSet; }
        public static void BaseConstraintBoolSetCallable_makeCall(HandleRef self, bool value) { Native.Call(() => M(self).Set(value)); }

        public static IntPtr BaseConstraintDoubleGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_BaseConstraintDoubleGetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_BaseConstraintDoubleGetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_BaseConstraintDoubleGetCallable(HandleRef self) { Native.Free(self); }
        public static bool BaseConstraintDoubleGetCallable_isValid(HandleRef self) { return M(self).CanGet; }
        public static double BaseConstraintDoubleGetCallable_makeCall(HandleRef self) { return Native.Call(() => Convert.ToDouble(M(self).Get())); }

        public static IntPtr BaseConstraintDoubleSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_BaseConstraintDoubleSetCallable__SWIG_0(byte[] call, HandleRef o) { return New(call, o); }
        public static IntPtr new_BaseConstraintDoubleSetCallable__SWIG_1() { return Native.Keep(new Callable()); }
        public static void delete_BaseConstraintDoubleSetCallable(HandleRef self) { Native.Free(self); }
        public static bool BaseConstraintDoubleSetCallable_isValid(HandleRef self) { return M(self).CanSet; }
        public static void BaseConstraintDoubleSetCallable_makeCall(HandleRef self, double value) { Native.Call(() => M(self).Set(value)); }

        public static IntPtr ConstraintBoolGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_ConstraintBoolGetCallable(byte[] call, HandleRef o) { return New(call, o); }
        public static void delete_ConstraintBoolGetCallable(HandleRef self) { Native.Free(self); }

        public static IntPtr ConstraintBoolSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_ConstraintBoolSetCallable(byte[] call, HandleRef o) { return New(call, o); }
        public static void delete_ConstraintBoolSetCallable(HandleRef self) { Native.Free(self); }

        public static IntPtr ConstraintDoubleGetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_ConstraintDoubleGetCallable(byte[] call, HandleRef o) { return New(call, o); }
        public static void delete_ConstraintDoubleGetCallable(HandleRef self) { Native.Free(self); }

        public static IntPtr ConstraintDoubleSetCallable_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_ConstraintDoubleSetCallable(byte[] call, HandleRef o) { return New(call, o); }
        public static void delete_ConstraintDoubleSetCallable(HandleRef self) { Native.Free(self); }

        public static IntPtr SurfaceVelocityConveyorBeltSetRealAction_SWIGUpcast(IntPtr p) { return p; }

        public static IntPtr new_SurfaceVelocityConveyorBeltSetRealAction(HandleRef belt, byte[] functionName, double value, double time)
        {
            Callable c = new Callable { Call = Native.Str(functionName), Target = Native.Get(belt.Handle) };
            // The action sets the value when its time comes, and isValid asks whether the named
            // value is writable on the belt.
            return Native.Keep(new agxControl.Action.Model(time, () => c.Set(value)) { Valid = () => c.CanSet });
        }

        public static bool SurfaceVelocityConveyorBeltSetRealAction_isValid(HandleRef self)
        {
            agxControl.Action.Model m = Native.Get<agxControl.Action.Model>(self);
            // An action model with no validity check counts as valid.
            return m.Valid == null || m.Valid();
        }

        /// <summary>
        /// In this stub getStorageAgent and create give a null pointer, unlike the real
        /// serializable class, which supplies a storage agent and a fresh instance so the action
        /// can be rebuilt when a scene is restored.
        /// </summary>
        public static IntPtr SurfaceVelocityConveyorBeltSetRealAction_getStorageAgent(HandleRef self) { return IntPtr.Zero; }

        public static string SurfaceVelocityConveyorBeltSetRealAction_getConstructClassId() { return "agxCallable::SurfaceVelocityConveyorBeltSetRealAction"; }

        public static string SurfaceVelocityConveyorBeltSetRealAction_getClassName(HandleRef self) { return "SurfaceVelocityConveyorBeltSetRealAction"; }

        public static IntPtr SurfaceVelocityConveyorBeltSetRealAction_create() { return IntPtr.Zero; }
    }
}
