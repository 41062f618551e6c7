/*
 * Adds a command button that hands off to whichever ConveyorBeltTool is active in the active
 * window. OnUpdate enables the button only while such a tool is found, and OnExecute calls that
 * tool's from-edges handler.
 */
using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    internal class ConveyorBeltFromEdgesCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ConveyorBeltFromEdges";

        public ConveyorBeltFromEdgesCapsule()
          : base(
            CommandName,
          () => Resources.ConveyorBeltToolText,
          Resources.OkButton48,
            () => Resources.ConveyorBeltToolEdges)
        { }

        protected override void OnUpdate(Command command)
        {
            command.IsEnabled = ConveyorBeltTool != null;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            ConveyorBeltTool.ConveyorBeltCapsuleFromEdgesExecuted(); 
        }

        /// <summary>
        /// The tool is looked up again from Window.ActiveWindow on every access. It is null when
        /// there is no active window or when the active tool is of another type.
        /// </summary>
        private static ConveyorBeltTool ConveyorBeltTool
        {
            get
            {
                Window window = Window.ActiveWindow;
                return (window != null) ? window.ActiveTool as ConveyorBeltTool : null;
            }
        }
    }
}
