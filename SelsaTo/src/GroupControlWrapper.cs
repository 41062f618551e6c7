/*
 * Adds a zero-sized control whose focus toggles a floating GroupControlForm. Entering it opens the
 * form next to the host's parent form when none is active, or closes the active form and the
 * parent form when one is. The constructor arguments are stored only to be handed to the new
 * GroupControlForm. The open path runs inside AddIn.ExecuteWindowsFormsCode and stores the form in
 * GroupControlForm's static ActiveGroupControlFormInstance, which the next Enter reads to decide
 * which way to toggle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    public class GroupControlWrapper : UserControl
    {
        public GroupControlWrapper(GeometryGroupManagerWrapper gw, IList<ICustomObject> wrappers)
        {
            this.InitializeComponent();

            this.m_gw = gw;
            this.m_wrappers = wrappers;
        }

        private void ShowGroupControl()
        {
            if (!GroupControlForm.HasActiveGroupControlForm)
            {
                AddIn.ExecuteWindowsFormsCode(() =>
                {
                    // Checked again inside the callback, so the callback creates a form only if
                    // none exists at the time it runs.
                    if (!GroupControlForm.HasActiveGroupControlForm)
                    {
                        GroupControlForm.ActiveGroupControlFormInstance = new GroupControlForm(this.m_gw, this.m_wrappers);

                        Form newForm = GroupControlForm.ActiveGroupControlFormInstance;
                        IWin32Window mainWindow = SpaceClaim.Api.V251.Application.MainWindow;
                        Control currentControl = Control.FromHandle(mainWindow.Handle);
                        Form parentForm = this.ParentForm;
                        // Example: a parent at (800, 400) and a 300 by 200 form give x = 800 - 150
                        // + 5 = 655 and y = 395; the main window's location is then subtracted to
                        // get parentLocation.
                        int x = parentForm.Location.X - newForm.Width / 2 + 5;
                        int y = parentForm.Location.Y - 5;
                        Point parentLocation = new Point(x - currentControl.Location.X, y - currentControl.Location.Y);
                        bool aboveParent = false;
                        bool toLeftOfParent = false;
                        Screen currentScreen = Screen.FromControl(currentControl);
                        aboveParent |= currentScreen.WorkingArea.Bottom < y + newForm.Height;
                        toLeftOfParent |= currentScreen.WorkingArea.Left > x;
                        // With the main window at (0, 0) and a working-area bottom of 560, 395 +
                        // 200 = 595 exceeds it, so Y moves up by the form's height to 195. If x
                        // lies left of the working area, X moves right by the form's width.
                        newForm.Location = new Point(parentLocation.X + (toLeftOfParent ? newForm.Width : 0), parentLocation.Y - (aboveParent ? newForm.Height : 0));
                        newForm.StartPosition = FormStartPosition.Manual;
                        newForm.TopLevel = true;

                        newForm.Show(mainWindow);
                        newForm.BringToFront();
                    }
                });
            }
            else
            {
                GroupControlForm.ActiveGroupControlFormInstance.Close();

                if (this.ParentForm != null)
                {
                    this.ParentForm.Close();
                }
            }
        }

        private void GroupControlWrapper_Enter(object sender, EventArgs e)
        {
            this.ShowGroupControl();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.None;
            this.Name = "GroupControlWrapper";
            this.Size = new Size(0, 0);
            this.Enter += new EventHandler(this.GroupControlWrapper_Enter);
            this.ResumeLayout(false);
        }

        private GeometryGroupManagerWrapper m_gw;
        private IList<ICustomObject> m_wrappers;
        private IContainer components;
    }
}
