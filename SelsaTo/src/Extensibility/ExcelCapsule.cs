/*
 * Holds three ribbon commands for the Excel link. ExcelCapsule hosts the ExcelSetup WPF panel in a
 * borderless Windows Forms window, toggles it below its ribbon button, and forwards
 * simulation-controller changes to the panel. Its static members carry the start request:
 * NewExcelDocumentCapsule and OpenExcelDocumentCapsule first call ShouldStartNewExcel, then set
 * FileName and ShouldDestroySimulation, and run StartExcel on a new thread, which attaches a fresh
 * ExcelApplication to the active controller. All three commands hide themselves when
 * ExcelApplication.HasExcel is false and disable themselves when there is no active simulation.
 */
using System;
using System.Drawing;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Threading;
using IWin32Window = System.Windows.Forms.IWin32Window;
using ExecutionContext = SpaceClaim.Api.V251.ExecutionContext;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    public class ExcelCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.OpenExcel";
        private ExcelSetup m_excelSetup;
        private Form m_excelSetupWindow;
        private ElementHost m_host;
        /// <summary>
        /// Static so that the parameterless StartExcel thread entry can read the file chosen by
        /// whichever command started it; NewExcelDocumentCapsule sets it to an empty name.
        /// </summary>
        private static string s_fileName = "";
        /// <summary>
        /// Read by StartExcel to decide whether to destroy the current simulation before attaching
        /// Excel; both start commands set it to true.
        /// </summary>
        private static bool s_shouldDestroySimulation = true;

        public ExcelCapsule()
            : base(CommandName, () => Resources.ExcelText, Resources.Excel, () => Resources.ExcelHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);

            // With IsWriteBlock false, OnExecute is not wrapped in a document write block; it only
            // changes window state.
            command.IsWriteBlock = false;
            command.DisabledHint = Resources.NoActiveSimulationDisabledHint;

            // The WPF panel sits in an ElementHost fixed at 500 by 350, and the borderless form
            // takes the same size so the panel fills it.
            m_excelSetup = new ExcelSetup();
            m_host = new ElementHost();
            m_host.Child = m_excelSetup;
            m_host.Size = new Size(500, 350);

            m_excelSetupWindow = new Form();
            m_host.Parent = m_excelSetupWindow;
            m_excelSetupWindow.FormBorderStyle = FormBorderStyle.None;
            m_excelSetupWindow.Size = m_host.Size;
            m_excelSetupWindow.ShowInTaskbar = false;

            // These are static events subscribed on each initialization; one handler refreshes the
            // panel for a new controller and the other hides the window when the active window
            // changes.
            SimulationController.ActiveSimulationControllerChanged += new EventHandler(SimulationController_ActiveSimulationControllerChanged);
            SpaceClaim.Api.V251.Window.ActiveWindowChanged += new EventHandler<EventArgs>(Window_ActiveWindowChanged);
            m_excelSetupWindow.VisibleChanged += new EventHandler(m_excelSetupWindow_VisibleChanged);

            // Showing the form once with the main window as owner and hiding it straight away
            // creates it on the Windows Forms thread, so later executions only flip Visible.
            AddIn.ExecuteWindowsFormsCode(() =>
            {
                IWin32Window _mainApp = SpaceClaim.Api.V251.Application.MainWindow;
                m_excelSetup.ParentControl = m_excelSetupWindow;
                m_excelSetupWindow.Show(_mainApp);
                m_excelSetupWindow.Visible = false;
            });
        }

        /// <summary>
        /// Runs on every visibility change, whether the form is being shown or hidden.
        /// </summary>
        private void m_excelSetupWindow_VisibleChanged(object sender, EventArgs e)
        {
            m_excelSetup.ParentClosing();
        }

        private void SimulationController_ActiveSimulationControllerChanged(object sender, EventArgs e)
        {
            m_excelSetup.NewSimulationController();
        }

        private void Window_ActiveWindowChanged(object sender, EventArgs e)
        {
            m_excelSetupWindow.Visible = false;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            // Without Excel the command is hidden as well as disabled; with Excel but no
            // controller it stays visible, disabled and unchecked.
            if (ExcelApplication.HasExcel)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    command.IsEnabled = true;
                }
                else
                {
                    command.IsEnabled = false;
                    command.IsChecked = false;
                }
            }
            else
            {
                command.IsVisible = false;
                command.IsEnabled = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {   
            if (SimulationController.ActiveSimulationOrNull != null)
            {
                // Only when the form is about to be shown is it placed under the clicked button
                // (its left edge, its bottom edge) and then passed to
                // MoveClippedFormToSpaceClaimScreen; hiding keeps the previous position.
                if (!m_excelSetupWindow.Visible)
                {
                    m_excelSetupWindow.Location = new Point(buttonRect.Left, buttonRect.Bottom);

                    SpaceClaimFormUtils.MoveClippedFormToSpaceClaimScreen(m_excelSetupWindow);
                }

                // After the toggle the panel is refreshed and OnUpdate is rerun so the command
                // state matches straight away.
                m_excelSetupWindow.Visible = !m_excelSetupWindow.Visible;
                m_excelSetup.UpdateAllComponents();
                this.OnUpdate(command);
            }
        }

        public void UpdateExcelSetup()
        {
            m_excelSetup.UpdateAllComponents();
        }

        public bool IsActive
        {
            get
            {
                // A form that was never created or has been disposed counts as inactive, and its
                // Visible is not read.
                return m_excelSetupWindow != null && !m_excelSetupWindow.IsDisposed
                    && m_excelSetupWindow.Visible;
            }
        }

        public ExcelSetup ExcelSetup
        {
            get { return m_excelSetup; }
        }

        /// <summary>
        /// Returns true at once when the controller has no Excel link; otherwise it asks the user
        /// with a Yes/No box, and only Yes starts a new link.
        /// </summary>
        public static bool ShouldStartNewExcel(SimulationController controller)
        {
            if (controller.ExcelApplication == null)
            {
                return true;
            }
            else
            {
                return MessageBox.Show(Resources.ExcelAlreadyConnectedText, Resources.ExcelText, MessageBoxButtons.YesNo) == DialogResult.Yes;
            }
        }

        public static string FileName
        {
            set { s_fileName = value; }
        }

        public static bool ShouldDestroySimulation
        {
            set { s_shouldDestroySimulation = value; }
        }

        /// <summary>
        /// Thread entry with no parameters, so FileName and ShouldDestroySimulation must be set
        /// before the thread starts. If the ExcelApplication constructor throws, the link is reset
        /// to null and the error names the file. If it is built but IsValid returns false, the link
        /// is kept and only an error is logged.
        /// </summary>
        public static void StartExcel()
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null)
            {
                if (s_shouldDestroySimulation)
                {
                    controller.DestroySimulation();
                }

                try
                {
                    controller.ExcelApplication = new ExcelApplication(controller, s_fileName);
                    if (!controller.ExcelApplication.IsValid())
                    {
                        Logger.ErrorUser(controller.Document, Resources.ExcelLoadErrorText);
                    }
                }
                catch (Exception)
                {
                    controller.ExcelApplication = null;
                    Logger.ErrorUser(controller.Document, Resources.CouldNotOpenExcelFile + " " + s_fileName);
                }
            }
        }
    }


    /// <summary>
    /// Starts Excel with an empty file name, after the user agrees to replace any existing link.
    /// </summary>
    public class NewExcelDocumentCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.NewExcelDocument";

        public NewExcelDocumentCapsule()
            : base(CommandName, () => Resources.NewExcelDocumentText, Resources.NewExcel, () => Resources.NewExcelDocumentHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);

            command.IsWriteBlock = false;
            command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            if (ExcelApplication.HasExcel)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    command.IsEnabled = true;
                }
                else
                {
                    command.IsEnabled = false;
                    command.IsChecked = false;
                }
            }
            else
            {
                command.IsVisible = false;
                command.IsEnabled = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null && ExcelCapsule.ShouldStartNewExcel(controller))
            {
                ExcelCapsule.FileName = "";
                ExcelCapsule.ShouldDestroySimulation = true;
                // StartExcel runs on its own thread, so OnExecute returns before Excel is
                // attached.
                Thread driver = new Thread(ExcelCapsule.StartExcel);
                driver.Start();
            }
        }
    }


    public class OpenExcelDocumentCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.OpenExcelDocument";

        public OpenExcelDocumentCapsule()
            : base(CommandName, () => Resources.OpenExcelDocumentText, Resources.OpenExcel, () => Resources.OpenExcelDocumentHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);

            command.IsWriteBlock = false;
            command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            if (ExcelApplication.HasExcel)
            {
                SimulationController controller = SimulationController.ActiveSimulationOrNull;
                if (controller != null)
                {
                    command.IsEnabled = true;
                }
                else
                {
                    command.IsEnabled = false;
                    command.IsChecked = false;
                }
            }
            else
            {
                command.IsVisible = false;
                command.IsEnabled = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller != null && ExcelCapsule.ShouldStartNewExcel(controller))
            {
                // Nothing happens unless the dialog returns OK; the chosen path is passed on
                // through the static FileName.
                OpenFileDialog ofd = new OpenFileDialog();

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    ExcelCapsule.FileName = ofd.FileName;
                    ExcelCapsule.ShouldDestroySimulation = true;
                    Thread driver = new Thread(ExcelCapsule.StartExcel);
                    driver.Start();
                }
            }
        }
    }
}
