using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using static SelsaTo.DynamicsObjects;

namespace SelsaTo.Wrappers.V1
{
    public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
    {
        // arrow that is used to visualize the chain side in a constraint
        public static Primitive CreateArrowPrimitive()
        {
            // Each mesh is parsed from its embedded OBJ resource once and cached in a static
            // field. Later calls return the same primitive instance.
            if (m_arrow_mesh != null)
                return m_arrow_mesh;

            using (new TimedLog(null, LogLevel.Info, nameof(CreateArrowPrimitive)))
            {
                string graphics = Encoding.ASCII.GetString(Properties.Resources.constraintArrow);
                MeshReader builder = new MeshReader();
                m_arrow_mesh = builder.CreateGraphicsFromObj(graphics, Properties.Resources.Constraint3dModelScaling);
            }

            return m_arrow_mesh;
        }
        public static Primitive CreateConveyorDirectionConePrimive()
        {
            if (m_smaller_arrow_mesh != null)
                return m_smaller_arrow_mesh;

            string graphics = Encoding.ASCII.GetString(Properties.Resources.Cone);
            MeshReader builder = new MeshReader();
            // The cone is 0.75 times the shared constraint model scale, so it draws smaller than
            // the chain arrow.
            m_smaller_arrow_mesh = builder.CreateGraphicsFromObj(graphics, 0.75 * Properties.Resources.Constraint3dModelScaling);

            return m_smaller_arrow_mesh;
        }

        // Spring that is used for visualizing SpringConstraints
        public static Primitive CreateSpringPrimitive()
        {
            if (m_spring_mesh != null)
                return m_spring_mesh;

            using (new TimedLog(null, LogLevel.Info, nameof(CreateSpringPrimitive)))
            {
                string graphics = Encoding.ASCII.GetString(Properties.Resources.LinarSpring);
                // This fixed scale of 10 does not follow Constraint3dModelScaling.
                double scale = 10;
                MeshReader builder = new MeshReader();
                m_spring_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_spring_mesh;
        }

        //the arrows that are used for visualizing the angular constraint joint
        public static Primitive CreateRotateArrowPrimitive()
        {
            if (m_rotatedArrow_mesh != null)
                return m_rotatedArrow_mesh;

            using (new TimedLog(null, LogLevel.Info, nameof(CreateRotateArrowPrimitive)))
            {
                string graphics = Encoding.ASCII.GetString(Properties.Resources.rotateArrow);
                double scale = Properties.Resources.Constraint3dModelScaling;
                MeshReader builder = new MeshReader();
                m_rotatedArrow_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_rotatedArrow_mesh;
        }

        // mesh visualised in the lock joint
        public static Primitive CreateLockPrimitive()
        {
            if (m_lock_mesh != null)
                return m_lock_mesh;
            using (new TimedLog(null, LogLevel.Info, nameof(CreateLockPrimitive)))
            {

                string graphics = Encoding.ASCII.GetString(Properties.Resources.LockMesh);
                double scale = 3;
                MeshReader builder = new MeshReader();
                m_lock_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_lock_mesh;
        }

        // mesh visualised in the ball joint
        public static Primitive CreateBallJointPrimitive()
        {
            if (m_ball_joint_mesh != null)
                return m_ball_joint_mesh;
            using (new TimedLog(null, LogLevel.Info, nameof(CreateBallJointPrimitive)))
            {

                string graphics = Encoding.ASCII.GetString(Properties.Resources.balljoint2);
                double scale = 3;
                MeshReader builder = new MeshReader();
                m_ball_joint_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_ball_joint_mesh;
        }

        // small mesh of an X marker
        public static Primitive CreateXPrimitive()
        {
            if (m_x_mesh != null)
                return m_x_mesh;
            using (new TimedLog(null, LogLevel.Info, "CreateConstraintXPrimitive"))
            {

                string graphics = Encoding.ASCII.GetString(Properties.Resources.XMesh);
                double scale = 3;
                MeshReader builder = new MeshReader();
                m_x_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_x_mesh;
        }

        // small mesh of a Y marker
        public static Primitive CreateYPrimitive()
        {
            if (m_y_mesh != null)
                return m_y_mesh;
            using (new TimedLog(null, LogLevel.Info, "CreateConstraintYPrimitive"))
            {
                string graphics = Encoding.ASCII.GetString(Properties.Resources.YMesh);
                double scale = 3;
                MeshReader builder = new MeshReader();
                m_y_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_y_mesh;
        }

        // small mesh of a Z marker
        public static Primitive CreateZPrimitive()
        {
            if (m_z_mesh != null)
                return m_z_mesh;
            using (new TimedLog(null, LogLevel.Info, "CreateConstraintZPrimitive"))
            {

                string graphics = Encoding.ASCII.GetString(Properties.Resources.ZMesh);
                double scale = 3;
                MeshReader builder = new MeshReader();
                m_z_mesh = builder.CreateGraphicsFromObj(graphics, scale);
            }

            return m_z_mesh;
        }

        // visualization primitive for a line
        CurvePrimitive CreateLinePrimitive(Point start, Point end)
        {
            return CurvePrimitive.Create(CurveSegment.Create(start, end));
        }


        // Get the parameters for the point + alpha * p intersecting the line k + beta * l
        bool findIntersectionParameters(agx.Vec3 p, agx.Vec3 q, agx.Vec3 k, agx.Vec3 l, out double alpha, out double beta)
        {
            // Cyclic index table, so p1[i + 1] and p1[i + 2] are the two axes other than i (0
            // gives 1,2; 1 gives 2,0; 2 gives 0,1) without any modulo.
            int[] p1 = { 0, 1, 2, 0, 1 };
            agx.Vec3 u = q - p;

            double max_val = 0, tmp;
            int i, loc = 0, n_zero = 0;
            double tmp_a, tmp_b;
            // Each pass takes one 2x2 minor of the direction pair k, l, which is one component of
            // their cross product. The largest minor is kept as the pivot so the later division
            // uses the best-conditioned pair of axes.
            for (i = 0; i < 3; i++)
            {
                int ii1, ii2;
                ii1 = p1[i + 1];
                ii2 = p1[i + 2];
                tmp = -k[ii1] * l[ii2] + k[ii2] * l[ii1];
                if (Math.Abs(tmp) > Math.Abs(max_val))
                {
                    max_val = tmp;
                    loc = i;
                }
                // 1.1920928955078125e-07 is the single-precision machine epsilon (2^-23). A minor
                // below it counts as zero, and three of them mean k and l are parallel or
                // zero-length.
                if (Math.Abs(tmp) < 1.1920928955078125e-07) n_zero++;
            }
            alpha = 0;
            beta = 0;
            // On the parallel case both outputs stay 0 and the method returns false before any
            // division, so max_val is never zero at the division below.
            if (n_zero == 3)
            {
                return false;
            }

            tmp_a = 1.0 / max_val;

            int i1, i2;
            i1 = p1[loc + 1];
            i2 = p1[loc + 2];

            // Cramer's rule on the two pivot axes gives alpha and beta. These two axes alone
            // always fit, so the remaining axis is checked separately.
            alpha = (-u[i1] * l[i2] + u[i2] * l[i1]) * tmp_a;
            beta = (k[i1] * u[i2] - k[i2] * u[i1]) * tmp_a;

            // v is the residual on the third axis, loc. The return value is only whether it
            // stays within 1e-6, so a caller gets no other information about how far off that axis is.
            double v = k[loc] * alpha - l[loc] * beta - u[loc];
            tmp_b = 1E-6;
            return Math.Abs(v) <= tmp_b;
        }

        void TempLineTransform(Matrix transformation)
        {
            // Only the temporary copies move. m_start and m_end stay as they were, so a preview
            // can be dropped.
            m_tempStart = transformation * m_start;
            m_tempEnd = transformation * m_end;
        }
        void LineTransform(Matrix transformation)
        {
            m_start = transformation * m_start;
            m_end = transformation * m_end;
            // After a permanent move the temporary copies are synced, so the next preview starts
            // from the new line.
            DuplicateStartEnd();
        }

        void DuplicateStartEnd()
        {
            m_tempStart = m_start;
            m_tempEnd = m_end;
        }

        public static double ComplianceToElasticity(double compliance)
        {
            // Zero compliance means a perfectly stiff joint, so it maps to infinite elasticity.
            // For example, a compliance of 0.01 gives 100.
            if (compliance == 0)
                return double.PositiveInfinity;
            else
                return 1.0 / compliance;
        }
        public static double ElasticityToCompliance(double elasticity)
        {
            // Both infinities map back to compliance 0, so
            // ElasticityToCompliance(ComplianceToElasticity(0)) stays 0. A finite value
            // round-trips through 1/x.
            if (double.IsPositiveInfinity(elasticity) || double.IsNegativeInfinity(elasticity))
                return 0;
            else
                return 1.0 / elasticity;
        }

        // Gets operations, either based on whether the sequence editor is enabled or if the check is forced
        // this base on whether the SequenceEditorEnabled bool is set true or if it is forced.
        /// <param name="force"> An optional variable used to 'Force' the operations to be considered.</param>
        /// <returns> Returns a list of ConstraintWrapper.Operation objects that represent all operations
        /// both considered forced and enabled. </returns>
        public List<ConstraintWrapper.Operation> GetOperations(bool force = false)
        {
            // When the sequence editor is disabled and force is false, an empty list is returned
            // rather than null, so callers can iterate without a check.
            if (SequenceEditorEnabled || force)
            {
                List<ConstraintWrapper.Operation> ops = new List<ConstraintWrapper.Operation>();
                // The sequence lists are parallel, so index i must exist in every one of them. Any
                // add or remove has to keep all six lists the same length.
                for (int i = 0; i < m_sequenceAttributes.Count; i++)
                {
                    ops.Add(new ConstraintWrapper.Operation()
                    {
                        Index = i,
                        Attribute = m_sequenceAttributes[i],
                        // The time value is based on the method of using the .Max() value, so the largest value of the time or zero is used
                        Time = Math.Max(m_sequenceTimes[i], 0),
                        Value = m_sequenceValues[i],
                        SecondaryValue = m_sequenceSecondaryValues[i],
                        UseState = m_sequenceUseStates[i]
                    });
                }
                return ops;
            }
            else
                return new List<ConstraintWrapper.Operation>();
        }

        /// <summary>
        /// Gets all of the operations of a given attribute type.
        /// </summary>
        /// <param name="attribute"> The attribute index in the 'Attributes' file.</param>
        /// <returns> A list of Constraint Operations for the given attribute. Potentialy never being performed. </returns>
        public List<ConstraintWrapper.Operation> GetOperations(int attribute)
        {
            // This overload has no force flag. With the editor disabled it always returns an empty
            // list, even when entries for the attribute exist.
            if (SequenceEditorEnabled)
            {
                List<ConstraintWrapper.Operation> ops = new List<ConstraintWrapper.Operation>();
                for (int i = 0; i < m_sequenceAttributes.Count; i++)
                {
                    if (m_sequenceAttributes[i] == attribute)
                    {
                        ops.Add(new ConstraintWrapper.Operation()
                        {
                            Index = i,
                            Attribute = m_sequenceAttributes[i],
                            // The time value is based on the method of using the .Max() value, so the largest value of the time or zero is used
                            Time = Math.Max(m_sequenceTimes[i], 0),
                            Value = m_sequenceValues[i],
                            SecondaryValue = m_sequenceSecondaryValues[i],
                            UseState = m_sequenceUseStates[i]
                        });
                    }
                }
                return ops;
            }
            else
                return new List<ConstraintWrapper.Operation>();
        }

        //Gets a specific operation at a given Index.
        public ConstraintWrapper.Operation GetOperation(int index)
        {
            // Returns null when the editor is disabled or the index is at or past the end of the
            // list. Callers must handle null here, unlike GetOperations.
            if (m_sequenceAttributes.Count > index && SequenceEditorEnabled)
                return new ConstraintWrapper.Operation()
                {
                    Index = index,
                    Attribute = m_sequenceAttributes[index],
                    // The time value is based on the method of using the .Max() value, so the largest value of the time or zero is used
                    Time = Math.Max(m_sequenceTimes[index], 0),
                    Value = m_sequenceValues[index],
                    SecondaryValue = m_sequenceSecondaryValues[index],
                    UseState = m_sequenceUseStates[index]
                };
            return null;
        }

        /// <summary>
        /// The function to get the value of an attribute or a control value that has been set at a specified during simulation.
        /// </summary>
        /// <param name="time"> The steps needed to get the value of a specified control.</param>
        /// <param name="valueAtT0"> The default value of the control. If there are now values that
        /// have been set for this control.</param>
        /// <param name="attribute"> The list index of the controlvalue.</param>
        /// <returns>The vlaue of the requested operation. The operation listed in valueAtT0 is the default
        /// operation if no values have been set.</returns>
        private double GetValueAtTime(double time, double valueAtT0, int attribute)
        {
            // Only entries with a time strictly greater than 0 and strictly less than the
            // requested time can win. An entry at exactly 0, or at exactly the requested time,
            // never replaces valueAtT0.
            double value = valueAtT0;
            double max = 0;
            for (int i = 0; i < m_sequenceTimes.Count; i++)
            {
                // The latest earlier time wins. When several entries share a time, the first one
                // in list order is kept, because the test is strictly greater than max. For
                // example, entries (1.0 -> 5) and (2.0 -> 7) give 7 at time 2.5, 5 at time 2.0 and
                // valueAtT0 at time 1.0.
                if (m_sequenceAttributes[i] == attribute && m_sequenceTimes[i] < time && m_sequenceTimes[i] > max)
                {
                    value = m_sequenceValues[i];
                    max = m_sequenceTimes[i];
                }
            }
            return value;
        }

        /// <summary>
        /// Gets the value of an attribute set or the control value at a specified time in the simulation.
        /// This function also take into account the an attributes behavior with regards to the rotational and translational DOF. An example would be, 
        /// Linear Locking has a different Index ID then Rotational because the tracked ID changes as the constraint joint dynamically changes DOF. For uniformity,
        /// we have this funciton that keeps track of the end ID.
        /// </summary>
        /// <param name="time"> The steps needed to get the value of a specified control.</param>
        /// <param name="valueAtT0"> The default value of the control. If there are now values that
        /// have been set for this control.</param>
        /// <param name="attribute"> The first ID of the attribute.</param>
        /// <param name="ifPrismatic"> The second ID of the attribute, assuming the constraint joint behavior is Prismatic.</param>
        /// <param name="ifHinge">The third ID of the attribute, assuming the constraint joint behavior is Hinge.</param>
        /// <returns>The vlaue of the requested operation. The operation listed in valueAtT0 is the default
        /// operation if no values have been set.</returns>
        private double GetValueAtTime(double time, double valueAtT0, int attribute, int ifPrismatic, int ifHinge)
        {
            double value = valueAtT0;
            double max = 0;
            for (int i = 0; i < m_sequenceTimes.Count; i++)
            {
                // && binds tighter than ||. This reads as: the shared id, or ifPrismatic on a
                // Prismatic joint, or ifHinge on any other type. For a non-Prismatic type the
                // ifHinge id applies even when the joint is not a Hinge.
                if (m_sequenceAttributes[i] == attribute || (m_type == ConstraintType.PRISMATIC && m_sequenceAttributes[i] == ifPrismatic || ((m_type != ConstraintType.PRISMATIC) && m_sequenceAttributes[i] == ifHinge)))
                {
                    if (m_sequenceTimes[i] < time && m_sequenceTimes[i] > max)
                    {
                        value = m_sequenceValues[i];
                        max = m_sequenceTimes[i];
                    }
                }
            }
            return value;
        }

        public static string DefaultDisplayName { get { return Properties.Resources.DefaultConstraintName; } }

        // Getter for the image list representation for point to point constraint joint behavior
        public static Image[] ImageList
        {
            get
            {
                // The first six entries follow the CType order. Entries 6-8 are the motor images
                // that UpdateDisplayImage picks with type + 6.
                Image[] images = new[] { Properties.Resources.Hinge16x16Image,
                    Properties.Resources.Prismatic16x16Image,
                    Properties.Resources.Cylindrical16x16Image,
                    Properties.Resources.Lock16x16Image,
                    Properties.Resources.Ball16x16Image,
                    Properties.Resources.LinearSpring16x16Image,
                    Properties.Resources.HingeMotor16x16Image,
                    Properties.Resources.PrismaticMotor16x16Image,
                    Properties.Resources.CylindricalMotor16x16Image };

                return images;
            }
        }

        // The list of constraint joint behavior names
        // Used a lot when calculating attributes
        public static string[] NameList
        {
            get
            {
                // The order must match the CType numbering (0 Hinge ... 5 Distance) and
                // AgXNameList, because all three are indexed by the same type value.
                return new[] {Properties.Resources.HingeType, Properties.Resources.PrismaticType,
                        Properties.Resources.CylindricalType, Properties.Resources.LockType,
                        Properties.Resources.BallJointType, Properties.Resources.DistanceType };
            }
        }

        // The list of the AgX namespaces for the constraint joint name behaviors
        public static string[] AgXNameList
        {
            get
            {
                // Same order as NameList, so index n gives the AgX class name for CType n.
                return new[] {"Hinge", "Prismatic", "CylindricalJoint",
                    "LockJoint", "BallJoint", "DistanceJoint" };
            }
        }

        // The offset the model is placed by - used when visualising the joint
        public double Offset
        {
            get
            {
                // Once the joint has moved from its original place, a fixed 0.5 is returned and
                // the stored offset is ignored. The setter still stores and commits the value.
                if (m_hasMovedFromOriginal)
                    return 0.5;
                return m_offset;
            }
            set
            {
                m_offset = value;
                Commit();
            }
        }

        // Getter and Setter for the variable m_isRigid.
        // Also checks that the constraint joint type is not a Distance Joint.
        public bool IsRigid
        {
            get
            {
                // A Distance (spring) joint is never reported as rigid, whatever m_isRigid holds.
                return m_isRigid && CType != ConstraintType.DISTANCE;
            }
            set
            {
                // Commit runs only on a real change, to avoid needless document writes.
                if (m_isRigid != value)
                {
                    m_isRigid = value;
                    Commit();
                }
            }
        }

        // The threshold of when the constraint joint has been violated, based on
        // the method 'ConvertToThreshold'
        public double ViolationThreshold
        {
            get
            {
                return ConvertToThreshold( ViolationTolerance );
            }
        }

        // The violation tolerance of the constraint joint
        public int ViolationTolerance
        {
            get
            {
                return m_violationTolerance;
            }
            set
            {
                if (m_violationTolerance != value)
                {
                    m_violationTolerance = value;
                    Commit();
                }
            }
        }
        // Whether or not to show the graph when a constraint joint is violated
        public bool ShouldPlot
        {
            get
            {
                return m_shouldPlot;
            }
            set
            {
                m_shouldPlot = value;
            }
        }
        // The old name of the constraint joint. Used to
        // check the name is changed in the EditControl Window
        public string OldName
        {
            get
            {
                return m_oldName;
            }
            set
            {
                if (m_oldName != value)
                {
                    m_oldName = value;
                    // The name change is committed without resetting the update state, so an edit
                    // in progress is not marked as changed by renaming.
                    CommitWithoutDestroyingUpdateState();
                }
            }
        }

        // Bool to check whether or not the constraint joint has
        // been expanded in the tree control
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

        // Getter and Setter for the Name of the constraint joint
        // Gets the Name internally through the SpaceClaim API's 
        // wrapper information
        public string Name
        {
            get
            {
                //We know that these constraints are on IDocObjects we made not ones from the API
                return ((IDocObject)Subject).Name;
            }
            set
            {
                // An empty name is ignored so the document object never ends up unnamed. The write
                // needs the document unlocked.
                if (value != "")
                {
                    using (new ScopeDocumentUnlocker(Controller))
                        ((IDocObject)Subject).Name = value;
                }
            }
        }
        public bool IsViolated(DynamicsObjects dos)
        {
            if (CType == ConstraintType.DISTANCE)
            {
                // Springs count as violated on any exact inequality between resting and current
                // length. No tolerance is applied.
                return !(RestingLength == CurrentLength);
            }
            // Returns true if the Transformation has been changed
            return BaseHookTransformation != GetTransformation(dos) || AttachHookTransformation != GetTransformation(dos);
        }

        // Resets the hooks to the current transformation, or the resting length of a spring to its current length
        public void ResetPositions(DynamicsObjects dos, bool resetDistance)
        {
            // For springs with resetDistance set, only the resting length changes and the hooks
            // are left alone. With resetDistance false, a spring falls through to the hook reset
            // below.
            if (CType == ConstraintType.DISTANCE && resetDistance)
            {
                RestingLength = CurrentLength;
                return;
            }

            HookWrapper baseHook = DynamicsCustomWrapper<HookWrapper>.TryGetWrapper(GetBaseHook(true), false);
            if (baseHook != null)
                baseHook.SetTransform(GetTransformation(dos), true, true, true);

            HookWrapper attachHook = DynamicsCustomWrapper<HookWrapper>.TryGetWrapper(GetAttachHook(true), false);
            if (attachHook != null)
            {
                // The attach hook is first placed at the joint transformation. The rotation below
                // is read from AttachHookTransformation after this call, and only then is the
                // linear and angular displacement composed on top.
                attachHook.SetTransform(GetTransformation(dos), true, false, true);
                Matrix translation = GetLinearPositionTranslationMatrix();
                Matrix rotation = GetAngularPositionRotationMatrix(AttachHookTransformation);
                attachHook.SetTransform(translation * rotation * GetTransformation(dos), true, true, true);
            }
        }

        // Gets rid of the linear and angular displacements that are created
        // As a type of bug fix, or service in determining whether the constraint was 
        // violated. These displacements are assigned to zero.
        public void ResetLinearAndAngularPosition()
        {
            // The winding number is cleared together with the angle, so the tracked rotation
            // restarts from zero rather than from a previous full turn.
            m_angularWindingNumber = 0;
            LinearPosition = 0;
            AngularPosition = 0;
        }
        // The design object that the constraint follows, resolved from its moniker
        public IDocObject DesignToFollow
        {
            get
            {
                if (m_designToFollow == null)
                {
                    // The moniker is resolved once and then cached. Setting the property refreshes
                    // both the object and its moniker.
                    m_designToFollow = ConversionUtils.ConvertMoniker<IDocObject>(m_designToFollowMoniker, ((DocObject)Subject).Document, true);
                }
                return m_designToFollow;
            }
            set
            {
                m_designToFollow = value;
                // The moniker string is stored alongside the object so that it can be resolved
                // again after the cached object is lost.
                m_designToFollowMoniker = m_designToFollow.Moniker.ToString();
            }
        }

        // In the create constraints window the 'Base' selector textbox
        public IComponent Base
        {
            get
            {
                // Base and Attachment swap only when Flipped is set and the attached node has
                // already been resolved. Otherwise Flipped has no effect here.
                if (Flipped && m_attachedNode != null)
                {
                    if (m_attachedNode == null && m_attachedNodeMoniker != "")
                        m_attachedNode = ConversionUtils.ConvertMoniker<IComponent>(m_attachedNodeMoniker, ((DocObject)Subject).Document, true);
                    return m_attachedNode;
                }
                else
                {
                    if (m_baseNode == null)
                        m_baseNode = ConversionUtils.ConvertMoniker<IComponent>(m_baseNodeMoniker, ((DocObject)Subject).Document, true);
                    return m_baseNode;
                }
            }
        }

        // This is in the Create Constraints Window
        public IComponent Attachment
        {
            get
            {
                if (Flipped && m_attachedNode != null)
                {
                    if (m_baseNode == null)
                        m_baseNode = ConversionUtils.ConvertMoniker<IComponent>(m_baseNodeMoniker, ((DocObject)Subject).Document, true);
                    return m_baseNode;
                }
                else
                {
                    // An empty moniker means there is no attachment, so the lookup is skipped and
                    // null is returned.
                    if (m_attachedNode == null && m_attachedNodeMoniker != "")
                        m_attachedNode = ConversionUtils.ConvertMoniker<IComponent>(m_attachedNodeMoniker, ((DocObject)Subject).Document, true);
                    return m_attachedNode;
                }
            }
        }
        public RigidBodyWrapper GetRigidBodyBase(DynamicsObjects dos)
        {
            if (dos == null)
                return null;

            // Returns null when there is no DynamicsObjects or when the base component maps to no
            // rigid body, for example a static part.
            var sub = dos.GetSubRigidBodyFromComponent(Base);
            if (sub == null)
                return null;

            return dos.GetRigidBodyWrapperFromSubRigidBody(sub);
        }
        public RigidBodyWrapper GetRigidBodyAttachment(DynamicsObjects dos)
        {
            if (dos == null)
                return null;
            var sub = dos.GetSubRigidBodyFromComponent(Attachment);
            if (sub == null)
                return null;

            return dos.GetRigidBodyWrapperFromSubRigidBody(sub);
        }

        // Allows the constraintWrapper to be dragged and dropped to the python
        public override string PythonScriptDragDropString()
        {
            // An unlisted type appends no getter name. The result looks like
            // <prefix>getHingeJoint("Name").
            string s = PythonScriptDragDropPrefix;
            switch (m_type)
            {
                case ConstraintType.BALL:
                    s += "getBallJoint";
                    break;
                case ConstraintType.CYLINDRICAL:
                    s += "getCylindricalJoint";
                    break;
                case ConstraintType.DISTANCE:
                    s += "getSpringJoint";
                    break;
                case ConstraintType.HINGE:
                    s += "getHingeJoint";
                    break;
                case ConstraintType.LOCK:
                    s += "getLockJoint";
                    break;
                case ConstraintType.PRISMATIC:
                    s += "getPrismaticJoint";
                    break;
            }

            return s + "(\"" + Name + "\")";
        }

        // Getter for the component of the DOS
        public IComponent Component
        {
            get
            {
                if (m_component == null)
                    m_component = ConversionUtils.ConvertMoniker<IComponent>(m_componentMoniker, ((DocObject)Subject).Document, true);
                return m_component;
            }
        }

        // After a constraint has been initally made the 'UpdateState' of the
        //constraint joint is the behavior after finished the constraint joint.
        private UpdateState AttachmentUpdateState
        {
            get
            {
                // A missing or empty stored string reads as UpdateState.Empty, not as a parse
                // failure.
                if (String.IsNullOrEmpty(m_attachmentUpdateStateString))
                    return UpdateState.Empty;
                else
                    return UpdateState.FromString(m_attachmentUpdateStateString);
            }

            set
            {
                m_attachmentUpdateStateString = value.ToString();
            }
        }

        // Gets the enable boolean of the ConstraintWrapper objects
        public bool GetHierarchicalEnable(DynamicsObjects dos = null)
        {
            // The dos argument is unused, so this is the joint's own flag only, without parent or
            // sequence state.
            return m_isEnabled;
        }

        // Gets the enable boolean and checks if the behaviors are enabled before returning
        // this is a more dynamic implementation due to the fact behaviors can change based on what
        // DOF are moving.
        bool EnableWithAttribute(bool enabled, int attribute)
        {
            // An attribute counts as enabled when the static flag is set, or when any sequence
            // entry for that attribute holds a true value. The entry's time is ignored, so a
            // switch-on scheduled late still makes this true from the start.
            if (enabled)
                return true;
            else
            {
                for (int i = 0; i < m_sequenceAttributes.Count; i++)
                {
                    if (m_sequenceAttributes[i] == attribute && BoolAttribute.Convert(m_sequenceValues[i]))
                        return true;
                }
                return false;
            }
        }
        bool IsEnabledWithAttribute
        {
            get
            {
                // 17 is the attribute id used for the sequenced enable of the whole joint.
                return EnableWithAttribute(m_isEnabled, SequenceAttributes.GENERAL_ENABLED);
            }
        }

        // Setter for the enable boolean in the ConstraintWrapper objects
        public bool Enable
        {
            set
            {
                m_isEnabled = value;
                Commit();
            }
        }
        public bool CollisionEnable
        {
            get
            {
                return m_isCollisionEnabled;
            }
            set
            {
                m_isCollisionEnabled = value;
                Commit();
            }
        }

        // Getter and Setter for the constraint type
        // numbers in order are,
        // {0 = Hinge, 1 = Prismatic, 2 = Cylindrical, 3 = Lock, 4 = Ball, 5 = Distance }
        public int CType
        {
            get
            {
                return m_type;
            }
            set
            {
                // Both names are looked up before m_type changes, because NameFromType(m_type) has
                // to see the old type. If the current name does not contain the old type name,
                // Replace leaves it unchanged.
                string oldName = NameFromType(m_type);
                string newName = NameFromType(value);
                m_type = value;
                Subject.Name = ((IDocObject)Subject).Name.Replace(oldName, newName);
                Commit();
                // The display image depends on m_type, so it is refreshed after the type has been
                // assigned.
                UpdateDisplayImage();
            }
        }

        // returns the enum type as a string that matches the behavior stored in AgX
        public string AgXTypeName
        {
            get
            {
                return AgXNameFromType(m_type);
            }
        }


        // Shown in the 'Edit Constraint Joint' window
        // Sets up the display of the mesh in SpaceClaim
        void UpdateDisplayImage(bool commit = true)
        {
            // Motor variants sit six places after their base type in ImageList: Hinge 0 -> 6,
            // Prismatic 1 -> 7, Cylindrical 2 -> 8. Only these three types may take the +6 branch,
            // or the index runs past the nine images.
            if ((m_type == ConstraintType.HINGE || m_type == ConstraintType.PRISMATIC) && MotorEnabled ||
                (m_type == ConstraintType.CYLINDRICAL && (LinearMotorEnabled || AngularMotorEnabled)))
                DisplayImage = new DisplayImage(m_type + 6, m_type + 6);

            else
                DisplayImage = new DisplayImage(m_type, m_type);

            // The default commits. Pass false when the caller commits itself afterwards, to avoid
            // a second commit.
            if (commit)
                Commit();
        }

        // states whether the constraint joint component has moved since the constraint
        // joint was made in the ui.
        public bool HasMovedFromOriginal
        {
            get
            {
                return m_hasMovedFromOriginal;
            }
            set
            {
                m_hasMovedFromOriginal = value;
            }
        }

        // Getter and setter are used to determine which generic solver
        // type the constraint is completed with.
        public int SolverType
        {
            get
            {
                return m_solverType;
            }
            set
            {
                m_solverType = value;
                Commit();
            }
        }

        // Used to determine to check whether the change 'invalidates' a constraint such that we have to redo it as a whole
        public bool Invalid
        {
            set
            {
                if (m_isInvalid != value)
                {
                    m_isInvalid = value;
                    Commit();
                }
            }
        }

        // these constraints are taken from AgXs old method, but remain part of the class structure.
        public int MeshEdgeIndex
        {
            get
            {
                return m_meshEdgeIndex;
            }
        }
        public bool HasMotor1D
        {
            get
            {
                return m_type == ConstraintType.HINGE || m_type == ConstraintType.PRISMATIC;
            }
        }
        public bool IsLinear
        {
            get
            {
                return m_type == ConstraintType.PRISMATIC;
            }
        }
        public bool HasLock1D
        {
            get
            {
                return m_type == ConstraintType.HINGE || m_type == ConstraintType.PRISMATIC;
            }
        }
        public bool HasRange1D
        {
            get
            {
                return m_type == ConstraintType.HINGE || m_type == ConstraintType.PRISMATIC;
            }
        }
        public bool HasFrictionController1D
        {
            get
            {
                return m_type == ConstraintType.HINGE || m_type == ConstraintType.PRISMATIC;
            }
        }
        public bool HasLinearMotor1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasLinearLock1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasLinearRange1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasLinearFrictionController1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasAngularMotor1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasAngularLock1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasAngularRange1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }
        public bool HasAngularFrictionController1D
        {
            get
            {
                return m_type == ConstraintType.CYLINDRICAL;
            }
        }

        // wrapper for the behaviors of a Hinge and Prismatic joint
        public bool HasAnyMotorEnabled
        {
            get
            {
                return MotorEnabledWithAttribute || LinearMotorEnabledWithAttribute || AngularMotorEnabledWithAttribute;
            }
        }

        // Other wrappers for the behaviors of a Hinge, Prismatic and Linear Constraint
        // Grouped by the four behavior groups:
        // Motor - Behavior that allows for(1) the joint to 'move on its axis'.
        // Lock - Behavior that allows for(2) individuals axis's to be frozen.
        // Range - Behavior that allows for(3) the setting of a limit to the motion about an axis.
        // Friction - Behavior that allows for (4) an artifical frictional foce, or drag.
        // These behaviors can be singularly or 'hierarchically' summed up in the the x_GetEnable.
        // Behaviors have default values for when they are 'Enabled'

        public bool MotorEnabled
        {
            get
            {
                // Hinge and Prismatic map to the angular or linear fields. Every other type reads
                // false or 0, and the setters change nothing for them but still commit.
                if (m_type == ConstraintType.PRISMATIC)
                    return LinearMotorEnabled;
                else if (m_type == ConstraintType.HINGE)
                    return AngularMotorEnabled;
                return false;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineMotorEnabled = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorEnabled = value;

                Commit();
                UpdateDisplayImage();
            }
        }
        public bool MotorEnabledWithAttribute
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return EnableWithAttribute(LinearMotorEnabled, SequenceAttributes.MOTOR_ENABLED);
                else if (m_type == ConstraintType.HINGE)
                    return EnableWithAttribute(AngularMotorEnabled, SequenceAttributes.MOTOR_ENABLED);
                return false;
            }
        }

        public double MotorSpeed
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return LinearMotorSpeed;
                else if (m_type == ConstraintType.HINGE)
                    return AngularMotorSpeed;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    LinearMotorSpeed = value;
                else if (m_type == ConstraintType.HINGE)
                    AngularMotorSpeed = value;
            }
        }
        public bool MotorLockAtZeroSpeed
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineMotorLockAtZeroSpeed;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorLockAtZeroSpeed;
                return false;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineMotorLockAtZeroSpeed = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorLockAtZeroSpeed = value;

                Commit();
            }
        }
        public double MotorMinForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineMotorMinForce;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorMinForce;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineMotorMinForce = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorMinForce = value;

                Commit();
            }
        }
        public double MotorMaxForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineMotorMaxForce;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorMaxForce;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineMotorMaxForce = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorMaxForce = value;

                Commit();
            }
        }
        public double MotorElasticity
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return ComplianceToElasticity(m_lineMotorCompliance);
                else if (m_type == ConstraintType.HINGE)
                    return ComplianceToElasticity(m_angularMotorCompliance);
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineMotorCompliance = ElasticityToCompliance(value);
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorCompliance = ElasticityToCompliance(value);

                Commit();
            }
        }
        public double GetMotorElasticityAtTime(double time)
        {
            // 5 is the shared id, with 27 used when Prismatic and 28 otherwise. The fallback is
            // the current static elasticity, not the stored compliance.
            return GetValueAtTime(time, MotorElasticity, SequenceAttributes.MOTOR_ELASTICITY, SequenceAttributes.MOTOR_ELASTICITY_LINEAR, SequenceAttributes.MOTOR_ELASTICITY_ANGULAR);
        }
        public double MotorCompliance
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineMotorCompliance;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorCompliance;
                return 0;
            }
        }
        public double MotorDamping
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineMotorDamping;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorDamping;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineMotorDamping = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorDamping = value;

                Commit();
            }
        }
        public int MotorGamepadButton
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_linearMotorGamepadButton;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorGamepadButton;
                // -1 means no gamepad binding. It is also the result for types without a single
                // motor.
                return -1;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_linearMotorGamepadButton = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorGamepadButton = value;

                Commit();
            }
        }
        public int MotorGamepadAxis
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_linearMotorGamepadAxis;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularMotorGamepadAxis;
                return -1;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_linearMotorGamepadAxis = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularMotorGamepadAxis = value;

                Commit();
            }
        }
        public bool LockEnabled
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return LinearLockEnabled;
                else if (m_type == ConstraintType.HINGE)
                    return AngularLockEnabled;
                return false;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineLockEnabled = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularLockEnabled = value;
                Commit();
            }
        }
        public bool LockEnabledWithAttribute
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return EnableWithAttribute(LinearLockEnabled, SequenceAttributes.LOCK_ENABLED);
                else if (m_type == ConstraintType.HINGE)
                    return EnableWithAttribute(AngularLockEnabled, SequenceAttributes.LOCK_ENABLED);
                return false;
            }
        }
        public double LockPosition
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineLockPosition;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularLockPosition;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineLockPosition = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularLockPosition = value;
                Commit();
            }
        }
        public double LockMinForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineLockMinForce;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularLockMinForce;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineLockMinForce = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularLockMinForce = value;
                Commit();
            }
        }
        public double LockMaxForce
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineLockMaxForce;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularLockMaxForce;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineLockMaxForce = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularLockMaxForce = value;
                Commit();
            }
        }
        public double LockElasticity
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return ComplianceToElasticity(m_lineLockCompliance);
                else if (m_type == ConstraintType.HINGE)
                    return ComplianceToElasticity(m_angularLockCompliance);
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineLockCompliance = ElasticityToCompliance(value);
                else if (m_type == ConstraintType.HINGE)
                    m_angularLockCompliance = ElasticityToCompliance(value);
                Commit();
            }
        }
        public double GetLockElasticityAtTime(double time)
        {
            // 10 is the shared lock-elasticity id, with 37 used when Prismatic and 38 otherwise.
            return GetValueAtTime(time, LockElasticity, SequenceAttributes.LOCK_ELASTICITY, SequenceAttributes.LOCK_ELASTICITY_LINEAR, SequenceAttributes.LOCK_ELASTICITY_ANGULAR);
        }
        public double LockCompliance
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineLockCompliance;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularLockCompliance;
                return 0;
            }
        }
        public double LockDamping
        {
            get
            {
                if (m_type == ConstraintType.PRISMATIC)
                    return m_lineLockDamping;
                else if (m_type == ConstraintType.HINGE)
                    return m_angularLockDamping;
                return 0;
            }
            set
            {
                if (m_type == ConstraintType.PRISMATIC)
                    m_lineLockDamping = value;
                else if (m_type == ConstraintType.HINGE)
                    m_angularLockDamping = value;
                Commit();
            }
        }
        public double LockElasticityXTranslation
        {
            get
            {
                // This one is not tied to the joint type: it always reads the X translation lock
                // compliance.
                return ComplianceToElasticity(m_lockComplianceXTranslation);
            }
            set
            {
                m_lockComplianceXTranslation = ElasticityToCompliance(value);
                Commit();
            }
        }
    }
}
