/*
 * Holds a single DetectConstraintsView, created on first request. SetMenu swaps in one
 * DetectConstraintsMenu as its only child control. Resizing first matches the parent's size, then
 * passes that size on to the menu's own DoResize.
 */
using System;
using System.Drawing;
using SpaceClaim.Api.V251.Extensibility;
using System.Windows.Forms;
using SelsaTo.Extensibility;

namespace SelsaTo.Gui
{
    public partial class DetectConstraintsView : UserControl
    {
        #region Fields

        static DetectConstraintsView m_view;
        private DetectConstraintsMenu m_content;

        #endregion

        #region Constructor

        public DetectConstraintsView()
        {
            InitializeComponent();
        }

        public void Parent_SizeChanged(Object sender, EventArgs e)
        {
            DoResize();
        }
        #endregion

        #region StaticMethods

        /// <summary>
        /// Creates the view on the first call. Every later call returns the same instance.
        /// </summary>
        public static DetectConstraintsView GetDetectConstraintsView()
        {
            if (m_view == null)
            {
                m_view = new DetectConstraintsView();
            }

            return m_view;
        }

        #endregion

        #region Methods

        public void SetMenu(DetectConstraintsMenu menu)
        {
            m_content = menu;

            // All existing child controls are removed, including any earlier menu, so only the new
            // menu remains.
            this.Controls.Clear();
            Controls.Add(m_content);
            DoResize();
        }

        private void DoResize()
        {
            this.SuspendLayout();
            // Without a parent the view keeps its current size, and the menu is sized to that
            // size.
            Control c = this.Parent;
            if (c != null)
                Size = c.Size;
            if (m_content != null)
                m_content.DoResize(this.Size);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
