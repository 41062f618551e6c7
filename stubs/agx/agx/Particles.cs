// Stands in for the physics engine's .NET bindings: particle systems, emitters and contact readers.
// Emitters emit at their rate into a random point of their geometry's bounds; particles move by their
// velocity under gravity. No collision detection, so the contact readers never see a contact.
namespace agx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ParticleSystem : Referenced
    {
        /// <summary>One particle.</summary>
        internal class Particle
        {
            public Vec3 Position = new Vec3(), Velocity = new Vec3();
            public double Radius, Mass;
            public Vec4f Color = new Vec4f(1, 1, 1, 1);
            public Quat Rotation = new Quat();
            public bool Frozen;
            public string MaterialName;
        }

        internal List<Particle> Particles = new List<Particle>();
        internal double Radius = 0.1, Mass = -1;
        internal Material Material;
        private Uuid m_uuid = Uuid.generate();

        public ParticleSystem() { }

        /// <summary>A wrapper of the system the pointer names.</summary>
        public ParticleSystem(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
        {
            ParticleSystem p = Target as ParticleSystem;
            if (p != null && !ReferenceEquals(p, this))
                Particles = p.Particles;
        }

        public uint getNumParticles() { return (uint)Particles.Count; }

        public double calculateTotalParticleMass() { return Particles.Sum(p => p.Mass); }

        public double calculateTotalParticleVolume() { return Particles.Sum(p => 4.0 / 3.0 * Math.PI * p.Radius * p.Radius * p.Radius); }

        public void setMaterial(Material material) { Material = material; }

        public void setParticleMass(double mass) { Mass = mass; }

        public void setParticleRadius(double radius) { Radius = radius; }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        internal Particle Create(Vec3 position, Vec3 velocity, double radius, Material material)
        {
            double density = (material ?? Material)?.getBulkMaterial().getDensity() ?? 1000;
            Particle p = new Particle
            {
                Position = new Vec3(position),
                Velocity = new Vec3(velocity),
                Radius = radius,
                Mass = Mass > 0 ? Mass : density * 4.0 / 3.0 * Math.PI * radius * radius * radius
            };
            Particles.Add(p);
            return p;
        }

        internal void Integrate(double dt, Vec3 gravity)
        {
            foreach (Particle p in Particles.Where(x => !x.Frozen))
            {
                p.Velocity = p.Velocity + gravity * dt;
                p.Position = p.Position + p.Velocity * dt;
            }
        }
    }

    public class GranularBodySystem : ParticleSystem
    {
        public GranularBodySystem() { }

        public GranularBodyPtrArray getParticles() { return new GranularBodyPtrArray(Particles.Select(p => new GranularBodyPtr(p))); }
    }

    public class GranularBodyPtr
    {
        private readonly ParticleSystem.Particle m_p;

        internal GranularBodyPtr(ParticleSystem.Particle p) { m_p = p; }

        public Vec3 getPosition() { return new Vec3(m_p.Position); }

        public Vec3 getVelocity() { return new Vec3(m_p.Velocity); }

        public double getRadius() { return m_p.Radius; }

        public Vec4f getColor() { return m_p.Color; }

        public Quat getRotation() { return new Quat(m_p.Rotation); }
    }

    public class GranularBodyPtrArray : ListVector<GranularBodyPtr>
    {
        internal GranularBodyPtrArray(IEnumerable<GranularBodyPtr> items) : base(items) { }
    }

    public class Emitter : Referenced
    {
        /// <summary>What the rate counts; this stand-in emits by mass.</summary>
        public enum Quantity
        {
            FLOW_RATE_MASS
        }

        public class DistributionModel
        {
            internal double Probability = 1;
        }

        public class DistributionTable
        {
            internal readonly Quantity Quantity;
            internal readonly List<DistributionModel> Models = new List<DistributionModel>();
            internal Random Random = new Random(0);

            public DistributionTable(Quantity quantity) { Quantity = quantity; }

            public void addModel(DistributionModel model) { Models.Add(model); }

            public void setSeed(uint seed) { Random = new Random((int)seed); }

            /// <summary>A model drawn by probability.</summary>
            internal DistributionModel Draw()
            {
                double total = Models.Sum(m => m.Probability), r = Random.NextDouble() * total;
                foreach (DistributionModel m in Models)
                {
                    r -= m.Probability;
                    if (r <= 0)
                        return m;
                }
                return Models.LastOrDefault();
            }
        }

        private string m_name = "";
        private Uuid m_uuid = Uuid.generate();
        private readonly List<string> m_groups = new List<string>();
        private bool m_overrideRender, m_renderEmitted = true, m_useFixedPosition, m_useFixedRotation;
        private Vec3 m_fixedPosition = new Vec3();
        private Quat m_fixedRotation = new Quat();
        internal bool Enabled = true;
        internal agxCollide.Geometry Geometry;
        internal Quantity QuantityKind = Quantity.FLOW_RATE_MASS;
        internal double Rate, MaximumQuantity = double.PositiveInfinity, Emitted;
        internal int NumEmitted;
        internal Vec3 Velocity = new Vec3();
        internal DistributionTable Table;

        public void setName(string name) { m_name = name; }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public void setEnable(bool enable) { Enabled = enable; }

        public bool getEnable() { return Enabled; }

        public void setGeometry(agxCollide.Geometry geometry) { Geometry = geometry; }

        public void setQuantity(Quantity quantity) { QuantityKind = quantity; }

        public void setRate(double rate) { Rate = rate; }

        public void setMaximumEmittedQuantity(double quantity) { MaximumQuantity = quantity; }

        public double getEmittedQuantity() { return Emitted; }

        public int getNumEmitted() { return NumEmitted; }

        public void setVelocity(Vec3 velocity) { Velocity = new Vec3(velocity); }

        public void addCollisionGroup(string group) { m_groups.Add(group); }

        public void setEnableOverrideRenderSettings(bool enable) { m_overrideRender = enable; }

        public void setEnableRenderEmittedObjects(bool enable) { m_renderEmitted = enable; }

        public void setUseFixedPosition(bool use) { m_useFixedPosition = use; }

        public void setFixedPositionOffset(Vec3 offset) { m_fixedPosition = new Vec3(offset); }

        public void setUseFixedRotation(bool use) { m_useFixedRotation = use; }

        public void setFixedRotationOffset(Quat rotation) { m_fixedRotation = new Quat(rotation); }

        /// <summary>A point of the emitter: the fixed position, or a random point of the geometry's bounds.</summary>
        internal Vec3 Point(Random random)
        {
            if (Geometry == null)
                return new Vec3(m_fixedPosition);
            Vec3 lo, hi;
            Geometry.LocalBounds(out lo, out hi);
            Vec3 local = m_useFixedPosition ? m_fixedPosition
                : new Vec3(lo.x + random.NextDouble() * (hi.x - lo.x), lo.y + random.NextDouble() * (hi.y - lo.y), lo.z + random.NextDouble() * (hi.z - lo.z));
            return Geometry.getFrame().transformPointToWorld(local);
        }

        /// <summary>Emits for one time step: rate times dt of the quantity, up to the maximum.</summary>
        internal void Step(double dt, agxSDK.Simulation simulation)
        {
            if (!Enabled || Table == null || Table.Models.Count == 0 || Rate <= 0)
                return;
            double budget = Math.Min(Rate * dt, MaximumQuantity - Emitted) + m_carry;
            m_carry = 0;
            while (budget > 0 && Emitted < MaximumQuantity)
            {
                double q = Emit(Table.Draw(), simulation);
                if (q <= 0 || q > budget)
                {
                    m_carry = budget;
                    break;
                }
                budget -= q;
                Emitted += q;
                NumEmitted++;
            }
        }

        private double m_carry;

        /// <summary>Emits one object of the model and returns its quantity (0 when nothing could be emitted).</summary>
        internal virtual double Emit(DistributionModel model, agxSDK.Simulation simulation) { return 0; }
    }

    public class ParticleEmitter : Emitter
    {
        public new class DistributionModel : Emitter.DistributionModel
        {
            internal readonly double Radius;
            internal readonly Material Material;

            public DistributionModel(double radius, Material material, double probability)
            {
                Radius = radius;
                Material = material;
                Probability = probability;
            }
        }

        private readonly ParticleSystem m_system;
        private Vec4 m_color = new Vec4(1, 1, 1, 1);
        private double m_life = double.PositiveInfinity, m_moisture;
        private bool m_enableMoisture;

        public ParticleEmitter(ParticleSystem system) { m_system = system; }

        public void setDistributionTable(DistributionTable table) { Table = table; }

        public void setColor(Vec4 color) { m_color = color; }

        /// <summary>
        /// The life is only stored, and particles here never expire. The engine removes an emitted
        /// particle once its life has run out.
        /// </summary>
        public void setLife(double life) { m_life = life; }

        public void setEnableMoisture(bool enable) { m_enableMoisture = enable; }

        public void setDefaultMoisture(double moisture) { m_moisture = moisture; }

        internal override double Emit(Emitter.DistributionModel model, agxSDK.Simulation simulation)
        {
            DistributionModel m = model as DistributionModel;
            if (m == null || m_system == null)
                return 0;
            if (simulation.AddListener != null && simulation.AddListener.Blocked(simulation))
                return 0;
            ParticleSystem.Particle p = m_system.Create(Point(Table.Random), Velocity, m.Radius, m.Material);
            p.Color = new Vec4f((float)m_color.x, (float)m_color.y, (float)m_color.z, (float)m_color.w);
            simulation.CreatedParticles++;
            return p.Mass;
        }
    }

    public class RigidBodyEmitter : Emitter
    {
        public new class DistributionModel : Emitter.DistributionModel
        {
            internal readonly RigidBody Template;
            internal readonly ObserverFrame Frame;

            public DistributionModel(RigidBody template, double probability, ObserverFrame frame)
            {
                Template = template;
                Probability = probability;
                Frame = frame;
            }
        }

        public RigidBodyEmitter() { }

        public void setDistributionTable(DistributionTable table) { Table = table; }

        /// <summary>Emits a copy of the template body: its geometries' shapes, mass and name.</summary>
        internal override double Emit(Emitter.DistributionModel model, agxSDK.Simulation simulation)
        {
            DistributionModel m = model as DistributionModel;
            if (m == null || m.Template == null)
                return 0;
            RigidBody body = new RigidBody(m.Template.getName());
            foreach (agxCollide.Geometry g in m.Template.getGeometries())
                body.add(g.Copy(), g.LocalTransform);
            body.getMassProperties().setMass(m.Template.getMassProperties().getMass());
            body.setTransform(AffineMatrix4x4.translate(Point(Table.Random)));
            body.setVelocity(Velocity);
            simulation.add(body);
            simulation.Emitted.Add(body);
            return body.getMassProperties().getMass();
        }
    }

    /// <summary>Reads contact forces between bodies and geometries. No collision detection, so no contacts.</summary>
    public class ContactForceReader : Referenced
    {
        public enum ContactType
        {
            NORMAL = 0,
            TANGENTIAL = 1
        }

        private readonly agxSDK.Simulation m_simulation;

        public ContactForceReader(agxSDK.Simulation simulation) { m_simulation = simulation; }
    }

    public class GranularContactForceReader : Referenced
    {
        private readonly agxSDK.Simulation m_simulation;

        public GranularContactForceReader(agxSDK.Simulation simulation) { m_simulation = simulation; }
    }

    /// <summary>Writes particle impacts. No collision detection, so there are none to write.</summary>
    public class GranularImpactDataWriter : Referenced
    {
        private readonly GranularBodySystem m_system;
        private readonly double m_threshold;

        public GranularImpactDataWriter(GranularBodySystem system, double threshold)
        {
            m_system = system;
            m_threshold = threshold;
        }
    }
}
