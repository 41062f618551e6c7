/*
 * Selects the components that StructureUtils.SelectDependentComponents finds from the document's
 * main part, then runs the LocateInTree command. The command is always visible and is enabled
 * whenever a window is active, whatever the simulation or selection state.
 */
using System.Drawing;
using Property=SelsaTo.Properties.Resources;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Collections.Generic;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
	class SelectDependentComponentsCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.SelectDependentComponents";

		public SelectDependentComponentsCapsule() : base(
			commandName: CommandName,
			label: () => Property.SelectDependentComponentsText,
			image: Property.SelectDependentComponentsImage,
			hint: () => Property.SelectDependentComponentsHint
		)
		{ }

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			command.IsEnabled = Window.ActiveWindow != null;
			command.IsVisible = true;
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			SpaceClaim.Api.V251.Window window = Window.ActiveWindow;
			if (window != null)
			{
				// Each run starts with a new empty HashSet, and the new selection is set before
				// LocateInTree is executed.
				window.ActiveContext.Selection = StructureUtils.SelectDependentComponents(window.Document.MainPart, new HashSet<Component>());
				Command.Execute("LocateInTree");
			}
		}
	}
}
