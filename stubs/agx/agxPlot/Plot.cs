// Stands in for the physics engine's .NET bindings (agxPlot): a plot system that keeps windows, curves
// and data series and samples the series once per plot time step. No drawing; outputs are kept only.
namespace agxPlot
{
    using global::System.Collections.Generic;
    using global::System.Linq;
    using agx;
    using IntPtr = global::System.IntPtr;

    public class DataSeries : Referenced
    {
        public enum DataSeriesSetting
        {
            INDEPENDENT = 1
        }

        /// <summary>The values of a series and, for a sampled series, where the next value comes from.</summary>
        internal class Model
        {
            public string Name = "";
            public string Unit = "";
            public bool Logarithmic;
            public ushort Settings;
            public object Statistic;
            public readonly List<double> Values = new List<double>();
            public global::System.Func<double> Source;

            public void Sample()
            {
                if (Source == null)
                    return;
                double v = Source();
                lock (Values)
                    Values.Add(v);
            }
        }

        public DataSeries(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }

        public DataSeries(string name) : this(Native.Keep(new Model { Name = name }), true) { }

        /// <summary>A series whose values are the sum of two sampled series (e.g. normal plus friction part).</summary>
        public DataSeries(CallableWithObserverFrameDataSeries first, CallableWithObserverFrameDataSeries second)
            : this(Native.Keep(new Model { Name = first.M.Name, Source = Sum(first.M, second.M) }), true) { }

        private static global::System.Func<double> Sum(Model a, Model b)
        {
            return () => (a.Source == null ? 0 : a.Source()) + (b.Source == null ? 0 : b.Source());
        }

        internal Model M { get { return (Model)Target; } }

        public void push(double value)
        {
            lock (M.Values)
                M.Values.Add(value);
        }

        public void clearData()
        {
            lock (M.Values)
                M.Values.Clear();
        }

        /// <summary>A copy of the values (the series goes on filling while the simulation steps).</summary>
        public RealVector getAllValues()
        {
            lock (M.Values)
                return new RealVector(M.Values);
        }

        public void setName(string name) { M.Name = name; }

        public void setUnit(string unit) { M.Unit = unit; }

        public void setLogarithmic(bool flag) { M.Logarithmic = flag; }

        public void setSettings(ushort settings) { M.Settings = settings; }

        public void setStatistic(object statistic) { M.Statistic = statistic; }
    }

    /// <summary>The simulation time as a series.</summary>
    public class TimeDataSeries : DataSeries
    {
        public TimeDataSeries(agxSDK.Simulation simulation) : base("Time")
        {
            M.Source = () => simulation.getTimeStamp();
        }
    }

    public class Curve : Referenced
    {
        private static int s_nextId;
        private readonly DataSeries m_x;
        private readonly DataSeries m_y;
        private readonly int m_id = global::System.Threading.Interlocked.Increment(ref s_nextId);
        private string m_name;
        private Vec4f m_color = new Vec4f();

        public Curve(DataSeries x, DataSeries y, string name)
        {
            m_x = x;
            m_y = y;
            m_name = name;
        }

        public DataSeries getDataSeriesX() { return m_x; }

        public DataSeries getDataSeriesY() { return m_y; }

        public int getCurveID() { return m_id; }

        public void setName(string name) { m_name = name; }

        public void setColor(Vec4f color) { m_color = color; }
    }

    public class Window : Referenced
    {
        internal readonly List<Curve> Curves = new List<Curve>();
        internal bool Enabled = true;
        private string m_name = "";

        public void add(Curve curve) { Curves.Add(curve); }

        public void clearCurves() { Curves.Clear(); }

        public string getName() { return m_name; }

        public void setName(string name) { m_name = name; }

        public void setEnabled(bool enabled) { Enabled = enabled; }
    }

    /// <summary>An output of the plot system. This stand-in serves no page, so it has no port.</summary>
    public class WebPlot : Referenced
    {
        private readonly List<int> m_removedCurves = new List<int>();

        /// <summary>
        /// openBrowser is ignored, so no browser is ever opened, whereas the engine's web plot
        /// opens one when the flag is true.
        /// </summary>
        public WebPlot(bool openBrowser) { }

        public int getPort() { return 0; }

        public void removeCurve(int curveId) { m_removedCurves.Add(curveId); }
    }

    public class OutputRef
    {
        private readonly WebPlot m_output;

        internal OutputRef(WebPlot output) { m_output = output; }

        public WebPlot get() { return m_output; }
    }

    public class System : Referenced
    {
        private readonly Dictionary<string, Window> m_windows = new Dictionary<string, Window>();
        private readonly List<DataSeries> m_series = new List<DataSeries>();
        private readonly List<WebPlot> m_outputs = new List<WebPlot>();
        private double m_timeStep;
        private double m_lastSample = double.NegativeInfinity;

        public Window getOrCreateWindow(string id)
        {
            Window w;
            if (!m_windows.TryGetValue(id, out w))
                m_windows[id] = w = new Window();
            return w;
        }

        public void addDataSeries(DataSeries series) { m_series.Add(series); }

        public void add(WebPlot output) { m_outputs.Add(output); }

        public void remove(WebPlot output) { m_outputs.Remove(output); }

        public List<OutputRef> getOutputs() { return m_outputs.Select(o => new OutputRef(o)).ToList(); }

        public void disableWindows()
        {
            foreach (Window w in m_windows.Values)
                w.Enabled = false;
        }

        public void setTimeStep(double timeStep) { m_timeStep = timeStep; }

        public void refresh() { }

        /// <summary>Samples every series once when a plot time step has passed (called after each simulation step).</summary>
        internal void Sample(double time)
        {
            if (time - m_lastSample < m_timeStep - 1e-9)
                return;
            m_lastSample = time;
            HashSet<DataSeries.Model> done = new HashSet<DataSeries.Model>();
            IEnumerable<DataSeries> all = m_series.Concat(m_windows.Values.Where(w => w.Enabled)
                .SelectMany(w => w.Curves).SelectMany(c => new[] { c.getDataSeriesX(), c.getDataSeriesY() }));
            foreach (DataSeries s in all)
            {
                if (s != null && done.Add(s.M))
                    s.M.Sample();
            }
        }
    }

    public class DataGenerator : Referenced
    {
        public class Result : Referenced
        {
            public Result(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }
        }

        public DataGenerator(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn) { }

        public virtual Result getValue() { return new Result(IntPtr.Zero, false); }
    }

    public class DataListener : Referenced
    {
    }
}
