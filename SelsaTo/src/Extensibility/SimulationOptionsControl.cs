/*
 * Edits the add-in options: mesh tessellation settings, simulation defaults, recording
 * frequencies, working directory, thread count, Python paths and export flags. Values load through
 * UpdateInputs from ApplicationValues, or from the active document's SimulationWrapper when "this
 * document" is chosen in domainComboBox. Each text box's Leave handler parses its own entry right
 * away, and ParseAndUpdateAllOptions re-parses them all in one pass. Invalid input never
 * overwrites a stored value; the box is rewritten with the last accepted value instead. Callers
 * then read the results through the public properties, such as TessellationSettings and
 * AgxExportSettings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Modeler;

using agxSWIG = agx.agxSWIG;

using SelsaTo;
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    public partial class SimulationOptionsControl : UserControl
    {
        /// <summary>
        /// Thread count chosen for the solver; the combo box shows it at index m_numThreads - 1.
        /// </summary>
        private int m_numThreads;
        /// <summary>
        /// Edited copy of the tessellation settings; the Parse methods write straight into its
        /// members by ref, and UpdateInputs replaces it with a fresh clone.
        /// </summary>
        TessellationSettings m_tessSettings = TessellationSettings.DefaultSettings.Clone();
        double m_defaultDuration = 10.0;
        double m_defaultFrequency = 300.0;
        double m_defaultJournalFrequency = 300.0;
        /// <summary>
        /// Stays -1 until UpdateInputs assigns it from the document or from application defaults.
        /// </summary>
        double m_currentJournalFrequency = -1.0;  // Value is initialized in UpdateInputs
        /// <summary>
        /// Has no text box of its own; it only caps the current journal frequency in
        /// ParseCurrentJournalFrequency.
        /// </summary>
        double m_currentFrequency = -1.0;  // Value is initialized in UpdateInputs

        public SimulationOptionsControl()
        {
            InitializeComponent();
            SetupTranslations();

            // The per-document entry is offered only when the active document already has a
            // SimulationWrapper, so index 0 is either the per-document scope or the
            // all-new-documents scope.
            var window = Window.ActiveWindow;
            if (window != null && window.Document != null)
                if (StructureUtils.LoadDynamicsObjects(window.Document).SimWrapper != null)
                    domainComboBox.Items.Add(SelsaTo.Properties.Resources.ThisDocumentText);
            domainComboBox.Items.Add(SelsaTo.Properties.Resources.AllNewDocumentsOptionsText);
            // Selecting index 0 raises SelectedIndexChanged, so UpdateInputs runs here, before the
            // thread count below is computed.
            domainComboBox.SelectedIndex = 0;

            // Overwrites whatever NumberOfThreads UpdateInputs just set; the combo box then
            // selects this computed count.
            CalculateNumberofThreads();
            UpdateNumThreadsComboBox();
            // These subscriptions keep the simulation view button's caption and enabled state in
            // step with the shared command after construction.
            ModificationManager.SimulationViewCapsule.Command.TextChanged += new EventHandler<CommandTextChangedEventArgs>(DebugViewTextChanged);
            ModificationManager.SimulationViewCapsule.Updated += new EventHandler(SimulationViewCapsule_Updated);
            DebugViewButton.Text = ModificationManager.SimulationViewCapsule.Command.Text;
            DebugViewButton.Enabled = ModificationManager.SimulationViewCapsule.Command.IsEnabled;
        }

        private void SetupTranslations()
        {
            // Labels get their text from localized resources, most with a trailing colon appended.
            SurfaceDeviationLabel.Text = SelsaTo.Properties.Resources.SurfaceDeviationText + ":";
            AngleDeviationLabel.Text = SelsaTo.Properties.Resources.AngleDeviationText + ":";
            MaxVerticesLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationMaxVerticesText + ":";
            MaxFacesLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationMaxFacesText + ":";
            DebugViewButton.Text = SelsaTo.Properties.Resources.SimulationOptionsOpenSimulationText;
            defaultDurationLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsDefaultDurationText + ":";
            frequencyLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsDefaultFrequencyText + ":";
            simulationLabel.Text = SelsaTo.Properties.Resources.SimulationGroupText;
            label1.Text = SelsaTo.Properties.Resources.SimulationOptionsWorkingDirectoryText + ":";
            WorkingDirectoryBrowserDialog.Description = SelsaTo.Properties.Resources.SimulationOptionsWorkingDirectoryBrowserDialogText;
            ResetPlugin.Text = SelsaTo.Properties.Resources.SimulationOptionsResetOptionsButtonText;
            MaxEdgeLengthLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationMaxEdgeLengthText + ":";
            MaxAspectRatioLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationMaxAspectRatioText + ":";
            UseGraphicsTessellationCheckBox.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationUseGraphicsText;
            numThreadsLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsNumberOfThreadsText + ":";
            MeshTesselationGroup.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationText;
            TesselationOptionsLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsTesselationOptionsForText + ":";
            RecordingLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsRecordingLabel;
            MaxFrequencyNewDocumentLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsMaxFrequencyNewDocumentsText;
            MaxFrequencyCurrentDocumentLabel.Text = SelsaTo.Properties.Resources.SimulationOptionsMaxFrequencyCurrentDocumentText;

            PythonEnvironmentPathLabel.Text = SelsaTo.Properties.Resources.PythonEnvironmentPathText;
            PythonCustomScriptsPathsLabel.Text = SelsaTo.Properties.Resources.PythonCustomScriptsPathText;
            UseEmbeddedPythonEnvironmentLabel.Text = SelsaTo.Properties.Resources.UseEmbeddedPythonEnvironmentText;
            PythonScriptingLabel.Text = SelsaTo.Properties.Resources.RestartRequiredText;
            PythonScriptingGroup.Text = SelsaTo.Properties.Resources.PythonScriptingText;

            ExportAgxOptimiationGroup.Text = SelsaTo.Properties.Resources.ExportAgxOptimizationGroupText;
            ExportOnlyEnabledRigidBodiesLabel.Text = SelsaTo.Properties.Resources.ExportOnlyEnabledRigidBodiesText;
            ExportMergeRenderDataLabel.Text = SelsaTo.Properties.Resources.ExportMergeRenderDataText;
            RecomputeTextureCoordinatesDataLabel.Text = SelsaTo.Properties.Resources.RecomputeTextureCoordinatesText;
        }

        private void CalculateNumberofThreads()
        {
            // Example: with 8 CPUs, 8 / 2 + 1 = 5, which Clamp with bounds 1 and 4 brings to 4;
            // with 1 CPU it is 0 + 1 = 1.
            int numCpus = System.Environment.ProcessorCount;
            m_numThreads = PhysicsUtils.Clamp(numCpus / 2 + 1, 1, 4);
        }

        private void UpdateNumThreadsComboBox()
        {
            int numCpus = System.Environment.ProcessorCount;

            // A zero or negative count is replaced by the computed default before it is used as an
            // index.
            if (m_numThreads <= 0)
            {
                CalculateNumberofThreads();
            }
            // The list "1" to ProcessorCount is built only once, on the first call; later calls
            // just move the selection.
            if (numThreadsComboBox.Items.Count == 0)
            {
                object[] numThreads = new object[numCpus];
                for (int i = 1; i <= numCpus; ++i)
                {
                    numThreads[i - 1] = i.ToString();
                }
                numThreadsComboBox.Items.AddRange(numThreads);
            }

            // Example: with 4 CPUs and m_numThreads 3, index 2 ("3") is selected; a count above
            // the CPU count leaves the selection as it was. Setting SelectedIndex can raise
            // SelectedIndexChanged, whose handler feeds the count back through NumberOfThreads.
            if (m_numThreads <= numCpus)
            {
                numThreadsComboBox.SelectedIndex = m_numThreads - 1;
            }
        }

        public void UpdateInputs()
        {
            // For the application-wide scope, tessellation comes from ApplicationValues whether or
            // not a document is open.
            if (ApplicationWideMeshSettings)
            {
                m_tessSettings = ApplicationValues.TessellationSettings.Clone();
            }

            var window = Window.ActiveWindow;
            bool updatedFromSimulationWrapper = false;
            if (window != null && window.Document != null)
            {
                SimulationWrapper simWrapper = StructureUtils.LoadDynamicsObjects(window.Document).SimWrapper;
                if (simWrapper != null)
                {
                    // For the per-document scope, tessellation is taken from the document; with no
                    // wrapper, m_tessSettings keeps its previous contents.
                    if (!ApplicationWideMeshSettings)
                    {
                        m_tessSettings = simWrapper.TessellationSettings.Clone();
                    }
                    CurrentJournalFrequency = simWrapper.JournalFrequency;
                    CurrentFrequency = simWrapper.Frequency;
                    updatedFromSimulationWrapper = true;
                    // A locked document shows its journal frequency but does not allow it to be
                    // edited.
                    if (window.Document.IsLocked)
                        CurrentJournalFrequencyTextBox.Enabled = false;
                }
            }
            // With no document wrapper, the current-document fields show the application defaults
            // and the box is disabled.
            if (!updatedFromSimulationWrapper)
            {
                CurrentJournalFrequency = ApplicationValues.JournalFrequency;
                CurrentFrequency = ApplicationValues.DefaultFrequency;
                CurrentJournalFrequencyTextBox.Enabled = false;
            }

            // The simulation defaults and the working directory always come from
            // ApplicationValues, whatever the scope.
            DefaultDuration = ApplicationValues.DefaultDuration;
            DefaultFrequency = ApplicationValues.DefaultFrequency;
            WorkingDirectory = ApplicationValues.WorkingDirectory;
            // This assignment goes through the setter, so it can also change the AGX thread count.
            NumberOfThreads = ApplicationValues.NumberOfThreads;
            DefaultJournalFrequency = ApplicationValues.JournalFrequency;

            // Setting Checked raises CheckedChanged, which enables or disables the deviation,
            // aspect ratio and edge length boxes to match.
            UseGraphicsTessellationCheckBox.Checked = m_tessSettings.UseGraphicsTessellation;
            SurfaceDeviationTextBox.Text = UnitHelper.Length.Format(m_tessSettings.SurfaceDeviation);
            AngleDeviationTextBox.Text = UnitHelper.Angle.Format(m_tessSettings.AngleDeviation);
            MaxAspectRatioTextBox.Text = m_tessSettings.MaxAspectRatio.ToString();
            MaxEdgeLengthTextBox.Text = UnitHelper.Length.Format(m_tessSettings.MaxEdgeLength);
            MaxVerticesTextBox.Text = m_tessSettings.MaxVertices.ToString();
            MaxFacesTextBox.Text = m_tessSettings.MaxFaces.ToString();

            UseDefaultPythonEnvironment = ApplicationValues.UseDefaultPythonEnvironment;
            CustomPythonEnvironment = ApplicationValues.CustomPythonEnvironment;
            PythonCustomScriptsPaths = ApplicationValues.PythonCustomScriptsPaths;

            // Going through the setter updates only the check boxes whose state differs.
            AgxExportSettings = AgxExportSettings.CreateFromApplicationData();
        }

        private void SimulationViewCapsule_Updated(object sender, EventArgs e)
        {
            DebugViewButton.Enabled = ModificationManager.SimulationViewCapsule.Command.IsEnabled;
        }

        private void SimulationOptionsControl_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Parses tb with the given unit and interval. On success the new value is stored through
        /// the ref; otherwise the previous value is kept. In both cases the box is rewritten with
        /// unit.Format of the stored value, so rejected text is replaced.
        /// </summary>
        private void ParseTextBox(ref double value, TextBox tb, INumericPresentation unit, Interval interval)
        {
            double newValue = 0.0;
            if (UnitHelper.TryParse(tb.Text, unit, out newValue, interval))
            {
                value = newValue;
            }
            tb.Text = unit.Format(value);
        }

        private void ParseSurfaceDeviation()
        {
            // The ref argument writes straight into the member of m_tessSettings.
            ParseTextBox(ref m_tessSettings.SurfaceDeviation, SurfaceDeviationTextBox, UnitHelper.Length, Interval.DeviationInterval);
        }


        private void ParseAngleDeviation()
        {
            ParseTextBox(ref m_tessSettings.AngleDeviation, AngleDeviationTextBox, UnitHelper.Angle, Interval.DeviationInterval);
        }

        private void ParseMaxAspectRatio()
        {
            // MeasurementUnit.System is used for this unitless ratio.
            ParseTextBox(ref m_tessSettings.MaxAspectRatio, MaxAspectRatioTextBox, MeasurementUnit.System, Interval.AspectRatioInterval);
        }

        private void ParseMaxEdgeLength()
        {
            ParseTextBox(ref m_tessSettings.MaxEdgeLength, MaxEdgeLengthTextBox, UnitHelper.Length, Interval.LengthInterval);
        }

        /// <summary>
        /// Parse inputted working directory and determine if it is good target directory in file system.
        /// If it is then update displayed working directory.
        /// </summary>
        private void ParseAndSetNewWorkingDirectory(string newPath)
        {
            // An empty string is skipped, so the box is simply reset to the stored directory.
            var path = newPath;
            Boolean changed = false;

            if (path.Length > 0)
            {
                // Only an existing directory is stored in ApplicationValues; a missing one shows
                // an error popup and keeps the old one.
                if (System.IO.Directory.Exists(path))
                {
                    // Re-entering the same directory stores it again but does not show the change
                    // notice.
                    if (ApplicationValues.WorkingDirectory != path)
                    {
                        changed = true;
                    }
                    ApplicationValues.WorkingDirectory = path;
                }
                else
                {
                    var message = string.Format(SelsaTo.Properties.Resources.SpecifiedDirectoryDoesNotExistText, path);
                    Logger.ShowErrorPopup(null, message, SelsaTo.Properties.Resources.DynamicsForSpaceClaimText);
                }
            }

            // The box is always rewritten from ApplicationValues, which undoes a rejected entry.
            WorkingDirectoryTextBox.Text = ApplicationValues.WorkingDirectory;

            // Reports the change through the error popup, with the new directory in the message.
            if (changed)
            {
                string warning = string.Format(SelsaTo.Properties.Resources.ChangedWorkingDirectoryInformationText, ApplicationValues.WorkingDirectory);
                Logger.ShowErrorPopup(null, warning, SelsaTo.Properties.Resources.DynamicsForSpaceClaimText);
            }
        }

        private void ShowBrowseWorkingDirectoryButton_Click(object sender, EventArgs e)
        {
            // Only a non-empty SelectedPath is applied; it goes through the same existence check
            // as typed input.
            WorkingDirectoryBrowserDialog.ShowDialog();
            var path = WorkingDirectoryBrowserDialog.SelectedPath;

            if (path.Length > 0)
            {
                WorkingDirectoryTextBox.Text = path;
                ParseAndSetNewWorkingDirectory(WorkingDirectoryTextBox.Text);
            }
        }

        private void ResetPlugin_Click(object sender, EventArgs e)
        {
            // The default directory is applied before ResetValues, so it passes the existence
            // check and may show the change notice. UpdateInputs then reloads every control from
            // the reset values.
            ParseAndSetNewWorkingDirectory(ApplicationValues.GetDefaultWorkingDirectory());
            ApplicationValues.ResetValues();
            UpdateInputs();
        }

        private void UseGraphicsTessellationCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The vertex and face limits stay editable in both modes; only the four deviation and
            // size fields follow the check box.
            if (UseGraphicsTessellationCheckBox.Checked)
            {
                m_tessSettings.UseGraphicsTessellation = true;
                SurfaceDeviationLabel.Enabled = false;
                SurfaceDeviationTextBox.Enabled = false;
                AngleDeviationLabel.Enabled = false;
                AngleDeviationTextBox.Enabled = false;
                MaxAspectRatioLabel.Enabled = false;
                MaxAspectRatioTextBox.Enabled = false;
                MaxEdgeLengthLabel.Enabled = false;
                MaxEdgeLengthTextBox.Enabled = false;
            }
            else
            {
                m_tessSettings.UseGraphicsTessellation = false;
                SurfaceDeviationLabel.Enabled = true;
                SurfaceDeviationTextBox.Enabled = true;
                AngleDeviationLabel.Enabled = true;
                AngleDeviationTextBox.Enabled = true;
                MaxAspectRatioLabel.Enabled = true;
                MaxAspectRatioTextBox.Enabled = true;
                MaxEdgeLengthLabel.Enabled = true;
                MaxEdgeLengthTextBox.Enabled = true;
            }
        }

        private void numThreadsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 holds "1", so index + 1 gives the thread count; the setter also passes it on
            // to AGX.
            NumberOfThreads = numThreadsComboBox.SelectedIndex + 1;
        }

        #region Properties

        public bool ApplicationWideMeshSettings
        {
            get
            {
                // Compares the selected text with the resource string; with nothing selected the
                // cast gives null and the result is false.
                return (string)domainComboBox.SelectedItem == SelsaTo.Properties.Resources.AllNewDocumentsOptionsText;
            }
        }

        public TessellationSettings TessellationSettings
        {
            get
            {
                // Returns the live instance, so the Parse methods and a later UpdateInputs change
                // or replace what callers hold.
                return m_tessSettings;
            }
        }

        public AgxExportSettings AgxExportSettings
        {
            get
            {
                // Builds a new object from the three check boxes only; it does not read the boxes'
                // Enabled state.
                return new AgxExportSettings
                {
                    MergeRenderData = ExportMergeRenderDataCheckBox.Checked,
                    OnlyVisibleOrWithCollision = ExportOnlyEnabledRigidBodiesCheckBox.Checked,
                    RecomputeTextureCoordinates = RecomputeTextureCoordinatesCheckBox.Checked
                };
            }
            set
            {
                // Each property is written only when it differs. This lets the CheckedChanged
                // handlers pass settings back through this setter without writing the same value
                // again.
                if(ExportOnlyEnabledRigidBodiesCheckBox.Checked != value.OnlyVisibleOrWithCollision)
                {
                    ExportOnlyEnabledRigidBodiesCheckBox.Checked = value.OnlyVisibleOrWithCollision;
                }

                if(ExportMergeRenderDataCheckBox.Checked != value.MergeRenderData)
                {
                    ExportMergeRenderDataCheckBox.Checked = value.MergeRenderData;
                }

                // The Enabled flags come from the incoming settings.
                if (ExportOnlyEnabledRigidBodiesCheckBox.Enabled != value.OnlyVisibleOrWithCollisionEnabled)
                {
                    ExportOnlyEnabledRigidBodiesCheckBox.Enabled = value.OnlyVisibleOrWithCollisionEnabled;
                }

                if (ExportMergeRenderDataCheckBox.Enabled != value.MergeRenderDataEnabled)
                {
                    ExportMergeRenderDataCheckBox.Enabled = value.MergeRenderDataEnabled;
                }

                if(RecomputeTextureCoordinatesCheckBox.Checked != value.RecomputeTextureCoordinates)
                {
                    RecomputeTextureCoordinatesCheckBox.Checked = value.RecomputeTextureCoordinates;
                }
            }
        }

        public double DefaultDuration
        {
            get
            {
                return m_defaultDuration;
            }
            set
            {
                m_defaultDuration = value;
                // The text box is refreshed on every set, so code and UI stay in agreement.
                DefaultDurationTextBox.Text = UnitHelper.Time.Format(m_defaultDuration);
            }
        }

        public int NumberOfThreads
        {
            get
            {
                return m_numThreads;
            }
            set
            {
                // The combo box is updated first; AGX is called only when its current count
                // differs, and the log shows the count AGX then reports.
                m_numThreads = value;
                UpdateNumThreadsComboBox();

                if (agx.agxSWIG.getNumThreads() != m_numThreads)
                {
                    agxSWIG.setNumThreads((uint)m_numThreads);
                    Logger.Info(null, "Telling AgX to use {0} threads", agx.agxSWIG.getNumThreads());
                }
            }
        }



        public double DefaultFrequency
        {
            get
            {
                return m_defaultFrequency;
            }
            set
            {
                m_defaultFrequency = value;
                DefaultFrequencyTextBox.Text = UnitHelper.Frequency.Format(m_defaultFrequency);
            }
        }

        public double DefaultJournalFrequency
        {
            get
            {
                return m_defaultJournalFrequency;
            }
            set
            {
                m_defaultJournalFrequency = value;
                JournalFrequencyTextBox.Text = UnitHelper.Frequency.Format(m_defaultJournalFrequency);
            }
        }

        public double CurrentJournalFrequency
        {
            get
            {
                return m_currentJournalFrequency;
            }
            set
            {
                m_currentJournalFrequency = value;
                CurrentJournalFrequencyTextBox.Text = UnitHelper.Frequency.Format(m_currentJournalFrequency);
            }
        }

        public double CurrentFrequency
        {
            get
            {
                return m_currentFrequency;
            }
            set
            {
                // Has no text box; it only serves as the upper bound for the current journal
                // frequency.
                m_currentFrequency = value;
            }
        }

        public string WorkingDirectory
        {
            get
            {
                // Reads the box text rather than ApplicationValues, so it returns unvalidated
                // input until ParseAndSetNewWorkingDirectory has run.
                return WorkingDirectoryTextBox.Text;
            }
            set
            {
                WorkingDirectoryTextBox.Text = value;
            }
        }

        public bool UseDefaultPythonEnvironment
        {
            get
            {
                return UseDefaultPythonEnvironmentCheckbox.Checked;
            }
            set
            {
                UseDefaultPythonEnvironmentCheckbox.Checked = value;
            }
        }

        public string CustomPythonEnvironment
        {
            get
            {
                return CustomPythonEnvironmentTextBox.Text;
            }
            set
            {
                CustomPythonEnvironmentTextBox.Text = value;
            }
        }

        public string PythonCustomScriptsPaths
        {
            get
            {
                return PythonCustomScriptsPathsTextBox.Text;
            }
            set
            {
                PythonCustomScriptsPathsTextBox.Text = value;
            }
        }
#endregion

        public void ParseAndUpdateAllOptions()
        {
            // Frequency is parsed before the default journal frequency, so the journal cap uses
            // the newly accepted frequency. Duration is parsed before frequency, so its second
            // argument uses the previous frequency. The current journal frequency and the Python
            // fields are not parsed here.
            ParseAngleDeviation();
            ParseSurfaceDeviation();
            ParseMaxAspectRatio();
            ParseMaxEdgeLength();
            ParseMaxFaces();
            ParseMaxVertices();
            ParseDuration();
            ParseFrequency();
            ParseDefaultJournalFrequency();
            ParseAndSetNewWorkingDirectory(WorkingDirectoryTextBox.Text);
        }

        private void ParseMaxVertices()
        {
            UInt32 numVertices = 0;
            // Rejects negatives, non-digits and values above 4294967295, then restores the text.
            // Accepted text is stored but not reformatted, so "007" stays as typed.
            if (UInt32.TryParse(MaxVerticesTextBox.Text, out numVertices))
            {
                m_tessSettings.MaxVertices = numVertices;
            }
            else
            {
                MaxVerticesTextBox.Text = m_tessSettings.MaxVertices.ToString();
            }
        }

        private void ParseMaxFaces()
        {
            UInt32 numFaces = 0;
            if (UInt32.TryParse(MaxFacesTextBox.Text, out numFaces))
            {
                m_tessSettings.MaxFaces = numFaces;
            }
            else
            {
                MaxFacesTextBox.Text = m_tessSettings.MaxFaces.ToString();
            }
        }

        private void DebugViewButton_Click(object sender, EventArgs e)
        {
            // The button runs the shared simulation view command; its caption and enabled state
            // follow that command's events.
            ModificationManager.SimulationViewCapsule.Command.Execute();
        }


        private void DebugViewTextChanged(object sender, CommandTextChangedEventArgs e)
        {
            DebugViewButton.Text = ModificationManager.SimulationViewCapsule.Command.Text;
        }


        private void ParseDuration()
        {
            // The second argument is one step at the current frequency; for example, 300 Hz gives
            // 1 / 300 ≈ 0.00333 s.
            double value = ConversionUtils.parseDuration(DefaultDurationTextBox.Text, (1.0 / m_defaultFrequency));
            // Zero or negative results are treated as invalid and keep the previous duration.
            if (value > 0.0)
            {
                m_defaultDuration = value;
            }
            DefaultDurationTextBox.Text = UnitHelper.Time.Format(m_defaultDuration);
        }

        private void ParseFrequency()
        {
            var value = ConversionUtils.parseFrequency(DefaultFrequencyTextBox.Text);
            if (value > 0.0)
            {
                DefaultFrequency = value;
            }
            // Lowering the simulation frequency pulls the journal frequency down with it:
            // frequency 100 with journal 300 leaves journal at 100.
            if(DefaultFrequency < DefaultJournalFrequency)
            {
                DefaultJournalFrequency = DefaultFrequency;
                JournalFrequencyTextBox.Text = UnitHelper.Frequency.Format(DefaultJournalFrequency);
            }
            DefaultFrequencyTextBox.Text = UnitHelper.Frequency.Format(DefaultFrequency);
        }

        private void ParseDefaultJournalFrequency()
        {
            var value = ConversionUtils.parseFrequency(JournalFrequencyTextBox.Text);
            if (value > 0.0)
            {
                // Journaling with higher frequency than required doesn't make any sense
                DefaultJournalFrequency = Math.Min(value, DefaultFrequency);
            }
            // Runs for invalid input too, so the box is reset to the stored value.
            JournalFrequencyTextBox.Text = UnitHelper.Frequency.Format(DefaultJournalFrequency);
        }

        private void ParseCurrentJournalFrequency()
        {
            var value = ConversionUtils.parseFrequency(CurrentJournalFrequencyTextBox.Text);
            if (value > 0.0)
            {
                // Journaling with higher frequency than required doesn't make any sense
                CurrentJournalFrequency = Math.Min(value, CurrentFrequency);
            }
            CurrentJournalFrequencyTextBox.Text = UnitHelper.Frequency.Format(CurrentJournalFrequency);
        }

        private void SurfaceDeviationText_Leave(object sender, EventArgs e)
        {
            ParseSurfaceDeviation();
        }

        private void AngleDeviationText_Leave(object sender, EventArgs e)
        {
            ParseAngleDeviation();
        }

        private void MaxAspectRatioTextBox_Leave(object sender, EventArgs e)
        {
            ParseMaxAspectRatio();
        }

        private void MaxEdgeLengthTextBox_Leave(object sender, EventArgs e)
        {
            ParseMaxEdgeLength();
        }

        private void MaxVerticesTextBox_Leave(object sender, EventArgs e)
        {
            ParseMaxVertices();
        }

        private void MaxFacesTextBox_Leave(object sender, EventArgs e)
        {
            ParseMaxFaces();
        }

        private void DefaultFrequencyTextBox_Leave(object sender, EventArgs e)
        {
            ParseFrequency();
        }

        private void DefaultDurationTextBox_Leave(object sender, EventArgs e)
        {
            ParseDuration();
        }

        private void WorkingDirectoryTextBox_Leave(object sender, EventArgs e)
        {
            ParseAndSetNewWorkingDirectory(WorkingDirectoryTextBox.Text);
        }

        private void JournalFrequencyTextBox_Leave(object sender, EventArgs e)
        {
            ParseDefaultJournalFrequency();
        }

        private void CurrentJournalFrequencyTextBox_Leave(object sender, EventArgs e)
        {
            // The box is parsed only while enabled, so a disabled box never changes the stored
            // value.
            if (CurrentJournalFrequencyTextBox.Enabled)
                ParseCurrentJournalFrequency();
        }

        private void domainComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching scope reloads every control, which replaces unsaved edits to the
            // tessellation fields with the newly chosen source.
            UpdateInputs();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            HelpUtils.ShowUserManual("Add-In Options", "");
        }

        private void UseDefaultPythonEnvironmentCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // A custom environment path can be typed or browsed only while the default environment
            // is not in use.
            CustomPythonEnvironmentTextBox.Enabled = !UseDefaultPythonEnvironment;
            ShowBrowseForFilePythonEnvironmentPathButton.Enabled = !UseDefaultPythonEnvironment;
        }

        private void ShowBrowseForFilePythonEnvironmentPathButton_Click(object sender, EventArgs e)
        {
            PythonEnvironmentPathDialog.ShowDialog();
            var path = PythonEnvironmentPathDialog.SelectedPath;

            if (path.Length > 0)
            {
                // Only the box is updated; this path is not validated or stored.
                CustomPythonEnvironmentTextBox.Text = path;
            }
        }

        private void ShowBrowseForFilePythonCustomScriptsPathsButton_Click(object sender, EventArgs e)
        {
            PythonCustomScriptsPathsDialog.ShowDialog();
            var path = PythonCustomScriptsPathsDialog.SelectedPath;

            if (path.Length > 0)
            {
                PythonCustomScriptsPathsTextBox.Text = path;
            }
        }

        private void ExportOnlyEnabledRigidBodiesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the state through the getter, applies the one changed flag, then writes back
            // through the setter, which compares before writing.
            var settings = AgxExportSettings;
            settings.OnlyVisibleOrWithCollision = ExportOnlyEnabledRigidBodiesCheckBox.Checked;
            AgxExportSettings = settings;
        }

        private void RecomputeTextureCoordinatesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var settings = AgxExportSettings;
            settings.RecomputeTextureCoordinates = RecomputeTextureCoordinatesCheckBox.Checked;
            AgxExportSettings = settings;
        }

        private void ExportMergeRenderDataCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var settings = AgxExportSettings;
            settings.MergeRenderData = ExportMergeRenderDataCheckBox.Checked;
            AgxExportSettings = settings;
        }
    }
}
