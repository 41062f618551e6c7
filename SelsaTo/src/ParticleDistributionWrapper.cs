using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;

namespace SelsaTo {



    /// <summary>
    /// Class for containing different models in a ParticleDistribution
    /// </summary>
    public class ParticleDistributionWrapper : DynamicsCustomWrapper<ParticleDistributionWrapper> {

        /// <summary>
        /// The different modes of probability:<br />
        /// Count:<br />
        /// The relative probability according to which each model should
        /// be randomly chosen in respect to the total sum of all model's number<br />
        /// Mass:<br />
        /// The resulting relative probability from the masses (volumes * density) from each sample JADE gives
        /// </summary>
        public enum ProbabilityQualtity {
            QUANTITY_MASS,
            QUANTITY_COUNT
        }

        List<ICustomObject> m_particleModels = new List<ICustomObject> ();
        /// <summary>
        /// The enum is stored as an int and cast back in TableProbabilityQualtity.
        /// </summary>
        int m_probabilityQuantity;


        protected ParticleDistributionWrapper (CustomObject co) : base (co) { }

        protected ParticleDistributionWrapper (Part parent) : base (parent) { }

        /// <summary>
        /// Create a new ParticleDistributionWrapper with default values
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public static ParticleDistributionWrapper Create (Part parent, string name, ProbabilityQualtity quantity) {
            // The property setters each commit as they run, and SafeCommit below commits once more
            // after both are set.
            var newDist = new ParticleDistributionWrapper(parent) {
                Name = name,
                TableProbabilityQualtity = quantity
            };
            newDist.SafeCommit();
            return newDist;
        }

        /// <summary>
        /// Commit changes to subject
        /// </summary>
        void SafeCommit () {
            // Deleted or null children are pruned before every commit, so the stored list never
            // carries dead references into the document.
            RemoveDeadChildren();
            Commit();
        }


        void RemoveDeadChildren () {
            m_particleModels.RemoveAll(x => { return x == null || x.IsDeleted; });
        }


        /// <summary>
        /// Adds a ParticleModelWrapper to the collection
        /// if it is not already part of it
        /// </summary>
        /// <param name="wrapper"></param>
        public void AddOrUpdateParticleModel (ParticleModelWrapper wrapper) {
            // Membership is checked by the underlying subject, so adding a second wrapper of the
            // same object does nothing and does not commit.
            if ( !m_particleModels.Contains(wrapper.Subject) ) {
                m_particleModels.Add(wrapper.Subject);
                SafeCommit();
            }
        }

        /// <summary>
        /// Removes a particlemodel from the collection
        /// </summary>
        /// <param name="wrapper"></param>
        public void RemoveParticleModel (ParticleModelWrapper wrapper) {
            // Removing a model that is not in the collection still prunes and commits.
            m_particleModels.Remove(wrapper.Subject);
            SafeCommit();
        }

        /// <summary>
        /// Removes all particle models from the collection<br />
        /// </summary>
        public void Clear () {
            m_particleModels.Clear();
            SafeCommit();
        }


        /// <summary>
        /// Gets the average number of bodies (randomly created using the probability function)
        /// needed to archieve a specified mass.
        /// 
        /// </summary>
        /// <returns></returns>
        public double GetAverageNumberOfBodiesFromMass (double kgMass) {
            if ( TableProbabilityQualtity == ProbabilityQualtity.QUANTITY_MASS ) {

                int numBodies = 0;
                var probabillityTable = ProbabillityTable;
                foreach ( var model in ParticleModels ) {
                    double modelDensity = MaterialManager.TryGetGranularDensity(new Material(model.Material));


                    double probabillityForModel = probabillityTable[model];

                    double particleVolume = GranularPropertyUtils.CalculateParticleVolume(model.ParticleRadius);

                    double weightedParticleMass = particleVolume * modelDensity;

                    // Each model gets ceil(share of the mass / mass of one particle), so every
                    // model with a non-zero share adds at least one body. For example, 1 kg at
                    // probability 0.25 with particles of 0.001 kg gives ceil(250) = 250 bodies.
                    int modelNum = ( int ) Math.Ceiling(kgMass * probabillityForModel / weightedParticleMass);
                    numBodies += modelNum;
                }

                return numBodies;
            } else {
                // Count mode gives no mass-based estimate, so the caller always gets 0.
                return 0;
            }


        }



        /// <summary>
        /// Name of the particle distribution
        /// </summary>
        public string Name {
            get { return Subject.Name; }
            set {
                Subject.Name = value;
                SafeCommit();
            }
        }


        /// <summary>
        /// Gets the probabillity table represented by a Dictionary
        /// The dictionary has ParticleModelWrappers as key and probablilities as values
        /// </summary>
        public IDictionary<ParticleModelWrapper, double> ProbabillityTable {
            get {
                var dict = new Dictionary<ParticleModelWrapper, double>();
                double weightSum = 0;
                List<ParticleModelWrapper> modelList = ParticleModels;
                // With no models the table stays empty rather than dividing by a zero sum.
                if ( modelList.Count > 0 ) {
                    // All weights are summed before any entry is divided, so each value is weight
                    // over the full total, and the values add up to 1 when the sum is positive.
                    modelList.ForEach(x => weightSum += x.Weight);
                    modelList.ForEach(x => dict.Add(x, x.Weight / weightSum));
                }
                return dict;
            }
        }


        public List<ParticleModelWrapper> ParticleModels {
            get {
                // Wrappers are looked up fresh from the stored objects on every read, so the list
                // reflects the stored children rather than cached wrappers.
                return m_particleModels.Select(x => ParticleModelWrapper.TryGetWrapper(x, false)).ToList();
            }
        }

        public ProbabilityQualtity TableProbabilityQualtity {
            get { return ( ProbabilityQualtity ) m_probabilityQuantity; }
            set {
                m_probabilityQuantity = ( int ) value;
                SafeCommit();
            }
        }
    }
}
