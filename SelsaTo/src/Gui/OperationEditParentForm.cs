/*
 * Hosts an editing control in a small tool window, with an OK button placed 10 pixels below the
 * control and right-aligned with it. The form closes on OK or as soon as it loses activation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelsaTo.Properties;

namespace SelsaTo.Gui
{
  public partial class OperationEditParentForm : Form
  {

    public OperationEditParentForm(UserControl edit)
    {
      InitializeComponent();
      this.AutoSize = true;

      this.Controls.Add(edit);
      Button okButton = new Button();
      okButton.AutoSize = true;
      okButton.Text = Resources.OkText;
      okButton.Click += okButton_Click;
      okButton.Location = new Point(edit.Size.Width - okButton.Width, edit.Size.Height + 10);
      this.Controls.Add(okButton);
      this.Deactivate += OperationEditParentForm_Deactivate;

      this.Text = Resources.OperationEditParentFormText;

      this.Icon = null;
    }
    void okButton_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    void OperationEditParentForm_Deactivate(object sender, EventArgs e)
    {
      this.Close();
    }
    protected override CreateParams CreateParams
    {
      get
      {
        // WS_EX_COMPOSITED makes Windows paint the form and its child controls double-buffered,
        // which reduces flicker.
        const int WS_EX_COMPOSITED = 0x02000000;
        CreateParams cp = base.CreateParams;
        cp.ExStyle = cp.ExStyle | WS_EX_COMPOSITED;
        return cp;
      }
    }
  }
}
