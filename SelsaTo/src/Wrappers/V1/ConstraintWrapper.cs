/*
 * Builds and configures a constraint object that links a base component to an optional attached
 * component, and stores its motor, lock and range settings in separate linear and angular sets.
 * The protected constructor picks the design to follow and calls Initialize. Initialize records
 * the nodes and their monikers, calls GenerateFromOriginal and then UpdateConstraintOptions. That
 * step creates the base and attach hooks, captures the resting length, and has
 * SetConstraintOptions copy ConstraintTool defaults into the properties. Motor force limits marked
 * auto-generate, and the Z translation stiffness of distance constraints, are passed as callbacks
 * to the mass-properties cache's Receive for a rigid body. GetOldConstraint is a static lookup for
 * an existing constraint on the same attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using Newtonsoft.Json;
using SelsaTo.Extensibility;

namespace SelsaTo.Wrappers.V1
{
   public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
   {
      [NonSerialized] public const double DEFAULT_ELASTICITY = 100000000;
      [NonSerialized] public const double DEFAULT_DAMPING = 3333333.3333333335;
      /// <summary>
      /// Lock force and torque limits default to unbounded in both directions, while the motor
      /// limits further down default to a symmetric ±100.
      /// </summary>
      [NonSerialized] public const double DEFAULT_MAX_LOCK_FORCE = Double.PositiveInfinity;
      [NonSerialized] public const double DEFAULT_MIN_LOCK_FORCE = Double.NegativeInfinity;
      [NonSerialized] public const double DEFAULT_MAX_LOCK_TORQUE = Double.PositiveInfinity;
      [NonSerialized] public const double DEFAULT_MIN_LOCK_TORQUE = Double.NegativeInfinity;
      [NonSerialized] private const double DEFAULT_MAX_TORQUE = 100;
      [NonSerialized] private const double DEFAULT_MIN_TORQUE = -100;
      [NonSerialized] private const double DEFAULT_MAX_FORCE = 100;
      [NonSerialized] private const double DEFAULT_MIN_FORCE = -100;
      [NonSerialized] public const double DEFAULT_MAX_MOTOR_TORQUE = 100;
      [NonSerialized] public const double DEFAULT_MIN_MOTOR_TORQUE = -100;
      [NonSerialized] public const double DEFAULT_MAX_MOTOR_FORCE = 100;
      [NonSerialized] public const double DEFAULT_MIN_MOTOR_FORCE = -100;
      /// <summary>
      /// Range force defaults run from 0 to +infinity, not symmetrically like the lock defaults.
      /// </summary>
      [NonSerialized] public const double DEFAULT_MIN_RANGE_FORCE = 0;
      [NonSerialized] public const double DEFAULT_MAX_RANGE_FORCE = Double.PositiveInfinity;
      [NonSerialized] public const double DEFAULT_MIN_RANGE_TORQUE = 0;
      [NonSerialized] public const double DEFAULT_MAX_RANGE_TORQUE = Double.PositiveInfinity;
      [NonSerialized] public const double DEFAULT_MOTOR_LINEAR_SPEED = 0.1;
      [NonSerialized] public const double DEFAULT_MOTOR_ANGULAR_SPEED = Math.PI;
      [NonSerialized] public const bool DEFAULT_MOTOR_LOCK_AT_ZERO_SPEED = false;
      [NonSerialized] public const bool DEFAULT_MOTOR_AUTO_GENERATE_FORCE = true;
      [NonSerialized] public const int DEFAULT_MOTOR_GAMEPAD_BUTTON = 0;
      [NonSerialized] public const int DEFAULT_MOTOR_GAMEPAD_AXIS = 0;
      [NonSerialized] public const double DEFAULT_LOCK_POSITION = 0;
      [NonSerialized] public const double DEFAULT_MAX_LINEAR_RANGE = Double.PositiveInfinity;
      [NonSerialized] public const double DEFAULT_MIN_LINEAR_RANGE = Double.NegativeInfinity;
      [NonSerialized] public const double DEFAULT_MAX_ANGULAR_RANGE = Double.PositiveInfinity;
      [NonSerialized] public const double DEFAULT_MIN_ANGULAR_RANGE = Double.NegativeInfinity;

      private const double CONSTRAINT_EPSILON = 1e-3;

      /// <summary>
      /// The protected constructor copies this value into m_violationTolerance.
      /// </summary>
      [NonSerialized] private const int DEFAULT_VIOLATION_TOLERANCE = 2;

      #region Required Fields

      /// <summary>
      /// These static meshes are shared by every instance. Initialize sets the arrow, smaller arrow
      /// and rotated arrow meshes back to null each time it runs on any instance.
      /// </summary>
      private static MeshPrimitive m_arrow_mesh = null;
      private static MeshPrimitive m_smaller_arrow_mesh = null;
      private static MeshPrimitive m_spring_mesh = null;
      private static MeshPrimitive m_rotatedArrow_mesh = null;
      private static MeshPrimitive m_lock_mesh = null;
      private static MeshPrimitive m_ball_joint_mesh = null;

      private static MeshPrimitive m_x_mesh = null;
      private static MeshPrimitive m_y_mesh = null;
      private static MeshPrimitive m_z_mesh = null;

      private bool m_isEnabled;
      private bool m_isCollisionEnabled;
      private bool m_swapped = false;

      // Lock
      private double m_lockComplianceXTranslation;
      private double m_lockComplianceYTranslation;
      private double m_lockComplianceZTranslation;
      private double m_lockComplianceXRotation;
      private double m_lockComplianceYRotation;
      private double m_lockComplianceZRotation;
      private double m_lockDampingXTranslation;
      private double m_lockDampingYTranslation;
      private double m_lockDampingZTranslation;
      private double m_lockDampingXRotation;
      private double m_lockDampingYRotation;
      private double m_lockDampingZRotation;

      // Motor
      private double m_linePosition;
      /// <summary>
      /// SetConstraintOptions resets this to 0 right after LinearPosition is taken from the tool.
      /// </summary>
      private long m_lineWindingNumber = 0;
      private bool m_lineMotorEnabled;
      private double m_lineMotorSpeed;
      private bool m_lineMotorLockAtZeroSpeed;
      private double m_lineMotorMinForce;
      private double m_lineMotorMaxForce;
      private double m_lineMotorCompliance;
      private double m_lineMotorDamping;
      /// <summary>
      /// Runtime readouts marked NonSerialized, so they are not persisted with the other settings.
      /// </summary>
      [NonSerialized] private double m_motorCurrentForce;

      private int m_linearMotorGamepadButton;
      private int m_linearMotorGamepadAxis;

      // Lock
      private bool m_lineLockEnabled;
      private double m_lineLockPosition;
      private double m_lineLockMinForce;
      private double m_lineLockMaxForce;
      private double m_lineLockCompliance;
      private double m_lineLockDamping;
      [NonSerialized] private double m_lockCurrentForce;
      /// <summary>
      /// Starts false through its initializer. No shown code sets it.
      /// </summary>
      private bool m_linerFrictionControllerEnabled = false;
      private double m_linearFrictionControllerMinStaticForce;
      private double m_linearFrictionControllerMaxStaticForce;
      private bool m_linearEnableNonLinearDirectSolveUpdate;
      private double m_linearFrictionCoefficient;

      // Range
      private bool m_lineRangeEnabled;
      private double m_lineRangeMin;
      private double m_lineRangeMax;
      private double m_lineRangeMinForce;
      private double m_lineRangeMaxForce;
      private double m_lineRangeCompliance;
      private double m_lineRangeDamping;
      [NonSerialized] private double m_rangeCurrentForce;
      [NonSerialized] private double m_springCurrentForce;

      // Motor
      private double m_angularPosition;
      /// <summary>
      /// SetConstraintOptions resets this to 0 right after AngularPosition is taken from the tool.
      /// </summary>
      private long m_angularWindingNumber = 0;
      private bool m_angularMotorEnabled;
      private double m_angularMotorSpeed;
      private bool m_angularMotorLockAtZeroSpeed;
      private double m_angularMotorMinForce;
      private double m_angularMotorMaxForce;
      private double m_angularMotorCompliance;
      private double m_angularMotorDamping;
      /// <summary>
      /// Runtime readout of motor torque, marked NonSerialized like the linear force readouts.
      /// </summary>
      [NonSerialized] private double m_motorCurrentTorque;

      private int m_angularMotorGamepadButton;
      private int m_angularMotorGamepadAxis;

      // Lock
      private bool m_angularLockEnabled;
      private double m_angularLockPosition;
      private double m_angularLockMinForce;
      private double m_angularLockMaxForce;
      private double m_angularLockCompliance;
      private double m_angularLockDamping;
      [NonSerialized] private double m_lockCurrentTorque;
      private bool m_angularFrictionControllerEnabled = false;
      private double m_angularFrictionControllerMinStaticForce;
      private double m_angularFrictionControllerMaxStaticForce;
      private bool m_angularEnableNonLinearDirectSolveUpdate;
      private double m_angularFrictionCoefficient;


      // Range
      private bool m_angularRangeEnabled;
      private double m_angularRangeMin;
      private double m_angularRangeMax;
      private double m_angularRangeMinForce;
      private double m_angularRangeMaxForce;
      private double m_angularRangeCompliance;
      private double m_angularRangeDamping;
      [NonSerialized] private double m_rangeCurrentTorque;

      // General settings
      private string m_oldName;
      private bool m_shouldPlot;
      private bool m_hasMovedFromOriginal = false;
      /// <summary>
      /// Initialize resets both original transforms to Matrix.Identity.
      /// </summary>
      private Matrix m_origTransform;
      private Matrix m_origTransformAttachment;
      /// <summary>
      /// Captured from CurrentLength once both hooks exist. SetElasticityTranslation uses it as the
      /// length scale for suggested stiffness.
      /// </summary>
      private double m_restingLength;
      [NonSerialized] private IComponent m_component;
      private string m_componentMoniker;
      private Point m_start;
      private Point m_end;
      private Point m_tempStart;
      private Point m_tempEnd;
      private Matrix m_constraintTransform;
      private bool m_isReversed;
      /// <summary>
      /// Raw constraint type passed to the constructor. It drives DisplayImage and GenerateName,
      /// and is compared through CType.
      /// </summary>
      private int m_type;
      private bool m_flipped;
      private string m_baseHookMoniker;
      private string m_attachHookMoniker;
      /// <summary>
      /// The hook objects are NonSerialized; their monikers in m_baseHookMoniker and
      /// m_attachHookMoniker are what persist.
      /// </summary>
      [NonSerialized] private ICustomObject m_baseHook;
      [NonSerialized] private ICustomObject m_attachHook;
      [NonSerialized] private IComponent m_baseNode; //select base ssp
      private string m_baseNodeMoniker;
      [NonSerialized] private IComponent m_attachedNode; //select attachedComponent -- Note: this should not be serialized, grab it from the moniker each time.
      private string m_attachedNodeMoniker;
      [NonSerialized] private IDocObject m_designToFollow;
      private string m_designToFollowMoniker;
      /// <summary>
      /// Set only when the design to follow arrives as mesh topology. It keeps that topology's
      /// index while the parent becomes the design.
      /// </summary>
      private int m_meshEdgeIndex;
      private string m_attachmentMoniker;
      private string m_attachmentUpdateStateString;
      private bool m_usingControls = false;
      private bool m_isRigid = false;
      private int m_violationTolerance;

      //For Dialog

      private bool m_isSequenceExpanded = false;
      private bool m_isSequenceMotorExpanded = false;
      private bool m_isSequenceLockExpanded = false;
      private bool m_isSequenceRangeExpanded = false;
      private bool m_isSequenceGeneralExpanded = false;
      private bool m_isSequenceMotorLinearExpanded = false;
      private bool m_isSequenceMotorAngularExpanded = false;
      private bool m_isSequenceLockLinearExpanded = false;
      private bool m_isSequenceLockAngularExpanded = false;
      private bool m_isSequenceRangeLinearExpanded = false;
      private bool m_isSequenceRangeAngularExpanded = false;

      private bool m_isExpanded = false;

      private bool m_isInvalid = false;
      private bool m_isAlive = true;

      private double m_offset = 0.5;

      private List<int> m_sequenceAttributes = new List<int>();
      private List<double> m_sequenceTimes = new List<double>();
      private List<double> m_sequenceValues = new List<double>();
      private List<double> m_sequenceSecondaryValues = new List<double>();
      private List<bool> m_sequenceUseStates = new List<bool>();

      /// <summary>
      /// The initializer value is replaced when SetConstraintOptions assigns SolverType from the
      /// tool default.
      /// </summary>
      private int m_solverType = 2;

      /// <summary>
      /// Forwards to the SimulationWrapper overload using the simulation held by dos.
      /// </summary>
      public static double CalculateDamping(DynamicsObjects dos)
      {
         return CalculateDamping(dos.SimWrapper);
      }

      public static double CalculateDamping(SimulationWrapper simWrapper)
      {
         // Damping is 2 divided by the simulation frequency, so frequency 60 gives 2/60 ≈ 0.0333.
         // A frequency of 0 yields infinity under double division rather than an exception.
         return 2 / simWrapper.Frequency;
      }

      #endregion

      #region Constructors

      /// <summary>
      /// Constructor used when deserializing
      /// </summary>
      public ConstraintWrapper(CustomObject co)
          : base(co)
      { }

      /// <summary>
      /// Resets the dialog expansion flags and the violation tolerance, resolves which design
      /// object to follow, then does the rest of the setup through Initialize.
      /// </summary>
      protected ConstraintWrapper(Part parent, IDocObject designToFollow, IComponent baseComponent, IComponent attachedComponent,
                                  int type, SimulationController simulation, DynamicsObjects dos)
          : base(parent)
      {

         m_isSequenceExpanded = false;
         m_isSequenceMotorExpanded = false;
         m_isSequenceMotorLinearExpanded = false;
         m_isSequenceMotorAngularExpanded = false;

         m_isSequenceLockExpanded = false;
         m_isSequenceLockLinearExpanded = false;
         m_isSequenceLockAngularExpanded = false;

         m_isSequenceRangeExpanded = false;
         m_isSequenceRangeLinearExpanded = false;
         m_isSequenceRangeAngularExpanded = false;

         m_isSequenceGeneralExpanded = false;

         m_isExpanded = false;

         m_usingControls = false;

         m_isRigid = false;

         m_violationTolerance = DEFAULT_VIOLATION_TOLERANCE;
         // When a mesh edge or other mesh topology is picked, the constraint follows its parent
         // body and records which topology index it came from.
         var designBodyMeshEdge = designToFollow as IDesignMeshTopology;
         if (designBodyMeshEdge != null)
         {
            m_meshEdgeIndex = designBodyMeshEdge.Topology.Index;
            DesignToFollow = designBodyMeshEdge.Parent;
         }
         else
         {
            DesignToFollow = designToFollow;
         }

         Initialize(baseComponent, attachedComponent, type, simulation, dos);
      }

      #endregion
      #region Initialization

      /// <summary>
      /// Public so the setup can be repeated on an existing wrapper. Base node and component share
      /// the same object and moniker, and GenerateFromOriginal runs only after both nodes and
      /// m_type are recorded.
      /// </summary>
      public void Initialize(IComponent baseComponent, IComponent attachedComponent, int type, SimulationController simulation, DynamicsObjects dos)
      {
         m_origTransform = Matrix.Identity;
         m_origTransformAttachment = Matrix.Identity;
         m_arrow_mesh = null;
         m_smaller_arrow_mesh = null;
         m_rotatedArrow_mesh = null;
         m_component = baseComponent;
         m_componentMoniker = baseComponent.Moniker.ToString();
         m_baseNode = m_component;
         m_baseNodeMoniker = m_component.Moniker.ToString();

         m_hasMovedFromOriginal = false;

         //Make sure the component wasn't copied from the base component
         if (attachedComponent != null && attachedComponent.Master == m_component.Master)
         {
            attachedComponent = null;
         }

         m_isReversed = false;

         if (attachedComponent != null)
         {
            m_attachedNode = attachedComponent;
            m_attachedNodeMoniker = attachedComponent.Moniker.ToString();
         }
         else
         {
            m_attachedNode = null;
            m_attachedNodeMoniker = "";
         }

         m_type = type;

         // After GenerateFromOriginal, the Attachment and CType checks below decide whether setup
         // can go on.
         GenerateFromOriginal(dos, true);

         // A distance constraint with an attachment needs a changed rigid-body transform or cached
         // mass properties for the wrapper or the node. Otherwise a warning is reported and setup
         // stops before any hooks, name or options are created.
         if (Attachment != null && CType == ConstraintType.DISTANCE)
         {
            var attachmentNode = GetAttachmentNode(dos);
            var rigidBodyWrapper = dos.GetRigidBodyWrapperFromSubRigidBody(attachmentNode);

            if (!rigidBodyWrapper.HasChangedRigidBodyTransform && !Controller.MassPropertiesManager.Cache.Has(rigidBodyWrapper) && !Controller.MassPropertiesManager.Cache.Has(attachmentNode))
            {
               SpaceClaimUtils.ReportDocObj(simulation, attachmentNode.Subject, StatusMessageType.Warning, Properties.Resources.NoCenterOfMassOnSpringConstraintText, Properties.Resources.SpringText.ToLower());
               return;
            }
         }

         UpdateConstraintOptions(simulation, dos);
      }

      /// <summary>
      /// Does nothing at all if the wrapper is deleted or marked invalid.
      /// </summary>
      private void UpdateConstraintOptions(SimulationController simulation, DynamicsObjects dos)
      {
         if (!IsDeleted && !m_isInvalid)
         {
            DisplayImage = new DisplayImage(m_type, m_type);

            m_isEnabled = true;

            //Note, this should not be set in the case of "don't follow design and create new bodies",
            //but that state no longer exists. One might have to create a named constraint that users
            //can select from the assemblies tree, since there's no other way to compare op+opN-0 now.
            AttachmentUpdateState = DesignToFollow.Master.UpdateState;

            // The generated name is kept in m_oldName as well as applied to Name.
            m_oldName = GenerateName(m_type, dos);
            Name = m_oldName;
            ShouldPlot = false;

            // The base hook is always created, at the transform from GetTransformation, before the
            // attach hook is chosen.
            Matrix constraintTransform = GetTransformation(dos);
            {
               HookWrapper hookA = HookWrapper.Create(Subject.Document.MainPart, Subject, constraintTransform);
               m_baseHookMoniker = hookA.Subject.Moniker.ToString();
            }
            // For a distance constraint, the attach hook's frame comes from the rigid body's
            // transform when it has changed or is cached. Otherwise it is built from the principal
            // axes of freshly calculated mass properties.
            if (Attachment != null && CType == ConstraintType.DISTANCE)
            {
               var attachmentNode = GetAttachmentNode(dos);
               var rigidBodyWrapper = dos.GetRigidBodyWrapperFromSubRigidBody(attachmentNode);

               Matrix constraintTransformB;

               if (rigidBodyWrapper.HasChangedRigidBodyTransform || Controller.MassPropertiesManager.Cache.Has(rigidBodyWrapper))
               {
                  constraintTransformB = rigidBodyWrapper.GetRigidBodyTransform(dos);
               }
               else
               {
                  MassProperties bodyMassProperties;

                  if (Controller.MassPropertiesManager.GetOrCalculate(attachmentNode, out bodyMassProperties))
                  {
                     constraintTransformB = Matrix.CreateMapping(bodyMassProperties.PrincipleAxes);
                  }
                  else
                  {
                     // On this error path the method returns after the base hook already exists,
                     // leaving no attach hook moniker, resting length or constraint options.
                     SpaceClaimUtils.ReportDocObj(simulation, attachmentNode.Subject, StatusMessageType.Error, Properties.Resources.CouldNotDetermineSolidMassPropertiesMessage, attachmentNode.Name);
                     return;
                  }
               }

               HookWrapper hookB = HookWrapper.Create(Subject.Document.MainPart, Subject, constraintTransformB);
               m_attachHookMoniker = hookB.Subject.Moniker.ToString();
            }
            else
            {
               {
                  // For every other case the attach hook starts at BaseHookTransformation, so both
                  // hooks begin at the same frame.
                  HookWrapper hookB = HookWrapper.Create(Subject.Document.MainPart, Subject, BaseHookTransformation);
                  m_attachHookMoniker = hookB.Subject.Moniker.ToString();
               }
            }

            // Read after both hooks exist, so the resting length reflects the initial hook
            // placement.
            m_restingLength = CurrentLength;

            SetConstraintOptions(simulation.MassPropertiesManager);
            Commit();
         }
      }

      /// <summary>
      /// Copies every default from ConstraintTool into this constraint. It loads DynamicsObjects
      /// from the document itself because the auto-sizing callbacks below need it.
      /// </summary>
      private void SetConstraintOptions(MassPropertiesManager massPropertiesManager)
      {
         var elasticity = ConstraintTool.ConstraintElasticity;
         var enabled = ConstraintTool.ConstraintEnabled;

         Enable = enabled;
         CollisionEnable = ConstraintTool.CollisionEnabled;

         SolverType = ConstraintTool.GetDefaultConstraintSolverType();

         DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(Subject.Document);

         MotorEnabled = ConstraintTool.MotorEnabled;
         MotorLockAtZeroSpeed = ConstraintTool.MotorLockAtZeroSpeed;
         MotorSpeed = ConstraintTool.MotorSpeed;
         MotorMinForce = ConstraintTool.MotorMinForce;
         MotorMaxForce = ConstraintTool.MotorMaxForce;
         MotorElasticity = ConstraintTool.MotorElasticity;
         MotorDamping = ConstraintTool.MotorDamping;

         MotorGamepadButton = ConstraintTool.MotorGamepadButton;
         MotorGamepadAxis = ConstraintTool.MotorGamepadAxis;

         // Lock
         LockEnabled = ConstraintTool.LockEnabled;
         LockPosition = ConstraintTool.LockPosition;
         LockMinForce = ConstraintTool.LockMinForce;
         LockMaxForce = ConstraintTool.LockMaxForce;
         LockElasticity = ConstraintTool.LockElasticity;
         LockDamping = ConstraintTool.LockDamping;
         LockElasticityXTranslation = ConstraintTool.LockElasticityXTranslation;
         LockElasticityYTranslation = ConstraintTool.LockElasticityYTranslation;
         LockElasticityZTranslation = ConstraintTool.LockElasticityZTranslation;
         LockElasticityXRotation = ConstraintTool.LockElasticityXRotation;
         LockElasticityYRotation = ConstraintTool.LockElasticityYRotation;
         LockElasticityZRotation = ConstraintTool.LockElasticityZRotation;
         LockDampingXTranslation = ConstraintTool.LockDampingXTranslation;
         LockDampingYTranslation = ConstraintTool.LockDampingYTranslation;
         LockDampingZTranslation = ConstraintTool.LockDampingZTranslation;
         LockDampingXRotation = ConstraintTool.LockDampingXRotation;
         LockDampingYRotation = ConstraintTool.LockDampingYRotation;
         LockDampingZRotation = ConstraintTool.LockDampingZRotation;


         LinearPosition = ConstraintTool.LinearPosition;
         m_lineWindingNumber = 0;

         // Range
         RangeEnabled = ConstraintTool.RangeEnabled;
         RangeMin = ConstraintTool.RangeMinRange;
         RangeMax = ConstraintTool.RangeMaxRange;
         RangeMinForce = ConstraintTool.RangeMinForce;
         RangeMaxForce = ConstraintTool.RangeMaxForce;
         RangeElasticity = ConstraintTool.RangeElasticity;
         RangeDamping = ConstraintTool.RangeDamping;

         LinearMotorEnabled = ConstraintTool.LinearMotorEnabled;
         LinearMotorLockAtZeroSpeed = ConstraintTool.LinearMotorLockAtZeroSpeed;
         LinearMotorSpeed = ConstraintTool.LinearMotorSpeed;

         // With auto-generate off, the tool's fixed limits are used. With it on, the limits are
         // left unset here and the callback registered with the cache for the attachment's rigid
         // body computes them; if there is no attachment body, the base body is used instead.
         if (!ConstraintTool.LinearMotorAutoGenerateForce)
         {
            LinearMotorMinForce = ConstraintTool.LinearMotorMinForce;
            LinearMotorMaxForce = ConstraintTool.LinearMotorMaxForce;
         }
         else
         {
            RigidBodyWrapper rigidBodyOfBase = GetRigidBodyBase(dos);
            RigidBodyWrapper rigidBodyOfAttachment = GetRigidBodyAttachment(dos);
            massPropertiesManager.Cache.Receive(rigidBodyOfAttachment ?? rigidBodyOfBase, () => SetLinearMotorForce(dos));
         }

         LinearMotorElasticity = ConstraintTool.LinearMotorElasticity;
         LinearMotorDamping = ConstraintTool.LinearMotorDamping;

         LinearMotorGamepadButton = ConstraintTool.LinearMotorGamepadButton;
         LinearMotorGamepadAxis = ConstraintTool.LinearMotorGamepadAxis;

         LinearLockEnabled = ConstraintTool.LinearLockEnabled;
         LinearLockPosition = ConstraintTool.LinearLockPosition;
         LinearLockMinForce = ConstraintTool.LinearLockMinForce;
         LinearLockMaxForce = ConstraintTool.LinearLockMaxForce;
         LinearLockElasticity = ConstraintTool.LinearLockElasticity;
         LinearLockDamping = ConstraintTool.LinearLockDamping;

         LinearRangeEnabled = ConstraintTool.LinearRangeEnabled;
         LinearRangeMin = ConstraintTool.LinearRangeMinRange;
         LinearRangeMax = ConstraintTool.LinearRangeMaxRange;
         LinearRangeMinForce = ConstraintTool.LinearRangeMinForce;
         LinearRangeMaxForce = ConstraintTool.LinearRangeMaxForce;
         LinearRangeElasticity = ConstraintTool.LinearRangeElasticity;
         LinearRangeDamping = ConstraintTool.LinearRangeDamping;

         AngularPosition = ConstraintTool.AngularPosition;
         m_angularWindingNumber = 0;

         AngularMotorEnabled = ConstraintTool.AngularMotorEnabled;
         AngularMotorLockAtZeroSpeed = ConstraintTool.AngularMotorLockAtZeroSpeed;
         AngularMotorSpeed = ConstraintTool.AngularMotorSpeed;

         // The tool's torque values are stored through the AngularMotor*Force properties.
         // Auto-generation follows the same cache callback pattern as the linear motor.
         if (!ConstraintTool.AngularMotorAutoGenerateTorque)
         {
            AngularMotorMinForce = ConstraintTool.AngularMotorMinTorque;
            AngularMotorMaxForce = ConstraintTool.AngularMotorMaxTorque;
         }
         else
         {
            RigidBodyWrapper rigidBodyOfBase = GetRigidBodyBase(dos);
            RigidBodyWrapper rigidBodyOfAttachment = GetRigidBodyAttachment(dos);
            massPropertiesManager.Cache.Receive(rigidBodyOfAttachment ?? rigidBodyOfBase, () =>SetAngularMotorForce(dos));
         }

         AngularMotorElasticity = ConstraintTool.AngularMotorElasticity;
         AngularMotorDamping = ConstraintTool.AngularMotorDamping;

         AngularMotorGamepadButton = ConstraintTool.AngularMotorGamepadButton;
         AngularMotorGamepadAxis = ConstraintTool.AngularMotorGamepadAxis;

         AngularLockEnabled = ConstraintTool.AngularLockEnabled;
         AngularLockPosition = ConstraintTool.AngularLockPosition;
         // Angular lock and range limits likewise take the tool's torque values through properties
         // named Force.
         AngularLockMinForce = ConstraintTool.AngularLockMinTorque;
         AngularLockMaxForce = ConstraintTool.AngularLockMaxTorque;
         AngularLockElasticity = ConstraintTool.AngularLockElasticity;
         AngularLockDamping = ConstraintTool.AngularLockDamping;

         AngularRangeEnabled = ConstraintTool.AngularRangeEnabled;
         AngularRangeMin = ConstraintTool.AngularRangeMinRange;
         AngularRangeMax = ConstraintTool.AngularRangeMaxRange;
         AngularRangeMinForce = ConstraintTool.AngularRangeMinTorque;
         AngularRangeMaxForce = ConstraintTool.AngularRangeMaxTorque;
         AngularRangeElasticity = ConstraintTool.AngularRangeElasticity;
         AngularRangeDamping = ConstraintTool.AngularRangeDamping;

         // Distance constraints also get their Z translation stiffness and damping from a cache
         // callback. The callback overwrites the tool values assigned to those two properties
         // above.
         if (CType == ConstraintType.DISTANCE)
         {
            RigidBodyWrapper rigidBodyOfBase = GetRigidBodyBase(dos);
            RigidBodyWrapper rigidBodyOfAttachment = GetRigidBodyAttachment(dos);

            massPropertiesManager.Cache.Receive(rigidBodyOfAttachment ?? rigidBodyOfBase, ()=>SetElasticityTranslation(dos));
         }
         Commit();
      }

      #endregion

      #region Setting Carrier Elements

      /// <summary>
      /// The guard makes the callback a no-op once the wrapper is deleted or invalid. Mass is the
      /// average of both bodies, only the base mass when there is no attachment, and 1 when there
      /// is no base body.
      /// </summary>
      private void SetElasticityTranslation(DynamicsObjects dos)
      {
         if (!IsDeleted && !m_isInvalid)
         {
            RigidBodyWrapper baseBody = GetRigidBodyBase(dos);
            RigidBodyWrapper attachedBody = GetRigidBodyAttachment(dos);

            double mass = 1;

            if (attachedBody != null && baseBody != null)
            {
               mass = (baseBody.GetMassIgnoreWarnings() + attachedBody.GetMassIgnoreWarnings()) / 2;
            }
            else if (baseBody != null)
            {
               mass = baseBody.GetMassIgnoreWarnings();
            }

            double restingLength = RestingLength;

            double estimate;

            // The resting length is the scale unless its square is at most 1e-15, meaning |L| up
            // to about 3.2e-8. Then a cube root of mass/7800 is used; for example, mass 7.8 gives
            // 0.1.
            if (restingLength * restingLength > 1e-15)
            {
               estimate = Math.Abs(restingLength);
            }
            else
            {
               estimate = Math.Pow(mass / 7800, 1.0 / 3);
            }

            // Stiffness is gravity × mass / scale and damping is the critical value 2√(m·k). For
            // masses 2 and 4 (average 3), L = 0.5 and gravity 9.81, k = 58.86 and c ≈ 26.58. Zero
            // gravity gives both as 0, since no fallback applies here.
            double suggestedStiffness = dos.SimWrapper.GravityStrength * mass / estimate;
            double suggestedDamping = 2 * Math.Sqrt(mass * suggestedStiffness);

            LockElasticityZTranslation = suggestedStiffness;
            LockDampingZTranslation = suggestedDamping;
         }
      }

      /// <summary>
      /// A no-op when deleted or invalid. With only a base body, torque is its mass times the
      /// distance from BaseHookPoint to its world centre of mass. With both bodies, the smaller of
      /// the two torques and the smaller mass are used. With no base body, torque and mass both
      /// stay 1.
      /// </summary>
      private void SetAngularMotorForce(DynamicsObjects dos)
      {
         if (!IsDeleted && !m_isInvalid)
         {
            double torque = 1;
            double mass = 1;
            RigidBodyWrapper baseBody = GetRigidBodyBase(dos);
            RigidBodyWrapper attachmentBody = GetRigidBodyAttachment(dos);

            if (attachmentBody == null && baseBody != null)
            {
               mass = baseBody.GetMassIgnoreWarnings();
               torque = mass * (BaseHookPoint - baseBody.GetWorldCenterOfMass(dos)).Vector.Magnitude;
            }
            else if(attachmentBody != null && baseBody != null)
            {
               var baseTorque = baseBody.GetMassIgnoreWarnings() * (BaseHookPoint - baseBody.GetWorldCenterOfMass(dos)).Vector.Magnitude;
               var attachmentTorque = attachmentBody.GetMassIgnoreWarnings() * (AttachHookPoint - attachmentBody.GetWorldCenterOfMass(dos)).Vector.Magnitude;

               torque = Math.Min(baseTorque, attachmentTorque);
               mass = Math.Min(baseBody.GetMassIgnoreWarnings(),attachmentBody.GetMassIgnoreWarnings());
            }

            // Any gravity strength below double.Epsilon, including negative values, is replaced by
            // 9.82 as g.
            var g = dos.SimWrapper.GravityStrength < double.Epsilon ? 9.82 : dos.SimWrapper.GravityStrength;

            // The limit is g·(torque + mass). Base mass 2 with its hook 0.5 from the centre of
            // mass gives torque 1, so with g = 9.81 the range is ±29.43.
            var suggestedforce =  torque * g + mass * g;

            AngularMotorMinForce = -suggestedforce;
            AngularMotorMaxForce = suggestedforce;
         }
      }

      /// <summary>
      /// A no-op when deleted or invalid. Mass is the base mass alone, the smaller of both masses
      /// when both exist, or 1 without a base body. The second branch can only be reached with a
      /// non-null attachment, because the first branch takes every null-attachment case.
      /// </summary>
      private void SetLinearMotorForce(DynamicsObjects dos)
      {
         if (!IsDeleted && !m_isInvalid)
         {
            double mass = 1;
            RigidBodyWrapper baseBody = GetRigidBodyBase(dos);
            RigidBodyWrapper attachmentBody = GetRigidBodyAttachment(dos);

            if (attachmentBody == null && baseBody != null)
            {
               mass = baseBody.GetMassIgnoreWarnings();
            }
            else if (baseBody != null)
            {
               mass = Math.Min(baseBody.GetMassIgnoreWarnings(), attachmentBody.GetMassIgnoreWarnings());
            }

            var g = dos.SimWrapper.GravityStrength < double.Epsilon ? 9.82 : dos.SimWrapper.GravityStrength;

            // The limit is twice the weight m·g: mass 3 with g = 9.81 gives ±58.86.
            var suggestedforce = mass * g * 2;

            LinearMotorMinForce = -suggestedforce;
            LinearMotorMaxForce = +suggestedforce;

         }
      }

      #endregion

      #region Utility Functions

      /// <summary>
      /// Finds a constraint already matching an attachment. An axis selection is first replaced by
      /// its parent, and an exact match from GetSameConstraint is returned at once. Returns null
      /// when nothing matches.
      /// </summary>
      private static ICustomObject GetOldConstraint(IDocObject originalAttachment, IComponent attachedComponent, DynamicsObjects dos)
      {
         var attachment = originalAttachment as IDesignAxis;

         if (attachment != null)
         {
            originalAttachment = attachment.Parent;
         }

         ICustomObject attachedConstraint = StructureUtils.GetSameConstraint(
             originalAttachment,
             attachedComponent,
             dos.Constraints);

         if (attachedConstraint != null)
         {
            return attachedConstraint;
         }

         // For a face with an attached component, each face of that component's body meshes is
         // tried against the original component. The first one that has a matching constraint and
         // whose cylinder matches the original face by segments is returned.
         var face = originalAttachment as IDesignFace;
         if (attachedComponent != null && face != null)
         {
            var originalComponent = originalAttachment.GetAncestor<IComponent>();
            //only check faces from the same attached component
            foreach (var innerBody in attachedComponent.BodyMeshes())
            {
               foreach (var innerDesignFace in innerBody.BodyFaces)
               {
                  attachedConstraint = StructureUtils.GetSameConstraint(innerDesignFace, originalComponent, dos.Constraints);
                  if (attachedConstraint != null && SelsaTo.Extensibility.DetectConstraintsCapsule.CylindersMatch(face.ToDesignBodyMeshFace(), innerDesignFace.ToDesignBodyMeshFace(), SpaceClaimUtils.MatchOption.Segments))
                  {
                     return attachedConstraint;
                  }
               }
            }
         }

         return null;
      }
      #endregion
   }

}
