/*
 * Two combo-box commands for the constraint tool: one picks the constraint type from five
 * localized names, the other picks the solver type from three. Each fills its fixed list at
 * initialization and, whenever Options raises CultureChanged, rebuilds the names in the same order
 * while keeping the selected position. The selection is exposed as an integer looked up through
 * typeArray or solverTypeArray.
 */
using System;
using System.Collections.Generic;

using SelsaTo.Utils.Physics;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using static SelsaTo.Wrappers.V1.ConstraintWrapper;

namespace SelsaTo.Extensibility
{
    public class ConstraintTypeComboBoxCapsule : TranslationCommandCapsule
    {
        public const string commandName = "SelsaTo.ConstraintTool.ConstraintType";
        /// <summary>
        /// The subscription is made in the constructor, so the handler can fire before any command
        /// exists.
        /// </summary>
        public ConstraintTypeComboBoxCapsule() : base(commandName, null, () => Properties.Resources.ConstraintTypeHint) => Options.CultureChanged += Options_CultureChanged;

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.ControlState = ComboBoxState.CreateFixed(typeStringList);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
        }
        private void Options_CultureChanged(object sender, EventArgs e)
        {
            // A culture change can arrive before the command exists, and then there is nothing to
            // relabel.
            if (Command == null)
            {
                return;
            }
            // This order must stay hinge, prismatic, cylindrical, lock, ball joint, because the
            // selection is carried over by position.
            typeStringArray = new string[] { Properties.Resources.HingeType, Properties.Resources.PrismaticType, Properties.Resources.CylindricalType, Properties.Resources.LockType, Properties.Resources.BallJointType };
            typeStringList = new List<string>(typeStringArray);
            ComboBoxState compBoxState = (ComboBoxState)Command.ControlState;
            // Passing the old SelectedIndex keeps the same entry selected; for example, index 1
            // stays the prismatic entry in the new language.
            Command.ControlState = ComboBoxState.CreateFixed(typeStringList, compBoxState.SelectedIndex);
        }

        public int SelectedType
        {
            get
            {
                ComboBoxState compBoxState = (ComboBoxState)Command.ControlState;
                // Returns typeArray's entry for the selected position, not the position itself.
                return typeArray[compBoxState.SelectedIndex];
            }
            set
            {
                // Treats value as a list index. Values at or past the array length, or equal to
                // the current selection, leave the control state untouched, which avoids replacing
                // it needlessly.
                if (value < typeStringArray.Length && ((ComboBoxState)Command.ControlState).SelectedIndex != value) { Command.ControlState = ComboBoxState.CreateFixed(typeStringArray, value); }
            }
        }
    }

    public class ConstraintSolverTypeComboBoxCapsule : TranslationCommandCapsule
    {
        private const string commandName = "SelsaTo.ConstraintTool.ConstraintSolverType";
        public ConstraintSolverTypeComboBoxCapsule() : base(commandName, null, () => Properties.Resources.ConstraintSolverTypeHint) => Options.CultureChanged += Options_CultureChanged;

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            command.ControlState = ComboBoxState.CreateFixed(solverTypeStringList);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
        }
        private void Options_CultureChanged(object sender, EventArgs e)
        {
            if (Command == null)
            {
                return;
            }
            // This order must match the positions read through solverTypeArray, since the selected
            // index is kept across the rebuild.
            solverTypeStringArray = new string[] { Properties.Resources.DirectSolverType, Properties.Resources.IterativeSolverType, Properties.Resources.DirectAndIterativeSolverType };
            solverTypeStringList = new List<string>(solverTypeStringArray);
            ComboBoxState compBoxState = (ComboBoxState)Command.ControlState;
            Command.ControlState = ComboBoxState.CreateFixed(solverTypeStringList, compBoxState.SelectedIndex);
        }

        public int SelectedSolverType
        {
            get
            {
                ComboBoxState compBoxState = (ComboBoxState)Command.ControlState;
                // Returns solverTypeArray's entry for the selected position, not the position
                // itself.
                return solverTypeArray[compBoxState.SelectedIndex];
            }
            set
            {
                // Unlike SelectedType, this replaces the state on every set, with no range or
                // equality check.
                Command.ControlState = ComboBoxState.CreateFixed(solverTypeStringArray, value);
            }
        }
    }
}
