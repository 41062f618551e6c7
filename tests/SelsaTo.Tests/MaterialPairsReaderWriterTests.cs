/*
 * Writes a document's materials to a temporary XML file, loads that file's text back, and checks
 * the static Materials and ContactMaterials lists the reader fills. A second test loads
 * hand-written XML instead, once with a number and once with text that is not a number.
 */
using System.IO;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Materials go out to an XML file and come back in: the document's materials with their
    /// densities and the material pairs with their contact values; a pair whose material the
    /// file does not list is left out.
    /// </summary>
    [Collection("WinForms")]
    public class MaterialPairsReaderWriterTests
    {
        [Fact]
        public void ExportedMaterialsAndPairsAreReadBack()
        {
            Document document = Document.Create();
            var steel = new Material(DocumentMaterial.Create(document, "Steel", 7800));
            var rubber = new Material(DocumentMaterial.Create(document, "Rubber", 1100));
            // Creating the pair and setting its friction run together inside
            // WriteBlock.ExecuteTask as one named task.
            WriteBlock.ExecuteTask("Pair", () => MaterialPairWrapper.GetOrCreate(document.MainPart, steel, rubber).Friction = 0.7);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_Materials.xml");
            try
            {
                Assert.True(MaterialPairsReaderWriter.StoreMaterialsToXMLFile(file, document));
                // LoadFromXMLFile takes XML text rather than a path, so the file is read first.
                Assert.True(MaterialPairsReaderWriter.LoadFromXMLFile(File.ReadAllText(file)));
            }
            finally
            {
                File.Delete(file);
            }

            // Entries are sorted before comparing so their order in the file does not matter; 1100
            // and 7800 are the densities given when the materials were created.
            Assert.Equal(new[] { "Rubber:1100", "Steel:7800" }, MaterialPairsReaderWriter.Materials.Select(m => m.getName() + ":" + m.getBulkMaterial().getDensity()).OrderBy(s => s).ToArray());
            agx.ContactMaterial pair = MaterialPairsReaderWriter.ContactMaterials.Single();
            Assert.Equal(new[] { "Rubber", "Steel" }, new[] { pair.getMaterial1().getName(), pair.getMaterial2().getName() }.OrderBy(s => s).ToArray());
            Assert.Equal(0.7, pair.getFrictionCoefficient());
            // The solve type is never set above, so DIRECT_AND_ITERATIVE comes from the export or
            // the load.
            Assert.Equal(agx.FrictionModel.SolveType.DIRECT_AND_ITERATIVE, pair.getFrictionModel().getSolveType());
        }

        [Fact]
        public void PairOfAnUnlistedMaterialIsLeftOutAndABadNumberFailsTheLoad()
        {
            // string.Format fills {0}, so one template serves both the numeric and the non-numeric
            // case; Wood is not among the listed materials.
            const string xml = "<MaterialSpecification><Materials><Material><name>Steel</name><frictionCoefficient>{0}</frictionCoefficient></Material></Materials>"
                + "<ContactMaterials><ContactMaterial><material1>Steel</material1><material2>Wood</material2></ContactMaterial></ContactMaterials></MaterialSpecification>";

            Assert.True(MaterialPairsReaderWriter.LoadFromXMLFile(string.Format(xml, "0.5")));
            Assert.Equal("Steel", MaterialPairsReaderWriter.Materials.Single().getName());
            // The Steel and Wood pair is dropped because Wood has no Material entry.
            Assert.Empty(MaterialPairsReaderWriter.ContactMaterials);

            // A friction value that does not parse as a number makes the whole load return false.
            Assert.False(MaterialPairsReaderWriter.LoadFromXMLFile(string.Format(xml, "half")));
        }
    }
}
