/*
 * Exercises the handler factories of OptionUtils against the shared option box instances. Each
 * test initializes a box and attaches a handler built from a getter and a setter over a local
 * variable. It then edits the command's text or executes the command and checks the local. The
 * handler is the only link between the box and the value, so the local shows exactly what reaches
 * the tool.
 */
using SelsaTo.Extensibility;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The tool option boxes pass what the user types to the tool's values: text is parsed in the
    /// box's unit and checked against its interval, a range keeps its minimum at or below its
    /// maximum, and a check box toggles its value.
    /// </summary>
    [Collection("WinForms")]
    public class OptionUtilsTests
    {
        [Fact]
        public void TypedNumberInTheIntervalIsPassedToTheProperty()
        {
            double position = 0;
            var box = OptionUtils.DynamicsControl<ConstraintLinearLockPositionTextBox>.Instance;
            box.Initialize();
            box.Command.TextChanged += OptionUtils.GetDoubleTextChangedEventHandler<ConstraintLinearLockPositionTextBox>(() => position, value => position = value);

            box.Command.EditText("0.25");

            Assert.Equal(0.25, position);
        }

        [Fact]
        public void TextOutsideTheIntervalIsRejectedAndTheBoxShowsTheValueAgain()
        {
            double damping = 2;
            int sets = 0;
            var box = OptionUtils.DynamicsControl<ConstraintLinearLockDampingTextBox>.Instance;
            box.Initialize();
            box.Command.TextChanged += OptionUtils.GetDoubleTextChangedEventHandler<ConstraintLinearLockDampingTextBox>(() => damping, value => { damping = value; sets++; });

            // -1 lies outside the damping interval and "no number" does not parse, so the setter
            // stays uncalled for both.
            box.Command.EditText("-1");
            box.Command.EditText("no number");

            Assert.Equal(0, sets);
            // The box is written again from the getter, so it shows 2 rather than the rejected
            // text.
            Assert.Equal("2", box.Command.Text);
        }

        [Fact]
        public void RangeMinimumAboveTheMaximumIsRejected()
        {
            double min = 0;
            double max = 1;
            var minBox = OptionUtils.DynamicsControl<ConstraintAngularRangeMinRangeTextBox>.Instance;
            minBox.Initialize();
            minBox.Command.TextChanged += OptionUtils.GetDoubleRangeTextChangedEventHandler<ConstraintAngularRangeMinRangeTextBox, ConstraintAngularRangeMaxRangeTextBox>(
                () => min, () => max, value => min = value, value => max = value, true);

            // 2 is above the current maximum of 1, so the minimum stays 0; 0.5 lies within 0..1
            // and is taken.
            minBox.Command.EditText("2");
            Assert.Equal(0, min);

            minBox.Command.EditText("0.5");
            Assert.Equal(0.5, min);
        }

        [Fact]
        public void CheckBoxExecutionTogglesTheValue()
        {
            bool enabled = true;
            var checkBox = OptionUtils.DynamicsControl<ConstraintEnableCheckBox>.Instance;
            checkBox.Initialize();
            checkBox.Command.Executing += OptionUtils.GetBoolExecutingEventHandler(checkBox.Command, value => enabled = value);

            // Starting from true, one toggle makes both the local and IsChecked false.
            checkBox.Command.Execute();

            Assert.False(enabled);
            Assert.False(checkBox.Command.IsChecked);
        }
    }
}
