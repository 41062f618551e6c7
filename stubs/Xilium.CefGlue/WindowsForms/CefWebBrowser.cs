// Stand-in for the CefGlue Windows Forms browser control (Xilium.CefGlue.WindowsForms). A browser is a
// renderer: this control keeps the address it is pointed at and paints that address as text; it loads
// and runs no page.
using System;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    /// <summary>
    /// A Windows Forms control that shows a web page.
    /// </summary>
    public class CefWebBrowser : Control
    {
        private string m_address;

        /// <summary>
        /// Creates the control. The runtime must have been initialised.
        /// </summary>
        public CefWebBrowser()
        {
            if (!CefRuntime.IsInitialized)
                throw new InvalidOperationException("CefRuntime.Initialize must be called before a browser is created.");
        }

        /// <summary>
        /// The address loaded when the control is created.
        /// </summary>
        public string StartUrl { get; set; }

        /// <summary>
        /// The address of the page shown: the last one navigated to, else <see cref="StartUrl"/>.
        /// </summary>
        public string Address
        {
            get { return m_address ?? StartUrl; }
        }

        /// <summary>
        /// Loads the page at the given address.
        /// </summary>
        public void Navigate(string url)
        {
            m_address = url;
            Invalidate();
        }

        /// <summary>
        /// Opens the developer tools of the page. The stand-in has none to show.
        /// </summary>
        public void ShowDevTools()
        {
        }

        /// <inheritdoc/>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address ?? string.Empty, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
