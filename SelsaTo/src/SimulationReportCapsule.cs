/*
 * Provides a toolbar command that toggles a non-modal simulation report window. One report form is
 * created hidden in the constructor and reused. OnExecute shows or hides it on the Windows Forms
 * thread through AddIn.ExecuteWindowsFormsCode, and the command's checked state mirrors whether it
 * is shown. OnUpdate enables the command only while a simulation is running, switches to an error
 * icon when rigid conditions report errors, and refreshes or clears the report text. A FormClosing
 * handler unchecks the command when the user closes the window.
 */
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo
{
    /// <summary>
    /// Capsule for showing a report during a Layer 1 simulation
    /// </summary>
    class SimulationReportCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.SimulationReport";

        /// <summary>
        /// Single report form reused across every show and hide, not recreated per toggle.
        /// </summary>
        private SimulationReport m_simulationReport;

        public SimulationReportCapsule()
        : base(
              commandName: CommandName,
              label: () => Resources.SimulationReportText,
              image: Resources.SimulationReport,
              hint: () => Resources.SimulationReportCapsuleHint,
              "SimulationReport")
        {
            m_simulationReport = new SimulationReport();
            // Starts hidden so that it matches the initially unchecked command state.
            m_simulationReport.Hide();
        }

        /// <summary>
        /// Updates measurement text if the form is visible, do nothing if not visible
        /// </summary>
        public void UpdateReport()
        {
            // Refreshes text only when the command is visible and the form is shown.
            if (Command.IsVisible && m_simulationReport.Visible)
            {
                    m_simulationReport.UpdateText();
            }
        }

        /// <summary>
        /// Uses the same guard as UpdateReport, so a hidden form is left untouched.
        /// </summary>
        public void ClearReport()
        {
            if (Command.IsVisible && m_simulationReport.Visible)
            {
                m_simulationReport.ClearReport();
            }
        }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnExecute(SpaceClaim.Api.V251.Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // Unchecked means the form is hidden, so this branch shows it and the other hides it.
            if (!Command.IsChecked)
            {
                AddIn.ExecuteWindowsFormsCode(new System.Threading.ThreadStart(() =>
                {
                    // Lets a user-initiated close reset the checked state.
                    m_simulationReport.FormClosing += m_simulationReport_FormClosing;
                    UpdateReport();
                    IWin32Window mainWindow = SpaceClaim.Api.V251.Application.MainWindow;
                    // Owned by the SpaceClaim main window and shown non-modally.
                    m_simulationReport.Show(mainWindow);
                    Command.IsChecked = true;
                }));
            }
            else
            {
                AddIn.ExecuteWindowsFormsCode(new System.Threading.ThreadStart(() =>
                {
                    m_simulationReport.Hide();
                }));
                Command.IsChecked = false;
            }
        }

        private void m_simulationReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Keeps the toggle in step when the window is closed from its own title bar rather
            // than through the command.
            Command.IsChecked = false;
            m_simulationReport.FormClosing -= m_simulationReport_FormClosing;
        }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);
            Command.IsVisible = true;

            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController == null)
            {
                // The hint tells apart no simulation at all from a simulation that exists but is
                // not currently simulating.
                command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Resources.NoActiveJournalDisabledHint;
            }

            // For example, a controller whose IsSimulating is false disables the command and shows
            // the journal hint.
            command.IsEnabled = simulationController != null &&
                simulationController.IsSimulating;

            if (!command.IsEnabled)
            {
                command.Image = Resources.SimulationReport;
            }
            else if (StructureUtils.LoadDynamicsObjects(simulationController.Document).SimWrapper.UseRigidConditions)
            {
                // The error icon appears only when rigid conditions are on and RigidErrors is
                // non-null with at least one entry; a count of 0 keeps the normal icon.
                command.Image = command.IsEnabled &&
                    simulationController.RigidErrors != null &&
                    simulationController.RigidErrors.Count > 0 ?
                        Resources.SimulationReportError :
                        Resources.SimulationReport;
            } else {
                command.Image =  Resources.SimulationReport;
            }

            // On every update pass, a shown report is refreshed while enabled; otherwise
            // ClearReport empties it, which matters only if the form is still visible.
            if (Command.IsEnabled &&
                m_simulationReport.Visible)
            {
                UpdateReport();
            }
            else
            {
                ClearReport();
            }
        }
    }
}
