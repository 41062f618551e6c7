/*
 * Shows a modal About window from a ribbon command, and reuses a window that is still loaded
 * instead of opening a second one. OnExecute builds the WPF about control and its view model, and
 * the view model's Closing event goes to WindowClosing, which closes the stored window.
 */
using System;
using System.Drawing;
using System.Windows;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using Window = System.Windows.Window;

namespace SelsaTo
{
    public class AboutCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowAbout";

        private Window m_window;

        public AboutCapsule() : base(CommandName, () => Properties.Resources.AboutText, Properties.Resources.AboutButtonImage,
            () => Properties.Resources.AboutCapsuleHint, "Info")
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            // A window that has been closed reports IsLoaded as false, so the next execution
            // builds a new window rather than focusing the old one.
            if (m_window != null && m_window.IsLoaded)
            {
                m_window.Focus();
                return;
            }

            var aboutControl = new Gui.AboutControl();
            var aboutModel = new Gui.AboutViewModel(aboutControl);
            aboutControl.DataContext = aboutModel;
            aboutModel.Closing += WindowClosing;
            m_window = new Window
            {
                Title = Properties.Resources.AboutText,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Icon = SpaceClaimUtils.GetResourceImage("MelnevexBlack48x48.png", "ribbon/"),
                Content = aboutControl,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
            };

            m_window.ShowDialog();
        }

        void WindowClosing(object sender, EventArgs e)
        {
            m_window?.Close();
        }
    }
}
