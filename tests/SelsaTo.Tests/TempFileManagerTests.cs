using System.IO;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// At shutdown the add-in deletes the temporary files its exports registered.
    /// </summary>
    [Collection("WinForms")]
    public class TempFileManagerTests
    {
        [Fact]
        public void ShutdownDeletesTheRegisteredTempFiles()
        {
            string path = TempFileManager.GenerateTempFileName("agx");
            File.WriteAllText(path, "scene");
            TempFileManager.AddTemporaryFile(path);

            TempFileManager.DeleteAllTempFiles();

            Assert.False(File.Exists(path));
        }
    }
}
