/*
 * Keeps a set of bump parameters (widths, heights, total height, density, resolution, seed)
 * attached to one mesh face and draws that face as a selectable line with a marker at its
 * midpoint. Create fills in the defaults, commits once and registers the wrapper's Subject with
 * GranularObjectManager. Later edits go through property setters, which write a field and then
 * commit. UpdateWithCO rechecks the face on each call and then rebuilds or clears the rendering.
 * The face is saved as a moniker string and looked up again when needed, and the nested Updater
 * turns an older stored face reference into that moniker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Display;
using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// Each property setter writes its field and then calls Commit. Setters for the bump
    /// parameters, name, old name and seed go through DoDirtyCommit, which also sets the dirty flag
    /// first. Enable, IsDirty, IsLocked, Invalid and OldUpdateState commit without touching that
    /// flag.
    /// </summary>
    public class SurfaceModifierWrapper : DynamicsCustomWrapper<SurfaceModifierWrapper>
    {
        #region Color
        /// <summary>
        /// Colors for the enabled state: a fill/line color for each selection state plus two halo
        /// colors. UpdateRendering picks this set or the disabled set below according to Enable.
        /// </summary>
        [NonSerialized]
        private static System.Drawing.Color m_unSelectedColorEnabled = System.Drawing.Color.FromArgb(200, 127, 87, 127);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedColorEnabled = System.Drawing.Color.FromArgb(200, 225, 218, 232);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedHaloColorEnabled = System.Drawing.Color.FromArgb(200, 105, 70, 139);
        [NonSerialized]
        private static System.Drawing.Color m_selectedColorEnabled = System.Drawing.Color.FromArgb(200, 77, 53, 104);
        [NonSerialized]
        private static System.Drawing.Color m_selectedHaloColorEnabled = System.Drawing.Color.FromArgb(200, 158, 117, 224);

        [NonSerialized]
        private static System.Drawing.Color m_unSelectedWorldColorEnabled = System.Drawing.Color.FromArgb(200, 127, 127, 87);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedWorldColorEnabled = System.Drawing.Color.FromArgb(200, 234, 234, 220);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedWorldHaloColorEnabled = System.Drawing.Color.FromArgb(200, 141, 141, 70);
        [NonSerialized]
        private static System.Drawing.Color m_selectedWorldColorEnabled = System.Drawing.Color.FromArgb(200, 104, 102, 53);
        [NonSerialized]
        private static System.Drawing.Color m_selectedWorldHaloColorEnabled = System.Drawing.Color.FromArgb(200, 226, 213, 117);

        /// <summary>
        /// Colors for the disabled state, used by UpdateRendering when Enable is false.
        /// </summary>
        [NonSerialized]
        private static System.Drawing.Color m_unSelectedColorDisabled = System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightGray);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedColorDisabled = System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightGray);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedHaloColorDisabled = System.Drawing.Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static System.Drawing.Color m_selectedColorDisabled = System.Drawing.Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static System.Drawing.Color m_selectedHaloColorDisabled = System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightGray);

        [NonSerialized]
        private static System.Drawing.Color m_unSelectedWorldColorDisabled = System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightGray);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedWorldColorDisabled = System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightGray);
        [NonSerialized]
        private static System.Drawing.Color m_preSelectedWorldHaloColorDisabled = System.Drawing.Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static System.Drawing.Color m_selectedWorldColorDisabled = System.Drawing.Color.FromArgb(200, 102, 102, 102);
        [NonSerialized]
        private static System.Drawing.Color m_selectedWorldHaloColorDisabled = System.Drawing.Color.FromArgb(100, System.Drawing.Color.LightGray);
        #endregion

        /// <summary>
        /// Counter shared by all instances and not serialized, so it starts at zero again each time
        /// the class is loaded. Only GenerateName reads or advances it.
        /// </summary>
        [NonSerialized]
        private static int m_numGenerated = 0;
        
        /// <summary>
        /// Segment endpoints read from the face by GenerateLinePoints. They are only overwritten
        /// when the face lookup reports a boundary.
        /// </summary>
        Point m_start;
        Point m_end;

        // Tmp variables for span modification
        Point m_tempStart;
        /// <summary>
        /// Separate copies of m_start and m_end made with Point.Create. These copies are what
        /// UpdateRendering actually draws.
        /// </summary>
        Point m_tempEnd;

        /// <summary>
        /// Recomputed in UpdateWithCO from the face's validity and combined with m_isInvalid in
        /// IsAlive.
        /// </summary>
        bool m_isAlive = true;
        /// <summary>
        /// Set through the Invalid setter and cleared by Updater.Commit. While it is true,
        /// UpdateWithCO leaves the current rendering as it is.
        /// </summary>
        bool m_isInvalid = false;

        /// <summary>
        /// m_oldUpdateState holds an UpdateState as its string form; OldUpdateState converts it
        /// both ways.
        /// </summary>
        string m_oldName;
        string m_oldUpdateState;

        // Enabled/Disabled flag
        bool m_isEnabled;

        // Default values
        [NonSerialized]
        public static readonly double DEFAULT_MIN_WIDTH = 0.005; // meters (AGX unit)
        /// <summary>
        /// Create copies each DEFAULT_* value into the matching field, and the HasDefault*
        /// properties compare against the same values. Editing one of these changes both what new
        /// wrappers start with and which stored values count as default.
        /// </summary>
        [NonSerialized]
        public static readonly double DEFAULT_MAX_WIDTH = 0.020; // meters (AGX unit)  
        [NonSerialized]
        public static readonly double DEFAULT_MIN_HEIGHT = 0.002; // meters (AGX unit)
        [NonSerialized]
        public static readonly double DEFAULT_MAX_HEIGHT = 0.008; // meters (AGX unit)

        [NonSerialized]
        public static readonly double DEFAULT_MAX_TOTAL_HEIGHT = 0.0; // meters (AGX unit)
        [NonSerialized]
        public static readonly double DEFAULT_BUMP_DENSITY = 700.0; // for whole surface meter^-2
        [NonSerialized]
        public static readonly uint DEFAULT_RESOLUTION = 3500; //intended for number used for a single 1x1m^2 experiment
        [NonSerialized]
        public static readonly uint DEFAULT_SEED = 0;

        // Parameters
        private double m_minHeight;
        /// <summary>
        /// Bump parameters. Outside Create they are written only through their setters, and each
        /// setter marks the wrapper dirty and commits.
        /// </summary>
        private double m_maxHeight;
        private double m_minWidth;
        private double m_maxWidth;
        private double m_maxTotalHeight;
        private double m_bumpDensity;
        private uint m_resolution;


        /// <summary>
        /// Set by DoDirtyCommit whenever a parameter, name or seed changes; code outside this class
        /// reads and resets it through IsDirty.
        /// </summary>
        bool m_isDirty;
        bool m_isLocked;
        uint m_seed;

        /// <summary>
        /// The moniker is saved alongside the live face so DesignBodyMeshFace can find the face
        /// again once the non-serialized cache is empty.
        /// </summary>
        protected SurfaceModifierWrapper(Part parent, DesignBodyMeshFace face) : base(parent)
        {
            // A new wrapper starts from the empty update state, stored as its string.
            m_oldUpdateState = UpdateState.Empty.ToString();
            m_designBodyMeshFace = face;
            m_designBodyMeshFaceMoniker = m_designBodyMeshFace.MonikerString;
            //Tell SC not to do Face Moniker behavior since this is storing a reference to a face
            m_designBodyMeshFace.KeepAlive(true);
        }

        /// <summary>
        /// The object initializer runs after the constructor. Setting Enable commits, and setting
        /// OldName does a dirty commit. Name is then copied from OldName, so both start equal: the
        /// first wrapper made in a session gets the resource name followed by "0". The defaults are
        /// written straight into fields with no commit, so the DoCommit below is what saves them.
        /// </summary>
        public static SurfaceModifierWrapper Create(Part parent, DesignBodyMeshFace cylinderFace)
        {
            SurfaceModifierWrapper wrapper = new SurfaceModifierWrapper(parent, cylinderFace)
            {
                Enable = true,
                OldName = GenerateName()
            };
            wrapper.Name = wrapper.OldName;

            wrapper.m_minWidth = SurfaceModifierWrapper.DEFAULT_MIN_WIDTH;
            wrapper.m_maxWidth = SurfaceModifierWrapper.DEFAULT_MAX_WIDTH;

            wrapper.m_minHeight = SurfaceModifierWrapper.DEFAULT_MIN_HEIGHT;
            wrapper.m_maxHeight = SurfaceModifierWrapper.DEFAULT_MAX_HEIGHT;

            wrapper.m_maxTotalHeight = SurfaceModifierWrapper.DEFAULT_MAX_TOTAL_HEIGHT;
            wrapper.m_bumpDensity = SurfaceModifierWrapper.DEFAULT_BUMP_DENSITY;
            wrapper.m_resolution = SurfaceModifierWrapper.DEFAULT_RESOLUTION;
            wrapper.m_seed = SurfaceModifierWrapper.DEFAULT_SEED;

            wrapper.m_isAlive = true;
            wrapper.m_isDirty = true;
            wrapper.m_isLocked = false;
            wrapper.m_isEnabled = true;
            // One commit saves every field that was assigned directly above; none of those
            // assignments called a setter.
            wrapper.DoCommit();

            // Registration happens only after the defaults have been committed.
            GranularObjectManager.Add(wrapper.Subject);

            return wrapper;
        }

        /// <summary>
        /// DesignBodyMesh is reached through the face, so the lookup only runs while the face is
        /// still valid. If a geometry wrapper is found for that mesh, it is marked dirty before the
        /// base class deletes this object.
        /// </summary>
        public void Delete()
        {
            if (SpaceClaimUtils.IsValid(DesignBodyMeshFace))
            {
                GeometryWrapper geometry = StructureUtils.LoadDynamicsObjects(this.Subject.Document).GetGeometryFromDesignBodyMesh(new DesignBodyKey(DesignBodyMesh));
                if (geometry != null)
                {
                    geometry.IsDirty = true;
                }
            }

            base.Delete();
        }

        /// <summary>
        /// Commits, then rebuilds the rendering only when the caller asks for it. Create calls this
        /// with the default false.
        /// </summary>
        public void DoCommit(bool updateRendering = false)
        {
            this.Commit();

            if (updateRendering)
            {
                UpdateRendering();
            }
        }

        /// <summary>
        /// Appends the shared counter to the resource name and then advances it. For example, with
        /// the counter at 2 it returns the name plus "2" and leaves the counter at 3.
        /// </summary>
        public static string GenerateName()
        {
            string name = SelsaTo.Properties.Resources.DefaultSurfaceModifierName + m_numGenerated.ToString(); ;
            m_numGenerated++;
            return name;
        }

        /// <summary>
        /// Returns without changing anything when there is no active simulation, the face is
        /// invalid, or the face lookup does not report a boundary. In those cases the endpoints
        /// from an earlier call stay in place.
        /// </summary>
        private void GenerateLinePoints()
        {
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (controller == null)
            {
                return;
            }


            // The dynamics objects come from the active simulation's document, not from this
            // wrapper's document.
            DynamicsObjects cos = StructureUtils.LoadDynamicsObjects(controller.Document);
            if (SpaceClaimUtils.IsValid(DesignBodyMeshFace))
            {
                bool isBoundary;
                KeyValuePair<Point, Point> ret = ConstraintWrapper.GetPointsFromFace(DesignBodyMeshFace.BodyFace, out isBoundary, cos);
                if (isBoundary)
                {
                    m_start = ret.Key;
                    m_end = ret.Value;
                    m_tempStart = Point.Create(m_start.X, m_start.Y, m_start.Z);
                    m_tempEnd = Point.Create(m_end.X, m_end.Y, m_end.Z);
                }
            }
        }


        /// <summary>
        /// Resolving the face can throw, so any exception counts as the face being gone. While
        /// m_isInvalid is set, the rendering is neither rebuilt nor cleared.
        /// </summary>
        public override void UpdateWithCO(DynamicsObjects co)
        {
            try
            {
                m_isAlive = SpaceClaimUtils.IsValid(this.DesignBodyMeshFace);
            }
            catch
            {
                m_isAlive = false;
            }

            if (!m_isInvalid)
            {
                if (m_isAlive)
                {
                    UpdateRendering();
                }
                else
                {
                    this.Rendering = null;
                }
            }
        }

        /// <summary>
        /// Reads the modify_surface resource as ASCII OBJ text and has MeshReader build graphics
        /// from it with a z value of 7.
        /// </summary>
        public static Primitive CreateSurfaceModifierPrimitive()
        {
            string script = System.Text.Encoding.ASCII.GetString(SelsaTo.Properties.Resources.modify_surface);
            double zValue = 7;
            MeshReader reader = new MeshReader();
            return reader.CreateGraphicsFromObj(script, zValue);

        }
        /// <summary>
        /// Clears the rendering and stops if the face is invalid or saving is true. Otherwise it
        /// picks the enabled or disabled colors, refreshes the endpoints and builds a list holding
        /// the segment and a marker. That same list is then wrapped once per selection state and
        /// combined into one Rendering.
        /// </summary>
        public void UpdateRendering(bool saving = false)
        {
            using (ScopeLogger logger = new ScopeLogger(this.Controller, LogLevel.Spam, "SurfaceModifierWrapper.UpdateRendering"))
            {
                if (!SpaceClaimUtils.IsValid(DesignBodyMeshFace) || saving)
                {
                    this.Rendering = null;
                    return;
                }

                bool enableDepthBuffer = false;
                bool isPixelSpace = true;

                System.Drawing.Color preSelectedColor;
                System.Drawing.Color selectedColor;
                System.Drawing.Color unSelectedColor;
                System.Drawing.Color preSelectedHaloColor;
                System.Drawing.Color selectedHaloColor;
                if (Enable)
                {
                    preSelectedColor = m_preSelectedColorEnabled;
                    selectedColor = m_selectedColorEnabled;
                    unSelectedColor = m_unSelectedColorEnabled;
                    preSelectedHaloColor = m_preSelectedHaloColorEnabled;
                    selectedHaloColor = m_selectedHaloColorEnabled;
                }
                else
                {
                    preSelectedColor = m_preSelectedColorDisabled;
                    selectedColor = m_selectedColorDisabled;
                    unSelectedColor = m_unSelectedColorDisabled;
                    preSelectedHaloColor = m_preSelectedHaloColorDisabled;
                    selectedHaloColor = m_selectedHaloColorDisabled;
                }

                List<Graphic> graphics = new List<Graphic>();

                GenerateLinePoints();
                // A segment of zero length gives no direction for the marker frame below, so
                // nothing is drawn.
                if (Accuracy.EqualLengths((this.m_tempEnd - this.m_tempStart).Magnitude, 0.0))
                {
                    this.Rendering = null;
                    return;
                }
                // Each coordinate is rounded to 15 decimal places before the line and marker
                // positions are built from it.
                Point start = Point.Create(System.Math.Round(this.m_tempStart.X, 15), System.Math.Round(this.m_tempStart.Y, 15), System.Math.Round(this.m_tempStart.Z, 15));
                Point end = Point.Create(System.Math.Round(this.m_tempEnd.X, 15), System.Math.Round(this.m_tempEnd.Y, 15), System.Math.Round(this.m_tempEnd.Z, 15));

                List<Primitive> lines = new List<Primitive>();
                lines.Add(CreateLinePrimitive(start, end));
                Graphic linePrimitiveGraphic = Graphic.Create(null, lines);

                graphics.Add(linePrimitiveGraphic);

                //create arrow for selection and unselected rendering
                Point position = start + (end - this.m_tempStart) / 2.0;

                // The mapping places the marker at the midpoint, oriented by the segment's
                // direction.
                Matrix m = Matrix.CreateMapping(Frame.Create(position, (end - this.m_tempStart).Direction));
                GraphicStyle style1 = new GraphicStyle()
                {
                    EnableCulling = false,
                    LineColor = System.Drawing.Color.Transparent,
                    IsPixelSpace = isPixelSpace
                };


                // The shared plugin graphic is nested twice: once with the identity matrix, then
                // inside the midpoint mapping. Its style draws in pixel space, with culling off
                // and a transparent line color.
                Graphic global = Graphic.Create(style1, null, new Graphic[] { SelsaToPlugin.SurfaceModifierGraphic }, Matrix.Identity);
                Graphic local = Graphic.Create(style1, null, new Graphic[] { global }, m);
                graphics.Add(local);




                // Every state graphic below wraps the same graphics list; only the style and its
                // ShowWhen condition differ.
                GraphicStyle style = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.Unselected,
                    LineWidth = 1,
                    LineColor = unSelectedColor,
                    FillColor = unSelectedColor,
                    EnableDepthBuffer = enableDepthBuffer
                };

                Graphic unSelected = Graphic.Create(style, null, graphics);
                style = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.Selected,
                    LineWidth = 1,
                    FillColor = selectedColor,
                    LineColor = selectedColor,
                    EnableDepthBuffer = enableDepthBuffer
                };
                Graphic selected = Graphic.Create(style, null, graphics);

                style = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.Highlighted,
                    LineWidth = 1,
                    EnableDepthBuffer = enableDepthBuffer,
                    FillColor = selectedColor,
                    LineColor = selectedColor
                };
                Graphic highlightedBg = Graphic.Create(style, null, graphics);

                style = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.HighlightedDirectly,
                    LineWidth = 1,
                    EnableDepthBuffer = enableDepthBuffer,
                    FillColor = preSelectedColor,
                    LineColor = preSelectedColor
                };
                Graphic highlighted = Graphic.Create(style, null, graphics);

                // The halos set only a line color and a wider line, 3 when directly highlighted
                // and 5 when selected. They set no fill color.
                style = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.HighlightedDirectly,
                    LineColor = preSelectedHaloColor,
                    LineWidth = 3
                };
                Graphic haloHighlightedOut = Graphic.Create(style, null, graphics);

                style = new GraphicStyle()
                {
                    ShowWhen = ShowWhen.Selected,
                    LineColor = selectedHaloColor,
                    LineWidth = 5
                };
                Graphic haloSelectedOut = Graphic.Create(style, null, graphics);

                style = new GraphicStyle();
                // Groups the two halo graphics under a plain default style.
                Graphic haloGraphic = Graphic.Create(style, null, haloHighlightedOut, haloSelectedOut);

                // Children are combined in this order: highlighted background, unselected,
                // directly highlighted, selected, then the halos.
                Graphic selectionGraphic = Graphic.Create(null, null, new Graphic[] { highlightedBg, unSelected, highlighted, selected, haloGraphic }, Matrix.Identity);

                Rendering = selectionGraphic;
            }
        }

        /// <summary>
        /// Wraps a straight curve segment between the two points as a drawable primitive.
        /// </summary>
        private CurvePrimitive CreateLinePrimitive(Point start, Point end)
        {
            return CurvePrimitive.Create(CurveSegment.Create(start, end));
        }

        /// <summary>
        /// Sets the dirty flag before committing, so the commit saves the flag together with the
        /// changed value.
        /// </summary>
        private void DoDirtyCommit()
        {
            m_isDirty = true;
            Commit();
        }


        /// <summary>
        /// Returns false straight away when this wrapper is disabled. Otherwise the face must be
        /// valid and the owning geometry must also be enabled. That geometry is found with the
        /// dictionary indexer, so its mesh key must already be in DesignBodyMeshesToGeoms or the
        /// indexer throws.
        /// </summary>
        public bool GetHierarchicalEnable(DynamicsObjects cos)
        {
            if (!this.Enable)
            {
                return Enable;
            }

            return SpaceClaimUtils.IsValid(this.DesignBodyMeshFace) && cos.DesignBodyMeshesToGeoms[new DesignBodyKey(DesignBodyMesh)].GetHierarchicalEnable(cos);
        }


        public static string DefaultDisplayName
        {
            get
            {
                return SelsaTo.Properties.Resources.DefaultSurfaceModifierName;
            }
        }

        /// <summary>
        /// Builds a new two-element array on each access, holding the same 16x16 image twice.
        /// </summary>
        public static System.Drawing.Image[] ImageList
        {
            get
            {
                System.Drawing.Image[] images = new System.Drawing.Bitmap[]
                {
                    SelsaTo.Properties.Resources.SurfaceModifier16x16Image,
                    SelsaTo.Properties.Resources.SurfaceModifier16x16Image
                };
                return images;
            }
        }

        /// <summary>
        /// Writing the old name marks the wrapper dirty and commits.
        /// </summary>
        public string OldName
        {
            get
            {
                return m_oldName;
            }

            set
            {
                m_oldName = value;
                DoDirtyCommit();
            }
        }

        /// <summary>
        /// The name is kept on the Subject, not in a field of this class.
        /// </summary>
        public string Name
        {
            get
            {
                return Subject.Name;
            }
            set
            {
                Subject.Name = value;
                DoDirtyCommit();
            }
        }

        /// <summary>
        /// Commits without setting the dirty flag and does not rebuild the rendering. The new
        /// colors show up on the next UpdateRendering call.
        /// </summary>
        public bool Enable
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                m_isEnabled = value;
                Commit();
            }
        }

        public System.Double MinWidth
        {
            get
            {
                return m_minWidth;
            }
            set
            {
                m_minWidth = value;
                DoDirtyCommit();
            }
        }

        public System.Double MaxWidth
        {
            get
            {
                return m_maxWidth;
            }
            set
            {
                m_maxWidth = value;
                DoDirtyCommit();
            }
        }

        public System.Double MinHeight
        {
            get
            {
                return m_minHeight;
            }
            set
            {
                m_minHeight = value;
                DoDirtyCommit();
            }
        }

        public System.Double MaxHeight
        {
            get
            {
                return m_maxHeight;
            }
            set
            {
                m_maxHeight = value;
                DoDirtyCommit();
            }
        }

        public System.Double MaxTotalHeight
        {
            get
            {
                return m_maxTotalHeight;
            }
            set
            {
                m_maxTotalHeight = value;
                DoDirtyCommit();
            }
        }

        public System.Double BumpDensity
        {
            get
            {
                return m_bumpDensity;
            }
            set
            {
                m_bumpDensity = value;
                DoDirtyCommit();
            }
        }

        public System.UInt32 Resolution
        {
            get
            {
                return m_resolution;
            }
            set
            {
                m_resolution = value;
                DoDirtyCommit();
            }
        }

        /// <summary>
        /// Sets the flag to exactly the value given and commits, with no other side effect.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return m_isDirty;
            }
            set
            {
                m_isDirty = value;
                Commit();
            }
        }

        /// <summary>
        /// Stores the flag and commits; nothing else in this class reads it.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return m_isLocked;
            }
            set
            {
                m_isLocked = value;
                Commit();
            }
        }
        public System.UInt32 Seed
        {
            get
            {
                return m_seed;
            }
            set
            {
                m_seed = value;
                DoDirtyCommit();
            }
        }


        /// <summary>
        /// Reports alive only when the last validity check passed and the invalid flag is clear.
        /// </summary>
        protected override bool IsAlive
        {
            get
            {
                return m_isAlive && !m_isInvalid;
            }
        }

        /// <summary>
        /// Write-only. Each assignment commits, and a true value stops UpdateWithCO from changing
        /// the rendering.
        /// </summary>
        public bool Invalid
        {
            set
            {
                m_isInvalid = value;
                Commit();
            }
        }

        /// <summary>
        /// Parses the stored string on every read and saves the string form on every write, then
        /// commits.
        /// </summary>
        public UpdateState OldUpdateState
        {
            get
            {
                return UpdateState.FromString(m_oldUpdateState);
            }
            set
            {
                m_oldUpdateState = value.ToString();
                Commit();
            }
        }

        //Deprecated Property
        [Obsolete("Storing a IDesignFace in a custom object is obsolete! Use m_designBodyMeshMoniker instead!")]
        IDesignFace m_designFace;

        /// <summary>
        /// Cache for the live face, left out of serialization. The moniker string below is what is
        /// saved.
        /// </summary>
        [NonSerialized]
        DesignBodyMeshFace m_designBodyMeshFace = null;
        string m_designBodyMeshFaceMoniker;
        /// <summary>
        /// While the cache is null, each read tries to rebuild it from the moniker in the Subject's
        /// document. Once that succeeds, the cached face is returned without another lookup.
        /// </summary>
        public DesignBodyMeshFace DesignBodyMeshFace
        {
            get
            {
                if (m_designBodyMeshFace == null)
                {
                    m_designBodyMeshFace = DesignBodyMeshFace.ConvertMoniker(m_designBodyMeshFaceMoniker, this.Subject.Document);
                }

                return m_designBodyMeshFace;
            }
        }

        /// <summary>
        /// Goes through the face's body face to its parent and converts that to a design body mesh,
        /// so it needs a resolvable face.
        /// </summary>
        public DesignBodyMesh DesignBodyMesh
        {
            get
            {
                return this.DesignBodyMeshFace.BodyFace.Parent.ToDesignBodyMesh();
            }
        }


        /// <summary>
        /// Width, height and total height are compared with Accuracy.EqualLengths, a tolerance
        /// check; resolution and seed are compared exactly.
        /// </summary>
        public bool HasDefaultMinWidth
        {
            get
            {
                return Accuracy.EqualLengths(MinWidth, DEFAULT_MIN_WIDTH);
            }
        }

        public bool HasDefaultMaxWidth
        {
            get
            {
                return Accuracy.EqualLengths(MaxWidth, DEFAULT_MAX_WIDTH);
            }
        }
        public bool HasDefaultMinHeight
        {
            get
            {
                return Accuracy.EqualLengths(MinHeight, DEFAULT_MIN_HEIGHT);
            }
        }
        public bool HasDefaultMaxHeight
        {
            get
            {
                return Accuracy.EqualLengths(MaxHeight, DEFAULT_MAX_HEIGHT);
            }
        }
        public bool HasDefaultMaxTotalHeight
        {
            get
            {
                return Accuracy.EqualLengths(MaxTotalHeight, DEFAULT_MAX_TOTAL_HEIGHT);
            }
        }

        public bool HasDefaultResolution
        {
            get
            {
                return this.Resolution == DEFAULT_RESOLUTION;
            }
        }
        public bool HasDefaultSeed
        {
            get
            {
                return this.Seed == DEFAULT_SEED;
            }
        }
        /// <summary>
        /// Used to rebuild a wrapper from an existing custom object. Field values come from that
        /// stored object, and the face cache stays null until DesignBodyMeshFace is first read.
        /// </summary>
        public SurfaceModifierWrapper(CustomObject co)
          : base(co)
        {
        }

        /// <summary>
        /// Clears the invalid flag before committing, so a wrapper that has been through an update
        /// can render again on its next UpdateWithCO.
        /// </summary>
        public class Updater : VersionUtils.Updater<SurfaceModifierWrapper>
        {
            public override void Commit()
            {
                m_wrapper.m_isInvalid = false;
                m_wrapper.Commit();
            }

            /// <summary>
            /// Moves the reference from the older stored face field into the moniker string and
            /// then sets the old field to null.
            /// </summary>
            public override void UpdateFrom_1_2_7_to_1_2_8(SpaceClaim.Api.V251.Document document)
            {
                m_wrapper.m_designBodyMeshFaceMoniker = m_wrapper.m_designFace.ToDesignBodyMeshFace().MonikerString;
                m_wrapper.m_designFace = null;
            }
        }
    }

}
