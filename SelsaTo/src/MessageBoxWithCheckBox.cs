/*
 * Shows a modal Yes/No dialog with a read-only multiline message and a checkbox, and reports both
 * the button clicked and the checkbox state. Show fills the message, title and checkbox text and
 * blocks in ShowDialog until the form closes. It then returns the result that a button handler
 * stored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaTo
{
    public class MessageBoxWithCheckBox : Form
    {
        public MessageBoxWithCheckBox()
        {
            this.InitializeComponent();
        }
		
		public DialogResult Show(IWin32Window window, string msg, string title, string checkBoxText)
        {
            this.textBoxMessage.Text = msg;
            this.Text = title;
            this.checkBoxDontShow.Text = checkBoxText;
            this.ShowDialog(window);

            // Stays DialogResult.None on a fresh instance when the dialog is closed without either
            // button.
            return m_result;
        }

        public bool CheckBoxChecked { get; private set; }

        private void buttonNo_Click(object sender, EventArgs e)
        {
            this.m_result = DialogResult.No;
            this.Close();
        }

        private void checkBoxDontShow_CheckedChanged(object sender, EventArgs e)
        {
            // Mirrors the checkbox so callers can read CheckBoxChecked after Show returns.
            this.CheckBoxChecked = this.checkBoxDontShow.Checked;
        }

        private void buttonYes_Click(object sender, EventArgs e)
        {
            this.m_result = DialogResult.Yes;
            this.Close();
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
            this.buttonNo = new Button();
            this.checkBoxDontShow = new CheckBox();
            this.panel1 = new Panel();
            this.buttonYes = new Button();
            this.textBoxMessage = new TextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonNo
            // 
            this.buttonNo.Location = new Point(462, 23);
            this.buttonNo.Name = "buttonNo";
            this.buttonNo.Size = new Size(106, 35);
            this.buttonNo.TabIndex = 0;
            this.buttonNo.Text = "No";
            this.buttonNo.UseVisualStyleBackColor = true;
            this.buttonNo.Click += new EventHandler(this.buttonNo_Click);
            // 
            // checkBoxDontShow
            // 
            this.checkBoxDontShow.AutoSize = true;
            this.checkBoxDontShow.Location = new Point(12, 14);
            this.checkBoxDontShow.Name = "checkBoxDontShow";
            this.checkBoxDontShow.Size = new Size(249, 44);
            this.checkBoxDontShow.TabIndex = 1;
            this.checkBoxDontShow.Text = "Don't show this warning again.\r\nTest";
            this.checkBoxDontShow.UseVisualStyleBackColor = true;
            this.checkBoxDontShow.CheckedChanged += new EventHandler(this.checkBoxDontShow_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.buttonYes);
            this.panel1.Controls.Add(this.buttonNo);
            this.panel1.Controls.Add(this.checkBoxDontShow);
            this.panel1.Location = new Point(0, 261);
            this.panel1.Margin = new Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(580, 71);
            this.panel1.TabIndex = 3;
            // 
            // buttonYes
            // 
            this.buttonYes.Location = new Point(350, 23);
            this.buttonYes.Name = "buttonYes";
            this.buttonYes.Size = new Size(106, 35);
            this.buttonYes.TabIndex = 1;
            this.buttonYes.Text = "Yes";
            this.buttonYes.UseVisualStyleBackColor = true;
            this.buttonYes.Click += new EventHandler(this.buttonYes_Click);
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxMessage.BackColor = SystemColors.ControlLightLight;
            this.textBoxMessage.BorderStyle = BorderStyle.None;
            this.textBoxMessage.Location = new Point(12, 12);
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.ReadOnly = true;
            this.textBoxMessage.ScrollBars = ScrollBars.Vertical;
            this.textBoxMessage.Size = new Size(555, 236);
            this.textBoxMessage.TabIndex = 4;
            // 
            // MessageBoxWithCheckBox
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(579, 331);
            this.Controls.Add(this.textBoxMessage);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxWithCheckBox";
            this.ShowIcon = false;
            this.Text = "Title";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DialogResult m_result;
        private IContainer components;
        private Button buttonNo;
        private CheckBox checkBoxDontShow;
        private Panel panel1;
        private Button buttonYes;
        private TextBox textBoxMessage;
    }
}
