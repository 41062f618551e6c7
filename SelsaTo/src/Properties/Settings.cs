using System.Configuration;

namespace SelsaTo.Properties
{
    /// <summary>
    /// The user's add-in settings, kept between sessions. ApplicationValues reads and writes them;
    /// the defaults below are what a new user gets and what Reset restores.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings s_default = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The one settings instance of the add-in.
        /// </summary>
        public static Settings Default => s_default;

        /// <summary>
        /// Folder for the add-in's working files; empty until ApplicationValues fills in the
        /// per-user folder.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string WorkingDirectory
        {
            get { return (string)this["WorkingDirectory"]; }
            set { this["WorkingDirectory"] = value; }
        }

        /// <summary>
        /// Simulation frequency in Hz of new documents.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double DefaultFrequency
        {
            get { return (double)this["DefaultFrequency"]; }
            set { this["DefaultFrequency"] = value; }
        }

        /// <summary>
        /// Setting of older versions that carries a frequency over into DefaultFrequency; 300 means
        /// nothing to carry over.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double DefaultFrequenzy
        {
            get { return (double)this["DefaultFrequenzy"]; }
            set { this["DefaultFrequenzy"] = value; }
        }

        /// <summary>
        /// Simulation duration in seconds of new documents.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public double DefaultDuration
        {
            get { return (double)this["DefaultDuration"]; }
            set { this["DefaultDuration"] = value; }
        }

        /// <summary>
        /// Largest distance between a tessellated surface and the real one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.001")]
        public double DefaultSurfaceDeviation
        {
            get { return (double)this["DefaultSurfaceDeviation"]; }
            set { this["DefaultSurfaceDeviation"] = value; }
        }

        /// <summary>
        /// Largest angle in radians between neighbouring facets of a tessellation (15 degrees).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.26179938779914941")]
        public double DefaultAngleDeviation
        {
            get { return (double)this["DefaultAngleDeviation"]; }
            set { this["DefaultAngleDeviation"] = value; }
        }

        /// <summary>
        /// Largest aspect ratio of a tessellation facet; infinity sets no limit.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Infinity")]
        public double DefaultMaxAspectRatio
        {
            get { return (double)this["DefaultMaxAspectRatio"]; }
            set { this["DefaultMaxAspectRatio"] = value; }
        }

        /// <summary>
        /// Longest edge of a tessellation facet; 0 sets no limit.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double DefaultMaxEdgeLength
        {
            get { return (double)this["DefaultMaxEdgeLength"]; }
            set { this["DefaultMaxEdgeLength"] = value; }
        }

        /// <summary>
        /// Most vertices a tessellated shape may have.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000000")]
        public uint DefaultMaxNumberOfVertices
        {
            get { return (uint)this["DefaultMaxNumberOfVertices"]; }
            set { this["DefaultMaxNumberOfVertices"] = value; }
        }

        /// <summary>
        /// Most faces a tessellated shape may have.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000000")]
        public uint DefaultMaxNumberOfFaces
        {
            get { return (uint)this["DefaultMaxNumberOfFaces"]; }
            set { this["DefaultMaxNumberOfFaces"] = value; }
        }

        /// <summary>
        /// Uses the host's display tessellation instead of making a new one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UseGraphicsTessellation
        {
            get { return (bool)this["UseGraphicsTessellation"]; }
            set { this["UseGraphicsTessellation"] = value; }
        }

        /// <summary>
        /// Warns before a file is overwritten.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayOverwriteWarning
        {
            get { return (bool)this["DisplayOverwriteWarning"]; }
            set { this["DisplayOverwriteWarning"] = value; }
        }

        /// <summary>
        /// Warns about dependent components.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DisplayDependentWarning
        {
            get { return (bool)this["DisplayDependentWarning"]; }
            set { this["DisplayDependentWarning"] = value; }
        }

        /// <summary>
        /// The sequence editor opens at the stored position and size.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SequenceEditorPlacementOverride
        {
            get { return (bool)this["SequenceEditorPlacementOverride"]; }
            set { this["SequenceEditorPlacementOverride"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SequenceEditorXPos
        {
            get { return (int)this["SequenceEditorXPos"]; }
            set { this["SequenceEditorXPos"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SequenceEditorYPos
        {
            get { return (int)this["SequenceEditorYPos"]; }
            set { this["SequenceEditorYPos"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SequenceEditorWidth
        {
            get { return (int)this["SequenceEditorWidth"]; }
            set { this["SequenceEditorWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SequenceEditorHeight
        {
            get { return (int)this["SequenceEditorHeight"]; }
            set { this["SequenceEditorHeight"] = value; }
        }

        /// <summary>
        /// Threads of the physics engine; a negative number chooses from the processor count.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int NumberOfThreads
        {
            get { return (int)this["NumberOfThreads"]; }
            set { this["NumberOfThreads"] = value; }
        }

        /// <summary>
        /// Recording frequency in Hz of new documents.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public double JournalFrequency
        {
            get { return (double)this["JournalFrequency"]; }
            set { this["JournalFrequency"] = value; }
        }

        /// <summary>
        /// Uses the Python that comes with the add-in.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UseDefaultPythonEnvironment
        {
            get { return (bool)this["UseDefaultPythonEnvironment"]; }
            set { this["UseDefaultPythonEnvironment"] = value; }
        }

        /// <summary>
        /// Path of the Python used instead of the default one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomPythonEnvironment
        {
            get { return (string)this["CustomPythonEnvironment"]; }
            set { this["CustomPythonEnvironment"] = value; }
        }

        /// <summary>
        /// Extra folders searched for Python scripts.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PythonCustomScriptsPaths
        {
            get { return (string)this["PythonCustomScriptsPaths"]; }
            set { this["PythonCustomScriptsPaths"] = value; }
        }

        /// <summary>
        /// Export writes only bodies that are visible or collide.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportOnlyEnabledRigidBodies
        {
            get { return (bool)this["ExportOnlyEnabledRigidBodies"]; }
            set { this["ExportOnlyEnabledRigidBodies"] = value; }
        }

        /// <summary>
        /// Export merges the render data of a body.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportMergeRenderData
        {
            get { return (bool)this["ExportMergeRenderData"]; }
            set { this["ExportMergeRenderData"] = value; }
        }

        /// <summary>
        /// Export merges the geometries of a body.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportMergeGeometries
        {
            get { return (bool)this["ExportMergeGeometries"]; }
            set { this["ExportMergeGeometries"] = value; }
        }

        /// <summary>
        /// Export computes texture coordinates again.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RecomputeTextureCoordinates
        {
            get { return (bool)this["RecomputeTextureCoordinates"]; }
            set { this["RecomputeTextureCoordinates"] = value; }
        }

        /// <summary>
        /// Colour of the top of the external viewer's background, red part from 0 to 1.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ViewerBackgroundColorUpperR
        {
            get { return (double)this["ViewerBackgroundColorUpperR"]; }
            set { this["ViewerBackgroundColorUpperR"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ViewerBackgroundColorUpperG
        {
            get { return (double)this["ViewerBackgroundColorUpperG"]; }
            set { this["ViewerBackgroundColorUpperG"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ViewerBackgroundColorUpperB
        {
            get { return (double)this["ViewerBackgroundColorUpperB"]; }
            set { this["ViewerBackgroundColorUpperB"] = value; }
        }

        /// <summary>
        /// Colour of the bottom of the external viewer's background, red part from 0 to 1.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ViewerBackgroundColorLowerR
        {
            get { return (double)this["ViewerBackgroundColorLowerR"]; }
            set { this["ViewerBackgroundColorLowerR"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ViewerBackgroundColorLowerG
        {
            get { return (double)this["ViewerBackgroundColorLowerG"]; }
            set { this["ViewerBackgroundColorLowerG"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double ViewerBackgroundColorLowerB
        {
            get { return (double)this["ViewerBackgroundColorLowerB"]; }
            set { this["ViewerBackgroundColorLowerB"] = value; }
        }
    }
}
