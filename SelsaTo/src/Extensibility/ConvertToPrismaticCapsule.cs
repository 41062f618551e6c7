/*
 * Commands that change the joint type of the selected joints. The base class keeps a target type,
 * which is written to each selected joint and also picks the command's image. OnUpdate shows the
 * command only when some selected joint has a different type. OnExecute then assigns the type to
 * every selected joint. The three subclasses differ only in passing the fixed types 0, 1 and 2
 * with their own name, text and hint.
 */
using System;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using System.Drawing;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Changes the type of every selected joint to m_type, which also picks the command's image
    /// from ConstraintWrapper.ImageList.
    /// </summary>
    class ConvertConstraintCapsule : TranslationCommandCapsule
    {
        private int m_type;

        /// <summary>
        /// type must be a valid index into ConstraintWrapper.ImageList, because the base
        /// constructor reads the image before m_type is assigned.
        /// </summary>
        public ConvertConstraintCapsule(int type, string name, Func<string> text, Func<string> hint)
            : base(name, text, ConstraintWrapper.ImageList[type], hint)
        {
            m_type = type;
        }

        protected override void OnExecute(SpaceClaim.Api.V251.Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            SpaceClaim.Api.V251.Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
            if (window != null)
            {
                DynamicsObjectsSelection dynSel = StructureUtils.LoadDynamicsObjectsSelection(window);
                foreach (ConstraintWrapper cw in dynSel.Constraints)
                {
                    // Every selected joint is assigned, including those already of this type.
                    cw.CType = m_type;
                }
            }
        }

        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);

            // IsChecked is cleared on every update, so these commands never show as checked.
            command.IsChecked = false;

            SpaceClaim.Api.V251.Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
            if (window != null)
            {
                DynamicsObjectsSelection dynSel = StructureUtils.LoadDynamicsObjectsSelection(window);
                foreach (ConstraintWrapper cw in dynSel.Constraints)
                {
                    // The command shows only when at least one selected joint has a different
                    // type, and is disabled while the document is locked.
                    if (cw.CType != m_type)
                    {
                        // The window null test always passes at this point, so the document's lock
                        // state alone decides IsEnabled.
                        command.IsEnabled = (window != null) && !window.Document.IsLocked;
                        command.IsVisible = true;
                        return;
                    }
                }
            }
            // Reached with no active window, an empty selection, or every joint already of m_type;
            // for example, two selected joints that are both type 1 hide the type 1 command.
            command.IsEnabled = false;
            command.IsVisible = false;
        }
    }

    class ConvertToHingeCapsule : ConvertConstraintCapsule
    {
        public const string CommandName = "SelsaTo.ConvertToHinge";

        public ConvertToHingeCapsule()
            : base(0, CommandName, () => SelsaTo.Properties.Resources.ConvertToHingeText, () => SelsaTo.Properties.Resources.ConvertToHingeHint)
        { }
    }

    class ConvertToPrismaticCapsule : ConvertConstraintCapsule
    {
        public const string CommandName = "SelsaTo.ConvertToPrismatic";

        /// <summary>
        /// The text and hint lambdas read the resource properties each time they are invoked, not
        /// once at construction.
        /// </summary>
        public ConvertToPrismaticCapsule()
            : base(1, CommandName, () => SelsaTo.Properties.Resources.ConvertToPrismaticText, () => SelsaTo.Properties.Resources.ConvertToPrismaticHint)
		{ }
    }

    class ConvertToCylindricalCapsule : ConvertConstraintCapsule
    {
        public const string CommandName = "SelsaTo.ConvertToCylindrical";

        public ConvertToCylindricalCapsule()
            : base(2, CommandName, () => SelsaTo.Properties.Resources.ConvertToCylindricalText, () => SelsaTo.Properties.Resources.ConvertToCylindricalHint)
        { }
    }
}
