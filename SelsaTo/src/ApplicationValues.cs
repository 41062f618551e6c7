/*
 * Exposes the plugin's persisted user settings as static properties backed by
 * Properties.Settings.Default. Every getter reads the stored value directly, and every setter
 * assigns it and saves at once, so each change is persisted on its own. The static constructor
 * runs a one-time migration before any property is first used. It removes the old default working
 * directory, moves an empty or old working directory to the per-user application data folder, and
 * copies a value from the legacy DefaultFrequenzy field into DefaultFrequency.
 * TessellationSettings and AgxExportSettings build new objects from several stored values on each
 * read.
 */
using System;
using System.Linq;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo
{
    #region Class

    #region Static Properties

    /// <summary>
    /// Application wide values.
    /// </summary>
    public static class ApplicationValues
    {
        public const string MeshSurfaceDeviationKey = "DefaultSurfaceDeviation";
        public const string MeshAngleDeviationKey = "DefaultAngleDeviation";
        public const string MeshAspectRatioKey = "DefaultMaxAspectRatio";
        public const string MeshMaxEdgeLengthKey = "DefaultMaxEdgeLength";
        public const string MaxNumberOfVerticesKey = "DefaultMaxNumberOfVertices";
        public const string MaxNumberOfFacesKey = "DefaultMaxNumberOfFaces";
        public const string DefaultFrequencyKey = "DefaultFrequency";
        public const string DefaultDurationKey = "DefaultDuration";
        public const string WorkingDirectoryKey = "WorkingDirectory";
        public const string NumberOfThreadsKey = "NumberOfThreads";
        public const string UseDefaultPythonKey = "UseDefaultPython";
        public const string CustomPythonPathKey = "CustomPythonPath";

        // Needed to protect DefaultFrequency value since there was a bug in the 2.7 release that
        // overwrote valid values with 300Hz during initial load since frequency has been decoupled
        // from the journal.
        public const double OLD_DEFAULT_FREQUENCY = 300.0;
        public const string OLD_DEFAULT_FREQUENCY_STRING = "300";

        /// <summary>
        /// Runs once, before any static property or method of this class is first used. Reading one
        /// of the const keys does not trigger it, because consts are compiled into the caller. The
        /// steps run in order: delete the old directory, repair the working directory, then migrate
        /// the frequency.
        /// </summary>
        static ApplicationValues()
        {
            SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;

            // The old path is computed once. It is used both for the delete and to decide whether
            // the stored path must be replaced.
            String oldDefaultWorkingDirectory = GetOldDefaultWorkingDirectory();
            // Cleanup old default directory
            if (s.WorkingDirectory == oldDefaultWorkingDirectory)
            {
                // Remove the old default working directory. No user directory file can be in here.
                try
                {
                    // The delete is recursive. Any exception, such as a directory that is already
                    // gone or a locked file, is swallowed so the rest of the migration still runs.
                    System.IO.Directory.Delete(oldDefaultWorkingDirectory, true);
                }
                catch
                {
                  // no idea what really could happen here.
                }
            }

            // An empty path and the old default are handled the same way: both are replaced by
            // GetDefaultWorkingDirectory() and saved. After that save this branch does not match
            // again for the same setting.
            if ((s.WorkingDirectory.Length == 0)
                || (s.WorkingDirectory == oldDefaultWorkingDirectory))
            {
                ResetWorkingDirectory(s);
                s.Save();
            }

            // A non-positive legacy value is forced to 300. The next check then sees nothing to
            // migrate. This assignment is saved only if some later Save call runs.
            if (s.DefaultFrequenzy <= 0) {
                s.DefaultFrequenzy = OLD_DEFAULT_FREQUENCY;
            }

            // Any legacy value other than 300 is copied into DefaultFrequency, and the legacy
            // field is parked at 300 so the copy happens only once. Example: a stored legacy value
            // of 500 makes DefaultFrequency = 500 and legacy = 300, and both are saved. On the
            // next start 300 equals the constant, so nothing is copied.
            if (s.DefaultFrequenzy != OLD_DEFAULT_FREQUENCY)
            {
                s.DefaultFrequency = s.DefaultFrequenzy;
                s.DefaultFrequenzy = OLD_DEFAULT_FREQUENCY;
                s.Save();
            }
        }

        /// <summary>
        /// Builds the path by plain string concatenation under the Personal folder. It is used only
        /// to detect and remove the previous default location.
        /// </summary>
        public static string GetOldDefaultWorkingDirectory()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                + "\\DraneMex";
        }

        /// <summary>
        /// Uses Path.Combine under the per-user ApplicationData folder. This is the value that
        /// empty or outdated working directories are reset to.
        /// </summary>
        public static string GetDefaultWorkingDirectory()
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "DraneMex");
        }

        private static void ResetWorkingDirectory(SelsaTo.Properties.Settings settings)
        {
            settings.WorkingDirectory = GetDefaultWorkingDirectory();
        }

        /// <summary>
        /// Reset() restores every setting to its default. The working directory is then replaced
        /// with the computed per-user path before saving, so the stored result never holds an empty
        /// or old path from the reset.
        /// </summary>
        public static void ResetValues()
        {
            SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
            s.Reset();
            ResetWorkingDirectory(s);
            s.Save();
        }

        /// <summary>
        /// All setters below follow the same pattern: assign, then Save() at once. Setting several
        /// values in a row therefore writes the settings once per value.
        /// </summary>
        public static double MeshSurfaceDeviation
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultSurfaceDeviation;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultSurfaceDeviation = value;
                s.Save();
            }
        }

        public static double MeshAngleDeviation
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultAngleDeviation;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultAngleDeviation = value;
                s.Save();
            }
        }

        public static double MeshMaxAspectRatio
        {
            get
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                // A stored value below 1 is repaired through the property setter, which writes 1.0
                // and saves. Example: a stored 0.5 reads as 1.0 and stays 1.0 afterwards. Reading
                // this getter can therefore persist settings.
                if (s.DefaultMaxAspectRatio < 1) // cleanup old erronous settings (means value must be set first after plugin update)
                    MeshMaxAspectRatio = 1.0;
                return s.DefaultMaxAspectRatio;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultMaxAspectRatio = value;
                s.Save();
            }
        }

        public static double MeshMaxEdgeLength
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultMaxEdgeLength;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultMaxEdgeLength = value;
                s.Save();
            }
        }

        /// <summary>
        /// Stored as uint, so a negative count cannot be held. The same applies to
        /// MaxNumberOfFaces.
        /// </summary>
        public static uint MaxNumberOfVertices
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultMaxNumberOfVertices;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultMaxNumberOfVertices = value;
                s.Save();
            }
        }

        public static uint MaxNumberOfFaces
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultMaxNumberOfFaces;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultMaxNumberOfFaces = value;
                s.Save();
            }
        }

        /// <summary>
        /// Each read builds a new object from the current stored values. Later setting changes do
        /// not alter an object already returned. Because MeshMaxAspectRatio is read here, this
        /// getter can also trigger the aspect-ratio repair and a save.
        /// </summary>
        public static TessellationSettings TessellationSettings
        {
            get
            {
                return new TessellationSettings(
                    UseGraphicsTessellation,
                    new TessellationOptions(MeshSurfaceDeviation, MeshAngleDeviation, MeshMaxAspectRatio, MeshMaxEdgeLength),
                    MaxNumberOfVertices,
                    MaxNumberOfFaces
                );
            }
        }

        public static double DefaultDuration
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultDuration;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultDuration = value;
                s.Save();
            }
        }

        /// <summary>
        /// This is the target of the one-time migration from the legacy DefaultFrequenzy field in
        /// the static constructor. It is stored separately from JournalFrequency.
        /// </summary>
        public static double DefaultFrequency
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DefaultFrequency;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DefaultFrequency = value;
                s.Save();
            }
        }

        public static string WorkingDirectory
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.WorkingDirectory;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.WorkingDirectory = value;
                s.Save();
            }
        }
        
        public static bool UseGraphicsTessellation
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.UseGraphicsTessellation;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.UseGraphicsTessellation = value;
                s.Save();
            }
        }

        public static bool DisplayOverwriteWarning
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DisplayOverwriteWarning;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DisplayOverwriteWarning = value;
                s.Save();
            }
        }
        
        public static bool DisplayDependentWarning
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.DisplayDependentWarning;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.DisplayDependentWarning = value;
                s.Save();
            }
        }

        /// <summary>
        /// Returns a rectangle only while the override flag is set; null means no stored placement.
        /// The four coordinates are read only when the flag is true.
        /// </summary>
        public static System.Drawing.Rectangle? SequenceEditorSize
        {
            get
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                if (s.SequenceEditorPlacementOverride)
                {
                    return new System.Drawing.Rectangle(s.SequenceEditorXPos,
                                                        s.SequenceEditorYPos,
                                                        s.SequenceEditorWidth,
                                                        s.SequenceEditorHeight);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                // A null value clears only the flag and leaves the old coordinates in storage. The
                // getter ignores them until a non-null rectangle sets the flag again.
                if (value.HasValue)
                {
                    System.Drawing.Rectangle rect = value.Value;
                    s.SequenceEditorPlacementOverride = true;
                    s.SequenceEditorXPos = rect.X;
                    s.SequenceEditorYPos = rect.Y;
                    s.SequenceEditorWidth = rect.Width;
                    s.SequenceEditorHeight = rect.Height;
                }
                else
                {
                    s.SequenceEditorPlacementOverride = false;
                    // dont save position information - but disable it for future runs
                }

                s.Save();
            }
        }

        public static int NumberOfThreads
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.NumberOfThreads;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.NumberOfThreads = value;
                s.Save();
            }
        }

        public static double JournalFrequency
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.JournalFrequency;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.JournalFrequency = value;
                s.Save();
            }
        }

        public static bool UseDefaultPythonEnvironment
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.UseDefaultPythonEnvironment;
            }

            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.UseDefaultPythonEnvironment = value;
                s.Save();
            }
        }

        public static string CustomPythonEnvironment
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.CustomPythonEnvironment;
            }

            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.CustomPythonEnvironment = value;
                s.Save();
            }
        }

        public static string PythonCustomScriptsPaths
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.PythonCustomScriptsPaths;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.PythonCustomScriptsPaths = value;
                s.Save();
            }
        }

        /// <summary>
        /// The getter builds the export settings from the whole Settings object. The setter copies
        /// back exactly four fields; OnlyVisibleOrWithCollision is stored under the
        /// ExportOnlyEnabledRigidBodies key.
        /// </summary>
        public static AgxExportSettings AgxExportSettings
        {
            get
            {
                return new AgxExportSettings(SelsaTo.Properties.Settings.Default);
            }

            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ExportOnlyEnabledRigidBodies = value.OnlyVisibleOrWithCollision;
                s.ExportMergeRenderData = value.MergeRenderData;
                s.ExportMergeGeometries = value.MergeGeometries;
                s.RecomputeTextureCoordinates = value.RecomputeTextureCoordinates;
                s.Save();
            }
        }

        /// <summary>
        /// Upper and lower viewer background colours are kept as three separate channel values
        /// each. No range is enforced here.
        /// </summary>
        public static double ViewerBackgroundColorUpperR
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.ViewerBackgroundColorUpperR;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ViewerBackgroundColorUpperR = value;
                s.Save();
            }
        }

        public static double ViewerBackgroundColorUpperG
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.ViewerBackgroundColorUpperG;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ViewerBackgroundColorUpperG = value;
                s.Save();
            }
        }

        public static double ViewerBackgroundColorUpperB
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.ViewerBackgroundColorUpperB;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ViewerBackgroundColorUpperB = value;
                s.Save();
            }
        }

        public static double ViewerBackgroundColorLowerR
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.ViewerBackgroundColorLowerR;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ViewerBackgroundColorLowerR = value;
                s.Save();
            }
        }

        public static double ViewerBackgroundColorLowerG
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.ViewerBackgroundColorLowerG;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ViewerBackgroundColorLowerG = value;
                s.Save();
            }
        }

        public static double ViewerBackgroundColorLowerB
        {
            get
            {
                return SelsaTo.Properties.Settings.Default.ViewerBackgroundColorLowerB;
            }
            set
            {
                SelsaTo.Properties.Settings s = SelsaTo.Properties.Settings.Default;
                s.ViewerBackgroundColorLowerB = value;
                s.Save();
            }
        }

        #endregion
    }

    #endregion
}
