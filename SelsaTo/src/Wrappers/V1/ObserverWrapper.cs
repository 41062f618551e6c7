/*
 * Manages an observer, a coordinate frame that can be attached to a component, kept in a custom
 * object and drawn as coloured X, Y and Z axis meshes. Create turns an origin, tangent and normal
 * into a transform, and the private constructor then names, attaches, renders and commits the
 * observer. Two transforms are kept: m_transform is the committed initial placement, and
 * m_tempTransform is the placement shown while a simulation is past frame 0. WorldTransformation
 * chooses between them; SetWorldTransformation, Transform and NewInitialState move values between
 * them. UpdateWithCO latches the observer as dead once its attachment stops resolving to a valid
 * rigid body.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SelsaTo.Wrappers.V1
{
    public class ObserverWrapper : DynamicsCustomWrapper<ObserverWrapper>
    {
        public ObserverWrapper(CustomObject co) : base(co) {}

        /// <summary>
        /// Both transforms must be set before UpdateRendering, because rendering reads
        /// WorldTransformation. The name is checked against the dynamics objects already loaded
        /// from the document so it is not a duplicate.
        /// </summary>
        private ObserverWrapper(Part part, Matrix transform, Component attachment) : base(part)
        {
            m_transform = m_tempTransform = transform;
            Name        = GenerateName(StructureUtils.LoadDynamicsObjects(part.Document));
            m_oldName   = Name;
            m_enabled   = true;
            Attachment  = attachment;

            UpdateRendering();
            Commit();
        }

        /// <summary>
        /// Commits only when something is wrong. Because UpdateAlive ANDs into m_isAlive, a single
        /// invalid check keeps the observer dead even if the attachment later becomes valid.
        /// </summary>
        public override void UpdateWithCO(DynamicsObjects dos)
        {
            if (!IsAlive || !IsAttachmentValid(dos))
            {
                UpdateAlive(dos);
                Commit();
            }
        }

        /// <summary>
        /// Parses the ASCII OBJ resource once, scaled by c_observerMeshScale, into a static cache
        /// shared by every observer; later calls return the cached mesh.
        /// </summary>
        public static Primitive CreateXAxis()
        {
            if (m_x_axis_mesh == null)
                using (new TimedLog(null, LogLevel.Info, "CreateObserverXAxis"))
                {
                    string obj   = Encoding.ASCII.GetString(Properties.Resources.XObserverMesh);
                    double scale = c_observerMeshScale;
                    var    reader = new MeshReader();
                    m_x_axis_mesh = reader.CreateGraphicsFromObj(obj, scale);
                }

            return m_x_axis_mesh;
        }

        /// <summary>
        /// Same lazy, shared caching as CreateXAxis, for the Y mesh.
        /// </summary>
        public static Primitive CreateYAxis()
        {
            if (m_y_axis_mesh == null)
                using (new TimedLog(null, LogLevel.Info, "CreateObserverYAxis"))
                {
                    string obj   = Encoding.ASCII.GetString(Properties.Resources.YObserverMesh);
                    double scale = c_observerMeshScale;
                    var    reader = new MeshReader();
                    m_y_axis_mesh = reader.CreateGraphicsFromObj(obj, scale);
                }

            return m_y_axis_mesh;
        }

        /// <summary>
        /// Same lazy, shared caching as CreateXAxis, for the Z mesh.
        /// </summary>
        public static Primitive CreateZAxis()
        {
            if (m_z_axis_mesh == null)
                using (new TimedLog(null, LogLevel.Info, "CreateObserverZAxis"))
                {
                    string obj   = Encoding.ASCII.GetString(Properties.Resources.ZObserverMesh);
                    double scale = c_observerMeshScale;
                    var    reader = new MeshReader();
                    m_z_axis_mesh = reader.CreateGraphicsFromObj(obj, scale);
                }

            return m_z_axis_mesh;
        }

        /// <summary>
        /// The tangent becomes the frame's first axis and normal × tangent its second. Example:
        /// tangent = X and normal = Z give Z × X = Y, which is the identity orientation placed at
        /// the origin.
        /// </summary>
        public static ObserverWrapper Create(Part part, Point origin, Direction tangent, Direction normal,
                                             Component attachment)
        {
            Matrix transform = Matrix.CreateMapping(Frame.Create(origin,
                                                                  tangent,
                                                                  Vector.Cross(normal.UnitVector, tangent.UnitVector)
                                                                        .Direction));
            return new ObserverWrapper(part, transform, attachment);
        }

        /// <summary>
        /// Reacts only to the matrix editing control. SetElements applies the edited entries to the
        /// current transform, and the resulting change runs as a named task, with final set to
        /// true, so both stored transforms take the new matrix.
        /// </summary>
        public void WorldTransformChanged(object sender, EventArgs args)
        {
            if (sender is Gui.Matrix4x4EditingControl transformationControl)
            {
                DynamicsObjects dos           = StructureUtils.LoadDynamicsObjects(Subject.Document);
                Matrix          oldTransform  = WorldTransformation;
                Matrix          newTransform  = transformationControl.SetElements(oldTransform);
                Task            changeObserver = new Task(() =>
                {
                    SetWorldTransformation(newTransform, true);
                    UpdateRendering();
                });

                SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeObserverTransformationText, changeObserver, false);
            }
        }

        /// <summary>
        /// The counter is static, so it grows across every call in the process. If the candidate
        /// name already exists, the method recurses with the next number. For example, if name 3 is
        /// taken, name 4 is tried next.
        /// </summary>
        private static string GenerateName(DynamicsObjects dos)
        {
            string name = Properties.Resources.DefaultObserverName + m_numGenerated;
            m_numGenerated++;

            return dos.HasObserverName(name) ? GenerateName(dos) : name;
        }

        private void UpdateAlive(DynamicsObjects dos) { m_isAlive = m_isAlive && IsAttachmentValid(dos); }

        /// <summary>
        /// Alive needs three things: the base check, either no attachment or an undeleted one, and
        /// the latched flag.
        /// </summary>
        protected override bool IsAlive => base.IsAlive && (Attachment == null || !Attachment.IsDeleted) && m_isAlive;

        /// <summary>
        /// Resolves the attachment to its sub rigid body and then to the rigid body that owns it. A
        /// null collection yields null.
        /// </summary>
        public RigidBodyWrapper GetRigidBodyAttachment(DynamicsObjects dos)
        {
            if (dos == null) return null;
            SubRigidBodyWrapper subRBW = GetSubRigidBodyAttachment(dos);
            return subRBW == null ? null : dos.GetRigidBodyWrapperFromSubRigidBody(subRBW);
        }

        public SubRigidBodyWrapper GetSubRigidBodyAttachment(DynamicsObjects dos)
            => dos.GetSubRigidBodyFromComponent(Attachment);

        /// <summary>
        /// An observer with no sub-rigid-body attachment counts as enabled; otherwise the sub rigid
        /// body decides.
        /// </summary>
        public bool GetHierarchicalEnable(DynamicsObjects dos)
        {
            SubRigidBodyWrapper subRBW = GetSubRigidBodyAttachment(dos);
            return subRBW == null || subRBW.GetHierarchicalEnable(dos);
        }

        /// <summary>
        /// Ignored on a locked document. Otherwise the incoming matrix is pre-multiplied onto the
        /// committed transform and written to both fields, so the move becomes part of the initial
        /// placement.
        /// </summary>
        public override void Transform(Matrix trans, bool final)
        {
            if (!Subject.Document.IsLocked)
            {
                m_tempTransform = trans * m_transform;
                m_transform     = m_tempTransform;
                UpdateRendering();
                Commit();
            }
        }

        /// <summary>
        /// If the simulation has advanced past frame 0, the currently shown placement becomes the
        /// new initial one. After this both transforms are equal.
        /// </summary>
        public void NewInitialState()
        {
            if (Controller != null && Controller.CurrentFrame > 0)
                m_transform = m_tempTransform;

            m_tempTransform = m_transform;
            Commit();
        }

        /// <summary>
        /// Uses the committed transform. If it cannot be converted to a frame, a default Z frame is
        /// returned with no transformation flags and false; on success every flag is set.
        /// </summary>
        public override bool TryGetTransformFrame(out Frame frame, out Transformations transformations)
        {
            Frame? frameOrNull = ConversionUtils.ConvertToFrame(m_transform);
            if (frameOrNull == null)
            {
                frame           = Frame.Create(Point.Origin, Direction.DirZ);
                transformations = (Transformations) 0;
                return false;
            }

            frame           = frameOrNull.Value;
            transformations = (Transformations) ~0;
            return true;
        }

        /// <summary>
        /// Builds three groups, each shown in one selection state and each placed at
        /// WorldTransformation. Not selected draws thin, translucent red, green and blue axes.
        /// Selected draws width 3 darker axes with yellow lines plus the origin marker. Rolled over
        /// draws width 6 bright axes. The depth buffer is disabled for all three, so they draw over
        /// geometry.
        /// </summary>
        public void UpdateRendering()
        {
            if (!IsDeleted)
            {
                var      darkRedStyle    = new GraphicStyle {LineWidth = 1, EnableDepthBuffer = false, IsPixelSpace    = true, EnableCulling = true,  ShowWhen = ShowWhen.NotSelected};
                var      redStyle        = new GraphicStyle {LineWidth = 3, EnableDepthBuffer = false, IsPixelSpace    = true, EnableCulling = true,  ShowWhen = ShowWhen.Selected};
                var      brightRedStyle  = new GraphicStyle {LineWidth = 6, EnableDepthBuffer = false, IsPixelSpace    = true, EnableCulling = true,  ShowWhen = ShowWhen.RolledOver};
                Matrix   tempTransform   = WorldTransformation;
                Graphic  normalGraphicX  = Graphic.Create(new GraphicStyle {LineColor           = Color.Transparent, FillColor      = Color.FromArgb(200, Color.Red)}, null, new [] { SelsaToPlugin.XObserverGraphic });
                Graphic  normalGraphicY  = Graphic.Create(new GraphicStyle {LineColor           = Color.Transparent, FillColor      = Color.FromArgb(200, Color.Green)}, null, new [] { SelsaToPlugin.YObserverGraphic });
                Graphic  normalGraphicZ  = Graphic.Create(new GraphicStyle {LineColor           = Color.Transparent, FillColor      = Color.FromArgb(200, Color.Blue)}, null, new [] { SelsaToPlugin.ZObserverGraphic });
                Graphic  normalGraphic   = Graphic.Create(darkRedStyle,                          null, new [] { normalGraphicX, normalGraphicY, normalGraphicZ }, tempTransform );
                Graphic  selectedXGraphic = Graphic.Create(new GraphicStyle {LineColor          = Color.Yellow, FillColor           = Color.FromArgb(200, Color.DarkRed)}, null, new [] { SelsaToPlugin.XObserverGraphic });
                Graphic  selectedYGraphic = Graphic.Create(new GraphicStyle {LineColor          = Color.Yellow, FillColor           = Color.FromArgb(200, Color.DarkGreen)}, null, new [] { SelsaToPlugin.YObserverGraphic });
                Graphic  selectedZGraphic = Graphic.Create(new GraphicStyle {LineColor          = Color.Yellow, FillColor           = Color.FromArgb(200, Color.DarkBlue)}, null, new [] { SelsaToPlugin.ZObserverGraphic });
                Graphic  redGraphic      = Graphic.Create(new GraphicStyle {LineColor           = Color.Yellow, FillColor           = Color.FromArgb(200, Color.Olive)}, null, new [] { SelsaToPlugin.CenterOfMassOrigoGraphic });
                Graphic  selectedGraphic = Graphic.Create(redStyle,                              null, new [] { selectedXGraphic, selectedYGraphic, selectedZGraphic, redGraphic }, tempTransform );
                Graphic  brightXGraphic  = Graphic.Create(new GraphicStyle {LineColor           = Color.Yellow, FillColor           = Color.FromArgb(200, Color.FromArgb(255, 129, 117))}, null, new [] { SelsaToPlugin.XObserverGraphic });
                Graphic  brightYGraphic  = Graphic.Create(new GraphicStyle {LineColor           = Color.Yellow, FillColor           = Color.FromArgb(200, Color.FromArgb(141, 255, 121))}, null, new [] { SelsaToPlugin.YObserverGraphic });
                Graphic  brightZGraphic  = Graphic.Create(new GraphicStyle {LineColor           = Color.Yellow, FillColor           = Color.FromArgb(200, Color.FromArgb(147, 133, 255))}, null, new [] { SelsaToPlugin.ZObserverGraphic });
                Graphic  brightGraphic   = Graphic.Create(brightRedStyle,                        null, new [] { brightXGraphic, brightYGraphic, brightZGraphic }, tempTransform );
                Graphic  rendering       = Graphic.Create(null, null, new[] {normalGraphic, selectedGraphic, brightGraphic});

                Rendering = rendering;
            }
        }

        public override string PythonScriptDragDropString() => $"{PythonScriptDragDropPrefix}getObserver(\"{Name}\")";

        public static string DefaultDisplayName => Properties.Resources.DefaultObserverName;

        public static Image[] ImageList                  => new[] { Properties.Resources.ObserverFrameImage16x16 };
        /// <summary>
        /// The name lives on the subject. An empty string is ignored, and a set does not call
        /// Commit.
        /// </summary>
        public string         Name
        {
            get => Subject.Name;
            set
            {
                if (value != "")
                    using (new ScopeDocumentUnlocker(Controller))
                        Subject.Name = value;
            }
        }

        /// <summary>
        /// Persisted with a commit that does not reset update state.
        /// </summary>
        public string OldName
        {
            get => m_oldName;
            set
            {
                m_oldName = value;
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Only the moniker string is persisted; the component reference is NonSerialized and is
        /// resolved from the moniker on first read. An empty moniker means no attachment.
        /// </summary>
        public IComponent Attachment
        {
            get
            {
                if (m_attachment == null && m_attachmentMoniker != "")
                    m_attachment = ConversionUtils.ConvertMoniker<IComponent>(m_attachmentMoniker, Subject.Document, true);

                return m_attachment;
            }
            set
            {
                m_attachment        = value;
                m_attachmentMoniker = value == null ? "" : value.Moniker + "";
                Commit();
            }
        }

        /// <summary>
        /// Returns the committed transform unless a controller is simulating at frame 1 or later.
        /// Not simulating, or at frame 0, gives m_transform.
        /// </summary>
        public Matrix WorldTransformation =>
            Controller == null || !Controller.IsSimulating || Controller.CurrentFrame < 1 ? m_transform : m_tempTransform;

        /// <summary>
        /// With final false only the shown placement changes; with final true the initial placement
        /// changes as well.
        /// </summary>
        public void SetWorldTransformation(Matrix mat, bool final)
        {
            m_tempTransform = mat;

            if (final)
                m_transform = mat;

            Commit();
        }

        /// <summary>
        /// Commits only when the value actually changes.
        /// </summary>
        public bool Enabled
        {
            get => m_enabled;
            set
            {
                if (value != m_enabled)
                {
                    m_enabled = value;
                    Commit();
                }
            }
        }

        /// <summary>
        /// No attachment counts as valid. Otherwise the attachment must resolve to a valid rigid
        /// body that has at least one sub rigid body.
        /// </summary>
        private bool IsAttachmentValid(DynamicsObjects dos)
        {
            if (Attachment == null)
                return true;

            RigidBodyWrapper rigidBody = GetRigidBodyAttachment(dos);
            if (rigidBody == null)
                return false;

            return SpaceClaimUtils.IsValid(rigidBody) && rigidBody.SubRigidBodies(false).Count > 0;
        }

        private static int     m_numGenerated = 1;
        private        Matrix  m_transform;
        private        Matrix  m_tempTransform;
        private        string  m_attachmentMoniker;
        [NonSerialized]private       IComponent m_attachment;
        private        bool    m_enabled;
        private        bool    m_isAlive      = true;
        private static MeshPrimitive m_x_axis_mesh;
        private static MeshPrimitive m_y_axis_mesh;
        private static MeshPrimitive m_z_axis_mesh;
        /// <summary>
        /// Scale applied to all three axis meshes when they are parsed.
        /// </summary>
        private const  double    c_observerMeshScale = 0.15;
        private        string  m_oldName;
    };

    public static class SimulationWrapperExtensions
    {
        /// <summary>
        /// A missing simulation wrapper is treated as calculating damping automatically.
        /// </summary>
        public static bool CalculateDampingAutomaticallyNullSafe(this SimulationWrapper simulationWrapper)
            => simulationWrapper == null || simulationWrapper.CalculateDampingAutomatically;
    }
}
