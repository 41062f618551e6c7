/*
 * Shows a legend for the granular coloring mode in a tab on the tool properties panel, bound to a
 * command that is enabled only with a granular license, an active window and an active simulation.
 * ShowLegend builds the legend view and its tab through AddIn.ExecuteWindowsFormsCode. The update
 * handler and HideLegend remove the tab when the current mode has no legend.
 */
using System.Collections.Generic;
using System.Threading;
using agx;
using SelsaTo.Gui;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using Window = SpaceClaim.Api.V251.Window;

namespace SelsaTo.GranularColoring
{
    public class ColorByNssPropertyPanelCapsule : TranslationCommandCapsule
    {
        private DynamicsElementHost m_legendForm;
        private PanelTab m_tab;
        public const string CommandName = "SelsaTo.GranularColoring.Panel";

        public ColorByNssPropertyPanelCapsule() : base(CommandName, () => "",
            null, () => "")
        {
        }

        /// <summary>
        /// True only for the MaxImpactEnergy and Velocity modes; other modes get no legend.
        /// </summary>
        public static bool ShouldShowLegend
        {
            get { return GranularColorViewModel.GranularColorMode.MaxImpactEnergy == GranularColorViewModel.Mode 
                         || GranularColorViewModel.GranularColorMode.Velocity == GranularColorViewModel.Mode; }
        }

        protected override void OnUpdate(Command command)
        {
            var win = Window.ActiveWindow;
            command.IsEnabled = LicenseControl.IsGranularEnabled && win != null
                && SimulationController.ActiveSimulationOrNull != null; // Enable command if graphical view is present
            // Switching to any other mode closes an open legend the next time the command updates.
            if (!ShouldShowLegend)
            {
                HideLegend();
            }
        }

        public void ShowLegend(List<LegendModel.Legend> legends)
        {
            AddIn.ExecuteWindowsFormsCode(new ThreadStart(() =>
            {
                var legendModel = new LegendModel(legends);
                var legendView = new LegendView() {DataContext = legendModel};
                m_legendForm = new DynamicsElementHost
                    {
                        Child = legendView
                    };

                var command = Command.GetCommand(CommandName);
                // Closing the previous tab first keeps a single legend tab, so a repeat call
                // replaces it.
                m_tab?.Close();
                m_tab = PanelTab.Create(command, m_legendForm, Panel.ToolProperties);

                // Modes other than these two leave Command.Text as it was.
                switch (GranularColorViewModel.Mode)
                {
                    case GranularColorViewModel.GranularColorMode.Velocity:
                        Command.Text = $"NSS Max Velocity, m/s";
                        break;
                    case GranularColorViewModel.GranularColorMode.MaxImpactEnergy:
                        Command.Text = $"NSS Max Impact Energy, J";
                        break;
                }

                Command.Hint = "";
                Command.IsVisible = true;

                m_tab.Activate();
            }));
        }

        public void HideLegend()
        {
            Command.IsVisible = false;
            // The null-conditional makes this harmless when no tab is open, and nulling m_tab
            // stops a later ShowLegend from closing the same tab again.
            m_tab?.Close();
            m_tab = null;
        }
    }
}
