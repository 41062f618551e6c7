/*
 * A developer-only check box that flips a static EnableProfiling flag kept in memory rather than
 * in the document. The static field is shared across instances and is reset to false each time an
 * instance is constructed. Visibility requires the developer license, and enabling also needs an
 * active, unlocked simulation.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using System.Drawing;

namespace SelsaTo.Extensibility.GranularOptions
{
    public class EnableTaskProfilingCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularOptions.CheckBoxes.EnableTaskProfiling";
        /// <summary>
        /// Public and static, so it can be read without an instance; it is not saved with any
        /// document.
        /// </summary>
        public static bool EnableProfiling;
        public EnableTaskProfilingCapsule()
            : base(CommandName, () => "Use Task Profiling", null, () => "Click to enable task profiling.")
        {
            EnableProfiling = false;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            var controller = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = controller != null && !controller.Document.IsLocked && LicenseControl.IsDeveloperEnabled;
            command.IsVisible = LicenseControl.IsDeveloperEnabled;
            if (controller != null)
            {
                // Assigned only while a simulation is active; otherwise IsChecked keeps its
                // previous value.
                command.IsChecked = EnableProfiling;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Logger.Info(null, "User clicked 'EnableTaskProfiling'");
            if (command.IsEnabled && Command.IsVisible)
            {
                EnableProfiling = !EnableProfiling;
            }
        }
    }
}
