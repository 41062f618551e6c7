// Stands in for the CAD host's API (SpaceClaim.Api.V251.Extensibility): the add-in base class, the interfaces the
// host loads add-ins through, and command capsules that register a command and route its events; written from the
// add-in's callers only.
using System.Drawing;
using System.Threading;

namespace SpaceClaim.Api.V251.Extensibility
{
    /// <summary>
    /// An add-in's connection to the host.
    /// </summary>
    public interface IExtensibility
    {
        /// <summary>Called when the host loads the add-in; false refuses the load.</summary>
        bool Connect();

        /// <summary>Called when the host unloads the add-in.</summary>
        void Disconnect();
    }

    /// <summary>
    /// An add-in that registers commands.
    /// </summary>
    public interface ICommandExtensibility
    {
        /// <summary>Called once after Connect to register commands.</summary>
        void Initialize();
    }

    /// <summary>
    /// An add-in that adds to the ribbon.
    /// </summary>
    public interface IRibbonExtensibility
    {
        /// <summary>The ribbon XML naming the add-in's commands.</summary>
        string GetCustomUI();
    }

    /// <summary>
    /// The base class of add-ins.
    /// </summary>
    public abstract class AddIn
    {
        /// <summary>Runs Windows Forms code on the host's user interface thread (here: at once).</summary>
        public static void ExecuteWindowsFormsCode(ThreadStart code)
        {
            code();
        }
    }

    /// <summary>
    /// Creates a command on Initialize and routes its Updating and Executing events to the overridable methods.
    /// </summary>
    public abstract class CommandCapsule
    {
        private readonly string m_name;
        private readonly string m_text;
        private readonly Image m_image;
        private readonly string m_hint;

        /// <summary>A capsule for a command with a name and text.</summary>
        protected CommandCapsule(string name, string text)
            : this(name, text, null, null)
        {
        }

        /// <summary>A capsule for a command with a name, text, image and hint.</summary>
        protected CommandCapsule(string name, string text, Image image, string hint)
        {
            m_name = name;
            m_text = text;
            m_image = image;
            m_hint = hint;
        }

        /// <summary>The command (null before Initialize).</summary>
        public Command Command { get; private set; }

        /// <summary>Creates and registers the command, then calls OnInitialize.</summary>
        public void Initialize()
        {
            Command command = Command.Create(m_name);
            command.Text = m_text;
            command.Image = m_image;
            command.Hint = m_hint;
            command.Updating += (sender, e) => OnUpdate(command);
            command.Executing += (sender, e) => OnExecute(command, e.Context, e.ButtonRect);
            Command = command;
            OnInitialize(command);
        }

        /// <summary>Called once the command exists.</summary>
        protected virtual void OnInitialize(Command command)
        {
        }

        /// <summary>Called when the host refreshes the command's state.</summary>
        protected virtual void OnUpdate(Command command)
        {
        }

        /// <summary>Called when the command runs.</summary>
        protected virtual void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
        }
    }
}
