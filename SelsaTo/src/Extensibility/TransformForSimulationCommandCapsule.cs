/*
 * Defines ribbon commands that act on the simulation: toggling motor, range and spring modifiers
 * on selected constraints, flipping selected constraints, turning gravity onto one signed axis,
 * editing gravity strength as text, and clearing simulation data. Most commands check
 * SimulationController.ActiveSimulationOrNull to set their enabled state and do nothing when it is
 * null. Modifier and gravity direction commands share base classes, with each subclass only fixing
 * a command name, caption, image and the modifier or axis it passes up. Gravity values are read
 * and written through the document's SimulationWrapper.
 */
using System;
using System.Collections.Generic;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using System.Drawing;
using System.Windows.Forms;
using SpaceClaim.Api.V251.Extensibility;


namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Subclasses supply only the modifier. The command is enabled when the simulation can enable
    /// that modifier for the current selection and checked when the selection already has it.
    /// </summary>
    public abstract class EnableModifierCapsule : TranslationCommandCapsule
    {
        public abstract ConstraintWrapper.Modifier Modifier { get; }

        public EnableModifierCapsule(string commandName, Func<string> text, System.Drawing.Image image, Func<string> hint, string helpFile, string helpTopic)
            : base(commandName, text, image, hint, helpFile, helpTopic)
        { }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);
            // Without an active simulation the command is disabled and unchecked with a hint
            // naming that cause; otherwise the selection hint is set regardless and matters when
            // CanEnableModifiers returns false.
            SimulationController sim = SimulationController.ActiveSimulationOrNull;

            if (sim != null)
            {
                command.IsEnabled = sim.CanEnableModifiers(Modifier);
                command.IsChecked = sim.SelectionHasModifier(Modifier);
                command.DisabledHint = SelsaTo.Properties.Resources.InvalidSelectionNoConstraintWithModifierDisabledHint;

            }
            else
            {
                command.IsEnabled = false;
                command.IsChecked = false;
                command.DisabledHint = SelsaTo.Properties.Resources.NoActiveSimulationDisabledHint;
            }

        }

        protected override void OnExecute(SpaceClaim.Api.V251.Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController sim = SimulationController.ActiveSimulationOrNull;

            if (sim != null)
            {
                // Acts as a toggle: a checked command, meaning the selection already has the
                // modifier, passes false to remove it, and an unchecked one passes true.
                sim.EnableModifier(Modifier, !command.IsChecked);
            }

        }
    }


    /// <summary>
    /// Toggles the motor modifier; the range and spring commands below repeat this pattern with
    /// their own modifier, caption, image and help topic.
    /// </summary>
    public class EnableMotorCapsule : EnableModifierCapsule
    {
        public const string CommandName = "SelsaTo.EnableMotor";

        public EnableMotorCapsule()
            : base(CommandName, () => SelsaTo.Properties.Resources.EnableMotorText, SelsaTo.Properties.Resources.MotorOptionsImage,
            () => SelsaTo.Properties.Resources.EnableMotorHint, "JointModifiers", "Motor")
        { }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        public override ConstraintWrapper.Modifier Modifier
        {
            get { return ConstraintWrapper.Modifier.MOTOR; }
        }
    }

    class EnableRangeCapsule : EnableModifierCapsule
    {
        public const string CommandName = "SelsaTo.EnableRange";

        public EnableRangeCapsule()
            : base(CommandName, () => SelsaTo.Properties.Resources.EnableRangeText, SelsaTo.Properties.Resources.RangeOptionsImage,
            () => SelsaTo.Properties.Resources.EnableRangeHint, "JointModifiers", "range")
        { }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        public override ConstraintWrapper.Modifier Modifier
        {
            get { return ConstraintWrapper.Modifier.RANGE; }
        }
    }

    class EnableSpringCapsule : EnableModifierCapsule
    {
        public const string CommandName = "SelsaTo.EnableSpring";
        
        public EnableSpringCapsule()
            : base(CommandName, () => SelsaTo.Properties.Resources.EnableSpringText, SelsaTo.Properties.Resources.LinearSpring16x16Image,
            () => SelsaTo.Properties.Resources.EnableSpringHint, "JointModifiers", "Spring")
        { }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        public override ConstraintWrapper.Modifier Modifier
        {
            get { return ConstraintWrapper.Modifier.SPRING; }
        }
    }

    /// <summary>
    /// Checked when every counted selected constraint is flipped. Executing sets all non-null
    /// selected constraints to the opposite of that state, so with two counted constraints of which
    /// one is flipped, allFlipped is false and both become flipped; the next click then unflips
    /// both.
    /// </summary>
    class FlipConstraintCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.FlipConstraint";

        public FlipConstraintCapsule() : base(CommandName, () => SelsaTo.Properties.Resources.FlipConstraintText,
                () => SelsaTo.Properties.Resources.FlipConstraintHint)
        { }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            // The selection is reloaded from the active window on each update and again on
            // execute.
            ICollection<ConstraintWrapper> constraints = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow).Constraints;
            bool anyFound;
            bool allFlipped = true;
            FindFlipped(constraints, out anyFound, out allFlipped);
            command.IsEnabled = anyFound;
            // An empty selection, or one holding only null or in-world constraints, hides and
            // disables the command.
            command.IsVisible = anyFound;
            command.IsChecked = allFlipped;
        }

        protected override void OnExecute(SpaceClaim.Api.V251.Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            ICollection<ConstraintWrapper> constraints = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow).Constraints;

            bool anyFound;
            bool allFlipped;
            FindFlipped(constraints, out anyFound, out allFlipped);
            foreach (ConstraintWrapper c in constraints)
            {
                if (c != null)
                {
                    c.Flipped = !allFlipped;
                }
            }

        }

        /// <summary>
        /// Counts only non-null constraints that are not in world. It stops as soon as a counted
        /// constraint has been seen and some counted one is unflipped, because the answer is then
        /// fixed at anyFound true and allFlipped false. With nothing counted, anyFound is false and
        /// allFlipped true.
        /// </summary>
        private void FindFlipped(ICollection<ConstraintWrapper> constraints, out bool anyFound, out bool allFlipped)
        {
            bool found = false;
            bool someNotFlipped = false;
            foreach (ConstraintWrapper c in constraints)
            {
                if (c != null && !c.InWorld)
                {
                    found = true;
                    if (!c.Flipped)
                    {
                        someNotFlipped = true;
                    }
                }
                if (found && someNotFlipped)
                {
                    anyFound = true;
                    allFlipped = false;
                    return;
                }
            }
            anyFound = found;
            allFlipped = !someNotFlipped;
        }
    }

    /// <summary>
    /// One instance per signed axis. OnUpdate checks the command when the gravity component on its
    /// axis has the matching sign; OnExecute turns gravity onto that axis while keeping its
    /// magnitude.
    /// </summary>
    class GravityDirCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// Only the five tested values get their own branches; any other value, POS_Z included,
        /// takes the positive Z branch in both methods.
        /// </summary>
        private Axis m_dir;

        public GravityDirCapsule(Axis dir, string commandName, Func<string> text, System.Drawing.Image image, Func<string> hint)
            : base(commandName, text, image, hint, "Ribbon Simulation", "simulation-settings")
        {
            m_dir = dir;
        }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            if (sim == null)
            {
                command.IsEnabled = false;
                command.IsChecked = false;
                return;
            }
            Document doc = sim.Document;

            DynamicsObjects dynEnv = StructureUtils.LoadDynamicsObjects(doc);

            SimulationWrapper sw = dynEnv.SimWrapper;
            // A missing simulation wrapper disables the command just as a missing simulation does.
            if (sw == null)
            {
                command.IsEnabled = false;
                command.IsChecked = false;
                return;
            }

            // Checks are independent, so several commands can be checked at once: gravity (3, -4,
            // 0) checks both +X and -Y, and a zero vector checks none.
            double[] Vec = sw.Gravity;

            command.IsEnabled = true;
            if (m_dir == Axis.NEG_X)
            {
                command.IsChecked = Vec[0] < 0;
            }
            else if (m_dir == Axis.POS_X)
            {
                command.IsChecked = Vec[0] > 0;
            }
            else if (m_dir == Axis.NEG_Y)
            {
                command.IsChecked = Vec[1] < 0;
            }
            else if (m_dir == Axis.POS_Y)
            {
                command.IsChecked = Vec[1] > 0;
            }
            else if (m_dir == Axis.NEG_Z)
            {
                command.IsChecked = Vec[2] < 0;
            }
            else
            {
                command.IsChecked = Vec[2] > 0;
            }

        }

        protected override void OnExecute(SpaceClaim.Api.V251.Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            if (sim == null)
            {
                return;
            }

            SimulationWrapper sw = StructureUtils.LoadSimulationWrapper(sim.Document);
            if (sw == null)
            {
                return;
            }

            double[] Vec = sw.Gravity;
            // The new vector keeps the old length: gravity (3, -4, 0) has length 5, so choosing +Z
            // stores (0, 0, 5). A zero vector stays zero whatever the direction.
            double sqrLen = (Vec[0] * Vec[0]) + (Vec[1] * Vec[1]) + (Vec[2] * Vec[2]);
            double value = (System.Math.Sqrt(sqrLen));
            // A new array, so the other two components become zero and the array read from Gravity
            // is not modified.
            Vec = new double[3] { 0, 0, 0 };

            if (m_dir == Axis.NEG_X)
            {
                Vec[0] = -value;
            }
            else if (m_dir == Axis.POS_X)
            {
                Vec[0] = value;
            }
            else if (m_dir == Axis.NEG_Y)
            {
                Vec[1] = -value;
            }
            else if (m_dir == Axis.POS_Y)
            {
                Vec[1] = value;
            }
            else if (m_dir == Axis.NEG_Z)
            {
                Vec[2] = -value;
            }
            else
            {
                Vec[2] = value;
            }

            // The result reaches the wrapper only through this setter call.
            sw.Gravity = Vec;

            return;
        }
    }

    /// <summary>
    /// Each subclass fixes its axis, command name, short sign-and-axis caption and localized hint;
    /// none passes an image.
    /// </summary>
    class GravityDirCapsule_PosX : GravityDirCapsule
    {
        public static string CommandName = "SelsaTo.SetGravityDir_PosX";

        public GravityDirCapsule_PosX()
            : base(Axis.POS_X, CommandName, () => { return "+X"; }, null, () => { return SelsaTo.Properties.Resources.GravityDirection_PosX; })
        {
        }
    }
    class GravityDirCapsule_NegX : GravityDirCapsule
    {
        public static string CommandName = "SelsaTo.SetGravityDir_NegX";

        public GravityDirCapsule_NegX()
            : base(Axis.NEG_X, CommandName, () => { return "-X"; }, null, () => { return SelsaTo.Properties.Resources.GravityDirection_NegX; })
        {
        }
    }
    class GravityDirCapsule_PosY : GravityDirCapsule
    {
        public static string CommandName = "SelsaTo.SetGravityDir_PosY";

        public GravityDirCapsule_PosY()
            : base(Axis.POS_Y, CommandName, () => { return "+Y"; }, null, () => { return SelsaTo.Properties.Resources.GravityDirection_PosY; })
        {
        }
    }
    class GravityDirCapsule_NegY : GravityDirCapsule
    {
        public static string CommandName = "SelsaTo.SetGravityDir_NegY";

        public GravityDirCapsule_NegY()
            : base(Axis.NEG_Y, CommandName, () => { return "-Y"; }, null, () => { return SelsaTo.Properties.Resources.GravityDirection_NegY; })
        {
        }
    }
    class GravityDirCapsule_PosZ : GravityDirCapsule
    {
        public static string CommandName = "SelsaTo.SetGravityDir_PosZ";

        public GravityDirCapsule_PosZ()
            : base(Axis.POS_Z, CommandName, () => { return "+Z"; }, null, () => { return SelsaTo.Properties.Resources.GravityDirection_PosZ; })
        {
        }
    }
    class GravityDirCapsule_NegZ : GravityDirCapsule
    {
        public static string CommandName = "SelsaTo.SetGravityDir_NegZ";

        public GravityDirCapsule_NegZ()
            : base(Axis.NEG_Z, CommandName, () => { return "-Z"; }, null, () => { return SelsaTo.Properties.Resources.GravityDirection_NegZ; })
        {
        }
    }

    /// <summary>
    /// Text-box command for gravity strength: OnUpdate fills the text with the stored strength
    /// formatted in the document's acceleration unit, and the TextChanged handler parses edits back
    /// and stores them.
    /// </summary>
    public class GravityStrengthCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Gravity.Strength";

        public GravityStrengthCapsule()
            : base(CommandName, null, () => SelsaTo.Properties.Resources.GravityStrengthHint, "Ribbon Simulation", "Settings")
        { }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);

            // Subscribed in OnInitialize so edits to the command's text reach Command_TextChanged.
            command.TextChanged += Command_TextChanged;
        }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = sim != null;

            // The text is refreshed on each update only while a simulation is active; otherwise
            // this method leaves it unchanged.
            if (command.IsEnabled)
            {
                SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(sim.Document);
                SetText(command, sim.Document, wrapper);
            }
        }

        /// <summary>
        /// Returns silently without an active window, document or simulation. The text is read from
        /// base.Command rather than the sender, and the strength is stored only when parsing
        /// succeeds.
        /// </summary>
        private void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            Window window = Window.ActiveWindow;
            if (window == null)
            {
                return;
            }

            Document doc = window.Document;
            if (doc == null)
            {
                return;
            }

            if (SimulationController.ActiveSimulationOrNull == null)
            {
                return;
            }

            SimulationWrapper wrapper = StructureUtils.LoadSimulationWrapper(doc);

            string[] splt = base.Command.Text.Split(new char[] { ' ' });
            double value;
            // Parsing uses the document's acceleration unit and GravityInterval; when TryParse
            // returns false nothing is stored.
            if (UnitHelper.TryParse(base.Command.Text, new AccelerationMeasurementUnit(doc.Units), out value, SelsaTo.Utils.Physics.Interval.GravityInterval))
            {
                // The assignment runs as a task named by the ChangeGravity resource through
                // ExecuteTask.
                SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.ChangeGravity, new Task(() => wrapper.GravityStrength = value), false);
            }

            // Runs whether or not parsing succeeded, so rejected input is overwritten with the
            // value read from the wrapper and accepted input is shown in the unit's formatting.
            SetText(base.Command, doc, wrapper);
        }

        /// <summary>
        /// Builds the unit from the document's current units on each call, so a change of document
        /// units shows at the next refresh.
        /// </summary>
        private void SetText(SpaceClaim.Api.V251.Command command, Document doc, SimulationWrapper wrapper)
        {
            AccelerationMeasurementUnit mu = new AccelerationMeasurementUnit(doc.Units);
            command.Text = mu.Format(wrapper.GravityStrength);
        }
    }

    /// <summary>
    /// Always visible and unchecked; enabled only with an active simulation. Executing closes any
    /// active tool, then asks a Yes/No question and clears the simulation only on Yes.
    /// </summary>
    public class ClearSimulationDataCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ClearSimulationData";

        public ClearSimulationDataCapsule()
            : base(CommandName, () => SelsaTo.Properties.Resources.ClearSimulationDataText,
            Resources.Body16x16Image, () => SelsaTo.Properties.Resources.ClearSimulationDataHint,
            "Ribbon Simulation", "simulation-settings")
        { }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);

            if (SimulationController.ActiveSimulationOrNull != null)
            {
                command.IsChecked = false;
                command.IsEnabled = true;
                command.IsVisible = true;
                return;
            }

            command.IsChecked = false;
            command.IsEnabled = false;
            command.IsVisible = true;
        }

        protected override void OnExecute(SpaceClaim.Api.V251.Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            if (sim != null)
            {
                // The tool is closed before the prompt, so it stays closed even when the user
                // answers No.
                if (Window.ActiveWindow.ActiveTool != null)
                {
                    Window.ActiveWindow.ActiveTool.Close();
                }

                if (System.Windows.Forms.MessageBox.Show(SelsaTo.Properties.Resources.ClearSimulationMessage, SelsaTo.Properties.Resources.ClearSimulationText, MessageBoxButtons.YesNo) ==
                    System.Windows.Forms.DialogResult.Yes)
                {
                    sim.Clear();
                }
            }
        }
    }
}
