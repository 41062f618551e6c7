/*
 * Hosts the editing of one Python script object: a monospaced script box with a completion list
 * floated over it, and below a split, output and compile-error tabs under a small toolbar. The
 * editor keeps only the script's CustomObject and looks the wrapper up again on each use, so every
 * path that needs the script tolerates a null once the script is deleted. Edited text and caret go
 * back into the script through a task when the box loses focus. Completions are requested on
 * Ctrl+Space and arrive in OnAutocompleteUpdate, which shows them only while the text is
 * unchanged. The clear and toggle buttons act on the script's console, and the toggle mirrors the
 * console's setting for whichever tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using agxPython;
using SpaceClaim.Api.V251;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Gui
{
    /// <summary>
    /// The editor of one Python script in the script editor tab: the script text above, and below
    /// it the script's output and its compile errors. The text is written back to the script when
    /// the editor loses focus or the tab changes; Ctrl+Space asks for completions.
    /// </summary>
    public class PythonScriptEditorForm : UserControl
    {
        /// <summary>
        /// Background used to mark the error line; ClearErrorLine restores the box's own BackColor
        /// instead.
        /// </summary>
        private static readonly Color s_errorLineColor = Color.FromArgb(255, 210, 210);

        private readonly CustomObject m_customObject;
        private readonly RichTextBox m_scriptBox;
        private readonly Label m_errorLabel;
        private readonly TabControl m_outputTabs;
        private readonly TabPage m_outputPage;
        private readonly TabPage m_compileErrorPage;
        private readonly RichTextBox m_outputBox;
        private readonly TextBox m_compileErrorBox;
        private readonly ToolStripButton m_clearOnNewSimulationButton;
        private readonly ListBox m_completionList;
        /// <summary>
        /// Null when the completion service could not be created or after disposal, so every use
        /// checks it first.
        /// </summary>
        private PythonScriptEditorUtils m_utils;
        /// <summary>
        /// The marked line counted from 1, or -1 when no line is marked; ClearErrorLine uses it to
        /// find the highlight it has to remove.
        /// </summary>
        private int m_errorLine = -1;

        public PythonScriptEditorForm(PythonScriptWrapper script)
        {
            m_customObject = script.Subject;
            Dock = DockStyle.Fill;

            Font codeFont = new Font(FontFamily.GenericMonospace, 10F);
            m_scriptBox = new RichTextBox
            {
                Dock = DockStyle.Fill,
                Font = codeFont,
                AcceptsTab = true,
                WordWrap = false,
                DetectUrls = false,
                Text = script.Script ?? ""
            };
            // The stored caret is clamped into the text, for example 500 in a 120-character script
            // becomes 120 and -3 becomes 0, so a position saved for a longer text cannot put
            // Select out of range.
            m_scriptBox.Select(Math.Min(Math.Max(script.CurrentPosition, 0), m_scriptBox.TextLength), 0);
            // Saving on Leave is what writes edits back; without it changes stay only in the box.
            m_scriptBox.Leave += (sender, e) => SaveScript();
            m_scriptBox.KeyDown += ScriptBox_KeyDown;

            m_errorLabel = new Label { Dock = DockStyle.Bottom, AutoSize = true, ForeColor = Color.DarkRed };

            // The list is not docked, so it floats where OnAutocompleteUpdate places it.
            m_completionList = new ListBox { Visible = false, Font = codeFont, Height = 120, Width = 250 };
            m_completionList.KeyDown += CompletionList_KeyDown;
            m_completionList.DoubleClick += (sender, e) => InsertCompletion();
            // Leaving the list by clicking elsewhere hides it, so a stale list never stays over
            // the text.
            m_completionList.Leave += (sender, e) => m_completionList.Visible = false;

            m_outputBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, Font = codeFont, WordWrap = false };
            // A plain TextBox, unlike the output box, needs CRLF line breaks, which is why
            // PrintCompileError normalises line ends.
            m_compileErrorBox = new TextBox { Dock = DockStyle.Fill, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Both, Font = codeFont, ForeColor = Color.DarkRed };

            m_outputPage = new TabPage(Resources.OutputText);
            m_outputPage.Controls.Add(m_outputBox);
            // The compile error tab is shown by its icon.
            m_compileErrorPage = new TabPage { ImageIndex = 0 };
            m_compileErrorPage.Controls.Add(m_compileErrorBox);
            ImageList tabImages = new ImageList();
            tabImages.Images.Add(Resources.ErrorOutputImage);
            m_outputTabs = new TabControl { Dock = DockStyle.Fill, ImageList = tabImages };
            m_outputTabs.TabPages.Add(m_outputPage);
            m_outputTabs.TabPages.Add(m_compileErrorPage);
            // The toggle shows the setting of the tab in view, so it must follow tab changes.
            m_outputTabs.SelectedIndexChanged += (sender, e) => UpdateClearOnNewSimulationButton();

            ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            ToolStripButton clearButton = new ToolStripButton(Resources.ClearText, Resources.ClearContentImage, ClearButton_Click);
            m_clearOnNewSimulationButton = new ToolStripButton(Resources.ClearOnNewSimulationText, Resources.ClearOnNewSimulationImage, ClearOnNewSimulationButton_Click);
            toolStrip.Items.Add(clearButton);
            toolStrip.Items.Add(m_clearOnNewSimulationButton);

            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(m_completionList);
            // The script box fills the panel from its top-left corner, below nothing but above the
            // bottom label, so the caret point it reports is also a valid location for the
            // completion list in this panel.
            split.Panel1.Controls.Add(m_scriptBox);
            split.Panel1.Controls.Add(m_errorLabel);
            split.Panel2.Controls.Add(m_outputTabs);
            split.Panel2.Controls.Add(toolStrip);
            Controls.Add(split);
            // The script gets two thirds of the height once the editor has its size in the tab.
            Load += (sender, e) =>
            {
                // Before the editor has a size the height is 0; skipping that case avoids setting
                // a splitter distance of 0. With a height of 600 the script gets 400.
                if (split.Height > 0)
                {
                    split.SplitterDistance = split.Height * 2 / 3;
                }
            };

            try
            {
                m_utils = new PythonScriptEditorUtils(this);
            }
            catch (Exception e)
            {
                // Without the completion service the editor still edits and runs scripts.
                Logger.Warning(m_customObject.Document, "Python completion is not available: {0}", e.Message);
                m_utils = null;
            }

            // Sets the toggle's initial state from the console before the editor is shown.
            UpdateClearOnNewSimulationButton();
            // Hands this editor to the script's console.
            script.PythonScriptConsole.SetScriptEditorForm(this);
            // A positive error line stored in the script means its last run left an error, which
            // is marked again when the editor is reopened.
            if (script.ErrorLine > 0)
            {
                SetErrorLine(script.ErrorLine, script.ShortErrorMessage);
            }
        }

        /// <summary>
        /// The script object edited here.
        /// </summary>
        public CustomObject CustomObject
        {
            get { return m_customObject; }
        }

        /// <summary>
        /// The controller of the script's document, or null once the document is closed.
        /// </summary>
        public SimulationController SimulationController
        {
            get
            {
                // The Document of a deleted object must not be read, so validity is checked first.
                if (!SpaceClaimUtils.IsValid(m_customObject))
                {
                    return null;
                }
                return StructureUtils.TryGetSimulationController(m_customObject.Document);
            }
        }

        /// <summary>
        /// The wrapper of the script, or null when the script was deleted.
        /// </summary>
        public PythonScriptWrapper GetPythonScriptWrapper()
        {
            return DynamicsCustomWrapper<PythonScriptWrapper>.TryGetWrapper(m_customObject);
        }

        /// <summary>
        /// Writes the edited text and the caret position into the script when the text changed.
        /// </summary>
        public void SaveScript()
        {
            PythonScriptWrapper script = GetPythonScriptWrapper();
            // An unchanged text starts no task, so focus changes alone do not change the document.
            if (script == null || script.Script == m_scriptBox.Text)
            {
                return;
            }
            // Text and caret are read now, so the task writes the state at the moment of leaving,
            // not whatever the box holds when the task runs.
            string text = m_scriptBox.Text;
            int position = m_scriptBox.SelectionStart;
            SpaceClaimUtils.ExecuteTask(Resources.ChangedSimulationScriptText, new Task(() =>
            {
                script.Script = text;
                script.CurrentPosition = position;
            }));
        }

        /// <summary>
        /// Makes a window of the script's document the active window.
        /// </summary>
        public void ActivateDocument()
        {
            if (!SpaceClaimUtils.IsValid(m_customObject))
            {
                return;
            }
            Document document = m_customObject.Document;
            // Nothing changes when a window of this document is already active; otherwise the
            // first of its windows is activated, and with none nothing happens.
            if (Window.ActiveWindow != null && Window.ActiveWindow.Document == document)
            {
                return;
            }
            Window window = Window.GetWindows(document).FirstOrDefault();
            if (window != null)
            {
                Window.ActiveWindow = window;
            }
        }

        /// <summary>
        /// Appends script output; the given (start, length) ranges, counted in the whole output,
        /// were written to stderr and are shown in red.
        /// </summary>
        public void PrintOutput(string text, List<Tuple<int, int>> errorSelections)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Appending through the selection at the end keeps the colours of text already shown,
            // which replacing Text would lose.
            m_outputBox.Select(m_outputBox.TextLength, 0);
            m_outputBox.SelectedText = text;
            foreach (Tuple<int, int> selection in errorSelections)
            {
                // A range reaching past the text is skipped. With 3 characters shown and "err\n"
                // appended, the range (3, 4) ends at 7, equal to TextLength, and is coloured.
                if (selection.Item1 + selection.Item2 <= m_outputBox.TextLength)
                {
                    m_outputBox.Select(selection.Item1, selection.Item2);
                    m_outputBox.SelectionColor = Color.Red;
                }
            }
            // Moving the caret back to the end and scrolling keeps the newest output in view.
            m_outputBox.Select(m_outputBox.TextLength, 0);
            m_outputBox.ScrollToCaret();
        }

        public void ClearOutput()
        {
            m_outputBox.Clear();
        }

        public void PrintCompileError(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // CRLF is first reduced to LF so it does not become a doubled break; "a\r\nb\nc"
                // becomes "a\nb\nc" and then gets Environment.NewLine between lines.
                m_compileErrorBox.AppendText(text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
            }
        }

        public void ClearCompileError()
        {
            m_compileErrorBox.Clear();
        }

        public void ShowCompileErrorTab()
        {
            m_outputTabs.SelectedTab = m_compileErrorPage;
        }

        public void ShowOutputTab()
        {
            m_outputTabs.SelectedTab = m_outputPage;
        }

        /// <summary>
        /// Marks a line of the script (counted from 1) and shows the message below the script.
        /// </summary>
        public void SetErrorLine(int line, string message)
        {
            // Clearing first keeps at most one line marked, and an out-of-range line still leaves
            // no stale mark or message behind.
            ClearErrorLine();
            if (line < 1 || line > m_scriptBox.Lines.Length)
            {
                return;
            }
            m_errorLine = line;
            // Select moves the caret, so it is saved here and restored after the highlight is
            // applied.
            int caret = m_scriptBox.SelectionStart;
            int start = m_scriptBox.GetFirstCharIndexFromLine(line - 1);
            // Lines holds the text without line breaks, so only the line's characters are
            // highlighted.
            m_scriptBox.Select(start, m_scriptBox.Lines[line - 1].Length);
            m_scriptBox.SelectionBackColor = s_errorLineColor;
            m_scriptBox.Select(caret, 0);
            m_errorLabel.Text = string.Format("{0}: {1}", line, (message ?? "").Trim());
        }

        public void ClearErrorLine()
        {
            // The script may have been shortened since the mark was set, so the line is checked
            // against the current text before it is uncoloured.
            if (m_errorLine > 0 && m_errorLine <= m_scriptBox.Lines.Length)
            {
                int caret = m_scriptBox.SelectionStart;
                int start = m_scriptBox.GetFirstCharIndexFromLine(m_errorLine - 1);
                m_scriptBox.Select(start, m_scriptBox.Lines[m_errorLine - 1].Length);
                m_scriptBox.SelectionBackColor = m_scriptBox.BackColor;
                m_scriptBox.Select(caret, 0);
            }
            m_errorLine = -1;
            m_errorLabel.Text = "";
        }

        /// <summary>
        /// Puts the caret at the start of a line (counted from 1) and scrolls it into view.
        /// </summary>
        public void ScrollToLine(int line)
        {
            if (line < 1 || line > m_scriptBox.Lines.Length)
            {
                return;
            }
            m_scriptBox.Select(m_scriptBox.GetFirstCharIndexFromLine(line - 1), 0);
            m_scriptBox.ScrollToCaret();
            m_scriptBox.Focus();
        }

        /// <summary>
        /// Shows the completions found for the source; completions for a text that has changed
        /// since are dropped.
        /// </summary>
        public void OnAutocompleteUpdate(string sourceCode, ScriptIDEAutocompleteCollection items)
        {
            // Results come for the text that was sent; if the user typed since, the script no
            // longer matches and the list would be wrong, so it is dropped.
            if (sourceCode != m_scriptBox.Text || items == null)
            {
                return;
            }
            m_completionList.Items.Clear();
            foreach (object item in items)
            {
                m_completionList.Items.Add(item.ToString());
            }
            if (m_completionList.Items.Count == 0)
            {
                // No completions hides the list instead of showing an empty one.
                m_completionList.Visible = false;
                return;
            }
            Point caret = m_scriptBox.GetPositionFromCharIndex(m_scriptBox.SelectionStart);
            // The list sits just below the caret's line: the caret's top plus one font height plus
            // 2 pixels.
            m_completionList.Location = new Point(caret.X, caret.Y + m_scriptBox.Font.Height + 2);
            m_completionList.SelectedIndex = 0;
            m_completionList.Visible = true;
            m_completionList.BringToFront();
            // Bringing the list to the front puts it over the script box, and focus lets it take
            // Enter, Tab and Escape.
            m_completionList.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            // The completion service is stopped only on a disposing call and only once, since the
            // field is cleared after.
            if (disposing && m_utils != null)
            {
                m_utils.Stop();
                m_utils = null;
            }
            base.Dispose(disposing);
        }

        private void ScriptBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.Space)
            {
                // Suppressing the key keeps Ctrl+Space from typing a space into the script.
                e.SuppressKeyPress = true;
                if (m_utils != null)
                {
                    int position = m_scriptBox.SelectionStart;
                    int line = m_scriptBox.GetLineFromCharIndex(position);
                    int column = position - m_scriptBox.GetFirstCharIndexFromLine(line);
                    PythonScriptWrapper script = GetPythonScriptWrapper();
                    // The completion service counts lines from 1.
                    m_utils.queryAutoComplete(m_scriptBox.Text, line + 1, column, script != null && script.ReadOnly);
                }
            }
        }

        private void CompletionList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
            {
                // Enter and Tab are suppressed so they insert the completion rather than a line
                // break or a tab.
                e.SuppressKeyPress = true;
                InsertCompletion();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                m_completionList.Visible = false;
                // Escape hides the list and returns focus without changing the text.
                m_scriptBox.Focus();
            }
        }

        /// <summary>
        /// Replaces the name being typed before the caret with the chosen completion.
        /// </summary>
        private void InsertCompletion()
        {
            string completion = m_completionList.SelectedItem as string;
            m_completionList.Visible = false;
            m_scriptBox.Focus();
            // The list is hidden and the box focused even when nothing is selected, so closing
            // always returns to the text.
            if (completion == null)
            {
                return;
            }
            int end = m_scriptBox.SelectionStart;
            int start = end;
            // Walks back over letters, digits and underscores to find the start of the name being
            // typed. In "agx.Rig" with the caret at 7 it stops at 4, after the dot, so "Rig" is
            // replaced.
            while (start > 0 && (char.IsLetterOrDigit(m_scriptBox.Text[start - 1]) || m_scriptBox.Text[start - 1] == '_'))
            {
                start--;
            }
            m_scriptBox.Select(start, end - start);
            m_scriptBox.SelectedText = completion;
        }

        private PythonScriptConsole Console
        {
            // Null when the script was deleted; every caller returns early in that case.
            get { return GetPythonScriptWrapper()?.PythonScriptConsole; }
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            PythonScriptConsole console = Console;
            if (console == null)
            {
                return;
            }
            // Clear acts on the part of the console whose tab is in view.
            if (m_outputTabs.SelectedTab == m_compileErrorPage)
            {
                console.ClearCompileError();
            }
            else
            {
                console.ClearOutput();
            }
        }

        private void ClearOnNewSimulationButton_Click(object sender, EventArgs e)
        {
            PythonScriptConsole console = Console;
            if (console == null)
            {
                return;
            }
            if (m_outputTabs.SelectedTab == m_compileErrorPage)
            {
                console.ToggleClearOnNewSimulationError();
            }
            else
            {
                console.ToggleClearOnNewSimulationOutput();
            }
            // After toggling, the button is updated from the console instead of flipping its own
            // state, so it always shows the stored setting.
            UpdateClearOnNewSimulationButton();
        }

        /// <summary>
        /// The toggle shows the setting of the console part in the selected tab.
        /// </summary>
        private void UpdateClearOnNewSimulationButton()
        {
            PythonScriptConsole console = Console;
            if (console != null)
            {
                // With no console the button keeps its last state.
                m_clearOnNewSimulationButton.Checked = m_outputTabs.SelectedTab == m_compileErrorPage
                    ? console.ClearOnNewSimulationCompileError
                    : console.ClearOnNewSimulationOutput;
            }
        }
    }
}
