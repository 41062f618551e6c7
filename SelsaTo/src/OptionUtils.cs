using System;

using SpaceClaim.Api.V251;

using SelsaTo.Properties;
using SelsaTo.Utils.Physics;

namespace SelsaTo
{
    /// <summary>
    /// Controls of the tool option panels (check boxes and numeric text boxes) and the handlers
    /// that connect them to the values a tool keeps. Every control type has one instance, shared by
    /// all tools that show it; a tool attaches its handlers while it is enabled.
    /// </summary>
    public static class OptionUtils
    {
        /// <summary>
        /// A numeric option text box, seen without its concrete type.
        /// </summary>
        public interface IDynamicsTextBox
        {
            /// <summary>
            /// The command whose text the box shows.
            /// </summary>
            Command Command { get; }

            /// <summary>
            /// Shows the value again in the given units, reading it from the property the box is
            /// bound to.
            /// </summary>
            void UpdateText(Units units);
        }

        /// <summary>
        /// An option control with one instance per type T, created on first use. Initialize
        /// registers its command once; later calls, made by each new tool, keep the command and
        /// the state the user left it in.
        /// </summary>
        public abstract class DynamicsControl<T> : TranslationCommandCapsule where T : DynamicsControl<T>, new()
        {
            private static T s_instance;

            protected DynamicsControl(string commandName)
                : base(commandName)
            {
            }

            protected DynamicsControl(string commandName, Func<string> label, Func<string> hint)
                : base(commandName, label, hint)
            {
            }

            /// <summary>
            /// The single control of type T.
            /// </summary>
            public static T Instance
            {
                get
                {
                    if (s_instance == null)
                    {
                        s_instance = new T();
                    }
                    return s_instance;
                }
            }

            /// <summary>
            /// Registers the command the first time only.
            /// </summary>
            public new void Initialize()
            {
                if (Command == null)
                {
                    base.Initialize();
                }
            }

            protected override void OnInitialize(Command command)
            {
                base.OnInitialize(command);
                OnInitialized(command);
            }

            protected override void OnUpdate(Command command)
            {
                base.OnUpdate(command);
                OnUpdating(command, EventArgs.Empty);
            }

            /// <summary>
            /// Called once when the command is created, to set its initial state, hint and text.
            /// </summary>
            protected virtual void OnInitialized(Command command)
            {
            }

            /// <summary>
            /// Called whenever the host updates the command.
            /// </summary>
            protected virtual void OnUpdating(object sender, EventArgs e)
            {
            }
        }

        /// <summary>
        /// A numeric option: the command text shows a value in the unit NumericPresentation gives,
        /// and typed text is accepted when it parses in that unit and lies in GetInterval.
        /// </summary>
        public abstract class DynamicsTextBox<T> : DynamicsControl<T>, IDynamicsTextBox where T : DynamicsTextBox<T>, new()
        {
            private double m_value;
            private Func<double> m_getProperty;

            protected DynamicsTextBox(string commandName, double initValue)
                : base(commandName)
            {
                m_value = initValue;
            }

            /// <summary>
            /// The unit values are shown and typed in; null shows plain numbers.
            /// </summary>
            public abstract INumericPresentation NumericPresentation(Units units);

            /// <summary>
            /// The values the box accepts.
            /// </summary>
            protected abstract Interval GetInterval();

            /// <summary>
            /// Shows the start value, in the units of the active window.
            /// </summary>
            protected override void OnInitialized(Command command)
            {
                base.OnInitialized(command);
                command.Text = UnitHelper.SafeFormat(Presentation(Window.ActiveWindow?.Units), m_value);
            }

            /// <summary>
            /// Shows value in the given units.
            /// </summary>
            public void SetText(double value, Units units)
            {
                m_value = value;
                if (Command != null)
                {
                    Command.Text = UnitHelper.SafeFormat(Presentation(units), value);
                }
            }

            public void UpdateText(Units units)
            {
                SetText(m_getProperty != null ? m_getProperty() : m_value, units);
            }

            /// <summary>
            /// Makes the box show the value of the given property from now on.
            /// </summary>
            internal void Bind(Func<double> getProperty)
            {
                m_getProperty = getProperty;
            }

            /// <summary>
            /// Parses text typed into the box. False when it is no number in the box's unit or lies
            /// outside its interval; the user is then told which values are allowed.
            /// </summary>
            internal bool TryParse(string text, out double value)
            {
                Units units = Window.ActiveWindow?.Units;
                INumericPresentation presentation = Presentation(units);
                if (text != null && UnitHelper.TryParse(text, presentation, out value, GetInterval()))
                {
                    return true;
                }

                value = 0;
                Document document = Window.ActiveWindow?.Document;
                Logger.WarnUser(document, Resources.IllegalValueText, GetInterval().ToString(presentation));
                return false;
            }

            /// <summary>
            /// Without units (no window open) the value is shown as a plain number.
            /// </summary>
            private INumericPresentation Presentation(Units units)
            {
                return units == null ? null : NumericPresentation(units);
            }
        }

        /// <summary>
        /// Handler for a check box command: each execution toggles the check mark and passes the
        /// new state to setProperty.
        /// </summary>
        public static EventHandler<CommandExecutingEventArgs> GetBoolExecutingEventHandler(Command command, Action<bool> setProperty)
        {
            return (object sender, CommandExecutingEventArgs e) =>
            {
                command.IsChecked = !command.IsChecked;
                setProperty(command.IsChecked);
            };
        }

        /// <summary>
        /// Binds the text box T to a property: the box shows getProperty and typed values that it
        /// accepts are passed to setProperty.
        /// </summary>
        public static EventHandler<CommandTextChangedEventArgs> GetDoubleTextChangedEventHandler<T>(Func<double> getProperty, Action<double> setProperty)
            where T : DynamicsTextBox<T>, new()
        {
            DynamicsControl<T>.Instance.Bind(getProperty);
            return (object sender, CommandTextChangedEventArgs e) => double_TextChanged<T>(() => DynamicsControl<T>.Instance, e.NewValue, getProperty, setProperty);
        }

        /// <summary>
        /// Binds a pair of text boxes to the bounds of a range: T to the minimum, U to the maximum.
        /// The handler is for the minimum box when isMin is true, else for the maximum box; a
        /// value is accepted only if it keeps the minimum at or below the maximum.
        /// </summary>
        public static EventHandler<CommandTextChangedEventArgs> GetDoubleRangeTextChangedEventHandler<T, U>(Func<double> getMinProperty, Func<double> getMaxProperty,
            Action<double> setMinProperty, Action<double> setMaxProperty, bool isMin)
            where T : DynamicsTextBox<T>, new() where U : DynamicsTextBox<U>, new()
        {
            if (isMin)
            {
                DynamicsControl<T>.Instance.Bind(getMinProperty);
                return (object sender, CommandTextChangedEventArgs e) => double_TextChanged<T>(() => DynamicsControl<T>.Instance, e.NewValue, getMinProperty,
                    (double value) => SetIfOrdered(DynamicsControl<T>.Instance, value, getMinProperty, setMinProperty, value <= getMaxProperty()));
            }

            DynamicsControl<U>.Instance.Bind(getMaxProperty);
            return (object sender, CommandTextChangedEventArgs e) => double_TextChanged<U>(() => DynamicsControl<U>.Instance, e.NewValue, getMaxProperty,
                (double value) => SetIfOrdered(DynamicsControl<U>.Instance, value, getMaxProperty, setMaxProperty, value >= getMinProperty()));
        }

        /// <summary>
        /// Handles new text in the box that getTextBox returns: a value the box accepts is passed
        /// to setProperty, other text is replaced by the value of getProperty.
        /// </summary>
        public static void double_TextChanged<T>(Func<T> getTextBox, string text, Func<double> getProperty, Action<double> setProperty)
            where T : DynamicsTextBox<T>, new()
        {
            T textBox = getTextBox();
            if (textBox.TryParse(text, out double value))
            {
                setProperty(value);
            }
            else
            {
                textBox.SetText(getProperty(), Window.ActiveWindow?.Units);
            }
        }

        private static void SetIfOrdered<T>(T textBox, double value, Func<double> getProperty, Action<double> setProperty, bool isOrdered)
            where T : DynamicsTextBox<T>, new()
        {
            if (isOrdered)
            {
                setProperty(value);
            }
            else
            {
                textBox.SetText(getProperty(), Window.ActiveWindow?.Units);
            }
        }
    }
}
