/*
 * Shows the license entry dialog and the warnings about license limits. OnInitialize binds
 * Ctrl+Shift+U to the command and subscribes to license changes, so a change to the Locked status
 * shows a message box. Show builds a Windows Forms dialog that hosts the WPF license view and its
 * view model, sizes it once the view loads, and shows it modally over the main window. Closing the
 * form clears the stored view and form, so the next Show builds them again. The static helpers log
 * granular limit warnings and can show a dialog whose checkbox turns those popups off.
 */
using System;
using System.Drawing;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Form = System.Windows.Forms.Form;
using WinformControl = System.Windows.Forms.Control;


namespace SelsaTo
{
    using SelsaTo.Gui;
    using System.Collections.Generic;
    using ThreadStart = System.Threading.ThreadStart;

    class EnterLicenseCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowEnterLicense";

        /// <summary>
        /// m_licenseView also serves as the "dialog exists" flag: Show builds a new dialog only
        /// when it is null or the form is not visible, and licenseForm_FormClosed sets it back to
        /// null.
        /// </summary>
        private LicenseControlView m_licenseView;

        private LicenseViewModel m_licenseModel;

        private ElementHost m_host;

        private Form m_licenseForm;

        public EnterLicenseCapsule() : base(CommandName, () => Properties.Resources.AboutEnterNewLicenseText, null, () => "", "Info" )
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);

            var keyList = new List<Keys>();
            Keys keys = Keys.Control | Keys.Shift | Keys.U;
            keyList.Add(keys);
            command.Shortcuts = keyList;

            LicenseControl.Changed += LicenseControl_Changed;
        }

        private void LicenseControl_Changed(object sender, LicenseControl.LicenseEventArgs e)
        {
            if (e.ChangeStatus == LicenseControl.LicenseChangeStatus.Locked)
                ShowLicenseMessageBox(e.Message);
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
           Show();
        }

        /// <summary>
        /// Nothing is shown while a basic license is active, and the popup is also skipped when the
        /// plugin runs with NoPopups.
        /// </summary>
        public static void ShowLicenseMessageBox(string message)
        {
            if (LicenseControl.IsBasicEnabled)
                return;

            var window = SpaceClaim.Api.V251.Application.MainWindow;
            if (!SelsaToPlugin.NoPopups)
                MessageBox.Show(window, message, Properties.Resources.InvalidLicenceTitle, MessageBoxButtons.OK);
        }
                
        public static void ShowGranularLicenseWarning(Document document)
        {
            var simulationWrapper = document != null ? StructureUtils.LoadSimulationWrapper(document) : null;
            var window = Window.ActiveWindow;
            var controller = window == null ? null : StructureUtils.TryGetSimulationController(window);

            // The warning goes to Logger.WarnUser on every call, even without a document, window
            // or controller; only the popup below depends on those.
            Logger.WarnUser(document, LicenseWarningMessage(controller?.SimulationData?.GetParticleListener()));

            if (simulationWrapper == null || SelsaToPlugin.NoPopups || controller == null)
                return;

            if (simulationWrapper.ShowGranularParticleLimitWarning)
            {
                // The dialog runs through BeginInvokeIfNeeded, and the stored flag changes only
                // inside a task run under ScopeDocumentUnlocker.
                SpaceClaimUtils.BeginInvokeIfNeeded(() =>
                {
                    var doHideWarning = ShowGranularParticleLimitMessageBox(controller.SimulationData.GetParticleListener());
                    // The wanted show state is the inverse of the checkbox, and no task runs if it
                    // already equals the stored flag. For example, with the flag true and the box
                    // left unchecked, !false == true, so nothing is written; with the box checked,
                    // the result is false, which differs from the flag, so false is stored.
                    if (!doHideWarning == simulationWrapper.ShowGranularParticleLimitWarning)
                        return;

                    var task = new Task(() =>
                    {
                        using(new ScopeDocumentUnlocker(controller))
                            simulationWrapper.ShowGranularParticleLimitWarning = !doHideWarning;
                    });
                    SpaceClaimUtils.ExecuteTask("Show Granular license limitation warning status change", task, false);
                });
            }
        }

        /// <summary>
        /// Builds the granular limit text: the general info paragraph first, then one line for each
        /// limit that has been reached. Each of the four checks adds its line only when the limit
        /// is above zero and the listener's count is at or above it. For example, a scene limit of
        /// 1000 with 1200 active particles adds the particle line, while a limit of 0 adds nothing.
        /// A null listener returns only the info paragraph.
        /// </summary>
        private static string LicenseWarningMessage(agxSDK.SimulationAddEventListener simulationAddEventListener)
        {
            var licenseInfoText = Properties.Resources.LicenseGranularLimitInfo + Environment.NewLine + Environment.NewLine;
            if (simulationAddEventListener == null)
                return licenseInfoText;

            if ((ulong)simulationAddEventListener.getNumberOfActiveParticles() >= (ulong)LicenseControl.MaxNrGranularParticlesInScene &&
                LicenseControl.MaxNrGranularParticlesInScene > 0)
            {
                licenseInfoText += string.Format(Properties.Resources.LicenseGranularLimitParticleInfo, LicenseControl.MaxNrGranularParticlesInScene);
            }
            if ((ulong)simulationAddEventListener.getNumberOfCreatedParticles() >= (ulong)LicenseControl.MaxNrGranularParticlesEmitted &&
                LicenseControl.MaxNrGranularParticlesEmitted > 0)
            {
                licenseInfoText += string.Format(Properties.Resources.LicenseGranularLimitEmittedParticleInfo, LicenseControl.MaxNrGranularParticlesEmitted);
            }
            if ((ulong)simulationAddEventListener.getNumberOfActiveNss() >= (ulong)LicenseControl.MaxNrGranularNssInScene &&
                LicenseControl.MaxNrGranularNssInScene > 0)
            {
                licenseInfoText += string.Format(Properties.Resources.LicenseGranularLimitNssInfo, LicenseControl.MaxNrGranularNssInScene);
            }
            if ((ulong)simulationAddEventListener.getNumberOfCreatedNss() >= (ulong)LicenseControl.MaxNrGranularNssEmitted &&
                LicenseControl.MaxNrGranularNssEmitted > 0)
            {
                licenseInfoText += string.Format(Properties.Resources.LicenseGranularLimitEmittedNssInfo, LicenseControl.MaxNrGranularNssEmitted);
            }
            return licenseInfoText;
        }

        /// <summary>
        /// Returns the checkbox state, which the caller reads as "hide this warning from now on".
        /// Only the Yes button has a label (the OK text); the No and Ignore buttons are given empty
        /// text.
        /// </summary>
        private static bool ShowGranularParticleLimitMessageBox(agxSDK.SimulationAddEventListener simulationAddEventListener)
        {
            var wholeMessage = LicenseWarningMessage(simulationAddEventListener) + Environment.NewLine + Environment.NewLine + Properties.Resources.EmailContactText;
            
            var yesButton = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Yes.ToString(), text = Properties.Resources.OkText };
            var noButton = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.No.ToString(), text = "" };
            var ignoreButton = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Ignore.ToString(), text = "" };
            var checkbox = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Checkbox.ToString(), text = "Don't display this message again." };
            var customBox = new CustomMessageBox(
                Properties.Resources.LicenseInformationText,
                wholeMessage,
                yesButton,
                noButton,
                ignoreButton,
                checkbox,
                false, Properties.Resources.MelnevexBlack48x48Image, 1.5
            );

            customBox.ShowDialog();
            return customBox.IsChecked;
        }

        public void Show()
        {
            if (m_licenseView == null || !m_licenseForm.Visible)
            {
                m_licenseForm = new Form();

                m_host = new ElementHost();
                m_licenseView = new LicenseControlView(m_host);
                m_licenseModel = new LicenseViewModel();
                m_licenseView.DataContext = m_licenseModel;
                // The view model's Closing event (Cancel) is what closes the form.
                m_licenseModel.Closing += (sender, e) => m_licenseForm?.Close();

                m_host.Child = m_licenseView;

                //I cannot figure out how to get dynamic sizing to work so lets get a hard coded values
                //there are no situations where it will be in another size unless the user does that
                //themselves, but then it obviously must work even more
                const double plotSetupPixelWidth = 550;
                // The view's ScaleFactor multiplies these fixed sizes on load. At a factor of 1.5
                // the host becomes 825 by 646 pixels, because 431 × 1.5 = 646.5 is truncated by
                // the int cast.
                const double plotSetupPixelHeight = 431;

                m_licenseView.Loaded += (a, b) =>
                {
                    var scaleFactor = m_licenseView.ScaleFactor;
                    m_host.Size = new System.Drawing.Size((int)(plotSetupPixelWidth*scaleFactor), (int)(plotSetupPixelHeight*scaleFactor));
                    m_licenseForm.Size = m_host.Size;
                };
                // When the view resizes, the form is matched to the host's current size; the host
                // itself is resized only in the Loaded handler.
                m_licenseView.SizeChanged += (sender, e) =>
                {
                    var scaleFactor = m_licenseView.ScaleFactor;
                    m_licenseForm.Size = m_host.Size;
                };

                m_host.Parent = m_licenseForm;
                m_licenseForm.FormClosed += new FormClosedEventHandler(licenseForm_FormClosed);
                m_licenseForm.MaximizeBox = false;
                m_licenseForm.MinimizeBox = false;
                m_licenseForm.ControlBox = true;
                m_licenseForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                m_licenseForm.TopMost = true;
                m_licenseForm.ShowInTaskbar = false;

                // These sizes are read before the dialog is shown, so they come before the Loaded
                // handler's resizing.
                Logger.Info(null, "EnterLicensecCapsile. License Window sizes: (" 
                        + m_licenseView.DesiredSize.Width.ToString() + ", " 
                        + m_licenseView.DesiredSize.Height.ToString() + ") PlotSetupRender: (" 
                        + m_licenseView.RenderSize.Width.ToString() + ", " 
                        + m_licenseView.RenderSize.Height.ToString() + ") Host: ("
                        + m_host.Size.Width.ToString() + ", " 
                        + m_host.Size.Height.ToString() + ") Window: ("
                        + m_licenseView.ActualWidth.ToString() + ", "
                        + m_licenseView.ActualHeight.ToString() + ")"
                );
                
                // The form is shown modally with the SpaceClaim main window as its owner, through
                // AddIn.ExecuteWindowsFormsCode rather than directly.
                SpaceClaim.Api.V251.Extensibility.AddIn.ExecuteWindowsFormsCode(
                    new ThreadStart(
                        delegate ()
                        {
                            IWin32Window window = SpaceClaim.Api.V251.Application.MainWindow;                            
                            m_licenseForm.ShowDialog(window);
                        }
                    )
                );
            }
        }


        /// <summary>
        /// Clearing both references lets the next Show build a new dialog; the host and view model
        /// fields keep their old objects until then.
        /// </summary>
        private void licenseForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.m_licenseView = null;
            this.m_licenseForm = null;
        }
    }
}
