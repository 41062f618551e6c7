/*
 * Builds a plain-text report of the active simulation's plot setup and shows it in a message box.
 * OnUpdate enables the command only while a simulation is active, and OnExecute reads that
 * simulation's document directly. The report walks every figure, then each figure's curves, then
 * each curve's X and Y axes. It writes one line per figure, curve and axis.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;
using SelsaTo.Wrappers.V1;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
    public class PrintPlotSetupCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.PrintPlotSetup";
        public PrintPlotSetupCapsule()
            : base(CommandName, () => "Print Plot Setup", SelsaTo.Properties.Resources.PlotImage, () => "")
        {
        }

        protected override void OnUpdate(Command command)
        {
            // The command's enabled state follows only whether a simulation is currently active.
            SimulationController simulation = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = simulation != null;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The plot and its figures come from the dynamics objects stored in the active
            // simulation's document.
            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
            // The report is built by repeated concatenation, so lines appear in figure order and,
            // within each figure, in curve order.
            string setupString = "";
            foreach (IPlotFigure figure in dynamicsObjects.Plot.Figures)
            {
                setupString += "Figure: " + figure.Name + "\n";
                foreach (IPlotCurve curve in figure.Curves)
                {
                    // For example, a curve named c1 that uses stored data at index 2 gives "Curve:
                    // c1 Stored: True Index: 2".
                    setupString += "Curve: " + curve.Name + " Stored: " + curve.UseStoredData + " Index: " + curve.Index + "\n";
                    // A missing axis prints "none" in place of its call string, ID and observers.
                    // A present axis with no relative or frame observer prints "none" for just
                    // that field.
                    if (curve.XAxis != null)
                    {
                        setupString += "X-axis: " + curve.XAxis.CallString;
                        setupString += " ID: " + curve.XAxis.Index;
                        setupString += " Relative: " + (curve.XAxis.RelativeObserver != null ? curve.XAxis.RelativeObserver.Name : "none");
                        setupString += " Frame: " + (curve.XAxis.FrameObserver != null ? curve.XAxis.FrameObserver.Name : "none") + "\n";
                    }
                    else
                    {
                        setupString += "X-axis: none\n";
                    }
                    if (curve.YAxis != null)
                    {
                        setupString += "Y-axis: " + curve.YAxis.CallString;
                        setupString += " ID: " + curve.YAxis.Index;
                        setupString += " Relative: " + (curve.YAxis.RelativeObserver != null ? curve.YAxis.RelativeObserver.Name : "none");
                        setupString += " Frame: " + (curve.YAxis.FrameObserver != null ? curve.YAxis.FrameObserver.Name : "none") + "\n";
                    }
                    else
                    {
                        setupString += "Y-axis: none\n";
                    }
                }
            }
            // If the plot has no figures, the message box is shown empty.
            MessageBox.Show(setupString);
        }
    }
}
