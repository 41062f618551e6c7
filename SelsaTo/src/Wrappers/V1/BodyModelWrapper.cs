/*
 * Wraps one template reference and an integer probability weight that a body distribution reads to
 * divide mass between models. The private constructor sets the weight to 1, stores the template's
 * Subject, initializes and commits; Create then sets Name, whose setter commits again. SafeCommit
 * clears the template reference if it no longer passes IsValid before each commit, and
 * UpdateWithCO does the same pruning without committing. IsAlive combines the base check with the
 * local alive and invalid flags.
 */
#region

using System;
using SpaceClaim.Api.V251;
using Part = SpaceClaim.Api.V251.Part;

#endregion

namespace SelsaTo.Wrappers.V1
{
    public class BodyModelWrapper : DynamicsCustomWrapper<BodyModelWrapper>
    {
        #region Dirt Vars

        private        bool             m_isInvalid;
        private        ICustomObject    m_templateWrapper;
        /// <summary>
        /// A new model starts with weight 1, so models that are never reweighted get equal shares
        /// in a distribution.
        /// </summary>
        private        int              m_probabilityWeight = 1;
        private        bool             m_isAlive           = true;
        private        bool             m_isEnabled         = true;
        #endregion

        #region Construction

        public BodyModelWrapper (CustomObject cObj) : base (cObj)
        {
        }

        private BodyModelWrapper (Part part, TemplateWrapper wrapper)
            : base (part)
        {
            m_probabilityWeight = 1;

            // Stores the template's Subject rather than the wrapper, or null when no template was
            // given.
            m_templateWrapper = wrapper != null
                                    ? wrapper.Subject
                                    : null;
            Initialize();
            SafeCommit();
        }

        public static BodyModelWrapper Create (Part part, string name, TemplateWrapper temlpate)
        {
            var wrap = new BodyModelWrapper (part, temlpate) {Name = name};
            return wrap;
        }

        public override void UpdateWithCO (DynamicsObjects co)
        {
            try
            {
                RemoveInvalidObjects();
            } catch (Exception)
            {
            }
        }

        private void RemoveInvalidObjects()
        {
            
            // Once the reference fails IsValid it is dropped, and later reads of TemplateWrapper
            // return null.
            if (!m_templateWrapper.IsValid())
            {
                m_templateWrapper = null;
            }
            
        }

        private void SafeCommit()
        {
            RemoveInvalidObjects();
            Commit();
        }
        

        #endregion

        /// <summary>
        /// Returns 0 when the mass cache reports no rigid body and no user-defined mass is set. A
        /// zero makes the distribution give this model no bodies.
        /// </summary>
        public double GetModelMass()
        {
            RigidBodyWrapper rigidBody = TemplateWrapper.RigidBodyWrapper;

            bool hasRigidBody;
            MassPropertiesCache.TryHasRigidBody(rigidBody, out hasRigidBody, null);

            if (!hasRigidBody && !rigidBody.HasUserDefinedMass)
            {
                return 0;
            }

            return rigidBody.GetMassIgnoreWarnings ();
        }
        #region Propeties

        public TemplateWrapper TemplateWrapper
        {
            get
            {
                if (m_templateWrapper.IsValid())
                {
                    return TemplateWrapper.TryGetWrapper(m_templateWrapper, false);
                }
                return null;
            }
            set
            {
                // An invalid template is ignored without error, and the previous reference is
                // kept.
                if (value.IsValid())
                {
                    m_templateWrapper = value.Subject;
                    SafeCommit();
                }
            }
        }

        public int ProbabilityWeight
        {
            get { return m_probabilityWeight; }
            set
            {
                // Changing one weight changes every model's share in the owning distribution;
                // weights 1 and 1 give 0.5 each, and raising one to 3 gives 0.75 and 0.25.
                m_probabilityWeight = value;
                SafeCommit();
            }
        }

        public string Name
        {
            get { return Subject.Name; }
            set
            {
                Subject.Name = value;
                SafeCommit();
            }
        }

        public bool Invalid
        {
            get { return m_isInvalid; }
            // Setting this does not commit; it only makes IsAlive false.
            set { m_isInvalid = value; }
        }

        public bool ModelIsComplete
        {
            get
            {
                return HasValidTemplate;
            }
        }

        public bool HasValidTemplate
        {
            get
            {
                return TemplateWrapper.IsValid() && TemplateWrapper.ContentsAreValid;
            }
        }
        protected override bool IsAlive
        {
            get
            {
                return base.IsAlive && m_isAlive && !m_isInvalid;
            }
        }

        public bool Enable
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                // Set in memory only, with no commit.
                m_isEnabled = value;
            }
        }
        #endregion

    }
}
