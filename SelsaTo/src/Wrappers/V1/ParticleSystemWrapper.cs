/*
 * Stores the settings of one granular particle system for a simulation on a SpaceClaim custom
 * object: particle radius and density, material, collision groups and flags. It also caches
 * particle statistics read from an agx.ParticleSystem. Create is the entry point: the constructor
 * sets defaults and commits, then Initialize runs and a second commit follows. Nearly every
 * property setter writes its field and then commits, so each assignment is persisted on its own.
 * UpdateRendering runs while a simulation is active and turns the live granular bodies of every
 * particle system in the given DynamicsObjects into one display graphic; otherwise it clears the
 * rendering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Display;

using System.Windows.Forms;
using agx;
using agxData;
using System.Drawing;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Graphic = SpaceClaim.Api.V251.Display.Graphic;
using CustomObject = SpaceClaim.Api.V251.CustomObject;
using ICustomObject = SpaceClaim.Api.V251.ICustomObject;
using agxCollide;

using SelsaTo.Wrappers.V1;

namespace SelsaTo.Wrappers.V1
{
    public class ParticleSystemWrapper : DynamicsCustomWrapper<ParticleSystemWrapper>
    {
        /// <summary>
        /// A diameter, not a radius: the constructor and HasDefaultParticleRaidus halve it, so a
        /// new system starts with radius 0.008.
        /// </summary>
        [NonSerialized]
        public static readonly double DEFAULT_PARTICLE_DIAMETER = 0.016;
        [NonSerialized]
        public static readonly double DEFAULT_PARTICLE_BULK_DENSITY = 1000;

        /// <summary>
        /// Starts as the generated default name, separate from Subject.Name, which the Name
        /// property changes.
        /// </summary>
        private string m_oldName;
        private double m_particleRadius;
        private double m_particleDensity;
        /// <summary>
        /// Kept as a string and parsed back through UpdateState.FromString in OldUpdateState; it
        /// starts as UpdateState.Empty's text.
        /// </summary>
        private string m_oldUpdateState;
        private bool m_isAlive = true;
        private bool m_isEnabled = true;
        private bool m_particleTriangleRendering;

        /// <summary>
        /// Not serialized, so after loading it is null and Material resolves it again from
        /// m_materialString by name.
        /// </summary>
        [NonSerialized]
        private DocumentMaterial m_material;
        private string m_materialString;
        private uint m_numParticles;
        private double m_totalParticleMass;
        private double m_totalParticleVolume;
        private bool m_useGranularContactAnalyzer;
        /// <summary>
        /// Default energy threshold of 0.0001 until ContactEnergyThreshold is set.
        /// </summary>
        private double m_contactEnergyThreshold = 0.0001;
        private List<ICustomObject> m_CollisionGroups;


        /*
        * Note that any initialization should be done in the static method Create.
        * The Copy method may trigger the constructor when copy-pasting into the
        * design. Copy-pasting in the scene tree do not call this constructor.
        * */
        protected ParticleSystemWrapper(CustomObject co) : base(co)
        {
            m_CollisionGroups = new List<ICustomObject>();
        }

        /// <summary>
        /// Sets up a fresh wrapper under parent with default radius, density and name, and commits.
        /// Initialize is not called here, so callers go through Create.
        /// </summary>
        protected ParticleSystemWrapper(Part parent) : base(parent)
        {
            m_materialString = null;
            m_CollisionGroups = new List<ICustomObject>();
            m_particleRadius = DEFAULT_PARTICLE_DIAMETER / 2;
            m_particleDensity = DEFAULT_PARTICLE_BULK_DENSITY;

            m_isEnabled = true;
            m_oldName = GenerateName();
            Name = m_oldName;
            m_oldUpdateState = UpdateState.Empty.ToString();
            SafeCommit();

        }

        public static ParticleSystemWrapper Create(Part parent)
        {
            ParticleSystemWrapper pC = new ParticleSystemWrapper(parent);
            pC.Initialize();
            pC.SafeCommit();
            return pC;
        }

        /// <summary>
        /// Copies the count, total mass and total volume from the engine's particle system. Each
        /// property assignment commits, so one call commits three times. A null system leaves the
        /// previous values in place.
        /// </summary>
        public void PushTransform(agx.ParticleSystem pSystem, DynamicsObjects dos)
        {
            if (pSystem != null)
            {
                NumParticles = pSystem.getNumParticles();
                TotalParticleMass = pSystem.calculateTotalParticleMass();
                TotalParticleVolume = pSystem.calculateTotalParticleVolume();
            }
        }

        public static string GenerateName()
        {
            return Properties.Resources.DefaultParticleSystemName;
        }

        /// <summary>
        /// Returns without committing once the object is deleted, so setters on a deleted wrapper
        /// change only the in-memory field.
        /// </summary>
        protected void SafeCommit()
        {
            if (IsDeleted)
            {
                return;
            }
            Commit();
        }

        public override void UpdateWithCO(DynamicsObjects co)
        {
            UpdateRendering(co);
            SafeCommit();
        }

        /// <summary>
        /// Decodes the embedded OBJ resource as ASCII text and builds a primitive from it through
        /// MeshReader, passing 0.001 as the radius.
        /// </summary>
        public static Primitive CreateParticlePrimitive()
        {
            string obj = Encoding.ASCII.GetString(Properties.Resources.particleSmall);
            double objRadius = 0.001;
            MeshReader meshReader = new MeshReader();
            return meshReader.CreateGraphicsFromObj(obj, objRadius);
        }

        /// <summary>
        /// The rendering is cleared when saving, when there is no simulation or it is not running,
        /// or when the sim wrapper has granular rendering turned off. Otherwise it is rebuilt from
        /// the particles of all systems in cos, not only this one.
        /// </summary>
        public void UpdateRendering(DynamicsObjects cos, bool saving = false)
        {
            SimulationController sim = SimulationController.ActiveSimulationOrNull;
            if (saving || sim == null || !sim.IsSimulating || !cos.SimWrapper.RenderGranularObjects)
            {
                Rendering = null;
                return;
            }

            List<Graphic> particles = new List<Graphic>();

            foreach(var pWrapper in cos.ParticleSystems)
            {
                // Systems whose engine object is not a GranularBodySystem give null here and add
                // no graphics.
                agx.GranularBodySystem gBodyParticles = sim.SimulationData.GetParticleSystem(pWrapper) as agx.GranularBodySystem;
                if (gBodyParticles != null)
                {

                    agx.GranularBodyPtrArray bodies = gBodyParticles.getParticles();
                    for (int i = 0; i < bodies.size(); i++)
                    {
                        agx.GranularBodyPtr body = bodies.at((uint)i);

                        Vector bPos = SpaceClaim.Api.V251.Geometry.Vector.Create(body.getPosition().x, body.getPosition().y, body.getPosition().z);
                        Matrix bMatrix = ConversionUtils.ConvertQuatToMatrix(body.getRotation());

                        agx.Vec4f colors = body.getColor();
                        // Engine colours are floats in 0..1 scaled to 0..255, and the cast
                        // truncates. For example, 0.5 gives 127, and Math.Min below caps anything
                        // over 1 at 255.
                        int alpha = (int)(((float)255) * colors[3]);
                        int red = (int)(((float)255) * colors[0]);
                        int green = (int)(((float)255) * colors[1]);
                        int blue = (int)(((float)255) * colors[2]);
                        Color c = Color.FromArgb(Math.Min(alpha, 255), Math.Min(255, red), Math.Min(255, green), Math.Min(255, blue));
                        GraphicStyle gs = new GraphicStyle()
                        {
                            EnableCulling = true,
                            FillColor = c,
                            EnableDepthBuffer = true,
                            IsSelectable = false,
                        };
                        // The shared particle graphic is scaled by the body's diameter. For
                        // example, radius 0.008 gives a scale of 0.016.
                        var gBodyScale = Matrix.CreateScale(2 * body.getRadius());
                        // Each body gets its own style with its colour, and it wraps the shared
                        // particle graphic under translation, rotation and scale.
                        var markOut = Graphic.Create(gs, null, new Graphic[] { SelsaToPlugin.ParticleGraphic }, Matrix.CreateTranslation(bPos) * bMatrix * gBodyScale);
                        particles.Add(markOut);
                    }
                }
            }

            // Groups every particle graphic under one parent with no style of its own.
            var result = Graphic.Create(null, null, particles);


            Rendering = result;
        }

        public uint NumParticles
        {
            get { return m_numParticles; }
            set
            {
                m_numParticles = value;
                SafeCommit();
            }
        }
        public double TotalParticleMass
        {
            get { return m_totalParticleMass; }
            set
            {
                m_totalParticleMass = value;
                SafeCommit();
            }
        }
        public double TotalParticleVolume
        {
            get { return m_totalParticleVolume; }
            set
            {
                m_totalParticleVolume = value;
                SafeCommit();
            }
        }

        public static string DefaultDisplayName
        {
            get { return Properties.Resources.DefaultParticleSystemName; }
        }

        /// <summary>
        /// Returns two entries, both the same 16x16 icon.
        /// </summary>
        public static Image[] ImageList
        {
            get
            {
                Bitmap[] list = new Bitmap[]{
                    Properties.Resources.GranularBodySystem16x16_2,
                    Properties.Resources.GranularBodySystem16x16_2};

                return list;
            }
        }

        /// <summary>
        /// Reads and writes the custom object's own name rather than a field of this class.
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
        public double ParticleRadius
        {
            get { return m_particleRadius; }
            set
            {
                m_particleRadius = value;
                SafeCommit();
            }
        }
        public double ParticleDensity
        {
            get { return m_particleDensity; }
            set
            {
                m_particleDensity = value;
                SafeCommit();
            }
        }
        /// <summary>
        /// The name is looked up lazily in the document's materials. A successful lookup caches the
        /// object and commits. A failed lookup returns null and keeps the string, so the next get
        /// tries again. Setting null stores the default material's name, so later gets look that
        /// material up by name.
        /// </summary>
        public DocumentMaterial Material
        {
            get
            {
                if (m_material == null && m_materialString != null)
                {
                    if (!Subject.Document.Materials.TryGetValue(m_materialString, out m_material))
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
                    m_materialString = Properties.Resources.DefaultMaterialName;
                }
                else
                {
                    m_materialString = m_material.Name;
                }

                SafeCommit();
            }
        }

        public UpdateState OldUpdateState
        {
            get { return UpdateState.FromString(m_oldUpdateState); }
            set
            {
                m_oldUpdateState = value.ToString();
                SafeCommit();
            }
        }

        /// <summary>
        /// Returns the stored list itself. Adding to or removing from it goes around the setter and
        /// does not commit.
        /// </summary>
        public List<ICustomObject> CollisionGroups
        {
            get { return m_CollisionGroups; }
            set
            {
                m_CollisionGroups = value;
                SafeCommit();
            }
        }
        public bool Enable
        {
            get { return m_isEnabled; }
            set
            {
                m_isEnabled = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Returns m_isAlive, which starts true; nothing in this class assigns it again.
        /// </summary>
        protected override bool IsAlive
        {
            get { return m_isAlive; }
        }

        /// <summary>
        /// Compares against the default radius, half of DEFAULT_PARTICLE_DIAMETER, within
        /// SpaceClaim's length tolerance.
        /// </summary>
        public bool HasDefaultParticleRaidus
        {
            get { return Accuracy.EqualLengths(ParticleRadius, DEFAULT_PARTICLE_DIAMETER / 2); }
        }

        /// <summary>
        /// Uses the same length tolerance from Accuracy.EqualLengths, applied to the density value.
        /// </summary>
        public bool HasDefaultParticleDensity
        {
            get { return Accuracy.EqualLengths(ParticleDensity, DEFAULT_PARTICLE_BULK_DENSITY); }
        }
        /// <summary>
        /// This setter and the two below call Commit directly rather than SafeCommit, so they
        /// commit without checking IsDeleted.
        /// </summary>
        public bool UseGranularContactAnalyzer {
            get { return m_useGranularContactAnalyzer; }
            set { m_useGranularContactAnalyzer = value; Commit(); }
        }
        public double ContactEnergyThreshold
        {
            get { return m_contactEnergyThreshold; }
            set { m_contactEnergyThreshold = value; Commit(); }
        }

        public bool UseParticleTriangleRendering
        {
            get { return m_particleTriangleRendering; }
            set { m_particleTriangleRendering = value; Commit(); }
        }
    }
}
