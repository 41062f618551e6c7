using System;
using System.Windows.Forms;

using SpaceClaim.Api.V251;

using Image = System.Drawing.Image;

namespace SelsaTo
{
    /// <summary>
    /// A window tab of the host that shows one control of the add-in, such as the sequence editor
    /// or the simulation view. The tab is made on demand with the control that CreateForm returns
    /// and is gone when the user closes it; the handler's command gives the tab its title, image
    /// and hint, and executing it shows the tab.
    /// </summary>
    public abstract class DynamicsWindowTabHandler
    {
        protected readonly Command m_command;
        private readonly Func<string> m_textFunc;
        private readonly Func<string> m_hintFunc;
        private WindowTab m_tab;

        /// <summary>
        /// Text and hint are functions so that they follow the user interface language.
        /// </summary>
        protected DynamicsWindowTabHandler(string commandName, Func<string> text, Image image, Func<string> hint)
        {
            m_textFunc = text;
            m_hintFunc = hint;
            m_command = Command.Create(commandName);
            m_command.Image = image;
            UpdateLanguage();
            m_command.Executing += (object sender, CommandExecutingEventArgs e) => ShowIfActiveSimulation();
            Options.CultureChanged += (object sender, EventArgs e) => UpdateLanguage();
        }

        /// <summary>
        /// The command of the tab.
        /// </summary>
        public Command Command => m_command;

        /// <summary>
        /// Makes the control the tab shows.
        /// </summary>
        protected abstract Control CreateForm(SimulationController simulationController);

        /// <summary>
        /// Called after the user closed the tab.
        /// </summary>
        protected virtual void Closed()
        {
        }

        /// <summary>
        /// Called when the tab has been brought to the front.
        /// </summary>
        protected virtual void Activated()
        {
        }

        /// <summary>
        /// True while the tab is open.
        /// </summary>
        public bool IsTabValid()
        {
            return m_tab != null && m_tab.IsValid();
        }

        /// <summary>
        /// Opens the tab for the simulation if it is not open; an open tab is left as it is.
        /// </summary>
        public void Open(SimulationController simulationController)
        {
            if (IsTabValid())
            {
                return;
            }

            WindowTab tab = WindowTab.Create(m_command, CreateForm(simulationController));
            m_tab = tab;
            tab.Closed += (object sender, EventArgs e) =>
            {
                if (m_tab == tab)
                {
                    m_tab = null;
                    Closed();
                }
            };
        }

        /// <summary>
        /// Brings the open tab to the front.
        /// </summary>
        public void Activate()
        {
            if (IsTabValid())
            {
                m_tab.Activate();
                Activated();
            }
        }

        /// <summary>
        /// Opens the tab if needed and brings it to the front.
        /// </summary>
        public void OpenOrActivate(SimulationController simulationController)
        {
            Open(simulationController);
            Activate();
        }

        /// <summary>
        /// Opens and shows the tab for the active simulation; does nothing without one.
        /// </summary>
        public void ShowIfActiveSimulation()
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                OpenOrActivate(simulationController);
            }
        }

        private void UpdateLanguage()
        {
            m_command.Text = m_textFunc != null ? m_textFunc() : "";
            m_command.Hint = m_hintFunc != null ? m_hintFunc() : "";
        }
    }
}
