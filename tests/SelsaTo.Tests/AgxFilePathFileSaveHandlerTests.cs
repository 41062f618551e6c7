using System.IO;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The licence-gated "with a path file" Save As writes the polyline of the path curve next to
    /// the chosen file, one "X Y Z" line per point.
    /// </summary>
    [Collection("WinForms")]
    public class AgxFilePathFileSaveHandlerTests
    {
        private static string[] SavePathFile(params string[] curveNames)
        {
            Document document = Document.Create();
            for (int i = 0; i < curveNames.Length; i++)
            {
                DesignCurve.Create(document.MainPart, CurveSegment.Create(Point.Create(i, 0, 0), Point.Create(1, 2, 3))).Name = curveNames[i];
            }
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            using (new TestWindow(document))
            {
                new AgxFilePathFileSaveHandler().SaveFile(Path.Combine(folder, "sim.agx"));
            }
            // The handler joins folder and name with the host platform's backslash.
            string pathFile = folder + "\\sim.path";
            return File.Exists(pathFile) ? File.ReadAllLines(pathFile) : null;
        }

        [Fact]
        public void ThePathCurveIsWrittenAsItsPolyline()
        {
            Assert.Equal(new[] { "1 0 0", "1 2 3" }, SavePathFile("Curve", "PathToFollow"));
        }

        [Fact]
        public void ALoneCurveIsThePathAndTwoUnnamedCurvesGiveNoPathFile()
        {
            Assert.Equal(new[] { "0 0 0", "1 2 3" }, SavePathFile("Curve"));
            Assert.Null(SavePathFile("Curve", "Other"));
        }
    }
}
