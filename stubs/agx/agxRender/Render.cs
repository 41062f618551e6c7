// Stands in for the physics engine's .NET bindings (agxRender): a colour and a table of distinct
// colours (hues spread by the golden angle, alternating in saturation and value).
namespace agxRender
{
    using System;
    using agx;

    public class Color
    {
        private const int NumColors = 64;
        private readonly float[] m_c;

        public Color(float r, float g, float b, float a) { m_c = new[] { r, g, b, a }; }

        public static int getNumColors() { return NumColors; }

        /// <summary>The colour of the table at index i (wrapping around).</summary>
        public static Color getColor(uint i)
        {
            int k = (int)(i % NumColors);
            double h = (k * 0.618033988749895) % 1.0, s = k % 2 == 0 ? 0.8 : 0.55, v = k % 3 == 0 ? 0.95 : 0.8;
            double f = h * 6, c = v * s, x = c * (1 - Math.Abs(f % 2 - 1)), m = v - c;
            double r = 0, g = 0, b = 0;
            switch ((int)f)
            {
                case 0: r = c; g = x; break;
                case 1: r = x; g = c; break;
                case 2: g = c; b = x; break;
                case 3: g = x; b = c; break;
                case 4: r = x; b = c; break;
                default: r = c; b = x; break;
            }
            return new Color((float)(r + m), (float)(g + m), (float)(b + m), 1);
        }

        public float r() { return m_c[0]; }

        public float g() { return m_c[1]; }

        public float b() { return m_c[2]; }

        public float this[int i] { get { return m_c[i]; } }

        public Vec4 asVec4() { return new Vec4(m_c[0], m_c[1], m_c[2], m_c[3]); }

        /// <summary>Hue (0..1), saturation and value; alpha kept.</summary>
        public Vec4 asHSV()
        {
            double max = Math.Max(m_c[0], Math.Max(m_c[1], m_c[2])), min = Math.Min(m_c[0], Math.Min(m_c[1], m_c[2])), d = max - min;
            double h = 0;
            if (d > 0)
            {
                if (max == m_c[0])
                    h = ((m_c[1] - m_c[2]) / d + 6) % 6;
                else if (max == m_c[1])
                    h = (m_c[2] - m_c[0]) / d + 2;
                else
                    h = (m_c[0] - m_c[1]) / d + 4;
            }
            return new Vec4(h / 6, max > 0 ? d / max : 0, max, m_c[3]);
        }
    }
}
