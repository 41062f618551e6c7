/*
 * Wraps a document custom object that represents an emitter placed on a design-body mesh. It
 * stores the emitter's flow settings, particle material, linked distributions, collision groups
 * and a timed sequence of operations. Every setter writes its field and then calls SafeCommit,
 * which drops links to deleted objects and dead collision groups before committing, so the stored
 * object follows the fields. UpdateWithCO refreshes liveness from the mesh and rebuilds the
 * viewport graphic, and PushTransform copies the emitted mass and body count back from a
 * simulation emitter. The nested Updater moves stored data between format versions, and the
 * sequencer methods keep four parallel lists in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Extensibility;
using Display = SpaceClaim.Api.V251.Display;


namespace SelsaTo.Wrappers.V1
{
/// <summary>
/// Serializable state sits in private fields. Derived objects such as the mesh and the material are
/// marked NonSerialized and are rebuilt lazily from the monikers and names that are stored.
/// </summary>
public class EmitterWrapper : DynamicsCustomWrapper<EmitterWrapper>
{
    /// <summary>
    /// Brings an emitter loaded from an older format up to date. Each UpdateFrom step patches
    /// fields on the wrapped emitter, and Commit then stores the result.
    /// </summary>
    public class Updater : VersionUtils.Updater<EmitterWrapper>
    {
        public override void Commit()
        {
            // Clearing the flag first lets IsAlive report true again once the migrated data is
            // committed, because IsAlive requires m_isInvalid to be false.
            this.m_wrapper.m_isInvalid = false;
            this.m_wrapper.Commit();
        }
        public override void UpdateFrom_1_2_7_to_1_2_8(Document document)
        {
            // Resolves the stored design body to its mesh and keeps only the moniker string, which
            // the DesignBodyMesh property later converts back on first read.
            this.m_wrapper.m_designBodyMeshMoniker = DesignBodyMeshExtensions.ToDesignBodyMesh(this.m_wrapper.m_DesignBody).MonikerString;
            // After this step the moniker is the emitter's only reference to its geometry.
            this.m_wrapper.m_DesignBody = null;
        }
        public override void UpdateFrom_13_to_14(Document document)
        {
            // Copies the material and radius from the linked particle system onto the emitter
            // itself. When no wrapper is found, the emitter keeps its own values.
            ParticleSystemWrapper particleSystemWrapper = DynamicsCustomWrapper<ParticleSystemWrapper>.TryGetWrapper(this.m_wrapper.ParticleSystem, false);
            if (particleSystemWrapper != null)
            {
                this.m_wrapper.ParticleMaterial = particleSystemWrapper.Material;
                this.m_wrapper.ParticleRadius = particleSystemWrapper.ParticleRadius;
            }
        }
        public override void UpdateFrom_22_to_23(Document document)
        {
            ParticleSystemWrapper particleSystemWrapper =  DynamicsCustomWrapper<ParticleSystemWrapper>.TryGetWrapper(this.m_wrapper.ParticleSystem, false);
            if (particleSystemWrapper != null)
            {
                // Every group of the particle system that has a GroupWrapper is offered to
                // AddCollisionGroup, which skips groups already present by subject or by name, so
                // repeats do not pile up.
                foreach (ICustomObject item in particleSystemWrapper.CollisionGroups)
                {
                    GroupWrapper groupWrapper =  DynamicsCustomWrapper<GroupWrapper>.TryGetWrapper(item, false);
                    if (groupWrapper != null)
                    {
                        this.m_wrapper.AddCollisionGroup (groupWrapper);
                    }
                }
            }
        }
        public override void UpdateFrom_25_to_26(Document document)
        {
            // Gives older emitters zeroed three-element pose arrays with both flags off, matching
            // what the creating constructor sets, so the pose getters never hand out null.
            this.m_wrapper.m_fixedPosition = new double[3];
            this.m_wrapper.m_useFixedPosition = false;
            this.m_wrapper.m_fixedRotation = new double[3];
            this.m_wrapper.m_useFixedRotation = false;
        }
    }
    
    /// <summary>
    /// Stored as an int in m_emitterType, so the numeric values are what the document holds and
    /// must keep their meaning.
    /// </summary>
    public enum EmitterMode {
        PARTICLE = 0,
        RIGID_BODIES = 1
    }
    

    #region "Attributes"
    /// <summary>
    /// Name captured at creation and kept apart from Subject.Name, which the Name property reads
    /// and writes.
    /// </summary>
    private String m_oldName;
    // Rate of new particles created per second
    private double m_emitterRate;
    /// <summary>
    /// Starts at DEFAULT_PARTICLE_LIFETIME when the creating constructor runs.
    /// </summary>
    private double m_ParticleLifetime;
    private bool m_isEnabled;
    /// <summary>
    /// UpdateState kept in string form; OldUpdateState parses it back with UpdateState.FromString.
    /// </summary>
    private string m_oldUpdateState;

    // Particle groups permissions
    private List<ICustomObject> m_collisionGroups;
    /// <summary>
    /// Linked particle system; SafeCommit resets it to null once the linked object is deleted.
    /// </summary>
    private ICustomObject m_particleSystem;
    /// <summary>
    /// Set through Invalid and cleared by Updater.Commit. While it is true, IsAlive is false and
    /// UpdateWithCO leaves the rendering untouched.
    /// </summary>
    private bool m_isInvalid;
    /// <summary>
    /// Recomputed by each UpdateWithCO from whether the mesh and its parent are valid.
    /// </summary>
    private bool m_isAlive = true;
    /// <summary>
    /// Backs SequenceEditorEnabled.
    /// </summary>
    private bool m_usingControls = false;
    //SequencerCode
    private double m_emittedMass = 0.0;
    /// <summary>
    /// Simulation results written by PushTransform through the committing setters.
    /// </summary>
    private int m_numEmittedBodies = 0;
    /// <summary>
    /// Positive infinity by default, so no cap applies until a value is set; MaximumMass refuses
    /// negative values.
    /// </summary>
    private double m_massMaximum = DEFAULT_EMITTER_MAX_MASS;
    /// <summary>
    /// Cloned because the getter hands out this array, and a write into it must not change the
    /// shared default that HasDefaultFlowVelocity compares against.
    /// </summary>
    private double[] m_emitterFlowVelocity = (double[])DEFAULT_EMITTER_FLOW_VELOCITY.Clone();
    private  double[] m_createdParticlesColor = (double[])DEFAULT_PARTICLE_COLOR.Clone();
    /// <summary>
    /// Half the default diameter, because the emitter stores a radius.
    /// </summary>
    private double m_particleRadius = ParticleSystemWrapper.DEFAULT_PARTICLE_DIAMETER / 2;
    private bool m_useRandomDistributionSeed = DEFAULT_USE_RANDOM_DISTRIBUTION_SEED;
    private uint m_distributionSeed = DEFAULT_DISTRIBUTION_SEED;
    /// <summary>
    /// Static counter shared by all emitters in the process; GenerateName appends it to the default
    /// name and then increments it.
    /// </summary>
    private static int m_numEmittersGenerated = 0;

    //I really don't want to ever use this variable but we are forced to since users could share this plugin. Be extremely carful when removing this stuff!
    [Obsolete ("Storing a Designbody in a custom object is obsolete! Use m_designBodyMeshMoniker instead!")]
    private IDesignBody m_DesignBody;

    /// <summary>
    /// Cached mesh. It is not serialized, so after loading it stays null until the DesignBodyMesh
    /// getter converts m_designBodyMeshMoniker.
    /// </summary>
    [NonSerialized]
    private DesignBodyMesh m_designBodyMesh;

    /// <summary>
    /// Persistent reference to the mesh, set at creation or by the 1.2.7 to 1.2.8 update.
    /// </summary>
    private string m_designBodyMeshMoniker;
    /// <summary>
    /// Cached material, looked up lazily through m_particleMaterialString, which is the value that
    /// persists.
    /// </summary>
    [NonSerialized]
    private DocumentMaterial m_particleMaterial;
    private string m_particleMaterialString;
    /// <summary>
    /// Holds the EmitterMode as an int; Mode casts in both directions.
    /// </summary>
    private int m_emitterType;
    /// <summary>
    /// Stored as raw custom objects; the properties wrap them on read, and SafeCommit nulls them
    /// once they are deleted.
    /// </summary>
    private ICustomObject m_particleDistribution;
    private ICustomObject m_bodyDistribution;

    // Default amount of liquid particles have
    private double m_defaultMoisture;
    /// <summary>
    /// Backs EnableParticleMoisture and starts off.
    /// </summary>
    private bool m_enableParticleMoisture = false;

    // Sequence editor values
    private bool m_isSequenceExpanded;
    /// <summary>
    /// Expansion flags for sequence editor sections; their setters commit through
    /// CommitWithoutDestroyingUpdateState.
    /// </summary>
    private bool m_isSequenceGeneralExpanded;
    private bool m_isSequenceRateExpanded;
    
    /// <summary>
    /// Selection-state colours, static and so shared by every emitter. UpdateRendering reads the
    /// Enabled set.
    /// </summary>
    [NonSerialized]
    private static System.Drawing.Color m_unSelectedColorEnabled = System.Drawing.Color.FromArgb(104, 104, 98);
    [NonSerialized]
    private static System.Drawing.Color m_preSelectedColorEnabled = System.Drawing.Color.FromArgb(176, 176, 170);
    [NonSerialized]
    private static System.Drawing.Color m_preSelectedHaloColorEnabled = System.Drawing.Color.FromArgb(105, 70, 139);
    [NonSerialized]
    private static System.Drawing.Color m_selectedColorEnabled = System.Drawing.Color.FromArgb(55, 55, 51);
    [NonSerialized]
    private static System.Drawing.Color m_selectedHaloColorEnabled = System.Drawing.Color.FromArgb(158, 117, 224);
    [NonSerialized]
    private static System.Drawing.Color m_unSelectedColorDisabled = System.Drawing.Color.LightGray;
    [NonSerialized]
    private static System.Drawing.Color m_preSelectedColorDisabled = System.Drawing.Color.LightGray;
    [NonSerialized]
    private static System.Drawing.Color m_preSelectedHaloColorDisabled = System.Drawing.Color.FromArgb(102, 102, 102);
    [NonSerialized]
    private static System.Drawing.Color m_selectedColorDisabled = System.Drawing.Color.FromArgb(102, 102, 102);
    [NonSerialized]
    private static System.Drawing.Color m_selectedHaloColorDisabled = System.Drawing.Color.LightGray;
    #endregion "Attributes"
    
    #region "Constructors"
    /// <summary>
    /// Wraps an existing custom object and sets no defaults except an empty collision group list.
    /// </summary>
    protected EmitterWrapper(CustomObject co) : base(co)
    {
        m_collisionGroups = new List<ICustomObject>();
    }

    /// <summary>
    /// Builds a new emitter on the given mesh with every setting at its default. The mesh must be
    /// non-null, because its moniker is read and KeepAlive is called on it right away.
    /// </summary>
    protected EmitterWrapper(Part parent, DesignBodyMesh body) : base(parent)
    {
        m_collisionGroups = new List<ICustomObject>();
        m_emitterFlowVelocity = (double[])DEFAULT_EMITTER_FLOW_VELOCITY.Clone();
        m_createdParticlesColor = (double[])DEFAULT_PARTICLE_COLOR.Clone();
        m_emitterRate = DEFAULT_FLOW_RATE;
        m_ParticleLifetime = DEFAULT_PARTICLE_LIFETIME;
        m_isEnabled = true;
        m_particleSystem = null;
        // GenerateName advances the shared counter, so each new emitter gets the next number.
        m_oldName = GenerateName();
        Name = m_oldName;
        m_oldUpdateState = (UpdateState.Empty).ToString();
        m_designBodyMesh = body;
        m_designBodyMeshMoniker = m_designBodyMesh.MonikerString;
        m_useRandomDistributionSeed = DEFAULT_USE_RANDOM_DISTRIBUTION_SEED;
        m_distributionSeed = DEFAULT_DISTRIBUTION_SEED;
        m_emitterType = (int) EmitterMode.PARTICLE;
        this.m_fixedPosition = new double[3];
        this.m_useFixedPosition = false;
        this.m_fixedRotation = new double[3];
        this.m_useFixedRotation = false;

        m_designBodyMesh.KeepAlive(true);
        SafeCommit();

        
    }

    #endregion
    
    #region "Static Methods"
    /// <summary>
    /// Constructs and initializes the emitter, then registers its subject with
    /// GranularObjectManager. The constructor has already committed once; this second commit stores
    /// whatever Initialize changed.
    /// </summary>
    public static EmitterWrapper Create(Part parent, DesignBodyMesh dbody)
    {
        EmitterWrapper example = new EmitterWrapper(parent, dbody);
        example.Initialize();
        example.SafeCommit();
        GranularObjectManager.Add(example.Subject);
        return example;
    }
    // Creates the emitter primitive from the mesh resource
    public static Display.Primitive CreateEmitterPrimitive()
    {
        // Reads the embedded emitter mesh resource as ASCII text and passes it to MeshReader with
        // a scale factor.
        string emitterData = System.Text.Encoding.ASCII.GetString(SelsaTo.Properties.Resources.emitter);
        double scalefactor = 0.2;
        MeshReader mr = new MeshReader();
        return mr.CreateGraphicsFromObj(emitterData, scalefactor);
    }
    #endregion

    /// <summary>
    /// Alive only when the last liveness check in UpdateWithCO passed and the emitter is not marked
    /// invalid.
    /// </summary>
    protected override bool IsAlive
    {
        get { return m_isAlive && !m_isInvalid; }
    }
    public bool Invalid
    {
        // Write-only; the flag is committed right away so it persists with the object.
        set
        {
            m_isInvalid = value;
            this.SafeCommit();
        }
    }

    /// <summary>
    /// Before committing, drops links to a deleted particle system or distribution and prunes dead
    /// collision groups. With onlyCommitIfChildrensAreRemoved set, it commits only when at least
    /// one group was removed. A deleted wrapper still has its links cleared but is not committed.
    /// </summary>
    protected void SafeCommit(bool onlyCommitIfChildrensAreRemoved = false)
    {
        if (m_particleSystem == null || m_particleSystem.IsDeleted)
        {
            m_particleSystem = null;
        }
        if (this.m_particleDistribution == null || this.m_particleDistribution.IsDeleted)
        {
            this.m_particleDistribution = null;
        }
        if (this.m_bodyDistribution == null || this.m_bodyDistribution.IsDeleted)
        {
            this.m_bodyDistribution = null;
        }

        // RemoveAll returns how many entries were removed, so any nonzero count means the stored
        // group list changed.
        bool anyChildrensAreRemoved = (this.RemoveDeadGroups () != 0);
        if (!IsDeleted)
        {
            if (anyChildrensAreRemoved || !onlyCommitIfChildrensAreRemoved)
            {
                this.Commit ();  
            }
        }
    }

    /// <summary>
    /// Drops groups that are invalid or whose master's GroupWrapper reports not alive; the IsValid
    /// check runs first, so Master is only read on valid objects. Returns how many were removed.
    /// </summary>
    private int RemoveDeadGroups()
    {
        return this.m_collisionGroups.RemoveAll((ICustomObject cObj) =>
        {
            return !cObj.IsValid() || !CustomWrapper<GroupWrapper>.GetWrapper(cObj.Master).PublicIsAlive;
        });
    }

    public override string PythonScriptDragDropString()
    {
        // Builds a script call that finds the emitter by its current name; for a name E1 it yields
        // the prefix followed by getEmitter("E1"), so a rename changes the string.
        return PythonScriptDragDropPrefix + "getEmitter(\"" + Name + "\")";
    }


    public override void UpdateWithCO(DynamicsObjects dos)
    {
        try
        {
            // Any exception while resolving or checking the mesh and its parent counts as not
            // alive.
            m_isAlive = DesignBodyMesh.IsValid() && DesignBodyMesh.Parent.IsValid();
        }
        catch (Exception)
        {
            m_isAlive = false;
        }

        // An invalid emitter keeps its previous rendering; SafeCommit still runs so dead links are
        // pruned.
        if (!m_isInvalid)
        {
            UpdateRendering(false);
        }
        SafeCommit();
    }

    /// <summary>
    /// Builds the viewport graphic from the shared emitter primitive placed at the centre of the
    /// mesh's bounding box. When the emitter is not alive, the mesh or its parent is invalid, or
    /// saving is true, the rendering is cleared instead.
    /// </summary>
    public void UpdateRendering(bool saving = false)
    {
        using (new ScopeLogger(Controller, LogLevel.Spam, "EmitterWrapper.UpdateRendering")) {
            // The non-short-circuit | evaluates the validity group even when saving is true;
            // inside that group, a false IsAlive skips the mesh checks.
            if ((!IsAlive || !DesignBodyMesh.IsValid() || !DesignBodyMesh.Parent.IsValid()) | saving)
            {
                if (!IsDeleted)
                {
                   Rendering = null;
                }
                return;
            }

            var unSelectedColor = m_preSelectedColorEnabled;
            var SelectedColor = m_selectedColorEnabled;

            var preSelectedColor = m_unSelectedColorEnabled;
            var preSelectedHaloColor = m_preSelectedHaloColorEnabled;
            var selectedHaloColor = m_selectedHaloColorEnabled;

            var listGraphics = new List<Graphic>();
            bool drawInFront = false;
            var pixel = false;


            // Initialize Range graphic with geometry, color, and transformations
            var bBox = DesignBodyMesh.GetBoundingBox(false);
            // Only the centre of the box is used, so the glyph keeps the primitive's size whatever
            // the mesh's extent.
            var pos = bBox.Center;
            var trans = Matrix.CreateTranslation(pos.Vector);

            GraphicStyle style = new GraphicStyle { EnableCulling = true, LineColor = System.Drawing.Color.Transparent, IsPixelSpace = pixel };
            // A quarter turn about the X axis through the origin, applied to the primitive before
            // any translation.
            Matrix transform = Matrix.CreateRotation(Line.Create(Point.Origin, Direction.DirX), Math.PI / 2);
            Display.Graphic rend = Display.Graphic.Create(new GraphicStyle {IsFlatOn = true }, null, new[] { SelsaToPlugin.EmitterGraphic }, transform);

            // The inner graphic carries the rotation and the outer one the translation, so the
            // glyph turns about its own origin before it moves to the mesh centre.
            Display.Graphic range = Display.Graphic.Create(style, null, new Display.Graphic[] { rend }, Matrix.CreateTranslation(trans.Translation));
            listGraphics.Add(range);

            // Initialize graphics for four different modes, and if the object is pre selected
            style = new GraphicStyle { ShowWhen = ShowWhen.OnlyUnselected, LineWidth = 3, LineColor = preSelectedColor, FillColor = preSelectedColor, EnableDepthBuffer = drawInFront };
            // Each styled copy wraps the same geometry list, and ShowWhen picks the copy drawn for
            // the current selection state. The filled copies turn the depth buffer off through
            // drawInFront.
            var normalUnselectedSketch = Display.Graphic.Create(style, null, listGraphics);

            style = new GraphicStyle { ShowWhen = ShowWhen.OnlySelected, LineWidth = 3, FillColor = SelectedColor, LineColor = SelectedColor, EnableDepthBuffer = drawInFront };
            var normalSelectedSketch = Display.Graphic.Create(style, null, listGraphics);

            style = new GraphicStyle { ShowWhen = ShowWhen.OnlyPreSelected, LineWidth = 3, EnableDepthBuffer = drawInFront, FillColor = SelectedColor, LineColor = SelectedColor };
            var preSelectedSketch = Display.Graphic.Create(style, null, listGraphics);

            style = new GraphicStyle { ShowWhen = ShowWhen.OnlyPreSelected, LineWidth = 3, EnableDepthBuffer = drawInFront, FillColor = unSelectedColor, LineColor = unSelectedColor };
            var preSelectedUnselectedSketch = Display.Graphic.Create(style, null, listGraphics);

            style = new GraphicStyle { ShowWhen = ShowWhen.OnlyPreSelected, LineColor = preSelectedHaloColor, LineWidth = 5 };
            // Halo outlines carry line colours only, with wider lines for preselection and wider
            // still for selection.
            var selectionSketch = Display.Graphic.Create(style, null, listGraphics);

            style = new GraphicStyle { ShowWhen = ShowWhen.OnlySelected, LineColor = selectedHaloColor, LineWidth = 7 };
            var unPreSelectionSketch = Display.Graphic.Create(style, null, listGraphics);

            style = new GraphicStyle();
            // Groups both halos so they sit as one child beside the filled copies.
            var selectionState = Display.Graphic.Create(style, null, new[] { selectionSketch, unPreSelectionSketch });

            // Combine graphics into single graphic for final rendering
            Display.Graphic full = Display.Graphic.Create(null, null, new[] { preSelectedSketch, normalUnselectedSketch, preSelectedUnselectedSketch, normalSelectedSketch, selectionState }, Matrix.Identity);
            // The combined graphic replaces any earlier rendering on the object.
            this.Rendering = full;
            

        }
    }

    /// <summary>
    /// Copies the simulation's emitted quantity and emitted count onto the wrapper. Each setter
    /// commits, so one call makes two commits. A null emitter leaves both values as they were.
    /// </summary>
    public void PushTransform(agx.Emitter agxEmitter, DynamicsObjects dos)
    {
        if(agxEmitter != null)
        {
            this.EmittedMass = agxEmitter.getEmittedQuantity();
            this.NumEmittedBodies = (int)agxEmitter.getNumEmitted();
        }
    }

    /// <summary>
    /// With the counter at 3, returns the default name followed by 3 and leaves the counter at 4.
    /// </summary>
    public static string GenerateName()
    {
        String ret = Properties.Resources.DefaultEmitterName + m_numEmittersGenerated;
        m_numEmittersGenerated++;
        return ret;
    }
    
    public static string DefaultDisplayName
    {
        get
        {
            return Properties.Resources.DefaultEmitterName;
        }
    }
   
    /// <summary>
    /// Builds a new array on each read, holding the same 16x16 image twice.
    /// </summary>
    public static System.Drawing.Image[] ImageList
    {
        get
        {
            System.Drawing.Image[] images = new System.Drawing.Bitmap[] { Properties.Resources.Emitter16x16Image, Properties.Resources.Emitter16x16Image };
            return images;
        }
    }
    /// <summary>
    /// Check if the emitter rate is default or not (Python)
    /// </summary>
    public bool HasDefaultFlowRate
    {
        get
        {
            // Compared with the EqualLengths tolerance instead of exact equality, so values within
            // that tolerance of the default count as default.
            return Accuracy.EqualLengths(this.EmitterRate, DEFAULT_FLOW_RATE);
        }
    }
    public bool HasDefaultMaxMass
    {
        get
        {
            return Accuracy.EqualLengths(this.MaximumMass, DEFAULT_EMITTER_MAX_MASS);
        }
    }
    public bool HasDefaultLifeTime
    {
        get
        {
            // The default lifetime is an int and is widened to double for the comparison.
            return Accuracy.EqualLengths(this.ParticleLifeTime, (double)DEFAULT_PARTICLE_LIFETIME);
        }
    }
    public bool HasDefaultFlowVelocity
    {
        get
        {
            // Compares each component of the first three, so the array must hold at least three
            // elements.
            return (Accuracy.EqualLengths(this.EmitterFlowVelocity[0], DEFAULT_EMITTER_FLOW_VELOCITY[0]) && Accuracy.EqualLengths(this.EmitterFlowVelocity[1], DEFAULT_EMITTER_FLOW_VELOCITY[1]) && Accuracy.EqualLengths(this.EmitterFlowVelocity[2], DEFAULT_EMITTER_FLOW_VELOCITY[2]));
        }
    }
    public bool HasDefaultColor
    {
        get
        {
            // Compares all four components of the colour against the default.
            return (Accuracy.EqualLengths(this.CreatedParticlesColor[0], EmitterWrapper.DEFAULT_PARTICLE_COLOR[0]) && Accuracy.EqualLengths(this.CreatedParticlesColor[1], EmitterWrapper.DEFAULT_PARTICLE_COLOR[1]) && Accuracy.EqualLengths(this.CreatedParticlesColor[2], EmitterWrapper.DEFAULT_PARTICLE_COLOR[2]) && Accuracy.EqualLengths(this.CreatedParticlesColor[3], EmitterWrapper.DEFAULT_PARTICLE_COLOR[3]));
        }
    }

    /// <summary>
    /// A disabled emitter returns false at once. Otherwise the mesh and its parent must be valid,
    /// and the geometry entry for the mesh in cos.DesignBodyMeshesToGeoms must also be
    /// hierarchically enabled, so a disabled owner disables the emitter.
    /// </summary>
    public bool GetHierarchicalEnable(DynamicsObjects cos)
    {
        if (!this.Enable)
        {
            return (this.Enable);
        }
        if (!(this.DesignBodyMesh.IsValid() && this.DesignBodyMesh.Parent.IsValid() && cos.DesignBodyMeshesToGeoms[new DesignBodyKey(this.DesignBodyMesh)].GetHierarchicalEnable(cos)))
        {
            return false;
        }
        return true;
    }

    #region "Sequencer"

    [NonSerialized]
    public static readonly double DEFAULT_FLOW_RATE = 2.8;
    [NonSerialized]
    public static readonly double[] DEFAULT_PARTICLE_COLOR = { 204, 204, 204, 255 };
    [NonSerialized]
    public static readonly double[] DEFAULT_EMITTER_FLOW_VELOCITY = { 0, 0, 0 };
    [NonSerialized]
    public static readonly double DEFAULT_EMITTER_MAX_MASS = double.PositiveInfinity;
    [NonSerialized]
    public static readonly int DEFAULT_PARTICLE_LIFETIME = 1;
    
    /// <summary>
    /// Codes stored in m_sequenceAttributes to tell which property an operation drives.
    /// </summary>
    public static class SequenceAttributes
    {
        public const int GENERAL_ENABLED = 1;
        public const int RATE_MASSFLOW = 2;
        public const int RATE_MAXMASS = 3;
    }

 
    /// <summary>
    /// Four parallel lists in which entry i of each describes operation i, so every insert, shift
    /// or removal must touch all four at the same index.
    /// </summary>
    private List<int> m_sequenceAttributes = new List<int>();
    private List<double> m_sequenceTimes = new List<double>();
    private List<double> m_sequenceValues = new List<double>();
    private List<bool> m_sequenceUseStates = new List<bool>();

    /// <summary>
    /// Only GENERAL_ENABLED and RATE_MASSFLOW map to a live value. RATE_MAXMASS and any other code
    /// throw, so AddOperation with such an attribute throws before any list grows.
    /// </summary>
    private double GetValueFromAttribute(int attribute)
    {
        if (attribute == SequenceAttributes.GENERAL_ENABLED) return ConstraintWrapper.BoolAttribute.Convert(this.Enable);
        if (attribute == SequenceAttributes.RATE_MASSFLOW) return this.EmitterRate;
        throw new Exception();
    }
    /// <summary>
    /// Records the attribute's current live value at the given time, appends to all four lists,
    /// commits and asks the controller to recompute the end time. Returns the new index; with two
    /// operations already stored it returns 2.
    /// </summary>
    public int AddOperation(DynamicsObjects dos, int attribute, double time)
    {
        using (new ScopeDocumentUnlocker (Controller))
        {
            m_sequenceValues.Add(GetValueFromAttribute(attribute));
            m_sequenceAttributes.Add(attribute);
            m_sequenceTimes.Add(time);
            // New operations start with UseState false.
            m_sequenceUseStates.Add(false);
            SafeCommit();

            if (Controller != null)
            {
                this.UpdateEndTime(dos, time);
            }

            return m_sequenceAttributes.Count - 1;
        }
    }
    public void RemoveOperation(DynamicsObjects dos, int index)
    {
        using (new ScopeDocumentUnlocker(Controller)) {
            // Reading the time first means an out-of-range index throws before any list changes.
            double timeOfRemovedOperation = this.m_sequenceTimes[index];

            // Shifts later entries down one place and then trims the last slot; removing index 1
            // from a, b, c leaves a, c.
            for (int i = index; i < m_sequenceAttributes.Count - 1; i++)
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
            // Persists the lists through CommitWithoutDestroyingUpdateState, unlike AddOperation
            // and the Set methods, which use SafeCommit.
            CommitWithoutDestroyingUpdateState();

            // A removed operation with a negative time triggers no end-time recalculation.
            if (timeOfRemovedOperation >= 0)
            {
                this.UpdateEndTime(dos, timeOfRemovedOperation);
            }
        }
    }

    public void RemoveOperations(DynamicsObjects dos, List<int> indexes)
    {
        // Indexes are sorted ascending and each is lowered by the number already removed, because
        // every removal moves later entries down one. For indexes 4 and 1, index 1 goes first,
        // then 4 minus 1, which is 3 and was originally at 4.
        var ordIndex = from i in indexes
                       orderby i
                       select i;
        // ordIndex is a deferred query, so Count and ElementAt re-run the sort on each pass.
        for (var i = 0; i < ordIndex.Count(); i++)
        {
            this.RemoveOperation(dos, ordIndex.ElementAt(i) - i);
        }
    }

    /// <summary>
    /// Swaps in new empty lists and commits; the controller is not asked to recompute the end time.
    /// </summary>
    public void ClearOperations()
    {
        using (new ScopeDocumentUnlocker(Controller)) {
            m_sequenceAttributes = new List<int>();
            m_sequenceTimes = new List<double>();
            m_sequenceValues = new List<double>();
            m_sequenceUseStates = new List<bool>();
            SafeCommit ();
        }
    }

    public void SetOperationTime(DynamicsObjects co, int index, double time)
    {
        // Indexes at or past the end are ignored without a change or a commit.
        if (m_sequenceAttributes.Count <= index)
            return;

        using (new ScopeDocumentUnlocker(Controller)) {
            double oldTime = m_sequenceTimes[index];

            m_sequenceTimes[index] = time;
            SafeCommit();

            // Passes both the old and the new time to the controller; nothing is recomputed when
            // no controller is set.
            this.Controller?.AcceptableEndTimeCalculate(co, oldTime, time);
        }
    }

    public void SetOperationValue(DynamicsObjects co, int index, double value)
    {
        if (m_sequenceAttributes.Count <= index)
            return;

        using (new ScopeDocumentUnlocker(Controller))
        {
            // Only the stored value changes; the end time is still recomputed from the operation's
            // time.
            m_sequenceValues[index] = value;
            SafeCommit();
            if (Controller != null)
            {
                this.UpdateEndTime(co, m_sequenceTimes[index]);
            }
        }
    }
    public void SetOperationUseState(DynamicsObjects co, int index, bool state)
    {
        if (m_sequenceAttributes.Count <= index)
            return;

        using (new ScopeDocumentUnlocker(Controller))
        {
            // Only the UseState flag changes; the end time is recomputed from the operation's time
            // as in SetOperationValue.
            m_sequenceUseStates[index] = state;
            SafeCommit();
            if (Controller != null)
            {
                this.UpdateEndTime(co, m_sequenceTimes[index]);
            }
        }
    }

    /// <summary>
    /// With a null controller this does nothing.
    /// </summary>
    private void UpdateEndTime( DynamicsObjects dos, double time)
    {
        this.Controller?.AcceptableEndTimeCalculate(dos, time);
    }

    /// <summary>
    /// These flags only store sequence editor layout and are persisted through
    /// CommitWithoutDestroyingUpdateState rather than SafeCommit.
    /// </summary>
    public bool SequenceExpanded
    {
        get { return m_isSequenceExpanded; }
        set
        {
            m_isSequenceExpanded = value;
            CommitWithoutDestroyingUpdateState();
        }
    }

    public bool SequenceGeneralExpanded
    {
        get { return m_isSequenceGeneralExpanded; }
        set
        {
            m_isSequenceGeneralExpanded = value;
            CommitWithoutDestroyingUpdateState();
        }
    }

    public bool SequenceRateExpanded
    {
        get { return m_isSequenceRateExpanded; }
        set
        {
            m_isSequenceRateExpanded = value;
            CommitWithoutDestroyingUpdateState();
        }
    }

    /// <summary>
    /// Supplies the units of the owning document to the static overload.
    /// </summary>
    public string StringFromValue(double val, int attribute, bool useState)
    {
        return StringFromValue ( val, attribute, useState, Subject.Document.Units);
    }

    /// <summary>
    /// GENERAL_ENABLED is shown as a boolean, and RATE_MASSFLOW is formatted through
    /// the ton-per-hour mass-flow unit. The units argument is not used here. Any other attribute,
    /// including RATE_MAXMASS, throws.
    /// </summary>
    public static string StringFromValue(double val, int attribute, bool useState, Units units)
    {
        if (attribute == SequenceAttributes.GENERAL_ENABLED)
            return ConstraintWrapper.BoolAttribute.Convert(val).ToString();
        if (attribute == SequenceAttributes.RATE_MASSFLOW)
            return new MassFlowTonHourMeasurementUnit().Format(val);
        throw new Exception("Unknown textbox type");
    }
    /// <summary>
    /// Snapshots each operation with its list index so that the index can be passed back to the Set
    /// and Remove methods. Indexes shift after a removal, so older snapshots go stale.
    /// </summary>
    public List<ConstraintWrapper.Operation> GetOperations()
    {
        List<ConstraintWrapper.Operation> ops = new List<ConstraintWrapper.Operation>();
        for (int i = 0; i < m_sequenceAttributes.Count; i++)
        {
            ConstraintWrapper.Operation op = new ConstraintWrapper.Operation();
            op.Index = i; op.Attribute = m_sequenceAttributes[i]; op.Time = m_sequenceTimes[i]; op.Value = m_sequenceValues[i]; op.UseState = m_sequenceUseStates[i];
            ops.Add(op);
        }
        return ops;
    }
    /// <summary>
    /// Filters by attribute but keeps the index each operation has in the full lists.
    /// </summary>
    public List<ConstraintWrapper.Operation> GetOperations(int attribute)
    {
        List<ConstraintWrapper.Operation> ops = new List<ConstraintWrapper.Operation>();
        for (int i = 0; i < m_sequenceAttributes.Count; i++)
        {
            if (m_sequenceAttributes[i] == attribute)
            {
                ConstraintWrapper.Operation op = new ConstraintWrapper.Operation();
                op.Index = i; op.Attribute = m_sequenceAttributes[i]; op.Time = m_sequenceTimes[i]; op.Value = m_sequenceValues[i]; op.UseState = m_sequenceUseStates[i];
                ops.Add(op);
            }
        }
        return ops;
    }
    /// <summary>
    /// Returns null for an index at or past the end.
    /// </summary>
    public ConstraintWrapper.Operation GetOperation(int index)
    {
        if (m_sequenceAttributes.Count > index)
        {
            ConstraintWrapper.Operation op = new ConstraintWrapper.Operation{Index = index, Attribute = m_sequenceAttributes[index], Time = m_sequenceTimes[index], Value = m_sequenceValues[index], UseState = m_sequenceUseStates[index]}; 
            return op;
        }
        return null;
    }
    /// <summary>
    /// Stores and commits the flag only; nothing else here reads it.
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
    #endregion "Sequencer"
    
    #region "Properties"
    /// <summary>
    /// The name lives on the custom object itself, not in a wrapper field, and changing it alters
    /// PythonScriptDragDropString.
    /// </summary>
    public string Name
    {
        get { return Subject.Name; }
        set
        {
            Subject.Name = value;
            SafeCommit();
        }
    }

    public string OldName
    {
        get { return m_oldName; }
        set
        {
            m_oldName = value;
            SafeCommit();
        }
    }
    
    /// <summary>
    /// On the first read after loading, resolves the moniker against the subject's document and
    /// caches the result. A null result is retried on the next read.
    /// </summary>
    public DesignBodyMesh DesignBodyMesh
    {
        get
        {
            if(m_designBodyMesh == null)
            {
                m_designBodyMesh = DesignBodyMesh.ConvertMoniker(this.m_designBodyMeshMoniker, base.Subject.Document);
            }
            return m_designBodyMesh;
        }
    }
    public double EmitterRate
    {
        get { return m_emitterRate; }
        set {
            m_emitterRate = value;
            SafeCommit(); }
    }

    /// <summary>
    /// Written by PushTransform after each simulation update.
    /// </summary>
    public double EmittedMass
    {
        get { return m_emittedMass; }
        set
        {
            m_emittedMass = value;
            SafeCommit();
        }
    }

    public int NumEmittedBodies
    {
        get { return m_numEmittedBodies; }
        set
        {
            m_numEmittedBodies = value;
            SafeCommit();
        }
    }

    public double ParticleLifeTime
    {
        get { return m_ParticleLifetime; }
        set
        {
            m_ParticleLifetime = value;
            SafeCommit();
        }
    }
    
    /// <summary>
    /// Keeps the array passed in as the new value; null leaves the current array in place.
    /// </summary>
    public double[] EmitterFlowVelocity
    {
        get { return m_emitterFlowVelocity; }
        set {
            if (value != null)
            {
                m_emitterFlowVelocity = value;
                SafeCommit();
            }
        }
    }
    /// <summary>
    /// Same rule as EmitterFlowVelocity: a non-null array replaces the current one and null is
    /// ignored.
    /// </summary>
    public double[] CreatedParticlesColor
    {
        get { return m_createdParticlesColor; }
        set
        {
            if (value != null)
            {
                m_createdParticlesColor = value;
                SafeCommit();
            }
        }
    }
    /// <summary>
    /// Converted through the UpdateState string form in both directions.
    /// </summary>
    public UpdateState OldUpdateState
    {
        get
        {
            return UpdateState.FromString(m_oldUpdateState);
        }
        set
        {
            m_oldUpdateState = (value.ToString());
            SafeCommit();
        }
    }
    
    public bool Enable
    {
        get
        {
           return this.m_isEnabled;
        }
        set
        {
            m_isEnabled = value;
            SafeCommit();
        }
    }
    /// <summary>
    /// True only when no particle distribution is linked and particle mode is selected.
    /// </summary>
    public bool IsSingleParticleMode
    {
        get
        {
            return this.ParticleDistribution == null && this.Mode == EmitterMode.PARTICLE;
        }
    }
    public ICustomObject ParticleSystem
    {
        get
        {
            return this.m_particleSystem;
        }
    }
    /// <summary>
    /// Stores the wrapper's subject, not the wrapper; null clears the link. The getter returns null
    /// when no wrapper exists for the stored object.
    /// </summary>
    public ParticleDistributionWrapper ParticleDistribution
    {
        get
        {
            return DynamicsCustomWrapper<ParticleDistributionWrapper>.TryGetWrapper(this.m_particleDistribution, false);
        }
        set
        {
            if (value != null)
            {
                this.m_particleDistribution = value.Subject;
                this.SafeCommit();
            }
            else
            {
                this.m_particleDistribution = null;
                this.SafeCommit();
            }
        }
    }
    /// <summary>
    /// Same storage rule as ParticleDistribution.
    /// </summary>
    public BodyDistributionWrapper BodyDistribution
    {
        get
        {
            return DynamicsCustomWrapper<BodyDistributionWrapper>.TryGetWrapper(this.m_bodyDistribution, false);
        }
        set
        {
            if (value != null)
            {
                this.m_bodyDistribution = value.Subject;
                this.SafeCommit();
            }
            else
            {
                this.m_bodyDistribution = null;
                this.SafeCommit();
            }
        }
    }
    /// <summary>
    /// Negative values are ignored; zero and infinity are accepted.
    /// </summary>
    public double MaximumMass
    {
        get { return m_massMaximum; }
        set
        {
            if (value >= 0)
            {
                m_massMaximum = value;
                SafeCommit();
            }
        }
    }
    /// <summary>
    /// Negative radii are ignored; zero is accepted.
    /// </summary>
    public double ParticleRadius
    {
        get { return m_particleRadius; }
        set
        {
            if (value >= 0)
            {
                m_particleRadius = value;
                SafeCommit();
            }
        }
    }
    /// <summary>
    /// Looks the material up by its stored name in the document's material table on first read. A
    /// found material is cached and committed; a missing one leaves the cache null, so the lookup
    /// runs again on every read.
    /// </summary>
    public DocumentMaterial ParticleMaterial
    {
        get {
            if(this.m_particleMaterial == null && this.m_particleMaterialString != null)
            {
                if(!base.Subject.Document.Materials.TryGetValue(this.m_particleMaterialString, out this.m_particleMaterial))
                {
                    this.m_particleMaterial = null;
                }
                else
                {
                    this.SafeCommit();
                }
            }
            return m_particleMaterial;
        }
        set
        {
            if (value != null)
            {
                m_particleMaterial = value;
                // Only the name persists, because the material object itself is not serialized.
                m_particleMaterialString = m_particleMaterial.Name;
                SafeCommit();
            }
            else
            {
                this.m_particleMaterial = null;
                this.m_particleMaterialString = null;
                SafeCommit();
            }
        }
    }

    public static readonly uint DEFAULT_DISTRIBUTION_SEED = 0;
    /// <summary>
    /// Any uint value is stored and committed.
    /// </summary>
    public uint DisitrubtionSeed
    {
        get { return m_distributionSeed; }
        set
        {
            if (value >= 0)
            {
                m_distributionSeed = value;
                SafeCommit();
            }
        }
    }

    public static readonly bool DEFAULT_USE_RANDOM_DISTRIBUTION_SEED = true;
    /// <summary>
    /// Casts the stored int back to the enum; an int outside its members is returned unchanged.
    /// </summary>
    public EmitterMode Mode
    {
        get { return (EmitterMode)this.m_emitterType; }
        set 
        {
            this.m_emitterType = (int)value;
            this.SafeCommit();
        }
    }
    /// <summary>
    /// The getter returns the live list, and the setter replaces it and commits.
    /// </summary>
    public List<ICustomObject> CollisionGroups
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
    /// <summary>
    /// Matches by subject first, then by any valid stored group whose wrapper has the same name, so
    /// two distinct groups with one name count as the same group.
    /// </summary>
    public bool HasCollisionGroup(GroupWrapper cObj)
    {
        if (!this.m_collisionGroups.Contains(cObj.Subject))
        {
            bool alreadyContainsCObjWithDuplicateName = this.m_collisionGroups.Exists((ICustomObject x) =>
            {
                return x.IsValid() && (DynamicsCustomWrapper<GroupWrapper>.TryGetWrapper(x, false)).Name == cObj.Name;
            });
            if (!alreadyContainsCObjWithDuplicateName)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Prunes dead groups first, so a dead entry with the same name cannot block the add. Returns
    /// false when a valid group is already present by subject or name.
    /// </summary>
    public bool AddCollisionGroup(GroupWrapper cobj)
    {
        RemoveDeadGroups();
        if (SpaceClaimUtils.IsValid(cobj))
        {
            if (!HasCollisionGroup(cobj))
              m_collisionGroups.Add(cobj.Subject);
            else
                return false;
        }
        this.SafeCommit();
        return true;
    }
    /// <summary>
    /// Removes by subject only after HasCollisionGroup reports a match by subject or name.
    /// </summary>
    public bool RemoveCollisionGroup(GroupWrapper cObj)
    {
        if (SpaceClaimUtils.IsValid(cObj) && HasCollisionGroup(cObj)) {
        {
            m_collisionGroups.Remove(cObj.Subject);
            SafeCommit();
            return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Empties the list in place and commits, so callers that hold the list from CollisionGroups
    /// see it empty.
    /// </summary>
    public void ClearAllCollisionGroups()
    {
        m_collisionGroups.Clear();
        this.SafeCommit();
    }
   
    /// <summary>
    /// True by default through DEFAULT_USE_RANDOM_DISTRIBUTION_SEED.
    /// </summary>
    public bool UseRandomDistributionSeed
    {
        get
        {
            return m_useRandomDistributionSeed;
        }
        set
        {
            m_useRandomDistributionSeed = value;
            SafeCommit();
        }
    }

    // Default liquid amount particles have
    public double DefaultMoisture
    {
        get { return m_defaultMoisture; }
        set
        {
            m_defaultMoisture = value;
            this.SafeCommit();
        }
    }

    /// <summary>
    /// Moisture flag; false by default and committed on every change.
    /// </summary>
    public bool EnableParticleMoisture
    {
        get { return m_enableParticleMoisture; }
        set
        {
            m_enableParticleMoisture = value;
            this.SafeCommit();
        }
    }

    /// <summary>
    /// Fixed-pose flags and three-element arrays; the creating constructor and the 25 to 26 update
    /// step both set them to zero and false.
    /// </summary>
    private bool m_useFixedPosition;
    public bool UseFixedPosition
    {
        get
        {
            return this.m_useFixedPosition;
        }
        set
        {
            this.m_useFixedPosition = value;
            this.SafeCommit();
        }
    }

    private double[] m_fixedPosition;
    /// <summary>
    /// A non-null array replaces the current one; null is ignored.
    /// </summary>
    public double[] EmitterFixedPosition
    {
        get { return m_fixedPosition; }
        set
        {
            if (value != null)
            {
                m_fixedPosition = value;
                SafeCommit();
            }
        }
    }

    private bool m_useFixedRotation;
    /// <summary>
    /// Stored and committed like UseFixedPosition.
    /// </summary>
    public bool UseFixedRotation
    {
        get
        {
            return this.m_useFixedRotation;
        }
        set
        {
            this.m_useFixedRotation = value;
            this.SafeCommit();
        }
    }

    private double[] m_fixedRotation;
    /// <summary>
    /// A non-null array replaces the current one; null is ignored.
    /// </summary>
    public double[] EmitterFixedRotation
    {
        get { return m_fixedRotation; }
        set
        {
            if (value != null)
            {
                m_fixedRotation = value;
                SafeCommit();
            }
        }
    }

    #endregion "Properties"
}
}
