using System;
using System.Collections.Generic;
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;
using System.Windows.Forms;
using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SelsaTo
{
    #region Tool type

    /// <summary>
    /// A capsule for constraint tools that creates a hinge
    /// </summary>
    public class CreateHingeCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.SetDefaultToolType.Hinge";

        /// <summary>
        /// Constructs a CreateHingeCapsule
        /// </summary>
        public CreateHingeCapsule() : base(CommandName, () => Properties.Resources.DefaultToolTypeHingeText,
            Properties.Resources.Hinge16x16Image, () => Properties.Resources.DefaultToolTypeHingeHint, "Hinge") { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Choosing a tool type does not modify the document, so it must not open a write
            // block.
            command.IsWriteBlock = false;
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;

            // Enabled only with an active window, an activated simulation, and an unlocked
            // document.
            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated() && !Window.ActiveWindow.Document.IsLocked);
            // Set the hint shown when the command is disabled
            if (activeWindow == null || SimulationController.IsCurrentActivated() == false)
            {
                command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Properties.Resources.LockedDocumentDisabledHint;
            }

            // Checked only when this joint type is the default and the constraint tool is the
            // active tool, so the button shows unchecked after switching to another tool.
            command.IsChecked = (activeWindow != null && ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Hinge && activeWindow.ActiveTool is ConstraintTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The default type is set before the tool is created so the new constraint tool starts
            // with this joint type.
            ConstraintTool.SetDefaultConstraintType((int)ConstraintType.Hinge);
            SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new ConstraintTool(), command.Text);
        }
    }

    /// <summary>
    /// A capsule for constraint tools that creates a prismatic joint
    /// </summary>
    public class CreatePrismaticCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.SetDefaultToolType.Prismatic";

        /// <summary>
        /// Constructs a CreatePrismaticCapsule
        /// </summary>
        public CreatePrismaticCapsule() : base(CommandName, () => Properties.Resources.DefaultToolTypePrismaticText,
            Properties.Resources.Prismatic16x16Image, () => Properties.Resources.DefaultToolTypePrismaticHint, "Prismatic") { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Same as the hinge command: selecting a type does not write to the document.
            command.IsWriteBlock = false;
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;

            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated() && !Window.ActiveWindow.Document.IsLocked);
            // Set the hint shown when the command is disabled
            if (activeWindow == null || SimulationController.IsCurrentActivated() == false)
            {
                command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Properties.Resources.LockedDocumentDisabledHint;
            }

            command.IsChecked = (activeWindow != null && ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Prismatic && activeWindow.ActiveTool is ConstraintTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The default type must be set first so the constraint tool reads it on creation.
            ConstraintTool.SetDefaultConstraintType((int)ConstraintType.Prismatic);
            SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new ConstraintTool(), command.Text);
        }
    }

    /// <summary>
    /// A capsule for constraint tools that creates a cylindrical joint
    /// </summary>
    public class CreateCylindricalCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.SetDefaultToolType.Cylindrical";

        /// <summary>
        /// Constructs a CreateCylindricalCapsule
        /// </summary>
        public CreateCylindricalCapsule() : base(CommandName, () => Properties.Resources.DefaultToolTypeCylindricalText,
            Properties.Resources.Cylindrical16x16Image, () => Properties.Resources.DefaultToolTypeCylindricalHint, "Cylindrical") { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Selecting a type is not a document edit.
            command.IsWriteBlock = false;
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;

            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated() && !Window.ActiveWindow.Document.IsLocked);
            // Set the hint shown when the command is disabled
            if (activeWindow == null || SimulationController.IsCurrentActivated() == false)
            {
                command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Properties.Resources.LockedDocumentDisabledHint;
            }

            command.IsChecked = (activeWindow != null &&  ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Cylindrical && activeWindow.ActiveTool is ConstraintTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The default type must be set first so the constraint tool reads it on creation.
            ConstraintTool.SetDefaultConstraintType((int)ConstraintType.Cylindrical);
            SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new ConstraintTool(), command.Text);
        }
    }

    /// <summary>
    /// A capsule for constraint tools that creates a lock joint
    /// </summary>
    public class CreateLockJointCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.SetDefaultToolType.Lock";

        /// <summary>
        /// Constructs a CreateLockJointCapsule
        /// </summary>
        public CreateLockJointCapsule() : base(CommandName, () => Properties.Resources.LockJointToolText,
            Properties.Resources.Lock16x16Image, () => Properties.Resources.LockJointToolHint, "Lock Joint") { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Selecting a type is not a document edit.
            command.IsWriteBlock = false;
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;

            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated() && !Window.ActiveWindow.Document.IsLocked);
            // Set the hint shown when the command is disabled
            if (activeWindow == null || SimulationController.IsCurrentActivated() == false)
            {
                command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Properties.Resources.LockedDocumentDisabledHint;
            }

            command.IsChecked = (activeWindow != null && ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Lock && activeWindow.ActiveTool is ConstraintTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The default type must be set first so the constraint tool reads it on creation.
            ConstraintTool.SetDefaultConstraintType((int)ConstraintType.Lock);
            SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new ConstraintTool(), command.Text);
        }
    }

    /// <summary>
    /// A capsule for constraint tools that creates a ball joint
    /// </summary>
    public class CreateBallJointCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.SetDefaultToolType.Ball";

        /// <summary>
        /// Constructs a CreateBallJointCapsule
        /// </summary>
        public CreateBallJointCapsule() : base(CommandName, () => Properties.Resources.BallJointToolText,
            Properties.Resources.Ball16x16Image, () => Properties.Resources.BallJointToolHint, "Ball Joint") { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Selecting a type is not a document edit.
            command.IsWriteBlock = false;
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;

            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated() && !Window.ActiveWindow.Document.IsLocked);
            // Set the hint shown when the command is disabled
            if (activeWindow == null || SimulationController.IsCurrentActivated() == false)
            {
                command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Properties.Resources.LockedDocumentDisabledHint;
            }

            command.IsChecked = (activeWindow != null && ConstraintTool.GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.BALL && activeWindow.ActiveTool is ConstraintTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The default type must be set first so the constraint tool reads it on creation.
            ConstraintTool.SetDefaultConstraintType(ConstraintWrapper.ConstraintType.BALL);
            SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new ConstraintTool(), command.Text);
        }
    }

    /// <summary>
    /// A capsule for constraint tools that creates a distance joint
    /// </summary>
    public class CreateDistanceJointCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.SetDefaultToolType.Distance";

        /// <summary>
        /// Constructs a CreateDistanceJointCapsule
        /// </summary>
        public CreateDistanceJointCapsule() : base(CommandName, () => Properties.Resources.DistanceJointToolText,
            Properties.Resources.LinearSpring16x16Image, () => Properties.Resources.DistanceJointToolHint, "Spring Joint") { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Selecting a type is not a document edit.
            command.IsWriteBlock = false;
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            Window activeWindow = Window.ActiveWindow;

            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated() && !Window.ActiveWindow.Document.IsLocked);
            // Set the hint shown when the command is disabled
            if (activeWindow == null || SimulationController.IsCurrentActivated() == false)
            {
                command.DisabledHint = Properties.Resources.NoActiveSimulationDisabledHint;
            }
            else
            {
                command.DisabledHint = Properties.Resources.LockedDocumentDisabledHint;
            }

            command.IsChecked = (activeWindow != null && ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Distance && activeWindow.ActiveTool is ConstraintTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The default type must be set first so the constraint tool reads it on creation.
            ConstraintTool.SetDefaultConstraintType((int)ConstraintType.Distance);
            SpaceClaimUtils.SetDynamicsTool(Window.ActiveWindow, new ConstraintTool(), command.Text);
        }
    }
    #endregion
    #region Input properties
    /// <summary>
    /// A capsule that shows the elasticity unit for the default constraint type
    /// </summary>
    public class ElasticityUnitCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.ConstraintTool.ElasticityUnit";

        /// <summary>
        /// Constructs an ElasticityUnitCapsule
        /// </summary>
        public ElasticityUnitCapsule() : base(CommandName) { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // The static event refreshes the label as soon as the joint type changes, without
            // waiting for the next update pass.
            ConstraintTool.ToolTypeChanged += ConstraintTool_ToolTypeChanged;
        }

        private void ConstraintTool_ToolTypeChanged(object sender, EventArgs e)
        {
            OnUpdate(Command);
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            // Prismatic joints are linear, hinges rotational; every other type shows an empty
            // unit.
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Prismatic)
            {
                command.Text = "N/m";
                return;
            }
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Hinge)
            {
                command.Text = "Nm/rad";
                return;
            }
            command.Text = "";
        }
    }

    /// <summary>
    /// A capsule that shows the position unit for the default constraint type
    /// </summary>
    public class PositionUnitCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.ConstraintTool.PositionUnit";

        /// <summary>
        /// Constructs a PositionUnitCapsule
        /// </summary>
        public PositionUnitCapsule() : base(CommandName) { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Refresh the label immediately when the joint type changes.
            ConstraintTool.ToolTypeChanged += ConstraintTool_ToolTypeChanged;
        }

        private void ConstraintTool_ToolTypeChanged(object sender, EventArgs e)
        {
            OnUpdate(Command);
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            // Linear distance for prismatic, angle for hinge, empty for other types.
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Prismatic)
            {
                command.Text = "m";
                return;
            }
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Hinge)
            {
                command.Text = "rad";
                return;
            }
            command.Text = "";
        }
    }

    /// <summary>
    /// A capsule that shows the speed unit for the default constraint type
    /// </summary>
    public class SpeedUnitCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.ConstraintTool.SpeedUnit";

        /// <summary>
        /// Constructs a SpeedUnitCapsule
        /// </summary>
        public SpeedUnitCapsule() : base(CommandName) { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Refresh the label immediately when the joint type changes.
            ConstraintTool.ToolTypeChanged += ConstraintTool_ToolTypeChanged;
        }

        private void ConstraintTool_ToolTypeChanged(object sender, EventArgs e)
        {
            OnUpdate(Command);
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            // Linear speed for prismatic, angular speed for hinge, empty for other types.
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Prismatic)
            {
                command.Text = "m/s";
                return;
            }
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Hinge)
            {
                command.Text = "rad/s";
                return;
            }
            command.Text = "";
        }
    }

    /// <summary>
    /// A capsule that shows the force unit for the default constraint type
    /// </summary>
    public class ForceUnitCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.ConstraintTool.ForceUnit";

        /// <summary>
        /// Constructs a ForceUnitCapsule
        /// </summary>
        public ForceUnitCapsule() : base(CommandName) { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // Refresh the label immediately when the joint type changes.
            ConstraintTool.ToolTypeChanged += ConstraintTool_ToolTypeChanged;
        }

        private void ConstraintTool_ToolTypeChanged(object sender, EventArgs e)
        {
            OnUpdate(Command);
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);

            // Force for prismatic, torque for hinge, empty for other types.
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Prismatic)
            {
                command.Text = "N";
                return;
            }
            if (ConstraintTool.GetDefaultConstraintType() == (int)ConstraintType.Hinge)
            {
                command.Text = "Nm";
                return;
            }
            command.Text = "";
        }
    }
    #endregion

    /// <summary>
    /// A capsule for the observer tool. The observer tool creates an observer frame
    /// when an edge or face is clicked
    /// </summary>
    public class ObserverToolCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The command name for the constraint tool, used by CommandHelper.GetCommand
        /// </summary>
        public const string CommandName = "SelsaTo.ObserverTool";

        /// <summary>
        /// Constructs an instance
        /// </summary>
        public ObserverToolCapsule() : base(CommandName, () => Properties.Resources.ObserverToolText,
            Properties.Resources.ObserverFrameImage, () => Properties.Resources.ObserverToolHint) { }

        /// <summary>
        /// Called when the command is initialized
        /// </summary>
        /// <param name="command"></param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        /// <summary>
        /// Called when the command is updated
        /// </summary>
        /// <param name="command"></param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window activeWindow = Window.ActiveWindow;
            // Hidden entirely without a window; unlike the joint commands, a locked document does
            // not disable it.
            command.IsVisible = (activeWindow != null);

            command.IsEnabled = (activeWindow != null && SimulationController.IsCurrentActivated());
            // Checked only while the observer tool is the active tool.
            command.IsChecked = (activeWindow != null && activeWindow.ActiveTool is ObserverTool);
        }

        /// <summary>
        /// Called when the command is executed
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="buttonRect"></param>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            SpaceClaim.Api.V251.Window.ActiveWindow.SetTool(new ObserverTool());
        }
    }

    /// <summary>
    /// A SpaceClaim Tool class that implements an Observer tool
    /// </summary>
    public class ObserverTool : Tool
    {
        bool m_isControlPressed;

        private Dictionary<Command, EventHandler<CommandExecutingEventArgs>> m_boolExecutingEventHandles = new Dictionary<Command, EventHandler<CommandExecutingEventArgs>>();
        private Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> m_doubleTextChangedEventHandles = new Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>>();

        #region Constructors

        /// <summary>
        /// Constructs an ObserverTool
        /// </summary>
        public ObserverTool()
            : base(InteractionMode.Solid)
        {
            // The tool starts in the attached mode until Ctrl is pressed.
            m_isControlPressed = false;
        }

        #endregion

        #region Tool overrides

        protected override bool OnKeyDown(Keys keys, Keys code)
        {
            // CompareTo equals zero only when the key data is exactly Control with no other key or
            // modifier, so Ctrl combined with anything else clears the flag.
            if (keys.CompareTo(Keys.Control) == 0)
            {
                m_isControlPressed = true;
                StatusText = Properties.Resources.ObserverFrameToolControlText;
            }
            else
            {
                m_isControlPressed = false;
                StatusText = Properties.Resources.ObserverFrameToolNoControlText;
            }

            // Returning true marks the key as handled by this tool.
            return true;
        }

        protected override bool OnKeyUp(Keys keys, Keys code)
        {
            // Releasing any key clears the flag, so letting go of an unrelated key while Ctrl is
            // still held also turns attachment back on.
            m_isControlPressed = false;
            StatusText = Properties.Resources.ObserverFrameToolNoControlText;

            return true;
        }

        /// <summary>
        /// The control is a per-type singleton; its command may be registered here only once per
        /// tool instance since the dictionary rejects a duplicate key.
        /// </summary>
        private void InitializeAndAddCheckBox<T>(Action<bool> setProperty)
            where T : OptionUtils.DynamicsControl<T>, new()
        {
            T dynamicsControl = OptionUtils.DynamicsControl<T>.Instance;
            dynamicsControl.Initialize();

            m_boolExecutingEventHandles.Add(dynamicsControl.Command, OptionUtils.GetBoolExecutingEventHandler(dynamicsControl.Command, setProperty));
        }

        private void InitializeAndAddTextBox<T>(Func<double> getProperty, Action<double> setProperty)
            where T : OptionUtils.DynamicsTextBox<T>, new()
        {
            T dynamicsControl = OptionUtils.DynamicsControl<T>.Instance;
            dynamicsControl.Initialize();

            m_doubleTextChangedEventHandles.Add(dynamicsControl, OptionUtils.GetDoubleTextChangedEventHandler<T>(getProperty, setProperty));
        }

        /// <summary>
        /// The two boxes share one range handler factory; the final flag tells it whether the box
        /// being edited is the minimum or the maximum bound.
        /// </summary>
        private void InitializeAndAddRangeTextBoxes<T, U>(Func<double> getMinProperty, Func<double> getMaxProperty, Action<double> setMinProperty, Action<double> setMaxProperty)
            where T : OptionUtils.DynamicsTextBox<T>, new() where U : OptionUtils.DynamicsTextBox<U>, new()
        {
            T dynamicsControl1 = OptionUtils.DynamicsControl<T>.Instance;
            U dynamicsControl2 = OptionUtils.DynamicsControl<U>.Instance;
            dynamicsControl1.Initialize();
            dynamicsControl2.Initialize();

            m_doubleTextChangedEventHandles.Add(dynamicsControl1, OptionUtils.GetDoubleRangeTextChangedEventHandler<T, U>(getMinProperty, getMaxProperty, setMinProperty, setMaxProperty, true));
            m_doubleTextChangedEventHandles.Add(dynamicsControl2, OptionUtils.GetDoubleRangeTextChangedEventHandler<T, U>(getMinProperty, getMaxProperty, setMinProperty, setMaxProperty, false));
        }

        protected override void OnInitialize()
        {
            // Sets the status text before the tool guide is built so the hint is visible from the
            // first frame.
            ResetTool();

            SetupToolGuide();
        }

        /// <summary>
        /// The controller is resolved from the window on each access, so it follows the document
        /// currently shown and may be null.
        /// </summary>
        private SimulationController Controller
        {
            get
            {
                return StructureUtils.TryGetSimulationController(Window);
            }
        }

        protected override bool OnMouseDown(System.Drawing.Point cursorPos, Line cursorRay, MouseButtons button)
        {
            // Only the left button places frames; other buttons are left to default handling.
            if (button.CompareTo(MouseButtons.Left) != 0) return false;

            var preselectionObject = InteractionContext.Preselection;
            var simulationController = Controller;

            bool valid = false;

            Point pos = default(Point);
            Direction dir = default(Direction);
            Direction normal = default(Direction);
            Component attachment = null;

            // Dynamics objects are loaded from the document before any geometry is read, so the
            // frame is created against the current document state.
            StructureUtils.LoadDynamicsObjects(Window.Document);

            var edge = preselectionObject as IDesignEdge;
            if (edge != null)
            {
                var mousePosition = cursorRay.Origin;
                // A second point one unit along the cursor ray turns the ray into a line for the
                // segment-distance helper; its exact distance does not matter because that side is
                // matched as infinite.
                var preEndPoint = mousePosition + cursorRay.Direction.UnitVector;

                // Return nearest point to the edge
                Point closestPoint;
                Point origin;
                var startPoint = edge.Shape.StartPoint;
                var endPoint = edge.Shape.EndPoint;
                // The cursor ray is treated as an infinite line and the edge as a bounded segment,
                // so origin is the point on the edge nearest the ray and can never lie beyond the
                // edge's end points.
                SpaceClaimUtils.ClosestDistanceBetweenLineSegs(mousePosition, preEndPoint, startPoint, endPoint, SpaceClaimUtils.MatchOption.Infinite, SpaceClaimUtils.MatchOption.Segments, out closestPoint, out origin, 1e-06);
                pos = origin;

                // Determine edge tangent direction
                dir = edge.Shape.ProjectPoint(origin).Tangent;

                var faces = edge.Faces;

                DesignBodyMesh designBodyMesh = edge.GetAncestorDesignBodyMesh();

                if (edge.Faces.Count > 0)
                {
                    // Summing unit normals from every adjacent face gives a direction between
                    // them; for two faces meeting at a right angle the sum points out along the
                    // diagonal of the corner.
                    Vector normalSum = Vector.Create(0, 0, 0);

                    // Sum up outward normals for all faces connected to the edge
                    foreach (IDesignFace edgeFace in faces)
                    {
                        // Determine face normal at edge point
                        Direction faceNormal = edgeFace.Shape.ProjectPoint(origin).Normal;

                        // Invert normal if it points into the body
                        if (designBodyMesh != null && designBodyMesh.IsDesignBody && designBodyMesh.DesignBody.Shape.ContainsPoint(pos + faceNormal * 0.001))
                            faceNormal = faceNormal.Invert();

                        // Add face normal to normal sum
                        normalSum = normalSum + faceNormal.UnitVector;
                    }

                    // Normal sum is defined as the normal
                    normal = normalSum.Direction;

                    // If normal sum is not perpendicular to edge tangent, then an
                    // arbitrary perpendicular is used instead.
                    if (!dir.IsPerpendicular(normal))
                        normal = dir.ArbitraryPerpendicular;
                }
                else // If the edge has no faces, then an arbitrary perpendicular is used
                {
                    // An edge with no faces gives no surface to orient against, so any direction
                    // perpendicular to the tangent is accepted.
                    normal = dir.ArbitraryPerpendicular;
                }

                var component = edge.GetAncestor<IComponent>();
                // The frame attaches to the master of the owning component; geometry with no
                // owning component gives a null attachment and a free frame.
                attachment = component != null ? (Component)component.Master : null;
                valid = true;

                // If the edge belongs to a body, the normal and tangent direction
                // is defined automatically.
                if (designBodyMesh != null && designBodyMesh.IsDesignBody)
                {
                    // Normal is used to obtain the tangent direction. We need
                    // to check to avoid the normal inside the body.
                    if (designBodyMesh.DesignBody.Shape.ContainsPoint(pos + normal * 0.001))
                        normal = normal.Invert();

                    // Cross normal with edge tangent
                    var cross = Vector.Cross(normal.UnitVector, dir.UnitVector);

                    // Use edge tangent pointing in the crossed direction inside the body
                    if (designBodyMesh.DesignBody.Shape.ContainsPoint(pos + cross * 0.001))
                        dir = dir.Invert();
                }
            }

            var face = preselectionObject as IDesignFace;
            if (face != null)
            {
                // A face click needs the exact preselection point; with no such point the face
                // branch leaves valid false and nothing is created.
                var preselectionPoint = Window.ActiveContext.PreselectionPoint;
                if (preselectionPoint != null)
                {
                    pos = preselectionPoint.Value;
                    SurfaceEvaluation faceProjection = face.Shape.ProjectPoint(pos);
                    normal = faceProjection.Normal;
                    // A face gives no preferred in-plane direction, so any perpendicular to the
                    // normal serves as the tangent.
                    dir = normal.ArbitraryPerpendicular;

                    var component = face.GetAncestor<IComponent>();
                    // Same rule as for edges: the master of the owning component, or null when
                    // there is none.
                    attachment = component != null ? (Component)component.Master : null;
                    valid = true;

                    DesignBodyMesh designBodyMesh = face.GetAncestorDesignBodyMesh();

                    // Normal is defined to point in the outside of the body
                    if (designBodyMesh != null && designBodyMesh.IsDesignBody && designBodyMesh.DesignBody.Shape.ContainsPoint(pos + normal * 0.001))
                        normal = normal.Invert();
                }
            }

            // Don't attach if control is pressed
            if (m_isControlPressed == true)
                attachment = null;

            if (valid)
            {
                // Create the observer frame
                SpaceClaimUtils.ExecuteTask(Properties.Resources.CreatedObserverText, new Task(delegate
                {
                    // Controller is looked up again when the task runs rather than reusing the
                    // value captured at the start of the click.
                    ObserverWrapper.Create(Controller.Document.MainPart, pos, dir, normal, attachment);
                }), false);

                // Resetting restores the no-Ctrl status text after each successful placement.
                ResetTool();
            }

            // False is returned for every click, including ones that created a frame.
            return false;
        }

        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            var simulationController = StructureUtils.TryGetSimulationController(Window);
            // Without a simulation controller for this window nothing can be preselected, so
            // clicks never reach frame creation.
            if (simulationController == null)
                return null;

            var edge = docObject as IDesignEdge;
            var face = docObject as IDesignFace;

            // Could be attached to an edge or face of a body
            if (edge != null) return edge;
            if (face != null) return face;

            return null;
        }
        #endregion

        void ResetTool()
        {
            StatusText = Properties.Resources.ObserverFrameToolNoControlText;
        }

        private void SetupToolGuide()
        {
            // An empty layout is set so no guide buttons are shown for this tool.
            ToolGuideLayout toolGuideLayout = new ToolGuideLayout();

            SetToolGuideLayout(toolGuideLayout);
        }
    }
}
