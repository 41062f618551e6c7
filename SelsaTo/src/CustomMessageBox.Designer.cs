namespace SelsaTo
{
    partial class CustomMessageBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.noButton = new System.Windows.Forms.Button();
            this.yesButton = new System.Windows.Forms.Button();
            this.checkBox = new System.Windows.Forms.CheckBox();
            this.questionBox = new RichTextBoxEx();
            this.ignoreButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.icon = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.icon ) ).BeginInit();
            this.SuspendLayout();
            // 
            // noButton
            // 
            this.noButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.noButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.noButton.Location = new System.Drawing.Point( 196, 132 );
            this.noButton.Name = "noButton";
            this.noButton.Size = new System.Drawing.Size( 126, 28 );
            this.noButton.TabIndex = 1;
            this.noButton.Text = "noButton";
            this.noButton.UseVisualStyleBackColor = true;
            // 
            // yesButton
            // 
            this.yesButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.yesButton.Location = new System.Drawing.Point( 108, 132 );
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new System.Drawing.Size( 82, 28 );
            this.yesButton.TabIndex = 2;
            this.yesButton.Text = "yesButton";
            this.yesButton.UseVisualStyleBackColor = true;
            // 
            // checkBox
            // 
            this.checkBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.checkBox.AutoSize = true;
            this.checkBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBox.Location = new System.Drawing.Point( 18, 137 );
            this.checkBox.Name = "checkBox";
            this.checkBox.Size = new System.Drawing.Size( 74, 17 );
            this.checkBox.TabIndex = 4;
            this.checkBox.Text = "Checkbox";
            this.checkBox.UseVisualStyleBackColor = true;
            // 
            // questionBox
            // 
            this.questionBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.questionBox.BackColor = System.Drawing.Color.White;
            this.questionBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.questionBox.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.questionBox.Location = new System.Drawing.Point( 13, 27 );
            this.questionBox.Multiline = true;
            this.questionBox.Name = "questionBox";
            this.questionBox.ReadOnly = true;
            this.questionBox.Size = new System.Drawing.Size( 398, 85 );
            this.questionBox.TabIndex = 5;
            // 
            // ignoreButton
            // 
            this.ignoreButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.ignoreButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ignoreButton.Location = new System.Drawing.Point( 328, 132 );
            this.ignoreButton.Name = "ignoreButton";
            this.ignoreButton.Size = new System.Drawing.Size( 82, 28 );
            this.ignoreButton.TabIndex = 1;
            this.ignoreButton.Text = "ignoreButton";
            this.ignoreButton.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add( this.icon );
            this.panel1.Controls.Add( this.questionBox );
            this.panel1.Location = new System.Drawing.Point( -1, -1 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size( 424, 122 );
            this.panel1.TabIndex = 6;
            // 
            // icon
            // 
            this.icon.Location = new System.Drawing.Point( 20, 41 );
            this.icon.Name = "icon";
            this.icon.Size = new System.Drawing.Size( 48, 48 );
            this.icon.TabIndex = 6;
            this.icon.TabStop = false;
            // 
            // CustomMessageBox
            // 
            this.AcceptButton = this.yesButton;
            this.CancelButton = this.noButton;
            this.ClientSize = new System.Drawing.Size( 422, 171 );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.checkBox );
            this.Controls.Add( this.yesButton );
            this.Controls.Add( this.ignoreButton );
            this.Controls.Add( this.noButton );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomMessageBox";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Caption";
            this.panel1.ResumeLayout( false );
            this.panel1.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.icon ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        private System.Windows.Forms.Button noButton;
        private System.Windows.Forms.Button yesButton;
        private System.Windows.Forms.CheckBox checkBox;
        private RichTextBoxEx questionBox;
        private System.Windows.Forms.Button ignoreButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox icon;
    }
}
