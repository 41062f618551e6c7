/*
 * Holds the settings for launching an external AGX viewer process and turns them into its
 * command-line arguments. The abstract base class keeps solver, threading and journal settings,
 * with defaults assigned in its constructor. The derived class adds viewer, window and script
 * settings and can only be built through Create, which fills in background colors from application
 * values. A typical flow is Create, then setting properties, then AddPythonScriptsToProcessInfo to
 * write enabled scripts to temp files, and finally ToAgxArgumentString. That last step reads every
 * setting and emits options that depend on whether State is recording, playback or neither.
 */
using System;
using System.Collections.Generic;

namespace SelsaTo
{
    public abstract class IAgxProcessInfo
    {
        /// <summary>
        /// The numeric values matter: ToAgxArgumentString casts the chosen member to int and passes
        /// it as --granularContactMode, so FRICTION is sent as 2 and FRICTION_ROLLING_TWISTING as
        /// 4.
        /// </summary>
        public enum GranularContactMode
        {
            FRICTION = 2,
            FRICTION_ROLLING = 3,
            FRICTION_ROLLING_TWISTING = 4,
        }

        /// <summary>
        /// Selects which journal branch ToAgxArgumentString takes; NOJOURNAL skips both the record
        /// and the playback options.
        /// </summary>
        private AgxJournalState m_state = AgxJournalState.NOJOURNAL;
        /// <summary>
        /// In record mode this becomes --journalRecordPath; in playback mode it is passed as the
        /// file to play, followed by --sessionName.
        /// </summary>
        public string JournalPath
        {
            get { return m_journalPath; }
            set { m_journalPath = value; }
        }
        private string m_journalPath;
        public string SessionName
        {
            get { return m_sessionName; }
            set { m_sessionName = value; }
        }
        private string m_sessionName;

        public string AgxFilePath
        {
            get { return m_agxFilePath; }
            set { m_agxFilePath = value; }
        }
        private string m_agxFilePath;

        /// <summary>
        /// PositiveInfinity, the constructor default, means no --stopAfter is emitted; any other
        /// value is passed as the stop time.
        /// </summary>
        public double Duration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }
        private double m_duration;

        public int NumberOfThreads
        {
            get { return m_numThreads; }
            // A value of 0 is ignored and the previous count kept, so the constructor's 1 survives
            // an attempt to set zero; other values, including negatives, are stored as given.
            set { if (value != 0) { m_numThreads = value; } }
        }
        private int m_numThreads;


        public uint NumberOfIterations
        {
            get { return m_numIterations; }
            // Zero is ignored, keeping the previous count (16 after construction); the count is
            // sent as --numIterations and, with parallel PGS, again as --numPPGSIterations.
            set { if (value > 0) { m_numIterations = value; } }
        }
        private uint m_numIterations;

        public string JournalConfigurationFile
        {
            get { return m_journalConfigurationFile; }
            set { m_journalConfigurationFile = value; }
        }
        private string m_journalConfigurationFile;

        public AgxJournalState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        /// <summary>
        /// Only HDF5 is sent as HDF5; every other value ends up as CUSTOM in --journalFormat.
        /// </summary>
        public AgxJournalFormat JournalFormat
        {
            get { return m_journalFormat; }
            set { m_journalFormat = value; }
        }
        private AgxJournalFormat m_journalFormat = AgxJournalFormat.CUSTOM;

        public bool UseParallelPGS
        {
            get { return m_useParallelPGS; }
            set { m_useParallelPGS = value; }
        }
        private bool m_useParallelPGS = false;

        public GranularContactMode GranularContactSetting
        {
            get { return m_granularContactMode; }
            set { m_granularContactMode = value; }
        }
        private GranularContactMode m_granularContactMode = GranularContactMode.FRICTION;

        public double JournalFrequency
        {
            get { return m_journalFrequency; }
            set { m_journalFrequency = value; }
        }
        private double m_journalFrequency;

        /// <summary>
        /// When true, recording adds --journal32bit; it has no effect outside record mode.
        /// </summary>
        public bool RecordIn32BitFloat
        {
            get { return m_recordIn32BitFloat; }
            set { m_recordIn32BitFloat = value; }
        }
        private bool m_recordIn32BitFloat = true;

        public double JournalRecordStartAtTime
        {
            get { return m_journalRecordStartAtTime; }
            set { m_journalRecordStartAtTime = value; }
        }
        private double m_journalRecordStartAtTime = 0;

        public string XmlPlotFile
        {
            get { return m_xmlPlotFile; }
            set { m_xmlPlotFile = value; }
        }
        private string m_xmlPlotFile;

        public bool Use32BitFloatSolver
        {
            get { return m_use32bitFloatSolver; }
            set { m_use32bitFloatSolver = value; }
        }
        private bool m_use32bitFloatSolver = false;

        public bool UseGranularWarmStarting
        {
            get { return m_useGranularWarmStarting; }
            set { m_useGranularWarmStarting = value; }
        }
        private bool m_useGranularWarmStarting = false;

        public bool UseGpuAcceleration
        {
            get { return m_useGpuAcceleration; }
            set { m_useGpuAcceleration = value; }
        }
        private bool m_useGpuAcceleration = false;

        public int GpuAccelerationDeviceIndex
        {
            get { return m_gpuAccelerationDeviceIndex; }
            // Negative indices are clamped to 0, e.g. -3 stores 0.
            set { m_gpuAccelerationDeviceIndex = Math.Max(0, value); }
        }
        private int m_gpuAccelerationDeviceIndex = 0;


        public double SimulationFrequency
        {
            get { return m_simulationFrequency; }
            // Zero, negative and NaN values are rejected, keeping the previous frequency, so the
            // timestep 1.0 / SimulationFrequency in the argument string never divides by zero; 60
            // gives a step of about 0.0167.
            set { if (value > 0) { m_simulationFrequency = value; } }
        }
        private double m_simulationFrequency = 60;

        public bool UseIncrementalJournalStructure
        {
            get { return m_useIncrementalJournal; }
            set { m_useIncrementalJournal = value; }
        }
        private bool m_useIncrementalJournal = false;

        /// <summary>
        /// Assigns the defaults through the setters where possible; SimulationFrequency and the
        /// incremental-journal flag are written to their fields directly, bypassing the setter
        /// check. Duration starts as PositiveInfinity so no stop time is passed unless one is set.
        /// </summary>
        protected IAgxProcessInfo()
        {
            this.State = AgxJournalState.NOJOURNAL;
            this.JournalFormat = AgxJournalFormat.CUSTOM;
            this.NumberOfThreads = 1;
            this.JournalPath = "";
            this.AgxFilePath = "";
            this.SessionName = "";
            this.JournalConfigurationFile = "";
            this.UseParallelPGS = false;
            this.Duration = Double.PositiveInfinity;
            this.NumberOfIterations = 16;
            this.GranularContactSetting = GranularContactMode.FRICTION;
            this.RecordIn32BitFloat = true;
            this.JournalRecordStartAtTime = 0;
            this.m_simulationFrequency = 60;
            this.Use32BitFloatSolver = false;
            this.UseGpuAcceleration = false;
            this.GpuAccelerationDeviceIndex = 0;
            this.XmlPlotFile = "";
            this.m_useIncrementalJournal = false;
        }
    }

    /// <summary>
    /// Viewer-specific settings; the constructor is private, so instances come from Create.
    /// </summary>
    public class AgxExternalProcessInfo : IAgxProcessInfo
    {
        private AgxExternalProcessInfo()
        {
        }

        /// <summary>
        /// Writes each eligible script from the dynamics objects into the temp folder as
        /// simScript_N.mpy and appends the file path to ExternalSimulationPythonScripts. Disabled
        /// scripts are skipped, and during journal playback only read-only scripts are kept. The
        /// counter advances even when writing fails, so three eligible scripts give simScript_0, _1
        /// and _2. The list is not cleared first, so a second call appends again while overwriting
        /// the same temp names.
        /// </summary>
        public void AddPythonScriptsToProcessInfo(DynamicsObjects dos, bool isJournalPlayback = false)
        {
            int count = 0;
            foreach (var pythonScript in dos.PythonScripts)
            {
                if (!pythonScript.Enable)
                    continue;

                if (isJournalPlayback && !pythonScript.ReadOnly)
                    continue;

                string tempFilePath;
                var stat = AgxViewerUtils.CreateFileInTempFolder("simScript_" + count + ".mpy",
                    pythonScript.Script, out tempFilePath);
                count++;
                if (stat)
                {
                    this.ExternalSimulationPythonScripts.Add(tempFilePath);
                }
                else
                {
                    // A failed write only logs a warning; that script is left out of the argument
                    // string and the remaining scripts are still processed.
                    Logger.Warning(dos.Document, "Could not create python-script file for external simulation: " + tempFilePath);
                }
            }
        }

        /// <summary>
        /// Builds the viewer command line by concatenating options in a fixed order: the .agx file,
        /// journal record or playback options, profiling, plotting, render mode, timing and
        /// threads, solver options outside playback, window options, attached scripts, title,
        /// background colors and finally --momentumGranular. Each fragment carries its own
        /// surrounding spaces, so doubled spaces appear but arguments stay separated.
        /// </summary>
        public static string ToAgxArgumentString(AgxExternalProcessInfo info, bool setTitle = false)
        {
            string commandString = "";

            if (info.AgxFilePath != null && info.AgxFilePath != "")
            {
                // The path is quoted so a path with spaces stays one argument; with setTitle it is
                // repeated as --appTitle.
                commandString += "\"" + info.AgxFilePath + "\" ";
                if (setTitle)
                {
                    commandString += " --appTitle \"" + info.AgxFilePath + "\"";
                }
            }

            if(info.State == AgxJournalState.JOURNALRECORD)
            {
                if (info.JournalConfigurationFile != null && info.JournalConfigurationFile != "")
                {
                    commandString += "  --journalRecord --journalConfiguration \"" + info.JournalConfigurationFile + "\" ";
                }

                if (info.JournalPath != null && info.JournalPath != "")
                {
                    commandString += " --journalRecordPath \"" + info.JournalPath + "\" ";
                }

                // Any format other than HDF5 falls back to CUSTOM.
                string fileEnding = "CUSTOM";
                if (info.JournalFormat == AgxJournalFormat.HDF5)
                {
                    fileEnding = "HDF5";
                }
                else if (info.JournalFormat == AgxJournalFormat.CUSTOM)
                {
                    fileEnding = "CUSTOM";
                }
                commandString += " --journalFormat " + fileEnding + " ";

                if (info.RecordIn32BitFloat)
                {
                    commandString += " --journal32bit ";
                }

                if (info.UseIncrementalJournalStructure)
                {
                    commandString += " --journalIncrementalStructure ";
                }

                // Numbers are formatted with the current culture, so the comma replacement turns a
                // value such as 1,5 from a comma-decimal locale into 1.5.
                commandString += " --journalRecordStartAt " + info.JournalRecordStartAtTime.ToString().Replace(",", ".") + " ";
            }
            else if(info.State == AgxJournalState.JOURNALPLAYBACK)
            {
                // Only null is tested here; empty strings, which the constructor assigns, still
                // produce the quoted path and --sessionName.
                if (info.SessionName != null && info.JournalPath != null)
                {
                    commandString += "  \"" + info.JournalPath + "\" --sessionName  \"" + info.SessionName + "\" ";
                }
            }

            // Task profiling comes from a global extensibility option rather than from this
            // object, and is never requested during playback.
            if (SelsaTo.Extensibility.GranularOptions.EnableTaskProfilingCapsule.EnableProfiling &&
                info.State != AgxJournalState.JOURNALPLAYBACK)
            {
                commandString += " --taskProfile ";
            }

            // A null or empty XmlPlotFile leaves the option out, so the constructor default ""
            // emits no --xmlPlot.
            if (!string.IsNullOrEmpty(info.XmlPlotFile))
            {
                commandString += " --xmlPlot " + info.XmlPlotFile;
            }

            if (info.UseParticleTriangleRendering)
            {
                // If normal rendering is used then crash can occur in drawables that are
                // referring to data which has changed when start journal recoding.
                commandString += " --particleRenderMode 2 ";
            }
            else if(info.State == AgxJournalState.JOURNALPLAYBACK)
            {
                // The Momentum AGXViewer tends to crash on some computers during playback
                // if the particle triangle rendering is active.
                commandString += " --particleRenderMode 1 ";
            }

            // The viewer takes a step length, not a rate: 60 gives 1.0 / 60, about 0.0167, with
            // any decimal comma replaced.
            commandString += " --timeStep " + (1.0 / info.SimulationFrequency).ToString().Replace(",", ".");

            commandString += " --numThreads " + info.NumberOfThreads.ToString() + " ";
            commandString += " --journalFrequency " + info.JournalFrequency.ToString().Replace(",", ".") + " ";

            // In playback, iterations, parallel PGS, warm starting, contact mode, solver precision
            // and pause are all left out.
            if (info.State != AgxJournalState.JOURNALPLAYBACK)
            {
                commandString += "  --numIterations " + info.NumberOfIterations.ToString();

                if (info.UseParallelPGS == true)
                {
                    commandString += " --useParallelPGS 1 ";
                    // Parallel PGS reuses NumberOfIterations for its own iteration count.
                    commandString += " --numPPGSIterations " + info.NumberOfIterations.ToString();
                }

                if (info.UseGranularWarmStarting)
                {
                    commandString += " --useGranularWarmStarting 1 ";
                }

                // The enum's numeric value is sent, e.g. FRICTION_ROLLING as 3.
                commandString +=
                    " --granularContactMode " + ((int)info.GranularContactSetting).ToString();

                if (info.Use32BitFloatSolver)
                {
                    commandString += " --use32bitGranularBodySolver 1 ";
                }

                // The default 0 and any negative value mean no pause.
                if (info.SimulationPauseAt > 0.0)
                {
                    // This value has decimal commas replaced, like the other numbers above.
                    commandString += " --pauseAfter " + info.SimulationPauseAt.ToString().Replace(",", ".") + "";
                }
            }

            if (info.UseAgxOnly == true)
            {
                commandString += "  --agxOnly ";
            }

            // Graphics are turned off only when DisplayGraphics is false; Create sets it to true.
            if (info.DisplayGraphics == false)
            {
                commandString += " --renderOsg 0 ";
            }
            if (info.Duration != Double.PositiveInfinity)
            {
                commandString += "  --stopAfter " + info.Duration.ToString().Replace(",", ".");
            }

            if (info.ExternalSimulationPythonScripts.Count > 0)
            {
                // Each script gets its own quoted --attachScript, in the order the scripts were
                // added.
                foreach (var script in info.ExternalSimulationPythonScripts)
                {
                    commandString += "  --attachScript \"" + script + "\" ";
                }
            }

            if (!string.IsNullOrEmpty(info.SimulationTitle))
            {
                commandString += "  --windowTitle  \"" + info.SimulationTitle + "\" ";
            }

            // Colors use the invariant culture with the G format, so they always have a dot
            // decimal separator without the Replace used above, e.g. 0.25 stays 0.25.
            commandString += " --backgroundColorUpper " + info.BackgroundColorUpperR.ToString("G", System.Globalization.CultureInfo.InvariantCulture) + " " +
                info.BackgroundColorUpperG.ToString("G", System.Globalization.CultureInfo.InvariantCulture) + " " +
                info.BackgroundColorUpperB.ToString("G", System.Globalization.CultureInfo.InvariantCulture) + " ";

            commandString += " --backgroundColorLower " + info.BackgroundColorLowerR.ToString("G", System.Globalization.CultureInfo.InvariantCulture) + " " +
                info.BackgroundColorLowerG.ToString("G", System.Globalization.CultureInfo.InvariantCulture) + " " +
                info.BackgroundColorLowerB.ToString("G", System.Globalization.CultureInfo.InvariantCulture) + " ";

            commandString += " --momentumGranular ";

            return commandString;
        }

        /// <summary>
        /// The only way to construct this class from outside; it sets viewer defaults and copies
        /// both background gradients from ApplicationValues, overriding the 1.0 field defaults.
        /// </summary>
        public static AgxExternalProcessInfo Create()
        {
            return new AgxExternalProcessInfo() {
                InitialDirectory = "",
                UseAgxOnly = false,
                DisplayGraphics = true,
                ExecutableName = "agxViewer",
                BackgroundColorUpperR = ApplicationValues.ViewerBackgroundColorUpperR, 
                BackgroundColorUpperG = ApplicationValues.ViewerBackgroundColorUpperG, 
                BackgroundColorUpperB = ApplicationValues.ViewerBackgroundColorUpperB, 
                BackgroundColorLowerR = ApplicationValues.ViewerBackgroundColorLowerR, 
                BackgroundColorLowerG = ApplicationValues.ViewerBackgroundColorLowerG, 
                BackgroundColorLowerB = ApplicationValues.ViewerBackgroundColorLowerB
            };
        }

        /// <summary>
        /// Adds --agxOnly to the arguments; when false, the launcher hides the console window with
        /// CreateNoWindow.
        /// </summary>
        public bool UseAgxOnly
        {
            get { return m_agxOnly; }
            set { m_agxOnly = value; }
        }
        private bool m_agxOnly;

        public bool DisplayGraphics
        {
            get { return m_displayGraphics; }
            set { m_displayGraphics = value; }
        }
        private bool m_displayGraphics;

        /// <summary>
        /// Becomes the working directory of the launched process.
        /// </summary>
        public string InitialDirectory
        {
            get { return m_initialDirectory; }
            set { m_initialDirectory = value; }
        }
        private string m_initialDirectory;

        /// <summary>
        /// Passed to ProcessUtils.SetupEnv when the process is launched; Create sets agxViewer.
        /// </summary>
        public string ExecutableName
        {
            get { return m_exeName; }
            set { m_exeName = value; }
        }
        private string m_exeName;

        public string ExternalLuaScript
        {
            get { return m_externalLuaScriptPath; }
            set { m_externalLuaScriptPath = value; }
        }
        private string m_externalLuaScriptPath;

        public System.Collections.Generic.IList<string> ExternalSimulationPythonScripts
        {
            get { return m_simulationPythonScripts; }
            set { m_simulationPythonScripts = value; }
        }
        private System.Collections.Generic.IList<string> m_simulationPythonScripts = new List<string>();
        private System.Collections.Generic.IList<string> m_qtViewerPythonScripts = new System.Collections.Generic.List<string>();

        public double SimulationPauseAt
        {
            get { return m_simulationPauseAt; }
            set { m_simulationPauseAt = value; }
        }
        private double m_simulationPauseAt;

        public bool UseParticleTriangleRendering
        {
            get { return m_useParticleTriangleRendering; }
            set { m_useParticleTriangleRendering = value; }
        }
        private bool m_useParticleTriangleRendering = false;

        public string SimulationTitle
        {
            get { return m_simulationTitle; }
            set { m_simulationTitle = value; }
        }
        private string m_simulationTitle;

        public double BackgroundColorUpperR { get { return m_backgroundColorUpperR; } set { m_backgroundColorUpperR = value; } }
        public double BackgroundColorUpperG { get { return m_backgroundColorUpperG; } set { m_backgroundColorUpperG = value; } }
        public double BackgroundColorUpperB { get { return m_backgroundColorUpperB; } set { m_backgroundColorUpperB = value; } }

        public double BackgroundColorLowerR { get { return m_backgroundColorLowerR; } set { m_backgroundColorLowerR = value; } }
        public double BackgroundColorLowerG { get { return m_backgroundColorLowerG; } set { m_backgroundColorLowerG = value; } }
        public double BackgroundColorLowerB { get { return m_backgroundColorLowerB; } set { m_backgroundColorLowerB = value; } }

        double m_backgroundColorUpperR = 1.0;
        double m_backgroundColorUpperG = 1.0;
        double m_backgroundColorUpperB = 1.0;
        double m_backgroundColorLowerR = 1.0;
        double m_backgroundColorLowerG = 1.0;
        double m_backgroundColorLowerB = 1.0;
    }
}
