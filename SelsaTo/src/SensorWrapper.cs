/*
 * Wraps a document custom object bound to a mesh body so it can act as a sensor, holding its
 * persisted settings: sink, blocker, coloring, velocity, freeze, teleport, particle journal files
 * and growth-model parameters. It also holds a timed operation sequence kept in four parallel
 * lists. Almost every setter stores its field and then calls SafeCommit, which removes null or
 * deleted collision groups before Commit. The mesh, the materials and the teleport target are
 * persisted as monikers or names and resolved on first read into NonSerialized caches.
 * UpdateWithCO refreshes liveness and rebuilds the layered selection-state rendering around the
 * mesh's bounding-box center. Sequence edits run inside a document-unlock scope and then ask the
 * Controller, when present, to recalculate the acceptable end time.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using Color = System.Drawing.Color;
using Double = System.Double;
using String = System.String;
using System.Collections.Generic;
using SelsaTo.Properties;
using File = System.IO.File;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using Color8s = System.Byte;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo
{
    public class SensorWrapper : DynamicsCustomWrapper<SensorWrapper>
    {
        /// <summary>
        /// Enabled-state display colors read by UpdateRendering. They are static, so every sensor
        /// instance shares the same palette.
        /// </summary>
        [NonSerialized]
        private static Color m_unSelectedColorEnabled = Color.FromArgb(10, 155, 250);

        [NonSerialized]
        private static Color m_preSelectedColorEnabled = Color.FromArgb(123, 211, 249);

        [NonSerialized]
        private static Color m_preSelectedHaloColorEnabled = Color.FromArgb(105, 70, 139);

        [NonSerialized]
        private static Color m_selectedColorEnabled = Color.FromArgb(6, 96, 134);

        [NonSerialized]
        private static Color m_selectedHaloColorEnabled = Color.FromArgb(158, 117, 224);

        [NonSerialized]
        private static Color m_unSelectedColorDisabled = Color.LightGray;

        [NonSerialized]
        private static Color m_preSelectedColorDisabled = Color.LightGray;

        [NonSerialized]
        private static Color m_preSelectedHaloColorDisabled = Color.FromArgb(102, 102, 102);

        [NonSerialized]
        private static Color m_selectedColorDisabled = Color.FromArgb(102, 102, 102);

        [NonSerialized]
        private static Color m_selectedHaloColorDisabled = Color.LightGray;

        /// <summary>
        /// Defaults are applied by the constructor for a new sensor. The HasDefault* properties
        /// compare the current settings against them to tell whether a setting differs from its
        /// default.
        /// </summary>
        [NonSerialized] public static readonly double[] DEFAULT_SENSOR_TRANSLATIONAL_VELOCITY = new double[] { 0, 0, 0 };
        [NonSerialized] public static readonly double[] DEFAULT_SENSOR_ANGULAR_VELOCITY = new double[] { 0, 0, 0 };
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_FREEZE = false;
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_SINK = false;
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_BLOCKER = false;
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_COLOR = false;
        /// <summary>
        /// Four components in R, G, B, A order, the same order that RGBColorToFormattedString
        /// prints and that HasDefaultColor compares element by element.
        /// </summary>
        [NonSerialized] public static readonly double[] DEFAULT_SENSOR_COLOR = new double[] { 255, 255, 255, 255 };
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_COLOR_BLEND = false;
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_MATERIAL_SWITCH = false;
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_ENABLE_SET_VELOCITY = false;
        [NonSerialized] public static readonly bool DEFAULT_SENSOR_RECORDING_DATA = false;
        [NonSerialized] public static readonly int DEFAULT_SENSOR_PRIORITY = 99;

        /// <summary>
        /// Recomputed in UpdateWithCO from the validity of the mesh and its parent. IsAlive
        /// combines it with m_isInvalid, so either one can make the sensor report dead.
        /// </summary>
        private bool m_isAlive = true;
        /// <summary>
        /// Starts as the generated name given to a new sensor. After that it changes only through
        /// the OldName setter, independently of Name.
        /// </summary>
        private string m_oldName;
        /// <summary>
        /// Held as a string so it can be stored with the object; OldUpdateState converts it to and
        /// from UpdateState.
        /// </summary>
        private string m_oldUpdateState;
        /// <summary>
        /// Set through Invalid and cleared by Updater.Commit. While it is true, UpdateWithCO skips
        /// rebuilding the rendering.
        /// </summary>
        private bool m_isInvalid;
        private bool m_isRecordingInfromation;
        private bool m_isSink;
        private bool m_isEnabled;
        private bool m_isColorSpray;
        private bool m_modulateColor;
        /// <summary>
        /// Defaults to true, and the 20-to-21 updater forces true on objects stored before that
        /// version.
        /// </summary>
        private bool m_isRecordingContactOnce = true;
        /// <summary>
        /// Four-element color array in the same layout as DEFAULT_SENSOR_COLOR.
        /// </summary>
        private double[] m_Color;
        private int m_priority;
        private bool m_isBlocker;
        private bool m_isMaterialSwitcher;
        private bool m_setVelcoity = DEFAULT_SENSOR_ENABLE_SET_VELOCITY;

        /// <summary>
        /// Cache for the switch material, filled lazily by the SwitchMaterial getter from
        /// m_switchMaterialString. It is NonSerialized, so after reload it starts null and is
        /// looked up again.
        /// </summary>
        [NonSerialized]
        private DocumentMaterial m_material;

        /// <summary>
        /// null means never chosen and Resources.DefaultMaterialName means explicitly cleared. The
        /// SwitchMaterial getter performs no lookup in either case.
        /// </summary>
        private string m_switchMaterialString;

        /// <summary>
        /// Three-component vectors. Their validity is judged per component in the
        /// HasDefault*Velocity properties.
        /// </summary>
        private double[] m_translationVelocity = DEFAULT_SENSOR_TRANSLATIONAL_VELOCITY;
        private double[] m_angularVelocity = DEFAULT_SENSOR_ANGULAR_VELOCITY;
        private bool m_useLocalFrameForVelocity = false;
        private bool m_enableKinematicParticles = DEFAULT_SENSOR_ENABLE_FREEZE;
        /// <summary>
        /// Held as an int and cast back to KinematicFreezeMode by ParticleFreezeMode, so the stored
        /// value is the enum's numeric value, 0 or 1.
        /// </summary>
        private int m_freezeMode = (int)KinematicFreezeMode.UNFREEZE;
        private uint m_samplingStride = 1;
        private bool m_enableTeleportToSensor = false;
        /// <summary>
        /// Starts at 0, but the TeleportTimeDilation setter accepts only positive values, so 0
        /// persists until a positive value is assigned.
        /// </summary>
        private double m_teleportTimeDilation = 0;
        /// <summary>
        /// Cache of the teleport target, rebuilt from m_teleportTargetSensorMoniker by the
        /// TeleportTargetSensor getter whenever it is null.
        /// </summary>
        [NonSerialized]
        private ICustomObject m_teleportTargetSensor = null;
        private string m_teleportTargetSensorMoniker;

        //paht for particle journal idea
        private bool m_enableLoadParticlesFromJournalFile = false;
        /// <summary>
        /// Value exposed unchanged through StartLoadingParticleFileAfter; nothing in this class
        /// interprets it.
        /// </summary>
        private double m_startLoadingParticleFileAfter = 0;
        private string m_journalLoadFilePath = "";
        [NonSerialized]
        private DocumentMaterial m_loadParticleMaterial;
        private string m_loadParticleMateiralString;
        private bool m_beginStoreAfterContact = true;
        private bool m_enableStoreParticlesToJournalFile = false;
        private string m_particleJournalFilePath = "";
        private bool m_enableParticleSnapShotJournalFile = false;
        private string m_snapShotjournalFilePath = "";
        private double m_snapShotTime = 0;
        private bool m_enableParticleSnapShotInterval = false;

        /// <summary>
        /// Parallel lists: entry i of each list describes operation i, giving its attribute, time,
        /// value and use flag. Add, remove and clear touch all four lists so their counts stay
        /// equal, and GetOperation and the setters index them with one shared index.
        /// </summary>
        private List<int> m_sequenceAttributes = new List<int>();
        private List<double> m_sequenceTimes = new List<double>();
        private List<double> m_sequenceValues = new List<double>();
        private List<bool> m_sequenceUseStates = new List<bool>();
        /// <summary>
        /// Expansion flags for the sequence views, committed through
        /// CommitWithoutDestroyingUpdateState rather than SafeCommit.
        /// </summary>
        private bool m_isSequenceExpanded;
        private bool m_isSequenceGeneralExpanded;
        private bool m_usingControls = false;
        private bool m_useGranularGrowthModel = false;
        private bool m_useGranularGrowthSizeColoring = true;
        private bool m_enableFMIDataFilters = false;
        private bool m_enableResetParticleContactEnergy = false;
        private double m_resetParticleContactEnergyValue = 0;

        /// <summary>
        /// Growth-model coefficients with their starting values. The property setters for these
        /// store any value as given. Only the under-size, on-size and over-size radius setters
        /// reject non-positive input.
        /// </summary>
        private double m_granularGrowthModelkBreakage = 0.6;
        private double m_granularGrowthModelkCoalescence = 0.125;
        private double m_granularGrowthModelGrowth = 0.45; 
        private double m_granularGrowthModelkGrowthMin = 0.1;
        private double m_granularGrowthModelkGrowthMax = 0.2;
        private double m_granularGrowthModelMoistureMin = 0.05;
        private double m_granularGrowthModelMoistureMax = 0.5;
        private double m_granularGrowthModelSpeed = 1;
        private uint m_granularGrowthModelDeltaGrowth = 12;

        /// <summary>
        /// Base radius from which GranularGrowthModelNucleiRadius and
        /// GranularGrowthModelUnderSizeLowerRadius are derived. They are not stored, so changing
        /// this value moves both.
        /// </summary>
        private double m_granularGrowthSeedRadius = 0.001;
        private double m_granularGrowthUnderSizeRadiusH = 0.0045;
        private double m_granularGrowthOnSize = 0.008;
        private double m_granularGrowthOverSize = 0.01;
        private uint m_granularGrowthModelSeed = 666;

        /// <summary>
        /// Process-wide counter shared by all sensors. It is static, so it is not stored with any
        /// object and starts again at 0 in each session.
        /// </summary>
        private static int m_numSensorsGenerated = 0;

        /// <summary>
        /// Kept only so that Updater.UpdateFrom_1_2_7_to_1_2_8 can turn an older stored body into
        /// m_designBodyMeshMoniker and then null it.
        /// </summary>
        [Obsolete("Storing a Designbody in a custom object is obsolete! Use m_designBodyMeshMoniker instead!")]
        private IDesignBody m_designBody;

        /// <summary>
        /// Cache of the sensor's mesh, resolved from m_designBodyMeshMoniker by the DesignBodyMesh
        /// getter whenever it is null.
        /// </summary>
        [NonSerialized]
        private DesignBodyMesh m_designBodyMesh;

        /// <summary>
        /// Persisted reference to the mesh. It is the only way to recover the mesh after the
        /// NonSerialized cache is lost.
        /// </summary>
        private string m_designBodyMeshMoniker;

        /// <summary>
        /// Custom objects of the collision groups. RemoveDeadGroups prunes null and deleted entries
        /// from this list on every SafeCommit.
        /// </summary>
        private List<ICustomObject> m_collisionGroups;

        public enum SensorExecutionStage
        {
            PRE = 1,
            POST = 2,
        }

        /// <summary>
        /// Numeric values 0 and 1 are what m_freezeMode stores. New sensors start at UNFREEZE.
        /// </summary>
        public enum KinematicFreezeMode
        {
            FREEZE = 0,
            UNFREEZE = 1
        }

        /// <summary>
        /// Wraps an existing custom object. Only the collision-group list is created here, which
        /// RemoveDeadGroups needs. Every other field keeps its declared initializer.
        /// </summary>
        protected SensorWrapper(CustomObject co)
            : base(co)
        {
            m_collisionGroups = new List<ICustomObject>();
        }

        /// <summary>
        /// Builds a new sensor on the given mesh. It applies the defaults, takes the next generated
        /// name, records the mesh moniker for later resolution and commits.
        /// </summary>
        protected SensorWrapper(Part parent, DesignBodyMesh body)
            : base(parent)
        {
            m_isMaterialSwitcher = DEFAULT_SENSOR_ENABLE_MATERIAL_SWITCH;
            m_switchMaterialString = null;
            m_isEnabled = true;
            m_isSink = DEFAULT_SENSOR_ENABLE_SINK;
            m_priority = DEFAULT_SENSOR_PRIORITY ;
            m_isBlocker = DEFAULT_SENSOR_ENABLE_BLOCKER;
            m_modulateColor = DEFAULT_SENSOR_ENABLE_COLOR_BLEND;
            m_angularVelocity = DEFAULT_SENSOR_ANGULAR_VELOCITY;
            m_useLocalFrameForVelocity = false;
            m_translationVelocity = DEFAULT_SENSOR_TRANSLATIONAL_VELOCITY;
            m_isRecordingInfromation = DEFAULT_SENSOR_RECORDING_DATA;
            m_collisionGroups = new List<ICustomObject>();
            m_freezeMode = (int)KinematicFreezeMode.UNFREEZE;
            m_Color = DEFAULT_SENSOR_COLOR;

            // The same generated string is both the initial old name and the subject name, and the
            // Name setter already commits once.
            m_oldName = GenerateName();
            Name = m_oldName;
            // New sensors start from UpdateState.Empty, stored in string form like every later
            // value.
            m_oldUpdateState = UpdateState.Empty.ToString();
            m_teleportTargetSensor = null;
            m_teleportTargetSensorMoniker = null;
            m_teleportTimeDilation = 0;

            m_enableKinematicParticles = false;

            m_designBodyMesh = body;
            // Reading MonikerString here dereferences body, so a null mesh throws before anything
            // further is set.
            m_designBodyMeshMoniker = m_designBodyMesh.MonikerString;
            m_designBodyMesh.KeepAlive(true);

            //journal file enable
            m_enableParticleSnapShotJournalFile = false;
            m_snapShotTime = 0;
            m_snapShotjournalFilePath = "";
            m_enableFMIDataFilters = false;

            m_loadParticleMateiralString = null;

            // The constructor commits its defaults. Create then commits a second time before
            // registering the object.
            SafeCommit();
        }

        /// <summary>
        /// Preferred factory: besides constructing and committing, it registers the subject with
        /// GranularObjectManager. A sensor made with the constructor alone is not registered there.
        /// </summary>
        public static SensorWrapper Create(Part parent, DesignBodyMesh dbody)
        {
            var w = new SensorWrapper(parent, dbody);
            w.SafeCommit();
            GranularObjectManager.Add(w.Subject);
            return w;
        }

        /// <summary>
        /// Builds a name from the sensor resource name followed by the counter, then increments the
        /// counter. With the counter at 3, the name ends in 3 and the next call uses 4.
        /// </summary>
        public static string GenerateName()
        {
            string name = Resources.DefaultSensorName + m_numSensorsGenerated;
            m_numSensorsGenerated++;
            return name;
        }

        /// <summary>
        /// Joins the first four elements with their labels. For example, {255,255,255,255} gives
        /// "R: 255  G: 255 B: 255 A: 255" with two spaces before G. An array shorter than four
        /// elements throws IndexOutOfRangeException.
        /// </summary>
        public static string RGBColorToFormattedString(double[] color)
        {
            return "R: " + color[0] + "  G: " + color[1] + " B: " + color[2] + " A: " + color[3];
        }

        /// <summary>
        /// Any exception while checking the mesh or its parent counts as a dead sensor rather than
        /// propagating. Rendering is then rebuilt only when the sensor is not marked invalid.
        /// </summary>
        public override void UpdateWithCO(DynamicsObjects co) 
        {
            try
            {
                m_isAlive = this.DesignBodyMesh.IsValid() && this.DesignBodyMesh.Parent.IsValid();
            }
            catch(Exception e)
            {
                m_isAlive = false; 
            }

            if (!m_isInvalid)
            {
                UpdateRendering(); 
            }
        }

        /// <summary>
        /// A disabled sensor returns false at once. Otherwise, if the mesh and its parent are
        /// valid, the answer comes from the geometry entry keyed by this mesh in
        /// cos.DesignBodyMeshesToGeoms, so a disabled parent geometry disables the sensor too. An
        /// invalid mesh gives false.
        /// </summary>
        public bool GetHierarchicalEnable(DynamicsObjects cos)
        {
            if(!Enable)
            {
                return Enable; 
            }
            return this.DesignBodyMesh.IsValid() && this.DesignBodyMesh.Parent.IsValid() ? cos.DesignBodyMeshesToGeoms[new DesignBodyKey(this.DesignBodyMesh)].GetHierarchicalEnable(cos) : false;
        }

        private CurvePrimitive CreateLinePrimitive(Point start, Point end)
        {
           return CurvePrimitive.Create(CurveSegment.Create(start, end));
        }

        /// <summary>
        /// Passing saving = true, or having an invalid mesh or parent, clears Rendering to null
        /// instead of building graphics.
        /// </summary>
        public void UpdateRendering(bool saving = false) 
        {
            using (new ScopeLogger(base.Controller, LogLevel.Spam, "SensorWrapper.UpdateRendering"))
            {
                if (!this.DesignBodyMesh.IsValid() || !this.DesignBodyMesh.Parent.IsValid() || saving)
                {
                    Rendering = null;
                    return;
                }
                Color preSelectedColor = m_preSelectedColorEnabled;
                Color selectedColor = m_selectedColorEnabled;
                Color unSelectedColor = m_unSelectedColorEnabled;
                Color preSelectedHaloColor = m_preSelectedHaloColorEnabled;
                Color selectedHaloColor = m_selectedHaloColorEnabled;
                var rends = new List<Graphic>();

                // These flags feed every state style below. With them off, all the styles share
                // depth-buffer, pixel-space and flat settings.
                var useDepthBuffer = false;
                var pixelSpace = false;
                var flatBatch = false;
                
                // The sensor graphic is placed by translating it to the center of the mesh's
                // bounding box.
                var bBox = this.DesignBodyMesh.GetBoundingBox(false);

                var center = bBox.Center;
                var placement = Matrix.CreateTranslation(center.Vector);

                var baseGraphicStyle = new GraphicStyle
                {
                    EnableCulling = true,
                    LineColor = Color.Transparent,
                    IsPixelSpace = pixelSpace,
                    IsFlatOn = flatBatch
                };

                var rotMat = Matrix.CreateRotation(Line.Create(Point.Origin, Direction.DirX),
                    -Math.PI / 2);

                // SelsaToPlugin.SensorGraphic is shared by all sensors. Each sensor only wraps it
                // with its own translation to its mesh center.
                var sensorGraphic = Graphic.Create(
                    null, null, new[] { SelsaToPlugin.SensorGraphic }, Matrix.Identity);

                var rends2 = Graphic.Create(baseGraphicStyle, null, new[] { sensorGraphic }, placement);

                // When teleporting is enabled and a target resolves, a line from this mesh's box
                // center to the target mesh's box center is added ahead of the sensor graphic.
                if (this.EnableTeleportToSensor && this.TeleportTargetSensor.IsValid())
                {
                    var cObj = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(this.TeleportTargetSensor);

                    bBox = DesignBodyMesh.GetBoundingBox(false);
                    center = bBox.Center;
                    var placement1 = Matrix.CreateTranslation(center.Vector);

                    bBox = cObj.DesignBodyMesh.GetBoundingBox(false);
                    center = bBox.Center;
                    var placement2 = Matrix.CreateTranslation(center.Vector);

                    var primitives = new List<Primitive>();
                    primitives.Add(CreateLinePrimitive(placement1.Translation.ToPoint(), placement2.Translation.ToPoint()));
                    var graphic = Graphic.Create(null, primitives);
                    rends.Add(graphic);
                }
                
                // rends holds the optional teleport line followed by the positioned sensor
                // graphic. Each state style below wraps this same list.
                rends.Add(rends2);

                // Each display state wraps the same children with its own ShowWhen, width and
                // colors, so the viewer picks the colors by the sensor's current selection state.
                var grayShow = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.NEVER,
                    LineWidth = 3.0f,
                    LineColor = unSelectedColor,
                    FillColor = unSelectedColor,
                    EnableDepthBuffer = useDepthBuffer,
                };
                var grayBox = Graphic.Create(grayShow, null, rends);

                var selectedShow = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.SELECTED,
                    LineWidth = 3.0f,
                    FillColor = selectedColor,
                    LineColor = selectedColor,
                    EnableDepthBuffer = useDepthBuffer,
                };

                var selectBox = Graphic.Create(selectedShow, null, rends);

                var highlightShow = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.HIGHLIGHTED,
                    LineWidth = 3.0f,
                    EnableDepthBuffer = useDepthBuffer,
                    FillColor = selectedColor,
                    LineColor = selectedColor,
                };

                var highlightBox = Graphic.Create(highlightShow, null, rends);

                var preSel = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.PRESELECTED,
                    LineWidth = 3.0f,
                    EnableDepthBuffer = useDepthBuffer,
                    FillColor = preSelectedColor,
                    LineColor = preSelectedColor,
                };

                var preSelectBox = Graphic.Create(preSel, null, rends);

                // Halo layers draw the same shapes with wider lines, 5 for preselection and 7 for
                // selection, in the halo colors.
                var preSelectGlow = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.PRESELECTED,

                    LineColor = preSelectedHaloColor,
                    LineWidth = 5.0f,
                };

                var preSelHalo = Graphic.Create(preSelectGlow, null, rends);

                var selectGlow = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.SELECTED,
                    LineColor = selectedHaloColor,
                    LineWidth = 7.0f,
                };

                var selHalo = Graphic.Create(selectGlow, null, rends);

                // Both halos sit under a parent with a default GraphicStyle, so only their own
                // ShowWhen settings govern them.
                var none = new GraphicStyle();
                var noShow = Graphic.Create(none, null, new[] { preSelHalo, selHalo });

                // The final graphic combines the four colored state layers and the halo group, and
                // it replaces any previous Rendering.
                var gr = Graphic.Create(null, null, new[] { highlightBox, grayBox, preSelectBox, selectBox, noShow });
                Rendering = gr;
            }
        }

        /// <summary>
        /// Appends "_" plus the sensor name to the three callback names so that each sensor's
        /// functions get distinct names in the script. With Name "S1", "triggerEvent(" becomes
        /// "triggerEvent_S1(". Replace changes every occurrence, so running it twice gives
        /// "triggerEvent_S1_S1".
        /// </summary>
        public string AddSensorIdentifiersToFunctions(string LuaScript)
        {
            string triggerEventString = "triggerEvent";
            string triggerParticleEventString = "triggerParticleEvent";
            string postContactHandlingString = "postContactHandling";
            string funcIdentifier = getSensorFuncIdentifier();
            string newEventString = triggerEventString + funcIdentifier;
            string newTriggerParticleEventString = triggerParticleEventString + funcIdentifier;
            string newPostContactHandlingString = postContactHandlingString + funcIdentifier;
            return LuaScript.Replace(triggerEventString, newEventString)
                .Replace(triggerParticleEventString, newTriggerParticleEventString)
                .Replace(postContactHandlingString, newPostContactHandlingString);
        }

        /// <summary>
        /// The suffix is derived from the current Name, so renaming a sensor changes the identifier
        /// that AddSensorIdentifiersToFunctions inserts.
        /// </summary>
        public string getSensorFuncIdentifier()
        {
            return "_" + Name;
        }

        public static String DefaultDisplayName
        {
            get
            {
                return Properties.Resources.DefaultSensorName;
            }
        }

        /// <summary>
        /// Returns the same 16x16 image in both slots.
        /// </summary>
        public static System.Drawing.Image[] ImageList
        {
            get
            {
                return new[]
                {
                    Properties.Resources.Sensor16x16Image,
                    Properties.Resources.Sensor16x16Image
                };
            }
        }

        /// <summary>
        /// Reports dead when the mesh check failed or the sensor is marked invalid.
        /// </summary>
        protected override bool IsAlive
        {
            get
            {
                return m_isAlive && !m_isInvalid;
            }
        }

        /// <summary>
        /// Write-only. It calls Commit directly instead of SafeCommit, so collision groups are not
        /// pruned on this path.
        /// </summary>
        public bool Invalid
        {
            set
            {
                m_isInvalid = value;
                Commit();
            }
        }

        /// <summary>
        /// Stored as a string, so the getter rebuilds the UpdateState from m_oldUpdateState on each
        /// read.
        /// </summary>
        public UpdateState OldUpdateState
        {
            get
            {
                return UpdateState.FromString(m_oldUpdateState);
            }
            set
            {
                m_oldUpdateState = value.ToString();
                SafeCommit();
            }
        }

        /// <summary>
        /// Prunes dead collision groups before every commit, so the stored list holds only existing
        /// groups. Almost all setters here go through this method.
        /// </summary>
        protected void SafeCommit()
        {
            RemoveDeadGroups();
            Commit();
        }

        /// <summary>
        /// Decodes the embedded OBJ resource as ASCII text and parses it with MeshReader at scale 5
        /// into one primitive.
        /// </summary>
        public static Primitive CreateSensorPrimitive()
        {
            var fileContents = System.Text.Encoding.ASCII.GetString(SelsaTo.Properties.Resources.sensor1);

            var scale = 5.0;
            var reader = new MeshReader();
            return reader.CreateGraphicsFromObj(fileContents, scale);
        }

        /// <summary>
        /// Nulls are removed one at a time first, because List.Remove drops only the first match.
        /// Clearing them before RemoveAll ensures that the p.IsDeleted predicate never dereferences
        /// null.
        /// </summary>
        private void RemoveDeadGroups()
        {
            while (m_collisionGroups.Contains(null))
            {
                m_collisionGroups.Remove(null);
            }
            m_collisionGroups.RemoveAll(p => p.IsDeleted);
        }

        /// <summary>
        /// A null or deleted group is skipped, but a commit still happens. No duplicate check is
        /// made, so adding the same group twice stores it twice.
        /// </summary>
        public void AddCollisionGroup(GroupWrapper cobj)
        {
            if (cobj != null && !cobj.IsDeleted)
                m_collisionGroups.Add(cobj.Subject);
            SafeCommit();
        }

        /// <summary>
        /// Converts the moniker to a custom object and returns its sensor wrapper, if it has one.
        /// </summary>
        public static SensorWrapper ConvertMoniker(string moniker, Document document)
        {
            return DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(ConversionUtils.ConvertMoniker<ICustomObject>(moniker, document));
        }

        /// <summary>
        /// Reads the current value for an attribute as a double. Only GENERAL_ENABLED is supported,
        /// converted from Enable through ConstraintWrapper.BoolAttribute. Any other attribute
        /// throws.
        /// </summary>
        private double GetValueFromAttribute(int attribute)
        {
            switch(attribute)
            {
                case SequenceAttributes.GENERAL_ENABLED:
                    return ConstraintWrapper.BoolAttribute.Convert(Enable);   
                default:
                    throw new Exception(); 
            }
        }

        /// <summary>
        /// Appends one operation to each of the four parallel lists and returns its index, which is
        /// the new last position. The stored value is the attribute's current state, so an
        /// attribute not handled by GetValueFromAttribute throws before any list grows.
        /// </summary>
        public int AddOperation(DynamicsObjects co, int attribute, double time)
        {
            using (var scopeunlocker = new ScopeDocumentUnlocker(Controller))
            {
                m_sequenceValues.Add(GetValueFromAttribute(attribute));
                m_sequenceAttributes.Add(attribute);
                m_sequenceTimes.Add(time);
                m_sequenceUseStates.Add(false);
                SafeCommit();
                // Controller may be null, in which case no end-time update happens. The new
                // operation's time is passed so the acceptable end time can take it into account.
                Controller?.AcceptableEndTimeCalculate(co, time);
                return m_sequenceAttributes.Count - 1;
            }
        }

        /// <summary>
        /// Removes one operation from all four lists by shifting later entries down one place and
        /// then trimming the last slot. With four operations, removing index 1 moves entries 2 and
        /// 3 to 1 and 2, leaving three. An out-of-range index throws on the first read, before
        /// anything changes.
        /// </summary>
        public void RemoveOperation(DynamicsObjects dos, int index)
        {
            using (var scopeunlocker = new ScopeDocumentUnlocker(Controller))
            {
                var operationTime = m_sequenceTimes[index];

                for (var i = index; i < m_sequenceAttributes.Count - 1; i++)
                {
                    m_sequenceAttributes[i] = m_sequenceAttributes[i + 1];
                    m_sequenceTimes[i] = m_sequenceTimes[i + 1];
                    m_sequenceValues[i] = m_sequenceValues[i + 1];
                    m_sequenceUseStates[i] = m_sequenceUseStates[i + 1];
                }
                m_sequenceAttributes.RemoveRange(m_sequenceAttributes.Count - 1, 1);
                m_sequenceTimes.RemoveRange(m_sequenceTimes.Count - 1, 1);
                m_sequenceValues.RemoveRange(m_sequenceValues.Count - 1, 1);
                m_sequenceUseStates.RemoveRange(m_sequenceUseStates.Count - 1, 1);
                // It commits without destroying the update state and without pruning groups, then
                // passes the removed operation's time so the end time can be recalculated.
                CommitWithoutDestroyingUpdateState();

                UpdateEndTime(dos, operationTime);

            }
        }

        /// <summary>
        /// Sorts the indexes ascending and subtracts the loop count, because each earlier removal
        /// shifts later positions down by one. For [3,1], it removes 1 and then 3-1=2. Duplicates
        /// are not collapsed, so [2,2] removes index 2 and then index 1.
        /// </summary>
        public void RemoveOperations(DynamicsObjects dos, List<int> indexes)
        {
            var sorted = indexes.OrderBy(i => i);
            for (var i = 0; i < sorted.Count(); i++)
            {
                RemoveOperation(dos, sorted.ElementAt(i) - i);
            }
        }

        /// <summary>
        /// Replaces all four lists with empty ones. Unlike the other sequence edits, it does not
        /// ask the Controller to recalculate the end time.
        /// </summary>
        public void ClearOperations()
        {
            using (var scopeunlocker = new ScopeDocumentUnlocker(Controller))
            {
                m_sequenceAttributes = new List<int>();
                m_sequenceTimes = new List<double>();
                m_sequenceValues = new List<double>();
                m_sequenceUseStates = new List<bool>();
                SafeCommit();
            }
        }

        /// <summary>
        /// Skipped when Controller is null.
        /// </summary>
        private void UpdateEndTime(DynamicsObjects dos, double time)
        {
            Controller?.AcceptableEndTimeCalculate(dos, time);
        }

        /// <summary>
        /// An index at or beyond the count is ignored without error. Both the old and new times go
        /// to the Controller so that it can account for the time that was removed and the time that
        /// was added.
        /// </summary>
        public void SetOperationTime(DynamicsObjects co, int index, double time)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (var scopeunlocker = new ScopeDocumentUnlocker(Controller))
                {
                    var oldTime = m_sequenceTimes[index];
                    m_sequenceTimes[index] = time;
                    SafeCommit();

                    Controller?.AcceptableEndTimeCalculate(co, oldTime, time);
                }
            }
        }

        /// <summary>
        /// Changes only the stored value. The operation's unchanged time is passed to
        /// UpdateEndTime.
        /// </summary>
        public void SetOperationValue(DynamicsObjects co, int index, double value)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (var scopeunlocker = new ScopeDocumentUnlocker(Controller))
                {
                    m_sequenceValues[index] = value;
                    SafeCommit();
                    UpdateEndTime(co, m_sequenceTimes[index]);
                }
            }
        }

        /// <summary>
        /// Changes only the use flag, guarded and recalculated the same way as SetOperationValue.
        /// </summary>
        public void SetOperationUseState(DynamicsObjects co, int index, bool state)
        {
            if (m_sequenceAttributes.Count > index)
            {
                using (var scopeunlocker = new ScopeDocumentUnlocker(Controller))
                {
                    m_sequenceUseStates[index] = state;
                    SafeCommit();
                    UpdateEndTime(co, m_sequenceTimes[index]);
                }
            }
        }

        /// <summary>
        /// Pure view state, committed without destroying the update state and without pruning
        /// groups.
        /// </summary>
        public bool SequenceExpanded
        {
            get
            {
                return m_isSequenceExpanded;
            }
            set
            {
                m_isSequenceExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        public bool SequenceGeneralExpanded
        {
            get
            {
                return m_isSequenceGeneralExpanded;
            }
            set
            {
                m_isSequenceGeneralExpanded = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Uses the owning document's units. The static overload currently ignores them.
        /// </summary>
        public string StringFromValue(double val, int attribute, bool useState)
        {
            return StringFromValue(val, attribute, useState,
                Subject.Document.Units);
        }

        /// <summary>
        /// Formats a stored value for display. Only GENERAL_ENABLED is handled, converted back to a
        /// bool and printed. Any other attribute throws "Unknown textbox type".
        /// </summary>
        public static string StringFromValue(double val, int attribute, bool useState, Units units)
        {
            switch (attribute)
            {
                case SequenceAttributes.GENERAL_ENABLED:
                    return ConstraintWrapper.BoolAttribute.Convert(val).ToString();       
            }

            throw new Exception("Unknown textbox type");
        }

        /// <summary>
        /// Version migration steps for stored sensors. Its Commit clears the invalid flag before
        /// committing, so a migrated sensor becomes live again.
        /// </summary>
        public class Updater : VersionUtils.Updater<SensorWrapper>
        {
            public override void Commit()
            {
                m_wrapper.m_isInvalid = false;
                m_wrapper.Commit();
            }

            /// <summary>
            /// Converts the obsolete body reference into a mesh moniker and drops the reference.
            /// From then on, DesignBodyMesh resolves only through the moniker.
            /// </summary>
            public override void UpdateFrom_1_2_7_to_1_2_8(Document document)
            {
                m_wrapper.m_designBodyMeshMoniker = m_wrapper.m_designBody.ToDesignBodyMesh().MonikerString;
                m_wrapper.m_designBody = null;
            }

            public override void UpdateFrom_20_to_21(Document document)
            {
                m_wrapper.m_isRecordingContactOnce = true;
            }
        }

        /// <summary>
        /// Read and written directly as m_usingControls with a SafeCommit.
        /// </summary>
        public bool SequenceEditorEnabled
        {
            get
            {
                return m_usingControls;
            }
            set
            {
                m_usingControls = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Builds a snapshot for each operation. Index is the current list position, so the indexes
        /// held by a caller go stale after RemoveOperation shifts the entries.
        /// </summary>
        public List<ConstraintWrapper.Operation> GetOperations()
        {
            var ops = new List<ConstraintWrapper.Operation>();
            for (var i = 0; i < m_sequenceAttributes.Count; i++)
            {
                ops.Add(new ConstraintWrapper.Operation
                {
                    Index = i,
                    Attribute = m_sequenceAttributes[i],
                    Time = m_sequenceTimes[i],
                    Value = m_sequenceValues[i],
                    UseState = m_sequenceUseStates[i]
                });
            }

            return ops;
        }

        public List<ConstraintWrapper.Operation> GetOperations(int attribute)
        {
            var ops = new List<ConstraintWrapper.Operation>();
            for (var i = 0; i < m_sequenceAttributes.Count; i++)
            {
                if (m_sequenceAttributes[i] == attribute)
                {
                    ops.Add(new ConstraintWrapper.Operation
                    {
                        Index = i,
                        Attribute = m_sequenceAttributes[i],
                        Time = m_sequenceTimes[i],
                        Value = m_sequenceValues[i],
                        UseState = m_sequenceUseStates[i]
                    });
                }
            }

            return ops;
        }

        /// <summary>
        /// Returns null for an index at or beyond the count rather than throwing.
        /// </summary>
        public ConstraintWrapper.Operation GetOperation(int index)
        {
            if (m_sequenceAttributes.Count > index)
            {
                return new ConstraintWrapper.Operation
                {
                    Index = index,
                    Attribute = m_sequenceAttributes[index],
                    Time = m_sequenceTimes[index],
                    Value = m_sequenceValues[index],
                    UseState = m_sequenceUseStates[index]
                };
            }
            return null;
        }

        public static class SequenceAttributes
        {
            public const int GENERAL_ENABLED = 1;
        }

        /// <summary>
        /// Reads and writes the subject's name directly. Changing it also changes the suffix from
        /// getSensorFuncIdentifier.
        /// </summary>
        public string Name
        {
            get
            {
                return Subject.Name;
            }
            set
            {
                Subject.Name = value;
                SafeCommit();
            }
        }

        public string OldName
        {
            get
            {
                return m_oldName;
            }
            set
            {
                m_oldName = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// GetHierarchicalEnable reads this flag first, and GetValueFromAttribute records it when a
        /// GENERAL_ENABLED operation is added.
        /// </summary>
        public bool Enable
        {
            get 
            {
                return m_isEnabled; 
            }
            set 
            {
                m_isEnabled = value;
                SafeCommit();
            }
        }

        public bool IsSink
        {
            get 
            {
                return m_isSink; 
            }
            set
            {
                m_isSink = value;
                SafeCommit();
            }
        }

        public bool IsBlocker
        {
            get
            {
                return m_isBlocker;
            }
            set
            {
                m_isBlocker = value;
                SafeCommit();
            }
        }

        public int SensorPriority 
        {
            get 
            {
                return m_priority;
            }
            set 
            {
                m_priority = value;
                SafeCommit();
            }
        }

        public bool IsRecordingData
        {
            get 
            {
                return m_isRecordingInfromation;
            }
            set 
            {
                m_isRecordingInfromation = value;
                SafeCommit();
            }
        }

        public bool IsRecordingContactOnce
        {
            get
            {
                return m_isRecordingContactOnce;
            }
            set
            {
                m_isRecordingContactOnce = value;
                SafeCommit();
            }
        }

        public bool IsColoringParticles
        {
            get
            {
                return m_isColorSpray;
            }
            set
            {
                m_isColorSpray = value;
                SafeCommit();
            }
        }

        public bool EnableFreezeParticles
        {
            get
            {
                return m_enableKinematicParticles;
            }
            set
            {
                m_enableKinematicParticles = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// The cast does not check the range, so the getter returns whatever integer is stored.
        /// </summary>
        public KinematicFreezeMode ParticleFreezeMode
        {
            get
            {
                return (KinematicFreezeMode)m_freezeMode;
            }
            set
            {
                m_freezeMode = (int)value;
                SafeCommit();
            }
        }

        public bool BlendColor
        {
            get
            {
                return m_modulateColor;
            }
            set
            {
                m_modulateColor = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// A null assignment is ignored. Otherwise the caller's array itself is kept, not a copy,
        /// so the caller and the sensor share it.
        /// </summary>
        public double[] ParticleColor
        {
            get
            {
                return m_Color;
            }
            set
            {
                if (value != null)
                {
                    m_Color = value;
                    SafeCommit();
                }
            }
        }

        public bool SetParticleVelocity
        {
            get
            {
                return m_setVelcoity;
            }
            set
            {
                m_setVelcoity = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Null is ignored, and the assigned array is kept by reference, the same way as
        /// ParticleColor.
        /// </summary>
        public double[] ParticleTranslationVelocity
        {
            get
            {
                return  m_translationVelocity;
            }
            set
            {
                if (value != null)
                {
                    m_translationVelocity = value;
                    SafeCommit();
                }
            }
        }

        public double[] ParticleAngularVelocity
        {
            get
            {
                return m_angularVelocity;
            }
            set
            {
                if (value != null)
                {
                    m_angularVelocity = value;
                    SafeCommit();
                }
            }
        }

        /// <summary>
        /// Resolves the mesh from its moniker on first use after load. If the moniker does not
        /// resolve, the cache stays null and the lookup is retried on the next read.
        /// </summary>
        public DesignBodyMesh DesignBodyMesh
        {
            get
            {
                if (m_designBodyMesh == null)
                {
                    m_designBodyMesh = DesignBodyMesh.ConvertMoniker(
                        m_designBodyMeshMoniker, Subject.Document);
                }
                return m_designBodyMesh;
            }
        }

        public bool IsMaterialSwitcher
        {
            get
            {
                return m_isMaterialSwitcher;
            }

            set
            {
                m_isMaterialSwitcher = value;
                SafeCommit();
            }
        }

        public bool EnableResetParticleContactEnergy
        {
            get
            {
                return m_enableResetParticleContactEnergy;
            }

            set
            {
                m_enableResetParticleContactEnergy = value;
                SafeCommit();
            }
        }

        public double ResetParticleContactEnergyValue
        {
            get
            {
                return m_resetParticleContactEnergyValue;
            }

            set
            {
                m_resetParticleContactEnergyValue = value;
                SafeCommit();
            }
        }

        public uint SensorSamplingStride
        {
            get
            {
                return m_samplingStride;
            }
            set
            {
                m_samplingStride = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// The material is looked up by name only when nothing is cached and the name is neither
        /// null nor the default name. A hit is cached and committed, and a miss returns null.
        /// Assigning null stores the default name, so later reads return null without a lookup.
        /// </summary>
        public DocumentMaterial SwitchMaterial
        {
            get
            {
                if (m_material == null && m_switchMaterialString != null && m_switchMaterialString != Resources.DefaultMaterialName)
                {
                    if (!Subject.Document.Materials.TryGetValue(m_switchMaterialString, out m_material))
                    {
                        m_material = null;
                    }
                    else
                    {
                        SafeCommit();
                    }
                }
                return m_material;
            }

            set
            {
                m_material = value;
                if (value == null)
                {
                    m_switchMaterialString = Resources.DefaultMaterialName;
                }
                else
                {
                    m_switchMaterialString = m_material.Name;
                }
                SafeCommit();
            }
        }

        /// <summary>
        /// Same resolve-by-name rules as SwitchMaterial, applied to the material used for particles
        /// loaded from a journal.
        /// </summary>
        public DocumentMaterial LoadParticleJournalMaterial
        {
            get
            {
                if (m_loadParticleMaterial == null && m_loadParticleMateiralString != null && m_loadParticleMateiralString != Resources.DefaultMaterialName)
                {
                    if (!Subject.Document.Materials.TryGetValue(m_loadParticleMateiralString, out m_loadParticleMaterial))
                    {
                        m_loadParticleMaterial = null;
                    }
                    else
                    {
                        SafeCommit();
                    }
                }
                return m_loadParticleMaterial;
            }

            set
            {
                m_loadParticleMaterial = value;
                if (value == null)
                {
                    m_loadParticleMateiralString = Resources.DefaultMaterialName;
                }
                else
                {
                    m_loadParticleMateiralString = m_loadParticleMaterial.Name;
                }
                SafeCommit();
            }
        }

        /// <summary>
        /// The getter hands out the live list. The setter replaces it, and then SafeCommit prunes
        /// nulls and deleted groups from the new list.
        /// </summary>
        public List<ICustomObject> ParticleCollisionGroups
        {
            get
            {
                return m_collisionGroups;
            }
            set
            {
                m_collisionGroups = value;
                SafeCommit();
            }
        }

        public bool UseLocalFrameForVelocity
        {
            get
            {
                return m_useLocalFrameForVelocity;
            }
            set
            {
                m_useLocalFrameForVelocity = value;
                SafeCommit();
            }
        }

        public bool EnableTeleportToSensor
        {
            get
            {
                return m_enableTeleportToSensor;
            }

            set
            {
                m_enableTeleportToSensor = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Zero and negative values are ignored. Setting -1, for example, leaves the previous
        /// dilation in place.
        /// </summary>
        public double TeleportTimeDilation
        {
            get
            {
                return m_teleportTimeDilation;
            }

            set
            {
                if(value > 0)
                {
                    m_teleportTimeDilation = value;
                    SafeCommit();
                }
            }
        }

        /// <summary>
        /// Resolves the target from its moniker when the cache is empty, and reports null while the
        /// target is invalid. Assigning null is ignored. A new target stores its moniker and
        /// commits through base.Commit, without pruning groups.
        /// </summary>
        public ICustomObject TeleportTargetSensor
        {
            get
            {
                if ((m_teleportTargetSensor == null) && (m_teleportTargetSensorMoniker != null))
                {
                    m_teleportTargetSensor = ConversionUtils.ConvertMoniker<ICustomObject>(m_teleportTargetSensorMoniker, Subject.Document);
                }

                if ((m_teleportTargetSensor != null) && m_teleportTargetSensor.IsValid())
                {
                    return m_teleportTargetSensor;
                }
                return null;
            }

            set
            {
                if (value != null)
                {
                    m_teleportTargetSensor = value;
                    m_teleportTargetSensorMoniker = value.Moniker.ToString();
                    base.Commit();
                }
            }
        }

        public bool BeginParticleStoreOnContact
        {
            get
            {
                return m_beginStoreAfterContact;
            }

            set
            {
                m_beginStoreAfterContact = value;
                SafeCommit();
            }
        }

        public bool EnableRecordParticleJournal
        {
            get
            {
                return m_enableStoreParticlesToJournalFile;
            }

            set
            {
                m_enableStoreParticlesToJournalFile = value;
                SafeCommit();
            }

        }

        public bool EnableParticleSnapShot
        {
            get
            {
                return m_enableParticleSnapShotJournalFile;
            }

            set
            {
                m_enableParticleSnapShotJournalFile = value;
                SafeCommit();
            }
        }

        public string ParticleSnapShotJournalFilePath
        {
            get
            {
                return m_snapShotjournalFilePath;
            }

            set
            {
                m_snapShotjournalFilePath = value;
                SafeCommit();
            }
        }

        public double ParticleSnapShotTime
        {
            get
            {
                return m_snapShotTime;
            }

            set
            {
                m_snapShotTime = value;
                SafeCommit();
            }
        }

        public bool EnableParticleSnapShotInterval
        {
            get
            {
                return m_enableParticleSnapShotInterval;
            }

            set
            {
                m_enableParticleSnapShotInterval = value;
                SafeCommit();
            }
        }

        public string RecordParticleJournalFilePath
        {
            get
            {
                return m_particleJournalFilePath;
            }

            set
            {
                m_particleJournalFilePath = value;
                SafeCommit();
            }

        }

        public string LoadParticleJournalFilePath
        {
            get
            {
                return m_journalLoadFilePath;
            }

            set
            {
                m_journalLoadFilePath = value;
                SafeCommit();
            }
        }

        public bool EnableLoadParticleJournal
        {
            get
            {
                return m_enableLoadParticlesFromJournalFile;
            }

            set
            {
                m_enableLoadParticlesFromJournalFile = value;
                SafeCommit();
            }
        }

        public double StartLoadingParticleFileAfter
        {
            get
            {
                return m_startLoadingParticleFileAfter;
            }

            set
            {
                m_startLoadingParticleFileAfter = value;
                SafeCommit();
            }
        }

        public bool EnableGranularGrowthModel
        {
            get
            {
                return m_useGranularGrowthModel;
            }

            set
            {
                m_useGranularGrowthModel = value;
                SafeCommit();
            }
        }

        public bool EnableGranularGrowthModelSizeColoring
        {
            get
            {
                return m_useGranularGrowthSizeColoring;
            }

            set
            {
                m_useGranularGrowthSizeColoring = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelSeedRadius
        {
            get
            {
                return m_granularGrowthSeedRadius;
            }

            set
            {
                m_granularGrowthSeedRadius = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Radius of a sphere with twice the seed volume: seed times the cube root of 2. With the
        /// default 0.001, the result is about 0.00126.
        /// </summary>
        public double GranularGrowthModelNucleiRadius
        {
            get
            {
                return m_granularGrowthSeedRadius * Math.Pow(2, 1.0 / 3.0);
            }
        }

        /// <summary>
        /// Radius of a sphere with three seed volumes: seed times the cube root of 3. With the
        /// default 0.001, the result is about 0.00144.
        /// </summary>
        public double GranularGrowthModelUnderSizeLowerRadius
        {
            get
            {
                return m_granularGrowthSeedRadius * Math.Pow(3, 1.0 / 3.0);
            }
        }

        /// <summary>
        /// Zero or negative radii are ignored and the previous value is kept. The on-size and
        /// over-size setters follow the same rule.
        /// </summary>
        public double GranularGrowthModelUnderSizeHigherRadius
        {
            get
            {
                return m_granularGrowthUnderSizeRadiusH;
            }

            set
            {
                if (value > 0)
                {
                    m_granularGrowthUnderSizeRadiusH = value;
                    SafeCommit();
                }
            }
        }

        public double GranularGrowthModelOnSizeRadius
        {
            get 
            {
                return m_granularGrowthOnSize; 
            }
            set 
            {
                if (value > 0)
                {
                    m_granularGrowthOnSize = value;
                    SafeCommit();
                }
            }
        }

        public double GranularGrowthModelOverSizeRadius
        {
            get
            {
                return m_granularGrowthOverSize; 
            }
            set 
            {
                if (value > 0)
                {
                    m_granularGrowthOverSize = value;
                    SafeCommit();
                }
            }
        }

        public double GranularGrowthModelkBreakage
        {
            get
            {
                return m_granularGrowthModelkBreakage;
            }

            set
            {
                m_granularGrowthModelkBreakage = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelGrowth
        {
            get
            {
                return m_granularGrowthModelGrowth;
            }

            set
            {
                m_granularGrowthModelGrowth = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelkCoalescence
        {
            get
            {
                return m_granularGrowthModelkCoalescence;
            }

            set
            {
                m_granularGrowthModelkCoalescence = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelkGrowthMin
        {
            get 
            {
                return m_granularGrowthModelkGrowthMin;
            }
            set 
            {
                m_granularGrowthModelkGrowthMin = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelkGrowthMax 
        {
            get
            {
                return m_granularGrowthModelkGrowthMax;
            }

            set
            {
                m_granularGrowthModelkGrowthMax = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelMoistureMin
        {
            get
            {
                return m_granularGrowthModelMoistureMin;
            }

            set
            {
                m_granularGrowthModelMoistureMin = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelMoistureMax
        {
            get
            {
                return m_granularGrowthModelMoistureMax;
            }

            set
            {
                m_granularGrowthModelMoistureMax = value;
                SafeCommit();
            }
        }

        public double GranularGrowthModelGrowthSpeed
        {
            get
            {
                return m_granularGrowthModelSpeed;
            }

            set
            {
                m_granularGrowthModelSpeed = value;
                SafeCommit();
            }
        }

        public uint GranularGrowthModelGrowthDeltaGrowth
        {
            get
            {
                return m_granularGrowthModelDeltaGrowth;
            }

            set
            {
                m_granularGrowthModelDeltaGrowth = value;
                SafeCommit();
            }
        }

        public uint GranularGrowthModelSeed
        {
            get
            {
                return m_granularGrowthModelSeed;
            }

            set
            {
                m_granularGrowthModelSeed = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Each HasDefault* flag is true when the current setting equals its DEFAULT_SENSOR_*
        /// constant.
        /// </summary>
        public bool HasDefaultEnableSink
        {
            get
            {
                return (IsSink == DEFAULT_SENSOR_ENABLE_SINK); 
            }
        }

        public bool HasDefaultEnableBlocker
        {
            get
            {
                return (IsBlocker == DEFAULT_SENSOR_ENABLE_BLOCKER);
            }
        }

        public bool HasDefaultEnableColorBlend
        {
            get
            {
                return (BlendColor == DEFAULT_SENSOR_ENABLE_COLOR_BLEND);
            }
        }

        public bool HasDefaultEnableColor
        {
            get
            {
                return (IsColoringParticles == DEFAULT_SENSOR_ENABLE_COLOR);
            }
        }

        public bool HasDefaultEnableSwitchMaterial
        {
            get
            {
                return (IsMaterialSwitcher == DEFAULT_SENSOR_ENABLE_MATERIAL_SWITCH);
            }
        }

        /// <summary>
        /// Compares all four components using the Accuracy.EqualLengths tolerance rather than exact
        /// equality. It reads indexes 0 to 3, so the color array must have at least four entries.
        /// </summary>
        public bool HasDefaultColor
        {
            get
            {
                return (Accuracy.EqualLengths(ParticleColor[0], DEFAULT_SENSOR_COLOR[0]) &&
                        Accuracy.EqualLengths(ParticleColor[1], DEFAULT_SENSOR_COLOR[1]) &&
                        Accuracy.EqualLengths(ParticleColor[2], DEFAULT_SENSOR_COLOR[2]) &&
                        Accuracy.EqualLengths(ParticleColor[3], DEFAULT_SENSOR_COLOR[3]));
                    
            }
        }

        public bool HasDefaultEnableSetVelocity
        {
            get
            {
                return (SetParticleVelocity == DEFAULT_SENSOR_ENABLE_SET_VELOCITY);
            }
        }

        public bool HasDefaultIsRecordingData
        {
            get
            {
                return (IsRecordingData == DEFAULT_SENSOR_RECORDING_DATA);
            }
        }

        /// <summary>
        /// Compares each of the three components with Accuracy.EqualLengths, so tiny differences
        /// still count as the default.
        /// </summary>
        public bool HasDefaultTranslationalVelocity
        {
            get
            {
                return 
                    (Accuracy.EqualLengths(ParticleTranslationVelocity[0], DEFAULT_SENSOR_TRANSLATIONAL_VELOCITY[0]) &&
                     Accuracy.EqualLengths(ParticleTranslationVelocity[1], DEFAULT_SENSOR_TRANSLATIONAL_VELOCITY[1]) &&
                     Accuracy.EqualLengths(ParticleTranslationVelocity[2], DEFAULT_SENSOR_TRANSLATIONAL_VELOCITY[2]));
            }
        }

        public bool HasDefaultAngularVelocity
        {
            get
            {
                return
                    (Accuracy.EqualLengths(ParticleAngularVelocity[0], DEFAULT_SENSOR_ANGULAR_VELOCITY[0]) &&
                     Accuracy.EqualLengths(ParticleAngularVelocity[1], DEFAULT_SENSOR_ANGULAR_VELOCITY[1]) &&
                     Accuracy.EqualLengths(ParticleAngularVelocity[2], DEFAULT_SENSOR_ANGULAR_VELOCITY[2]));
            }
        }

        public bool HasDefaultEnableFreezeParticles
        {
            get
            {
                return
                    (EnableFreezeParticles == DEFAULT_SENSOR_ENABLE_FREEZE);
            }
        }


        /// <summary>
        /// Stored as given and committed. Nothing in this class reads it.
        /// </summary>
        public bool EnableFMIDataFilters
        {
            get
            {
                return m_enableFMIDataFilters;
            }

            set
            {
                m_enableFMIDataFilters = value;
                SafeCommit();
            }
        }
    }
}
