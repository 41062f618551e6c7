/*
 * Supplies the cable commands for the SpaceClaim ribbon. The main cable command opens one of two
 * tools, depending on the current selection. The attach-to-world and remove-attachment commands
 * only forward to a CableAttachmentTool, and only when one is the active tool of the active
 * window. The four attachment-type commands share an abstract base that makes them act as a radio
 * group: they reach every sibling through ModificationManager, uncheck all four, then check the
 * one pressed and tell the active attachment tool.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
	public class CableToolCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.CableTool";

		/// <summary>
		/// Label and hint are passed as delegates, so the resource strings are read when the base
		/// calls them, not fixed here; the image is passed directly.
		/// </summary>
		public CableToolCapsule() : base( commandName:CommandName
									    , label: () => Resources.CableToolText
		                                , image: Resources.CableImage
		                                , hint: () => Resources.CableToolHint
		                                )
		{ }

        /// <summary>
        /// Visibility depends only on the license flag, while enabling also needs an active window
        /// and an active simulation. The button stays checked while any of the three cable tools is
        /// active, so it stays highlighted after OnExecute switches between them.
        /// </summary>
        protected override void OnUpdate(Command command)
		{
			Window window = Window.ActiveWindow;
			SimulationController simCtrl = SimulationController.ActiveSimulationOrNull;
			command.IsVisible = LicenseControl.IsCableSupportEnabled;
			command.IsEnabled = LicenseControl.IsCableSupportEnabled && window != null && simCtrl != null;
			command.IsChecked = window != null &&
			(window.ActiveTool is CableCreationTool ||
			window.ActiveTool is CableAttachmentCreationTool ||
			window.ActiveTool is CableAttachmentTool);
		}

		protected override void OnExecute( Command command
										 , ExecutionContext context
										 , Rectangle buttonRect)
		{
		    DynamicsObjectsSelection selection = StructureUtils.LoadActiveDynamicsObjectsSelection();

            // A single selected object that yields at least one cable opens the attachment tool.
            // For example, one selected cable opens CableAttachmentCreationTool, while an empty
            // selection or two selected cables opens CableCreationTool.
            if (selection.Cables.Count > 0 && selection.HasSingleSelection)
			{
				Window.ActiveWindow.SetTool(new CableAttachmentCreationTool());
			}
			else
			{
				Window.ActiveWindow.SetTool(new CableCreationTool());
			}
		}
	}

	public class CableAttachToWorldCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.CableTool.AttachmentToWorld";

		public CableAttachToWorldCapsule() : base( commandName:CommandName
									             , label: () => Resources.CableToolAttachToWorldText
		                                         , image: Resources.KeyframeImage
		                                         , hint: () => Resources.CableToolAttachToWorldHint
		                                         )
		{ }

        /// <summary>
        /// Does nothing unless the active window's tool is a CableAttachmentTool, so pressing it
        /// from another tool has no effect.
        /// </summary>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
			Window window = Window.ActiveWindow;
			if(window != null)
			{
				CableAttachmentTool cableAttachmentTool = window.ActiveTool as CableAttachmentTool;
				if (cableAttachmentTool != null)
				{
                    // The attachment is placed at the world origin with a null rigid body
                    // argument.
                    cableAttachmentTool.AttachToRigidBody(SpaceClaim.Api.V251.Geometry.Point.Origin, null, true);
				}
			}
        }
    }

	public class CableRemoveAttachmentCapsule : TranslationCommandCapsule
	{
		public const string CommandName = "SelsaTo.CableTool.RemoveAttachment";

		public CableRemoveAttachmentCapsule() : base( commandName:CommandName
									                , label: () => Resources.CableToolRemoveAttachmentText
		                                            , image: Resources.DeleteImage
		                                            , hint: () => Resources.CableToolRemoveAttachmentHint
		                                            )
		{ }

        /// <summary>
        /// Same guard as the attach-to-world command: RemoveAttachment runs only when a
        /// CableAttachmentTool is active.
        /// </summary>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
			Window window = Window.ActiveWindow;
			if (window != null)
			{
				CableAttachmentTool cableAttachmentTool = window.ActiveTool as CableAttachmentTool;
				if (cableAttachmentTool != null)
				{
                    cableAttachmentTool.RemoveAttachment();
				}
			}
        }
    }

	/// <summary>
	/// Base for the four attachment-type buttons; each subclass supplies only a type, a command
	/// name and an icon.
	/// </summary>
	public abstract class CableAttachmentCapsule : TranslationCommandCapsule
	{
		private AttachmentType m_constraintType;

		/// <summary>
		/// Both label and hint come from the translated name of the type. The hint inserts that
		/// name into the SetCableAttachmentToHint format string.
		/// </summary>
		public CableAttachmentCapsule( AttachmentType constraintType
			                         , string commandName
			                         , Image image
			                         ) : base( commandName:commandName
									         , label:() => constraintType.ToTranslatedString()
		                                     , image:image
		                                     , hint:() => string.Format(Resources.SetCableAttachmentToHint, constraintType.ToTranslatedString())
		                                     )
		{
			m_constraintType = constraintType;
		}

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
			Window window = Window.ActiveWindow;
			// Runs after base.OnUpdate, so this enabling rule replaces whatever enabled state the
			// base set.
			command.IsEnabled = window != null && SimulationController.IsCurrentActivated();
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
			// All four siblings are cleared before this command is checked, so exactly one type
			// button ends up checked, even when the same button is pressed twice.
			ModificationManager.CableBallJointAttachmentCapsule.Command.IsChecked = false;
			ModificationManager.CableLockAttachmentCapsule.Command.IsChecked = false;
			ModificationManager.CableHingeAttachmentCapsule.Command.IsChecked = false;
			ModificationManager.CablePrismaticAttachmentCapsule.Command.IsChecked = false;
			command.IsChecked = true;

			Window window = Window.ActiveWindow;
			if( window != null)
			{
				CableAttachmentTool cableAttachmentTool = window.ActiveTool as CableAttachmentTool;
				if (cableAttachmentTool != null)
				{
					// Runs after the check flags change and carries no argument. If no attachment
					// tool is active, only the check state changes.
					cableAttachmentTool.AttachmentTypeChanged();
				}
			}
        }
    }

	public class CableBallJointAttachmentCapsule : CableAttachmentCapsule
	{
		public const string CommandName = "SelsaTo.CableTool.BallJointAttachment";

		public CableBallJointAttachmentCapsule() : base( constraintType:AttachmentType.BallJoint
				                                       , commandName:CommandName
				                                       , Resources.BallJoint48x48Image
		                                               )
		{ }
	}

	public class CableLockAttachmentCapsule : CableAttachmentCapsule
	{
		public const string CommandName = "SelsaTo.CableTool.LockAttachment";

		public CableLockAttachmentCapsule() : base( constraintType:AttachmentType.Lock
				                                  , commandName:CommandName
				                                  , Resources.Lock48x48Image
		                                          )
		{ }
	}

	public class CableHingeAttachmentCapsule : CableAttachmentCapsule
	{
		public const string CommandName = "SelsaTo.CableTool.HingeAttachment";

		public CableHingeAttachmentCapsule() : base( constraintType:AttachmentType.Hinge
				                                   , commandName:CommandName
				                                   , Resources.Hinge48x48Image
		                                           )
		{ }
	}

	public class CablePrismaticAttachmentCapsule : CableAttachmentCapsule
	{
		public const string CommandName = "SelsaTo.CableTool.PrismaticAttachment";

		public CablePrismaticAttachmentCapsule() : base( constraintType:AttachmentType.Prismatic
				                                       , commandName:CommandName
				                                       , Resources.Prismatic48x48Image
		                                               )
		{ }
	}
}
