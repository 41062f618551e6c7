/*
 * Defines the three singleton option controls of the conveyor belt tool, each bound to its command
 * name. The speed text box defaults to ConveyorBeltWrapper.DEFAULT_SPEED, shows linear speed and
 * is limited to the conveyor belt velocity interval. The enable and direction checkboxes start
 * checked and unchecked, matching the tool's static defaults.
 */
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility
{
	public class SpeedTextBox : OptionUtils.DynamicsTextBox<SpeedTextBox>
	{
		private const string commandName = "SelsaTo.ConveyorBeltTool.Options.Speed";

		public SpeedTextBox()
			: base("SelsaTo.ConveyorBeltTool.Options.Speed", ConveyorBeltWrapper.DEFAULT_SPEED)
		{
		}

		/// <summary>
		/// The units argument is ignored, and the value is always presented as a linear speed.
		/// </summary>
		public override INumericPresentation NumericPresentation(Units units)
		{
			return UnitHelper.LinearSpeed;
		}

		protected override Interval GetInterval()
		{
			return Interval.ConveyorBeltVelocityInterval;
		}
	}

	public class EnableCheckBox : OptionUtils.DynamicsControl<EnableCheckBox>
	{
		private const string commandName = "SelsaTo.ConveyorBeltTool.Options.Enable";

		public EnableCheckBox()
			: base("SelsaTo.ConveyorBeltTool.Options.Enable", () => SelsaTo.Properties.Resources.ConveyorBeltEnabled, () => string.Format(SelsaTo.Properties.Resources.ConveyorBeltEnabled))
		{
		}

		/// <summary>
		/// Starts checked, matching the tool's default of an enabled belt.
		/// </summary>
		protected override void OnInitialized(Command command)
		{
			command.IsChecked = true;
		}
	}

	public class DirectionInvertedCheckBox : OptionUtils.DynamicsControl<DirectionInvertedCheckBox>
	{
		private const string commandName = "SelsaTo.ConveyorBeltTool.Options.DirectionInverted";

		public DirectionInvertedCheckBox()
			: base("SelsaTo.ConveyorBeltTool.Options.DirectionInverted", () => SelsaTo.Properties.Resources.ConveyorBeltDirectionInverted, () => string.Format(SelsaTo.Properties.Resources.ConveyorBeltDirectionInverted))
		{
		}

		/// <summary>
		/// Starts unchecked, matching the tool's default of a non-inverted direction.
		/// </summary>
		protected override void OnInitialized(Command command)
		{
			command.IsChecked = false;
		}
	}
}
