/*
 * Command that starts an in-place rename of the current selection in the structure view. It is
 * shown only when a single item is selected and that item is a rigid body, constraint, body group,
 * Python script, observer, sensor or emitter. It is enabled only when the active window's document
 * is neither removed nor locked.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;



namespace SelsaTo.Extensibility
{
	class RenameCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.Rename";

		public RenameCapsule()
			: base(CommandName, () => Properties.Resources.RenameText, () => Properties.Resources.RenameHint)
		{ }

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			Window window = Window.ActiveWindow;
			if (window != null)
			{
				DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
				command.IsEnabled = !window.Document.IsRemoved && !window.Document.IsLocked;
				// Besides a single overall selection, one of these kinds must have exactly one
				// entry. For example, a lone rigid body shows the command, while a lone item of
				// another kind hides it.
				command.IsVisible = selection.HasSingleSelection && (selection.RigidBodies.Count == 1 || selection.Constraints.Count == 1 || selection.BodyGroups.Count == 1 || selection.PythonScripts.Count == 1 || selection.Observers.Count == 1 || selection.Sensors.Count == 1 || selection.Emitters.Count == 1);
				// Execution runs outside a document write block.
				command.IsWriteBlock = false;
			}
			else
			{
				// With no active window there is nothing to rename, so the command is both
				// disabled and hidden.
				command.IsEnabled = false;
				command.IsVisible = false;
			}
		}

		protected override void OnExecute(Command command,
			ExecutionContext context, System.Drawing.Rectangle buttonRect)
		{
			StructureViewWrapper.GetStructureView().RenameSelection();
		}
	}
}
