using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using System;
using System.Collections.Generic;
using SpaceClaim.Api.V251.Geometry;

using ICustomObject = SpaceClaim.Api.V251.ICustomObject;
using agx;
using System.Windows.Forms;

namespace SelsaTo.Wrappers.V1 {
    /// <summary>
    /// Template should be used to describe an RigidBodyWrapper.
    /// It can also be used to generate RigidBodyWrappers in the viewport
    /// that is connected to the template.
    /// </summary>
    public class TemplateWrapper : DynamicsCustomWrapper<TemplateWrapper>
    {
        bool m_isInvalid;
        bool m_isDirty;
        ICustomObject m_bodyWrapper;
        bool m_isAlive = true;

        public TemplateWrapper(CustomObject cObj) : base(cObj)
        {
        }

        /// <summary>
        /// Commits on construction so the new template is persisted at once; m_bodyWrapper is still
        /// null at this point.
        /// </summary>
        TemplateWrapper(Part part) : base(part)
        {
            Initialize();
            SafeCommit();
        }

        public static TemplateWrapper Create(Part part)
        {
            var wrapper = new TemplateWrapper(part);

            //Everytime a TemplateWrapper is created
            //it has to update the renderwrapper.
            GranularObjectManager.Add(wrapper.Subject);

            return wrapper;
        }

        public bool AddBodyWrapperToTemplate(RigidBodyWrapper bodyWrapper)
        {
            // Setting the name also commits, so the body reference is persisted through the Name
            // setter.
            m_bodyWrapper = bodyWrapper?.Subject;
            Name = bodyWrapper?.Subject.Name;
            return true;
        }

        public override void UpdateWithCO(DynamicsObjects dos)
        {
            try
            {
                // The liveness check runs before rendering; any exception marks the template not
                // alive, which IsAlive reports.
                m_isAlive = RigidBodyWrapper.IsValid();
                if (!m_isInvalid)
                {
                    UpdateRendering(dos);
                }
            }
            catch (Exception)
            {
                m_isAlive = false;
            }
        }

        public bool Contains(RigidBodyWrapper body) { return RigidBodyWrapper == body; }

        public bool RemoveBody(RigidBodyWrapper body)
        {
            if (Contains(body))
            {
                RigidBodyWrapper = null;
                return true;
            }
            return false;
        }

        public Box GetBoundingBox() {
            return RigidBodyWrapper.GetBoundingBox();
        }

        public void UpdateRendering(DynamicsObjects dos, bool saving = false)
        {
            var controller = Controller;

            if (IsDeleted || !this.IsValid())
                return;

            //show nothing if the siulation is running
            if (controller == null || controller.IsRunning || saving)
            {
                Rendering = null;
                return;
            }

            //Draw the bounding box of the body
            if (RigidBodyWrapper.IsValid())
            {
                var boundingBoxGraphic = MeshUtils.GetBoundingBoxGraphic(GetBoundingBox());

                var gfx = Graphic.Create(new GraphicStyle() { ShowWhen = default(ShowWhen) }, null, new Graphic[] { boundingBoxGraphic });

                Rendering = gfx;
                return;
            }

            //Or if all else fails, just hide it.
            Rendering = null;
        }

        void SafeCommit()
        {
            // Drops a body reference that is no longer valid before committing, so a stale
            // reference is never persisted.
            if (!m_bodyWrapper.IsValid())
            {
                m_bodyWrapper = null;
            }
            Commit();
        }

        //------------------------------------------------------
        //
        //          PROPERTIES 
        //
        //------------------------------------------------------

        public double CalculateTemplateMass()
        {
            double mass = 0;
            if (ContentsAreValid)
            {
                return RigidBodyWrapper.GetMassIgnoreWarnings();
            }
                        
            return mass;
        }

        public double CalculateTemplateVolume()
        {
            double volume = 0;
            if (ContentsAreValid)
            {
                return 0;
            }

            return volume;
        }
        public string Name
        {
            get
            {
                // Falls back to the template's own name when no valid body is linked.
                return (m_bodyWrapper.IsValid()) ? m_bodyWrapper.Master.Name : Subject.Name;
            }
            set
            {
                Subject.Name = value;
                SafeCommit();
            }
        }

        public RigidBodyWrapper RigidBodyWrapper
        {
            get
            {
                // Yields whatever wrapper the stored object resolves to; callers here check
                // IsValid before use.
                return DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper(m_bodyWrapper);
            }
            set
            {
                if (value != null)
                {
                    m_bodyWrapper = value.Subject;
                    SafeCommit();
                }
                else
                {
                    m_bodyWrapper = null;
                    SafeCommit();
                }
            }
        }

        /// <summary>
        /// Returns all contained RigidBodyWrappers
        /// </summary>
        public List<RigidBodyWrapper> RigidBodyWrappers
        {
            get 
            {
                // Returns null, not an empty list, when there is no valid body.
                if(RigidBodyWrapper.IsValid())
                    return new List<RigidBodyWrapper>() { RigidBodyWrapper }; 
                return null;
            }
        }
        
        /// <summary>
        /// Returns wether the data for the wrapper is dirty.
        /// In that case, the data for the triangle modification
        /// should be updated.
        /// </summary>
        public bool IsDirty
        {
            get { return m_isDirty; }
            set { m_isDirty = value; SafeCommit(); }
        }
        /// <summary>
        /// Returns wether the data for the wrapper is invalid, if so
        /// don't use the contents within this
        /// </summary>
        public bool Invalid { get { return m_isInvalid; } set { m_isInvalid = value; SafeCommit(); } }

        /// <summary>
        /// Returns wether the conents of this wrapper is valid or not.
        /// </summary>
        public bool ContentsAreValid { get { return m_bodyWrapper.IsValid(); } }

        protected override bool IsAlive
        {
            get
            {
                // An invalid-flagged template counts as dead even when its body is alive.
                return m_isAlive && !m_isInvalid;
            }
        }

        public String GetObjectUUID
        {
            get
            {
                // The id is derived from the subject's moniker and root, so it is the same each
                // time for the same object.
                return Uuid.generateFromString(PhysicsUtils.GetUuidFromMonikerAndRoot(Subject)).ToString();
            }
        }

    }
}
