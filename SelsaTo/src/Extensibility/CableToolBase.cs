using System;
using SpaceClaim.Api.V251;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Allows both the constraint tool and the cable tool to share a selection changed function to show sticky guides.
    /// </summary>
    public abstract class CableToolBase<T> : Tool where T : CableToolBase<T>
    {
        protected abstract void SelectionChanged(object sender, EventArgs e);

        public CableToolBase(InteractionMode modeA, InteractionMode modeB, InteractionMode modeC) : base(modeA, modeB, modeC)
        {

        }
        protected override void OnInitialize()
        {
            // Both handlers stay subscribed until UnregisterEvents runs, because no deactivate
            // callback is used.
            Window.SelectionChanged += SelectionChanged;
            Application.SessionChanged += SessionChanged;
        }

        /// <summary>
        /// SpaceClaim does not have a tool deactivate function.
        /// This is to stop showing sticky guides and it also cleans up event registrations.
        /// </summary>
        private void SessionChanged(object sender, SessionChangedEventArgs e)
        {
            // If another tool has become active or the window is gone, the handlers are detached
            // so they stop showing guides.
            if (Window == null || !(Window.ActiveTool is T))
            {
                UnregisterEvents();
            }
        }

        protected void UnregisterEvents()
        {
            // Window may already be null, so only the application-level handler is certain to be
            // removed.
            if (Window != null)
            {
                Window.SelectionChanged -= SelectionChanged;
            }
            Application.SessionChanged -= SessionChanged;
        }

        protected void SetTool(Tool tool)
        {
            // Handlers are detached before switching tools so that this tool stops reacting to
            // selection changes under the new tool.
            UnregisterEvents();
            if (Window != null)
            {
                Window.SetTool(tool);
            }
        }
    }

}
