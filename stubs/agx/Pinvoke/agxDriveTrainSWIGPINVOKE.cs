// Stands in for the physics engine's .NET bindings: the native entry points behind
// agxDriveTrain.TorqueConverterSpeedRatioLookup, written as plain static methods.
namespace agxDriveTrain
{
    using System;
    using System.Runtime.InteropServices;
    using agx;

    public class agxDriveTrainSWIGPINVOKE
    {
        public static IntPtr TorqueConverterSpeedRatioLookup_SWIGUpcast(IntPtr p) { return p; }

        public static IntPtr new_TorqueConverterSpeedRatioLookup() { return Native.Keep(new agxPowerLine.LinearLookupTable.Table()); }

        /// <summary>An empty table has no variable: 0.</summary>
        public static double TorqueConverterSpeedRatioLookup_variableLookupFunction(HandleRef self)
        {
            return 0;
        }
    }
}
