/*
 * Holds the static launch settings shared by the checkbox and settings commands and combines them
 * with the active simulation document into an external agx process launch.
 * BuildExternalProcessInfo validates the document, optionally confirms overwriting an existing
 * journal, refreshes the scene and saves it to a temporary agx file. It then copies solver,
 * journal, contact, script and plot settings into an AgxExternalProcessInfo.
 * ExecuteExternalSimulation launches that info while IsCurrentlyExportingExternalSimulation is
 * raised for the duration of the launch call. Fields are static, so every instance and caller see
 * the same values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251;
using System.Drawing;

using SelsaTo.Properties;
using System.IO;
using agx;
using System.Windows.Forms;
using static SelsaTo.UpdaterUtils;
using SelsaTo.Extensibility;
using static SelsaTo.Extensibility.JournalManager;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
  public class LaunchExternalSimulationCapsule : CommandCapsule
  {
    public const string CommandName = "SelsaTo.Granular.LaunchExternalSimulation";
    private static bool m_RecordJournal = false;
    private static bool m_DisplayWindow = true;
    private static bool m_DisplayGraphics = true;  // debug true, for investigation
    private static int m_NumberOfThreads = 1;
    private static double m_JournalRecordStartAt = 0.0;
    /// <summary>
    /// Defaults to -1.0, the same value the launch info gets for runs without the display window,
    /// which do not pause.
    /// </summary>
    private static double m_SimulationPauseAt = -1.0;
    /// <summary>
    /// Relative path used as the journal configuration whenever no custom configuration file is
    /// written.
    /// </summary>
    private static string m_defaultJournalConfigFile = @"data\JournalConfigurations\SpaceClaimExternal.json ";
    private static string m_simulationTag = "";
    private static bool m_useGpuAcceleration = false;
    /// <summary>
    /// True only while ExecuteExternalSimulation is inside the launch call.
    /// </summary>
    private static bool m_currentlyExportingExternalSimulation = false;

    public static bool UseJournal
    {
      get { return m_RecordJournal; }
      set { m_RecordJournal = value; }
    }
    public static bool UseDisplayWindow
    {
      get { return m_DisplayWindow; }
      set { m_DisplayWindow = value; }
    }
    public static bool DisplayGraphics
    {
      get { return m_DisplayGraphics; }
      set { m_DisplayGraphics = value; }
    }
    /// <summary>
    /// With an active simulation the value lives in the document's simulation wrapper, and the
    /// static field is only a fallback; the setter writes both, so with no simulation the getter
    /// returns the last value set.
    /// </summary>
    public static bool UseGpuAcceleration
    {
      get 
      {
        SimulationController controller = SimulationController.ActiveSimulationOrNull;
        if(controller != null)
        {
          var simWrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
          return simWrapper.UseGpuAcceleration;
        }
        else
        {
          return m_useGpuAcceleration;
        }
      }
      set 
      {
        m_useGpuAcceleration = value;
        SimulationController controller = SimulationController.ActiveSimulationOrNull;
        if (controller != null)
        {
          var simWrapper = StructureUtils.LoadSimulationWrapper(controller.Document);
          simWrapper.UseGpuAcceleration = value;
        }
      }
    }

    static string mAgxExeName = "agxViewer.exe";
    public static String AgxExeName { get => mAgxExeName; }
    public static int NumberOfThreads
    {
      get { return m_NumberOfThreads; }
      // Zero is ignored, so the previous thread count stays; negative values are stored.
      set { if (value != 0) m_NumberOfThreads = value; }
    }
    public static double SimulationPauseAt
    {
      get { return m_SimulationPauseAt; }
      // Zero is ignored; any other value, including -1.0, is stored.
      set { if (value != 0.0) m_SimulationPauseAt = value; }
    }

    public static double JournalRecordStartAtTime
    {
      get { return m_JournalRecordStartAt; }
      // Negative start times are ignored, keeping the last non-negative value, initially 0.0.
      set { if (value >= 0.0) m_JournalRecordStartAt = value; }
    }
    public static bool IsCurrentlyExportingExternalSimulation
    {
      get { return m_currentlyExportingExternalSimulation; }
      set { m_currentlyExportingExternalSimulation = value; }
    }

    public static string SimulationTag
    {
      get { return m_simulationTag; }
      set { m_simulationTag = value; }
    }

    public LaunchExternalSimulationCapsule()
      : base(CommandName, Resources.LaunchSimulationText,
        Resources.ExternalSimulation32x32, Resources.LaunchSimulationHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      // Seeds the shared thread count from ApplicationValues; a zero there leaves the default of
      // 1.
      NumberOfThreads = ApplicationValues.NumberOfThreads;
    }

    protected override void OnUpdate(Command command)
    {
      Window w = Window.ActiveWindow;
      SimulationController controller = SimulationController.ActiveSimulationOrNull;
      command.IsEnabled = LicenseControl.IsGranularEnabled && w != null && controller != null;
      // The button image depends on the simulation wrapper; with no active simulation, the image
      // getter receives null.
      command.Image = SimulationModeManager.GetExternalLaunchImage(controller == null ? null : StructureUtils.LoadSimulationWrapper(controller.Document));
    }

    /// <summary>
    /// Look throught the plot curves, return true if there is at least one plot that should run.
    /// That is, look for curves that have X and Y axis defined, and do not use stored data.
    /// </summary>
    /// <param name="dos"></param>
    /// <returns></returns>
    static bool hasPlotCurves(DynamicsObjects dos)
    {
      bool hasPlots = false;
      foreach (IPlotFigure fig in dos.Plot.Figures)
      {
        foreach (IPlotCurve c in fig.Curves)
        {
          // The |= accumulates over every curve, so one qualifying curve anywhere makes the result
          // true; no figures or curves gives false.
          hasPlots |= !c.UseStoredData && c.XAxis != null && c.YAxis != null;
        }
      }
      return hasPlots;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      ExecuteExternalSimulation();
    }
    public static AgxExternalProcessInfo BuildExternalProcessInfo()
    {
      SimulationController controller = SimulationController.ActiveSimulationOrNull;
      // An Abort from the document check stops the launch before anything is written.
      Result error = StructureUtils.CheckDocument(null);
      if (error == Result.Abort)
      {
        // Error 
        return null;
      }

      // Check if we are about to replace an existing journal file, which could 
      // be being played by someone, and ask them to stop before doing something stupid.
      if(UseJournal && RecordJournalPathHandler.JournalFileExists(SimulationController.ActiveSimulationOrNull))
      {
        // The overwrite prompt appears only when journaling is on and a journal file already
        // exists; any answer other than Yes cancels the launch by returning null.
        string journalPath = RecordJournalPathHandler.getPathFromController(SimulationController.ActiveSimulationOrNull);
        DialogResult dr = CustomMessageBox.ShowDialog("Overwrite Current Journal File", "Do you want to proceed and overwrite existing journal file? " + System.Environment.NewLine + journalPath,
                  new CustomMessageBox.ButtonInfo(new System.Collections.Generic.List<UpdaterUtils.Button>()
                  { new UpdaterUtils.Button() { buttonName = ButtonType.Ignore.ToString(), text = "" } }));
        if (dr != DialogResult.Yes)
        { // Do not go on with journal:
          return null;
        }
      }

      // Update the agxDynamicsObjects before launch, just incase something has been updated lately.
      DynamicsObjects agxDynamicsObject = StructureUtils.LoadDynamicsObjects(controller.Document);
      // The freshly loaded dynamics objects are pushed to the controller after the lock check, so
      // the saved scene reflects the latest edits.
      SpaceClaimUtils.CheckAndJumpBackIfLocked(controller.Document);
      controller.SceneChanged(agxDynamicsObject, true, false);
      string path = SimulationController.ActiveSimulationOrNull.Document.Path;
      AgxExternalProcessInfo info = AgxExternalProcessInfo.Create();
      string initialDir;
      // For a saved document the run starts in its folder; an empty path uses the parent of the
      // temp journal path.
      if(path!="")
      {
        initialDir = Path.GetDirectoryName(path);
      }
      else
      {
        initialDir = SelsaToPlugin.TempJournalPath + Path.DirectorySeparatorChar + ".."; // Use same dir for agx and journal.
      }
      info.SimulationTitle = controller.Document.Path;
      if(!string.IsNullOrEmpty(SimulationTag))
      {
        info.SimulationTitle = info.SimulationTitle + " : " + SimulationTag;
      }
      // The agx file gets a generated temporary name and is registered as a temporary file with
      // TempFileManager.
      info.AgxFilePath = TempFileManager.GenerateTempFileName("agx");
      TempFileManager.AddTemporaryFile(info.AgxFilePath);
      info.InitialDirectory = initialDir;
      // Write agx file (if raid on existing, which should never happen from spaceclaim, its overwritten)
      if (SimulationController.ActiveSimulationOrNull != null)
      {
        // Ends the in-process simulation before the scene is written to the temp agx path.
        SimulationController.ActiveSimulationOrNull.SimulationData.EndSimulation();
        // Always use space claim wrapper data.
        SaveAgXFile.Save(info.AgxFilePath, null);
      }

      if (UseJournal)
      {
        info.State = AgxJournalState.JOURNALRECORD;
        // With granular activated, a custom journal configuration is written to the document's
        // default configuration path and used if writing succeeds; otherwise, and without
        // granular, the default relative configuration is used.
        if(SimulationController.IsCurrentGranularActivated())
        { // If we use a special configuration for this simulation create a config and file path to it in the export path.
          if(JournalConfigurationUtils.CreateFileFromJournalConfiguration(JournalConfigurationUtils.GetDefaultJournalConfigurationFilePath(controller.Document), JournalConfigurationUtils.GetConfigurationFromController(controller)))
          { // Config file sucessfully written:
            info.JournalConfigurationFile = JournalConfigurationUtils.GetDefaultJournalConfigurationFilePath(controller.Document);
          }
          else
          {
            Logger.WarnUser(controller.Document, "Could not create custom config for the simulation, using default file instead.");
            info.JournalConfigurationFile = m_defaultJournalConfigFile;
          }
        }
        else
        {
          info.JournalConfigurationFile = m_defaultJournalConfigFile;
        }
        info.JournalPath = RecordJournalPathHandler.getPathFromController(SimulationController.ActiveSimulationOrNull);
        info.JournalFormat = AgxJournalFormat.CUSTOM;
      }

      // Triangle rendering is taken from the first particle system only, and is left untouched
      // when there is none.
      if (agxDynamicsObject.ParticleSystems.Count > 0 && agxDynamicsObject.ParticleSystems[0] != null)
      {
        info.UseParticleTriangleRendering = agxDynamicsObject.ParticleSystems[0].UseParticleTriangleRendering;
      }

      // A run without the display window (agx only, set below) does not pause.
      if (!UseDisplayWindow)
      {
        info.SimulationPauseAt = -1.0;
      }
      else
      {
        info.SimulationPauseAt = SimulationPauseAt;
      }
      info.NumberOfThreads = NumberOfThreads;
      // UseAgxOnly is the inverse of UseDisplayWindow, matching the pause rule above.
      info.UseAgxOnly = !UseDisplayWindow;
      info.DisplayGraphics = DisplayGraphics;
      // Solver, timing and GPU settings come from the document's simulation wrapper, not from the
      // static fields; UseGpuAcceleration here equals what the static getter returns with an
      // active simulation.
      info.UseParallelPGS = agxDynamicsObject.SimWrapper.UseParallelPGS;
      info.NumberOfIterations = agxDynamicsObject.SimWrapper.NumberOfIterations;
      info.Duration = agxDynamicsObject.SimWrapper.Duration;
      info.JournalFrequency = agxDynamicsObject.SimWrapper.JournalFrequency;
      info.JournalRecordStartAtTime = JournalRecordStartAtTime;
      info.SimulationFrequency = agxDynamicsObject.SimWrapper.Frequency;
      info.Use32BitFloatSolver = agxDynamicsObject.SimWrapper.UseFloatSolver;
      info.UseGranularWarmStarting = agxDynamicsObject.SimWrapper.UseGranularWarmStarting;
      info.UseGpuAcceleration = agxDynamicsObject.SimWrapper.UseGpuAcceleration;
      info.GpuAccelerationDeviceIndex = agxDynamicsObject.SimWrapper.GpuAccelerationDeviceIndex;
      if (StructureUtils.HasRigidBodyEmitter(controller.Document))
      {
        // Use incremental mangled names if we have emitters.
        info.UseIncrementalJournalStructure = true;
      }
      // Rolling resistance picks the contact mode, and twisting counts only when rolling is on.
      // For example, rolling on with twisting off gives FRICTION_ROLLING, and rolling off gives
      // FRICTION whatever the twisting setting.
      if (agxDynamicsObject.SimWrapper.UseRollingResistance)
      {
        if (agxDynamicsObject.SimWrapper.UseTwistingResistance)
        {
          info.GranularContactSetting = IAgxProcessInfo.GranularContactMode.FRICTION_ROLLING_TWISTING;
        }
        else
        {
          info.GranularContactSetting = IAgxProcessInfo.GranularContactMode.FRICTION_ROLLING;
        }
      }
      else
      {
        info.GranularContactSetting = IAgxProcessInfo.GranularContactMode.FRICTION;
      }
      // Add Python scripts
      info.AddPythonScriptsToProcessInfo(agxDynamicsObject, false);

      // Generate Plots
      if (hasPlotCurves(agxDynamicsObject))
      {
        // A plot XML is written only when some curve needs live data; if the export fails,
        // XmlPlotFile is null and the launch proceeds without plots.
        var filename = PlotXMLExporter.GenerateDefaultPlotConfigurationFilename(agxDynamicsObject.Document);
        bool success = PlotXMLExporter.ExportPlotDataToXML(filename, agxDynamicsObject, SimulationController.ActiveSimulationOrNull.SimulationData);
        info.XmlPlotFile = success ? filename : null;
      }
      else
      {
        info.XmlPlotFile = null;
      }

      return info;
    }
    public static void ExecuteExternalSimulation()
    {
      AgxExternalProcessInfo info = BuildExternalProcessInfo();
      if (info == null)
      {
        return;
      }
      // The finally block resets the flag even if launching throws, so it cannot stay true after a
      // failed launch.
      try
      {
        IsCurrentlyExportingExternalSimulation = true;
        AgxViewerUtils.TryToLaunchAgxProcess(info);
      }
      finally
      {
        IsCurrentlyExportingExternalSimulation = false;
      }
    }
    /// <summary>
    /// Little hack to enable update of button state until we figure out better way of doing it.
    /// </summary>
    /// <param name="command"></param>
    public void ExternalUpdate(Command command)
    { // Hack in order to be able to enable and update from other classes.
      // Gives other classes a public entry to the protected update, so they can refresh this
      // command's enabled state and image.
      OnUpdate(command);
    }
  } // LaunchExternalSimulationCapsule
} // namespace
