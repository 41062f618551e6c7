/*
 * Ribbon command that switches the active window to a new SurfaceModifierTool. OnUpdate and
 * UpdateEnabled apply the same enable rule: a granular license, an active window and an activated
 * simulation. The command shows as checked while that tool is active.
 */
using System.Drawing;
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo.Extensibility
{
	[CapsuleInfo(
		Name = nameof(SelsaTo.Properties.Resources.CreateSurfaceModifierText),
		Hint = nameof(SelsaTo.Properties.Resources.CreateSurfaceModifierHint),
		ResourceName = "SelsaTo.Properties.Resources",
		ImageResourceName = "SelsaTo.Properties.Resources",
		ImageResourceID = nameof(SelsaTo.Properties.Resources.SurfaceModifier32x32)
	)]
	public class SurfaceModifierToolCapsule : CommandCapsule
	{
		/// <summary>
		/// UpdateEnabled looks the command up by this name, so it must stay the same as the name
		/// given to the base constructor.
		/// </summary>
		public const string CommandName = "SelsaTo.MeshBumperToolCapsule";

		public SurfaceModifierToolCapsule() : base(CommandName, SelsaTo.Properties.Resources.CreateSurfaceModifierText, SelsaTo.Properties.Resources.SurfaceModifier32x32, SelsaTo.Properties.Resources.CreateSurfaceModifierHint)
		{
		}

		protected override void OnUpdate(Command command)
		{
			var window = Window.ActiveWindow;
			command.IsEnabled = LicenseControl.IsGranularEnabled && window != null && SimulationController.IsCurrentActivated();
			command.IsChecked = window != null && window.ActiveTool is SurfaceModifierTool;

		}

		protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
		{
			var window = Window.ActiveWindow;
			// The window and simulation are checked again here, but the license is not.
			if (window != null && SimulationController.IsCurrentActivated())
			{
				window.SetTool(new SurfaceModifierTool());
			}
		}

		/// <summary>
		/// Lets other code refresh the enabled state without waiting for OnUpdate.
		/// </summary>
		public static void UpdateEnabled()
		{
			var command = Command.GetCommand(CommandName);
			var window = Window.ActiveWindow;
			command.IsEnabled = LicenseControl.IsGranularEnabled && window != null && SimulationController.IsCurrentActivated();

		}
	}
}
