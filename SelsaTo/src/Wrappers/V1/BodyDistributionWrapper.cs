/*
 * Keeps a named set of body models with relative weights, stored through the base wrapper's
 * Commit, and turns a requested mass into an expected number of bodies. Creation gives the object
 * a name that no existing distribution in the document uses, commits it, switches the table to
 * mass mode and registers the subject with GranularObjectManager. Adding, removing, clearing,
 * renaming and changing the quantity mode each run SafeCommit, which drops null or deleted model
 * references before committing. ProbabillityTable turns each model's weight into its share of the
 * total weight, and GetAverageNumberOfBodiesFromMass splits the mass across the models by those
 * shares.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using Part = SpaceClaim.Api.V251.Part;

#endregion

namespace SelsaTo.Wrappers.V1
{
    public class BodyDistributionWrapper : DynamicsCustomWrapper<BodyDistributionWrapper>, IIdentifiableName
    {
        #region ProbabilityQualtity enum

        public enum ProbabilityQualtity
        {
            QUANTITY_MASS,
            QUANTITY_COUNT,
        }

        #endregion

        #region Construction/Creation

        protected BodyDistributionWrapper (CustomObject co)
            : base (co)
        {
        }

        protected BodyDistributionWrapper (Part parent)
            : base (parent)
        {
        }

        public static BodyDistributionWrapper Create (Part part)
        {
            // The document's dynamics objects are loaded here only so the generated name can be
            // checked against the distribution names already present.
            var dynamicsObjects = StructureUtils.LoadDynamicsObjects (part.Document);

            return Create (part, GenerateName (dynamicsObjects));
        }

        public static BodyDistributionWrapper Create (Part part, string name)
        {
            var bdw = new BodyDistributionWrapper (part);
            var dynamicsObjects = StructureUtils.LoadDynamicsObjects (part.Document);

            bdw.Name = name;

            bdw.SafeCommit();
            // Mass mode is set after the first commit, and its setter commits a second time.
            bdw.TableProbabilityQualtity = ProbabilityQualtity.QUANTITY_MASS;
            GranularObjectManager.Add (bdw.Subject);

            return bdw;
        }

        /// <summary>
        /// The counter is static, so it is shared by every document, and it advances even when a
        /// candidate name is rejected.
        /// </summary>
        private static int m_numGenerated = 1; //Each distribution needs a unique name!

        /// <summary>
        /// Tries "Body Distribution N" with the current counter and then recurses on a clash. For
        /// example, with the counter at 1 and names 1 and 2 taken, it tries 1 and then 2, returns 3
        /// and leaves the counter at 4.
        /// </summary>
        private static string GenerateName (DynamicsObjects dos)
        {
            string name = "Body Distribution " + m_numGenerated;

            m_numGenerated++;

            if (dos.HasDistributionName (name))
            {
                //try again
                return GenerateName (dos);
            }
            return name;
        }

        #endregion

        #region Private Vars

        private          List<ICustomObject> m_bodyModels      = new List<ICustomObject>();
        //Semantic Versioning Here, new properties MUST be null(nullable) or deal with default values
        private          int                 m_probabilityQuantity;

        #endregion

        #region Utility Methods

        private void SafeCommit()
        {
            RemoveDeadChildren();
            Commit();
        }

        private void RemoveDeadChildren()
        {
            m_bodyModels.RemoveAll (x => x == null || x.IsDeleted);
        }

        /// <summary>
        /// Prunes dead references without committing and swallows any exception the pruning throws.
        /// </summary>
        public override void UpdateWithCO (DynamicsObjects co)
        {
            try
            {
                RemoveDeadChildren();
            } catch (Exception)
            {
            }
        }

        #endregion

        public void AddBodyModel (BodyModelWrapper wrapper)
        {
            // Duplicates are detected by the wrapper's Subject, so adding the same model twice
            // commits only once.
            if (!m_bodyModels.Contains (wrapper.Subject))
            {
                m_bodyModels.Add (wrapper.Subject);
                SafeCommit();
            }
        }

        public void RemoveBodyModel (BodyModelWrapper wrapper)
        {
            m_bodyModels.Remove (wrapper.Subject);
            SafeCommit();
        }

        public bool AllModelsAreComplete()
        {
            // Returns true when the distribution has no models.
            return !BodyModels.Any (x => !x.ModelIsComplete);
        }

        public void Clear()
        {
            m_bodyModels.Clear();
            SafeCommit();
        }

        /// <summary>
        /// Only mass mode yields a count; count mode returns 0. Example: weights 1 and 3 give
        /// shares 0.25 and 0.75; with model masses of 2 kg and 5 kg and kgMass 10, the counts are
        /// ceil(1.25)=2 and ceil(1.5)=2, which gives 4.
        /// </summary>
        public double GetAverageNumberOfBodiesFromMass (double kgMass)
        {
            var manager = SimulationController.ActiveSimulationOrNull.MaterialManager;

            if(TableProbabilityQualtity == ProbabilityQualtity.QUANTITY_MASS)
            {
                int bodyCount = 0;
                var table = ProbabillityTable;
                foreach (var model in BodyModels)
                {
                    double weightFactor = table[model];
                    double modelMass = 0;
                    int modelCount = 0;
                    //Model can be invalid if refences are broken
                    if (model.TemplateWrapper.IsValid() && model.TemplateWrapper.ContentsAreValid)
                    {
                        modelMass = model.GetModelMass();
                        // A model whose mass is 0 contributes no bodies, which also keeps it out
                        // of the division.
                        modelCount = modelMass > 0 ? (int)Math.Ceiling(kgMass * weightFactor / modelMass) : 0;
                    }
                    
                    bodyCount += modelCount;
                }
                return bodyCount;
            }
            else
            {
                return 0;
            }
        }

        #region Properties

        public string Name
        {
            get { return Subject.Name; }
            set
            {
                Subject.Name = value;
                SafeCommit();
            }
        }

        public string IdentifierName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Built fresh on every read from the current weights; with no models it returns an empty
        /// dictionary.
        /// </summary>
        public IDictionary<BodyModelWrapper, double> ProbabillityTable
        {
            get
            {
                var dict = new Dictionary<BodyModelWrapper, double>();
                double weightSum = 0;
                var models = BodyModels;
                if(models.Count > 0)
                {
                    models.ForEach (x => weightSum += x.ProbabilityWeight);
                    models.ForEach (x => dict.Add (x, (x.ProbabilityWeight/weightSum)));
                }
                

                return dict;
            }
        }

        /// <summary>
        /// Wraps each stored subject on every call, so the returned list is new and changing it
        /// leaves the stored references unchanged.
        /// </summary>
        public List<BodyModelWrapper> BodyModels
        {
            get
            {
                return
                    m_bodyModels.Select (x => BodyModelWrapper.TryGetWrapper (x, false)).ToList();
            }
        }

        public ProbabilityQualtity TableProbabilityQualtity
        {
            get { return (ProbabilityQualtity) m_probabilityQuantity; }
            set
            {
                m_probabilityQuantity = (int) value;
                SafeCommit();
            }
        }
        #endregion
    }
}
