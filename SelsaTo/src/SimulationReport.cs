/*
 * Displays the statistics of the active simulation as a read-only rich-text report and turns
 * clicks on the report's embedded links into actions. UpdateText reads counts, extreme values, and
 * the time and entities of each extreme from the simulation's statistics listener, writes them as
 * padded label/value lines, and ends with step-size suggestions. Each suggestion goes through
 * InsertFrequencySuggestion, which stores the step in m_timeStepSuggestions and links to it by
 * index. RichTextBox_LinkClickedEx parses a link's hidden type#argument segments to select
 * geometries, bodies or joints, jump playback to a time, offer to apply a suggested frequency, or
 * open the manual. Closing only hides the form, so the same instance and its list serve every
 * later report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo;
using SelsaTo.Properties;
using System.Drawing;
using SelsaTo.Wrappers.V1;
using agx;

namespace SelsaTo
{
    /// <summary>
    /// Hosts the report box under a header row that holds a one-line info field and a help button;
    /// the content is rebuilt by UpdateText or emptied by ClearReport.
    /// </summary>
    internal class SimulationReport : Form
    {
        /// <summary>
        /// Collection meant to be filled on the report writing process and to be read afterwards to query the clicked links.
        /// </summary>
        private List<double> m_timeStepSuggestions = new List<double>();

        /// <summary>
        /// Owns the tooltip so that Dispose releases it; the remaining fields are controls created
        /// in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private RichTextBoxEx richTextBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.TextBox infoTextBox;

        public SimulationReport()
        {
            InitializeComponent();

            // Set after InitializeComponent so it overrides the designer's false value, letting
            // keyboard shortcuts such as copying work on the read-only report.
            this.richTextBox.ShortcutsEnabled = true;

        }

        /// <summary>
        /// Resolves a body id taken from the statistics to its display name. The id is narrowed to
        /// uint for the lookup, and an unresolved id yields the shared unnamed-entity text instead
        /// of null.
        /// </summary>
        private string GetNameFromBody(ulong id, SimulationController controller)
        {
            agx.RigidBody body = controller.SimulationData.GetAgxBody((uint)id);
            if (body == null)
            {
                return Resources.UnnamedEntity;
            }
            return body.getName();
        }

        /// <summary>
        /// Same lookup as GetNameFromBody but for collision geometries; the result labels the
        /// Geometry# links.
        /// </summary>
        private string GetNameFromGeometry(ulong id, SimulationController controller)
        {
            agxCollide.Geometry geom = controller.SimulationData.GetAgxGeometry((uint)id);
            if (geom == null)
            {
                return Resources.UnnamedEntity;
            }
            return geom.getName();
        }

        /// <summary>
        /// Empties the report and the header line but leaves m_timeStepSuggestions alone;
        /// UpdateText clears that list itself before writing new Frequency links.
        /// </summary>
        public void ClearReport()
        {
            this.richTextBox.Text = "";
            this.infoTextBox.Text = "";
        }

        /// <summary>
        /// Writes the geometries tied to a statistic as clickable names after its value, each
        /// linked as Geometry#id, with ulong.MaxValue marking an absent geometry. With both present
        /// the output is " (A, B)"; with only the first it is " (A)".
        /// </summary>
        private void AddGeometryLinks(SimulationController controller, agxSDK.RealStatisticsListenerData data, System.Windows.Forms.RichTextBox textBox)
        {
            var geom1 = data.getGeometry1();
            var geom2 = data.getGeometry2();
            int addedItems = 0;
            if (geom1 != ulong.MaxValue)
            {
                richTextBox.SelectedText = " (";
                richTextBox.InsertLink(string.Format("{0}", GetNameFromGeometry(geom1, controller)), string.Format("Geometry#{0}", geom1));
                ++addedItems;
            }
            geom2 = data.getGeometry2();
            if (geom2 != ulong.MaxValue)
            {
                string leadingChars = "(";
                // The comma separator is used only when the first geometry has already opened the
                // parenthesis.
                if (addedItems == 1)
                {
                    leadingChars = ", ";
                }
                richTextBox.SelectedText = leadingChars;
                richTextBox.InsertLink(string.Format("{0}", GetNameFromGeometry(geom2, controller)), string.Format("Geometry#{0}", geom2));
            }

            if (addedItems == 1)
            {
                richTextBox.SelectedText = ")";
            }
        }

        /// <summary>
        /// Records one step-size suggestion and writes it as a single line: the label, the
        /// frequency as a Frequency# link numbered by this entry's index, the step in parentheses,
        /// and a (?) link to the given manual target.
        /// </summary>
        private void InsertFrequencySuggestion(double dt, string text, string link)
        {
            //If someone intentionally disables a timestep then we have to stop it! Will lead to the simulation being done at an
            //extremely high frequency.
            dt = PhysicsUtils.Clamp(dt, 0.00000001, 0.01);

            m_timeStepSuggestions.Add(dt);
            // Rounding up keeps the resulting step no longer than dt; e.g. dt 0.0025 gives 400 Hz,
            // and dt 0.003 gives ceil(333.3) = 334 Hz.
            var freq = Math.Ceiling(1.0 / m_timeStepSuggestions.Last());
            var formattedFreq = string.Format("{0}", UnitHelper.Frequency.Format(freq));

            richTextBox.SelectedText = string.Format(text + " ");
            // Right after Add, Count - 1 is this entry's position, which is how the click handler
            // finds the same dt again.
            richTextBox.InsertLink(formattedFreq, string.Format("Frequency#{0}", m_timeStepSuggestions.Count - 1));
            richTextBox.SelectedText = string.Format(" ({0}) ", UnitHelper.Time.Format(dt));
            richTextBox.SelectedText = " ";
            richTextBox.InsertLink("(?)", link);
            richTextBox.SelectedText = "\n";
        }

        /// <summary>
        /// Rebuilds the whole report from the active simulation in a fixed order: times, frequency
        /// line with an optional too-low remark, counts, speed and feature extremes,
        /// rigid-condition errors, the contact section, then the suggestions. Any missing
        /// prerequisite returns early with an empty report.
        /// </summary>
        public void UpdateText()
        {
            richTextBox.Clear();
            m_timeStepSuggestions.Clear();

            // Set first so that every early return below leaves the no-data message above an empty
            // report.
            infoTextBox.Text = Resources.NoSimulationData;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null) return;
            // A report is produced only while a controller exists, is simulating, and has a
            // simulation with a statistics listener.
            if (!controller.IsSimulating) return;
            if (controller.Simulation == null) return;

            agxSDK.Simulation simulation = controller.Simulation;
            agxSDK.SimulationController reControllerData = controller.SimulationData.SimulationController;

            double frameTimeStamp = reControllerData.getLastFrameTimeStamp();
            double currentTime = reControllerData.getTime();

            agxSDK.SimulationStatisticsListener stats = simulation.getSimulationStatisticsListener();
            if (stats == null) return;

            infoTextBox.Text = Resources.SimulationReportLengthText + UnitHelper.Time.Format(currentTime);

            var gravityMagnitude = simulation.getUniformGravity().length();
            var timestep = simulation.getTimeStep();
            var totalNumContacts = stats.getTotalNumContacts();

            //Some pre-computations for better colorization of text 
            System.Drawing.Color fqcColor = System.Drawing.Color.Black;
            string frequencyComment = "";
            // Compares the current step with 0.4 divided by the largest contact speed-to-feature
            // ratio (1/s), the step at which a contact moves 0.4 of its feature size per step. For
            // example, a ratio of 200 gives 0.002 s; a 0.005 s step is 2.5 times that, which
            // exceeds the 1.1 tolerance, so the frequency line gets the too-low remark.
            if ((totalNumContacts > 0) && (stats.getMaxContactSpeedFeatureRatio().get() > 0.0))
            {
                double suggestedMaxFrequencyFromSpeedFeatureRatio = 0.4 / stats.getMaxContactSpeedFeatureRatio().get();
                if ((timestep / suggestedMaxFrequencyFromSpeedFeatureRatio) > 1.1)
                {
                    frequencyComment = Resources.SimulationReportFrequencyToLowText;
                    fqcColor = System.Drawing.Color.Red;
                }
            }

            // Speed statistics and the feature-speed estimate are used only when bodies exist and
            // at least one of them has moved.
            bool shouldShowRigidBodyStats = (stats.getNumRigidBodies() > 0) && (stats.getMaxLinearSpeed().get() > 0.0 || stats.getMaxAngularSpeed().get() > 0.0);

            // Each label is padded to 32 characters so the values line up in the monospaced report
            // font.
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportSimulationLengthText, UnitHelper.Time.Format(frameTimeStamp));
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportCurrentTimeText, UnitHelper.Time.Format(currentTime));

            richTextBox.SelectedText = string.Format("{0,-32}: {1} ({2})", Resources.SimulationReportFrequencyText, UnitHelper.Frequency.Format(1.0 / timestep), UnitHelper.Time.Format(timestep), fqcColor);
            // The frequency line is always terminated here, either by the remark and its newline
            // or by a bare newline.
            if (frequencyComment.Length > 0)
            {
                richTextBox.AppendText(string.Format(" {0}\n", frequencyComment, fqcColor));
            }
            else
            {
                richTextBox.SelectedText = "\n";
            }
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportNumberRigidBodiesText, stats.getNumRigidBodies());
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportNumberGeometriesText, stats.getNumShapes());
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportNumberJointsText, Math.Max(0, (int)stats.getNumConstraints() - 3));
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportNumberTrianglesText, stats.getNumTriangles());
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportNumberContactsText, (int)stats.getNumContacts());
            richTextBox.SelectedText = String.Format("{0,-32}: {1}\n", Resources.SimulationReportCumultiveNumberContactsText, totalNumContacts);
            richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportMaxFeatureSpeedText, UnitHelper.LinearSpeed.Format(Math.Max(0.0, stats.getMaxFeatureSpeed().get())));

            // Each extreme value is followed by a Time# link carrying the raw time, which the
            // click handler converts into a frame number.
            var time = stats.getMaxFeatureSpeed().getTime();
            richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));

            var id = stats.getMaxFeatureSpeed().getBody1();
            // ulong.MaxValue is the statistics' marker for no associated body; only a real id gets
            // a RigidBody# link.
            if (((id != ulong.MaxValue)))
            {
                richTextBox.SelectedText = " (";
                richTextBox.InsertLink(string.Format("{0}", GetNameFromBody(id, controller)), string.Format("RigidBody#{0}", id));
                richTextBox.SelectedText = ")";
            }

            richTextBox.SelectedText = "\n";
            richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportLargestFeatureText, UnitHelper.Length.Format(Math.Max(0.0, stats.getMaxFeature().get())));
            // The geometry links are added only when the statistic names a first geometry.
            if (stats.getMaxFeature().getGeometry1() != ulong.MaxValue)
            {
                AddGeometryLinks(controller, stats.getMaxFeature(), richTextBox);
            }
            richTextBox.SelectedText = "\n";

            // An infinite minimum means no feature size was recorded, so the whole line is
            // omitted.
            if (!double.IsInfinity(stats.getMinFeature().get()))
            {
                richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportSmallestFeatureText, UnitHelper.Length.Format(stats.getMinFeature().get()));
                if (stats.getMinFeature().getGeometry1() != ulong.MaxValue)
                {
                    AddGeometryLinks(controller, stats.getMinFeature(), richTextBox);
                }
                richTextBox.SelectedText = "\n";
            }

            richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportMaxLinearSpeedText, UnitHelper.LinearSpeed.Format(Math.Max(0.0, stats.getMaxLinearSpeed().get())));

            time = stats.getMaxLinearSpeed().getTime();
            richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));

            id = stats.getMaxLinearSpeed().getBody1();
            if (((id != ulong.MaxValue)))
            {
                richTextBox.SelectedText = " (";
                richTextBox.InsertLink(string.Format("{0}", GetNameFromBody(id, controller)), string.Format("RigidBody#{0}", id));
                richTextBox.SelectedText = ")";
            }


            richTextBox.SelectedText = "\n";
            richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportMaxAngularSpeedText, UnitHelper.AngularSpeed.Format(Math.Max(0.0, stats.getMaxAngularSpeed().get())));
            time = stats.getMaxAngularSpeed().getTime();
            richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));

            id = stats.getMaxAngularSpeed().getBody1();
            if (((id != ulong.MaxValue)))
            {
                richTextBox.SelectedText = " (";
                richTextBox.InsertLink(string.Format("{0}", GetNameFromBody(id, controller)), string.Format("RigidBody#{0}", id));
                richTextBox.SelectedText = ")";
            }

            richTextBox.SelectedText = "\n";

            // Rigid-condition errors are listed only when the document's simulation settings
            // enable them; each error appends its own text to the box.
            var dynamicsobject = StructureUtils.LoadDynamicsObjects(controller.Document);
            var simWrapper = dynamicsobject.SimWrapper;

            if (simWrapper.UseRigidConditions)
            {
                if (controller.RigidErrors.Count > 0)
                {
                    RichTextBoxExtensions.AppendText(richTextBox, "\n" + string.Format(Resources.SimulationReportRigidErrors + "\n"), Color.Red, 10);
                    foreach(var error in controller.RigidErrors)
                    {
                        error.AddToTextBox(richTextBox);
                    }
                }
                
            }

            // The contact section is written only when the cumulative contact count for the run is
            // positive.
            if (totalNumContacts > 0)
            {
                richTextBox.SelectedText = "\n";
                RichTextBoxExtensions.AppendText(richTextBox, Resources.SimulationReportContactsHeaderText + "\n", System.Drawing.Color.Black, 10);
                richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportMaxPenetrationText, UnitHelper.Length.Format(stats.getMaxPenetrationDepth().get()));

                time = stats.getMaxPenetrationDepth().getTime();
                richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));

                AddGeometryLinks(controller, stats.getMaxPenetrationDepth(), richTextBox);
                richTextBox.SelectedText = "\n";

                richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportMaxContactSpeedText, UnitHelper.LinearSpeed.Format(stats.getMaxContactSpeed().get()));
                time = stats.getMaxContactSpeed().getTime();
                richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));
                AddGeometryLinks(controller, stats.getMaxContactSpeed(), richTextBox);
                richTextBox.SelectedText = "\n";

                richTextBox.SelectedText = String.Format("{0,-32}: {1} ", Resources.SimulationReportSmallestFeatureInContactText, UnitHelper.Length.Format(stats.getMinContactFeature().get()));
                time = stats.getMinContactFeature().getTime();
                richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));
                AddGeometryLinks(controller, stats.getMinContactFeature(), richTextBox);
                richTextBox.SelectedText = "\n";

                richTextBox.SelectedText = String.Format("{0,-32}: {1} 1/s ", Resources.SimulationReportMaxContactFeatureToSpeedRatioText, UnitHelper.Format(stats.getMaxContactSpeedFeatureRatio().get()));
                time = stats.getMaxContactSpeedFeatureRatio().getTime();
                richTextBox.InsertLink(string.Format("t={0}", UnitHelper.Time.Format(time)), string.Format("Time#{0}", time));
                AddGeometryLinks(controller, stats.getMaxContactSpeedFeatureRatio(), richTextBox);
                richTextBox.SelectedText = "\n";
            }

            richTextBox.SelectedText = "\n";
            RichTextBoxExtensions.AppendText(richTextBox, string.Format(Resources.SimulationReportSuggestionsHeaderText + "\n"), System.Drawing.Color.Black, 10);
            // shouldShowRigidBodyStats already requires bodies, so this choice depends only on the
            // rigid-body count.
            if (!shouldShowRigidBodyStats && stats.getNumRigidBodies() <= 0)
            {
                string noSuggestionsMessage = string.Format(Resources.SimulationReportNotEnoughInformationToEstimateText + "\n");
                System.Drawing.Font suggestionFont = new System.Drawing.Font("Consolas", 9.25f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
                RichTextBoxExtensions.AppendText(richTextBox, noSuggestionsMessage, suggestionFont, System.Drawing.Color.Black);
            }
            else
            {
                string suggestionMessage = string.Format(Resources.SimulationReportEnoughInformationToEstimateText + "\n\n");
                System.Drawing.Font suggestionFont = new System.Drawing.Font("Consolas", 9.25f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, 0);
                RichTextBoxExtensions.AppendText(richTextBox, suggestionMessage, suggestionFont, System.Drawing.Color.Black);
            }

            // Each of the three estimates starts at the 100.0 placeholder, which becomes 100 Hz
            // after clamping. All three are always appended, so entries 0 to 2 of
            // m_timeStepSuggestions match the three lines in order.
            if (stats.getNumRigidBodies() > 0)
            {
                double dt1 = 100.0;
                if ((totalNumContacts > 0) && (stats.getMaxContactSpeedFeatureRatio().get() > 0.0))
                {
                    dt1 = 0.4 / stats.getMaxContactSpeedFeatureRatio().get();
                }

                InsertFrequencySuggestion(dt1, Resources.SimulationReportMinSimFreqFromContactSpeedToSizeText, "SimulationReport max-time-step2");


                double dt2 = 100.0;
                // Gravity estimate: g times the current step, divided by the smallest feature,
                // gives a rate. For example, g 9.81, step 0.01 and feature 0.01 give 9.81 1/s, so
                // dt2 = 0.4 / 9.81 ≈ 0.041, which the clamp caps at 0.01 s.
                if ((gravityMagnitude > 0.0) && (stats.getMinFeature().get() > 0.0))
                {
                    double val = (gravityMagnitude * timestep) / stats.getMinFeature().get();
                    dt2 = 0.4 / val;
                }

                InsertFrequencySuggestion(dt2, Resources.SimulationReportMinSimFreqFromGravityToSizeText, "SimulationReport max-time-step3");


                double dt3 = 100.0;
                if (shouldShowRigidBodyStats)
                {
                    // Feature-speed estimate: for example, a max feature speed of 2 over a
                    // smallest feature of 0.01 gives a ratio of 200, so dt3 = 0.002 s, shown as
                    // 500 Hz.
                    if ((!double.IsInfinity(stats.getMinFeature().get())) && (stats.getMaxFeatureSpeed().get() > 0.0) && (stats.getMinFeature().get() > 0.0))
                    {
                        double val = stats.getMaxFeatureSpeed().get() / stats.getMinFeature().get();
                        dt3 = 0.4 / val;
                    }
                }

                InsertFrequencySuggestion(dt3, Resources.SimulationReportMinSimFreqFromFeatSpeedToSizeText, "SimulationReport max-time-step1");
            }

            // Reached only when there are no rigid bodies; it offers the 0.01 s (100 Hz) default
            // so the suggestions section is not left empty.
            if (m_timeStepSuggestions.Count == 0)
            {
                InsertFrequencySuggestion(0.01, Resources.SimulationReportMinSimFreqFromMinSimFreqsText, "SimulationReport max-time-step4");
            }

        }

        protected override void OnLoad(EventArgs args)
        {
            base.OnLoad(args);
        }

        /// <summary>
        /// Handles a click on any report link. The hidden text holds segments separated by '|',
        /// each split on '#'. The first segment carries one extra leading field, so its type sits
        /// at index 1 and its argument at index 2 (or at index 1 when it has only two fields),
        /// while later segments use indices 0 and 1. Any malformed segment returns at once, which
        /// also skips the final geometry selection.
        /// </summary>
        void RichTextBox_LinkClickedEx(object sender, RichTextBoxEx.LinkClickedEventArgs e)
        {
            string linkText = e.LinkText;

            if (linkText.Length == 0)
                return;

            string[] allIds = e.HiddenText.Split('|');

            var geometriesToSelect = new List<agxCollide.Geometry>();

            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            bool firstReference = true;
            foreach (var linkPart in allIds)
            {
                var keyValue = linkPart.Split('#');
                if (keyValue.Length < 2)
                {
                    return;
                }

                var refType = firstReference ? keyValue[1] : keyValue[0];

                var argument = keyValue[1];
                if (keyValue.Length > 2)
                {
                    argument = firstReference ? keyValue[2] : keyValue[1];
                }

                firstReference = false;

                // Entity and time links need a controller; Frequency links check for one later,
                // and help links work without it.
                if (simulationController is null && (refType == "Geometry" || refType == "RigidBody" || refType == "Time" || refType == "Joint"))
                {
                    return;
                }
                

                if (refType == "Frequency")
                {
                    int index_position;
                    if (!int.TryParse(argument, out index_position))
                    {
                        Logger.Warning(null, "Invalid index in linkstring: {0}", linkText);
                        return;
                    }

                    // Indices outside the current list are ignored without any message.
                    if ((index_position >= 0) && (index_position < m_timeStepSuggestions.Count))
                    {
                        double timeStep = m_timeStepSuggestions[index_position];
                        // Recomputed exactly as when the link was written, so the confirmation
                        // dialog shows the same frequency as the link.
                        var freq = Math.Ceiling(1.0 / timeStep);

                        if (simulationController is null)
                        {
                            return;
                        }
                        SimulationWrapper simWrapper = StructureUtils.LoadSimulationWrapper(simulationController.Document);
                        if (simWrapper == null)
                        {
                            return;
                        }
                        if (MessageBox.Show(string.Format(Resources.SimulationReportSetFrequencyCheckText, UnitHelper.Frequency.Format(freq)), Resources.SimulationReportSetFrequencyCaption, MessageBoxButtons.OKCancel) == DialogResult.OK)
                        {
                            SpaceClaimUtils.ExecuteTask(Resources.ChangeFrequency,
                                 new Task((() =>
                                 {
                                     simWrapper.Frequency = (double)freq;
                                 })), false);
                        }
                    }
                }
                else if (refType == "Geometry")
                {
                    var id = argument;
                    uint geomIndex = 0;
                    if (!uint.TryParse(id, out geomIndex))
                    {
                        Logger.Warning(null, "Invalid index in geometry: {0}", linkText);
                        return;
                    }

                    agxSDK.Simulation sim = simulationController.Simulation;

                    agxCollide.Geometry geom = simulationController.SimulationData.GetAgxGeometry(geomIndex);
                    geometriesToSelect.Add(geom);
                    if (geom == null)
                    {
                        Logger.Info(null, "User clicked on Geometry link which lead to null Geometry: {0}", linkText);
                    }
                }
                else if (refType == "RigidBody")
                {
                    var id = argument;
                    uint rbId = 0;
                    if (!uint.TryParse(id, out rbId))
                    {
                        Logger.Warning(null, "Invalid index in rigidbody: {0}", linkText);
                        return;
                    }

                    agxSDK.Simulation sim = simulationController.Simulation;

                    var rb = simulationController.SimulationData.GetAgxBody(rbId);

                    SpaceClaimUtils.SelectRigidBodyBasedOnAgXRigidBody(simulationController, rb);

                    if (rb == null)
                    {
                        Logger.Info(null, "User clicked on RigidBody link which lead to null Geometry, {0}", linkText);
                    }
                }
                else if (refType == "Time")
                {
                    // "End" jumps to the last frame. Any other time is multiplied by the actual
                    // frequency and truncated; for example, 0.257 at 100 Hz gives frame 25.
                    if (argument == "End")
                    {
                        simulationController.JumpToFrame(simulationController.EndFrame, false, true, true);
                    }
                    else
                    {
                        double stamp = 0.0;
                        // Parsed with the current culture, which matches the culture string.Format
                        // used when the Time# link was written.
                        if (!double.TryParse(argument, out stamp))
                        {
                            Logger.Warning(null, "Invalid time specified in linkstring: {0}", linkText);
                            return;
                        }

                        uint frame = (uint)(stamp * simulationController.ActualFrequency);
                        simulationController.JumpToFrame(frame, false, true, true);
                    }
                }
                else if (refType == "Joint")
                {
                    var id = argument;
                    uint jointId = 0;
                    if (!uint.TryParse(id, out jointId))
                    {
                        Logger.Warning(null, "Invalid index in joint: {0}", linkText);
                        return;
                    }

                    agxSDK.Simulation sim = simulationController.Simulation;

                    var joint = simulationController.SimulationData.GetAgxConstraint(jointId);

                    SpaceClaimUtils.SelectJointBasedOnAgXConstraint(simulationController, joint);

                    if (joint == null)
                    {
                        Logger.Info(null, "User clicked on RigidBody link which lead to null Geometry, {0}", linkText);
                    }
                }
                else
                {
                    //test for help
                    var linkAndAnchor = refType;
                    var anchor = "";
                    
                    // Text after the last space is treated as the anchor, so "SimulationReport
                    // max-time-step2" opens "SimulationReport" at "max-time-step2". Without a
                    // space, the whole text is the page and the anchor stays empty.
                    var lastIndex = linkAndAnchor.LastIndexOf(' ');
                    if(lastIndex > 0)
                    {
                        anchor = linkAndAnchor.Substring(lastIndex + 1);
                        linkAndAnchor = linkAndAnchor.Substring(0, lastIndex);
                    }
                    HelpUtils.ShowUserManual(linkAndAnchor, anchor);
                }
            }

            // Selection runs once after the loop, so several Geometry segments in one link are
            // selected together.
            if (geometriesToSelect.Count > 0)
            {
                SpaceClaimUtils.SelectSolidBasedOnAgXGeometry(simulationController, geometriesToSelect);
            }
        }

        private void SimulationReport_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Every close request, whatever its reason, is turned into a hide. The form, its controls
        /// and m_timeStepSuggestions therefore survive for the next report.
        /// </summary>
        private void SimulationReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        private void helpButton_click(object sender, MouseEventArgs e)
        {
            // Opens the manual page for this report with no anchor.
            HelpUtils.ShowUserManual("SimulationReport", "");
        }

        /// <summary>
        /// Hovering over the form or either text field activates the form, so it takes focus
        /// without a click.
        /// </summary>
        private void SimulationReport_MouseEnter(object sender, EventArgs e)
        {
            this.Activate();
        }

        /// <summary>
        /// Disposes the component container, which owns the tooltip, before the base form releases
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. An outer one-column table has a fixed 34-pixel header row, split into
        /// the info field and a 30-pixel help-button column; the report box fills the remaining
        /// row. It also wires the link-click, mouse-enter, load and closing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimulationReport));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.helpButton = new System.Windows.Forms.Button();
            this.richTextBox = new RichTextBoxEx();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.infoTextBox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            this.helpButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.helpButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpButton.FlatAppearance.BorderSize = 0;
            this.helpButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(253, 235, 164);
            this.helpButton.Image = Resources.HelpButtonImageSmall;
            this.helpButton.Location = new System.Drawing.Point(871, 3);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(24, 22);
            this.helpButton.TabIndex = 9;
            this.helpButton.TabStop = false;
            this.toolTip.SetToolTip(this.helpButton, Resources.SimulationReportHelpButtonHint);
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.MouseClick += new System.Windows.Forms.MouseEventHandler(this.helpButton_click);
            // 
            // richTextBox
            // 
            this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox.Font = new System.Drawing.Font("Consolas", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.richTextBox.Location = new System.Drawing.Point(3, 37);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.ShortcutsEnabled = false;
            this.richTextBox.Size = new System.Drawing.Size(898, 459);
            this.richTextBox.TabIndex = 9;
            this.richTextBox.TabStop = false;
            this.richTextBox.Text = Resources.SequenceEditorHint;
            this.toolTip.SetToolTip(this.richTextBox, Resources.SimulationReportTextBoxHint);
            this.richTextBox.LinkClickedEx += new System.EventHandler<RichTextBoxEx.LinkClickedEventArgs>(this.RichTextBox_LinkClickedEx);
            this.richTextBox.MouseEnter += new System.EventHandler(this.SimulationReport_MouseEnter);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.richTextBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(9, 9);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(904, 499);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.Controls.Add(this.helpButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.infoTextBox, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(898, 28);
            this.tableLayoutPanel2.TabIndex = 10;
            // 
            // infoTextBox
            // 
            this.infoTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.infoTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.infoTextBox.Location = new System.Drawing.Point(3, 3);
            this.infoTextBox.Name = "infoTextBox";
            this.infoTextBox.ReadOnly = true;
            this.infoTextBox.Size = new System.Drawing.Size(862, 13);
            this.infoTextBox.TabIndex = 10;
            this.infoTextBox.TabStop = false;
            this.infoTextBox.MouseEnter += new System.EventHandler(this.SimulationReport_MouseEnter);
            // 
            // SimulationReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(922, 517);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = Resources.SimulationReportIcon;
            this.Name = "SimulationReport";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = Resources.SimulationReportFormLabel;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SimulationReport_FormClosing);
            this.Load += new System.EventHandler(this.SimulationReport_Load);
            this.MouseEnter += new System.EventHandler(this.SimulationReport_MouseEnter);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
