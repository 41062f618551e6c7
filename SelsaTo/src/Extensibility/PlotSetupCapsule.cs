/*
 * Hosts the PlotSetup WPF panel in a fixed-border form, toggled from the plot ribbon, and opens
 * the simulation's plot container whenever the form is shown. OnInitialize builds the host, the
 * form and the event wiring, then shows and hides the form once under the main window; the panel
 * is resized by its DPI scale when it loads. The window hides when the active window changes and
 * before the tracked simulation plays. SetSelection lets other commands, such as the curve-adding
 * one, select figures and curves in the panel by Id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using IWin32Window = System.Windows.Forms.IWin32Window;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    class PlotSetupCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.PlotSetup";
        private PlotSetup m_plotSetup;
        private System.Windows.Forms.Form m_plotSetupWindow;
        private ElementHost m_host;
        /// <summary>
        /// The controller whose BeforePlay this capsule is subscribed to; kept so the handler can
        /// be removed when another controller becomes active.
        /// </summary>
        private SimulationController m_activeSim;

        public PlotSetupCapsule()
            : base(CommandName, () => Resources.PlotText, Resources.PlotImage, () => Resources.PlotHint, @"Ribbon Plot")
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);

            command.IsWriteBlock = false;
            command.DisabledHint = Resources.NoActiveSimulationDisabledHint;

            m_plotSetup = new PlotSetup();
            m_host = new ElementHost();
            m_host.Child = m_plotSetup;
            // Sizing waits for Loaded, when ScaleFactor is known; for example, a factor of 1.5
            // gives a 900 by 900 host and window. m_plotSetupWindow is assigned further down, and
            // Loaded only fires after the form is shown.
            m_plotSetup.Loaded += new System.Windows.RoutedEventHandler((a, b) =>
            {
                double _DPI = this.m_plotSetup.ScaleFactor;
                m_host.Size = new System.Drawing.Size((int)(600 * _DPI), (int)(600 * _DPI));
                m_plotSetupWindow.Size = m_host.Size;
            });
            
            m_plotSetupWindow = new System.Windows.Forms.Form();
            m_host.Parent = m_plotSetupWindow;
            m_plotSetupWindow.VisibleChanged += new EventHandler(m_plotSetupWindow_VisibleChanged);

            // With no maximize, minimize or control box and a fixed single border, the frame
            // offers no way to resize or close the form; only the command toggles it.
            m_plotSetupWindow.MaximizeBox = false;
            m_plotSetupWindow.MinimizeBox = false;
            m_plotSetupWindow.ControlBox = false;
            m_plotSetupWindow.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            // TopMost is set only when ForceTopMost matches the OS version; otherwise it keeps its
            // default.
            if (ForceTopMost)
            {
                m_plotSetupWindow.TopMost = true;
            }
            m_plotSetupWindow.ShowInTaskbar = false;

            // This runs before Loaded, so the logged sizes are the ones from before DPI scaling.
            Logger.Info(null, "NewPLotCapsule sizes: "
                + "PlotSetupDesired: (" + m_plotSetup.DesiredSize.Width + ", " + m_plotSetup.DesiredSize.Height + ") "
                + "PlotSetupRender: (" + m_plotSetup.RenderSize.Width + ", " + m_plotSetup.RenderSize.Height + ") "
                + "Host: (" + m_host.Size.Width + ", " + m_host.Size.Height + ") "
                + "Window: (" + m_plotSetupWindow.Size.Width + ", " + m_plotSetupWindow.Size.Height + ")"
                );

            SpaceClaim.Api.V251.Window.ActiveWindowChanged += new EventHandler<EventArgs>(Window_ActiveWindowChanged);
            SimulationController.ActiveSimulationControllerChanged += new EventHandler(SimulationController_ActiveSimulationControllerChanged);
          
            AddIn.ExecuteWindowsFormsCode(() =>
            {
                IWin32Window _mainApp = SpaceClaim.Api.V251.Application.MainWindow;
                m_plotSetupWindow.Show(_mainApp);
                m_plotSetupWindow.Visible = false;
            });
        }

        private static bool ForceTopMost
        {
            get
            {
                return Environment.OSVersion.Version == new Version(6, 1);
            }
        }

        private void m_plotSetupWindow_VisibleChanged(object sender, EventArgs e)
        {
            m_plotSetup.ParentClosing();
        }

        private void SimulationController_ActiveSimulationControllerChanged(object sender, EventArgs e)
        {
            // Unsubscribe from the previous controller before switching so that only the current
            // one's BeforePlay hides the window; a new EventHandler for the same method removes
            // the earlier one because delegates compare by target and method.
            if (m_activeSim != null)
            {
                m_activeSim.BeforePlay -= new EventHandler(m_activeSim_BeforePlay);
            }

            m_activeSim = SimulationController.ActiveSimulationOrNull;

            if (m_activeSim != null)
            {
                m_activeSim.BeforePlay += new EventHandler(m_activeSim_BeforePlay);
            }
            m_plotSetup.Update();
        }

        private void m_activeSim_Changed(object sender, ChangedEventArgs e)
        {
            m_plotSetup.UpdateAllComponents();
        }

        private void m_activeSim_BeforePlay(object sender, EventArgs e)
        {
            m_plotSetupWindow.Visible = false;
        }

        private void Window_ActiveWindowChanged(object sender, EventArgs e)
        {
            m_plotSetupWindow.Visible = false;
        }

        /// <summary>
        /// Converts the curves to their Id strings, the form PlotSetup.SetSelection takes; an empty
        /// list passes no ids.
        /// </summary>
        public void SetSelection(IPlotFigure figure, List<IPlotCurve> curves)
        {
            List<String> curveIds = new List<String>();
            foreach (IPlotCurve curve in curves)
            {
                curveIds.Add(curve.Id);
            }
            m_plotSetup.SetSelection(figure, curveIds);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            command.IsEnabled = SimulationController.IsCurrentActivated();
            command.IsChecked = IsActive;
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // Unlike the Excel and FMI panels, the window is moved under the button on every
            // execution, including when it is being hidden.
            m_plotSetupWindow.Location = new Point(buttonRect.Left, buttonRect.Bottom);
            m_plotSetupWindow.Visible = !m_plotSetupWindow.Visible;

            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            // The plot container is opened only when the window has just become visible.
            if (controller != null && m_plotSetupWindow.Visible)
            {
                controller.PlotContainer.Open(controller);
            }

            // ParentVisible is kept in step with the form before the refresh, and the fuzzy search
            // is closed whenever the panel is hidden.
            m_plotSetup.ParentVisible = m_plotSetupWindow.Visible;
            m_plotSetup.UpdateAllComponents();
            if (m_plotSetupWindow.Visible == false)
            {
                m_plotSetup.CloseFuzzySearch();
            }

            OnUpdate(command);
        }

        public bool IsActive
        {
            get
            {
                return m_plotSetupWindow != null && !m_plotSetupWindow.IsDisposed
                    && m_plotSetupWindow.Visible;
            }
        }

        public PlotSetup PlotSetup
        {
            get { return m_plotSetup; }
        }
    }
}
