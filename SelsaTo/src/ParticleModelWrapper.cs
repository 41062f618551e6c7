using System;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;

namespace SelsaTo {

    /// <summary>
    /// Particle model definition for a blueprint.
    /// </summary>
    public class ParticleModelWrapper : DynamicsCustomWrapper<ParticleModelWrapper> {

        /// <summary>
        /// Default number when weighting bodies
        /// </summary>
        [NonSerialized]
        public const int DEFAULT_MODEL_WEIGHT = 10;

        double m_particleRadius;
        double m_weight;
        [NonSerialized]
        DocumentMaterial m_material;
        string m_materialString;

        protected ParticleModelWrapper(CustomObject co) : base(co) { }
        /// <summary>
        /// Creates a new Particlemodel with default values
        /// </summary>
        /// <param name="parent"></param>
        protected ParticleModelWrapper (Part parent) : base (parent) {
            // The default radius is half of the shared default diameter.
            m_particleRadius = ParticleSystemWrapper.DEFAULT_PARTICLE_DIAMETER / 2;
            Name = "defaultmodel";
            m_materialString = null;
            m_material = null;
            m_weight = DEFAULT_MODEL_WEIGHT;
        }

        public static ParticleModelWrapper Create (Part parent, string name, double particleRadius, double weight, DocumentMaterial material) {
            // The initializer runs its setters in the order written, and each setter commits
            // separately.
            return new ParticleModelWrapper(parent) { Name = name, Material = material, ParticleRadius = particleRadius, Weight = weight };
        }

        /// <summary>
        /// Commit changes to subject
        /// </summary>
        void SafeCommit () {
            Commit();
        }

        /// <summary>
        /// Gets or sets the material used when creating SYSTEM_PARTICLE_INJECTION
        /// </summary>
        public DocumentMaterial Material {
            get {
                // The material is resolved lazily from its stored name, because the
                // DocumentMaterial reference itself is not serialized. A name with no match
                // returns null and is retried on the next read.
                if ( m_material == null && m_materialString != null ) {
                    if ( Subject.Document.Materials.TryGetValue(m_materialString, out DocumentMaterial mat) ) {
                        m_material = mat;
                        // Resolving the name commits the cached reference as part of a read.
                        SafeCommit();
                    } else {
                        m_material = null;
                    }
                }
                return m_material;
            }
            set {

                m_material = value;

                if ( value == null ) {
                    // A null material stores the default material name, so a later read resolves
                    // that material instead of returning null.
                    m_materialString = Properties.Resources.DefaultMaterialName;
                } else {
                    m_materialString = m_material.Name;
                }

                SafeCommit();
            }
        }

        /// <summary>
        /// Gets or sets the name of the model
        /// </summary>
        public string Name {
            get { return Subject.Name; }
            set {
                Subject.Name = value;
                SafeCommit();
            }
        }


        /// <summary>
        /// Gets or sets the radius of the particle model
        /// </summary>
        public double ParticleRadius {
            get { return m_particleRadius; }
            set {
                m_particleRadius = value;
                SafeCommit();
            }
        }

        /// <summary>
        /// Gets or sets the number of bodies in the System_PARTICLE_INJECTION<br />
        /// If count: The number of bodies<br />
        /// If mass: The weight ratio of ParticleQuantityMass
        /// </summary>
        public double Weight {
            get { return m_weight; }
            set {
                // Negative weights are ignored, leaving the old value unchanged and skipping the
                // commit. A weight of zero is accepted and gives that model probability 0 in the
                // distribution.
                if ( value >= 0 ) {
                    m_weight = value;
                    SafeCommit();
                }
            }
        }

    }
}
