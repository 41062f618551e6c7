using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The material-pair editor writes what is typed into the selected pair; a value outside the
    /// property's range is refused and the box shows the stored value again. A material named like
    /// one in a referenced document but with other properties counts as duplicated.
    /// </summary>
    [Collection("WinForms")]
    public class MaterialPairsTests : SimulatedDocument.WindowTests
    {
        [Fact]
        public void TypedFrictionIsStoredAndANegativeOneRefused()
        {
            Document document = SimulatedDocument.Create(0);
            var steel = new Material(DocumentMaterial.Create(document, "Steel", 7800));
            MaterialPairWrapper pair = null;
            WriteBlock.ExecuteTask("Pair", () => pair = MaterialPairWrapper.GetOrCreate(document.MainPart, steel, steel));
            using (var editor = new MaterialPairs())
            {
                editor.Show();
                MaterialPairWrapper.SelectedMaterialPairWrapper = pair;
                Command friction = Command.GetCommand("SelsaTo.MaterialPairs.Friction");

                friction.ExecuteWithData("0.4");
                friction.ExecuteWithData("-1");

                Assert.Equal("0.4", editor.Controls.Find("FrictionTextBox", true)[0].Text);
                editor.Close();
            }

            Assert.Equal(0.4, document.LoadDynamicsObjects().MaterialPairs.Single().Friction);
        }

        [Fact]
        public void AMaterialNamedAlikeInAReferencedDocumentWithOtherPropertiesIsADuplicate()
        {
            Document document = SimulatedDocument.Create(0);
            Document library = Document.Create();
            DocumentMaterial.Create(document, "Steel", 7800);
            DocumentMaterial.Create(library, "Steel", 7000);
            WriteBlock.ExecuteTask("Reference", () => Component.Create(document.MainPart, Part.Create(library, "Bracket")));

            Assert.Equal(new[] { "Steel" }, new MaterialManager().GetAllDuplicatedMaterials(document).Keys);
        }
    }
}
