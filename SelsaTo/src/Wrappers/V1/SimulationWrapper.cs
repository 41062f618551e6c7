/*
 * Holds a part's simulation settings in a custom-object wrapper: gravity, step and journal
 * frequencies, duration, stride, rendering switches, solver options, GPU and tessellation
 * settings. Most property setters store a field and then call either Commit or
 * CommitWithoutDestroyingUpdateState, and several also notify the SimulationController or restore
 * update states of other wrappers. UpdateRendering builds the overlay graphics for the main part
 * from AddNSSGraphics, AddCustomGraphics, contact points and a combined centre-of-mass marker,
 * reading live rigid bodies from the controller's agx simulation. Duration, Frequency, Stride and
 * SimulationEndFrame depend on each other, so the frequency has to be set before the duration for
 * the frame count to come out right. The nested Updater migrates fields from older document
 * schemas one step at a time.
 */
using System;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Extensibility;
using SelsaTo.Gui;
using SelsaTo.Utils;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// SetProperty and data related to Simulation
    /// </summary>
    public class SimulationWrapper : DynamicsCustomWrapper<SimulationWrapper>
    {
        #region Members
        /// <summary>
        /// Obsolete per-step time value; in this class it is read only by
        /// UpdateFrom_1_1_14_to_1_1_15, which turns it into m_frequenzy as 1/m_timestep.
        /// </summary>
        [Obsolete("Use m_frequency instead.")] private double m_timestep;
        /// <summary>
        /// Obsolete frequency kept for migration: filled from m_timestep, then copied into
        /// JournalFrequency by UpdateFrom_1_2_0_to_1_2_1 and into m_frequency by
        /// UpdateFrom_1_2_5_to_1_2_6.
        /// </summary>
        [Obsolete("Use m_frequency instead.")] private double m_frequenzy;
        /// <summary>
        /// Simulation steps per second. It is the multiplier in SimulationEndFrame, the numerator
        /// in GuessStride and the divisor in the Duration getter's fallback conversion;
        /// InitializeProperties sets it to 1/timestep.
        /// </summary>
        private double m_frequency;
        private double m_journalFrequency;
        /// <summary>
        /// Holds an end frame count, not seconds: the Duration setter and InitializeProperties
        /// store SimulationEndFrame here, and the Duration getter converts it back to seconds when
        /// m_durationSeconds is still 0.
        /// </summary>
        private uint m_duration;
        /// <summary>
        /// Duration in seconds; a value of 0 means it has not been set yet and makes the Duration
        /// getter derive it from m_duration.
        /// </summary>
        private double m_durationSeconds;
        private bool m_renderContacts;
        private bool m_renderConstraints;
        private bool m_renderMeshes;
        private bool m_videoCapture;
        private bool m_realTime;
        private double m_scaleFactor;
        private double m_speedFactor;
        private double m_sequenceEditorZoom;
        private double m_characteristicDiameter;
        private bool m_useGranularWarmStarting;
        private ulong m_currentFrame;
        private String m_currentJournalPath;

        //For simulation
        private double[] m_gravity = {0, 0, -9.82};
        private int m_simulationID = 1;
        private bool m_renderSurfaceVelocity = true;
        private bool m_renderParticles = true;
        /// <summary>
        /// Infinity means there is no end-time limit; the AcceptableEndTime setter also copies the
        /// value to the controller's StoredAcceptableEndTime.
        /// </summary>
        private double m_acceptableEndTime = double.PositiveInfinity;
        private bool m_calculateDampingAutomatically;
        private bool m_useRigidConditions;
        private bool m_renderVelocityColoring;

        /// <summary>
        /// Static, so a single contact mesh is shared by every SimulationWrapper. Both constructors
        /// reset it to null, and CreateContactPrimitive rebuilds it on the next call.
        /// </summary>
        [NonSerialized]
        private static MeshPrimitive m_contactMesh;

        /// <summary>
        /// Stays -1 until SetStride stores a real value; Stride returns this field only while the
        /// controller is simulating and otherwise falls back to GuessStride.
        /// </summary>
        private int m_stride = -1;

        private bool m_estimateCharacteristicDiameter = true;
        private bool m_enableManualImpactThreshold = true;

        // Velocity, acceleration plot
        private bool m_momentumInPassiveMode = false;
        private bool m_templateLibraryExpanded;
        
        private uint m_numIterations = 50;
        private uint m_numImpactIterations = 30;
        
        // Solver settings
        private bool m_useRollingResistance = true;
        private bool m_useTwistingResistance = true;
        private bool m_useParallelPGS = true;
        private bool m_useGranularFloatSolver = true;
        
        // Template convex decomposition settings
        private bool m_useTemplateConvexDetection = true;
        private double m_templateConvexDetectionThreshold = 0.05;
        
        // Simulation
        private String m_journalConfigString = "";
        private bool m_autoColorMaterialPairs = true;
        private bool m_showNrContactsWarning = true;
        private bool m_showNonIterativeNSSMaterialPairsWarning = true;
        private bool m_showGranularParticleLimitWarning = true;
        /// <summary>
        /// Kept as a string and parsed by the SimulationStructureRevisionGUID property, which gives
        /// Guid.Empty when parsing fails; each new wrapper starts with a fresh GUID.
        /// </summary>
        private String m_simulationStructureRevisionGUID = Guid.NewGuid().ToString();
        /// <summary>
        /// Chooses the coloring in AddNSSGraphics (0 original, 1 velocity, 2 impact energy, 3 color
        /// states); 3 is also the only value for which AddCustomGraphics draws anything.
        /// </summary>
        private int m_granularColoringMode;
        private double m_minColor;
        private double m_maxColor = 5;
        private int m_simulationLaunchMode;
        private bool m_internalUseGpuAcceleration;
        private bool m_externalUseGpuAcceleration;
        private int m_gpuAccelerationDeviceIndex;

        // Tessellation setting
        private bool m_useGraphicsTessellation = ApplicationValues.TessellationSettings.UseGraphicsTessellation;
        private double m_surfaceDeviation = ApplicationValues.TessellationSettings.SurfaceDeviation;
        private double m_angleDeviation = ApplicationValues.TessellationSettings.AngleDeviation;
        private double m_maxAspectRatio = ApplicationValues.TessellationSettings.MaxAspectRatio;
        private double m_maxEdgeLength = ApplicationValues.TessellationSettings.MaxEdgeLength;
        private uint m_maxVertices = ApplicationValues.TessellationSettings.MaxVertices;
        private uint m_maxFaces = ApplicationValues.TessellationSettings.MaxFaces;
        #endregion

        #region Constructors

        /// <summary>
        /// The order matters: Frequency is assigned before Duration, so the Duration setter and
        /// SimulationEndFrame multiply by the real frequency instead of 0. While the Frequency
        /// setter runs, the Duration getter sees both duration fields at 0 and returns 0 (0 divided
        /// by the new frequency), so nothing is clamped.
        /// </summary>
        public SimulationWrapper(Part part)
            : base(part)
        {
            this.SpeedFactor = 1;
            this.RenderContacts = true;
            this.RenderConstraints = true;
            this.RenderMeshes = false;
            m_contactMesh = null;
            m_scaleFactor = 0.1;
            // Default zoom; UpdateFrom_1_1_15_to_1_1_16 writes the same -6 into older documents.
            m_sequenceEditorZoom = -6;
            m_acceptableEndTime = Double.PositiveInfinity;
            m_calculateDampingAutomatically = true;
            m_useRigidConditions = false;

            this.RealTime = true;
            this.VideoCapture = false;
            this.Frequency = ApplicationValues.DefaultFrequency;
            this.JournalFrequency = ApplicationValues.JournalFrequency;
            this.Duration = ApplicationValues.DefaultDuration;
            // Starts with the default journal configuration for new documents, stored as a
            // compressed string; later Updater steps edit or replace this same string.
            this.ExternalSimulationJournalConfig = JournalConfigurationUtils.CreateNewDocumentJournalConfiguration().ToCompressedString();
            this.m_simulationLaunchMode = 0;
            this.m_internalUseGpuAcceleration = false;
            this.m_externalUseGpuAcceleration = false;
            this.m_gpuAccelerationDeviceIndex = 0;
            base.Initialize();
        }

        /// <inheritdoc />
        public SimulationWrapper(CustomObject cObj)
            : base(cObj)
        {
            m_contactMesh = null;
        }

        /// <summary>
        /// Factory that only runs the part constructor, so the new wrapper gets every default set
        /// there.
        /// </summary>
        public static SimulationWrapper Create(Part part)
        {
            return new SimulationWrapper(part);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets member properties from agxSDK.Simulation. Used when creating new simulationController to make sure session stays constant.
        /// </summary>
        /// <param name="simulation">The simulation to set properties from.</param>
        public void InitializeProperties(agxSDK.Simulation simulation)
        {
            //Set Base properties
            base.Initialize();

            //Set Param properties
            if (simulation != null)
            {
                // Fields are written directly instead of through the setters, so no lock check,
                // clamping, controller notification or per-field commit happens; the single Commit
                // at the end stores everything. The gravity array is updated in place.
                agx.Vec3 simGravity = simulation.getUniformGravity();
                m_gravity[0] = simGravity[0];
                m_gravity[1] = simGravity[1];
                m_gravity[2] = simGravity[2];
                // Inverse of the time step: a step of 0.005 s gives 200 Hz.
                m_frequency = 1f / simulation.getTimeStep();
                // Reads through the Duration getter, which keeps the stored seconds or, when none
                // are stored, converts the stored frame count with the new frequency. m_duration
                // is then recomputed as the end frame after stride division for that frequency.
                m_durationSeconds = Duration;
                m_duration = SimulationEndFrame;
                m_realTime = true;
            }
            // Runs whether or not a simulation was passed, so the overlay is rebuilt before the
            // commit.
            UpdateRendering();

            //Save
            Commit();
        }

        /// <summary>
        /// Draws rigid bodies that have no template, tinted by the simulation's per-body color
        /// states, and appends one styled graphic per body to graphicShapes. It draws nothing
        /// unless GranularColoringMode is 3.
        /// </summary>
        public void AddCustomGraphics(SimulationController controller, DynamicsObjects dos, SimulationData simulationData, List<Graphic> graphicShapes)
        {
            if (GranularColoringMode != 3)
            {
                return;
            }

            // No tint is drawn at time stamp 0. When there is no simulation the comparison is
            // false, and the method goes on to the null checks below.
            if (controller.Simulation?.getTimeStamp() == 0)
            {
                return;
            }

            // Get the colors from the 
            agxSDK.RigidBodyColorState csDos = simulationData.GetRigidBodyColorStates();

            if (controller.Simulation != null && simulationData != null && csDos != null)
            {
                agx.RigidBodyRefVector rigidBodies = controller.Simulation.getDynamicsSystem().getRigidBodies();
                for (int i = 0; i < rigidBodies.Count; i++)
                {
                    agx.RigidBodyRef rb = rigidBodies[i];

                    // Template-based bodies carry a TemplateUUID property and are drawn by
                    // AddNSSGraphics instead.
                    if (rb.hasPropertyContainer() && rb.getPropertyContainer().hasPropertyString("TemplateUUID"))
                    {
                        // Skipping template based rigid bodies
                        continue;
                    }

                    agxRender.Color rbColor = csDos.getColor(rigidBodies[i].get());
                    if (!rb.isEnabled())
                    {
                        continue;
                    }

                    // When all four color components are zero, no color was set for this body, so
                    // its normal rendering is left as it is.
                    if (rbColor.asVec4().length2() == 0)
                    {
                        // We should use original color
                        continue;
                    }

                    Matrix dynamicsTrans;
                    try
                    {
                        // Bodies with a non-finite or non-rigid transform are skipped. An
                        // exception while reading or converting the transform is logged and only
                        // that body is skipped.
                        agx.AffineMatrix4x4 afm = rb.getTransform();
                        if (!afm.isFinite() || !afm.isRigidTransformation())
                        {
                            continue;
                        }

                        dynamicsTrans = ConversionUtils.ConvertMatrix(rb.getTransform());
                    }
                    catch (Exception e)
                    {
                        Logger.Error(controller.Document, e.Message);
                        continue;
                    }

                    RigidBodyWrapper rbWrapper = RigidBodyWrapper.TryGetWrapper(simulationData.GetRigidBodyCustomObject(rb.get()), false);
                    Graphic rbGraphics = rbWrapper.GetRenderShape(dos, controller);
                    // Color states range from 0 to 1, with alpha at index 3; for example (1, 0.5,
                    // 0, 1) becomes ARGB (255, 255, 127, 0) after truncation.
                    Color color = Color.FromArgb((int) (rbColor[3] * 255), (int) (rbColor[0] * 255), (int) (rbColor[1] * 255), (int) (rbColor[2] * 255));
                    if (rbGraphics == null)
                    {
                        continue;
                    }

                    GraphicStyle graphicStyle = new GraphicStyle()
                    {
                        EnableCulling = true, EnableDepthBuffer = true, IsSelectable = false, FillColor = color, LineColor = Color.Black
                    };

                    // The render shape is placed by the current dynamics transform times the
                    // inverse of the body's start transform, which is the body's motion since its
                    // start pose.
                    graphicShapes.Add(Graphic.Create(graphicStyle, null, new[] {rbGraphics}, dynamicsTrans * rbWrapper.StartTransform.Inverse));
                }
            }
        }

        /// <summary>
        /// Expects components already scaled to 0..255 and clamps each one, so 300 becomes 255 and
        /// -4 becomes 0; index 3 is alpha and 0..2 are red, green and blue.
        /// </summary>
        private static Color GetColor(agx.Vec4 osgColor)
        {
            return Color.FromArgb((int) Math.Max(0, Math.Min(255, osgColor[3])), (int) Math.Max(0, Math.Min(255, osgColor[0])), (int) Math.Max(0, Math.Min(255, osgColor[1])), (int) Math.Max(0, Math.Min(255, osgColor[2])));
        }

        /// <summary>
        /// Draws the template-based rigid bodies, those whose TemplateUUID resolves to a wrapper
        /// with valid contents, and colors them by GranularColoringMode. Bodies with no template,
        /// with invalid template contents or that are disabled are skipped.
        /// </summary>
        public void AddNSSGraphics(SimulationController controller, DynamicsObjects dos, SimulationData simulationData, List<Graphic> graphicShapes)
        {
            if (controller.Simulation != null && simulationData != null)
            {
                agx.RigidBodyRefVector rigidBodies = controller.Simulation.getDynamicsSystem().getRigidBodies();
                for (int i = 0; i < rigidBodies.Count; i++)
                {
                    agx.RigidBodyRef rb = rigidBodies[i];
                    TemplateWrapper templateWrapper = null;
                    if (rb.hasPropertyContainer() && rb.getPropertyContainer().hasPropertyString("TemplateUUID"))
                    {
                        // The UUID links the agx body to its template wrapper; an unknown UUID
                        // gives null, and the check below skips that body.
                        String myUUID = rb.getPropertyContainer().getPropertyString("TemplateUUID");
                        templateWrapper = simulationData.TemplateData.GetTemplateWrapperFromUUID(myUUID);
                    }
                    if (templateWrapper == null || !templateWrapper.ContentsAreValid || !rb.isEnabled())
                    {
                        continue;
                    }

                    Matrix dynamicsTrans;
                    try
                    {
                        agx.AffineMatrix4x4 afm = rb.getTransform();
                        if (!afm.isFinite() || !afm.isRigidTransformation())
                        {
                            break;
                        }

                        dynamicsTrans = ConversionUtils.ConvertMatrix(rb.getTransform());
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    if (templateWrapper == null)
                    {
                        continue;
                    }
                    // GetRenderShape also returns the template's own color through the out
                    // parameter. The switch may replace it, and modes other than 1 to 3 keep it.
                    Graphic rigidBodyShape = simulationData.TemplateData.GetRenderShape(templateWrapper, dos, controller, out Color? color);
                    switch (GranularColoringMode)
                    {
                        case 0:
                            // original color
                            break;
                        case 1:
                            // The velocity magnitude is mapped through the shared color map,
                            // scaled to 0..255 and truncated to int; unlike mode 3, no clamping is
                            // done.
                            agx.Vec4f osgColor1 = SelsaTo.Gui.GranularColorViewModel.ColorMap.getColor(rb.getVelocity().length()) * 255f;
                            color = Color.FromArgb((Int32) osgColor1[3], (Int32) osgColor1[0], (Int32) osgColor1[1], (Int32) osgColor1[2]);
                            break;
                        case 2:
                            if (simulationData.GetContactMeasurementListener() != null)
                            {
                            
                                // Uses the largest impact energy recorded for this body by the
                                // contact measurement listener; without a listener, a fixed grey
                                // with alpha 100 is used.
                                double impact = simulationData.GetContactMeasurementListener().getMaxImpactEnergy(rigidBodies[i].get());
                                agx.Vec4f osgColor2 = SelsaTo.Gui.GranularColorViewModel.ColorMap.getColor(impact) * 255f;
                                color = Color.FromArgb((Int32) osgColor2[3], (Int32) osgColor2[0], (Int32) osgColor2[1], (Int32) osgColor2[2]);
                            }
                            else
                            {
                                // Fail safe solution
                                color = Color.FromArgb(100, 100, 100, 100);
                            }
                            break;
                        case 3:
                            // The color state is scaled to 0..255 and clamped by GetColor. An
                            // all-zero state falls back to the first color from the template's
                            // sub-body geometries, taken from the design body mesh or, if that has
                            // none, from its layer; FirstOrDefault gives the default value when no
                            // geometry is found.
                            agx.Vec4 osgColor3 = simulationData.GetRigidBodyColorStates().getColor(rigidBodies[i].get()).asVec4() * 255;
                            color = GetColor(osgColor3);
                            if (osgColor3.length2() == 0)
                            {
                                // We should use original color
                                color = templateWrapper.RigidBodyWrapper.SubRigidBodies(false)
                                    .SelectMany(srb => dos.GetGeometriesFromSubRigidBody(srb))
                                    .Select(g => g.DesignBodyMesh.GetColor(null) ?? g.DesignBodyMesh.Layer.GetColor(null)).Where(c => true).FirstOrDefault();
                            }
                            break;
                    }

                    // A template without a render shape gets no graphic, even though its color has
                    // been worked out.
                    if (rigidBodyShape != null)
                    {
                        GraphicStyle graphicStyle = new GraphicStyle()
                        {
                            EnableCulling = true, EnableDepthBuffer = true, IsSelectable = false, FillColor = color, LineColor = Color.Black
                        };
                        graphicShapes.Add(Graphic.Create(graphicStyle, null, new[] {rigidBodyShape}, dynamicsTrans * templateWrapper.RigidBodyWrapper.StartTransform.Inverse));
                    }
                }
            }
        }

        /// <summary>
        /// Updates the rendering of a the SimulationSettings.
        /// </summary>
        public void UpdateRendering(bool saving = false)
        {
            // Once the custom object or the document's main part is deleted, the rendering is
            // neither rebuilt nor cleared.
            if (Subject.IsDeleted || Subject.Document.MainPart.IsDeleted)
            {
                return;
            }
            using (new ScopeLogger(Controller, LogLevel.Spam, "SimulationWrapper.UpdateRendering"))
            {
                // Rendering is cleared when this wrapper's parent is not the main part, when there
                // is no controller, or during a save.
                if (Subject.Document.MainPart != Subject.Parent || Controller == null || saving)
                {
                    Rendering = null;
                }
                else
                {
                    SimulationController controller = Controller;
                    var simulationData = controller?.SimulationData;
                    if (controller != null)
                    {
                        List<Graphic> graphicShapes = new List<Graphic>();
                        // Both object sets are loaded again on every call: dos feeds the body and
                        // geometry lookups, and selectedDos only decides whether the
                        // centre-of-mass marker is drawn.
                        var dos = StructureUtils.LoadDynamicsObjects(controller.Document);
                        var selectedDos = StructureUtils.LoadActiveDynamicsObjectsSelection();
                        // Granular bodies come first, then bodies colored by color state, then
                        // contacts and the centre-of-mass marker, all gathered into one list.
                        if (RenderGranularObjects)
                        {
                            AddNSSGraphics(controller, dos, simulationData, graphicShapes);
                        }

                        AddCustomGraphics(controller, dos, simulationData, graphicShapes);

                        if (RenderContacts)
                        {
                            // Contacts are shown only during playback or while the simulation
                            // runs, and only when both the simulation and its data exist.
                            if ((controller.Simulation != null && simulationData != null) && (controller.PlaybackMode || controller.IsRunning))
                            {
                                agxSDK.Vec3StdVector contactPointsStd = new agxSDK.Vec3StdVector();
                                agxSDK.Vec3StdVector contactNormalsStd = new agxSDK.Vec3StdVector();
                                agxSDK.RealStdVector contactArea = new agxSDK.RealStdVector();
                                // getContacts fills three parallel vectors; the loop runs over the
                                // number of normals and uses the same index for the points and the
                                // areas.
                                if (simulationData.SimulationController.getContacts(contactPointsStd, contactNormalsStd, contactArea))
                                {
                                    var shapes = new[]{SelsaToPlugin.ContactGraphic};
                                    for (int i = 0; i < contactNormalsStd.Count; ++i)
                                    {
                                        agx.Vec3 contactCM = contactPointsStd[i];
                                        agx.Vec3 yAxis = agx.Vec3.Y_AXIS();
                                        agx.Vec3 normal = contactNormalsStd[i];
                                        // The rotation takes the Y axis onto the contact normal,
                                        // so the contact glyph's Y axis points along the normal;
                                        // the translation then places it at the contact point.
                                        agx.Quat q = new agx.Quat(yAxis, normal);
                                        Matrix transform = Matrix.CreateTranslation(ConversionUtils.ToVector(contactCM)) *
                                                           ConversionUtils.ConvertQuatToMatrix(q);
                                        Color color;
                                        var maxImpactError = controller.DeepestPenetration;
                                        if (controller.PlaybackMode && dos.SimWrapper.UseRigidConditions)
                                        {
                                            // A non-positive deepest penetration is replaced by 1
                                            // so the division cannot be by zero. For example, an
                                            // area of 0.3 with a deepest penetration of 0.6 passes
                                            // a scale of 0.5 to GetColorFromScale.
                                            maxImpactError = maxImpactError > 0 ? maxImpactError : 1;
                                            color = SpaceClaimUtils.GetColorFromScale(Color.Blue, Color.Red, contactArea[i]/maxImpactError);
                                        }
                                        else
                                        {
                                            color = Color.Orange;
                                        }

                                        // Drawn in pixel space without depth testing, with a
                                        // transparent line color so that only the fill shows.
                                        Graphic contactGraphic = Graphic.Create(
                                            new GraphicStyle
                                            {
                                                LineWidth = 3, EnableDepthBuffer = false, FillColor = color, LineColor = Color.Transparent, IsPixelSpace = true, IsSelectable = false
                                            }, null, shapes, transform, MeshEdgeDisplay.Default);
                                        graphicShapes.Add(contactGraphic);
                                    }
                                }
                            }
                        }
                        // The combined centre of mass is drawn only when more than one rigid body
                        // is selected and the controller has already calculated it, as a yellow
                        // marker with alpha 200.
                        if (selectedDos.RigidBodies.Count > 1 && controller.HasCalculatedCombinedCenterOfMass)
                        {
                            GraphicStyle centerOfMassLinesStyle = new GraphicStyle
                            {
                                LineWidth = 1, EnableDepthBuffer = false, IsPixelSpace = true, EnableCulling = true
                            };
                            var onlySelectablesAreCalculated =
                                new[] {Graphic.Create(new GraphicStyle {LineColor = Color.Transparent, FillColor = Color.FromArgb(200, Color.Yellow)}, null, new[] {SelsaToPlugin.CenterOfMassOrigoGraphic})};
                            Matrix transformCM = Matrix.CreateTranslation(controller.CalculatedCombinedCenterOfMass);
                            var combinedCenterOfMass = Graphic.Create(centerOfMassLinesStyle,null, onlySelectablesAreCalculated,
                                transformCM, MeshEdgeDisplay.Default);
                            graphicShapes.Add(combinedCenterOfMass);
                        }
                        // All gathered graphics are wrapped in one parent graphic; an empty list
                        // still replaces the previous rendering.
                        var graphic = Graphic.Create(null, null, graphicShapes);
                        Rendering = graphic;
                    }
                    else
                    {
                        Rendering = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adapts UpdateRendering to the (object, EventArgs) handler signature and always renders
        /// in non-saving mode.
        /// </summary>
        private void UpdateRenderingCallback(object obj, EventArgs e)
        {
            UpdateRendering(false);
        }

        /// <summary>
        /// Creates the contact point graphics
        /// </summary>
        /// <returns></returns>
        public static Primitive CreateContactPrimitive()
        {
            // Built on first use, or after a constructor has cleared it; later calls return the
            // cached primitive.
            if (null == m_contactMesh)
            {
                using (new TimedLog(null, LogLevel.Info, nameof(CreateContactPrimitive)))
                {
                    // The resource bytes are decoded as ASCII text and parsed by MeshReader using
                    // the scaling factor stored in the resources.
                    string meshString = System.Text.Encoding.ASCII.GetString(SelsaTo.Properties.Resources.contact);
                    double scaling = SelsaTo.Properties.Resources.Contact3dModelScaling;
                    MeshReader mr = new MeshReader();
                    m_contactMesh = mr.CreateGraphicsFromObj(meshString, scaling);
                }
            }

            return m_contactMesh;
        }

        /// <summary>
        /// Generates a new SimulationStrucutreRevisionGUID for the journalling/simulation.
        /// </summary>
        public void NewSimulationStructureRevisionGUID()
        {
            // The stored string is replaced every time this runs, whereas the
            // SimulationStructureRevisionGUID setter commits only when the value differs.
            m_simulationStructureRevisionGUID = Guid.NewGuid().ToString();
            CommitWithoutDestroyingUpdateState();
        }
        #endregion
        #region Properties
        /// <summary>
        /// The setters in this region use one of two commits: CommitWithoutDestroyingUpdateState
        /// for flags like this one, and Commit for gravity, frequencies, solver and tessellation
        /// options, among others.
        /// </summary>
        public bool MomentumInPassiveMode
        {
            get { return m_momentumInPassiveMode; }
            set
            {
                m_momentumInPassiveMode = value;
                this.CommitWithoutDestroyingUpdateState();
            }
        }

        public bool ShowNrContactsWarning
        {
            get { return m_showNrContactsWarning; }
            set
            {
                m_showNrContactsWarning = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool ShowNonIterNSSMaterialPairWarning
        {
            get { return m_showNonIterativeNSSMaterialPairsWarning; }
            set
            {
                m_showNonIterativeNSSMaterialPairsWarning = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Commits only when the value actually changes, so setting the current value does nothing.
        /// </summary>
        public bool ShowGranularParticleLimitWarning
        {
            get { return m_showGranularParticleLimitWarning; }
            set
            {
                if (value != m_showGranularParticleLimitWarning)
                {
                    m_showGranularParticleLimitWarning = value;
                    CommitWithoutDestroyingUpdateState();
                }
            }
        }

        /// <summary>
        /// The getter returns the stored array, and the setter keeps the reference it is given;
        /// GravityStrength and GuessGravityDir assign new arrays through the setter, so the lock
        /// check and Commit run.
        /// </summary>
        public double[] Gravity
        {
            get { return m_gravity; }
            set
            {
                // If the document is locked, the call returns with nothing changed; the same guard
                // is used in GravityStrength, Frequency, JournalFrequency and
                // CalculateDampingAutomatically.
                if (Subject.Document.CheckAndJumpBackIfLocked())
                    return;
                m_gravity = value;
                Commit();

            }
        }

        public int SimulationID
        {
            get { return m_simulationID; }
            set
            {
                m_simulationID = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public double AcceptableEndTime
        {
            get { return m_acceptableEndTime; }
            set
            {
                m_acceptableEndTime = value;
                // The value is also pushed to the document's simulation controller when one
                // exists.
                var simController = StructureUtils.TryGetSimulationController(Subject.Document);
                if (simController != null)
                {
                    simController.StoredAcceptableEndTime = m_acceptableEndTime;
                }
                // This don't really need to destroy state, because endTime is not relevant for Notifications anymore
                // (and haven't been for a long time)
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Estimates how many simulation steps fall between journal frames: Frequency /
        /// JournalFrequency plus 0.05, truncated, and at least 1. For example, 60 and 30 give 2.05,
        /// so 2; 100 and 30 give 3.38, so 3; 59.97 and 30 give 2.049, so still 2 because of the
        /// margin; 20 and 30 give 0, raised to 1.
        /// </summary>
        private uint GuessStride
        {
            get
            {
                var margin = 0.05;
                return Math.Max((uint)((Frequency / JournalFrequency) + margin), 1);
            }
        }

        public uint Stride
        {
            get
            {
                // While simulating, the stride last set by SetStride is used instead of the
                // estimate. Without a controller, the estimate is used.
                if (Controller != null && Controller.IsSimulating)
                    return (uint)m_stride;
                else
                    return GuessStride;
            }
        }

        /// <summary>
        /// Rounds simulation frequency over journal frequency with Math.Round's default
        /// round-half-to-even rule, so 60/25 = 2.4 gives 2 and 75/30 = 2.5 also gives 2. It commits
        /// only on a change but always tells the controller the current stride.
        /// </summary>
        public void SetStride(double journalFreq, double simFreq)
        {
            var stride = (int)Math.Round(simFreq / journalFreq);
            if (m_stride != stride)
            {
                m_stride = stride;
                CommitWithoutDestroyingUpdateState();
            }
            if (Controller != null)
                Controller.OnStrideChanged((uint)m_stride);
        }

        /// <summary>
        /// Euclidean length of the gravity vector; for example, (0, 0, -9.82) gives 9.82.
        /// </summary>
        public double GravityStrength
        {
            get
            {
                var g = Gravity;
                return Math.Sqrt(g[0]*g[0] + g[1]*g[1] + g[2]*g[2]);
            }
            set
            {
                if (Subject.Document.CheckAndJumpBackIfLocked())
                    return;
                var g = Gravity;
                var grav = Vector.Create(g[0], g[1], g[2]);
                // Zero gravity has no direction to keep, so the strength is applied along -Z using
                // its absolute value. Otherwise the current direction is kept and scaled: setting
                // 5 on (0, 0, -9.82) gives (0, 0, -5), and a negative value reverses the
                // direction.
                if (Accuracy.LengthIsZero(grav.Magnitude))
                {
                    Gravity = new double[] {0, 0, -Math.Abs(value)};
                }
                else
                {
                    grav = value*grav.Direction.UnitVector;
                    Gravity = new double[] {grav.X, grav.Y, grav.Z};
                }
            }
        }

        /// <summary>
        /// Picks an axis-aligned gravity from the active window's view. The second row of the
        /// projection rotation is read, its largest-magnitude component chooses the axis, and
        /// gravity points against that component's sign with the current strength. Ties prefer X,
        /// then Y, because of the &gt;= tests. A row (0.1, -0.2, 0.97) at 9.82 gives (0, 0, -9.82),
        /// and (-0.8, 0.1, 0.5) gives (9.82, 0, 0). Without an active window nothing changes.
        /// </summary>
        public void GuessGravityDir()
        {
            var window = Window.ActiveWindow;
            if (window == null)
            {
                return;
            }
            Matrix rotation = window.Projection.Rotation;
            Vector sideVec = Vector.Create(rotation[1, 0], rotation[1, 1], rotation[1, 2]);
            double[] gravity = new double[3];
            Vector sideVecAbs = Vector.Create(Math.Abs(sideVec.X), Math.Abs(sideVec.Y), Math.Abs(sideVec.Z));

            if (sideVecAbs.X >= sideVecAbs.Y && sideVecAbs.X >= sideVecAbs.Z)
            {
                if (sideVec.X > 0)
                {
                    Logger.Info(Controller, "Guessing gravity direction (down) to be -X");
                    gravity[0] = -GravityStrength;
                }
                else
                {
                    gravity[0] = GravityStrength;
                    Logger.Info(Controller, "Guessing gravity direction (down) to be +X");
                }

            }
            else if (sideVecAbs.Y >= sideVecAbs.X && sideVecAbs.Y >= sideVecAbs.Z)
            {
                if (sideVec.Y > 0)
                {
                    Logger.Info(Controller, "Guessing gravity direction (down) to be -Y");
                    gravity[1] = -GravityStrength;
                }
                else
                {
                    gravity[1] = GravityStrength;
                    Logger.Info(Controller, "Guessing gravity direction (down) to be +Y");
                }
            }
            else
            {
                if (sideVec.Z > 0)
                {
                    Logger.Info(Controller, "Guessing gravity direction (down) to be -Z");
                    gravity[2] = -GravityStrength;
                }
                else
                {
                    gravity[2] = GravityStrength;
                    Logger.Info(Controller, "Guessing gravity direction (down) to be +Z");
                }
            }
            Gravity = gravity;
        }

        public double Frequency
        {
            get { return m_frequency; }
            set
            {
                if (Subject.Document.CheckAndJumpBackIfLocked())
                    return;

                // Stored before the duration check, so the clamp below and the Duration setter it
                // calls both use the new frequency.
                m_frequency = value;

                // Duration times frequency must stay within 2147483647 steps, half of
                // UInt32.MaxValue. At 1000 Hz, any duration above about 2147484 s is clamped to
                // that value and reported in seconds and hours; the controller is notified after
                // the commit.
                double maxCount = UInt32.MaxValue/2;

                if (Duration * value > maxCount)
                {
                    double durationValue = maxCount/value;
                    Duration = durationValue;
                    Logger.InfoUser(Subject.Document, Properties.Resources.DurationClampedText, Math.Round(durationValue), Math.Round((durationValue/60)/60));
                }
                Commit();
                if (Controller != null)
                    Controller.OnFrequencyChanged();
            }
        }

        public double JournalFrequency
        {
            get { return m_journalFrequency; }
            set
            {
                if (Subject.Document.CheckAndJumpBackIfLocked())
                    return;

                m_journalFrequency = value;
                Commit();
            }
        }

        /// <summary>
        /// Total steps rounded up, then integer-divided by Stride: 10.01 s at 60 Hz is 600.6, which
        /// rounds up to 601 and gives 300 with stride 2. Convert.ToUInt32 throws OverflowException
        /// beyond the uint range, and the clamps in Duration and Frequency keep the product below
        /// it.
        /// </summary>
        public uint SimulationEndFrame
        {
            get
            {
                uint frames = Convert.ToUInt32(
                    Math.Ceiling(m_durationSeconds * m_frequency));
                return frames / Stride;
            }
        }

        /// <summary>
        /// The speed factor used for playback. 1 means full simulation speed
        /// </summary>
        public double SpeedFactor
        {
            get { return m_speedFactor; }
            set
            {
                m_speedFactor = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public double SequenceEditorZoom
        {
            get { return m_sequenceEditorZoom; }
            set
            {
                m_sequenceEditorZoom = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Duration of simulation in seconds.
        /// </summary>
        public double Duration
        {
            get
            {
                // For example, a stored frame count of 600 at 60 Hz gives 10 s, which is then
                // cached in m_durationSeconds.
                if (m_durationSeconds == 0)
                {
                    //firstStart, convert and old durationTime
                    m_durationSeconds = m_duration/m_frequency;
                }
                return m_durationSeconds;
            }
            set
            {
                // The frame count, duration times frequency, is capped at UInt32.MaxValue for
                // SimulationEndFrame's conversion; at 100 Hz, durations above about 42949673 s are
                // clamped.
                double maxCount = UInt32.MaxValue;

                if (value * m_frequency > maxCount)
                {
                    value = maxCount / m_frequency;
                    Logger.InfoUser(Subject.Document, Properties.Resources.DurationClampedText, Math.Round(value), Math.Round((value / 60) / 60));
                }
                // Zero, negative, NaN and infinite durations are ignored with no change and no
                // commit; NaN fails the > 0 test.
                if (value > 0 && !Double.IsInfinity(value))
                {
                    m_durationSeconds = value;
                    // m_duration becomes the end frame after stride division, so 10 s at 60 Hz
                    // with stride 2 stores 300, and this is the value the controller receives.
                    m_duration = SimulationEndFrame;

                    CommitWithoutDestroyingUpdateState();
                    if (Controller != null)
                        Controller.OnDurationChanged(m_duration);
                }
            }
        }

        public bool RealTime
        {
            get { return m_realTime; }
            set
            {
                m_realTime = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool VideoCapture
        {
            get { return m_videoCapture; }
            set
            {
                m_videoCapture = value;
                Commit();
                // After the full Commit, the controller's previous update states are written back
                // into this custom object.
                var controller = Controller;
                if (controller != null)
                {
                    StructureUtils.UpdateStateInCustomObject(this.Subject, controller.SimulationData.OldUpdateStates);
                }
            }
        }

        /// <summary>
        /// Should the body material pairs automaticatlly be colored starting from scheme 1?
        /// </summary>
        public bool AutoColorMaterialPairs
        {
            get { return m_autoColorMaterialPairs; }
            set
            {
                m_autoColorMaterialPairs = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool RenderContacts
        {
            get { return m_renderContacts; }
            set
            {
                // Run cade actions if value changes, because changing and "undoing" messy opening crash
                if (m_renderContacts != value)
                {
                    using (new ScopeLogger(Controller, "Changing SimulationWrapper.RenderContacts to {0}", value))
                    {
                        m_renderContacts = value;
                        // Rendering is refreshed before the commit, inside a scope log entry;
                        // setting the current value does nothing at all.
                        UpdateRendering();
                        CommitWithoutDestroyingUpdateState();                        
                    }
                }
            }
        }

        /// <summary>
        /// Normal rendering settings for planes is to render only when selected
        /// set to true to always render
        /// </summary>
        public bool RenderConstraints
        {
            get { return m_renderConstraints; }
            set
            {
                m_renderConstraints = value;
                // Each constraint is updated and has its update state restored from the
                // controller's stored states, but only when a controller exists; the flag itself
                // is stored and committed either way.
                var dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
                if (Controller != null)
                {
                    var oldUpdateState = Controller.SimulationData.OldUpdateStates;
                    foreach (var constraint in dos.Constraints)
                    {
                        constraint.UpdateConstraint(true, dos);
                        StructureUtils.UpdateStateInCustomObject(constraint.Subject, oldUpdateState);
                    }
                }
                // If UpdateState if destroyed, the animation and cad view gets destroyed up to the undo history-node
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// When true meshes will be shown for free and continous particles
        /// </summary>
        public bool RenderMeshes
        {
            // Reads as false whenever developer features are not licensed, whatever is stored; the
            // setter still stores the requested value.
            get { return LicenseControl.IsDeveloperEnabled && m_renderMeshes; }
            set
            {
                m_renderMeshes = value;
                UpdateRendering();
                // There is no need to destroy UpdateState when changinge render mesh - it NEVER affects geometry
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool RenderSurfaceVelocity
        {
            get { return m_renderSurfaceVelocity; }
            set
            {
                m_renderSurfaceVelocity = value;
                // Only the geometries' update states are restored here; the geometries are not
                // re-rendered.
                var dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
                if (Controller != null)
                {
                    var oldUpdateState = Controller.SimulationData.OldUpdateStates;
                    foreach (var geometry in dos.Geometries)
                    {
                        StructureUtils.UpdateStateInCustomObject(geometry.Subject, oldUpdateState);
                    }
                }
                // If UpdateState is destroyed, the animation and cad view gets destroyed up to the undo history-node
                // However, there is no need to destroy UpdateState when changing RenderSurfaceVelocity it is just missing smoothDisplacement, 
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool RenderGranularObjects
        {
            get { return m_renderParticles; }
            set
            {
                m_renderParticles = value;
                // Each particle system re-renders with the new flag before its update state is
                // restored. UpdateRendering reads this property to decide whether AddNSSGraphics
                // runs.
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
                if (Controller != null)
                {
                    var oldUpdateState = Controller.SimulationData.OldUpdateStates;
                    foreach (var psWrapper in dos.ParticleSystems)
                    {
                        psWrapper.UpdateRendering(dos);
                        StructureUtils.UpdateStateInCustomObject(psWrapper.Subject, oldUpdateState);
                    }
                }
                // If UpdateState if destroyed, the animation and cad view gets destroyed up to the undo history-node
                // However, there is no need to destroy UpdateState when changing RenderGranularObjects it is just missing smoothDisplacement, 
                // which is true/false state always after the journalling has finished.
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool RenderVelocityColoring
        {
            get { return m_renderVelocityColoring; }
            set
            {
                // Acts only on a change: the rendering is refreshed and then committed inside a
                // scope log entry.
                if (m_renderVelocityColoring != value)
                {
                    using (new ScopeLogger(Controller, "Changing SimulationWrapper.RenderVelocityColoring to {0}", value))
                    {
                        m_renderVelocityColoring = value;
                        UpdateRendering();
                        CommitWithoutDestroyingUpdateState();
                    }
                }
            }
        }
     
        public double ScaleFactor
        {
            get { return m_scaleFactor; }
            set
            {
                m_scaleFactor = value;
                Commit();
            }
        }

        public ulong CurrentFrame
        {
            get { return m_currentFrame; }
            set
            {
                m_currentFrame = value;
                Commit();
            }
        }

        public String CurrentJournalPath
        {
            get { return m_currentJournalPath; }
            set
            {
                if (m_currentJournalPath != value)
                {
                    m_currentJournalPath = value;
                    CommitWithoutDestroyingUpdateState();
                }
            }
        }

        public bool CalculateDampingAutomatically
        {
            // Always true without developer features; the stored false takes effect only when
            // developer features are enabled.
            get { return !LicenseControl.IsDeveloperEnabled || m_calculateDampingAutomatically; }
            set
            {
                if (Subject.Document.CheckAndJumpBackIfLocked())
                    return;
                m_calculateDampingAutomatically = value;
                Commit();
            }
        }

        public bool UseRigidConditions
        {
            // Counts only with developer features; UpdateRendering uses it to decide whether
            // contacts get scaled colors during playback.
            get { return LicenseControl.IsDeveloperEnabled && m_useRigidConditions; }
            set
            {
                m_useRigidConditions = value;
                Commit();
            }
        }

        /// <summary>
        /// Unique GUID that represents a simulation structure. As long as the SimulationStructureRevisionGUID doesn't change,
        /// it is possible to resimulate difference solver settings without REALLY reimporting the entire simulation structure.
        /// 
        /// Simulation structures are:
        ///     o Particle: Geometry, Local Transform, Material, Initial velocity etc
        ///     o RigidBody: Geometry, Local Transform, Material, Initial velocity etc
        ///     o Constraints: start/end frame, constraint element (hinge, prismatic, plane etc), transforms, enabled, material etc.
        ///     o Objects added to simulation (e.g. creating a new Particle pool through ReEngaPanel or adding body to sim)
        ///     o Geometry removed from simulation (i.e. Remove part from simulation)
        ///     
        /// Non relevants:
        ///     o Simulation Solver settings
        ///     o Simulation gravity/acceptible end time/capture video
        ///     o Enabling/Disabling Geometry/Constraint
        ///     o Selecting Geometry/Constraint
        ///     o Recording
        ///     o Adding things to GUI, such as rendering settings
        ///     o Renaming bodies etc anything that only Body-/ConstraintWrapper cares about
        /// </summary>
        public Guid SimulationStructureRevisionGUID
        {
            get
            {
                Guid result;
                // A stored string that does not parse, such as null or an empty string, reads as
                // Guid.Empty instead of throwing.
                if (Guid.TryParse(m_simulationStructureRevisionGUID, out result))
                {
                    return result;
                }
                return Guid.Empty;
            }
            set
            {
                // Compares the string forms and commits only when they differ.
                if (m_simulationStructureRevisionGUID != value.ToString())
                {
                    m_simulationStructureRevisionGUID = value.ToString();
                    CommitWithoutDestroyingUpdateState();
                }
            }
        }

        public int GranularColoringMode
        {
            get { return m_granularColoringMode; }
            set
            {
                m_granularColoringMode = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public double MinColor
        {
            get { return m_minColor; }
            set
            {
                m_minColor = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public double MaxColor
        {
            get { return m_maxColor; }
            set
            {
                m_maxColor = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool UseParallelPGS
        {
            get { return m_useParallelPGS; }
            set
            {
                m_useParallelPGS = value;
                Commit();
            }
        }

        public bool UseGranularWarmStarting
        {
            get { return m_useGranularWarmStarting; }
            set
            {
                m_useGranularWarmStarting = value;
                Commit();
            }
        }

        public bool UseFloatSolver
        {
            get { return m_useGranularFloatSolver; }
            set
            {
                m_useGranularFloatSolver = value;
                Commit();
            }
        }

        public uint NumberOfIterations
        {
            get { return m_numIterations; }
            set
            {
                m_numIterations = value;
                Commit();
            }
        }

        public uint NumberOfImpactIterations
        {
            get { return m_numImpactIterations; }
            set
            {
                m_numImpactIterations = value;
                Commit();
            }
        }

        public bool UseTwistingResistance
        {
            get { return m_useTwistingResistance; }
            set
            {
                m_useTwistingResistance = value;
                Commit();
            }
        }

        public bool UseRollingResistance
        {
            get { return m_useRollingResistance; }
            set
            {
                m_useRollingResistance = value;
                Commit();
            }
        }

        /// <summary>
        /// The journal config to be used when simulating NOT in internal mode. (JSON string)
        /// </summary>
        public String ExternalSimulationJournalConfig
        {
            get { return m_journalConfigString; }
            set
            {
                // Null is ignored, so this setter never stores null; the Updater migrations
                // rewrite the configuration through here.
                if (value != null)
                {
                    m_journalConfigString = value;
                    CommitWithoutDestroyingUpdateState();
                }
            }
        }

        // The index saved represents the index of supported simulation launch modes. We save the current value since it could
        // be that an older install supported more modes.
        public int SimulationLaunchMode
        {
            // Both directions go through GetSupportedMode: reading maps the saved index to a mode
            // supported now, and writing stores the mapped value and skips the commit if it is
            // unchanged.
            get { return (int)SimulationModeManager.GetSupportedMode(m_simulationLaunchMode); }
            set
            {
                int supportedMode = (int)SimulationModeManager.GetSupportedMode(value);
                if (m_simulationLaunchMode == supportedMode)
                {
                    return;
                }
                m_simulationLaunchMode = supportedMode;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// The internal and external variants are both aliases of UseGpuAcceleration, so setting
        /// either one changes both stored flags.
        /// </summary>
        public bool UseInternalGpuAcceleration
        {
            get { return this.UseGpuAcceleration; }
            set { this.UseGpuAcceleration = value; }
        }

        public bool ExternalSimulationUseGpuAcceleration
        {
            get { return this.UseGpuAcceleration; }
            set { this.UseGpuAcceleration = value; }
        }

        public bool UseGpuAcceleration
        {
            // True if either stored flag is set. The setter writes the same value to both and
            // commits only if at least one of them differed.
            get { return m_internalUseGpuAcceleration || m_externalUseGpuAcceleration; }
            set
            {
                if (m_internalUseGpuAcceleration == value && m_externalUseGpuAcceleration == value)
                {
                    return;
                }

                m_internalUseGpuAcceleration = value;
                m_externalUseGpuAcceleration = value;
                this.Commit();
            }
        }

        public int GpuAccelerationDeviceIndex
        {
            get { return m_gpuAccelerationDeviceIndex; }
            set
            {
                // Negative indices become 0, so -3 is stored as 0; an unchanged index skips the
                // commit.
                int index = Math.Max(0, value);
                if (m_gpuAccelerationDeviceIndex == index)
                {
                    return;
                }

                m_gpuAccelerationDeviceIndex = index;
                this.Commit();
            }
        }

        /// <summary>
        /// Used for the impact threshold
        /// </summary>
        public double CharacteristicDiameter
        {
            get {
                // With estimation on, the stored diameter is ignored and a value is computed from
                // the current document on every read.
                if (EstimateCharacteristicDiameter)
                {
                    return GranularUtils.EstimateCharacteristicDiameterInCurrentDocument();
                }
                return m_characteristicDiameter;
            }
            set
            {
                // Zero, negative and NaN values are ignored without a commit.
                if (value > 0)
                {
                    m_characteristicDiameter = value;
                    Commit();
                }
            }
        }

        public bool EnableManualImpactThreshold
        {
            get { return m_enableManualImpactThreshold; }
            set
            {
                m_enableManualImpactThreshold = value;
                Commit();
            }
        }

        public bool EstimateCharacteristicDiameter
        {
            get { return m_estimateCharacteristicDiameter; }
            set
            {
                m_estimateCharacteristicDiameter = value;
                Commit();
            }
        }

        /// <summary>
        /// Unlike the other setters, this one calls no commit; it only stores the field.
        /// </summary>
        public bool TemplateLibraryExpanded
        {
            get { return m_templateLibraryExpanded; }
            set { m_templateLibraryExpanded = value; }
        }

        public bool UseTemplateConvexDetection
        {
            get { return m_useTemplateConvexDetection; }
            set
            {
                m_useTemplateConvexDetection = value;
                Commit();
            }
        }

        public double TemplateConvexDetectionThreshold
        {
            get { return m_templateConvexDetectionThreshold; }
            set
            {
                m_templateConvexDetectionThreshold = value;
                Commit();
            }
        }

        /// <summary>
        /// Tessellation/facets mode for calculating contact points on surface meshes.
        /// When true use SpaceClaim Graphics settings.
        /// When false use our own settings
        /// </summary>
        public TessellationSettings TessellationSettings
        {
            // A new TessellationSettings is built from the fields on every read, so editing the
            // returned object does not change this wrapper; assign the property to store changes.
            get
            {
                return new TessellationSettings(
                    m_useGraphicsTessellation,
                    new TessellationOptions(
                        m_surfaceDeviation,
                        m_angleDeviation,
                        m_maxAspectRatio,
                        m_maxEdgeLength),
                    m_maxVertices,
                    m_maxFaces);
            }
            set
            {
                // All seven values are copied, then committed once.
                m_useGraphicsTessellation = value.UseGraphicsTessellation;
                m_surfaceDeviation = value.SurfaceDeviation;
                m_angleDeviation = value.AngleDeviation;
                m_maxAspectRatio = value.MaxAspectRatio;
                m_maxEdgeLength = value.MaxEdgeLength;
                m_maxVertices = value.MaxVertices;
                m_maxFaces = value.MaxFaces;
                Commit();
            }
        }
        #endregion

        #region Updater
        /// <summary>
        /// Updater class for CacheTables (Wrappers)
        /// </summary>
        public class Updater : VersionUtils.Updater<SimulationWrapper>
        {

            /// <inheritDocs/>
            public override void Commit()
            {
                m_wrapper.Commit();
            }

            public override void UpdateFrom_1_1_4_to_1_1_5(Document document)
            {
                
            }


            /// <summary>
            /// Resets the playback frame and takes the revision GUID from the controller's stored
            /// extra data, so this step needs a controller with simulation data.
            /// </summary>
            public override void UpdateFrom_1_1_9_to_1_1_10(Document document)
            {
                m_wrapper.m_currentFrame = 0;
                m_wrapper.m_simulationStructureRevisionGUID =
                    m_wrapper.Controller.SimulationData.SimulationController.retrieveExtraData(
                        "SimulationStructureRevisionGUID");
            }

            public override void UpdateFrom_1_1_10_to_1_1_11(Document document)
            {
                // Starts from a copy of the application defaults, then takes the settings of the
                // first GeometryWrapper found among the main part's custom objects, if there is
                // one.
                m_wrapper.TessellationSettings = ApplicationValues.TessellationSettings.Clone();

                GeometryWrapper geometry = null;
                foreach (CustomObject tmpCustomObject in document.MainPart.CustomObjects)
                {
                    geometry = GeometryWrapper.TryGetWrapper(tmpCustomObject);
                    if (geometry != null)
                        break;
                }

                if (geometry != null)
                    m_wrapper.TessellationSettings = geometry.GetTessellationSettings(m_wrapper);
            }

            public override void UpdateFrom_1_1_14_to_1_1_15(Document document)
            {
                // First step of a frequency chain: a time step of 0.01 s becomes 100 in
                // m_frequenzy, which UpdateFrom_1_2_0_to_1_2_1 copies into JournalFrequency and
                // UpdateFrom_1_2_5_to_1_2_6 into m_frequency.
                m_wrapper.m_frequenzy = 1/m_wrapper.m_timestep;
            }

            public override void UpdateFrom_1_1_15_to_1_1_16(Document document)
            {
                m_wrapper.m_sequenceEditorZoom = -6;
            }

            public override void UpdateFrom_1_2_0_to_1_2_1(Document document)
            {
                // Goes through the JournalFrequency setter, so the lock check and Commit run,
                // unlike the direct field writes in the steps around it.
                m_wrapper.JournalFrequency = m_wrapper.m_frequenzy;
            }

            public override void UpdateFrom_1_2_5_to_1_2_6(Document document)
            {
                m_wrapper.m_frequency = m_wrapper.m_frequenzy;
            }

            public override void UpdateFrom_1_2_6_to_1_2_7(Document document)
            {
            }

            public override void UpdateFrom_1_3_1_to_1(Document document)
            {
            }

            public override void UpdateFrom_2_to_3(Document document)
            {
                // Documents older than this step get automatic damping switched on, and
                // UpdateFrom_6_to_7 switches rigid conditions off; both write fields without a
                // commit of their own.
                m_wrapper.m_calculateDampingAutomatically = true;
            }

            public override void UpdateFrom_5_to_6(Document document)
            {
            }

            public override void UpdateFrom_6_to_7(Document document)
            {
                m_wrapper.m_useRigidConditions = false;
            }

            public override void UpdateFrom_10_to_11(Document document)
            {
                // Parses the compressed configuration, adds the particle material data path and
                // stores the result back through the setter.
                var config = JournalConfiguration.Create(m_wrapper.ExternalSimulationJournalConfig);
                config.AddDataPath("Particle.material");
                m_wrapper.ExternalSimulationJournalConfig = config.ToCompressedString();
            }

            public override void UpdateFrom_21_to_22(Document document)
            {
                // Adds further particle data paths, including the material path again, to the
                // configuration string.
                var config = JournalConfiguration.Create(m_wrapper.ExternalSimulationJournalConfig);
                config.AddDataPath("Particle.material");
                config.AddDataPath("Particle.materialUuid");
                config.AddDataPath("Particle.inertia");
                config.AddDataPath("Particle.invInertia");
                config.AddDataPath("Particle.invMass");
                config.AddDataPath("Particle.mass");
                config.AddDataPath("Particle.state");
                m_wrapper.ExternalSimulationJournalConfig = config.ToCompressedString();
            }

            public override void UpdateFrom_24_to_25(Document document)
            {
                // Replaces the whole configuration with the new-document default, dropping any
                // paths added to it before.
                var defaultConfig = JournalConfigurationUtils.CreateNewDocumentJournalConfiguration();
                m_wrapper.ExternalSimulationJournalConfig = defaultConfig.ToCompressedString();
            }

            public override void UpdateFrom_25_to_26(Document document)
            {
                // Uses the property setter, so this step commits straight away.
                m_wrapper.UseTemplateConvexDetection = true;
            }
        }

        #endregion
    }
}
