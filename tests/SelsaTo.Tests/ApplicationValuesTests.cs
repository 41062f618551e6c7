/*
 * Sets several options away from their defaults, resets them and checks every value against the
 * expected default; a second test checks that an aspect ratio under one is read back as one.
 */
using System;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The options the user changes are kept in the settings, and resetting them restores the
    /// defaults new documents and the tessellation start from.
    /// </summary>
    public class ApplicationValuesTests
    {
        [Fact]
        public void ResetRestoresTheDefaults()
        {
            ApplicationValues.DefaultDuration = 42;
            ApplicationValues.NumberOfThreads = 3;
            ApplicationValues.MeshSurfaceDeviation = 0.5;

            // ResetValues must overwrite each value set above, so an assert below fails if any of
            // them survives.
            ApplicationValues.ResetValues();

            Assert.Equal(10.0, ApplicationValues.DefaultDuration);
            Assert.Equal(300.0, ApplicationValues.DefaultFrequency);
            Assert.Equal(300.0, ApplicationValues.JournalFrequency);
            Assert.Equal(-1, ApplicationValues.NumberOfThreads);
            Assert.Equal(ApplicationValues.GetDefaultWorkingDirectory(), ApplicationValues.WorkingDirectory);
            TessellationSettings tessellation = ApplicationValues.TessellationSettings;
            Assert.Equal(1e-3, tessellation.SurfaceDeviation);
            Assert.Equal(Math.PI / 12, tessellation.AngleDeviation, 12);
            // The expected default is one million vertices.
            Assert.Equal(1000u * 1000u, tessellation.MaxVertices);
            Assert.True(tessellation.UseGraphicsTessellation);
        }

        [Fact]
        public void AspectRatioBelowOneIsReadAsOne()
        {
            ApplicationValues.MeshMaxAspectRatio = 0.5;

            Assert.Equal(1.0, ApplicationValues.MeshMaxAspectRatio);
            // Resetting afterwards keeps the clamped setting from reaching other tests that read
            // the same static values.
            ApplicationValues.ResetValues();
        }
    }
}
