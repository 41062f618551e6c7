/*
 * Groups sub rigid body custom objects into one simulated rigid body, and keeps its motion
 * control, initial velocities, mass, inertia tensor, center-of-mass offset and transforms in the
 * document. Setters that change stored state end in Commit, or in SafeCommit, which first prunes
 * dead children from the child list. During a simulation, PushTransform or UpdateInitialToCurrent
 * reads the native body's transform and derives m_initialToCurrent from it and StartTransform.
 * PushTransform also hands that matrix to every sub body. Rendering builds body, bounding-box and
 * center-of-mass graphics; the bounding box is cached against recorded update states, and detailed
 * rendering waits on the controller's mass-properties cache. The nested Updater migrates stored
 * fields between data versions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using agx;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Display;
using Matrix = SpaceClaim.Api.V251.Geometry.Matrix;
using Vector = SpaceClaim.Api.V251.Geometry.Vector;
using Task = SpaceClaim.Api.V251.Task;
using Frame = SpaceClaim.Api.V251.Geometry.Frame;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using SelsaTo;
using SelsaTo.Extensibility;
using SelsaTo.Gui;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// This class is the custom object used to contain RigidBody pointers.
    /// This makes the program store simulation data in the native design.
    /// This makes it possible to move things automatically, get mass properties, etc.
    /// </summary>
    public class RigidBodyWrapper : DynamicsCustomWrapper<RigidBodyWrapper>
    {
        [NonSerialized]
        public const int MOTIONCONTROL_DYNAMICS = 0;

        [NonSerialized]
        public const int MOTIONCONTROL_STATIC = 1;

        [NonSerialized]
        public const int MOTIONCONTROL_KINEMATICS = 2;

        /// <summary>
        /// The set of values the MotionControl setter accepts; any other value is ignored there.
        /// </summary>
        [NonSerialized]
        private static int[] m_allowedMotionControl = new int[]
        {
            MOTIONCONTROL_DYNAMICS,
            MOTIONCONTROL_KINEMATICS,
            MOTIONCONTROL_STATIC
        };

        /// <summary>
        /// Child sub rigid body custom objects. Entries can become dead, and RemoveDeadChildren
        /// drops those lazily rather than right when a child dies.
        /// </summary>
        private List<ICustomObject> m_subRigidBodies;

        /// <summary>
        /// Creates only the child list; unlike the Part constructor, it sets no defaults and does
        /// not commit.
        /// </summary>
        public RigidBodyWrapper(CustomObject cObj)
            : base(cObj)
        {
            m_subRigidBodies = new List<ICustomObject>();
        }

        /// <summary>
        /// Builds a new wrapper for a part with default values: dynamic motion control, zero
        /// velocities, zero offset, alive, and no user-defined mass or tensor.
        /// </summary>
        private RigidBodyWrapper( Part part ) : base( part )
        {
            m_subRigidBodies = new List<ICustomObject>();
            m_initialVelocityAxis = new double[ 3 ] { 0, 0, 0 };
            m_initialVelocityMagnitude = 0;
            m_initialAngularVelocityAxis = new double[ 3 ] { 0, 0, 0 };
            m_initialAngularVelocityMagnitude = 0;
            m_centerOfMassOffset = Vector.Create( 0, 0, 0 );
            m_hasChangedRigidBodyMatrix = false;
            m_isAlive = true;
            m_renderCenter = false;
            m_motionControl = MOTIONCONTROL_DYNAMICS;
            m_mass = 0;
            m_hasUserDefinedMass = false;
            // Nine zero entries. GetInertiaTensor returns this array only after SetInertiaTensor
            // has set the user-defined flag.
            m_inertiaTensor = new double[9];
            m_hasUserDefinedInertiaTensor = false;

            m_isExpanded = false;
            // Initialize runs only once every field has a value, and before the first Commit.
            Initialize();
            Commit();
        }

        /// <summary>
        /// The Part constructor is private, so this factory is the only way to create a fresh
        /// wrapper from a part.
        /// </summary>
        public static RigidBodyWrapper Create( Part part )
        {
            return new RigidBodyWrapper( part );
        }

        /// <summary>
        /// Removes this rigid body from the simulation. This will only take effect after the simulation has loaded the GnrObject.
        /// </summary>
        public void RemoveFromSimulation()
        {
            // Only resets the initial-to-current matrix to identity; no other state is touched.
            SetInitialToCurrent( Matrix.Identity );
        }

        /// <summary>
        /// Puts this rigid body in a state where the simulation knows it.
        /// </summary>
        public void AddToSimulation()
        {
            // Same effect as RemoveFromSimulation: the initial-to-current matrix goes back to
            // identity.
            SetInitialToCurrent( Matrix.Identity );
        }

        /// <summary>
        /// When the simulation is over, clear the temporary settings.
        /// </summary>
        public void ResetTemporarySettings()
        {
            // Dropping the cached shape makes the next GetRenderShape call rebuild it.
            m_customRendering = null;
            // Bakes the motion from the last simulation into the stored offset before the matrix
            // is reset; swapping these two lines would multiply by identity and lose it. For
            // example, if the body ended rotated 90° about Z, an offset of (1,0,0) becomes
            // (0,1,0).
            m_centerOfMassOffset = m_initialToCurrent * m_centerOfMassOffset;
            SetInitialToCurrent( Matrix.Identity );
        }

        /// <summary>
        /// Change handler for a 3x3 matrix editing control; the sender must be that control or the
        /// handler does nothing.
        /// </summary>
        public void InertiaMatrixChanged( object sender, EventArgs args )
        {
            Matrix3x3EditingControl control = sender as Matrix3x3EditingControl;
            if ( control != null )
            {
                double[] tensor;
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects( Subject.Document );
                // Gets the tensor currently in effect, which is user-defined or computed. If it is
                // reported as inaccurate, the edit is dropped.
                if ( GetInertiaTensor( dos, out tensor ) )
                {
                    bool success;
                    // The control merges its edited cells into the current tensor; a failed merge
                    // aborts without warning the user.
                    double[] newInertia = control.SetElements(tensor, out success);
                        if (!success)
                    {
                        return;
                    }
                    // Only a tensor that passes PhysicsUtils.IsLegalInertia is stored, and it is
                    // stored through a document task; otherwise the user is warned and nothing
                    // changes.
                    if ( PhysicsUtils.IsLegalInertia( newInertia ) )
                    {
                        SpaceClaimUtils.ExecuteTask(Properties.Resources.ChangeInertiaTensorText, new Task(() => SetInertiaTensor(newInertia)), false);
                    }
                    else
                    {
                        Logger.WarnUser( Controller, Properties.Resources.InvalidInertia );
                    }
                }
            }
        }

        /// <summary>
        /// A null argument is ignored, as is one already in the list after dead children are
        /// pruned.
        /// </summary>
        public void AddSubRigidBody( ICustomObject subRigidBody, DynamicsObjects dos )
        {
            if ( subRigidBody == null )
            {
                return;
            }

            // Check to see if it's already a child.
            if ( !SubRigidBodies( true ).Contains( subRigidBody ) )
            {
                // The list stores the Subject of the wrapper found through subRigidBody.Master,
                // not the passed object itself.
                SubRigidBodyWrapper subwrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper( subRigidBody.Master );
                AddChild( subwrapper.Subject ); // add it.
                // Constraints attached to the new sub body are refreshed so they reflect its new
                // owner.
                List<ConstraintWrapper> cons = dos.GetConstraintsFromSubRigidBody( subRigidBody );
                foreach ( ConstraintWrapper cw in cons )
                {
                    // Tell the constriants that new subrigidbodies may exist.
                    cw.UpdateConstraint( true, dos );
                }
            }
        }

        /// <summary>
        /// Removing the last live child deletes this rigid body entirely.
        /// </summary>
        public void RemoveSubRigidBody( CustomObject subRigidBodyCO )
        {
            RemoveChild( subRigidBodyCO );
            if ( IsEmpty( true ) )
            {
                Delete();
            }
        }

        /// <summary>
        /// Shows a warning status on this object that includes its Name.
        /// </summary>
        private void PushTransformError()
        {
            SpaceClaimUtils.ReportDocObj( Controller, Subject, StatusMessageType.Warning, Properties.Resources.RigidBodyHadBadTransformationText, Name );
        }


        /// <summary>
        /// Push a transform down to sub bodies.
        /// This needs to be called during simulation.
        /// </summary>
        public void PushTransform( RigidBody rigidBody, DynamicsObjects dos, out bool success )
        {
            // With no native body, the motion is reset to identity and this still counts as
            // success.
            if ( rigidBody == null )
            {
                // Nobody cares...
                SetInitialToCurrent( Matrix.Identity );
                success = true;
                return;
            }

            Matrix currentToInitial;
            try
            {
                // A non-finite or non-rigid transform, such as one with scaling, is rejected
                // before conversion, and nothing else is updated.
                AffineMatrix4x4 t = rigidBody.getTransform();
                if ( !t.isFinite() || !t.isRigidTransformation() )
                {
                    success = false;
                    PushTransformError();
                    return;
                }
                currentToInitial = ConversionUtils.ConvertMatrix( rigidBody.getTransform() );
            }
            catch ( Exception ) // No specified exception thrown, catch all exceptions.
            {
                success = false;
                PushTransformError();
                return;
            }

            // Motion since the start equals the native transform times the inverse start
            // transform. For example, a start translation of (1,0,0) and a native translation of
            // (3,0,0) give a translation of (2,0,0).
            SetInitialToCurrent( currentToInitial * StartTransform.Inverse );

            // Only when the user fixed the rigid body matrix is it overwritten with the simulated
            // pose; the setter also commits.
            if ( m_hasChangedRigidBodyMatrix )
            {
                RigidBodyTransform = currentToInitial;
            }

            // Children are not pruned here. Null entries are skipped, and each remaining sub body
            // receives the same delta.
            foreach ( ICustomObject subObj in SubRigidBodies( false ) )
            {
                if ( subObj != null )
                {
                    CustomWrapper<SubRigidBodyWrapper>.GetWrapper( subObj.Master ).SetDeltaTransform( m_initialToCurrent, dos );
                }
            }

            success = true;
        }

        /// <summary>
        /// Check to see if we have a pointer to this sub rigid body.
        /// </summary>
        public bool HasSubRigidBody( ICustomObject customObject, bool removeDeadChildren )
        {
            // Matching is by reference. When removeDeadChildren is true, the list is pruned before
            // the search.
            foreach ( ICustomObject obj in SubRigidBodies( removeDeadChildren ) )
            {
                if ( obj == customObject )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The counter is static, so every wrapper in every document shares it. It grows on each
        /// attempt, even for rejected names, and the method recurses until DynamicsObjects reports
        /// the name unused. For example, if the counter is 3 and name 3 is taken, the result uses 4
        /// and the counter ends at 5.
        /// </summary>
        public static String GenerateName(DynamicsObjects dos)
        {
            String name = Properties.Resources.DefaultRigidBodyName + m_numGenerated;
            m_numGenerated++;
            if (dos.HasRigidBodyName(name))
            {
                return GenerateName(dos);
            }
            return name;
        }

        /// <summary>
        /// Makes IsAlive false, which in turn makes parents' RemoveDeadChildren treat this object
        /// as dead.
        /// </summary>
        public void KillIt()
        {
            m_isAlive = false;
            SafeCommit();
        }

        #region Rendering
        /// <summary>
        /// Built once and kept in a static field shared by all instances. The embedded resource
        /// bytes are decoded as ASCII text and scaled by 15.
        /// </summary>
        public static Primitive CreateXPrimitive()
        {
            if (m_x_mesh == null)
            {
                using (new TimedLog(null, LogLevel.Info, "CreateRBXPrimitive"))
                {
                    String text = System.Text.Encoding.ASCII.GetString(Properties.Resources.CenterOfMassArrowX);
                    double scalingFactor = 15;
                    MeshReader meshReader = new MeshReader();
                    m_x_mesh = meshReader.CreateGraphicsFromObj(text, scalingFactor);
                }
            }
            return m_x_mesh;
        }

        /// <summary>
        /// Same lazy caching as CreateXPrimitive, using the Y arrow resource.
        /// </summary>
        public static Primitive CreateYPrimitive()
        {
            if (m_y_mesh == null)
            {
                using (new TimedLog(null, LogLevel.Info, "CreateRBYPrimitive"))
                {
                    String text = System.Text.Encoding.ASCII.GetString(Properties.Resources.CenterOfMassArrowY);
                    double scalingFactor = 15;
                    MeshReader meshReader = new MeshReader();
                    m_y_mesh = meshReader.CreateGraphicsFromObj(text, scalingFactor);
                }
            }
            return m_y_mesh;
        }

        /// <summary>
        /// Same lazy caching as CreateXPrimitive, using the Z arrow resource.
        /// </summary>
        public static Primitive CreateZPrimitive()
        {
            if (m_z_mesh == null)
            {
                using (new TimedLog(null, LogLevel.Info, "CreateRBZPrimitive"))
                {
                    String text = System.Text.Encoding.ASCII.GetString(Properties.Resources.CenterOfMassArrowZ);
                    double scalingFactor = 15;
                    MeshReader meshReader = new MeshReader();
                    m_z_mesh = meshReader.CreateGraphicsFromObj(text, scalingFactor);
                }
            }
            return m_z_mesh;
        }

        /// <summary>
        /// Same lazy caching, using the origin marker resource.
        /// </summary>
        public static Primitive CreateCenterOfMassPrimitive()
        {
            if (m_origo_mesh == null)
            {
                using (new TimedLog(null, LogLevel.Info, "CreateCOMPrimitive"))
                {
                    String text = System.Text.Encoding.ASCII.GetString(Properties.Resources.Origo);
                    double scalingFactor = 15;
                    MeshReader meshReader = new MeshReader();
                    m_origo_mesh = meshReader.CreateGraphicsFromObj(text, scalingFactor);
                }
            }
            return m_origo_mesh;
        }

        /// <summary>
        /// Same lazy caching, but the velocity arrow uses a scale factor of 3 instead of 15.
        /// </summary>
        public static Primitive CreateVelocityVectorPrimitive()
        {
            if (m_vector_mesh == null)
            {
                using (new TimedLog(null, LogLevel.Info, "CreateVelocityPrimitive"))
                {
                    String text = System.Text.Encoding.ASCII.GetString(Properties.Resources.Vector);
                    double scalingFactor = 3;
                    MeshReader meshReader = new MeshReader();
                    m_vector_mesh = meshReader.CreateGraphicsFromObj(text, scalingFactor);
                }
            }
            return m_vector_mesh;
        }

        /// <summary>
        /// The dynamics objects are not used; this only prunes dead children and commits.
        /// </summary>
        public override void UpdateWithCO( DynamicsObjects dos )
        {
            SafeCommit();
        }

        /// <summary>
        /// No need for a mutex since this is only called when a rigid body will be simulated.
        /// </summary>
        private bool IsBoundingBoxCacheValid()
        {
            bool valid = true;

            // Starts from every key seen last time. Each object found below is removed from this
            // list, so any that remain no longer belong to this body.
            List<IDocObject> notSeenIDocObj = new List<IDocObject>( m_cachedUpdateStates.Keys );

            foreach ( SubRigidBodyWrapper subRigidBody in this.SubRigidBodyWrappers )
            {
                CustomObject customObject = subRigidBody.Subject;
                IComponent component = null;
                if ( subRigidBody.Component != null )
                {
                    component = subRigidBody.Component;
                }

                if ( customObject.IsValid() && component.IsValid() )
                {
                    // Walks up from the sub body's component through Parent.Parent until that is
                    // no longer a component or its parent is deleted, recording each level's
                    // master update state.
                    while ( component != null && !component.Parent.IsDeleted )
                    {
                        // Makes sure the DocObject is added to the list of objects that we have checked.
                        if ( !m_cachedUpdateStates.ContainsKey( component ) ||
                                component.Master.UpdateState != m_cachedUpdateStates[component] )
                        {
                            m_cachedUpdateStates[component] = component.Master.UpdateState;
                            valid = false;
                        }

                        notSeenIDocObj.Remove( (IDocObject)component );
                        component = component.Parent.Parent as IComponent;
                    }

                    foreach ( DesignBodyMesh bodyMesh in subRigidBody.Component.BodyMeshes() )
                    {
                        IDocObject designBodySurface = bodyMesh.DocObject;
                        UpdateState state = bodyMesh.UpdateState;

                        if (designBodySurface == null)
                        {
                            continue;
                        }
                        // An Empty update state always invalidates, so a mesh in that state forces
                        // a recompute on every call.
                        if ((state == UpdateState.Empty) ||!m_cachedUpdateStates.ContainsKey(designBodySurface) || state != m_cachedUpdateStates[designBodySurface])
                        {
                            m_cachedUpdateStates[designBodySurface] = state;
                            valid = false;
                        }

                        notSeenIDocObj.Remove(designBodySurface);

                    }
                }
            }
            // Iterate through all the DocObjects we aren't using any more.

            if ( notSeenIDocObj.Count > 0 )
            {
                foreach ( IDocObject docobj in notSeenIDocObj )
                {
                    m_cachedUpdateStates.Remove( docobj );
                }
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// IsBoundingBoxCacheValid records new states as a side effect, so it must be called
        /// exactly once per check. A second call would report valid without rebuilding the box.
        /// </summary>
        public Box GetBoundingBox() // Should be used by RenderOverAllObjects
        {
            // Cache the bounding box if it has not been changed.
            // This is an expensive operation so we don't want to do it more times then needed.
            Box ret = m_cachedBox;
            if ( !IsBoundingBoxCacheValid() )
            {
                // Union of every body mesh box of every sub body. With no sub bodies the result
                // stays Box.Empty.
                ret = Box.Empty;
                foreach ( SubRigidBodyWrapper srbw in SubRigidBodyWrappers )
                {
                    foreach ( DesignBodyMesh bm in srbw.Component.BodyMeshes() )
                    {
                        ret |= bm.GetBoundingBox( false );
                    }
                }
                m_cachedBox = ret;
            }
            return ret;
        }

        /// <summary>
        /// Same transform handling as PushTransform, but it does not push to sub bodies or touch
        /// the rigid body matrix. On a bad transform, the previous value is kept.
        /// </summary>
        public void UpdateInitialToCurrent( RigidBody rigidBody )
        {
            if ( rigidBody == null )
            {
                // Nobody cares...
                SetInitialToCurrent( Matrix.Identity );
                return;
            }

            Matrix currentToInitial;
            try
            {
                AffineMatrix4x4 t = rigidBody.getTransform();
                if ( !t.isFinite() || !t.isRigidTransformation() )
                {
                    PushTransformError();
                    return;
                }
                currentToInitial = ConversionUtils.ConvertMatrix( rigidBody.getTransform() );
            }
            catch ( Exception ) // No specified exception thrown, catch all exceptions.
            {
                PushTransformError();
                return;
            }
            
            SetInitialToCurrent( currentToInitial * StartTransform.Inverse );
        }

        /// <summary>
        /// Delegates to each valid sub rigid body wrapper.
        /// </summary>
        public void RemoveBufferedRendering(DynamicsObjects dos)
        {
            foreach (SubRigidBodyWrapper sbrw in SubRigidBodyWrappers)
            {
                sbrw.RemoveBufferedRendering(dos);
            }
        }

        public void UpdateRendering( DynamicsObjects dos, bool saving )
        {
            var sc = Controller;
            if ( IsDeleted )
            {
                return;
            }

            // Rendering is cleared when there are no children (unpruned count), no controller, a
            // running simulation, or a save in progress.
            if ( m_subRigidBodies.Count == 0 || sc == null || sc.IsRunning || saving )
            {
                Rendering = null;
                return;
            }

            List<Graphic> mainBodyGraphics = new List<Graphic>();
            
            RenderOverAllObjectsUtils.RenderInput input = new RenderOverAllObjectsUtils.RenderInput
                                                          {
                                                              Dos = dos,
                                                              ColorByType = sc.ColorByType,
                                                              Controller = sc
                                                          };

            if ( sc.RenderRigidBodies )
            {
                RenderOverAllObjectsUtils.AddRigidBodyToGraphics( this, input, mainBodyGraphics );
            }

            Graphic body = sc.RenderRigidBodies
                               ? Graphic.Create(
                                     null, null,
                                     mainBodyGraphics )
                               : null;

            DynamicsObjectsSelection selection = StructureUtils.LoadActiveDynamicsObjectsSelection();
            // Unless this is the only selected rigid body, it gets just its body graphics and
            // bounding box. The single selected body instead passes DoUpdateRendering to the
            // mass-properties cache as a callback.
            if ( selection.RigidBodies.Count > 1 || !selection.RigidBodies.Contains( this ) )
            {
                Rendering = Graphic.Create( null, null,
                                            new[]
                                            {
                                                body,
                                                MeshUtils.GetBoundingBoxGraphic( GetBoundingBox() )
                                            } );
            }
            else
            {
                sc.MassPropertiesManager.Cache.Receive( this, () => DoUpdateRendering( dos, saving ) );
            }
        }

        /// <summary>
        /// Repeats the guards of UpdateRendering and also requires this object to be valid and its
        /// mass properties to be cached, so it can run as a cache callback.
        /// </summary>
        private void DoUpdateRendering(DynamicsObjects dos, bool saving)
        {
            var sc = Controller;
            if ( IsDeleted || !this.IsValid() )
            {
                return;
            }

            if ( m_subRigidBodies.Count == 0 || sc == null || sc.IsRunning || saving
                 || !sc.MassPropertiesManager.Cache.Has( this ) )
            {
                Rendering = null;
                return;
            }
            List<Graphic> mainBodyGraphics = new List< Graphic >();

            RenderOverAllObjectsUtils.RenderInput input = new RenderOverAllObjectsUtils.RenderInput
                                                          {
                                                              Dos = dos,
                                                              Controller = sc,
                                                              ColorByType = sc.ColorByType
                                                          };

            if ( sc.RenderRigidBodies )
            {
                RenderOverAllObjectsUtils.AddRigidBodyToGraphics( this, input, mainBodyGraphics );
            }

            Graphic body = sc.RenderRigidBodies
                               ? Graphic.Create(
                                     null, null,
                                     mainBodyGraphics )
                               : null;

            // Pixel-space style with no depth test, so the center-of-mass marker draws over the
            // geometry.
            GraphicStyle overlayStyle = new GraphicStyle()
            {
                LineWidth = 1,
                EnableDepthBuffer = false,
                IsPixelSpace = true,
                EnableCulling = true,
            };

            // Each axis arrow is filled in its axis color at alpha 200, with no outline.
            Graphic xarrow = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.Transparent,
                    FillColor = Color.FromArgb( 200, Color.Red )
                },
                null,
                new[] { SelsaToPlugin.CenterOfMassXGraphic },
                Matrix.Identity );
            Graphic yarrow = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.Transparent,
                    FillColor = Color.FromArgb( 200, Color.Green )
                },
                null,
                new[] { SelsaToPlugin.CenterOfMassYGraphic },
                Matrix.Identity );
            Graphic zarrow = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.Transparent,
                    FillColor = Color.FromArgb( 200, Color.Blue )
                },
                null,
                new[] { SelsaToPlugin.CenterOfMassZGraphic },
                Matrix.Identity );
            Graphic origo = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.Transparent,
                    FillColor = Color.FromArgb( 200, Color.Yellow )
                },
                null,
                new[] { SelsaToPlugin.CenterOfMassOrigoGraphic },
                Matrix.Identity );

            // Places the marker at the rigid body center offset by CenterOfMassOffset, then
            // applies the simulation motion.
            Matrix textTrans = Matrix.CreateTranslation( CenterOfMassOffset ) *
                               sc.MassPropertiesManager.GetRigidBodyCenter( this, dos );
            textTrans = m_initialToCurrent * textTrans;

            Matrix textScale = Matrix.CreateScale( 2e-4 );
            // Keeps only the translation, so the marker stays aligned with the world axes whatever
            // the body's rotation. The 2e-4 scale applies before that translation.
            textTrans = Matrix.CreateTranslation( textTrans.Translation );
            textTrans = textTrans * textScale;

            List<Primitive> text = new List<Primitive>();
            // Labels sit 90 units out along each axis, before the marker scale is applied.
            TextPrimitive prim = TextPrimitive.Create( "X", LocationPoint.TopMiddle, Point.Create( 90, 0, 0 ) );
            text.Add( prim );

            Graphic textGraphicX = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.FromArgb( 200, Color.Black ),
                    FillColor = Color.FromArgb( 200, Color.Transparent )
                },
                text, null, Matrix.Identity );

            text = new List<Primitive>();
            prim = TextPrimitive.Create( "Y", LocationPoint.TopMiddle, Point.Create( 0, 90, 0 ) );
            text.Add( prim );

            Graphic textGraphicY = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.FromArgb( 200, Color.Black ),
                    FillColor = Color.FromArgb( 200, Color.Transparent )
                },
                text, null, Matrix.Identity );

            text = new List<Primitive>();
            prim = TextPrimitive.Create( "Z", LocationPoint.TopMiddle, Point.Create( 0, 0, 90 ) );
            text.Add( prim );

            Graphic textGraphicZ = Graphic.Create(
                new GraphicStyle()
                {
                    LineColor = Color.FromArgb( 200, Color.Black ),
                    FillColor = Color.FromArgb( 200, Color.Transparent )
                },
                text, null, Matrix.Identity );

            Graphic velocityVector = null;
            Graphic angVelocityVector = null;

            // Velocity arrows are built only when the developer license is enabled; otherwise both
            // stay null.
            if ( LicenseControl.IsDeveloperEnabled )
            {
                // Below 1e-6 no arrow is drawn. Otherwise, a quaternion rotating +X onto the axis
                // turns the arrow mesh to point along it.
                if ( m_initialVelocityMagnitude > 1e-6 )
                {
                    Matrix orientation =
                        ConversionUtils.ConvertQuatToMatrix(
                            new agx.Quat( new Vec3( 1, 0, 0 ),
                                          new Vec3( m_initialVelocityAxis[0], m_initialVelocityAxis[1],
                                                    m_initialVelocityAxis[2] ) ) );
                    velocityVector = Graphic.Create( new GraphicStyle()
                                                     {
                                                         LineColor = Color.Transparent,
                                                         FillColor = Color.FromArgb( 200, Color.Orange )
                                                     },
                                                     null, new[] { SelsaToPlugin.VelocityVectorGraphic }, orientation );
                }
                else
                {
                    velocityVector = null;
                }

                // Same rule as the linear arrow, using the angular axis and magnitude fields.
                if ( m_initialAngularVelocityMagnitude > 1e-6 )
                {
                    Matrix orientation =
                        ConversionUtils.ConvertQuatToMatrix(
                            new agx.Quat( new Vec3( 1, 0, 0 ),
                                          new Vec3( m_initialAngularVelocityAxis[0], m_initialAngularVelocityAxis[1],
                                                    m_initialAngularVelocityAxis[2] ) ) );
                    angVelocityVector = Graphic.Create( new GraphicStyle()
                                                        {
                                                            LineColor = Color.Transparent,
                                                            FillColor = Color.FromArgb( 200, Color.Orange )
                                                        },
                                                        null, new[] { SelsaToPlugin.VelocityVectorGraphic },
                                                        orientation );
                }
                else
                {
                    angVelocityVector = null;
                }
            }
            // Null arrows are passed when no velocity arrow was built.
            Graphic graphic = Graphic.Create(
                overlayStyle,
                null,
                new[]
                {
                    zarrow,
                    yarrow,
                    xarrow,
                    origo,
                    textGraphicX,
                    textGraphicY,
                    textGraphicZ,
                    velocityVector,
                    angVelocityVector
                },
               textTrans);
            // The marker group joins the body graphics, and the whole list is shown as an overlay.
            mainBodyGraphics.Add( graphic );
            overlayStyle = new GraphicStyle() {ShowWhen = ShowWhen.Overlay};
            Graphic graphicOver = Graphic.Create(overlayStyle, null, mainBodyGraphics);
            overlayStyle = new GraphicStyle() {ShowWhen = ShowWhen.Always};
            // The outer group shows the overlay group, the bounding box and the body graphics in
            // every display state.
            Graphic graphicAlways = Graphic.Create(
                                        overlayStyle, null,
                                        new[]
                                        {
                                            graphicOver,
                                            MeshUtils.GetBoundingBoxGraphic(
                                                GetBoundingBox()),
                                            body
                                        } );

            Rendering = graphicAlways;
        }

        /// <summary>
        /// Built once and reused until ResetTemporarySettings clears it. The color reported by
        /// TemplateData is discarded.
        /// </summary>
        public Graphic GetRenderShape(DynamicsObjects dos, SimulationController controller)
        {
            if (m_customRendering == null)
            {
                List<Graphic> childGraphics = new List<Graphic>();
                Color? color;
                TemplateData.AddRigidBodyToGraphics(this, dos, childGraphics, controller, out color);
                m_customRendering = Graphic.Create(null, null, childGraphics, Matrix.Identity);
            }
            return m_customRendering;
        }

        #endregion

        /// <summary>
        /// A body with exactly one valid sub body takes its component's display name; with zero or
        /// several, it gets a generated name.
        /// </summary>
        public void GenerateDefaultNameFromSubs()
        {
            List<SubRigidBodyWrapper> wrappers = SubRigidBodyWrappers;
            if (wrappers.Count == 1)
            {
                Name = wrappers[0].Component.Content.Master.DisplayName;
                return;
            }

            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects( Subject.Document );
            Name = GenerateName( dynamicsObjects );
        }

        #region Sub rigid bodies

        /// <summary>
        /// No duplicate check here; AddSubRigidBody checks before calling it.
        /// </summary>
        private void AddChild(ICustomObject subRigidBodyCustomObject)
        {
            m_subRigidBodies.Add(subRigidBodyCustomObject);
            SafeCommit();
        }

        private void RemoveChild(ICustomObject subRigidBodyCustomObject)
        {
            m_subRigidBodies.Remove(subRigidBodyCustomObject);
            SafeCommit();
        }

        /// <summary>
        /// Commits this custom object and destroys the update state iff there was any dead children.
        /// </summary>
        private void SafeCommit( bool onlyCommitIfChildrensAreRemoved = false )
        {
            bool removedSomething = RemoveDeadChildren() != 0;
            if ( !IsDeleted )
            {
                if ( removedSomething || !onlyCommitIfChildrensAreRemoved )
                {
                    Commit();
                }
            }
        }

        /// <summary>
        /// Drops entries that are invalid or whose sub wrapper is no longer alive, and returns how
        /// many were removed. The wrapper is looked up only for valid entries, because ||
        /// short-circuits.
        /// </summary>
        private int RemoveDeadChildren()
        {
            return m_subRigidBodies.RemoveAll( cObj =>
                                               {
                                                   return !cObj.IsValid() ||
                                                          !CustomWrapper<SubRigidBodyWrapper>.GetWrapper( cObj.Master ).PublicIsAlive;
                                               } );
        }

        /// <summary>
        /// Resets the center of mass offset and the user defined mass and inertia tensor.
        /// </summary>
        public void ResetHasUserDefinedProperties()
        {
            m_centerOfMassOffset = Vector.Create( 0, 0, 0 );
            m_hasUserDefinedInertiaTensor = false;
            m_hasUserDefinedMass = false;

            if (Controller != null)
            {
                Controller.HasCalculatedTotalMass = false;
                Controller.HasCalculatedCombinedCenterOfMass = false;
            }

            Commit();
        }

        /// <summary>
        /// Store the properties the GnrObject has at the moment. 
        /// This is called at the end of a simulation to allow the user
        /// to change the ending values of the Rigid Body.
        /// </summary>
        public void StoreCurrent( DynamicsObjects dos )
        {
            // Self-assignment runs the setter's side effects: the combined center of mass is
            // invalidated and the object is committed.
            CenterOfMassOffset = CenterOfMassOffset;
            double[] tensor;
            // The return value is ignored, so a computed tensor becomes user-defined even if it is
            // reported as inaccurate.
            GetInertiaTensor( dos, out tensor );
            SetInertiaTensor( tensor );
            // The mass becomes user-defined, including the fallback of 1 when there is no
            // controller.
            this.Mass = GetMassIgnoreWarnings();
            Commit();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Read only by the Updater when moving the name to Subject.Name.
        /// </summary>
        [Obsolete("Use Subject.Name instead.")]
        private string m_name;
        public string Name
        {
            get { return Subject.Name; }
            set
            {
                // Skipped only when both the new and the current name are empty. Any non-empty
                // value is written and committed, even if unchanged.
                if ( Name != value || value != "" ) // Values set in xml files should be commited.
                {
                    using ( new ScopeDocumentUnlocker( Controller ) )
                    {
                        Subject.Name = value;

                        // When a controller exists and is simulating, the native body's name is
                        // kept in sync.
                        if (Controller != null && Controller.IsSimulating)
                        {
                            RigidBody body = Controller.SimulationData.GetAgxBody(Subject);
                            if (body != null)
                            {
                                body.setName(Subject.Name);
                            }
                        }

                        Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to pruning first, so the result counts only live children.
        /// </summary>
        public bool IsEmpty(bool removeDeadChildren = true)
        {
            return SubRigidBodies(removeDeadChildren).Count == 0;
        }

        /// <summary>
        /// Set the motion control of the rigid body.
        /// </summary>
        public int MotionControl
        {
            get { return m_motionControl; }
            // The value is ignored when it is not in m_allowedMotionControl or when
            // CheckAndJumpBackIfLocked returns true for the document.
            set
            {
                if (m_allowedMotionControl.Contains(value) && !SpaceClaimUtils.CheckAndJumpBackIfLocked(this.Subject.Document))
                {
                    m_motionControl = value;
                    // The field is assigned before constraints update, so they see the new motion
                    // control.
                    SafeCommit();

                    // Update all constraints concerning this rigid body because
                    // they can have different nature when this attribute is changed.
                    DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects( Subject.Document );
                    foreach (ICustomObject subRigidBody in SubRigidBodies(true))
                    {
                        List<ConstraintWrapper> constraints = dynamicsObjects.GetConstraintsFromSubRigidBody( subRigidBody );
                        foreach ( ConstraintWrapper cw in constraints )
                        {
                            cw.UpdateConstraint( true, dynamicsObjects );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the rigid body as interesting. This means that the 
        /// CenterOfMass display in the simulation will be shown.
        /// </summary>
        private bool m_shouldPlot;
        /// <summary>
        /// The setter prunes dead children and commits.
        /// </summary>
        public bool ShouldPlot
        {
            get { return m_shouldPlot; }
            set { m_shouldPlot = value; SafeCommit( ); }
        }

        /// <summary>
        /// Whether the rigidbody wrapper should be expanded in the tree view or not. 
        /// </summary>
        private bool m_isExpanded;
        /// <summary>
        /// The setter does not commit, so the value reaches the document only with the next commit
        /// from another change.
        /// </summary>
        public bool Expanded
        {
            set { m_isExpanded = value; }
            get { return m_isExpanded; }
        }

        /// <summary>
        /// True as soon as any valid sub body reports true; false when there are none.
        /// </summary>
        public bool GetHierarchicalEnable( DynamicsObjects dos )
        {
            foreach ( SubRigidBodyWrapper srw in SubRigidBodyWrappers )
            {
                if (srw.GetHierarchicalEnable(dos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same any-child rule as GetHierarchicalEnable.
        /// </summary>
        public bool GetHierarchicalDisable( DynamicsObjects dos )
        {
            foreach (SubRigidBodyWrapper srw in SubRigidBodyWrappers)
            {
                if (srw.GetHierarchicalDisable(dos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same enable state to every valid sub body.
        /// </summary>
        public void SetEnable( bool enable, DynamicsObjects dos )
        {
            foreach ( SubRigidBodyWrapper srw in SubRigidBodyWrappers )
            {
                srw.SetEnable( enable, dos );
            }
        }
        
        /// <summary>
        /// Holds one of the MOTIONCONTROL_ constants; the Part constructor starts it at dynamics.
        /// </summary>
        private int m_motionControl;

        /// <summary>
        /// Users of the class can set this boolean to false for sub rigid bodies they don't want associated to 
        /// this rigid body.
        /// </summary>
        /// <param name="removeDeadChildren">If set false, the second call to this method may not return the same count of sub rigid bodies.</param>
        public ICollection<ICustomObject> SubRigidBodies( bool removeDeadChildren = true )
        {
            if ( removeDeadChildren )
            {
                RemoveDeadChildren();
            }
            return m_subRigidBodies;
        }

        /// <summary>
        /// Produces the prefix followed by getRigidBody("name"), with the current Name between the
        /// quotes.
        /// </summary>
        public override string PythonScriptDragDropString()
        {
            return PythonScriptDragDropPrefix + "getRigidBody(\"" + Name + "\")";
        }

        /// <summary>
        /// Builds a new list on each call. Invalid entries and entries without a wrapper are
        /// skipped, and nothing is pruned.
        /// </summary>
        public List<SubRigidBodyWrapper> SubRigidBodyWrappers
        {
            get
            {
                List<SubRigidBodyWrapper> ret = new List<SubRigidBodyWrapper>();
                foreach ( CustomObject cObj in m_subRigidBodies )
                {
                    if ( cObj.IsValid() )
                    {
                        SubRigidBodyWrapper wrapper = CustomWrapper<SubRigidBodyWrapper>.GetWrapper( cObj );
                        if ( wrapper != null )
                        {
                            ret.Add( wrapper );
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// The getter returns the internal array, so edits to it bypass commit. The setter copies
        /// the first three elements of a non-null value, which must have at least three, and
        /// ignores null.
        /// </summary>
        public double[] InitialVelocityAxis
        {
            get { return m_initialVelocityAxis; }
            set
            {
                if ( value != null )
                {
                    // The Stupid AGX API assumes the magnitude of 1. It also normalizes the axis so we don't have to.
                    m_initialVelocityAxis = new double[] { value[0], value[1], value[2] };

                    SafeCommit();
                }
            }
        }

        /// <summary>
        /// The speed is the length of the axis vector; for example, (3,4,0) gives 5.
        /// </summary>
        public double InitialVelocityMagnitude
        {
            get { return Math.Sqrt( m_initialVelocityAxis[0] * m_initialVelocityAxis[0] + m_initialVelocityAxis[1] * m_initialVelocityAxis[1] + m_initialVelocityAxis[2] * m_initialVelocityAxis[2] ); }
        }

        /// <summary>
        /// Same storage rule as InitialVelocityAxis: the first three elements are copied, null is
        /// ignored, and the getter returns the live array.
        /// </summary>
        public double[] InitialAngularVelocityAxis
        {
            get { return m_initialAngularVelocityAxis; }
            set
            {
                if ( value != null )
                {

                    // The Stupid AGX API assumes the magnitude of 1. It also normalizes the axis so we don't have to.
                    m_initialAngularVelocityAxis = new double[] { value[0], value[1], value[2] };

                    SafeCommit();
                }
            }
        }

        /// <summary>
        /// Length of the angular axis vector, computed like InitialVelocityMagnitude.
        /// </summary>
        public double InitialAngularVelocityMagnitude
        {
            get
            {
                return Math.Sqrt( m_initialAngularVelocityAxis[0] * m_initialAngularVelocityAxis[0] +
                                  m_initialAngularVelocityAxis[1] * m_initialAngularVelocityAxis[1] +
                                  m_initialAngularVelocityAxis[2] * m_initialAngularVelocityAxis[2] );
            }
        }

        /// <summary>
        /// This rigid body should render it's center of mass. This should be done instead in simulation controller.
        /// </summary>
        public bool RenderCenter
        {
            // The setter commits even when the value is unchanged.
            get { return m_renderCenter; }
            set
            {
                m_renderCenter = value;
                Commit();
            }
        }

        /// <summary>
        /// Returns true of the RigidBody has been changed matrix.
        /// </summary>
        public bool HasChangedRigidBodyTransform
        {
            // Set by the RigidBodyTransform setter. Only the Part constructor and the Updater
            // clear it in this class.
            get { return m_hasChangedRigidBodyMatrix; }
        }

        /// <summary>
        /// Returns StartTransform while a journal loads, the user's fixed matrix when one is set,
        /// and otherwise the controller's rigid body center, or identity with no controller.
        /// </summary>
        public Matrix GetRigidBodyTransform( DynamicsObjects dos )
        {
            if ( Controller != null && Controller.LoadingJournal )
            {
                return StartTransform;
            }

            if ( m_hasChangedRigidBodyMatrix )
            {
                // The user doesn't want the simulation to set this transform.
                return m_rigidBodyMatrix;
            }
            else
            {
                // The user doesn't care where the rigid body will start. We can set it since we know how all the sub bodies are set.
                return Controller?.MassPropertiesManager.GetRigidBodyCenter( this, dos ) ??
                       Matrix.Identity;
            }
        }

        /// <summary>
        /// Write-only: it stores the matrix, permanently marks it as user-defined, and commits.
        /// </summary>
        public Matrix RigidBodyTransform
        {
            set
            {
                m_rigidBodyMatrix = value;
                m_hasChangedRigidBodyMatrix = true;
                Commit();
            }
        }


        /// <summary>
        /// Returns the stored field with no check on simulation state.
        /// </summary>
        public Matrix RawCurrentTransform
        {
            get { return m_currentTransform; }
        }

        /// <summary>
        /// Gets the current transform loaded to the RigidBody. Only valid during and after simulation. Is the same as GetRigidBodyTransform() otherwise.
        /// </summary>
        public Matrix GetCurrentTransform( DynamicsObjects dos )
        {
            // The controller is looked up through the document rather than this.Controller.
            SimulationController controller = StructureUtils.TryGetSimulationController( Subject.Document );
            if ( controller != null && controller.IsSimulating )
            {
                return m_currentTransform;
            }
            return GetRigidBodyTransform( dos );
        }

        /// <summary>
        /// Invalidates the controller's combined center of mass before committing.
        /// </summary>
        public Matrix CurrentTransform
        {
            set
            {
                m_currentTransform = value;
                var controller = Controller;
                if (controller != null)
                {
                    controller.HasCalculatedCombinedCenterOfMass = false;
                }
                Commit();
            }
        }

        public override void Transform(Matrix trans, bool final)
        {
            // Doesn't do anything. We have overridden this because
            // the default behavior moves all subrigidbodies by the same amount.
            // As this is not the intended behavior we override it.
        }

        /// <summary>
        /// Same as GetMass, with the warning flag discarded.
        /// </summary>
        public double GetMassIgnoreWarnings()
        {
            bool dontCare;
            return GetMass( out dontCare );
        }
        /// <summary>
        /// A user-defined mass wins with no warning. Otherwise PhysicsUtils computes it, or, with
        /// no controller, it falls back to 1 with a warning.
        /// </summary>
        public double GetMass( out bool shouldWarn)
        {
            if ( m_hasUserDefinedMass )
            {
                shouldWarn = false;
                return m_mass;
            }
            else
            {
                SimulationController controller = this.Controller;
                if ( controller != null )
                {
                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects( Subject.Document );
                    return PhysicsUtils.GetMass( this, controller, dos, out shouldWarn );
                }
                else
                {
                    shouldWarn = true;
                    return 1;
                }
            }
        }

        /// <summary>
        /// Write-only: any value, including zero or negative, becomes the user-defined mass, and
        /// the controller totals are invalidated.
        /// </summary>
        public double Mass
        {
            set
            {
                m_mass = value;
                m_hasUserDefinedMass = true;

                if (Controller != null)
                {
                    Controller.HasCalculatedTotalMass = false;
                    Controller.HasCalculatedCombinedCenterOfMass = false;
                }

                Commit();
            }
        }

        /// <summary>
        /// The getter rebuilds the object from the stored components when needed. The object itself
        /// is not serialized, so after a reload only the components remain.
        /// </summary>
        public MassPropertiesMomentum WeightedMassProperties
        {
            get
            {
                UpdateWeightedMassProperies();
                return m_massProperties;
            }

            // A null value resets the stored components to identity, the world frame, zero moments
            // and zero mass.
            set
            {
                m_massProperties = value;
                if (value != null)
                {
                    m_centerOfMass = value.CenterOfMass;
                    m_principalAxes = value.PrincipalAxis;
                    m_principalMoments = value.PrincipalMoments;
                    m_massPropertiesMass = value.Mass;
                }
                else
                {
                    m_centerOfMass = Matrix.Identity;
                    m_principalAxes = Frame.World;
                    m_principalMoments = Vector.Zero;
                    m_massPropertiesMass = 0;
                }
                CommitWithoutDestroyingUpdateState();
            }
        }

        /// <summary>
        /// Ugly way of getting the weighted mass properties.
        /// Since we only save the center of mass, the principal axis and their corresponding inertias, we can create 
        /// a mass properties object locally. If the object is null, we assume that it should be null. This is ugly but works, and feels
        /// better then saving an worthless object in the spaceclaim document.
        /// </summary>
        private void UpdateWeightedMassProperies()
        {
            if ( m_massProperties == null && m_massPropertiesMass > 0 )
            {
                m_massProperties = new MassPropertiesMomentum( m_principalAxes, m_principalMoments, m_massPropertiesMass );
                return;
            }
            // m_massProperties == null && m_massPropertiesMass <= 0 should return null so no need for stupid check.

            if (m_massPropertiesMass == 0) // If there is no mass, whether the mp is null or not does not matter.
            {
                m_massProperties = null;
                return;
            }
            
            // Only a non-null object whose components differ is replaced; a null object with a
            // negative mass stays null.
            if ( m_massProperties?.Equals(m_principalAxes, m_principalMoments, m_massPropertiesMass ) == false )
            {
                m_massProperties = new MassPropertiesMomentum(m_principalAxes, m_principalMoments, m_massPropertiesMass);
            }
            // If the principal axes and vectors are the same as the mass properties, then don't recreate the mass properties.
        }

        /// <summary>
        /// True only when both the mass and the tensor are user-defined.
        /// </summary>
        public bool HasUserDefinedMassProperties
        {
            get { return HasUserDefinedInertiaTensor && HasUserDefinedMass; }
        }

        private bool m_hasUserDefinedMass;
        public bool HasUserDefinedMass
        {
            get { return m_hasUserDefinedMass; }
        }

        /// <summary>
        /// Gets you the inertia tensor assigned to this rigid body.
        /// </summary>
        /// <returns>True if result is accurate.</returns>
        public bool GetInertiaTensor( DynamicsObjects dos, out double[] tensor )
        {
            if ( m_hasUserDefinedInertiaTensor )
            {
                tensor = m_inertiaTensor;
                return true;
            }
            else
            {
                SimulationController controller = Controller;
                double[] inertiaTensor;
                bool ret = PhysicsUtils.GetInertiaTensor( this, controller, dos, out inertiaTensor );
                tensor = inertiaTensor;
                return ret;
            }
        }

        /// <summary>
        /// Stores the array reference as given, with no legality check here, and invalidates the
        /// combined center of mass.
        /// </summary>
        public void SetInertiaTensor( double[] tensor )
        {
            m_inertiaTensor = tensor;
            m_hasUserDefinedInertiaTensor = true;
            if (Controller != null)
            {
                Controller.HasCalculatedCombinedCenterOfMass = false;
            }
            Commit();
        }

        private bool m_hasUserDefinedInertiaTensor;
        public bool HasUserDefinedInertiaTensor
        {
            get { return m_hasUserDefinedInertiaTensor; }
        }

        /// <summary>
        /// The setter invalidates the combined center of mass and commits.
        /// </summary>
        public Vector CenterOfMassOffset
        {
            get { return m_centerOfMassOffset; }
            set
            {
                m_centerOfMassOffset = value;
                var controller = Controller;
                if (controller != null)
                {
                    controller.HasCalculatedCombinedCenterOfMass = false;
                }
                Commit();
            }
        }

        /// <summary>
        /// The offset is added to the translation unrotated. For example, (1,2,0) plus (0,0,0.5)
        /// gives (1,2,0.5).
        /// </summary>
        public Vector GetWorldCenterOfMass( DynamicsObjects dos )
        {
            return GetRigidBodyTransform(dos).Translation + CenterOfMassOffset;
        }

        /// <summary>
        /// This is a confusing name. It is the transformation matrix that moves it to it's initial position.
        /// </summary>
        public Matrix StartTransform
        {
            // Commits only when the value actually changes.
            get { return m_startTransform; }
            set
            {
                if ( m_startTransform != value )
                {
                    m_startTransform = value;
                    Commit();
                }
            }
        }

        /// <summary>
        /// This is a confusing name. Gets the transformation matrix that moves it from it's initial position.
        /// </summary>
        public Matrix InitialToCurrent
        {
            // Reading it has a side effect: when a controller exists and is not simulating, the
            // field is reset to identity. With no controller, the stored value is returned.
            get
            {
                if (Controller != null && !Controller.IsSimulating)
                {
                    m_initialToCurrent = Matrix.Identity;
                }
                return m_initialToCurrent;
            }
            // Private due to confusing nature of this transformation.
        }

        private void SetInitialToCurrent(Matrix m)
        {
            m_initialToCurrent = m;
        }

        /// <summary>
        /// Alive only when the base is alive, KillIt has not been called, and the unpruned child
        /// list is not empty.
        /// </summary>
        protected override bool IsAlive
        {
            get { return base.IsAlive && m_isAlive && !IsEmpty( false ); }
        }

        // Should only be called during and directly after simulation.
        [NonSerialized]
        Dictionary<IDocObject, UpdateState> m_cachedUpdateStates = new Dictionary<IDocObject, UpdateState>();

        /// <summary>
        /// Only as fresh as the last IsBoundingBoxCacheValid check; it starts empty.
        /// </summary>
        [NonSerialized]
        private Box m_cachedBox = Box.Empty;

        /// <summary>
        /// Obsolete flags, read only by the 23-to-24 Updater step.
        /// </summary>
        [Obsolete("Use m_hasUserDefinedMass instead.")]
        private bool m_hasChangedMass;
        [Obsolete("Use m_hasUserDefinedInertiaTensor instead.")]
        private bool m_hasChangedInertiaTensor;

        // Assumes all these variables are not null.
        #region internal values
        private static int m_numGenerated = 1;

        /// <summary>
        /// Since the 1.1.12-to-1.1.13 migration, the vector's length carries the speed.
        /// </summary>
        private double[] m_initialVelocityAxis;
        /// <summary>
        /// Set to 0 by the Part constructor; the migration folds the stored value into the axis.
        /// </summary>
        private double m_initialVelocityMagnitude;
        private double[] m_initialAngularVelocityAxis;
        private double m_initialAngularVelocityMagnitude;

        // Inertia tensor as defined by OpenMAT.
        private double[] m_inertiaTensor;
        /// <summary>
        /// Used only when m_hasUserDefinedMass is true.
        /// </summary>
        private double m_mass;

        // Center of mass of Geometry and mass according to this class.
        private Vector m_centerOfMassOffset;

        // This is the start value of the Rigid Body Matrix. By default it is the center of mass.
        private Matrix m_rigidBodyMatrix = Matrix.Identity;

        // This is the transformation that moves it to relation to the rigid body position.
        private Matrix m_startTransform = Matrix.Identity;
        // This is the transformation that moves it to the simulation.
        private Matrix m_initialToCurrent = Matrix.Identity;
        /// <summary>
        /// Set through CurrentTransform, and returned by GetCurrentTransform while simulating.
        /// </summary>
        private Matrix m_currentTransform = Matrix.Identity;

        /// <summary>
        /// True once the user fixes the start matrix, which PushTransform then keeps in sync.
        /// </summary>
        private bool m_hasChangedRigidBodyMatrix;

        /// <summary>
        /// Cleared by KillIt; feeds IsAlive.
        /// </summary>
        private bool m_isAlive;

        #region Rendering
        /// <summary>
        /// Built lazily by GetRenderShape and cleared by ResetTemporarySettings.
        /// </summary>
        [NonSerialized]
        private Graphic m_customRendering;
        /// <summary>
        /// Toggled by RenderCenter, which commits.
        /// </summary>
        private bool m_renderCenter;
        // Cache meshes for large performance increase.
        [NonSerialized]
        private static MeshPrimitive m_x_mesh;
        /// <summary>
        /// Like m_x_mesh, these static meshes are shared by all instances and built once on first
        /// use.
        /// </summary>
        [NonSerialized]
        private static MeshPrimitive m_y_mesh;
        [NonSerialized]
        private static MeshPrimitive m_z_mesh;
        [NonSerialized]
        private static MeshPrimitive m_origo_mesh;
        [NonSerialized]
        private static MeshPrimitive m_vector_mesh;
        #endregion
        /// <summary>
        /// Not serialized; rebuilt from the four fields below by UpdateWeightedMassProperies.
        /// </summary>
        [NonSerialized]
        private MassPropertiesMomentum m_massProperties;
        /// <summary>
        /// Written by the WeightedMassProperties setter from the assigned object, or identity for
        /// null.
        /// </summary>
        private Matrix m_centerOfMass;
        /// <summary>
        /// Principal axes frame; used with the moments and mass to rebuild the mass properties.
        /// </summary>
        private Frame m_principalAxes;
        /// <summary>
        /// Principal moments; zero when null mass properties are assigned.
        /// </summary>
        private Vector m_principalMoments;
        /// <summary>
        /// A value of 0 makes the rebuilt mass properties null.
        /// </summary>
        private double m_massPropertiesMass;

        #endregion

        #region Motion control
        /// <summary>
        /// User specifies that it should be affected by the forces in the world.
        /// </summary>
        public bool HasDefaultMotionControl
        {
            // True only for the dynamics value; kinematic and static are not default.
            get
            {
                return MotionControl == MOTIONCONTROL_DYNAMICS;
            }
        }
        #endregion

        #region Velocity
        /// <summary>
        /// True when every axis component equals zero within the length tolerance, which also means
        /// a zero speed.
        /// </summary>
        public bool HasDefaultInitialVelocity
        {
            get
            {
                return Accuracy.EqualLengths( InitialVelocityAxis[0], 0 )
                           && Accuracy.EqualLengths( InitialVelocityAxis[1], 0 )
                           && Accuracy.EqualLengths( InitialVelocityAxis[2], 0 );
            }
        }
        /// <summary>
        /// User doesn't specify the angular velocity.
        /// </summary>
        public bool HasDefaultAngularVelocity
        {
            // True when every component is zero within tolerance, or when the computed length is
            // zero within tolerance.
            get { return ( Accuracy.EqualLengths( InitialAngularVelocityAxis[0], 0 )
                           && Accuracy.EqualLengths( InitialAngularVelocityAxis[1], 0 )
                           && Accuracy.EqualLengths( InitialAngularVelocityAxis[2], 0 ) )
                           || Accuracy.EqualLengths( InitialAngularVelocityMagnitude, 0 ); }
        }
        #endregion
        #endregion

        #region Updater
        /// <summary>
        /// Each step edits the wrapper's stored fields for one data version change; Commit
        /// delegates to the wrapper.
        /// </summary>
        public class Updater : VersionUtils.Updater<RigidBodyWrapper>
        {
            public override void Commit()
            {
                m_wrapper.Commit();
            }

            public override void UpdateFrom_1_1_0_to_1_1_1( Document document )
            {
                // Treats every body from that version as not having a user-fixed matrix.
                m_wrapper.m_hasChangedRigidBodyMatrix = false;
            }

            public override void UpdateFrom_1_1_1_to_1_1_2( Document document )
            {
                // Clears both user-defined flags, so mass and tensor are computed again.
                m_wrapper.m_hasUserDefinedMass = false;
                m_wrapper.m_hasUserDefinedInertiaTensor = false;
            }

            public override void UpdateFrom_1_1_11_to_1_1_12( Document document )
            {
                // Moves the old stored name onto the custom object.
                m_wrapper.Subject.Name = m_wrapper.m_name;
            }

            public override void UpdateFrom_1_1_12_to_1_1_13( Document document )
            {
                // Folds the magnitude into the axis; for example, axis (0,0,1) with magnitude 2
                // becomes (0,0,2). Angular velocity follows the same rule below.
                double[] axis = m_wrapper.m_initialVelocityAxis;
                double mag = m_wrapper.m_initialVelocityMagnitude;
                m_wrapper.m_initialVelocityAxis = new[] { axis[0] * mag, axis[1] * mag, axis[2] * mag };

                axis = m_wrapper.m_initialAngularVelocityAxis;
                mag = m_wrapper.m_initialAngularVelocityMagnitude;
                m_wrapper.m_initialAngularVelocityAxis = new[] { axis[0] * mag, axis[1] * mag, axis[2] * mag };
            }

            public override void UpdateFrom_23_to_24(Document document)
            {
                // Copies only a true old flag, so a flag already set is never cleared.
                if (m_wrapper.m_hasChangedMass)
                {
                    m_wrapper.m_hasUserDefinedMass = m_wrapper.m_hasChangedMass;
                }

                if (m_wrapper.m_hasChangedInertiaTensor)
                {
                    m_wrapper.m_hasUserDefinedInertiaTensor = m_wrapper.m_hasChangedInertiaTensor;
                }
            }
        }
        #endregion
    }
}
