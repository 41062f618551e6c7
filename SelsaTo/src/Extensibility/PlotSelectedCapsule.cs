/*
 * Toggle command that marks the current selection for plotting in the active simulation. It is
 * enabled only when the controller says plotting is possible. Its checked state mirrors whether
 * the selection is already plotted.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;



namespace SelsaTo.Extensibility
{
	class PlotSelectedCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.PlotSelected";

		public PlotSelectedCapsule()
			: base(CommandName, () => { return Properties.Resources.PlotSelectedText; }, () => { return Properties.Resources.PlotSelectedHint; })
		{ }

		protected override void OnExecute(Command command,
			ExecutionContext context, System.Drawing.Rectangle buttonRect)
		{
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (simulationController != null)
			{
				// Checked again at click time, because the selection can change after the last
				// update.
				if (simulationController.CanSetPlotSelected())
					simulationController.SetPlotSelected();
			}
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
			if (simulationController != null)
			{
				Command.IsEnabled = simulationController.CanSetPlotSelected();
				// The checked state is refreshed only while enabled. When it is disabled but a
				// simulation is active, the previous checked value stays.
				if (Command.IsEnabled)
					Command.IsChecked = simulationController.IsPlotSelected();
			}
			else
			{
				Command.IsEnabled = false;
				Command.IsChecked = false;
			}
		}
	}
}
