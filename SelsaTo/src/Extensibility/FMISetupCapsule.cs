/*
 * Toggles a borderless window that hosts the FMISetup WPF panel, built the same way as the Excel
 * panel. During OnInitialize the form is created, shown once under the main window and then
 * hidden; after that, each execution flips its visibility. The command needs developer licensing,
 * an active window and an activated simulation, and its checked state shows whether the window is
 * open.
 */
using System;
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using IWin32Window = System.Windows.Forms.IWin32Window;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    class FMISetupCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.FMISetup";
        private FMISetup m_fmiSetup;
        private Form m_fmiSetupWindow;
        private ElementHost m_host;

        /// <summary>
        /// The caption is the fixed text "FMI" rather than a resource string.
        /// </summary>
        public FMISetupCapsule()
            : base(CommandName, () => "FMI", Resources.PlotImage, () => Resources.FMIHint, @"Ribbon Plot")
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);

            command.IsWriteBlock = false;
            command.DisabledHint = Resources.NoActiveSimulationDisabledHint;

            m_fmiSetup = new FMISetup();
            m_host = new ElementHost();
            m_host.Child = m_fmiSetup;
            // The host is 800 by 350, wider than the Excel panel, and the form copies that size.
            m_host.Size = new Size(800, 350);

            m_fmiSetupWindow = new Form();
            m_host.Parent = m_fmiSetupWindow;
            m_fmiSetupWindow.FormBorderStyle = FormBorderStyle.None;
            m_fmiSetupWindow.Size = m_host.Size;
            m_fmiSetupWindow.ShowInTaskbar = false;

            SimulationController.ActiveSimulationControllerChanged += new EventHandler(SimulationController_ActiveSimulationControllerChanged);
            SpaceClaim.Api.V251.Window.ActiveWindowChanged += new EventHandler<EventArgs>(Window_ActiveWindowChanged);
            m_fmiSetupWindow.VisibleChanged += new EventHandler(m_fmiSetupWindow_VisibleChanged);

            // Showing and then hiding on the Windows Forms thread creates the form with the main
            // window as its owner before any toggle happens.
            AddIn.ExecuteWindowsFormsCode(() =>
            {
                IWin32Window _mainApp = SpaceClaim.Api.V251.Application.MainWindow;
                m_fmiSetup.ParentControl = m_fmiSetupWindow;
                m_fmiSetupWindow.Show(_mainApp);
                m_fmiSetupWindow.Visible = false;
            });
        }

        private void m_fmiSetupWindow_VisibleChanged(object sender, EventArgs e)
        {
            m_fmiSetup.ParentClosing();
        }

        /// <summary>
        /// Lets the panel reload for whichever simulation controller has become active.
        /// </summary>
        private void SimulationController_ActiveSimulationControllerChanged(object sender, EventArgs e)
        {
            m_fmiSetup.NewSimulationController();
        }

        /// <summary>
        /// Switching windows always hides the panel.
        /// </summary>
        private void Window_ActiveWindowChanged(object sender, EventArgs e)
        {
            m_fmiSetupWindow.Visible = false;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SpaceClaim.Api.V251.Window _window = SpaceClaim.Api.V251.Window.ActiveWindow;
            if (LicenseControl.IsDeveloperEnabled)
            {
                // With no active window the method returns before touching IsEnabled or IsChecked,
                // so both keep their previous values.
                if (_window == null)
                {
                    return;
                }
                command.IsEnabled = _window != null && SimulationController.IsCurrentActivated();
                command.IsChecked = IsActive;
            }
            else
            {
                // Without developer licensing only IsEnabled is cleared; IsChecked is left as it
                // was.
                command.IsEnabled = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // The window is positioned under the button only when it is about to appear.
            if (!m_fmiSetupWindow.Visible)
            {
                m_fmiSetupWindow.Location = new Point(buttonRect.Left, buttonRect.Bottom);

                SpaceClaimFormUtils.MoveClippedFormToSpaceClaimScreen(m_fmiSetupWindow);
            }

            m_fmiSetupWindow.Visible = !m_fmiSetupWindow.Visible;
            m_fmiSetup.UpdateAllComponents();
            this.OnUpdate(command);
        }

        public void UpdateFMISetup()
        {
            m_fmiSetup.UpdateAllComponents();
        }

        public bool IsActive
        {
            get
            {
                // Reports false for a missing or disposed form before reading Visible.
                return m_fmiSetupWindow != null && !m_fmiSetupWindow.IsDisposed
                    && m_fmiSetupWindow.Visible;
            }
        }

        public FMISetup FMISetup
        {
            get { return m_fmiSetup; }
        }
    }
}
