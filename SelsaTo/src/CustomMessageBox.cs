/*
 * Builds a modal dialog with up to three buttons (Yes, No, Ignore), an optional check box and an
 * optional icon beside a read-only rich-text message. The constructor takes each button's label,
 * tab index and width, hides any part whose label is empty, and shifts the remaining buttons so
 * their right edges stay aligned. The static Show helpers build the form, show it modally, read
 * any results and dispose it, so callers only get back the DialogResult. ButtonInfo turns a list
 * of named button descriptions into the four settings the constructor needs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SelsaTo
{
    public partial class CustomMessageBox : Form
    {
        /// <summary>
        /// Last known client width of the message box; QuestionBoxSizeChanged compares against it
        /// to see how much the text area has narrowed.
        /// </summary>
        private int m_questionBoxWidth;

        /// <summary>
        /// Controls are laid out first by the designer, then adjusted here. The order matters:
        /// button offsets are applied before SetButtonWidthAndPosition, which builds on the shifted
        /// positions.
        /// </summary>
        public CustomMessageBox( string caption, string message, UpdaterUtils.Button yes, UpdaterUtils.Button no, UpdaterUtils.Button ignore, UpdaterUtils.Button checkBoxInfo, bool defaultChecked, Image image, double scale = 1.0 )
        {
            InitializeComponent();

            // Only the client area is scaled; the child controls keep their designer sizes and
            // follow through their anchors, so at scale 1.5 the 422x171 client area becomes
            // 633x256.
            ClientSize = new Size( (int)( ClientSize.Width * scale ), (int)( ClientSize.Height * scale ) );
            Text = caption;

            yesButton.Text = yes.text;
            yesButton.DialogResult = DialogResult.Yes;
            // A negative tabIndex keeps the designer's tab order; zero or more replaces it.
            yesButton.TabIndex = yes.tabIndex >= 0 ? yes.tabIndex : yesButton.TabIndex;

            // With no No button, Yes moves 60 pixels right toward the gap it leaves.
            if ( string.IsNullOrEmpty( no.text ) )
            {
                noButton.Visible = false;
                Point yesLocation = yesButton.Location;
                yesLocation.Offset( 60, 0 );
                yesButton.Location = yesLocation;
            }
            else
            {
                noButton.Text = no.text;
                noButton.DialogResult = DialogResult.No;
                // For the standard No label, the designer's 126-pixel button shrinks to 82 and
                // moves 44 right, so its right edge stays at 322; Yes also moves 44 right (108 to
                // 152), which keeps a 6-pixel gap.
                if ( no.text == SelsaTo.Properties.Resources.NoText )
                {
                    noButton.Width -= 44;
                    Point location = noButton.Location;
                    location.Offset( 44, 0 );
                    noButton.Location = location;
                    location = yesButton.Location;
                    location.Offset( 44, 0 );
                    yesButton.Location = location;
                }
            }
            noButton.TabIndex = no.tabIndex >= 0 ? no.tabIndex : noButton.TabIndex;

            ignoreButton.Text = ignore.text;
            ignoreButton.TabIndex = ignore.tabIndex >= 0 ? ignore.tabIndex : ignoreButton.TabIndex;
            ignoreButton.DialogResult = DialogResult.Ignore;
            // A hidden Ignore button still keeps its position, so the other buttons do not shift.
            if ( string.IsNullOrEmpty( ignore.text ) )
                ignoreButton.Visible = false;

            m_questionBoxWidth = questionBox.ClientSize.Width;
            // The handler is attached before the text and icon changes below, so any narrowing
            // they cause is already picked up.
            questionBox.ClientSizeChanged += new EventHandler( QuestionBoxSizeChanged );

            // Bare "\n" characters not preceded by "\r" become Environment.NewLine, so "a\nb" and
            // "a\r\nb" both show as two lines.
            SetText( Regex.Replace( message, "(?<!\\r)\\n", Environment.NewLine ) );

            // Only explicit line breaks are counted, not wrapped lines. With 6 lines at 144 DPI
            // the form grows by (6-4)*15*1.5 = 45 pixels.
            int lineCount = message.Split( '\n' ).Length;
            if ( lineCount > 4 )
            {
                float dpiScale = GetDpiScaleFactor();
                Size formSize = Size;
                formSize.Height += (int)( ( lineCount - 4 ) * 15 * dpiScale );
                Size = formSize;
            }

            checkBox.Text = checkBoxInfo.text;
            checkBox.TabIndex = checkBoxInfo.tabIndex >= 0 ? checkBoxInfo.tabIndex : checkBox.TabIndex;
            checkBox.Checked = defaultChecked;
            if ( string.IsNullOrEmpty( checkBoxInfo.text ) )
                checkBox.Visible = false;

            if ( image == null )
            {
                icon.Visible = false;
            }
            else
            {
                icon.Image = image;
                // Moves the text 58 pixels right to clear the 48-pixel icon at x 20. Because the
                // width handler is already attached, this narrowing can widen the form by the same
                // amount.
                questionBox.Width -= 58;
                Point questionLocation = questionBox.Location;
                questionLocation.Offset( 58, 0 );
                questionBox.Location = questionLocation;
            }

            // Runs after the No-button shifts above, so custom widths are measured from the
            // already-adjusted positions.
            SetButtonWidthAndPosition( yes, no, ignore );

            // Y and N without modifier keys close the dialog as Yes or No, because setting
            // DialogResult on a modal form ends it; the handler is attached to the form, text box
            // and Yes and No buttons.
            KeyDown += new KeyEventHandler( MessageBox_KeyDown );
            questionBox.KeyDown += new KeyEventHandler( MessageBox_KeyDown );
            yesButton.KeyDown += new KeyEventHandler( MessageBox_KeyDown );
            noButton.KeyDown += new KeyEventHandler( MessageBox_KeyDown );

            TopMost = true;
        }

        /// <summary>
        /// Converts a base height given at 96 DPI into pixels, then adds one text line per
        /// requested line, capped at a fraction of the working area. Example: baseDip 40 at 120 DPI
        /// gives ceil(50) = 50, plus 3 lines of 15 = 95, unless 0.9 of the screen height is
        /// smaller.
        /// </summary>
        public static int ComputeTextHeight( Control ctrl, int baseDip, int nrLines, double maxSizeScreen = 0.9 )
        {
            float dpiScale;
            using ( Graphics graphics = ctrl.CreateGraphics() )
            {
                dpiScale = graphics.DpiY / 96f;
            }

            int lineHeight = TextRenderer.MeasureText( "Ag", ctrl.Font ).Height;
            int height = (int)Math.Ceiling( (double)( baseDip * dpiScale ) ) + lineHeight * nrLines;
            int maxHeight = (int)( Screen.FromControl( ctrl ).WorkingArea.Height * maxSizeScreen );
            if ( height > maxHeight )
                height = maxHeight;
            return height;
        }

        /// <summary>
        /// 96 DPI gives 1.0, 144 DPI gives 1.5.
        /// </summary>
        private float GetDpiScaleFactor()
        {
            using ( Graphics graphics = CreateGraphics() )
            {
                return graphics.DpiY / 96f;
            }
        }

        // Text between pairs of "**" is shown in bold.
        private void SetText( string message )
        {
            // For "a **b** c", "a " is added in the regular font, the marker turns bold on so "b"
            // is bold, and the next marker turns it off for " c".
            questionBox.Clear();
            int start = 0;
            bool bold = false;
            for ( int i = 0; i < message.Length; i++ )
            {
                // A single '*' stays as literal text; in "***" the first two characters form the
                // marker and the third is kept as text. An unclosed marker leaves the rest of the
                // message bold.
                if ( i + 1 < message.Length && message[ i ] == '*' && message[ i + 1 ] == '*' )
                {
                    questionBox.AppendText( message.Substring( start, i - start ) );
                    bold = !bold;
                    i++;
                    start = i + 1;
                    // Setting SelectionFont at the caret, which sits at the end after AppendText,
                    // sets the style for the text appended next.
                    questionBox.SelectionFont = new Font( questionBox.Font, bold ? FontStyle.Bold : FontStyle.Regular );
                }
            }
            // Adds whatever follows the last marker, or the whole message if there were no
            // markers.
            questionBox.AppendText( message.Substring( start ) );
        }

        private void QuestionBoxSizeChanged( object sender, EventArgs e )
        {
            // Only narrowing is handled, for example when a vertical scroll bar appears: the form
            // grows by the lost width so the text keeps its room. Widening only updates nothing.
            if ( m_questionBoxWidth > questionBox.ClientSize.Width )
            {
                Size formSize = Size;
                formSize.Width += m_questionBoxWidth - questionBox.ClientSize.Width;
                Size = formSize;
                m_questionBoxWidth = questionBox.ClientSize.Width;
            }
        }

        /// <summary>
        /// Widths are applied from right to left, keeping right edges fixed. If ignore.width is 100
        /// against 82, all three buttons move 18 pixels left; a width of zero or less keeps that
        /// button's size and position.
        /// </summary>
        private void SetButtonWidthAndPosition( UpdaterUtils.Button yes, UpdaterUtils.Button no, UpdaterUtils.Button ignore )
        {
            int yesX = yesButton.Location.X;
            int noX = noButton.Location.X;
            int ignoreX = ignoreButton.Location.X;

            if ( ignore.width > 0 )
            {
                int delta = ignore.width - ignoreButton.Width;
                yesX -= delta;
                noX -= delta;
                ignoreX -= delta;
                ignoreButton.Width = ignore.width;
            }
            if ( no.width > 0 )
            {
                int delta = no.width - noButton.Width;
                yesX -= delta;
                noX -= delta;
                noButton.Width = no.width;
            }
            // Yes only moves itself, since it is the leftmost button.
            if ( yes.width > 0 )
            {
                yesX -= yes.width - yesButton.Width;
                yesButton.Width = yes.width;
            }

            // Positions are written once at the end so each button moves by the sum of all deltas
            // to its right.
            yesButton.Location = new Point( yesX, yesButton.Location.Y );
            noButton.Location = new Point( noX, noButton.Location.Y );
            ignoreButton.Location = new Point( ignoreX, ignoreButton.Location.Y );
        }

        private void MessageBox_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.KeyData == Keys.Y )
                DialogResult = DialogResult.Yes;
            else if ( e.KeyData == Keys.N )
                DialogResult = DialogResult.No;
        }

        public static DialogResult ShowCheckBoxDialog( string caption, string message, string checkBoxText, bool defaultChecked, out bool checkResult )
        {
            // The check box state has to be read through IsChecked before the form is disposed;
            // Ignore is hidden by its empty label.
            var messageBox = new CustomMessageBox(
                caption,
                message,
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Yes.ToString(), text = SelsaTo.Properties.Resources.YesText },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.No.ToString(), text = SelsaTo.Properties.Resources.NoText },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Ignore.ToString(), text = "" },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Checkbox.ToString(), text = checkBoxText },
                defaultChecked,
                null );
            DialogResult result = messageBox.ShowDialog();
            checkResult = messageBox.IsChecked;
            messageBox.Dispose();
            return result;
        }

        public static DialogResult ShowDialog( string caption, string message, ButtonInfo buttonInfo )
        {
            var messageBox = new CustomMessageBox( caption, message, buttonInfo.Yes, buttonInfo.No, buttonInfo.Ignore, buttonInfo.Checkbox, false, null );
            DialogResult result = messageBox.ShowDialog();
            messageBox.Dispose();
            return result;
        }

        public static DialogResult ShowOkDialog( string caption, string message, int width = 0 )
        {
            // The single OK button is the Yes button, so clicking it returns DialogResult.Yes, not
            // OK. No is hidden, so OK moves 60 pixels right.
            var messageBox = new CustomMessageBox(
                caption,
                message,
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Yes.ToString(), text = SelsaTo.Properties.Resources.OkText },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.No.ToString(), text = "" },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Ignore.ToString(), text = "" },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Checkbox.ToString(), text = "" },
                false,
                null );
            // The width is set after construction, so it replaces any widening already made by the
            // constructor.
            if ( width > 0 )
                messageBox.Width = width;
            DialogResult result = messageBox.ShowDialog();
            messageBox.Dispose();
            return result;
        }

        /// <summary>
        /// Adds a third button labelled with the Cancel text, which returns DialogResult.Ignore.
        /// </summary>
        public static DialogResult ShowDialog( string caption, string message, Image icon )
        {
            var messageBox = new CustomMessageBox(
                caption,
                message,
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Yes.ToString(), text = SelsaTo.Properties.Resources.YesText },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.No.ToString(), text = SelsaTo.Properties.Resources.NoText },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Ignore.ToString(), text = SelsaTo.Properties.Resources.CancelText },
                new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Checkbox.ToString(), text = "" },
                false,
                icon );
            DialogResult result = messageBox.ShowDialog();
            messageBox.Dispose();
            return result;
        }

        public bool IsChecked
        {
            get { return checkBox.Checked; }
        }

        /// <summary>
        /// Starts with default labels for Yes, No and Ignore and an empty check box label, then
        /// lets named entries from a list replace them.
        /// </summary>
        public class ButtonInfo
        {
            /// <summary>
            /// A tabIndex of -1 makes the constructor keep the designer tab order.
            /// </summary>
            public UpdaterUtils.Button Yes { get; set; } = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Yes.ToString(), text = SelsaTo.Properties.Resources.YesText, tabIndex = -1 };
            public UpdaterUtils.Button No { get; set; } = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.No.ToString(), text = SelsaTo.Properties.Resources.NoText, tabIndex = -1 };
            public UpdaterUtils.Button Ignore { get; set; } = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Ignore.ToString(), text = SelsaTo.Properties.Resources.IgnoreText, tabIndex = -1 };
            public UpdaterUtils.Button Checkbox { get; set; } = new UpdaterUtils.Button { buttonName = UpdaterUtils.ButtonType.Checkbox.ToString(), text = "", tabIndex = -1 };

            /// <summary>
            /// A null list keeps all defaults.
            /// </summary>
            public ButtonInfo( List<UpdaterUtils.Button> buttons )
            {
                UpdateButtonText( buttons );
            }

            private static string FirstCharToUpper( string input )
            {
                if ( string.IsNullOrEmpty( input ) )
                    return input;
                // Only the first character is changed, so "yes" becomes "Yes" while "YES" is left
                // as is.
                return input[ 0 ].ToString().ToUpper() + input.Substring( 1 );
            }

            public void UpdateButtonText( List<UpdaterUtils.Button> buttons )
            {
                if ( buttons == null )
                    return;

                foreach ( UpdaterUtils.Button button in buttons )
                {
                    UpdaterUtils.ButtonType buttonType;
                    // Enum.TryParse is called here without ignoring case, so only names matching
                    // the enum after the first letter is made upper case are accepted. A null name
                    // stays null and fails to parse.
                    if ( !Enum.TryParse( FirstCharToUpper( button.buttonName ), out buttonType ) )
                    {
                        Logger.Warning( null, "Cant convert " + button.buttonName + " to enum ButtonType. Bad button information" );
                        continue;
                    }

                    // Entries are taken in list order, so when two entries share a type, the later
                    // one wins.
                    switch ( buttonType )
                    {
                        case UpdaterUtils.ButtonType.Yes:
                            Yes = button;
                            break;
                        case UpdaterUtils.ButtonType.No:
                            No = button;
                            break;
                        case UpdaterUtils.ButtonType.Ignore:
                            Ignore = button;
                            break;
                        case UpdaterUtils.ButtonType.Checkbox:
                            Checkbox = button;
                            break;
                    }
                }
            }
        }
    }
}
