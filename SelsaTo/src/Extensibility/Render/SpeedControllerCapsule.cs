using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility.Render
{
    /// <summary> Class which handles the setting for playback speed. </summary>
    public class SpeedControllerCapsule : TranslationCommandCapsule
    {
        /// <summary> The name of the command. </summary>
        public const string CommandName = "SelsaTo.Render.SpeedController";

        /// <summary> Initializes a capsule with the specified properties, including a text, params, an instance of <see cref="Image"/> and <see cref="HintText"/>. </summary>
        public SpeedControllerCapsule() : base(CommandName, null, () => Properties.Resources.RenderSpeedFactorText, "Ribbon Render", "Changing playback speed")
        {
        }

        /// <summary> Command initializer, which defines the text change event handler.</summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.TextChanged += Command_TextChanged;
        }

        /// <summary> Determines the behavior when the capsule is updated, whether it should be enabled, visible, checked, have a tooltip etc. </summary>
        /// <param name="command"> The command of the capsule. </param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SetText(command);
        }

        /// <summary> Command text change event handler, which defines logic for when the text written for the command is changed. </summary>
        /// <param name="sender"> The affected command. </param>
        /// <param name="e"> Text arguments. </param>
        private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            Window w = Window.ActiveWindow;
            if (w != null)
            {
                // The unit is built from the active document's units, so parsing follows the
                // user's settings.
                PercentMeasurementUnit unit = new PercentMeasurementUnit(w.Document.Units);
                double value;
                // Values outside Interval.SpeedFactorInterval fail to parse and leave the factor
                // unchanged.
                if (UnitHelper.TryParse(Command.Text, unit, out value, Interval.SpeedFactorInterval))
                {
                    RenderOptions.RealtimeFactor = value;
                }

                // The text is rewritten after every edit, so rejected input is replaced by the
                // current factor.
                SetText(Command);
            }
        }

        /// <summary> Sets the text of a specified <see cref="Command"/> command, with a numeric value representing the factor by which the playback speed is altered. Make sure to translate the text, i.e. according to the distance unit set by the user. </summary>
        /// <param name="command"> The command whose text is changed. </param>
        private void SetText(Command command)
        {
            // With no active window the text is left as it was.
            Window w = Window.ActiveWindow;
            if (w != null)
            {
                PercentMeasurementUnit unit = new PercentMeasurementUnit(w.Document.Units);
                command.Text = unit.Format(RenderOptions.RealtimeFactor);
            }
        }
    }
}
