// Stands in for the physics engine's .NET bindings (agxSDK): colour maps and per body colours.
namespace agxSDK
{
    using System;
    using System.Linq;
    using agx;

    /// <summary>Maps a scalar between a minimum and a maximum to a colour.</summary>
    public class ScalarColorMap : Referenced
    {
        public enum ColorRangePreset
        {
            JET
        }

        private readonly double m_min, m_max;

        public ScalarColorMap(ColorRangePreset preset, double min, double max)
        {
            m_min = min;
            m_max = max;
        }

        /// <summary>Blue, cyan, green, yellow, red from minimum to maximum.</summary>
        public Vec4f getColor(double scalar)
        {
            double t = m_max > m_min ? Math.Max(0, Math.Min(1, (scalar - m_min) / (m_max - m_min))) : 0;
            float r = (float)Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - 3)));
            float g = (float)Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - 2)));
            float b = (float)Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - 1)));
            return new Vec4f(r, g, b, 1);
        }
    }

    public class ScalarColorMapRef
    {
        private readonly ScalarColorMap m_map;

        public ScalarColorMapRef(ScalarColorMap map) { m_map = map; }

        public ScalarColorMap get() { return m_map; }

        public bool isValid() { return m_map != null; }
    }

    /// <summary>Colours given to bodies. Nothing assigns any here, so every body has the empty colour.</summary>
    public class RigidBodyColorState : EventListener
    {
        private Simulation m_simulation;

        public RigidBodyColorState() { }

        internal override void AddedTo(Simulation simulation) { m_simulation = simulation; }

        public static RigidBodyColorState find(Simulation simulation)
        {
            return simulation == null ? null : simulation.C.Others.OfType<RigidBodyColorState>().FirstOrDefault();
        }

        public agxRender.Color getColor(RigidBody body) { return new agxRender.Color(0, 0, 0, 0); }
    }
}
