/*
 * Two ribbon commands, a group and a "Store Impacts" button, share one enable rule. A window must
 * be open, the current simulation activated, and an active simulation present with an unlocked
 * document and granular mode on. Visibility depends only on the creative license flag, so either
 * command can be shown while disabled. OnExecute is empty in both, so pressing them runs no code
 * here.
 */
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;

namespace SelsaTo.Extensibility.GranularContactAnalysis
{
    public class GranularContactAnalysisGroupCapsule : CommandCapsule
    {
        public const string CommandName = "SelsaTo.GranularContactAnalysisGroup";
        public GranularContactAnalysisGroupCapsule()
          : base(CommandName, "Contact Analysis Group", Properties.Resources.SettingsImage,
            Properties.Resources.GranularOptionsHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            var controller = SimulationController.ActiveSimulationOrNull;
            // All five conditions must hold; a locked document alone is enough to disable the
            // group.
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated() && controller != null && ! controller.Document.IsLocked && SimulationController.IsCurrentGranularActivated();
            // Visibility ignores the enable state, so with the creative license the group stays
            // visible but greyed out when no simulation is active.
            command.IsVisible = LicenseControl.IsCreativeEnabled;
        }
        protected override void OnInitialize(Command command)
        {
            // IsWriteBlock is cleared, so execution is not set up as a document write; OnExecute
            // changes nothing in any case.
            command.IsWriteBlock = false;
        }
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
        }
    }
    public class GranularContactAnalysisCapsule : CommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowGranularContactAnalysis";
        public GranularContactAnalysisCapsule()
          : base(CommandName, "Store Impacts", Properties.Resources.StoreImpact32x32,
            Properties.Resources.GranularOptionsHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            var controller = SimulationController.ActiveSimulationOrNull;
            // Same rule as the group command above, so the two commands are always enabled
            // together.
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated() && controller != null && ! controller.Document.IsLocked && SimulationController.IsCurrentGranularActivated();
            command.IsVisible = LicenseControl.IsCreativeEnabled;
        }
        protected override void OnInitialize(Command command)
        {
            command.IsWriteBlock = false;
        }
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
        }
    }
}
