using System.IO;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// At start-up the add-in opens its log in the working directory's log folder, or in the temp
    /// folder when there is none.
    /// </summary>
    [Collection("WinForms")]
    public class LoggerTests
    {
        [Fact]
        public void StartUpLogsIntoTheWorkingDirectoryOrElseIntoTemp()
        {
            string workingDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(workingDirectory, "log files"));
            try
            {
                Logger.Init(workingDirectory);

                string log = File.ReadAllText(Path.Combine(workingDirectory, "log files", "DraneMex.log"));
                Assert.Contains("DraneMex, version 2.9.5, serialization " + VersionUtils.CURRENT_SERIALIZATION, log);
            }
            finally
            {
                Logger.Init(Path.Combine(workingDirectory, "without log folder"));
                Directory.Delete(workingDirectory, true);
            }
            string fallbackLog = agx.Logger.instance().getLogFilename();
            Assert.StartsWith(Path.GetTempPath(), fallbackLog);
            Assert.DoesNotContain(workingDirectory, fallbackLog);
        }
    }
}
