/*
 * Registers a SpaceClaim command that installs a new ConstraintTool in the active window. The
 * command is enabled only when a window is open and the current simulation is activated, and shows
 * as checked while that tool is active.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using static SelsaTo.Extensibility.ModificationManager;

namespace SelsaTo
{
	public class ConstraintToolCapsule : TranslationCommandCapsule
  {
		public const string CommandName = "SelsaTo.ConstraintTool";


		public ConstraintToolCapsule() : base(ConstraintToolCapsule.CommandName, () => SelsaTo.Properties.Resources.ConstraintToolText, () => SelsaTo.Properties.Resources.ConstraintToolHint)
		{
		}

		protected override void OnInitialize(Command command)
		{
			base.OnInitialize(command);

			// Seeds both combo-box capsules' static selections with the tool's defaults once, when
			// the command initializes.
			ConstraintTypeComboBoxCapsule.SelectedType = ConstraintTool.GetDefaultConstraintType();
			ConstraintSolverTypeComboBoxCapsule.SelectedSolverType = ConstraintTool.GetDefaultConstraintSolverType();
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);

			Window window = Window.ActiveWindow;
			command.IsEnabled = window != null && SimulationController.IsCurrentActivated();
			// The check state is based on the tool's type, so any ConstraintTool instance counts.
			command.IsChecked = window != null && window.ActiveTool is ConstraintTool;
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			Window.ActiveWindow.SetTool(new ConstraintTool());
		}
	}
}
