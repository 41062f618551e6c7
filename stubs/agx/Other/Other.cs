// Stands in for the physics engine's .NET bindings: the remaining small pieces (configuration script
// selection, power line lookup table, storage agent pointer).
namespace agxCFG
{
    public class ConfigScript
    {
        public enum StructSelection
        {
            JSON_STRUCTURE
        }
    }
}

namespace agxPowerLine
{
    using System;
    using agx;

    /// <summary>A lookup table driven by a variable that subclasses compute.</summary>
    public class LinearLookupTable : Referenced
    {
        internal class Table
        {
        }

        public LinearLookupTable(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }

        public virtual double variableLookupFunction() { return 0; }
    }
}

namespace agxCallable
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>Opaque pointer to a storage agent.</summary>
    public class SWIGTYPE_p_agxStream__StorageAgent
    {
        private HandleRef swigCPtr;

        public SWIGTYPE_p_agxStream__StorageAgent(IntPtr cPtr, bool futureUse) { swigCPtr = new HandleRef(this, cPtr); }
    }
}


