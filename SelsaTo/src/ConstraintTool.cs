/*
 * Implements an interactive SpaceClaim tool that joins a picked component to an axis-like target,
 * along with the static option values that the tool panel edits. While the pointer hovers,
 * AdjustSelection filters what may be picked and records either an axis line or a design axis. A
 * left click in OnMouseDown then does one of two things: it remembers a component, or it builds a
 * ConstraintWrapper.Create task from the recorded geometry and runs it. OnInitialize registers the
 * option controls once, and OnEnable attaches or detaches their handlers. The constraint type
 * chosen in a combo box is global, and it decides which linear or angular field each generic
 * option property reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;

using Point = System.Drawing.Point;
using Application = SpaceClaim.Api.V251.Application;

namespace SelsaTo
{
    using static OptionUtils;

    /// <summary>
    /// Instance state belongs to one use of the tool: the current step, the picked component and
    /// the recorded line or axis. Every option value and the chosen constraint and solver types are
    /// static instead. They therefore outlive a single activation, and any code reading
    /// ConstraintTool's static properties sees the same values the panel edited.
    /// </summary>
    public class ConstraintTool : Tool
    {
        /// <summary>
        /// Different pages that have slightly different tool functionality
        /// </summary>
        private enum ConstraintToolStep { SELECT_AXIS, SELECT_BASE };

        #region Constraint Properties

        /// <summary>
        /// Holds the current constraint type, compared against ConstraintWrapper.ConstraintType
        /// values by nearly every generic property below. In this file it is assigned only inside
        /// SetDefaultConstraintType, so the type combo box and the ToolTypeChanged listeners stay
        /// in step with it.
        /// </summary>
        private static int m_defaultType = ConstraintWrapper.ConstraintType.HINGE;
        /// <summary>
        /// Holds the current solver type, assigned only through SetDefaultConstraintSolverType,
        /// which also mirrors it into the solver combo box.
        /// </summary>
        private static int m_defaultSolverType = ConstraintWrapper.SolverTypes.DIRECT_AND_ITERATIVE;

        /// <summary>
        /// These flags and this elasticity do not depend on the constraint type; their properties
        /// read and write them with no type dispatch.
        /// </summary>
        private static bool m_constraintEnabled = true;
        private static bool m_collisionEnabled = false;
        private static double m_constraintElasticity = 1E8;

        /// <summary>
        /// Per-axis lock elasticities default to 1E8 and are reached only through the
        /// LockElasticity X/Y/Z Translation and Rotation properties. They are separate from the
        /// type-dispatched LockElasticity, which maps to the linear or angular lock fields instead.
        /// </summary>
        private static double m_lockElasticityXTranslation = 1E8;
        private static double m_lockElasticityYTranslation = 1E8;
        private static double m_lockElasticityZTranslation = 1E8;
        private static double m_lockElasticityXRotation = 1E8;
        private static double m_lockElasticityYRotation = 1E8;
        private static double m_lockElasticityZRotation = 1E8;

        /// <summary>
        /// 1E6 / 0.3 evaluates to about 3,333,333.33; every damping field below starts from this
        /// same value.
        /// </summary>
        private static double m_lockDampingXTranslation = 1E6 / 0.3;
        private static double m_lockDampingYTranslation = 1E6 / 0.3;
        private static double m_lockDampingZTranslation = 1E6 / 0.3;
        private static double m_lockDampingXRotation = 1E6 / 0.3;
        private static double m_lockDampingYRotation = 1E6 / 0.3;
        private static double m_lockDampingZRotation = 1E6 / 0.3;

        /// <summary>
        /// Linear motor settings are read and written directly by the LinearMotor* properties, and
        /// through the generic Motor* properties while the type is PRISMATIC. Defaults are speed
        /// 0.1 and a force window of -100 to 100.
        /// </summary>
        private static bool m_lineMotorEnabled = false;
        private static double m_linearMotorSpeed = 0.1;
        private static bool m_linearMotorLockAtZeroSpeed = false;
        private static bool m_linearMotorAutoGenerateForce = true;
        private static double m_linearMotorMinForce = -100.0;
        private static double m_linearMotorMaxForce = 100.0;
        private static double m_linearMotorElasticity = 1E8;
        private static double m_linearMotorDamping = 1E6 / 0.3;
        /// <summary>
        /// Gamepad button and axis default to 0. The generic MotorGamepadButton and
        /// MotorGamepadAxis getters return -1 for types other than PRISMATIC and HINGE, so 0 here
        /// is a distinct value from that fallback.
        /// </summary>
        private static int m_linearMotorGamepadButton = 0;
        private static int m_linearMotorGamepadAxis = 0;

        /// <summary>
        /// Linear lock force limits start at negative and positive infinity, so by default neither
        /// side bounds the force.
        /// </summary>
        private static bool m_linearLockEnabled = false;
        private static double m_linearLockPosition = 0.0;
        private static double m_linearLockMinForce = Double.NegativeInfinity;
        private static double m_linearLockMaxForce = Double.PositiveInfinity;
        private static double m_linearLockElasticity = 1E8;
        private static double m_linearLockDamping = 1E6 / 0.3;

        /// <summary>
        /// Linear range limits start at negative and positive infinity, with a minimum force of 0
        /// and an unbounded maximum. RangeMaxForce always maps to m_linearRangeMaxForce, whatever
        /// the current type.
        /// </summary>
        private static bool m_linearRangeEnabled = false;
        private static double m_linearRangeMinRange = Double.NegativeInfinity;
        private static double m_linearRangeMaxRange = Double.PositiveInfinity;
        private static double m_linearRangeMinForce = 0.0;
        private static double m_linearRangeMaxForce = Double.PositiveInfinity;
        private static double m_linearRangeElasticity = 1E8;
        private static double m_linearRangeDamping = 1E6 / 0.3;

        /// <summary>
        /// Angular motor settings are reached through the AngularMotor* properties, and through the
        /// generic Motor* properties while the type is HINGE. The default speed is Math.PI and the
        /// torque window is -100 to 100.
        /// </summary>
        private static bool m_angularMotorEnabled = false;
        private static double m_angularMotorSpeed = Math.PI;
        private static bool m_angularMotorLockAtZeroSpeed = false;
        private static bool m_angularMotorAutoGenerateTorque = true;
        private static double m_angularMotorMinTorque = -100.0;
        private static double m_angularMotorMaxTorque = 100.0;
        private static double m_angularMotorElasticity = 1E8;
        private static double m_angularMotorDamping = 1E6 / 0.3;
        private static int m_angularMotorGamepadButton = 0;
        private static int m_angularMotorGamepadAxis = 0;

        /// <summary>
        /// Angular lock torque limits start unbounded on both sides, mirroring the linear lock
        /// defaults above.
        /// </summary>
        private static bool m_angularLockEnabled = false;
        private static double m_angularLockPosition = 0.0;
        private static double m_angularLockMinTorque = Double.NegativeInfinity;
        private static double m_angularLockMaxTorque = Double.PositiveInfinity;
        private static double m_angularLockElasticity = 1E8;
        private static double m_angularLockDamping = 1E6 / 0.3;

        /// <summary>
        /// Angular range limits start unbounded, with a minimum torque of 0. RangeMaxTorque always
        /// maps to m_angularRangeMaxTorque, whatever the current type.
        /// </summary>
        private static bool m_angularRangeEnabled = false;
        private static double m_angularRangeMinRange = Double.NegativeInfinity;
        private static double m_angularRangeMaxRange = Double.PositiveInfinity;
        private static double m_angularRangeMinTorque = 0.0;
        private static double m_angularRangeMaxTorque = Double.PositiveInfinity;
        private static double m_angularRangeElasticity = 1E8;
        private static double m_angularRangeDamping = 1E6 / 0.3;

        #endregion

        #region Static Methods

        /// <summary>
        /// Raised by SetDefaultConstraintType after a new type is stored. Each ConstraintTool
        /// instance subscribes to it in its constructor so it can refresh its text boxes and lock
        /// icon.
        /// </summary>
        public static event EventHandler ToolTypeChanged;

        public static int GetDefaultConstraintType()
        {
            return m_defaultType;
        }

        /// <summary>
        /// Stores the type, writes it into the type combo box, and then raises ToolTypeChanged, in
        /// that order. Because of this order, listeners that read the generic properties,
        /// OptionsXml or GetCurrentToolLockImage already see the new type.
        /// </summary>
        public static void SetDefaultConstraintType(int newType)
        {
            m_defaultType = newType;

            // Keeps the combo box showing the stored type when the change comes from code rather
            // than from the combo box itself.
            ModificationManager.ConstraintTypeComboBoxCapsule.SelectedType = newType;
            
            // The event is static, so there is no sender instance to pass and null is used.
            ConstraintTool.ToolTypeChanged.Invoke(null, EventArgs.Empty);
        }

        public static int GetDefaultConstraintSolverType()
        {
            return m_defaultSolverType;
        }

        /// <summary>
        /// Stores the solver type and mirrors it into the solver combo box. Unlike the constraint
        /// type, changing it raises no event.
        /// </summary>
        public static void SetDefaultConstraintSolverType(int newType)
        {
            m_defaultSolverType = newType;

            ModificationManager.ConstraintSolverTypeComboBoxCapsule.SelectedSolverType = newType;
        }

        /// <summary>
        /// HINGE yields the torsion spring icon and every other type yields the linear spring icon.
        /// The ToolTypeChanged handler applies the result to the lock group command.
        /// </summary>
        public static Image GetCurrentToolLockImage()
        {
            if (ConstraintTool.GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
            {
                return Properties.Resources.TorsionSpring16x16Image;
            }
            else
            {
                return Properties.Resources.LinearSpring16x16Image;
            }
        }

        /// <summary>
        /// Maps HINGE, PRISMATIC and CYLINDRICAL to their own help pages under "Options". Every
        /// other type, such as LOCK, BALL or DISTANCE, falls to the general "Joint Options" entry.
        /// </summary>
        public static string GetCurrentToolHelpId()
        {
            switch (m_defaultType)
            {
                case ConstraintWrapper.ConstraintType.HINGE:
                    {
                        return HelpUtils.GetHelpId("Options", "hinge-options");
                    }
                case ConstraintWrapper.ConstraintType.PRISMATIC:
                    {
                        return HelpUtils.GetHelpId("Options", "prismatic-options");
                    }
                case ConstraintWrapper.ConstraintType.CYLINDRICAL:
                    {
                        return HelpUtils.GetHelpId("Options", "cylindrical-options");
                    }
                default:
                    {
                        return HelpUtils.GetHelpId("Options", "Joint Options");
                    }
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Maps each checkbox command to the handler built for it in InitializeAndAddCheckBox.
        /// OnInitialize fills it and OnEnable uses it to attach and detach. Keeping the same
        /// delegate instance is what lets the later -= remove exactly what += added.
        /// </summary>
        private Dictionary<Command, EventHandler<CommandExecutingEventArgs>> m_boolExecutingEventHandles
            = new Dictionary<Command, EventHandler<CommandExecutingEventArgs>>();
        /// <summary>
        /// Maps each text box to its text-changed handler. A min/max pair adds two entries, one per
        /// box. The ToolTypeChanged handler also walks these keys to refresh every registered box.
        /// </summary>
        private Dictionary<IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> m_doubleTextChangedEventHandles 
            = new Dictionary<IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>>();

        #endregion
        #region Tool Properties

        /// <summary>
        /// Starts as SELECT_AXIS, but OnInitialize calls ResetTool, which moves the tool to
        /// SELECT_BASE before any interaction.
        /// </summary>
        private ConstraintToolStep m_step = ConstraintToolStep.SELECT_AXIS;
        /// <summary>
        /// Set by OnKeyDown while Ctrl alone is held. AdjustSelection reads it to decide between
        /// picking a whole component and picking an axis-like target.
        /// </summary>
        private bool m_isControlPressed = false;
        /// <summary>
        /// Holds the axis line that AdjustSelection derived from the hovered object. The source can
        /// be a cylinder, cone, torus or sphere face, a straight edge, the first face next to a
        /// curved edge, or a mesh edge. OnMouseDown tests it to decide whether a face or mesh
        /// target is usable.
        /// </summary>
        private Line m_line = null;
        /// <summary>
        /// Holds the hovered design axis. AdjustSelection sets it only when an IDesignAxis is
        /// hovered, and clears m_line at the same time, so OnMouseDown takes its axis branch.
        /// </summary>
        private IDesignAxis m_axis = null;
        /// <summary>
        /// Holds the component picked first, passed as the component argument to every
        /// ConstraintWrapper.Create call. It stays null until a component is clicked and is cleared
        /// again by ResetTool.
        /// </summary>
        private IComponent m_comp = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new tool
        /// </summary>
        public ConstraintTool() : base(InteractionMode.Solid)
        {
            m_isControlPressed = false;
            // Subscribes this instance's handler to the static event, so every constructed tool
            // reacts when the type changes.
            ConstraintTool.ToolTypeChanged += new EventHandler(ConstraintTool_ToolTypeChanged);
        }
        /// <summary>
        /// Runs after each type change. The generic properties behind the text boxes now read
        /// different fields, so each box is refreshed. For example, switching from HINGE to
        /// PRISMATIC makes MotorSpeed return 0.1 instead of Math.PI.
        /// </summary>
        private void ConstraintTool_ToolTypeChanged(object sender, EventArgs e)
        {
            // Takes the units from the active window's document, so each refreshed box shows its
            // value in the document's current units.
            Units units = Window.ActiveWindow.Document.Units;

            foreach (var box in m_doubleTextChangedEventHandles)
            {
                box.Key.UpdateText(units);
            }

            // Swaps the lock group icon to match the new type through GetCurrentToolLockImage.
            ModificationManager.ConstraintToolLockGroup.Command.Image = GetCurrentToolLockImage();
        }
        #endregion

        #region Keyboard events
        /// <summary>
        /// Keys.CompareTo compares the enum values numerically, so the result is 0 only when keys
        /// equals Keys.Control exactly. Ctrl held together with Shift, or any other key, clears the
        /// flag. Returning true reports the key as handled.
        /// </summary>
        protected override Boolean OnKeyDown(Keys keys, Keys code)
        {
            if (keys.CompareTo(Keys.Control) == 0)
            {
                m_isControlPressed = true;
            }
            else
            {
                m_isControlPressed = false;
            }

            return true;
        }

        /// <summary>
        /// Any key release clears the flag, not only Ctrl, so releasing some other key also ends
        /// component picking until Ctrl is pressed again.
        /// </summary>
        protected override Boolean OnKeyUp(Keys keys, Keys code)
        {
            m_isControlPressed = false;

            return true;
        }
        #endregion

        #region Initialization
        
        /// <summary>
        /// Fetches the control's Instance for type T, initializes it, and stores a bool handler
        /// built from its command and the setter. The handler is not attached here; OnEnable
        /// attaches it.
        /// </summary>
        private void InitializeAndAddCheckBox<T>(Action<bool> setProperty) where T : DynamicsControl<T>, new()
        {
            var ctrl = DynamicsControl<T>.Instance;
            ctrl.Initialize();
            // Dictionary.Add throws on a duplicate key, so each command may be registered only
            // once per tool instance.
            m_boolExecutingEventHandles.Add(ctrl.Command, GetBoolExecutingEventHandler(ctrl.Command, setProperty));
        }

        /// <summary>
        /// Works like the checkbox helper, but also passes a getter so the handler built by
        /// GetDoubleTextChangedEventHandler can see the property's current value.
        /// </summary>
        private void InitializeAndAddTextBox<T>(Func<double> getProperty, Action<double> setProperty) where T : DynamicsTextBox<T>, new()
        {
            var txt = DynamicsControl<T>.Instance;
            txt.Initialize();
            m_doubleTextChangedEventHandles.Add(txt, GetDoubleTextChangedEventHandler<T>(getProperty, setProperty));
        }

        /// <summary>
        /// Registers a min box and a max box that edit the two ends of one range. Both handlers
        /// receive all four accessors. The trailing flag is true for the min box and false for the
        /// max box, which tells the shared handler builder which end was edited.
        /// </summary>
        private void InitializeAndAddRangeTextBoxes<T, U>(Func<double> getMinProperty, Func<double> getMaxProperty, 
            Action<double> setMinProperty, Action<double> setMaxProperty) where T : DynamicsTextBox<T>, new() where U : DynamicsTextBox<U>, new()
        {
            var txtMin = DynamicsControl<T>.Instance;
            var txtMax = DynamicsControl<U>.Instance;
            txtMin.Initialize();
            txtMax.Initialize();
            m_doubleTextChangedEventHandles.Add(txtMin, GetDoubleRangeTextChangedEventHandler<T, U>(getMinProperty, getMaxProperty, 
                setMinProperty, setMaxProperty, true));
            m_doubleTextChangedEventHandles.Add(txtMax, GetDoubleRangeTextChangedEventHandler<T, U>(getMinProperty, getMaxProperty, 
                setMinProperty, setMaxProperty, false));
        }

        /// <summary>
        /// Setup the tool options
        /// </summary>
        protected override void OnInitialize()
        {
            // ResetTool runs first so the step, status text, selection types and empty secondary
            // selection are in place before any control is wired up.
            ResetTool();
            SetupToolGuide();

            // These checkboxes set the generic, type-dispatched properties. Their write lands in a
            // linear or angular field depending on the constraint type at the moment of the click.
            InitializeAndAddCheckBox<ConstraintEnableCheckBox>((value) =>
                { ConstraintEnabled = value; });
            InitializeAndAddCheckBox<ConstraintCollisionEnableCheckBox>((value) =>
                { CollisionEnabled = value; });
            InitializeAndAddCheckBox<ConstraintMotorEnableCheckBox>((value) =>
                { MotorEnabled = value; });
            InitializeAndAddCheckBox<ConstraintMotorLockAtZeroSpeedCheckBox>((value) =>
                { MotorLockAtZeroSpeed = value; });
            InitializeAndAddCheckBox<ConstraintLockEnableCheckBox>((value) =>
                { LockEnabled = value; });
            InitializeAndAddCheckBox<ConstraintRangeEnableCheckBox>((value) =>
                { RangeEnabled = value; });
            
            // These checkboxes write the linear fields directly, independent of the current type.
            // They share storage with the generic Motor, Lock and Range boxes when the type is
            // PRISMATIC.
            InitializeAndAddCheckBox<ConstraintLinearMotorEnableCheckBox>((value) =>
                { LinearMotorEnabled = value; });
            InitializeAndAddCheckBox<ConstraintLinearMotorLockAtZeroSpeedCheckBox>((value) =>
                { LinearMotorLockAtZeroSpeed = value; });
            InitializeAndAddCheckBox<ConstraintLinearLockEnableCheckBox>((value) =>
                { LinearLockEnabled = value; });
            InitializeAndAddCheckBox<ConstraintLinearRangeEnableCheckBox>((value) =>
                { LinearRangeEnabled = value; });

            // These checkboxes write the angular fields directly, sharing storage with the generic
            // boxes when the type is HINGE.
            InitializeAndAddCheckBox<ConstraintAngularMotorEnableCheckBox>((value) =>
                { AngularMotorEnabled = value; });
            InitializeAndAddCheckBox<ConstraintAngularMotorLockAtZeroSpeedCheckBox>((value) =>
                { AngularMotorLockAtZeroSpeed = value; });
            InitializeAndAddCheckBox<ConstraintAngularLockEnableCheckBox>((value) =>
                { AngularLockEnabled = value; });
            InitializeAndAddCheckBox<ConstraintAngularRangeEnableCheckBox>((value) =>
                { AngularRangeEnabled = value; });

            // Elasticity is stored in a single field that is not dispatched by type.
            InitializeAndAddTextBox<ConstraintElasticityTextBox>(
                () => ConstraintElasticity, (value) => { ConstraintElasticity = value; });

            // Generic motor boxes. After a type change, the ToolTypeChanged handler refreshes
            // their text so it shows the field the getter now returns.
            InitializeAndAddTextBox<ConstraintMotorSpeedTextBox>(
                () => MotorSpeed, (value) => { MotorSpeed = value; });
            InitializeAndAddTextBox<ConstraintMotorElasticityTextBox>(
                () => MotorElasticity, (value) => { MotorElasticity = value; });
            InitializeAndAddTextBox<ConstraintMotorDampingTextBox>(
                () => MotorDamping, (value) => { MotorDamping = value; });

            // Generic lock boxes that map to the linear or angular lock fields according to the
            // current type.
            InitializeAndAddTextBox<ConstraintLockPositionTextBox>(
                () => LockPosition, (value) => { LockPosition = value; });
            InitializeAndAddTextBox<ConstraintLockElasticityTextBox>(
                () => LockElasticity, (value) => { LockElasticity = value; });
            InitializeAndAddTextBox<ConstraintLockDampingTextBox>(
                () => LockDamping, (value) => { LockDamping = value; });

            // Per-axis lock elasticity boxes that read and write their own static fields with no
            // type dispatch.
            InitializeAndAddTextBox<ConstraintLockElasticityXTranslationTextBox>(
                () => LockElasticityXTranslation, (value) => { LockElasticityXTranslation = value; });
            InitializeAndAddTextBox<ConstraintLockElasticityYTranslationTextBox>(
                () => LockElasticityYTranslation, (value) => { LockElasticityYTranslation = value; });
            InitializeAndAddTextBox<ConstraintLockElasticityZTranslationTextBox>(
                () => LockElasticityZTranslation, (value) => { LockElasticityZTranslation = value; });
            InitializeAndAddTextBox<ConstraintLockElasticityXRotationTextBox>(
                () => LockElasticityXRotation, (value) => { LockElasticityXRotation = value; });
            InitializeAndAddTextBox<ConstraintLockElasticityYRotationTextBox>(
                () => LockElasticityYRotation, (value) => { LockElasticityYRotation = value; });
            InitializeAndAddTextBox<ConstraintLockElasticityZRotationTextBox>(
                () => LockElasticityZRotation, (value) => { LockElasticityZRotation = value; });

            // Per-axis lock damping boxes, again bound directly to one field each.
            InitializeAndAddTextBox<ConstraintLockDampingXTranslationTextBox>(
                () => LockDampingXTranslation, (value) => { LockDampingXTranslation = value; });
            InitializeAndAddTextBox<ConstraintLockDampingYTranslationTextBox>(
                () => LockDampingYTranslation, (value) => { LockDampingYTranslation = value; });
            InitializeAndAddTextBox<ConstraintLockDampingZTranslationTextBox>(
                () => LockDampingZTranslation, (value) => { LockDampingZTranslation = value; });
            InitializeAndAddTextBox<ConstraintLockDampingXRotationTextBox>(
                () => LockDampingXRotation, (value) => { LockDampingXRotation = value; });
            InitializeAndAddTextBox<ConstraintLockDampingYRotationTextBox>(
                () => LockDampingYRotation, (value) => { LockDampingYRotation = value; });
            InitializeAndAddTextBox<ConstraintLockDampingZRotationTextBox>(
                () => LockDampingZRotation, (value) => { LockDampingZRotation = value; });

            // RangeElasticity and RangeDamping depend on the type. RangeMaxTorque and
            // RangeMaxForce always read their angular and linear fields respectively.
            InitializeAndAddTextBox<ConstraintRangeElasticityTextBox>(
                () => RangeElasticity, (value) => { RangeElasticity = value; });
            InitializeAndAddTextBox<ConstraintRangeDampingTextBox>(
                () => RangeDamping, (value) => { RangeDamping = value; });
            InitializeAndAddTextBox<ConstraintRangeMaxTorqueTextBox>(
                () => RangeMaxTorque, (value) => { RangeMaxTorque = value; });
            InitializeAndAddTextBox<ConstraintRangeMaxForceTextBox>(
                () => RangeMaxForce, (value) => { RangeMaxForce = value; });

            // Linear-only motor boxes, writing the same fields the generic motor boxes use under
            // PRISMATIC.
            InitializeAndAddTextBox<ConstraintLinearMotorSpeedTextBox>(
                () => LinearMotorSpeed, (value) => { LinearMotorSpeed = value; });
            InitializeAndAddTextBox<ConstraintLinearMotorElasticityTextBox>(
                () => LinearMotorElasticity, (value) => { LinearMotorElasticity = value; });
            InitializeAndAddTextBox<ConstraintLinearMotorDampingTextBox>(
                () => LinearMotorDamping, (value) => { LinearMotorDamping = value; });

            InitializeAndAddTextBox<ConstraintLinearLockPositionTextBox>(
                () => LinearLockPosition, (value) => { LinearLockPosition = value; });
            // This is a checkbox registered among the text boxes, so it goes into
            // m_boolExecutingEventHandles rather than the text-box map.
            InitializeAndAddCheckBox<ConstraintLinearMotorAutoGenerateForceCheckBox>(
                (value) => { LinearMotorAutoGenerateForce = value; });
            InitializeAndAddTextBox<ConstraintLinearLockElasticityTextBox>(
                () => LinearLockElasticity, (value) => { LinearLockElasticity = value; });
            InitializeAndAddTextBox<ConstraintLinearLockDampingTextBox>(
                () => LinearLockDamping, (value) => { LinearLockDamping = value; });

            // Linear range boxes for the single-value settings. The range bounds themselves are
            // registered as a pair further down.
            InitializeAndAddTextBox<ConstraintLinearRangeMaxForceTextBox>(
                () => LinearRangeMaxForce, (value) => { LinearRangeMaxForce = value; });
            InitializeAndAddTextBox<ConstraintLinearRangeElasticityTextBox>(
                () => LinearRangeElasticity, (value) => { LinearRangeElasticity = value; });
            InitializeAndAddTextBox<ConstraintLinearRangeDampingTextBox>(
                () => LinearRangeDamping, (value) => { LinearRangeDamping = value; });

            // Angular-only motor boxes, writing the same fields the generic motor boxes use under
            // HINGE.
            InitializeAndAddTextBox<ConstraintAngularMotorSpeedTextBox>(
                () => AngularMotorSpeed, (value) => { AngularMotorSpeed = value; });
            InitializeAndAddTextBox<ConstraintAngularMotorElasticityTextBox>(
                () => AngularMotorElasticity, (value) => { AngularMotorElasticity = value; });
            InitializeAndAddTextBox<ConstraintAngularMotorDampingTextBox>(
                () => AngularMotorDamping, (value) => { AngularMotorDamping = value; });

            // This checkbox is also registered in the middle of the angular text boxes and is
            // stored in the bool map.
            InitializeAndAddTextBox<ConstraintAngularLockPositionTextBox>(
                () => AngularLockPosition, (value) => { AngularLockPosition = value; });
            InitializeAndAddCheckBox<ConstraintAngularMotorAutoGenerateTorqueCheckBox>(
                (value) => { AngularMotorAutoGenerateTorque = value; });
            InitializeAndAddTextBox<ConstraintAngularLockElasticityTextBox>(
                () => AngularLockElasticity, (value) => { AngularLockElasticity = value; });
            InitializeAndAddTextBox<ConstraintAngularLockDampingTextBox>(
                () => AngularLockDamping, (value) => { AngularLockDamping = value; });

            // Angular range boxes for the single-value settings; the bounds are registered as a
            // pair below.
            InitializeAndAddTextBox<ConstraintAngularRangeMaxTorqueTextBox>(
                () => AngularRangeMaxTorque, (value) => { AngularRangeMaxTorque = value; });
            InitializeAndAddTextBox<ConstraintAngularRangeElasticityTextBox>(
                () => AngularRangeElasticity, (value) => { AngularRangeElasticity = value; });
            InitializeAndAddTextBox<ConstraintAngularRangeDampingTextBox>(
                () => AngularRangeDamping, (value) => { AngularRangeDamping = value; });

            // Generic min/max pairs. Under HINGE the motor pair edits torque fields, under
            // PRISMATIC force fields, and under other types the setters store nothing.
            InitializeAndAddRangeTextBoxes<ConstraintMotorMinForceTextBox, ConstraintMotorMaxForceTextBox>(
                () => MotorMinForce, () => MotorMaxForce, (value) => { MotorMinForce = value; }, (value) => { MotorMaxForce = value; });
            InitializeAndAddRangeTextBoxes<ConstraintLockMinForceTextBox, ConstraintLockMaxForceTextBox>(
                () => LockMinForce, () => LockMaxForce, (value) => { LockMinForce = value; }, (value) => { LockMaxForce = value; });
            InitializeAndAddRangeTextBoxes<ConstraintRangeMinRangeTextBox, ConstraintRangeMaxRangeTextBox>(
                () => RangeMinRange, () => RangeMaxRange, (value) => { RangeMinRange = value; }, (value) => { RangeMaxRange = value; });

            // Linear min/max pairs bound directly to the linear force and range fields.
            InitializeAndAddRangeTextBoxes<ConstraintLinearMotorMinForceTextBox, ConstraintLinearMotorMaxForceTextBox>(
                () => LinearMotorMinForce, () => LinearMotorMaxForce, (value) => { LinearMotorMinForce = value; }, (value) => { LinearMotorMaxForce = value; });
            InitializeAndAddRangeTextBoxes<ConstraintLinearLockMinForceTextBox, ConstraintLinearLockMaxForceTextBox>(
                () => LinearLockMinForce, () => LinearLockMaxForce, (value) => { LinearLockMinForce = value; }, (value) => { LinearLockMaxForce = value; });
            InitializeAndAddRangeTextBoxes<ConstraintLinearRangeMinRangeTextBox, ConstraintLinearRangeMaxRangeTextBox>(
                () => LinearRangeMinRange, () => LinearRangeMaxRange, (value) => { LinearRangeMinRange = value; }, (value) => { LinearRangeMaxRange = value; });

            // Angular min/max pairs bound directly to the angular torque and range fields.
            InitializeAndAddRangeTextBoxes<ConstraintAngularMotorMinTorqueTextBox, ConstraintAngularMotorMaxTorqueTextBox>(
                () => AngularMotorMinTorque, () => AngularMotorMaxTorque, (value) => { AngularMotorMinTorque = value; }, (value) => { AngularMotorMaxTorque = value; });
            InitializeAndAddRangeTextBoxes<ConstraintAngularLockMinTorqueTextBox, ConstraintAngularLockMaxTorqueTextBox>(
                () => AngularLockMinTorque, () => AngularLockMaxTorque, (value) => { AngularLockMinTorque = value; }, (value) => { AngularLockMaxTorque = value; });
            InitializeAndAddRangeTextBoxes<ConstraintAngularRangeMinRangeTextBox, ConstraintAngularRangeMaxRangeTextBox>(
                () => AngularRangeMinRange, () => AngularRangeMaxRange, (value) => { AngularRangeMinRange = value; }, (value) => { AngularRangeMaxRange = value; });

        }

        /// <summary>
        /// When enabling, the stored checkbox, combo box and text-box handlers are attached; when
        /// disabling, they are detached. The combo handlers are created anew each time. Removal
        /// still works because two delegates built from the same method and target compare equal.
        /// </summary>
        protected override void OnEnable(bool enable)
        {
            if (enable)
            {
                foreach (var handle in m_boolExecutingEventHandles)
                {
                    handle.Key.Executing += handle.Value;
                }

                // Selecting a type or solver in the combo boxes routes through the static setters,
                // which store the value and, for the type, raise ToolTypeChanged.
                ModificationManager.ConstraintTypeComboBoxCapsule.Command.TextChanged += new EventHandler<CommandTextChangedEventArgs>(constraintType_TextChanged);
                ModificationManager.ConstraintSolverTypeComboBoxCapsule.Command.TextChanged += new EventHandler<CommandTextChangedEventArgs>(constraintSolverType_TextChanged);
                foreach (var handle in m_doubleTextChangedEventHandles)
                {
                    handle.Key.Command.TextChanged += handle.Value;
                }
            }
            else
            {
                // Mirrors the attach loop above, so after disabling the panel controls no longer
                // write to the static fields through this tool.
                foreach (var handle in m_boolExecutingEventHandles)
                {
                    handle.Key.Executing -= handle.Value;
                }

                ModificationManager.ConstraintTypeComboBoxCapsule.Command.TextChanged -= new EventHandler<CommandTextChangedEventArgs>(constraintType_TextChanged);
                ModificationManager.ConstraintSolverTypeComboBoxCapsule.Command.TextChanged -= new EventHandler<CommandTextChangedEventArgs>(constraintSolverType_TextChanged);
                foreach (var handle in m_doubleTextChangedEventHandles)
                {
                    handle.Key.Command.TextChanged -= handle.Value;
                }
            }
        }
        #endregion

        #region Create Constraint

        /// <summary>
        /// Returns false and warns when comp and attachment are the same component, or when the
        /// controller reports them as part of the same rigid body, since no joint is made in that
        /// case. Otherwise it returns true. The warning message is formatted with the rigid body's
        /// name.
        /// </summary>
        private Boolean shouldCreateConstraint(IComponent comp, IComponent attachment, DynamicsObjects dos)
        {
            if (comp == attachment || SimulationController.CheckIfSameRigidBody(comp, attachment, dos))
            {
                // Finds the rigid body that owns comp through its sub rigid body, so the message
                // can name it and point at it.
                var subRigidBody = dos.ICompToSubRigidBodies[comp];
                var body = dos.GetRigidBodyWrapperFromSubRigidBody(subRigidBody);
                var bodyName = body.Name;
                var msg = string.Format(Properties.Resources.SameBodyMessage, bodyName);
                Logger.Warning(Controller, msg);

                // Passes a Task to the status message; when run, it sets the window's single
                // selection to the body's subject, letting the user locate the body.
                Application.ReportStatus(msg, StatusMessageType.Warning, new Task(() =>
                {
                    Window.ActiveWindow.ActiveContext.SingleSelection = body.Subject;
                }));

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Evaluated on each access by looking up the simulation controller for the tool's window.
        /// AdjustSelection treats a null result as having no simulation and rejects everything.
        /// </summary>
        private SimulationController Controller => StructureUtils.TryGetSimulationController(Window);

        /// <summary>
        /// Use the currently selected objects to try to create a joint if all of the data is 
        /// valid
        /// </summary>
        protected override Boolean OnMouseDown(Point cursorPos, Line cursorRay, MouseButtons button)
        {
            // Only the left button does anything; returning false for the others.
            if (button.CompareTo(MouseButtons.Left) != 0)
            {
                return false; 
            }

            // The branches below depend on m_line and m_axis, which AdjustSelection recorded while
            // this same object was hovered, so hovering must come before the click.
            IDocObject selObj = InteractionContext.Preselection;

            SimulationController controller = Controller;

            String name = "";
            Task task = null;

            // The dynamics objects are loaded once per click. The same instance is captured by the
            // task closures and passed to shouldCreateConstraint.
            var dos = StructureUtils.LoadDynamicsObjects(Window.Document);

            // A straight edge (its geometry is a Line) becomes a joint built from the edge itself.
            if (selObj is IDesignEdge && ((selObj as IDesignEdge).Shape.Geometry as Line) != null)
            {
                name = Properties.Resources.CreateConstraintFromEdge;
                task = () =>
                {
                    ConstraintWrapper.Create(selObj as IDesignEdge, m_comp, Controller, ConstraintTool.GetDefaultConstraintType(), dos);
                };
            }

            // When m_line is set, a face target is used, with the line taken from its cylinder,
            // cone, torus or sphere. Hovering an axis clears m_line in AdjustSelection, so axes
            // take the else-if branch, which needs the axis to belong to a face.
            if (selObj is IDesignFace || selObj is IDesignAxis)
            {
                if (m_line != null)
                {
                    name = Properties.Resources.CreateConstraintFromCylinder;
                    task = () =>
                    {
                        ConstraintWrapper.Create(selObj as IDesignFace, m_comp, Controller, ConstraintTool.GetDefaultConstraintType(), dos);
                    };
                }
                else if (m_axis != null && (m_axis.Parent is IDesignFace))
                {
                    // selObj is replaced with the recorded axis, so the ancestor check later uses
                    // that axis. The joint itself is built from the face that owns the axis.
                    selObj = m_axis;
                    name = Properties.Resources.CreateConstraintFromAxis;
                    task = () =>
                    {
                        ConstraintWrapper.Create(m_axis.Parent as IDesignFace, m_comp, Controller, 
                            ConstraintTool.GetDefaultConstraintType(), dos);
                    };
                }
            }

            // Any design curve gets its own joint task, with no line required.
            if (selObj is IDesignCurve)
            {
                name = Properties.Resources.CreateConstraintFromCurve;
                task = () =>
                {
                    ConstraintWrapper.Create(selObj as IDesignCurve, m_comp, Controller, 
                        ConstraintTool.GetDefaultConstraintType(), dos);
                };
            }

            // Mesh topology is used only when m_line is set. AdjustSelection sets m_line for a
            // mesh only on an edge with at least two vertices.
            if (selObj is IDesignMeshTopology && m_line != null)
            {
                name = Properties.Resources.CreateConstraintFromEdge;
                task = () =>
                {
                    ConstraintWrapper.Create(selObj as IDesignMeshTopology, m_comp, Controller, 
                        ConstraintTool.GetDefaultConstraintType(), dos);
                };
            }

            // Each branch above overwrites name and task, so when several match, the last one
            // wins. Without a task, nothing is created and the tool is not reset here.
            if (task != null)
            {
                // Compares the picked component with the component that contains the target; a
                // refusal skips creation but still resets the tool below.
                if (shouldCreateConstraint(m_comp, selObj.GetAncestor<IComponent>(), dos))
                {
                    // Runs the chosen creation task under its resource name as the label.
                    SpaceClaimUtils.ExecuteTask(name, task, false);
                    
                }

                // Resetting after every attempt, successful or refused, clears m_comp. The next
                // joint therefore starts by picking a component again.
                ResetTool();
            }

            // Remembers a clicked component as the base: it becomes m_comp, is shown as the
            // secondary selection, and the step moves to SELECT_AXIS. AdjustSelection returns an
            // IComponent only while Ctrl is held, so this path needs Ctrl.
            if(selObj != null)
            {
                var comp = selObj as IComponent;

                if (comp != null)
                {
                    m_comp = comp;
                    Window.ActiveContext.SecondarySelection = new IDocObject[] { comp };
                    Step = ConstraintToolStep.SELECT_AXIS;
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region Selection

        /// <summary>
        /// Filters what may be hovered and picked, returning the object to use or null to refuse
        /// it. With Ctrl held it returns a simulated component. Otherwise it returns an axis-like
        /// target and records its line or axis for OnMouseDown.
        /// </summary>
        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            // Without a simulation controller for this window, nothing is selectable.
            if (StructureUtils.TryGetSimulationController(Window) == null)
            {
                return null;
            }

            var controller = Controller;
            
            // Ctrl mode returns the nearest component whose master the controller knows. It first
            // tries the object's own ancestor component, then walks up the parent chain.
            if (m_isControlPressed)
            {
                var comp = docObject.GetAncestor<IComponent>();

                if (comp != null && comp.Master != null)
                {
                    var dos = StructureUtils.LoadDynamicsObjects(Window.Document);

                    // Membership is checked on comp.Master rather than on the occurrence itself.
                    if (controller.HasComponent(comp.Master, dos))
                    {
                        return comp;
                    }
                    else
                    {
                        // Walks parents until one is a component with a master the controller
                        // knows; if none matches, the loop ends and null is returned at the
                        // bottom.
                        IDocObject p = docObject.Parent;
                        IComponent compP = p as IComponent;

                        while (p != null)
                        {
                            compP = p as IComponent;
                            if (compP != null && compP.Master != null && controller.HasComponent(compP.Master, dos))
                            {
                                return compP;
                            }
                            p = p.Parent;
                        }
                    }
                }
            }
            else
            {
                // In normal mode a target must sit inside some component; anything without one is
                // refused.
                var comp = docObject.GetAncestor<IComponent>();

                if(comp == null)
                {
                    return null;
                }

                // Once a base component is picked, a target must belong to a rigid body and to a
                // different one from the base. For example, hovering another face of the base's
                // own body gives the same Subject, so it is refused.
                if(m_comp != null)
                {
                    var dos = StructureUtils.LoadDynamicsObjects(Window.Document);

                    if (!dos.ICompToSubRigidBodies.ContainsKey(comp) || !dos.ICompToSubRigidBodies.ContainsKey(m_comp))
                    {
                        return null;
                    }

                    var rb1 = dos.GetRigidBodyWrapperFromSubRigidBody(dos.ICompToSubRigidBodies[comp]);
                    var rb2 = dos.GetRigidBodyWrapperFromSubRigidBody(dos.ICompToSubRigidBodies[m_comp]);

                    if (rb1.Subject == rb2.Subject)
                    {
                        return null;
                    }
                }

                // An axis is accepted as is; m_line is cleared so OnMouseDown takes its axis
                // branch.
                var axis = docObject as IDesignAxis;

                if (axis != null)
                {
                    m_line = null;
                    m_axis = axis;

                    return axis;
                }

                // For faces, the code tries cylinder, cone, torus and sphere geometry in that
                // order, and the first match supplies m_line. Any other surface kind is refused.
                var face = docObject as IDesignFace;

                if (face != null)
                {
                    // Geometry is read from the face's master shape, so the line comes from the
                    // master's geometry.
                    var cyl = face.Master.Shape.GetGeometry<Cylinder>();
                    
                    if (cyl != null)
                    {
                        m_line = cyl.Axis;
                        m_axis = null;
                        
                        return face;
                    }

                    var cone = face.Master.Shape.GetGeometry<Cone>();

                    if (cone != null)
                    {
                        m_line = cone.Axis;
                        m_axis = null;

                        return face;
                    }

                    var torus = face.Master.Shape.GetGeometry<Torus>();

                    if (torus != null)
                    {
                        m_line = torus.Axis;
                        m_axis = null;

                        return face;
                    }

                    var sphere = face.Master.Shape.GetGeometry<Sphere>();

                    if (sphere != null)
                    {
                        // A sphere has no single axis, so a line through its frame origin along
                        // the frame's DirY is used.
                        Line line = Line.Create(sphere.Frame.Origin, sphere.Frame.DirY);

                        m_line = line;
                        m_axis = null;

                        return face;
                    }

                    return null;
                }

                // A straight edge supplies its own line. A curved edge falls back to the cylinder
                // axis of its first adjacent face, and the face is returned instead of the edge.
                var edge = docObject as IDesignEdge;

                if (edge != null)
                {
                    m_line = (edge.Shape.Geometry as Line);
                    m_axis = null;
                    
                    if (m_line == null)
                    {
                        if (edge.Faces.Count > 0)
                        {
                            // Only the first adjacent face is examined; if it is not a cylinder,
                            // the edge is refused even if a later face is one.
                            var f = edge.Faces.ElementAt(0);
                            
                            var cyl = f.Master.Shape.GetGeometry<Cylinder>();

                            if (cyl != null)
                            {
                                m_line = cyl.Axis;
                                m_axis = null;

                                return f;
                            }
                            else
                            {
                                // A curved edge whose first face is not cylindrical is refused. A
                                // curved edge with no faces skips this block and goes on to the
                                // checks below.
                                return null;
                            }
                        }
                    }
                    else
                    {
                        return edge;
                    }
                }

                // A design curve is accepted with no line or axis recorded, since its OnMouseDown
                // branch needs neither.
                var curve = docObject as IDesignCurve;

                if (curve != null)
                {
                    m_line = null;
                    m_axis = null;
                    return curve;
                }

                // Only mesh edges are accepted from mesh topology. Other mesh elements, or an edge
                // with fewer than two vertices, end at the final null.
                var mesh = docObject as IDesignMeshTopology;
                if (mesh != null && (mesh.Topology as MeshEdge) != null)
                {
                    var meshEdge = (MeshEdge)mesh.Topology;

                    if (meshEdge.Vertices.Count >= 2)
                    {
                        // The line runs through the first two vertices. For example, vertices at
                        // (0,0,0) and (0,0,1) give a line along Z.
                        m_line = Line.CreateThroughPoints(meshEdge.Vertices[0].Position, meshEdge.Vertices[1].Position);

                        m_axis = null;

                        return mesh;
                    }
                }
            }
            // Every case not accepted above, including Ctrl mode without a match, is refused.
            return null;
        }
        #endregion

        #region Tool Abilities

        /// <summary>
        /// Returns the tool to SELECT_BASE, forgets the base component and the recorded line, and
        /// clears the secondary selection that showed the base. m_axis is not touched here.
        /// </summary>
        private void ResetTool()
        {
            Step = ConstraintToolStep.SELECT_BASE;
            m_comp = null;
            m_line = null;

            // Assigning an empty array removes the highlight that OnMouseDown set on the picked
            // component.
            Window.ActiveContext.SecondarySelection = new IDocObject[] { };
        }

        #endregion

        #region UI Options

        /// <summary>
        /// Create the Tool Guide UI
        /// </summary>
        private void SetupToolGuide()
        {
            // Installs a default, empty tool guide layout.
            ToolGuideLayout layout = new ToolGuideLayout();
            SetToolGuideLayout(layout);
        }

        /// <summary>
        /// Setting the step also updates the status text prompt and the selection types the tool
        /// offers. Both steps allow faces, edges, axes and curves, listed in a different order.
        /// </summary>
        private ConstraintToolStep Step
        {
            get { return m_step; }
            set
            {
                if (value == ConstraintToolStep.SELECT_BASE)
                {
                    StatusText = Properties.Resources.ConstraintToolSelectBaseText;

                    List<Type> types = new List<Type>();
                    
                    types.Add(typeof(IDesignFace));
                    types.Add(typeof(IDesignEdge));
                    types.Add(typeof(IDesignAxis));
                    types.Add(typeof(IDesignCurve));
                    SelectionTypes = types;
                }
                else if (value == ConstraintToolStep.SELECT_AXIS)
                {
                    StatusText = Properties.Resources.ConstraintToolSelectAxisText;

                    List<Type> types = new List<Type>();
                    types.Add(typeof(IDesignEdge));
                    types.Add(typeof(IDesignFace));
                    types.Add(typeof(IDesignAxis));
                    types.Add(typeof(IDesignCurve));
                    SelectionTypes = types;
                }

                // The field is stored last, after the prompt and filter have been updated for the
                // new step.
                m_step = value;
            }
        }

        /// <summary>
        /// Reads the type from the combo box and passes it through the static setter, so the event
        /// and field update follow the same path as a change made in code.
        /// </summary>
        private void constraintType_TextChanged(Object sender, CommandTextChangedEventArgs e)
        {
            ConstraintTool.SetDefaultConstraintType(ModificationManager.ConstraintTypeComboBoxCapsule.SelectedType);
        }

        private void constraintSolverType_TextChanged(Object sender, CommandTextChangedEventArgs e)
        {
            ConstraintTool.SetDefaultConstraintSolverType(ModificationManager.ConstraintSolverTypeComboBoxCapsule.SelectedSolverType);
        }

        /// <summary>
        /// Returns the option layout XML for the current type, so the panel shown depends on the
        /// type. CYLINDRICAL uses the two-degree-of-freedom layout, and LOCK, BALL, HINGE,
        /// PRISMATIC and DISTANCE each have their own.
        /// </summary>
        public override string OptionsXml
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.CYLINDRICAL)
                {
                    return Properties.Resources.Constraint2DOFToolOptions;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.LOCK)
                {
                    return Properties.Resources.ConstraintLockToolOptions;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.BALL)
                {
                    return Properties.Resources.ConstraintBallToolOptions;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return Properties.Resources.ConstraintToolOptionsHinge;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return Properties.Resources.ConstraintToolOptionsPrismatic;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.DISTANCE)
                {
                    return Properties.Resources.ConstraintSpringToolOptions;
                }

                // A type with no layout listed above yields an empty string.
                return "";
            }
        }

        #endregion

        #region Properties Globals

        /// <summary>
        /// Exposes the base component picked in Ctrl mode; it is null until a pick and again after
        /// every reset.
        /// </summary>
        public IComponent Comp => m_comp;

        #endregion
        #region Constraint Properties Globals

        /// <summary>
        /// The constraint-wide settings below read and write one field each, whatever the type.
        /// </summary>
        public static bool ConstraintEnabled
        {
            get { return m_constraintEnabled; }
            set { m_constraintEnabled = value; }
        }

        public static bool CollisionEnabled
        {
            get { return ConstraintTool.m_collisionEnabled; }
            set { ConstraintTool.m_collisionEnabled = value; }
        }

        public static double ConstraintElasticity
        {
            get { return m_constraintElasticity; }
            set { m_constraintElasticity = value; }
        }
        /// <summary>
        /// Both positions are constant zero and have no backing field.
        /// </summary>
        public static double LinearPosition => 0.0;
        public static double AngularPosition => 0.0;

        /// <summary>
        /// The generic motor flag reads the linear flag under PRISMATIC, and the angular flag only
        /// under HINGE. Any other type reads false, and the setter writes nothing.
        /// </summary>
        public static bool MotorEnabled
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_lineMotorEnabled;
                }
                else
                {
                    return GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE && ConstraintTool.m_angularMotorEnabled;
                }

            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_lineMotorEnabled = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorEnabled = value;
                }
            }
        }

        /// <summary>
        /// Follows the same dispatch as MotorEnabled: other types read false and ignore writes.
        /// </summary>
        public static bool MotorLockAtZeroSpeed
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorLockAtZeroSpeed;
                }
                else
                {
                    return GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE && ConstraintTool.m_angularMotorLockAtZeroSpeed;
                }

            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorLockAtZeroSpeed = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorLockAtZeroSpeed = value;
                }
            }
        }

        /// <summary>
        /// Returns 0.1 by default under PRISMATIC and Math.PI under HINGE. Other types read 0.0 and
        /// drop writes.
        /// </summary>
        public static double MotorSpeed
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorSpeed;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorSpeed;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorSpeed = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorSpeed = value;
                }
            }
        }
        /// <summary>
        /// Under HINGE the generic force limits map to torque fields, so a motor min force entered
        /// for a hinge is stored as m_angularMotorMinTorque.
        /// </summary>
        public static double MotorMinForce
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorMinForce;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorMinTorque;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorMinForce = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorMinTorque = value;
                }
            }
        }
        /// <summary>
        /// Maps to m_linearMotorMaxForce or m_angularMotorMaxTorque; other types read 0.0.
        /// </summary>
        public static double MotorMaxForce
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorMaxForce;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorMaxTorque;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorMaxForce = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorMaxTorque = value;
                }
            }
        }

        /// <summary>
        /// Motor elasticity and damping use the same PRISMATIC/HINGE dispatch, with 0.0 for other
        /// types.
        /// </summary>
        public static double MotorElasticity
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorElasticity;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorElasticity;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorElasticity = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorElasticity = value;
                }
            }
        }

        public static double MotorDamping
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorDamping;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorDamping;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorDamping = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorDamping = value;
                }
            }
        }

        /// <summary>
        /// Other types read -1 rather than 0, so a caller can tell that no linear or angular motor
        /// applies.
        /// </summary>
        public static int MotorGamepadButton
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorGamepadButton;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorGamepadButton;
                }
                return -1;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorGamepadButton = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorGamepadButton = value;
                }
            }
        }

        public static int MotorGamepadAxis
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearMotorGamepadAxis;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularMotorGamepadAxis;
                }
                return -1;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearMotorGamepadAxis = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularMotorGamepadAxis = value;
                }
            }
        }

        /// <summary>
        /// The lock flag dispatches like MotorEnabled; under CYLINDRICAL, LOCK, BALL or DISTANCE it
        /// reads false.
        /// </summary>
        public static bool LockEnabled
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearLockEnabled;
                }
                else
                {
                    return GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE && ConstraintTool.m_angularLockEnabled;
                }

            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearLockEnabled = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularLockEnabled = value;
                }
            }
        }

        /// <summary>
        /// Lock position maps to the linear or angular position field; other types read 0.0.
        /// </summary>
        public static double LockPosition
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearLockPosition;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularLockPosition;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearLockPosition = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularLockPosition = value;
                }
            }
        }

        /// <summary>
        /// Under HINGE the lock force bounds map to torque fields, both starting unbounded.
        /// </summary>
        public static double LockMinForce
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearLockMinForce;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularLockMinTorque;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearLockMinForce = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularLockMinTorque = value;
                }
            }
        }
        public static double LockMaxForce
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearLockMaxForce;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularLockMaxTorque;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearLockMaxForce = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularLockMaxTorque = value;
                }
            }
        }

        /// <summary>
        /// Lock elasticity and damping here are the type-dispatched pair, separate from the
        /// per-axis fields below.
        /// </summary>
        public static double LockElasticity
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearLockElasticity;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularLockElasticity;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearLockElasticity = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularLockElasticity = value;
                }
            }
        }

        public static double LockDamping
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearLockDamping;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularLockDamping;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearLockDamping = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularLockDamping = value;
                }
            }
        }

        /// <summary>
        /// Per-axis lock settings ignore the constraint type and each map to a field of its own.
        /// </summary>
        public static double LockElasticityXTranslation
        {
            get { return ConstraintTool.m_lockElasticityXTranslation; }
            set { ConstraintTool.m_lockElasticityXTranslation = value; }
        }

        public static double LockElasticityYTranslation
        {
            get { return ConstraintTool.m_lockElasticityYTranslation; }
            set { ConstraintTool.m_lockElasticityYTranslation = value; }
        }

        public static double LockElasticityZTranslation
        {
            get { return ConstraintTool.m_lockElasticityZTranslation; }
            set { ConstraintTool.m_lockElasticityZTranslation = value; }
        }

        public static double LockElasticityXRotation
        {
            get { return ConstraintTool.m_lockElasticityXRotation; }
            set { ConstraintTool.m_lockElasticityXRotation = value; }
        }

        public static double LockElasticityYRotation
        {
            get { return ConstraintTool.m_lockElasticityYRotation; }
            set { ConstraintTool.m_lockElasticityYRotation = value; }
        }

        public static double LockElasticityZRotation
        {
            get { return ConstraintTool.m_lockElasticityZRotation; }
            set { ConstraintTool.m_lockElasticityZRotation = value; }
        }

        public static double LockDampingXTranslation
        {
            get { return ConstraintTool.m_lockDampingXTranslation; }
            set { ConstraintTool.m_lockDampingXTranslation = value; }
        }

        public static double LockDampingYTranslation
        {
            get { return ConstraintTool.m_lockDampingYTranslation; }
            set { ConstraintTool.m_lockDampingYTranslation = value; }
        }

        public static double LockDampingZTranslation
        {
            get { return ConstraintTool.m_lockDampingZTranslation; }
            set { ConstraintTool.m_lockDampingZTranslation = value; }
        }

        public static double LockDampingXRotation
        {
            get { return ConstraintTool.m_lockDampingXRotation; }
            set { ConstraintTool.m_lockDampingXRotation = value; }
        }

        public static double LockDampingYRotation
        {
            get { return ConstraintTool.m_lockDampingYRotation; }
            set { ConstraintTool.m_lockDampingYRotation = value; }
        }

        public static double LockDampingZRotation
        {
            get { return ConstraintTool.m_lockDampingZRotation; }
            set { ConstraintTool.m_lockDampingZRotation = value; }
        }

        /// <summary>
        /// The range flag dispatches like the other enable flags: PRISMATIC reads the linear flag,
        /// HINGE the angular flag, and others read false.
        /// </summary>
        public static bool RangeEnabled
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearRangeEnabled;
                }
                else
                {
                    return GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE && ConstraintTool.m_angularRangeEnabled;
                }

            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearRangeEnabled = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularRangeEnabled = value;
                }
            }
        }

        /// <summary>
        /// Range bounds map to the linear or angular range fields, both starting unbounded; other
        /// types read 0.0.
        /// </summary>
        public static double RangeMinRange
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearRangeMinRange;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularRangeMinRange;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearRangeMinRange = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularRangeMinRange = value;
                }
            }
        }

        public static double RangeMaxRange
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearRangeMaxRange;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularRangeMaxRange;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearRangeMaxRange = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularRangeMaxRange = value;
                }
            }
        }

        /// <summary>
        /// Range minimum force maps to m_linearRangeMinForce or m_angularRangeMinTorque, both
        /// defaulting to 0.
        /// </summary>
        public static double RangeMinForce
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearRangeMinForce;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularRangeMinTorque;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearRangeMinForce = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularRangeMinTorque = value;
                }
            }
        }
        /// <summary>
        /// Not dispatched by type: this always edits the linear range's maximum force, even while
        /// HINGE is selected.
        /// </summary>
        public static double RangeMaxForce
        {
            get { return ConstraintTool.m_linearRangeMaxForce; }
            set { ConstraintTool.m_linearRangeMaxForce = value; }
        }
        /// <summary>
        /// Not dispatched by type: this always edits the angular range's maximum torque, even while
        /// PRISMATIC is selected.
        /// </summary>
        public static double RangeMaxTorque
        {
            get { return ConstraintTool.m_angularRangeMaxTorque; }
            set { ConstraintTool.m_angularRangeMaxTorque = value; }
        }

        /// <summary>
        /// Range elasticity and damping map by type, like the other generic range settings.
        /// </summary>
        public static double RangeElasticity
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearRangeElasticity;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularRangeElasticity;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearRangeElasticity = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularRangeElasticity = value;
                }
            }
        }

        public static double RangeDamping
        {
            get
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    return ConstraintTool.m_linearRangeDamping;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    return ConstraintTool.m_angularRangeDamping;
                }
                return 0.0;
            }
            set
            {
                if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.PRISMATIC)
                {
                    ConstraintTool.m_linearRangeDamping = value;
                }
                else if (GetDefaultConstraintType() == ConstraintWrapper.ConstraintType.HINGE)
                {
                    ConstraintTool.m_angularRangeDamping = value;
                }
            }
        }

        /// <summary>
        /// The Linear* properties from here on bypass the type and share their fields with the
        /// generic properties under PRISMATIC.
        /// </summary>
        public static bool LinearMotorEnabled
        {
            get { return ConstraintTool.m_lineMotorEnabled; }
            set { ConstraintTool.m_lineMotorEnabled = value; }

        }
        public static double LinearMotorSpeed
        {
            get { return ConstraintTool.m_linearMotorSpeed; }
            set { ConstraintTool.m_linearMotorSpeed = value; }
        }
        public static bool LinearMotorLockAtZeroSpeed
        {
            get { return ConstraintTool.m_linearMotorLockAtZeroSpeed; }
            set { ConstraintTool.m_linearMotorLockAtZeroSpeed = value; }
        }
        public static double LinearMotorMinForce
        {
            get { return ConstraintTool.m_linearMotorMinForce; }
            set { ConstraintTool.m_linearMotorMinForce = value; }
        }
        public static double LinearMotorMaxForce
        {
            get { return ConstraintTool.m_linearMotorMaxForce; }
            set { ConstraintTool.m_linearMotorMaxForce = value; }
        }
        public static double LinearMotorElasticity
        {
            get { return ConstraintTool.m_linearMotorElasticity; }
            set { ConstraintTool.m_linearMotorElasticity = value; }
        }
        public static double LinearMotorDamping
        {
            get { return ConstraintTool.m_linearMotorDamping; }
            set { ConstraintTool.m_linearMotorDamping = value; }
        }

        public static int LinearMotorGamepadButton
        {
            get { return ConstraintTool.m_linearMotorGamepadButton; }
            set { ConstraintTool.m_linearMotorGamepadButton = value; }
        }

        public static int LinearMotorGamepadAxis
        {
            get { return ConstraintTool.m_linearMotorGamepadAxis; }
            set { ConstraintTool.m_linearMotorGamepadAxis = value; }
        }

        public static bool LinearLockEnabled
        {
            get { return ConstraintTool.m_linearLockEnabled; }
            set { ConstraintTool.m_linearLockEnabled = value; }

        }

        public static double LinearLockPosition
        {
            get { return ConstraintTool.m_linearLockPosition; }
            set { ConstraintTool.m_linearLockPosition = value; }
        }

        /// <summary>
        /// The auto-generate flags have no generic counterpart; each checkbox writes its own field.
        /// </summary>
        public static bool LinearMotorAutoGenerateForce
        {
            get { return ConstraintTool.m_linearMotorAutoGenerateForce; }
            set { ConstraintTool.m_linearMotorAutoGenerateForce = value; }
        }

        public static bool AngularMotorAutoGenerateTorque
        {
            get { return ConstraintTool.m_angularMotorAutoGenerateTorque; }
            set { ConstraintTool.m_angularMotorAutoGenerateTorque = value; }
        }

        public static double LinearLockMinForce
        {
            get { return ConstraintTool.m_linearLockMinForce; }
            set { ConstraintTool.m_linearLockMinForce = value; }
        }
        public static double LinearLockMaxForce
        {
            get { return ConstraintTool.m_linearLockMaxForce; }
            set { ConstraintTool.m_linearLockMaxForce = value; }
        }

        public static double LinearLockElasticity
        {
            get { return ConstraintTool.m_linearLockElasticity; }
            set { ConstraintTool.m_linearLockElasticity = value; }
        }

        public static double LinearLockDamping
        {
            get { return ConstraintTool.m_linearLockDamping; }
            set { ConstraintTool.m_linearLockDamping = value; }
        }

        public static bool LinearRangeEnabled
        {
            get { return ConstraintTool.m_linearRangeEnabled; }
            set { ConstraintTool.m_linearRangeEnabled = value; }

        }
        public static double LinearRangeMinRange
        {
            get { return ConstraintTool.m_linearRangeMinRange; }
            set { ConstraintTool.m_linearRangeMinRange = value; }
        }

        public static double LinearRangeMaxRange
        {
            get { return ConstraintTool.m_linearRangeMaxRange; }
            set { ConstraintTool.m_linearRangeMaxRange = value; }
        }
        public static double LinearRangeMinForce
        {
            get { return ConstraintTool.m_linearRangeMinForce; }
            set { ConstraintTool.m_linearRangeMinForce = value; }
        }
        public static double LinearRangeMaxForce
        {
            get { return ConstraintTool.m_linearRangeMaxForce; }
            set { ConstraintTool.m_linearRangeMaxForce = value; }
        }

        public static double LinearRangeElasticity
        {
            get { return ConstraintTool.m_linearRangeElasticity; }
            set { ConstraintTool.m_linearRangeElasticity = value; }
        }

        public static double LinearRangeDamping
        {
            get { return ConstraintTool.m_linearRangeDamping; }
            set { ConstraintTool.m_linearRangeDamping = value; }
        }
        /// <summary>
        /// The Angular* properties from here on bypass the type and share their fields with the
        /// generic properties under HINGE.
        /// </summary>
        public static bool AngularMotorEnabled
        {
            get { return ConstraintTool.m_angularMotorEnabled; }
            set { ConstraintTool.m_angularMotorEnabled = value; }

        }
        public static double AngularMotorSpeed
        {
            get { return ConstraintTool.m_angularMotorSpeed; }
            set { ConstraintTool.m_angularMotorSpeed = value; }
        }
        public static bool AngularMotorLockAtZeroSpeed
        {
            get { return ConstraintTool.m_angularMotorLockAtZeroSpeed; }
            set { ConstraintTool.m_angularMotorLockAtZeroSpeed = value; }
        }
        public static double AngularMotorMinTorque
        {
            get { return ConstraintTool.m_angularMotorMinTorque; }
            set { ConstraintTool.m_angularMotorMinTorque = value; }
        }
        public static double AngularMotorMaxTorque
        {
            get { return ConstraintTool.m_angularMotorMaxTorque; }
            set { ConstraintTool.m_angularMotorMaxTorque = value; }
        }
        public static double AngularMotorElasticity
        {
            get { return ConstraintTool.m_angularMotorElasticity; }
            set { ConstraintTool.m_angularMotorElasticity = value; }
        }
        public static double AngularMotorDamping
        {
            get { return ConstraintTool.m_angularMotorDamping; }
            set { ConstraintTool.m_angularMotorDamping = value; }
        }

        public static int AngularMotorGamepadButton
        {
            get { return ConstraintTool.m_angularMotorGamepadButton; }
            set { ConstraintTool.m_angularMotorGamepadButton = value; }
        }

        public static int AngularMotorGamepadAxis
        {
            get { return ConstraintTool.m_angularMotorGamepadAxis; }
            set { ConstraintTool.m_angularMotorGamepadAxis = value; }
        }

        public static bool AngularLockEnabled
        {
            get { return ConstraintTool.m_angularLockEnabled; }
            set { ConstraintTool.m_angularLockEnabled = value; }

        }
        public static double AngularLockPosition
        {
            get { return ConstraintTool.m_angularLockPosition; }
            set { ConstraintTool.m_angularLockPosition = value; }
        }
        public static double AngularLockMinTorque
        {
            get { return ConstraintTool.m_angularLockMinTorque; }
            set { ConstraintTool.m_angularLockMinTorque = value; }
        }
        public static double AngularLockMaxTorque
        {
            get { return ConstraintTool.m_angularLockMaxTorque; }
            set { ConstraintTool.m_angularLockMaxTorque = value; }
        }

        public static double AngularLockElasticity
        {
            get { return ConstraintTool.m_angularLockElasticity; }
            set { ConstraintTool.m_angularLockElasticity = value; }
        }
        public static double AngularLockDamping
        {
            get { return ConstraintTool.m_angularLockDamping; }
            set { ConstraintTool.m_angularLockDamping = value; }
        }

        /// <summary>
        /// The angular range group mirrors the linear one, with a minimum torque of 0 and unbounded
        /// range and maximum torque.
        /// </summary>
        public static bool AngularRangeEnabled
        {
            get { return ConstraintTool.m_angularRangeEnabled; }
            set { ConstraintTool.m_angularRangeEnabled = value; }
        }
        public static double AngularRangeMinRange
        {
            get { return ConstraintTool.m_angularRangeMinRange; }
            set { ConstraintTool.m_angularRangeMinRange = value; }
        }

        public static double AngularRangeMaxRange
        {
            get { return ConstraintTool.m_angularRangeMaxRange; }
            set { ConstraintTool.m_angularRangeMaxRange = value; }
        }
        public static double AngularRangeMinTorque
        {
            get { return ConstraintTool.m_angularRangeMinTorque; }
            set { ConstraintTool.m_angularRangeMinTorque = value; }
        }
        public static double AngularRangeMaxTorque
        {
            get { return ConstraintTool.m_angularRangeMaxTorque; }
            set { ConstraintTool.m_angularRangeMaxTorque = value; }
        }

        public static double AngularRangeElasticity
        {
            get { return ConstraintTool.m_angularRangeElasticity; }
            set { ConstraintTool.m_angularRangeElasticity = value; }
        }

        public static double AngularRangeDamping
        {
            get { return ConstraintTool.m_angularRangeDamping; }
            set { ConstraintTool.m_angularRangeDamping = value; }
        }
        #endregion
    }
}
