// Stands in for the physics engine's .NET bindings: the native entry points behind the agxPlot classes
// of the bindings (series sampled through call strings, data generators), written as plain static
// methods over models in the handle table.
namespace agxPlot
{
    using global::System.Runtime.InteropServices;
    using agx;
    using IntPtr = global::System.IntPtr;

    public class agxPlotSWIGPINVOKE
    {
        public class SWIGPendingException : PendingException { }

        /// <summary>
        /// A series sampled from a call string on a body, constraint, observer frame or conveyor belt.
        /// A relative function replaces the vector reached by the call string by the same quantity
        /// relative to an observer frame; a transform function expresses the vector in a frame.
        /// </summary>
        internal class CallableSeries : DataSeries.Model
        {
            public object Target;
            public string Call;
            public string RelativeFunction;
            public ObserverFrame RelativeFrame;
            public object RelativeTo;
            public readonly global::System.Collections.Generic.List<global::System.Tuple<string, ObserverFrame>> Transforms =
                new global::System.Collections.Generic.List<global::System.Tuple<string, ObserverFrame>>();

            public CallableSeries(object target, string call, string name)
            {
                Target = target;
                Call = call;
                Name = name;
                Source = Evaluate;
            }

            private double Evaluate()
            {
                if (Target == null)
                    return 0;
                string[] segs = Call.Split('.');
                int last = segs.Length - 1;
                if (last < 1 || (RelativeFunction == null && Transforms.Count == 0))
                    return CallPath.GetDouble(Target, Call);
                object v = CallPath.Get(Target, string.Join(".", segs, 0, last));
                Vec3 vec = v as Vec3;
                if (vec == null)
                    return CallPath.GetDouble(Target, Call);
                if (RelativeFunction != null && RelativeFrame != null)
                    vec = RelativeFrame.Relative(RelativeFunction, RelativeTo) ?? vec;
                foreach (global::System.Tuple<string, ObserverFrame> t in Transforms)
                {
                    if (t.Item1 == "transformPointToLocal")
                        vec = t.Item2.getFrame().transformPointToLocal(vec);
                    else if (t.Item1 == "transformVectorToLocal")
                        vec = t.Item2.getFrame().transformVectorToLocal(vec);
                }
                return CallPath.GetDouble(vec, segs[last]);
            }
        }

        /// <summary>Contact force series. Without collision detection there are no contacts, so no force.</summary>
        internal class ContactSeries : DataSeries.Model
        {
            public ContactSeries(string name)
            {
                Name = name;
                Source = () => 0.0;
            }
        }

        private static object T(HandleRef h)
        {
            return Native.Get(h.Handle);
        }

        private static IntPtr Callable(HandleRef target, byte[] call, byte[] name)
        {
            return Native.Keep(new CallableSeries(T(target), Native.Str(call), Native.Str(name)));
        }

        private static IntPtr Contact(byte[] name)
        {
            return Native.Keep(new ContactSeries(Native.Str(name)));
        }

        public static IntPtr CallableDataSeries_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_CallableDataSeries__SWIG_0(HandleRef body, byte[] call, byte[] name) { return Callable(body, call, name); }
        public static IntPtr new_CallableDataSeries__SWIG_1(HandleRef constraint, byte[] call, byte[] name) { return Callable(constraint, call, name); }
        public static IntPtr new_CallableDataSeries__SWIG_2(HandleRef belt, byte[] call, byte[] name) { return Callable(belt, call, name); }
        public static IntPtr new_CallableDataSeries__SWIG_3(HandleRef frame, byte[] call, byte[] name) { return Callable(frame, call, name); }
        public static IntPtr new_CallableDataSeries__SWIG_4(HandleRef cfr, byte[] call, HandleRef body1, HandleRef body2, int type, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableDataSeries__SWIG_5(HandleRef cfr, byte[] call, HandleRef body, HandleRef geometry, int type, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableDataSeries__SWIG_6(HandleRef cfr, byte[] call, HandleRef geometry1, HandleRef geometry2, int type, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableDataSeries__SWIG_7(HandleRef cfr, byte[] call, HandleRef body, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableDataSeries__SWIG_8(HandleRef cfr, byte[] call, HandleRef geometry, byte[] name) { return Contact(name); }

        public static IntPtr CallableWithObserverFrameDataSeries_SWIGUpcast(IntPtr p) { return p; }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_0(HandleRef body, byte[] call, byte[] name) { return Callable(body, call, name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_1(HandleRef constraint, byte[] call, byte[] name) { return Callable(constraint, call, name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_2(HandleRef frame, byte[] call, byte[] name) { return Callable(frame, call, name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_3(HandleRef cfr, byte[] call, HandleRef body1, HandleRef body2, int type, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_4(HandleRef cfr, byte[] call, HandleRef body, HandleRef geometry, int type, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_5(HandleRef cfr, byte[] call, HandleRef geometry1, HandleRef geometry2, int type, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_6(HandleRef cfr, byte[] call, HandleRef body, byte[] name) { return Contact(name); }
        public static IntPtr new_CallableWithObserverFrameDataSeries__SWIG_7(HandleRef cfr, byte[] call, HandleRef geometry, byte[] name) { return Contact(name); }

        private static void AddTransform(HandleRef self, byte[] function, HandleRef frame)
        {
            CallableSeries s = Native.Get<CallableSeries>(self);
            ObserverFrame f = T(frame) as ObserverFrame;
            if (s != null && f != null)
                s.Transforms.Add(global::System.Tuple.Create(Native.Str(function), f));
        }

        public static void CallableWithObserverFrameDataSeries_addTransformFunction(HandleRef self, byte[] function, HandleRef frame) { AddTransform(self, function, frame); }
        public static void CallableWithObserverFrameDataSeries_addTransformFunctionInner(HandleRef self, byte[] function, HandleRef frame) { AddTransform(self, function, frame); }
        public static void CallableWithObserverFrameDataSeries_addTransformFunctionOuter(HandleRef self, byte[] function, HandleRef frame) { AddTransform(self, function, frame); }

        private static void SetRelative(HandleRef self, byte[] function, HandleRef frame, HandleRef other)
        {
            CallableSeries s = Native.Get<CallableSeries>(self);
            if (s == null)
                return;
            s.RelativeFunction = Native.Str(function);
            s.RelativeFrame = T(frame) as ObserverFrame;
            s.RelativeTo = T(other);
        }

        public static void CallableWithObserverFrameDataSeries_setRelativeFunction__SWIG_0(HandleRef self, byte[] function, HandleRef frame, HandleRef body) { SetRelative(self, function, frame, body); }
        public static void CallableWithObserverFrameDataSeries_setRelativeFunction__SWIG_1(HandleRef self, byte[] function, HandleRef frame, HandleRef other) { SetRelative(self, function, frame, other); }

        /// <summary>Reads a value by call string from the object of the simulation that has the given uuid.</summary>
        internal class BufferGenerator
        {
            public Uuid Entity;
            public string Path;
            public agxSDK.Simulation Simulation;
        }

        public static IntPtr BufferDataGenerator_SWIGUpcast(IntPtr p) { return p; }

        public static IntPtr new_BufferDataGenerator(HandleRef uuid, byte[] dataPath, HandleRef simulation)
        {
            return Native.Keep(new BufferGenerator { Entity = T(uuid) as Uuid, Path = Native.Str(dataPath), Simulation = T(simulation) as agxSDK.Simulation });
        }

        public static IntPtr BufferDataGenerator_getValue(HandleRef self)
        {
            return Native.Call(() =>
            {
                BufferGenerator g = Native.Get<BufferGenerator>(self);
                object o = g.Simulation == null ? null : g.Simulation.FindByUuid(g.Entity);
                return Native.Keep(o == null ? double.NaN : CallPath.GetDouble(o, g.Path));
            });
        }

        public static void delete_BufferDataGenerator(HandleRef self) { Native.Free(self); }

        public static IntPtr CallbackDataGenerator_SWIGUpcast(IntPtr p) { return p; }

        public static IntPtr new_CallbackDataGenerator(HandleRef listener) { return Native.Keep(T(listener) ?? new object()); }

        /// <summary>A listener carries no value of its own, so the result holds none.</summary>
        public static IntPtr CallbackDataGenerator_getValue(HandleRef self) { return Native.Keep(double.NaN); }
    }
}
