/*
 * Gathers the simulation objects in the active window's selection, together with those reached
 * from selected design objects, and passes them to the structure view to locate. OnUpdate enables
 * the button only when a simulation is active and that same set is not empty. OnExecute checks the
 * window and simulation again before it builds the list.
 */
using System.Collections.Generic;
using System.Drawing;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Scrolls and expands the simulation structure tree so the selected simulation objects, and
    /// those reached from selected design objects, are visible.
    /// </summary>
    public class LocateInTreeCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.LocateInTree";

        public LocateInTreeCapsule()
            : base(CommandName, () => Resources.LocateInTreeText, () => Resources.LocateInTreeHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
            // The command runs outside a write block: it only reads the selection and moves the
            // tree view.
            command.IsWriteBlock = false;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window window = Window.ActiveWindow;
            command.IsEnabled = window != null && SimulationController.ActiveSimulationOrNull != null
                && StructureUtils.LoadDynamicsObjectsSelection(window).CustomObjectsWithCustomObjectsFromDesignObjects.Count > 0;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Window window = Window.ActiveWindow;
            // These are checked again because the window or simulation can change between the last
            // update and the click.
            if (window == null || SimulationController.ActiveSimulationOrNull == null)
            {
                return;
            }
            // The foreach casts each entry to CustomObject, and the loop copies it into the
            // List<ICustomObject> that Locate takes.
            var customObjects = new List<ICustomObject>();
            foreach (CustomObject customObject in StructureUtils.LoadDynamicsObjectsSelection(window).CustomObjectsWithCustomObjectsFromDesignObjects)
            {
                customObjects.Add(customObject);
            }
            StructureViewWrapper.GetStructureView().Locate(customObjects);
        }
    }
}
