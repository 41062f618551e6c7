using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The external viewer is started with the arguments built from the launch description: a
    /// recording run gets the journal and solver options, a playback of a session gets the journal
    /// and session and no solver options. No process is started here.
    /// </summary>
    public class ExternalProcessInfoTests
    {
        private static AgxExternalProcessInfo Launch(AgxJournalState state)
        {
            AgxExternalProcessInfo info = AgxExternalProcessInfo.Create();
            info.AgxFilePath = "scene.agx";
            info.State = state;
            info.JournalPath = "run.agxJournal";
            info.SessionName = "first";
            info.JournalConfigurationFile = "config.json";
            info.NumberOfIterations = 20;
            info.SimulationPauseAt = 2;
            return info;
        }

        [Fact]
        public void RecordingAndPlaybackGetTheirOwnArguments()
        {
            string record = AgxExternalProcessInfo.ToAgxArgumentString(Launch(AgxJournalState.JOURNALRECORD));
            Assert.StartsWith("\"scene.agx\"", record);
            Assert.Contains("--journalRecord --journalConfiguration \"config.json\"", record);
            Assert.Contains("--journalRecordPath \"run.agxJournal\"", record);
            Assert.Contains("--numIterations 20", record);
            Assert.Contains("--pauseAfter 2", record);

            string playback = AgxExternalProcessInfo.ToAgxArgumentString(Launch(AgxJournalState.JOURNALPLAYBACK));
            Assert.Contains("\"run.agxJournal\" --sessionName  \"first\"", playback);
            Assert.DoesNotContain("--journalRecord", playback);
            Assert.DoesNotContain("--numIterations", playback);
            Assert.DoesNotContain("--pauseAfter", playback);
        }

        [Fact]
        public void NoPlotFileGivesNoPlotOption()
        {
            string record = AgxExternalProcessInfo.ToAgxArgumentString(Launch(AgxJournalState.JOURNALRECORD));
            Assert.DoesNotContain("--xmlPlot", record);
        }
    }
}
