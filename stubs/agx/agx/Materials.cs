// Stands in for the physics engine's .NET bindings: materials and contact materials, plain holders
// of the values they are given.
namespace agx
{
    public class BulkMaterial
    {
        /// <summary>
        /// These values are only stored, and nothing in this stub derives a contact from them; the
        /// engine builds an implicit contact material from the bulk and surface values of two
        /// materials that have no explicit contact material.
        /// </summary>
        private double m_density = 1000, m_youngsModulus = 1e8, m_viscosity = 0.5;

        public double getDensity() { return m_density; }

        public void setDensity(double density) { m_density = density; }

        public void setYoungsModulus(double modulus) { m_youngsModulus = modulus; }

        public void setViscosity(double viscosity) { m_viscosity = viscosity; }
    }

    public class SurfaceMaterial
    {
        private double m_roughness = 0.5;

        public void setRoughness(double roughness) { m_roughness = roughness; }
    }

    public class Material : Referenced
    {
        private readonly BulkMaterial m_bulk = new BulkMaterial();
        private readonly SurfaceMaterial m_surface = new SurfaceMaterial();
        private string m_name;
        private Uuid m_uuid = Uuid.generate();

        public Material(string name) { m_name = name; }

        public Material(string name, double youngsModulus, double density) : this(name)
        {
            m_bulk.setYoungsModulus(youngsModulus);
            m_bulk.setDensity(density);
        }

        public BulkMaterial getBulkMaterial() { return m_bulk; }

        public SurfaceMaterial getSurfaceMaterial() { return m_surface; }

        public string getName() { return m_name; }

        public void setName(string name) { m_name = name; }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }
    }

    public class FrictionModel : Referenced
    {
        public enum SolveType
        {
            NOT_DEFINED = 0,
            DIRECT = 1,
            ITERATIVE = 2,
            SPLIT = 4,
            DIRECT_AND_ITERATIVE = 8
        }

        private SolveType m_solveType = SolveType.SPLIT;

        public SolveType getSolveType() { return m_solveType; }

        public void setSolveType(SolveType solveType) { m_solveType = solveType; }
    }

    public class IterativeProjectedConeFriction : FrictionModel
    {
        public IterativeProjectedConeFriction() { }
    }

    public class ContactMaterial : Referenced
    {
        private readonly Material m_material1, m_material2;
        private Uuid m_uuid = Uuid.generate();
        private FrictionModel m_frictionModel;
        private double m_friction = 0.5, m_restitution = 0.5, m_youngsModulus = 1e8, m_damping = 0.1;
        private double m_adhesion, m_adhesiveOverlap, m_rolling, m_twisting;
        private double m_rollingCompliance, m_twistingCompliance, m_minRestLength, m_maxRestLength;
        private bool m_contactArea;

        public ContactMaterial(Material material1, Material material2)
        {
            m_material1 = material1;
            m_material2 = material2;
        }

        public Material getMaterial1() { return m_material1; }

        public Material getMaterial2() { return m_material2; }

        public Uuid getUuid() { return new Uuid(m_uuid); }

        public void setUuid(Uuid uuid) { m_uuid = new Uuid(uuid); }

        public FrictionModel getFrictionModel() { return m_frictionModel; }

        public void setFrictionModel(FrictionModel model) { m_frictionModel = model; }

        public double getFrictionCoefficient() { return m_friction; }

        public void setFrictionCoefficient(double friction) { m_friction = friction; }

        public double getRestitution() { return m_restitution; }

        public void setRestitution(double restitution) { m_restitution = restitution; }

        public double getYoungsModulus() { return m_youngsModulus; }

        public void setYoungsModulus(double modulus) { m_youngsModulus = modulus; }

        public double getDamping() { return m_damping; }

        public void setDamping(double damping) { m_damping = damping; }

        public double getAdhesion() { return m_adhesion; }

        public double getAdhesiveOverlap() { return m_adhesiveOverlap; }

        public void setAdhesion(double adhesion, double adhesiveOverlap)
        {
            m_adhesion = adhesion;
            m_adhesiveOverlap = adhesiveOverlap;
        }

        public double getRollingResistanceCoefficient() { return m_rolling; }

        public void setRollingResistanceCoefficient(double coefficient) { m_rolling = coefficient; }

        public double getTwistingResistanceCoefficient() { return m_twisting; }

        public void setTwistingResistanceCoefficient(double coefficient) { m_twisting = coefficient; }

        /// <summary>
        /// Like the compliances, rest lengths and contact area flag below, this is only stored. No
        /// contact solver runs in this stub, so these coefficients change nothing in a simulation,
        /// unlike in the engine.
        /// </summary>
        public void setRollingResistanceCompliance(double compliance) { m_rollingCompliance = compliance; }

        public void setTwistingResistanceCompliance(double compliance) { m_twistingCompliance = compliance; }

        public void setMinMaxElasticRestLength(double min, double max)
        {
            m_minRestLength = min;
            m_maxRestLength = max;
        }

        public void setUseContactAreaApproach(bool use) { m_contactArea = use; }
    }

    /// <summary>The contact materials of a simulation, one per pair of materials.</summary>
    public class MaterialManager
    {
        private readonly System.Collections.Generic.List<ContactMaterial> m_contactMaterials = new System.Collections.Generic.List<ContactMaterial>();

        public ContactMaterial getOrCreateContactMaterial(Material m1, Material m2)
        {
            foreach (ContactMaterial cm in m_contactMaterials)
                if ((cm.getMaterial1() == m1 && cm.getMaterial2() == m2) || (cm.getMaterial1() == m2 && cm.getMaterial2() == m1))
                    return cm;
            ContactMaterial c = new ContactMaterial(m1, m2);
            m_contactMaterials.Add(c);
            return c;
        }

        internal System.Collections.Generic.IEnumerable<ContactMaterial> All { get { return m_contactMaterials; } }
    }
}
