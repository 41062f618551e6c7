/*
 * Provides the options page for simulation settings, backed by a SimulationOptionsControl. Loading
 * refreshes the control's inputs and forces the simulation view capsule to update. Saving parses
 * the control, then writes its values to application-wide settings. Where the active document is
 * unlocked and has a simulation, some values also go to that simulation. Mesh settings go either
 * to the application or to that simulation, depending on the control's application-wide choice.
 */
using System.Windows.Forms;

using SpaceClaim.Api.V251;

using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    public class SimulationOptionsPage : OptionsPage
    {
        public SimulationOptionsPage()
        {
        }

        public override Control CreateControl()
        {
            return new SimulationOptionsControl();
        }

        public override void OnSave(Control control)
        {
            base.OnSave(control);
            if (control is SimulationOptionsControl simControl) {
                // Runs before any of the control's values are read below, so the reads see the
                // parsed input.
                simControl.ParseAndUpdateAllOptions();

                TessellationSettings settings = simControl.TessellationSettings;
                // When mesh settings are application-wide they are copied into ApplicationValues
                // here; otherwise a clone is assigned to the document's simulation further down.
                if (simControl.ApplicationWideMeshSettings)
                {
                    ApplicationValues.UseGraphicsTessellation = settings.UseGraphicsTessellation;
                    ApplicationValues.MeshSurfaceDeviation = settings.SurfaceDeviation;
                    ApplicationValues.MeshAngleDeviation = settings.AngleDeviation;
                    ApplicationValues.MeshMaxAspectRatio = settings.MaxAspectRatio;
                    ApplicationValues.MeshMaxEdgeLength = settings.MaxEdgeLength;
                    ApplicationValues.MaxNumberOfVertices = settings.MaxVertices;
                    ApplicationValues.MaxNumberOfFaces = settings.MaxFaces;
                }

                Window activeWindow = Window.ActiveWindow;
                if (activeWindow != (Window)null && activeWindow.Document != (Document)null)
                {
                    SimulationWrapper sim = StructureUtils.LoadDynamicsObjects(activeWindow.Document).SimWrapper;
                    // Nothing is written to a locked document or to one without a simulation; the
                    // application values below are saved either way.
                    if (sim != null && !activeWindow.Document.IsLocked)
                    {
                        if (!simControl.ApplicationWideMeshSettings)
                        {
                            sim.TessellationSettings = settings.Clone();
                        }
                        // The journal frequency is assigned only when it differs from the
                        // simulation's current value.
                        if (sim.JournalFrequency != simControl.CurrentJournalFrequency)
                        {
                            sim.JournalFrequency = simControl.CurrentJournalFrequency;
                        }
                    }
                }

                ApplicationValues.DefaultFrequency = simControl.DefaultFrequency;
                ApplicationValues.DefaultDuration = simControl.DefaultDuration;
                ApplicationValues.WorkingDirectory = simControl.WorkingDirectory;
                ApplicationValues.NumberOfThreads = simControl.NumberOfThreads;

                ApplicationValues.JournalFrequency = simControl.DefaultJournalFrequency;

                // The old Python settings are captured before they are overwritten, so the check
                // below can compare old and new.
                bool useDefaultPythonEnvironment = ApplicationValues.UseDefaultPythonEnvironment;
                string customPythonEnvironment = ApplicationValues.CustomPythonEnvironment;
                string customScriptsPath = ApplicationValues.PythonCustomScriptsPaths;
                ApplicationValues.UseDefaultPythonEnvironment = simControl.UseDefaultPythonEnvironment;
                ApplicationValues.CustomPythonEnvironment = simControl.CustomPythonEnvironment;
                ApplicationValues.PythonCustomScriptsPaths = simControl.PythonCustomScriptsPaths;
                // A changed custom environment only counts while the default environment is off.
                // For example, editing the custom path while the default is in use shows no
                // restart message, but changing the scripts paths always does.
                if (useDefaultPythonEnvironment != ApplicationValues.UseDefaultPythonEnvironment ||
                    customScriptsPath != ApplicationValues.PythonCustomScriptsPaths ||
                    (!ApplicationValues.UseDefaultPythonEnvironment && customPythonEnvironment != ApplicationValues.CustomPythonEnvironment))
                {
                    MessageBox.Show(Properties.Resources.RestartRequiredPythonEnviromentMessage, Properties.Resources.RestartRequiredCaption, MessageBoxButtons.OK);
                }

                ApplicationValues.AgxExportSettings = simControl.AgxExportSettings;
            }
        }

        public override void OnLoad(Control control)
        {
            base.OnLoad(control);
            if (control is SimulationOptionsControl simControl)
            {
                // Fills the control's inputs from stored values before the page is shown.
                simControl.UpdateInputs();
            }

            // Runs whether or not the control is a SimulationOptionsControl.
            ModificationManager.SimulationViewCapsule.ForceUpdate();
        }

        /// <summary>
        /// The page's command is the one held by the simulation options page capsule.
        /// </summary>
        public override SpaceClaim.Api.V251.Command Command { get { return ModificationManager.SimulationOptionsPageCapsule.Command; } }
    }
}
