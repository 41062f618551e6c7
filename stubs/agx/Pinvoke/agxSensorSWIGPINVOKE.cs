// Stands in for the physics engine's .NET bindings: the native entry points behind the agxSensor int
// arrays, written as plain static methods over unmanaged memory.
namespace agxSensor
{
    using System;
    using System.Runtime.InteropServices;

    public class agxSensorSWIGPINVOKE
    {
        public static IntPtr new_intArray(int nelements) { return Marshal.AllocHGlobal(Math.Max(1, nelements) * sizeof(int)); }

        public static unsafe void delete_intArray(ref int ary)
        {
            fixed (int* p = &ary)
                Marshal.FreeHGlobal((IntPtr)p);
        }

        public static unsafe int intArray_getitem(ref int ary, int index)
        {
            fixed (int* p = &ary)
                return p[index];
        }

        public static unsafe void intArray_setitem(ref int ary, int index, int value)
        {
            fixed (int* p = &ary)
                p[index] = value;
        }
    }
}
