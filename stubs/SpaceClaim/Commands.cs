// Stands in for the CAD host's API (SpaceClaim.Api.V251): commands registered by name with their update and execute
// events, write blocks (undo steps) and tasks, context menus and tool guides; written from the add-in's callers only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SpaceClaim.Api.V251
{
    /// <summary>
    /// How often the host refreshes a command.
    /// </summary>
    public enum UpdateFrequency
    {
        /// <summary>On every animation step as well.</summary>
        AnimationStep
    }

    /// <summary>
    /// What an execution was started with.
    /// </summary>
    public sealed class ExecutionContext
    {
        internal ExecutionContext(string data)
        {
            Data = data;
        }

        /// <summary>Data passed to the execution, or null.</summary>
        public string Data { get; }
    }

    /// <summary>
    /// Event data of a command execution.
    /// </summary>
    public sealed class CommandExecutingEventArgs : EventArgs
    {
        internal CommandExecutingEventArgs(ExecutionContext context, Rectangle buttonRect)
        {
            Context = context;
            ButtonRect = buttonRect;
        }

        /// <summary>What the execution was started with.</summary>
        public ExecutionContext Context { get; }

        /// <summary>The screen rectangle of the button that was pressed (empty when none).</summary>
        public Rectangle ButtonRect { get; }
    }

    /// <summary>
    /// Event data of a command's text being edited.
    /// </summary>
    public sealed class CommandTextChangedEventArgs : EventArgs
    {
        internal CommandTextChangedEventArgs(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>The text before.</summary>
        public string OldValue { get; }

        /// <summary>The text after.</summary>
        public string NewValue { get; }
    }

    /// <summary>
    /// The state of a command shown as a combo box.
    /// </summary>
    public sealed class ComboBoxState
    {
        private ComboBoxState(IList<string> items, int selectedIndex)
        {
            Items = items;
            SelectedIndex = selectedIndex;
        }

        /// <summary>A fixed list of items with the given one selected.</summary>
        public static ComboBoxState CreateFixed(IEnumerable<string> items, int selectedIndex = 0)
        {
            var list = items.ToList().AsReadOnly();
            if (selectedIndex < -1 || selectedIndex >= list.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(selectedIndex));
            }
            return new ComboBoxState(list, selectedIndex);
        }

        /// <summary>The items.</summary>
        public IList<string> Items { get; }

        /// <summary>The selected item's index, or -1.</summary>
        public int SelectedIndex { get; }
    }

    /// <summary>
    /// A command registered with the host by name.
    /// </summary>
    public sealed class Command
    {
        private static readonly Dictionary<string, Command> s_commands = new Dictionary<string, Command>();
        private string m_text = "";

        static Command()
        {
            // The host's own commands that the add-in runs by name.
            Create("Select").Executing += (sender, e) => Window.ActiveWindow?.SetTool(null);
            foreach (string name in new[] { "LocateInTree", "MakeIndependent", "Transform", "CreateSeparateComponents", "DesignRibbonTab" })
            {
                Create(name);
            }
        }

        private Command(string name)
        {
            Name = name;
        }

        /// <summary>Registers a new command; throws when the name is taken.</summary>
        public static Command Create(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A command needs a name.", nameof(name));
            }
            lock (s_commands)
            {
                if (s_commands.ContainsKey(name))
                {
                    throw new ArgumentException("A command named '" + name + "' already exists.", nameof(name));
                }
                var command = new Command(name) { Text = name };
                s_commands.Add(name, command);
                return command;
            }
        }

        /// <summary>The command of that name, or null.</summary>
        public static Command GetCommand(string name)
        {
            lock (s_commands)
            {
                return name != null && s_commands.TryGetValue(name, out Command command) ? command : null;
            }
        }

        /// <summary>The command with that shortcut, or null.</summary>
        public static Command GetCommand(Keys shortcut)
        {
            lock (s_commands)
            {
                return s_commands.Values.FirstOrDefault(c => c.Shortcuts != null && c.Shortcuts.Contains(shortcut));
            }
        }

        /// <summary>Executes the command of that name; throws when there is none.</summary>
        public static void Execute(string name)
        {
            Command command = GetCommand(name) ?? throw new ArgumentException("No command named '" + name + "'.", nameof(name));
            command.Execute();
        }

        /// <summary>The name it is registered under.</summary>
        public string Name { get; }

        /// <summary>The label; set by the add-in (editing by the user raises TextChanged).</summary>
        public string Text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        /// <summary>The tooltip.</summary>
        public string Hint { get; set; }

        /// <summary>The tooltip while disabled.</summary>
        public string DisabledHint { get; set; }

        /// <summary>The image.</summary>
        public Image Image { get; set; }

        /// <summary>Whether the command can run.</summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>Whether the command shows as checked.</summary>
        public bool IsChecked { get; set; }

        /// <summary>Whether the command is shown.</summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>Whether executing opens a write block (undo step) named after the command's text.</summary>
        public bool IsWriteBlock { get; set; }

        /// <summary>The keyboard shortcuts.</summary>
        public IList<Keys> Shortcuts { get; set; }

        /// <summary>The combo box state of a command shown as a combo box.</summary>
        public ComboBoxState ControlState { get; set; }

        /// <summary>How often the host refreshes the command.</summary>
        public UpdateFrequency UpdateFrequency { get; set; }

        /// <summary>Raised when the host refreshes the command's state.</summary>
        public event EventHandler Updating;

        /// <summary>Raised to run the command.</summary>
        public event EventHandler<CommandExecutingEventArgs> Executing;

        /// <summary>Raised after the command ran.</summary>
        public event EventHandler Executed;

        /// <summary>Raised when the user edits the command's text.</summary>
        public event EventHandler<CommandTextChangedEventArgs> TextChanged;

        /// <summary>Refreshes the command's state (raises Updating), as the host does before showing it.</summary>
        public void Update()
        {
            Updating?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Refreshes the command and, when it is enabled, runs it.</summary>
        public void Execute()
        {
            ExecuteWithData(null);
        }

        /// <summary>Refreshes the command and, when it is enabled, runs it with the data.</summary>
        public void ExecuteWithData(string data)
        {
            Update();
            if (!IsEnabled)
            {
                return;
            }
            var args = new CommandExecutingEventArgs(new ExecutionContext(data), Rectangle.Empty);
            if (IsWriteBlock && !WriteBlock.IsActive)
            {
                WriteBlock.ExecuteTask(Text, new Task(() => Executing?.Invoke(this, args)));
            }
            else
            {
                Executing?.Invoke(this, args);
            }
            Executed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Sets the text as the user would by editing it, raising TextChanged.</summary>
        public void EditText(string text)
        {
            string old = m_text;
            m_text = text ?? "";
            TextChanged?.Invoke(this, new CommandTextChangedEventArgs(old, m_text));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "Command " + Name;
        }
    }

    /// <summary>
    /// Deferred work, run inside a write block.
    /// </summary>
    public delegate void Task();

    /// <summary>
    /// Write blocks: changes to documents grouped into named undo steps.
    /// </summary>
    public static class WriteBlock
    {
        [ThreadStatic]
        private static int s_depth;

        /// <summary>True while a write block runs.</summary>
        public static bool IsActive => s_depth > 0;

        /// <summary>Runs the task in a new undo step with the given text (inside a running block: as part of it).</summary>
        public static void ExecuteTask(string text, Task task)
        {
            Run(new Action(task), text);
        }

        /// <summary>Runs the task as part of the latest undo step.</summary>
        public static void AppendTask(Task task)
        {
            Run(new Action(task), null);
        }

        private static void Run(Action action, string undoText)
        {
            if (IsActive)
            {
                action();
                return;
            }
            s_depth++;
            try
            {
                action();
            }
            finally
            {
                s_depth--;
            }
            if (undoText != null)
            {
                Application.AddUndoStep(undoText);
            }
            Application.OnSessionChanged(undoText ?? Application.UndoSteps.FirstOrDefault() ?? "");
        }
    }

    /// <summary>
    /// The host's context menus.
    /// </summary>
    public enum ContextMenuId
    {
        /// <summary>The menu of the structure tree.</summary>
        CasStructure,
        /// <summary>The menu of the empty viewport.</summary>
        ViewportBackground
    }

    /// <summary>
    /// A sub menu of a context menu.
    /// </summary>
    public sealed class ContextSubMenu
    {
        private ContextSubMenu(IEnumerable<Command> commands)
        {
            Commands = commands.ToList().AsReadOnly();
        }

        /// <summary>A sub menu of the commands.</summary>
        public static ContextSubMenu Create(IEnumerable<Command> commands)
        {
            return new ContextSubMenu(commands);
        }

        /// <summary>The commands.</summary>
        public IList<Command> Commands { get; }
    }

    /// <summary>
    /// A context menu being opened; add-ins add entries while Application.ContextMenuOpening runs.
    /// </summary>
    public sealed class ContextMenu
    {
        private readonly List<object> m_items = new List<object>();

        /// <summary>Which menu this is.</summary>
        public ContextMenuId Id { get; }

        /// <summary>Adds a group of commands.</summary>
        public void AddGroup(IEnumerable<Command> commands)
        {
            m_items.Add(commands.ToList().AsReadOnly());
        }

        /// <summary>Adds a separator.</summary>
        public void AddSeparator()
        {
            m_items.Add(null);
        }

        /// <summary>Adds a sub menu under the command.</summary>
        public void AddSubMenu(Command command, ContextSubMenu subMenu)
        {
            m_items.Add(new KeyValuePair<Command, ContextSubMenu>(command, subMenu));
        }
    }

    /// <summary>
    /// Event data of a context menu opening.
    /// </summary>
    public sealed class ContextMenuEventArgs : EventArgs
    {
        /// <summary>The menu.</summary>
        public ContextMenu ContextMenu { get; }
    }

    /// <summary>
    /// The buttons a tool shows in its guide.
    /// </summary>
    public sealed class ToolGuideLayout
    {
        private readonly List<IList<Command>> m_groups = new List<IList<Command>>();

        /// <summary>Adds one button.</summary>
        public void AddButton(Command command)
        {
            m_groups.Add(new List<Command> { command }.AsReadOnly());
        }

        /// <summary>Adds a group of buttons laid out in the given number of rows.</summary>
        public void AddButtonGroup(int rows, IEnumerable<Command> commands)
        {
            m_groups.Add(commands.ToList().AsReadOnly());
        }
    }
}
