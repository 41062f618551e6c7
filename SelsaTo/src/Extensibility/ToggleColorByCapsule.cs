/*
 * Defines the color-by modes, a command that turns rigid-body coloring on or off, and the static
 * ToggleColor event that keeps the color-by commands and their legend panels in step. Executing
 * the command flips RenderRigidBodies on the active controller and then calls DoToggleColor.
 * DoToggleColor raises ToggleColor only when a window and a simulation are active.
 */
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System;
using System.Drawing;

namespace SelsaTo.Extensibility
{
    public enum ColorByType
    {
        NONE,
        RIGID_BODY,
        MOTION_CONTROL,
        MASSPROPERTIES_DURATION,
        GEOMETRY_SHAPE,
        MATERIAL
    }
    public class ToggleColorByCapsule : TranslationCommandCapsule
    {
        public class ToggleEventArgs : EventArgs
        {
            public bool NewState {get;set;}
            public ColorByType ColorByType { get; set; } 
        }

        private const string CommandName = "SelsaTo.ToggleColorBy";

        /// <summary>
        /// Static and shared by all capsules; every ColorByTypeCapsule adds its Toggle handler here
        /// when it is constructed.
        /// </summary>
        public static event EventHandler<ToggleEventArgs> ToggleColor;

        public ToggleColorByCapsule()
            : base(CommandName,
                   () => Resources.ToggleColorByText,
                   Resources.ColorByBodyImage,
                   () => Resources.ToggleColorByHint)
        {
        }
        
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            var active = Window.ActiveWindow;
            var simulationController = SimulationController.ActiveSimulationOrNull;
            
            if (active != null && simulationController != null)
            {
                command.IsVisible = true;
                // Enabled only for an activated simulation whose document is not locked.
                command.IsEnabled = active != null && SimulationController.IsCurrentActivated() && !active.Document.IsLocked;
                command.IsChecked =  simulationController.RenderRigidBodies;
                command.DisabledHint = Resources.LockedDocumentDisabledHint;
            }
            else
            {
                // The command stays visible without a simulation, only disabled and unchecked.
                command.IsVisible = true;
                command.IsEnabled = false;
                command.IsChecked = false;
                command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
            }
        }
        
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            base.OnExecute(command, context, buttonRect);

            var active = Window.ActiveWindow;
            var simulationController = SimulationController.ActiveSimulationOrNull;

            if (active != null && simulationController != null)
            {
                // Flips rendering but leaves ColorByType as it is, so turning colors back on
                // restores the last mode.
                simulationController.RenderRigidBodies = !simulationController.RenderRigidBodies;
                DoToggleColor(this, new ToggleEventArgs() { NewState = simulationController.RenderRigidBodies, ColorByType = simulationController.ColorByType});
            }
        }

        /// <summary>
        /// Ignores the values in toggleEventArgs and raises ToggleColor with new arguments read
        /// from the controller; with no active window or simulation nothing is raised.
        /// </summary>
        internal static void DoToggleColor(object sender, ToggleEventArgs toggleEventArgs)
        {
            var active = Window.ActiveWindow;
            var simulationController = SimulationController.ActiveSimulationOrNull;

            if (active != null && simulationController != null)
            {
                
                ToggleColor?.Invoke(sender, new ToggleEventArgs() { NewState = simulationController.RenderRigidBodies, ColorByType = simulationController.ColorByType });
            }
        }
    }
}
