/*
 * Two document-persisted wrappers for dynamics custom objects. SubRigidBodyWrapper tracks one
 * component through its moniker and caches its name, material, update state, placement chain and
 * first placement. It collects world-space deltas, both its own and inverse deltas pushed down
 * from ancestors, and UpdateTransform later folds them into the component master's placement.
 * Outside simulation, UpdateWithCO recomputes whether the body is alive and marks attached
 * constraints invalid when it dies. HookWrapper keeps a current and an old 4x4 transform as flat
 * 16-double arrays and moves them relative to the old one. Most setters persist through Commit or
 * SafeCommit, which decides whether the mass-properties tracking survives.
 */
using System;
using System.Collections.Generic;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
namespace SelsaTo.Wrappers.V1
{
   public class SubRigidBodyWrapper : DynamicsCustomWrapper<SubRigidBodyWrapper>
   {
      /// <summary>
      /// Not serialized; the Component getter resolves it lazily from m_componentMoniker and caches
      /// it here.
      /// </summary>
      [NonSerialized]
      IComponent m_component;
      public string m_componentMoniker;
      [Obsolete("Use m_cachedState instead.")]
      string m_oldState;
      [Obsolete("Use m_cachedLocalToWorldMatrix instead.")]
      Matrix m_oldMatrix;
      /// <summary>
      /// Not serialized, so it reflects only commits made in this session. MassPropertiesUpToDate
      /// compares it with Subject.UpdateState.
      /// </summary>
      [NonSerialized]
      UpdateState m_massPropertiesUpdateState;
      /// <summary>
      /// String form of an UpdateState; CachedUpdateState parses it back with
      /// UpdateState.FromString.
      /// </summary>
      string m_cachedState;
      /// <summary>
      /// Backing field of PlacementChain, which Update fills from the component's composite
      /// placement.
      /// </summary>
      Matrix m_cachedLocalToWorldMatrix;
      string m_cachedMaterialName;
      string m_name;
      /// <summary>
      /// Transform of the component of this sub-rigid body relative to first occurrence.
      /// </summary>
      Matrix m_firstComponentPlacement;

      // Don't use m_isExpanded anymore; we use m_isExpandedInView instead.
      bool m_isExpanded;

      /// <summary>
      /// Remember whether it hits the mesh or not when updating the CO.
      /// </summary>
      bool m_isAlive = true;
      /// <summary>
      /// Backing field of IsExpanded.
      /// </summary>
      bool m_isExpandedInView;

      /// <summary>
      /// Starts true, so the first UpdateTransform applies a placement even with identity deltas:
      /// First * PC⁻¹ * I * I * PC = FirstComponentPlacement.
      /// </summary>
      bool m_changedTransform = true;
      /// <summary>
      /// Not serialized. SetDeltaTransform left-multiplies world-space deltas into it, so for A
      /// then B it holds B * A. UpdateTransform resets it to identity.
      /// </summary>
      [NonSerialized]
      Matrix m_deltaTransform = Matrix.Identity;
      /// <summary>
      /// Not serialized. Ancestors left-multiply inverses of their deltas into it, so this body's
      /// placement compensates for the motion its ancestor receives.
      /// </summary>
      [NonSerialized]
      Matrix m_antiParentTransform = Matrix.Identity;
      /// <summary>
      /// Explicit flag set through Invalid; it is combined with m_isAlive rather than replacing it.
      /// </summary>
      bool m_isInvalid;

      /// <summary>
      /// Migrates stored data by version step and commits through the wrapper.
      /// </summary>
      public class Updater : VersionUtils.Updater<SubRigidBodyWrapper>
      {
         public override void Commit()
         {
            m_wrapper.Commit();
         }

         /// <summary>
         /// Copies the obsolete matrix and state fields into their replacements and fills the
         /// material cache, which that older format lacks.
         /// </summary>
         public override void UpdateFrom_23_to_24(Document document)
         {
            m_wrapper.CacheComponentMaterial();
            m_wrapper.m_cachedLocalToWorldMatrix = m_wrapper.m_oldMatrix;
            m_wrapper.m_cachedState = m_wrapper.m_oldState;
         }
      }

      /// <summary>
      /// Wraps an existing custom object without calling Initialize; Create(CustomObject) adds that
      /// call.
      /// </summary>
      public SubRigidBodyWrapper(CustomObject obj)
         : base(obj)
      {
      }

      /// <summary>
      /// Builds a new body for a component. The name, update state and material are cached from the
      /// component at creation.
      /// </summary>
      public SubRigidBodyWrapper(Part part, IComponent component)
         : base(part)
      {
         m_componentMoniker = component.Moniker.ToString();
         m_component = component;
         m_isExpandedInView = false;
         m_antiParentTransform = Matrix.Identity;
         // Keeps the component reference alive so the cached m_component stays usable.
         Api.KeepAlive(m_component, true);
         m_name = m_component.Content.Master.Name;
         m_isExpanded = false;
         m_cachedState = m_component.Master.UpdateState.ToString();
         CacheComponentMaterial();
         // Runs last, after every field it may read has been set.
         Initialize();
      }

      public static SubRigidBodyWrapper Create(Part part, IComponent component)
      {
         return new SubRigidBodyWrapper(part, component);
      }

      /// <summary>
      /// Only acts when the component is valid. Besides accumulating its own delta, it pushes the
      /// inverse delta to the nearest sub-rigid bodies below it.
      /// </summary>
      public void SetDeltaTransform(Matrix bodyDeltaWorld, DynamicsObjects dos)
      {
         var component = Component;
         if (component.IsValid())
         {
            // Left multiplication makes the latest delta apply after the earlier ones in world
            // space.
            m_deltaTransform = bodyDeltaWorld * m_deltaTransform;
            SetChildDeltaTransform(component, bodyDeltaWorld, dos);
            m_changedTransform = true;
         }
      }
      /// <summary>
      /// Walks down the component tree. Components without their own sub-rigid body are searched
      /// recursively. The first sub-rigid body on each branch receives the inverse delta, and the
      /// walk stops there, because that body's own descendants follow it when it is placed.
      /// </summary>
      private void SetChildDeltaTransform(IComponent component, Matrix bodyDeltaWorld, DynamicsObjects dos)
      {
         // A component without content counts as having no children.
         var children = component.Content?.Components ?? new List<IComponent>();
         foreach (var childSBody in children)
         {
            // A null result means the child has no sub-rigid body of its own, so its children are
            // searched instead.
            var subBody = dos.GetSubRigidBodyFromComponent(childSBody);
            if (subBody == null)
               SetChildDeltaTransform(childSBody, bodyDeltaWorld, dos);
            else
            {
               subBody.m_antiParentTransform = bodyDeltaWorld.Inverse * subBody.m_antiParentTransform;
               subBody.m_changedTransform = true;
            }

            // This also flags the parent itself, only when at least one child exists.
            m_changedTransform = true;
         }
      }
      /// <summary>
      /// Removes buffered rendering from every geometry attached to this body.
      /// </summary>
      public void RemoveBufferedRendering(DynamicsObjects dos)
      {
         var geos = dos.GetGeometriesFromSubRigidBody(Subject);
         foreach (var geo in geos)
         {
            geo.RemoveBufferedRendering();
         }
      }

      /// <summary>
      /// This function transforms a rigid body by a matrix. This is done by applying the transform of the selected SubRigidBody (transform is transform that has been added by the user, e.g. by translate or rotate). We convert the placement by the inverse of the placement chain (to convert the transformation into parent coordinates). This was done in the TransformChain. Now we apply the second part of the TransformChain to return to the first transformation.
      /// </summary>
      public void UpdateTransform()
      {
         // Skips all work when no delta arrived since the last call, so a repeated call cannot
         // apply the same delta twice.
         if (m_changedTransform)
         {
            // The ancestor compensation is applied after this body's own accumulated world delta.
            var transformInDynamicsparent = m_antiParentTransform * m_deltaTransform;
            // Conjugating by the placement chain turns the world-space transform into one
            // expressed in the component's local frame, i.e. PC⁻¹ * T * PC.
            var localTransform = PlacementChain.Inverse * transformInDynamicsparent * PlacementChain;
            // The result is composed onto FirstComponentPlacement, not onto the component's
            // current placement.
            this.Component.Master.Placement = FirstComponentPlacement * localTransform;
            // Clearing the accumulators and the flag means the next deltas start from identity.
            m_deltaTransform = Matrix.Identity;
            m_antiParentTransform = Matrix.Identity;
            m_changedTransform = false;
         }
      }
      /// <summary>
      /// Puts the component back at its first placement and clears both accumulators.
      /// </summary>
      public void UpdateTransformToZero()
      {
         this.Component.Master.Placement = FirstComponentPlacement;


         m_deltaTransform = Matrix.Identity;
         m_antiParentTransform = Matrix.Identity;
      }
      /// <summary>
      /// Creates a composite sub-rigid body encompassing the bodies of this and the other. Commits the body to the part. Bodies must be already contained in 'part', or behaviour is undefined.
      /// </summary>
      public void Merge(Part part, SubRigidBodyWrapper other)
      {
         // Delegates to the static overload with just these two bodies.
         Merge(part, new List<SubRigidBodyWrapper> { this, other });
      }

      /// <summary>
      /// Creates a composite sub-rigid body encompassing all bodies. Commits the body to the part. Bodies must be already contained in 'part', or behaviour is undefined.
      /// </summary>
      public static void Merge(Part part, List<SubRigidBodyWrapper> bodies)
      {
         // An empty list creates no rigid body at all.
         if (bodies.Count > 0)
         {
            var rb = RigidBodyWrapper.Create(part);
            var dos = part.Document.LoadDynamicsObjects();
            foreach (var body in bodies)
            {
               // Each sub-rigid body goes into the same new rigid body, using one DynamicsObjects
               // load for the whole loop.
               rb.AddSubRigidBody(body.Subject, dos);
            }
         }
      }

      /// <summary>
      /// Constructs the wrapper over an existing object and then runs Initialize, which the
      /// constructor alone skips.
      /// </summary>
      public static SubRigidBodyWrapper Create(CustomObject cobj)
      {
         var wrapper = new SubRigidBodyWrapper(cobj);
         wrapper.Initialize();
         return wrapper;
      }

      public void CacheComponentMaterial()
      {
         // Null at any step, whether component, content, master or material, is passed on to
         // NameOrEmptyString.
         m_cachedMaterialName = Material.NameOrEmptyString(Component?.Content?.Master?.Material);
      }
      public override void UpdateWithCO(DynamicsObjects dos)
      {
         // Liveness isn't re-evaluated while a simulation runs.
         if (Controller.IsSimulating) return;

         {
            bool oldIsAlive = m_isAlive;

            // Alive means a valid component with a valid parent and at least one body mesh.
            bool isAlive = Component.IsValid() && Component.Parent.IsValid() && Component.BodyMeshes().Count > 0;

            // Constraints are invalidated only on the alive-to-dead transition; becoming alive
            // again doesn't reset their flag.
            if (!isAlive && oldIsAlive)
            {
               //isolated subrigidbody in invalid tree --> constraints invalid, too.
               foreach (ConstraintWrapper constraint in dos.GetConstraintsFromSubRigidBody(Subject))
               {
                  constraint.Invalid = true;
               }
            }

            // Commits only when liveness changed, and keeps mass properties current.
            if (m_isAlive != isAlive)
            {
               m_isAlive = isAlive;
               SafeCommit(false);
            }
         }
      }

      /// <summary>
      /// Refreshes the name, placement chain and first placement from the Component property. The
      /// placement setters commit only when the value differs.
      /// </summary>
      public void Update(IComponent component, ICollection<ConstraintWrapper> constraints)
      {
         m_name = Component.Content?.Master?.Name;
         var trans = ConversionUtils.GetCompositePlacementMatrix(Component);
         PlacementChain = trans;

         FirstComponentPlacement = Component.Master.Placement;
      }

      /// <summary>
      /// Commits while keeping up-to-date mass properties, to avoid deleting the mass properties block.
      /// </summary>
      void CommitDoNotDestroyMassProperties(bool destroyUpdateStates)
      {
         // The document is unlocked for the duration of the commit.
         using (new ScopeDocumentUnlocker(Controller))
         {
            // If mass properties matched the subject before the commit, the new
            // Subject.UpdateState is recorded after it so they still count as current. Otherwise
            // they stay stale.
            if (MassPropertiesUpToDate)
            {
               if (destroyUpdateStates)
                  Commit();
               else
                  CommitWithoutDestroyingUpdateState();

               m_massPropertiesUpdateState = Subject.UpdateState;
            }
            else
            {
               if (destroyUpdateStates)
                  Commit();
               else
                  CommitWithoutDestroyingUpdateState();
            }

         }
      }

      /// <summary>
      /// With destroyMassProperties true it commits directly, and mass properties become stale
      /// because the update state changes. With false it goes through
      /// CommitDoNotDestroyMassProperties. destroyUpdateStates picks Commit or
      /// CommitWithoutDestroyingUpdateState in both paths.
      /// </summary>
      protected void SafeCommit(bool destroyMassProperties, bool destroyUpdateStates = true)
      {
         if (destroyMassProperties)
         {
            if (destroyUpdateStates)
               Commit();
            else
               CommitWithoutDestroyingUpdateState();
         }
         else
         {
            CommitDoNotDestroyMassProperties(destroyUpdateStates);
         }
      }

      #region public properties

      public string Name
      {
         get
         {
            return m_name;
         }
         set
         {
            m_name = value;
            // A rename commits without invalidating mass properties.
            SafeCommit(false);
         }
      }

      public string CachedMaterialName
      {
         get
         {
            return m_cachedMaterialName;
         }
      }

      public UpdateState CachedUpdateState
      {
         // Getter and setter convert through the string form kept in m_cachedState.
         get { return UpdateState.FromString(m_cachedState); }
         set
         {
            // Compares string forms, so an equal state causes no commit.
            if (m_cachedState != value.ToString())
            {
               m_cachedState = value.ToString();
               // A changed state commits and lets mass properties go stale.
               SafeCommit(true);
            }
         }
      }

      public UpdateState MassPropertiesUpdateStates
      {
         get
         {
            return m_massPropertiesUpdateState;
         }
         set
         {
            m_massPropertiesUpdateState = value;
         }
      }

      public bool MassPropertiesUpToDate
      {
         get
         {
            // True only if the last recorded update state equals the subject's current one.
            return m_massPropertiesUpdateState == Subject.UpdateState;
         }
      }
      public string DisplayText
      {
         get { return m_name; }
      }

      public IComponent Component
      {
         get
         {
            // Resolves the moniker on first use or after the field is cleared. An invalid
            // component is returned as null, but it stays cached.
            if (m_component == null)
               m_component = ConversionUtils.ConvertMoniker<IComponent>(m_componentMoniker, Subject.Document, true);

            if (m_component.IsValid())
               return m_component;
            return null;
         }
      }
      public bool IsExpanded
      {
         get
         {
            return m_isExpandedInView;
         }
         set
         {
            m_isExpandedInView = value;
            //Don't call Update here, otherwise all bodies will be expanded.
            SafeCommit(false);
         }
      }
      /// <summary>
      /// Cached local-to-world matrix of the component. Setting an equal value does not commit.
      /// </summary>
      public Matrix PlacementChain
      {
         get
         {
            return m_cachedLocalToWorldMatrix;
         }
         set
         {
            if (m_cachedLocalToWorldMatrix != value)
            {
               m_cachedLocalToWorldMatrix = value;
               SafeCommit(false);
            }
         }
      }
      /// <summary>
      /// True as soon as any attached geometry or constraint is hierarchically enabled. It is false
      /// when there are none.
      /// </summary>
      public bool GetHierarchicalEnable(DynamicsObjects dos)
      {
         var geos = dos.GetGeometriesFromSubRigidBody(Subject);
         foreach (var geo in geos)
         {
            if (geo.GetHierarchicalEnable(dos))
               return true;
         }
         var constraints = dos.GetConstraintsFromSubRigidBody(Subject);
         foreach (var constraint in constraints)
         {
            if (constraint.GetHierarchicalEnable(dos))
               return true;
         }
         return false;
      }
      /// <summary>
      /// True as soon as any attached geometry or constraint isn't hierarchically enabled. A mix
      /// makes both this and GetHierarchicalEnable true, and with nothing attached both are false.
      /// </summary>
      public bool GetHierarchicalDisable(DynamicsObjects dos)
      {
         var geos = dos.GetGeometriesFromSubRigidBody(Subject);
         foreach (var geo in geos)
         {
            if (!geo.GetHierarchicalEnable(dos))
               return true;
         }
         var constraints = dos.GetConstraintsFromSubRigidBody(Subject);
         foreach (var constraint in constraints)
         {
            if (!constraint.GetHierarchicalEnable(dos))
               return true;
         }
         return false;
      }
      /// <summary>
      /// Applies the same flag to every attached geometry and constraint.
      /// </summary>
      public void SetEnable(bool enable, DynamicsObjects dos)
      {
         var geos = dos.GetGeometriesFromSubRigidBody(Subject);
         foreach (var geo in geos)
         {
            geo.Enable = enable;
         }
         var constraints = dos.GetConstraintsFromSubRigidBody(Subject);
         foreach (var constraint in constraints)
         {
            constraint.Enable = enable;
         }
      }
      /// <summary>
      /// Transform of the component of this sub-rigid body relative to the first occurrence.
      /// </summary>
      public Matrix FirstComponentPlacement
      {
         get
         {
            return m_firstComponentPlacement;
         }
         set
         {
            // Setting an equal value does not commit.
            if (m_firstComponentPlacement != value)
            {
               m_firstComponentPlacement = value;
               SafeCommit(false);
            }
         }
      }

      public bool Invalid
      {
         get
         {
            // Setting false clears only the explicit flag; a body that is not alive still reads as
            // invalid.
            return !m_isAlive || m_isInvalid;
         }
         set
         {
            m_isInvalid = value;
            SafeCommit(false);
         }
      }

      /// <summary>
      /// Unused. Use IsExpanded instead.
      /// </summary>
      public bool Expanded
      {
         get
         {
            return m_isExpanded;
         }
         set
         {
            m_isExpanded = value;
         }
      }
      /// <summary>
      /// The base class sees the negation of Invalid.
      /// </summary>
      protected override bool IsAlive
      {
         get
         {
            return !Invalid;
         }
      }
      #endregion
   }

   public class HookWrapper : DynamicsCustomWrapper<HookWrapper>
   {
      string m_constraintMoniker;

      //unused since 2018-03-23. 
      [Obsolete("use m_transform")]
      double m_locationX;
      [Obsolete("use m_transform")]
      double m_locationY;
      [Obsolete("use m_transform")]
      double m_locationZ;
      //end of unused

      //unused since 2018-03-23.      
      [Obsolete("use m_oldTransform")]
      double m_oldLocationX;
      [Obsolete("use m_oldTransform")]
      double m_oldLocationY;
      [Obsolete("use m_oldTransform")]
      double m_oldLocationZ;
      //end of unused

      double[] m_transform;
      /// <summary>
      /// Baseline transform. DoTransform composes its input onto this, and only final moves or
      /// ResetTemporarySettings update it.
      /// </summary>
      double[] m_oldTransform;
      [NonSerialized]
      ICustomObject m_constraint;
      /// <summary>
      /// Static and not serialized, so every hook shares one mesh built by CreateHookPrimitive.
      /// </summary>
      [NonSerialized]
      static MeshPrimitive m_hook_mesh;

      public class Updater : VersionUtils.Updater<HookWrapper>
      {
         public override void Commit()
         {
            m_wrapper.Commit();
         }

         /// <summary>
         /// Distance constraints rebuild the transform as a pure translation from the old location
         /// fields. Other types take the constraint's own transformation. Both paths set current
         /// and old and commit.
         /// </summary>
         public override void UpdateFrom_4_to_5(Document document)
         {
            base.UpdateFrom_4_to_5(document);
            ConstraintWrapper constraintWrapper = ConstraintWrapper.TryGetConstraintWrapper(m_wrapper.Constraint);
            Matrix trans;
            if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.DISTANCE)
            {
               trans = Matrix.CreateTranslation(Vector.Create(m_wrapper.m_locationX, m_wrapper.m_locationY, m_wrapper.m_locationZ));
               m_wrapper.SetTransform(trans, true, true);
            }
            else
            {
               trans = constraintWrapper.GetTransformation(null);
               m_wrapper.SetTransform(trans, true, true);
            }
         }
      }

      /// <summary>
      /// Both arrays start as 16 zeros, which is an all-zero matrix until SetTransform writes them.
      /// </summary>
      public HookWrapper(CustomObject co)
         : base(co)
      {
         m_transform = new double[16];
         m_oldTransform = new double[16];
      }

      /// <summary>
      /// SetTransform commits once before the moniker is stored; the final Commit persists the
      /// moniker as well.
      /// </summary>
      HookWrapper(Part parent, ICustomObject constraint, Matrix transformation)
         : base(parent)
      {
         SetTransform(transformation, true, true);
         m_constraintMoniker = constraint.Moniker.ToString();
         Commit();
      }

      public void VoidRendering()
      {
         this.Rendering = null;
      }

      /// <summary>
      /// Builds one transparent pixel-space graphic of the hook mesh at the current transform. That
      /// graphic is then wrapped in styles for normal, preselected and selected display and two
      /// halo widths, and all of them share the same child list.
      /// </summary>
      public void UpdateRendering(System.Drawing.Color preSelected, System.Drawing.Color selected, System.Drawing.Color unSelected, System.Drawing.Color haloPreColor, System.Drawing.Color haloColor)
      {
         var meshGraphics = new List<Graphic>();

         //transparent part needed to display bounding box when component is hidden
         var gsBBTransparent = new GraphicStyle
         {
            EnableCulling = true,
            LineColor = System.Drawing.Color.Transparent,
            IsPixelSpace = true
         };
         // The shared hook graphic at identity; the placement is applied by the wrapping graphic.
         var bbGraphics = Graphic.Create(null, null, new[] { SelsaToPlugin.HookGraphic }, Matrix.Identity);
         var transparentGraphic = Graphic.Create(gsBBTransparent, null, new[] { bbGraphics }, ConversionUtils.ConvertMatrix(CreateAffineMatrix()));

         meshGraphics.Add(transparentGraphic);

         // normal unselected
         var gsUnselected = new GraphicStyle
         {
            ShowWhen = ShowWhen.Normal,
            LineWidth = 1.0f,
            LineColor = unSelected,
            FillColor = unSelected,
            EnableDepthBuffer = false
         };
         var graphicUnselected = Graphic.Create(gsUnselected, null, meshGraphics);
         //selected
         var gsSelected = new GraphicStyle
         {
            ShowWhen = ShowWhen.Selected,
            LineWidth = 3.0f,
            EnableDepthBuffer = false,
            FillColor = selected,
            LineColor = System.Drawing.Color.Transparent
         };

         var graphicSelected = Graphic.Create(gsSelected, null, meshGraphics);
         //preselect
         var gsPreselect = new GraphicStyle
         {
            ShowWhen = ShowWhen.Preselect,
            LineWidth = 3.0f,
            EnableDepthBuffer = false,
            FillColor = preSelected,
            LineColor = System.Drawing.Color.Transparent
         };
         var graphicPreselect = Graphic.Create(gsPreselect, null, meshGraphics);

         //halo
         //preselect
         var gsHaloPre = new GraphicStyle
         {
            ShowWhen = ShowWhen.Preselect,
            LineColor = haloPreColor,
            LineWidth = 5.0f
         };
         var graphicHaloPre = Graphic.Create(gsHaloPre, null, meshGraphics);

         var gsHalo = new GraphicStyle
         {
            ShowWhen = ShowWhen.Selected,
            LineColor = haloColor,
            LineWidth = 7.0f
         };
         var graphicHalo = Graphic.Create(gsHalo, null, meshGraphics);
         //halo combine pre and normal
         var gsHaloCombi = new GraphicStyle();
         var haloCombi = Graphic.Create(gsHaloCombi, null, new[] { graphicHaloPre, graphicHalo });

         //combine regular graphics
         var graphicsCombined = Graphic.Create(null, null, new[] { graphicUnselected, graphicPreselect, graphicSelected, haloCombi });
         // Replaces any earlier rendering.
         Rendering = graphicsCombined;
      }


      /// <summary>
      /// Reads the array in index order. SetTransform stores element [i, j] at i + j*4, so element
      /// [2, 3] sits at index 14.
      /// </summary>
      agx.AffineMatrix4x4 CreateAffineMatrix()
      {
         var trans = new agx.AffineMatrix4x4(m_transform[0], m_transform[1], m_transform[2], m_transform[3],
                                         m_transform[4], m_transform[5], m_transform[6], m_transform[7],
                                         m_transform[8], m_transform[9], m_transform[10], m_transform[11],
                                         m_transform[12], m_transform[13], m_transform[14], m_transform[15]);
         return trans;
      }

      /// <summary>
      /// Same layout as CreateAffineMatrix, built from the baseline array.
      /// </summary>
      agx.AffineMatrix4x4 CreateOldAffineMatrix()
      {
         var trans = new agx.AffineMatrix4x4(m_oldTransform[0], m_oldTransform[1], m_oldTransform[2], m_oldTransform[3],
                                         m_oldTransform[4], m_oldTransform[5], m_oldTransform[6], m_oldTransform[7],
                                         m_oldTransform[8], m_oldTransform[9], m_oldTransform[10], m_oldTransform[11],
                                         m_oldTransform[12], m_oldTransform[13], m_oldTransform[14], m_oldTransform[15]);
         return trans;
      }

      /// <summary>
      /// The frame comes from the current transform, and translate, rotate and scale are all
      /// allowed. It always succeeds.
      /// </summary>
      public override bool TryGetTransformFrame(out Frame frame, out Transformations transformations)
      {
         var aff = CreateAffineMatrix();
         frame = ConversionUtils.ConvertToFrame(aff);
         transformations = Transformations.Translate | Transformations.Rotate | Transformations.Scale;
         return true;
      }


      /// <summary>
      /// The flags choose which arrays receive the matrix; each selected array is replaced by a
      /// fresh one before writing. A commit happens only if at least one flag and commit are true.
      /// </summary>
      public void SetTransform(Matrix transformation, bool currentTransform, bool oldTransform, bool commit = true)
      {
         if (currentTransform)
            m_transform = new double[16];

         if (oldTransform)
            m_oldTransform = new double[16];

         for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
            {
               if (oldTransform)
                  m_oldTransform[i + j * 4] = transformation[i, j];
               if (currentTransform)
                  m_transform[i + j * 4] = transformation[i, j];
            }

         if (currentTransform)
            CreateAffineMatrix();
         if (oldTransform)
            CreateOldAffineMatrix();

         {
            // & and | on bools evaluate both sides but give the same result as && and ||.
            if ((currentTransform | oldTransform) & commit)
            {
               Commit();
            }
         }
      }

      /// <summary>
      /// Only hooks of distance constraints respond; for other constraint types the call does
      /// nothing.
      /// </summary>
      public override void Transform(Matrix trans, bool final)
      {
         {
            var co = Constraint;
            var cw = ConstraintWrapper.GetWrapper(co.Master);
            if (cw.CType == ConstraintWrapper.ConstraintType.DISTANCE)
            {
               InternalTransform(trans, final);
            }
         }
      }


      public void InternalTransform(Matrix trans, bool final)
      {
         // Nothing happens while the document is locked.
         if (!this.Subject.Document.IsLocked)
         {
            var constraint = ConstraintWrapper.GetWrapper(Constraint.Master);

            {
               DoTransform(trans, final);
               // After the move, the constraint's current length becomes its resting length.
               constraint.RestingLength = constraint.CurrentLength;
            }
         }
      }

      /// <summary>
      /// The input is composed onto the baseline, not the current transform, so interim drag calls
      /// replace each other. Translations of 5 then 8 leave the hook at 8 from the baseline, not
      /// 13. A final call also moves the baseline and redraws the constraint.
      /// </summary>
      public void DoTransform(Matrix trans, bool final)
      {
         var matCurrent = trans * ConversionUtils.ConvertMatrix(CreateOldAffineMatrix());

         var constraint = ConstraintWrapper.GetWrapper(Constraint.Master);
         if (final)
         {
            SetTransform(matCurrent, true, true);
            var dos = Subject.Document.LoadDynamicsObjects();
            constraint.UpdateRendering(dos, false, false);
         }
         else
         {
            SetTransform(matCurrent, true, false);
         }
         Commit();
         // Lets the constraint refresh its hooks after this hook's transform was committed.
         constraint.UpdateHooks();
      }


      /// <summary>
      /// Copies the current transform into the baseline, so later moves start from here.
      /// </summary>
      public void ResetTemporarySettings(bool commit)
      {
         var trans = Transformation;
         SetTransform(trans, false, true, commit);
      }

      #region public properties
      /// <summary>
      /// Translation part of the current transform; OldLocation does the same for the baseline.
      /// </summary>
      public Point Location
      {
         get { return ConversionUtils.ToPoint(CreateAffineMatrix().getTranslate()); }
      }

      public Point OldLocation
      {
         get { return ConversionUtils.ToPoint(CreateOldAffineMatrix().getTranslate()); }
      }

      public Matrix Transformation
      {
         get { return ConversionUtils.ConvertMatrix(CreateAffineMatrix()); }
      }
      public Matrix OldTransformation
      {
         get { return ConversionUtils.ConvertMatrix(CreateOldAffineMatrix()); }
      }

      public ICustomObject Constraint
      {
         get
         {
            // Resolves the moniker on first use. An invalid constraint is returned as null, but it
            // stays cached.
            if (m_constraint == null)
               m_constraint = ConversionUtils.ConvertMoniker<ICustomObject>(m_constraintMoniker, this.Subject.Document, true);

            if (m_constraint.IsValid())
               return m_constraint;
            return null;
         }
      }
      protected override bool IsAlive
      {
         get
         {
            // Besides the base check, the constraint must be valid and its wrapper must report
            // itself alive.
            return base.IsAlive && Constraint.IsValid() && ConstraintWrapper.TryGetConstraintWrapper(Constraint).PublicIsAlive;
         }
      }
      #endregion

      public static HookWrapper Create(Part parent, ICustomObject constraint, Matrix transformation)
      {
         return new HookWrapper(parent, constraint, transformation);
      }

      /// <summary>
      /// The mesh is built once per process from an embedded OBJ resource decoded as ASCII, with
      /// radius 9. The build is timed in the log, and later calls return the cached mesh.
      /// </summary>
      public static Primitive CreateHookPrimitive()
      {
         if (m_hook_mesh == null)
         {
            using (new TimedLog(null, LogLevel.Info, "CreateHookPrimitive"))
            {
               var obj_string = System.Text.Encoding.ASCII.GetString(SelsaTo.Properties.Resources.LinearSpringSphere);
               var radius = 9;
               var mesh = new MeshReader();
               m_hook_mesh = mesh.CreateGraphicsFromObj(obj_string, radius);
            }
         }
         return m_hook_mesh;
      }
   }

}
