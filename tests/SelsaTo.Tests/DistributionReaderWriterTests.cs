/*
 * Round-trips body distributions through JSON. A helper builds a document with one template, a
 * distribution named Mix and one weighted model, and exports it. The tests import that file into
 * the same document, into an empty one and under a wrong extension, and also export a model with
 * no template.
 */
using System.IO;
using System.Linq;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Xunit;
using static SelsaTo.DistributionReaderWriter;

namespace SelsaTo.Tests
{
    /// <summary>
    /// A body distribution exported to JSON comes back under a free name with its models, weights
    /// and templates; models whose template the document lacks are kept with a warning, and files
    /// of other kinds are refused.
    /// </summary>
    [Collection("WinForms")]
    public class DistributionReaderWriterTests
    {
        /// <summary>
        /// Returns the path of the exported file and hands back the document and template, so
        /// callers can compare the imported model with them.
        /// </summary>
        private static string ExportMix(out Document document, out TemplateWrapper template)
        {
            document = Document.Create();
            // Makes the template from the added box, so the model below has a template to point
            // to.
            AddToTemplateCapsule.CreateTemplateWrapperFromBody(SimulatedDocument.AddBoxes(document, 1)[0], StructureUtils.LoadDynamicsObjects(document));
            template = StructureUtils.LoadDynamicsObjects(document).Templates.Single();
            BodyDistributionWrapper mix = BodyDistributionWrapper.Create(document.MainPart, "Mix");
            BodyModelWrapper big = BodyModelWrapper.Create(document.MainPart, "Big", template);
            // Weight 3 is checked after import to show that weights come through the file.
            big.ProbabilityWeight = 3;
            mix.AddBodyModel(big);
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");
            Assert.True(ExportDistributionJSON(mix, file));
            return file;
        }

        [Fact]
        public void ExportedDistributionIsImportedWithItsModels()
        {
            string file = ExportMix(out Document document, out TemplateWrapper template);

            Assert.Equal(ImportResult.OK, ImportDistributionToDocument(file, document, out BodyDistributionWrapper imported));

            // Mix still exists in this document, so the import takes a free name, here Mix_1.
            Assert.Equal("Mix_1", imported.Name);
            BodyModelWrapper model = imported.BodyModels.Single();
            Assert.Equal("Big", model.Name);
            Assert.Equal(3, model.ProbabilityWeight);
            Assert.Equal(template.Subject, model.TemplateWrapper.Subject);
        }

        [Fact]
        public void MissingTemplatesWarnAndOtherFileKindsFail()
        {
            string file = ExportMix(out Document document, out TemplateWrapper template);
            Document other = Document.Create();

            // The other document has no templates, so the model is kept with a null template and
            // the result is WARNING.
            Assert.Equal(ImportResult.WARNING, ImportDistributionToDocument(file, other, out BodyDistributionWrapper imported));
            Assert.Null(imported.BodyModels.Single().TemplateWrapper);

            string text = Path.ChangeExtension(file, ".txt");
            // The same JSON content under a .txt extension makes the import fail and hand back
            // null.
            File.Copy(file, text);
            Assert.Equal(ImportResult.FAIL, ImportDistributionToDocument(text, other, out imported));
            Assert.Null(imported);
        }

        [Fact]
        public void AModelWithoutTemplateIsExportedAndImportedWithAWarning()
        {
            Document document = Document.Create();
            BodyDistributionWrapper mix = BodyDistributionWrapper.Create(document.MainPart, "Mix");
            mix.AddBodyModel(BodyModelWrapper.Create(document.MainPart, "Loose", null));
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");

            Assert.True(ExportDistributionJSON(mix, file));

            Assert.Equal(ImportResult.WARNING, ImportDistributionToDocument(file, document, out BodyDistributionWrapper imported));
            Assert.Equal("Loose", imported.BodyModels.Single().Name);
        }
    }
}
