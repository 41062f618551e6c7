/*
 * Ribbon command that starts TemplateTool through SpaceClaimUtils.SetDynamicsTool, passing the
 * command's text. It is enabled only with an active window and an activated general and granular
 * simulation, and it shows as checked while TemplateTool is active. Text and hint are passed as
 * delegates rather than fixed strings.
 */
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Modeler;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
	[CapsuleInfo(
		Name = nameof(Properties.Resources.TemplateToolText),
		Hint = nameof(Properties.Resources.TemplateToolHint),
		ResourceName = "SelsaTo.Properties.Resources",
		ImageResourceName = "SelsaTo.Properties.Resources",
		ImageResourceID = nameof(SelsaTo.Properties.Resources.ShapeLibrary32x32)
	)]
	internal class TemplateToolCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.Granular.TemplateTool";
		
		public TemplateToolCapsule() : base(CommandName, () => SelsaTo.Properties.Resources.TemplateToolText, SelsaTo.Properties.Resources.ShapeLibrary32x32, () => SelsaTo.Properties.Resources.TemplateToolHint)
		{
		}
        
		protected override void OnInitialize(Command command)
		{
			base.OnInitialize(command);
		}

		protected override void OnUpdate(Command command)
		{
			base.OnUpdate(command);
			var window = Window.ActiveWindow;
			// Unlike SurfaceModifierToolCapsule, this needs granular activation but does not check
			// a license.
			command.IsEnabled = window != null && SimulationController.IsCurrentActivated() && SimulationController.IsCurrentGranularActivated();
			command.IsChecked = window != null && window.ActiveTool is TemplateTool;
		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			// The window and simulation conditions are not repeated here.
			SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new TemplateTool(), command.Text);
		}
	}
}
