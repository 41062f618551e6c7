using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Gui;
using SelsaTo.Wrappers.V1;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The script editor writes the edited text into the script it edits.
    /// </summary>
    [Collection("WinForms")]
    public class PythonScriptEditorFormTests
    {
        [Fact]
        public void SavedTextIsTheScriptOfTheWrapper()
        {
            Document document = Document.Create();
            PythonScriptWrapper script = PythonScriptWrapper.Create(document.MainPart);
            script.Script = "print(1)\n";

            using (Form form = new Form())
            {
                PythonScriptEditorForm editor = new PythonScriptEditorForm(script);
                form.Controls.Add(editor);
                form.Show();
                // The script box is the one rich text box the user can type in.
                RichTextBox scriptBox = WinFormsCollection.AllControls(editor).OfType<RichTextBox>().Single(box => !box.ReadOnly);
                Assert.Equal("print(1)\n", scriptBox.Text);

                scriptBox.Text = "print(2)\n";
                editor.SaveScript();

                Assert.Equal("print(2)\n", editor.GetPythonScriptWrapper().Script);
            }
        }
    }
}
