/*
 * Lets the user bind each spreadsheet variable held by the document's Excel wrapper to one model
 * object and one of that object's properties. The variable list shows the variables grouped under
 * Input, Output and Undefined headers. Picking a variable fills the object combo box, and picking
 * an object shows the radio-button tree built for that object's kind. Checking a radio button runs
 * a task that strips the object prefix from its callstring, asks FMIUtils for the function type to
 * derive direction and value type, renames the variable and rebuilds the whole view. Most
 * document-dependent methods return early until NewSimulationController has stored a controller.
 * Keys other than Delete are forwarded to SpaceClaim commands using the tracked modifier flags.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using SpaceClaim.Api.V251;
using SelsaTo.Extensibility;
using SelsaTo.Wrappers.V1;
using System.ComponentModel;
using System.Collections.Generic;

namespace SelsaTo
{
    /// <summary>
    /// Interaction logic for ExcelSetup.xaml
    /// </summary>
    public partial class ExcelSetup : UserControl
    {
        /// <summary>
        /// Set only by NewSimulationController; null means no simulation is active, and most
        /// handlers that load the document then return early.
        /// </summary>
        SimulationController m_simulationController;

        /// <summary>
        /// The one tree view currently shown; null when no valid object is chosen or the object's
        /// type maps to no tree.
        /// </summary>
        TreeView m_activeTreeView = null;


        /// <summary>Form that hosts this element.</summary>
        System.Windows.Forms.Form m_parentControl;

        /// <summary>
        /// Maps a full callstring such as "Hinge.motor.speed" to its radio button and is filled
        /// while the trees are built. Dictionary.Add throws on a duplicate key, so every callstring
        /// across all trees must be distinct, and the trees must be built only once.
        /// </summary>
        Dictionary<string, RadioButtonWithCallstring> m_radioButtons;

        /// <summary>
        /// Modifier state tracked across KeyDown/KeyUp; PassKeyDownToSpaceClaim ORs these into the
        /// Windows Forms key it looks up as a command shortcut.
        /// </summary>
        bool m_ctrlHeld = false;
        bool m_shiftHeld = false;
        bool m_altHeld = false;

        /// <summary>
        /// Raised while UpdateBindingList pushes the selected variable's state into the radio
        /// buttons and the ForceOutput box, so their Checked handlers don't write that state back
        /// as a user edit.
        /// </summary>
        bool m_ignoreChanges = false;
        /// <summary>
        /// Guards the one-time call to BuildAllTrees; a second build would register the same
        /// callstrings in m_radioButtons again and make Dictionary.Add throw.
        /// </summary>
        bool m_needsSort = true;

        /// <summary>
        /// Creates a new window
        /// </summary>
        public ExcelSetup()
        {
            m_parentControl = null;
            // Created before InitializeComponent so the dictionary exists before any tree is
            // built.
            m_radioButtons = new Dictionary<string, RadioButtonWithCallstring>();
            InitializeComponent();

            UpdateButton.Content = SelsaTo.Properties.Resources.ApplyText;

            ForceOutputText.Text = SelsaTo.Properties.Resources.ForceOutputText;

            // Adds an ascending sort on the Name property to the view of the variable list.
            ExcelVariableList.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // Starts with every tree view hidden; the trees are built lazily the first time a
            // valid object is passed in.
            SetActiveBindingListFromSelectedComponent(null);

            this.KeyDown += ExcelSetup_KeyDown;
            this.KeyUp += ExcelSetup_KeyUp;


            // Stays disabled until a variable is selected in the list.
            ForceOutput.IsEnabled = false;
        }


        /// <summary>
        /// Populates the tree views that have a builder; each radio button created here is
        /// registered in m_radioButtons, so this runs only once, behind m_needsSort.
        /// </summary>
        void BuildAllTrees()
        {

            BuildRigidBodyTree(RigidBodyTreeView);
            BuildHingeTree(HingeTreeView);
            BuildPrismaticTree(PrismaticTreeView);
            BuildCylindricalTree(CylindricalTreeView);
            BuildSpringTree(SpringTreeView);
            BuildBallJointTree(BallJointTreeView);
            BuildLockTree(LockTreeView);
            BuildSimulationTree(SimulationTreeView);

        }

        /// <summary>
        /// The header is a horizontal panel holding an optional radio button followed by an
        /// optional text label. An empty callstring gives a label-only node that cannot be chosen;
        /// an empty label gives a bare button. Every radio button shares the group name
        /// "excel_item_group", so WPF lets at most one of them be checked at a time across all
        /// trees.
        /// </summary>
        TreeViewItem CreateItem(string label, string radioButtonCallstring)
        {
            TreeViewItem tvi = new TreeViewItem();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            if (radioButtonCallstring != "")
            {
                RadioButtonWithCallstring rb = new RadioButtonWithCallstring();
                rb.Callstring = radioButtonCallstring;
                rb.GroupName = "excel_item_group";
                rb.Checked += RadioButtonChanged_SelectionChanged;
                rb.VerticalAlignment = VerticalAlignment.Center;


                // Throws ArgumentException if this callstring is already registered.
                m_radioButtons.Add(rb.Callstring, rb);
                stackPanel.Children.Add(rb);
            }
            if(label != "" )
            {
                TextBlock labelBlock = new TextBlock();
                labelBlock.Text = label;
                labelBlock.VerticalAlignment= VerticalAlignment.Center;

                stackPanel.Children.Add(labelBlock);
            }

            tvi.Header = stackPanel;

            return tvi;
        }

        /// <summary>
        /// Overload for grouping nodes: an icon plus a label and no radio button, so these nodes
        /// only structure the tree. A null image gives a plain label.
        /// </summary>
        TreeViewItem CreateItem( string label, System.Windows.Media.ImageSource imageSource )
        {
            TreeViewItem tvi = new TreeViewItem();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            
            if(imageSource != null )
            {                
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = imageSource;
                image.VerticalAlignment = VerticalAlignment.Center;
                stackPanel.Children.Add( image);
            }
            if (label != "")
            {
                TextBlock labelBlock = new TextBlock();
                labelBlock.Text = label;
                labelBlock.VerticalAlignment = VerticalAlignment.Center;

                stackPanel.Children.Add(labelBlock);
            }

            tvi.Header = stackPanel;

            return tvi;            
        }

        /// <summary>
        /// Lays out one row of radio buttons, pairing labels[i] with callstrings[i]; callstrings
        /// must be at least as long as labels or indexing throws. Unlike CreateItem, an empty
        /// callstring still gets a button and a dictionary entry here.
        /// </summary>
        TreeViewItem CreateMultiLineItem(string[] labels, string[] callstrings)
        {
            TreeViewItem tvi = new TreeViewItem();
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            for (int i = 0; i < labels.Length; ++i)
            {
                RadioButtonWithCallstring rb = new RadioButtonWithCallstring();
                rb.GroupName = "excel_item_group";
                rb.Callstring = callstrings[i];
                rb.VerticalAlignment = VerticalAlignment.Center;
                rb.Checked += RadioButtonChanged_SelectionChanged;
                m_radioButtons.Add(rb.Callstring, rb);
                stackPanel.Children.Add(rb);
                TextBlock labelBlock = new TextBlock();
                labelBlock.VerticalAlignment = VerticalAlignment.Center;
                labelBlock.Text = labels[i];

                stackPanel.Children.Add(labelBlock);
            }

            tvi.Header = stackPanel;

            return tvi;
        }

        /// <summary>
        /// Binds the parent's own button to the magnitude and adds one child row for the
        /// components. For example, "RigidBody.velocity" yields "RigidBody.velocity.magnitude" on
        /// the parent and ".x", ".y", ".z" variants on the child row.
        /// </summary>
        TreeViewItem CreateVector(string label, string callstring)
        {
            TreeViewItem parent = CreateItem(label, callstring + ".magnitude");
            parent.Items.Add(CreateMultiLineItem(new string[] { "X", "Y", "Z" }, new string[] { callstring + ".x", callstring + ".y", callstring + ".z" }));            
            
            return parent;
        }

        /// <summary>
        /// The parent node has only an icon and label, so it cannot be chosen itself; the child row
        /// binds "&lt;callstring&gt;.min" and "&lt;callstring&gt;.max".
        /// </summary>
        TreeViewItem CreateRange(string label, string callstring, ImageSource image)
        {
            TreeViewItem item = CreateItem(label, image);

            item.Items.Add(CreateMultiLineItem(new string[] { SelsaTo.Properties.Resources.MinString, SelsaTo.Properties.Resources.MaxString }, new string[] { callstring + ".min", callstring + ".max" }));
            return item;
        }

        /// <summary>
        /// For example, "Prismatic.motor" yields "Prismatic.motor.forceLimit.min" and
        /// "Prismatic.motor.forceLimit.max".
        /// </summary>
        TreeViewItem CreateForceLimit( string callstring )
        {
            return CreateRange( SelsaTo.Properties.Resources.ForceLimitText, callstring + ".forceLimit", ForceLimitImage);
        }
        /// <summary>
        /// Angular counterpart of CreateForceLimit, using the ".torqueLimit" segment and the same
        /// icon.
        /// </summary>
        TreeViewItem CreateTorqueLimit(string callstring)
        {
            return CreateRange(SelsaTo.Properties.Resources.TorqueLimitText, callstring + ".torqueLimit", ForceLimitImage);
        }

        /// <summary>
        /// For example, "Hinge" yields "Hinge.enable", and "Hinge.motor" yields
        /// "Hinge.motor.enable".
        /// </summary>
        TreeViewItem CreateEnable(string callstring)
        {
            return CreateItem(SelsaTo.Properties.Resources.EnablePropertyText, callstring + ".enable" );
        }

        TreeViewItem CreateForces()
        {
            // The cast picks the ImageSource overload; a bare null would be ambiguous between the
            // string and ImageSource overloads.
            return CreateItem(SelsaTo.Properties.Resources.ForcesText, (ImageSource)null);
        }

        /// <summary>
        /// Adds four vector nodes for the forces and torques on the two connected bodies. For
        /// example, "Hinge" gives "Hinge.body1Force.x" through "Hinge.body2Torque.magnitude". Each
        /// label is a resource string plus " 1 " or " 2 " plus the force or torque text.
        /// </summary>
        TreeViewItem CreateBodyForces(string callstring)
        {
            TreeViewItem tvi = CreateItem(SelsaTo.Properties.Resources.BodyForcesText, (ImageSource)null);
            tvi.Items.Add(CreateVector(SelsaTo.Properties.Resources.RigidBodyOptions + " 1 " + SelsaTo.Properties.Resources.ForceText, callstring + ".body1Force"));
            tvi.Items.Add(CreateVector(SelsaTo.Properties.Resources.RigidBodyOptions + " 1 " + SelsaTo.Properties.Resources.TorqueText, callstring +".body1Torque" ));
            tvi.Items.Add(CreateVector(SelsaTo.Properties.Resources.RigidBodyOptions + " 2 " + SelsaTo.Properties.Resources.ForceText, callstring + ".body2Force" ));
            tvi.Items.Add(CreateVector(SelsaTo.Properties.Resources.RigidBodyOptions + " 2 " + SelsaTo.Properties.Resources.TorqueText, callstring + ".body2Torque" ));

            return tvi;
        }

        /// <summary>
        /// Linear spring block: an enable flag, a position value and a force-limit range, all under
        /// the given prefix such as "Prismatic.spring".
        /// </summary>
        TreeViewItem CreateLinearSpringInput(string label, string callstring)
        {
            TreeViewItem tvi = CreateItem( label, SpringImage);
            tvi.Items.Add(CreateEnable( callstring ));
            tvi.Items.Add(CreateItem( SelsaTo.Properties.Resources.PositionPropertyText, callstring + ".position" ));
            tvi.Items.Add(CreateForceLimit( callstring ));

            return tvi;

        }

        /// <summary>
        /// Linear motor block: an enable flag, a target speed bound to ".speed", and a force-limit
        /// range.
        /// </summary>
        TreeViewItem CreateLinearMotorInput(string label, string callstring)
        {
            TreeViewItem tvi = CreateItem(label, MotorImage);
            tvi.Items.Add(CreateEnable(callstring));
            tvi.Items.Add(CreateItem(SelsaTo.Properties.Resources.TargetSpeedText, callstring + ".speed" ));
            tvi.Items.Add(CreateForceLimit(callstring));

            return tvi;

        }

        /// <summary>
        /// Linear range block. The nested range adds one more ".range" segment, so
        /// "Prismatic.range" yields "Prismatic.range.range.min" and "Prismatic.range.range.max".
        /// </summary>
        TreeViewItem CreateLinearRangeInput(string label, string callstring)
        {
            TreeViewItem tvi = CreateItem(label, RangeImage);
            tvi.Items.Add(CreateEnable(callstring));
            // A null image makes this range node a plain label.
            tvi.Items.Add(CreateRange( SelsaTo.Properties.Resources.RangeText, callstring + ".range", null));
            tvi.Items.Add(CreateForceLimit(callstring));

            return tvi;
        }

        /// <summary>
        /// Angular spring block; same as the linear form but with a torque limit instead of a force
        /// limit.
        /// </summary>
        TreeViewItem CreateAngularSpringInput(string label, string callstring)
        {
            TreeViewItem tvi = CreateItem(label, SpringImage);
            tvi.Items.Add(CreateEnable( callstring ));
            tvi.Items.Add(CreateItem(SelsaTo.Properties.Resources.PositionPropertyText, callstring + ".position" ));
            tvi.Items.Add(CreateTorqueLimit(callstring));

            return tvi;

        }

        /// <summary>
        /// Angular motor block: enable, target speed and a torque-limit range.
        /// </summary>
        TreeViewItem CreateAngularMotorInput(string label, string callstring)
        {
            TreeViewItem tvi = CreateItem(label, MotorImage);
            tvi.Items.Add(CreateEnable(callstring));
            tvi.Items.Add(CreateItem(SelsaTo.Properties.Resources.TargetSpeedText, callstring + ".speed" ));
            tvi.Items.Add(CreateTorqueLimit(callstring));

            return tvi;

        }

        /// <summary>
        /// Angular range block; "Hinge.range" yields "Hinge.range.range.min"/".max" plus a torque
        /// limit.
        /// </summary>
        TreeViewItem CreateAngularRangeInput(string label, string callstring)
        {
            TreeViewItem tvi = CreateItem(label, RangeImage);
            tvi.Items.Add(CreateEnable(callstring));
            tvi.Items.Add(CreateRange( SelsaTo.Properties.Resources.RangeText, callstring + ".range", null));
            tvi.Items.Add(CreateTorqueLimit(callstring));

            return tvi;
        }

        /// <summary>
        /// Top-level Input node with its icon; it has no radio button of its own.
        /// </summary>
        TreeViewItem CreateInputItem()
        {
            return CreateItem( SelsaTo.Properties.Resources.InputText, InputImage);
        }

        /// <summary>
        /// Top-level Output node with its icon; it has no radio button of its own.
        /// </summary>
        TreeViewItem CreateOutputItem()
        {
            return CreateItem( SelsaTo.Properties.Resources.OutputText, OutputImage);
        }

        /// <summary>
        /// Every callstring here starts with "RigidBody.". UpdateBindingList can only re-check a
        /// button when this first segment equals what SpaceClaimUtils.AgXNameFromType returns for
        /// the bound object, because it rebuilds the dictionary key from that name plus the stored
        /// callstring.
        /// </summary>
        void BuildRigidBodyTree(TreeView target)
        {

            //Input item

            TreeViewItem inputItem = CreateInputItem();
            // Velocity inputs are vectors, so both the magnitude and the x/y/z components can be
            // chosen.
            inputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.VelocityText, "RigidBody.velocity"));
            inputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.AngularVelocityText, "RigidBody.angularVelocity"));
            TreeViewItem forcesItem = CreateItem(SelsaTo.Properties.Resources.ForcesText, (ImageSource)null);
            forcesItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.ForceText, "RigidBody.force"));
            forcesItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.TorqueText, "RigidBody.torque"));
            inputItem.Items.Add(forcesItem);
            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();
            outputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.PositionPropertyText, "RigidBody.position"));
            // Rotation is exposed through Euler angles. Removing the object prefix leaves
            // "rotation.eulerAngles.x" as the stored callstring for the X button.
            outputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.RotationPropertyText, "RigidBody.rotation.eulerAngles"));
            outputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.CurrentVelocityText, "RigidBody.currentVelocity"));
            outputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.CurrentAngularVelocityText, "RigidBody.currentAngularVelocity"));
            outputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.AccelerationText, "RigidBody.acceleration"));
            outputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.AngularAccelerationText, "RigidBody.angularAcceleration"));
            target.Items.Add(outputItem);
        }

        /// <summary>
        /// Hinge inputs are the joint's own enable flag plus angular motor, range and spring
        /// blocks. Outputs are the angle, the speed, the torque from each sub-part and the body
        /// forces.
        /// </summary>
        void BuildHingeTree(TreeView target)
        {

            TreeViewItem inputItem = CreateInputItem();

            // Binds "Hinge.enable", which is distinct from the sub-part flags such as
            // "Hinge.motor.enable".
            inputItem.Items.Add(CreateEnable( "Hinge" ));
            inputItem.Items.Add(CreateAngularMotorInput( SelsaTo.Properties.Resources.MotorText, "Hinge.motor"));
            inputItem.Items.Add(CreateAngularRangeInput( SelsaTo.Properties.Resources.RangeText, "Hinge.range"));
            inputItem.Items.Add(CreateAngularSpringInput( SelsaTo.Properties.Resources.SpringText, "Hinge.spring"));

            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();
            outputItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.AnglePropertyText, "Hinge.angle"));
            outputItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.CurrentSpeedText, "Hinge.currentSpeed"));
            TreeViewItem individualForcesItem = CreateForces();
            individualForcesItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.MotorTorqueText, "Hinge.motor.currentTorque"));
            individualForcesItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.RangeTorqueText, "Hinge.range.currentTorque"));
            individualForcesItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.SpringTorqueText, "Hinge.spring.currentTorque"));
            individualForcesItem.Items.Add(CreateBodyForces("Hinge"));
            outputItem.Items.Add(individualForcesItem);

            target.Items.Add(outputItem);
        }

        /// <summary>
        /// Same layout as the hinge tree, but with linear blocks, so the sub-parts report forces
        /// instead of torques.
        /// </summary>
        void BuildPrismaticTree(TreeView target)
        {
            TreeViewItem inputItem = CreateInputItem();

            inputItem.Items.Add(CreateEnable( "Prismatic" ));
            inputItem.Items.Add(CreateLinearMotorInput( SelsaTo.Properties.Resources.MotorText, "Prismatic.motor"));
            inputItem.Items.Add(CreateLinearRangeInput( SelsaTo.Properties.Resources.RangeText, "Prismatic.range"));
            inputItem.Items.Add(CreateLinearSpringInput( SelsaTo.Properties.Resources.SpringText, "Prismatic.spring"));

            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();            
            outputItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.PositionPropertyText, "Prismatic.position"));
            outputItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.CurrentSpeedText, "Prismatic.currentSpeed"));
            TreeViewItem individualForcesItem = CreateForces();
            individualForcesItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.MotorForceText, "Prismatic.motor.currentForce"));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.RangeForceText, "Prismatic.range.currentForce"));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.SpringForceText, "Prismatic.spring.currentForce"));
            individualForcesItem.Items.Add(CreateBodyForces("Prismatic"));
            outputItem.Items.Add(individualForcesItem);

            target.Items.Add(outputItem);
        }

        /// <summary>
        /// Cylindrical joints have both a linear and an angular variant of the motor, range and
        /// spring, each with its own prefix such as "CylindricalJoint.motorLinear".
        /// </summary>
        void BuildCylindricalTree(TreeView target)
        {
            TreeViewItem inputItem = CreateInputItem();

            inputItem.Items.Add(CreateEnable( "CylindricalJoint"));
            inputItem.Items.Add(CreateLinearMotorInput(SelsaTo.Properties.Resources.LinearMotorOptions, "CylindricalJoint.motorLinear" ));
            inputItem.Items.Add(CreateAngularMotorInput( SelsaTo.Properties.Resources.AngularMotorOptions, "CylindricalJoint.motorAngular"));
            inputItem.Items.Add(CreateLinearRangeInput(SelsaTo.Properties.Resources.LinearRangeOptions, "CylindricalJoint.rangeLinear" ));
            inputItem.Items.Add(CreateAngularRangeInput(SelsaTo.Properties.Resources.AngularRangeOptions, "CylindricalJoint.rangeAngular"));
            inputItem.Items.Add(CreateLinearSpringInput(SelsaTo.Properties.Resources.LinearSpringOptions, "CylindricalJoint.springLinear"));
            inputItem.Items.Add(CreateAngularSpringInput( SelsaTo.Properties.Resources.AngularSpringOptions, "CylindricalJoint.springAngular"));
            
            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();            
            outputItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.PositionPropertyText, "CylindricalJoint.position"));
            outputItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.AnglePropertyText, "CylindricalJoint.angle"));
            outputItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.LinearPropertyText + " " + SelsaTo.Properties.Resources.CurrentSpeedText, "CylindircalJoint.currentSpeedLinear" ));
            outputItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.AngularPropertyText + " " + SelsaTo.Properties.Resources.CurrentSpeedText, "CylindircalJoint.currentSpeedAngular" ));
            TreeViewItem individualForcesItem = CreateForces();
            // The linear sub-parts report forces and the angular sub-parts, below, report torques.
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.MotorForceText, "CylindricalJoint.motorLinear.currentForce" ));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.RangeForceText, "CylindricalJoint.rangeLinear.currentForce" ));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.SpringForceText, "CylindricalJoint.springLinear.currentForce" ));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.MotorTorqueText, "CylindricalJoint.motorAngular.currentTorque" ));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.RangeTorqueText, "CylindricalJoint.rangeAngular.currentTorque" ));
            individualForcesItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.SpringTorqueText, "CylindricalJoint.springAngular.currentTorque" ));
            individualForcesItem.Items.Add(CreateBodyForces("CylindricalJoint"));
            outputItem.Items.Add(individualForcesItem);

            target.Items.Add(outputItem);

        }

        /// <summary>
        /// Tree for distance-joint constraints, which are shown when the constraint type is
        /// DISTANCE.
        /// </summary>
        void BuildSpringTree(TreeView target)
        {
            TreeViewItem inputItem = CreateInputItem();

            // Input item
            inputItem.Items.Add(CreateEnable( "DistanceJoint" ));
            // Elasticity and damping are single scalar inputs, so they get plain radio items
            // rather than vector or range groups.
            inputItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.Elasticity, "DistanceJoint.elasticity" ));
            inputItem.Items.Add(CreateItem(SelsaTo.Properties.Resources.DampingText, "DistanceJoint.damping" ));

            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();

            // The only joint-specific output here is the current length; the body forces follow.
            outputItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.CurrentLengthPropertyText, "DistanceJoint.currentLength"));
            outputItem.Items.Add(CreateBodyForces("DistanceJoint"));
            target.Items.Add(outputItem);

        }

        /// <summary>
        /// A lock joint exposes only its enable flag as input and the body forces as output.
        /// </summary>
        void BuildLockTree(TreeView target)
        {
            TreeViewItem inputItem = CreateInputItem();

            // Input item
            inputItem.Items.Add(CreateEnable("LockJoint"));

            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();

            outputItem.Items.Add(CreateBodyForces("LockJoint"));
            target.Items.Add(outputItem);
        }

        /// <summary>
        /// Same shape as the lock tree, under the "BallJoint" prefix.
        /// </summary>
        void BuildBallJointTree(TreeView target)
        {
            TreeViewItem inputItem = CreateInputItem();

            // Input item
            inputItem.Items.Add(CreateEnable("BallJoint"));

            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();

            outputItem.Items.Add(CreateBodyForces("BallJoint"));
            target.Items.Add(outputItem);
        }

        /// <summary>
        /// Simulation-wide settings: frequency and gravity as inputs, elapsed time as output.
        /// </summary>
        void BuildSimulationTree(TreeView target)
        {
            //Input item

            TreeViewItem inputItem = CreateInputItem();
            inputItem.Items.Add( CreateItem( SelsaTo.Properties.Resources.FrequencyText, "Simulation.frequency") );
            inputItem.Items.Add(CreateVector(SelsaTo.Properties.Resources.GravityText, "Simulation.gravity" ));
            target.Items.Add(inputItem);

            //Output item

            TreeViewItem outputItem = CreateOutputItem();
            outputItem.Items.Add(CreateItem( SelsaTo.Properties.Resources.OperationTimeText, "Simulation.time"));
            target.Items.Add(outputItem);
        }



        #region Dependency Properties

        /// <summary>
        /// Each of these getters calls GetResourceImage on every access rather than caching the
        /// image.
        /// </summary>
        public static ImageSource DeleteVariableImage
        {
            get { return SpaceClaimUtils.GetResourceImage("Delete16x16.png", "common/"); }
        }

        public static ImageSource AddVariableImage
        {
            get { return SpaceClaimUtils.GetResourceImage("Plus.png", "plot/"); }
        }

        public static ImageSource MotorImage
        {
            get { return SpaceClaimUtils.GetResourceImage("motor.png", "options/"); }
        }

        public static ImageSource RangeImage
        {
            get { return SpaceClaimUtils.GetResourceImage("range.png", "options/"); }
        }

        public static ImageSource SpringImage
        {
            get { return SpaceClaimUtils.GetResourceImage("LinearSpring16x16.png", "common/"); }
        }

        public static ImageSource InputImage
        {
            get { return SpaceClaimUtils.GetResourceImage("Input16x16.png", "common/"); }
        }

        public static ImageSource OutputImage
        {
            get { return SpaceClaimUtils.GetResourceImage("Output16x16.png", "common/"); }
        }

        public static ImageSource ForceLimitImage
        {
            get { return SpaceClaimUtils.GetResourceImage("ForceLimit16x16.png", "common/");  }
        }

        #endregion Dependency Properties

        /// <summary>
        /// Detaches from the previous controller before switching, so no handler stays on an old
        /// controller and repeated calls don't subscribe twice. The new value may be null when no
        /// simulation is active.
        /// </summary>
        public void NewSimulationController()
        {
            if (this.SimulationController != null)
            {
                this.SimulationController.SynchronizedChanged -= OnSyncChanged;
            }

            m_simulationController = SelsaTo.SimulationController.ActiveSimulationOrNull;

            if (this.SimulationController != null)
            {
                this.SimulationController.SynchronizedChanged += OnSyncChanged;
            }
        }

        /// <summary>
        /// Does nothing unless the Excel capsule is active; otherwise it queues UpdateAllComponents
        /// through SpaceClaimUtils.BeginInvoke instead of running it inside the event.
        /// </summary>
        void OnSyncChanged(object sender, EventArgs e)
        {
            if (ModificationManager.ExcelCapsule.IsActive)
            {
                SpaceClaimUtils.BeginInvoke(new Action(() =>
                {
                    UpdateAllComponents();
                    }));
            }
        }

        #region Event Handlers

        /// <summary>
        /// Delete removes the selected variable and is not forwarded; every other key goes to
        /// PassKeyDownToSpaceClaim.
        /// </summary>
        void ExcelSetup_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                DeleteSelectedExcelVariable();
            }
            else
            {
                PassKeyDownToSpaceClaim(e);
            }
        }

        /// <summary>
        /// Modifier presses only set flags. Any other key is turned into a Windows Forms key code,
        /// combined with the held modifiers and looked up as a SpaceClaim command. For example,
        /// Ctrl then Z becomes Keys.Z | Keys.Control. When a command matches, it is executed and
        /// the event is marked handled so WPF does not process it further.
        /// </summary>
        private void PassKeyDownToSpaceClaim(KeyEventArgs e)
        {
            // While Alt is down, WPF reports Key.System and puts the real key in SystemKey.
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
                m_ctrlHeld = true;
            else if (key == Key.LeftAlt || key == Key.RightAlt)
                m_altHeld = true;
            else if (key == Key.LeftShift || key == Key.RightShift)
                m_shiftHeld = true;
            else
            {
                var formKey = (System.Windows.Forms.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(key);
                if (m_ctrlHeld) formKey |= System.Windows.Forms.Keys.Control;
                if (m_altHeld) formKey |= System.Windows.Forms.Keys.Alt;
                if (m_shiftHeld) formKey |= System.Windows.Forms.Keys.Shift;
                var cmd = Command.GetCommand(formKey);
                if (cmd != null)
                {
                    cmd.Execute();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Mirrors the modifier detection in PassKeyDownToSpaceClaim, including the Key.System
        /// case, so a released modifier clears the flag it set.
        /// </summary>
        void ExcelSetup_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
                m_ctrlHeld = false;
            else if (key == Key.LeftAlt || key == Key.RightAlt)
                m_altHeld = false;
            else if (key == Key.LeftShift || key == Key.RightShift)
                m_shiftHeld = false;
        }

        /// <summary>
        /// Lazily walks the visual parents from this control up to the root; the control itself is
        /// not yielded.
        /// </summary>
        System.Collections.Generic.IEnumerable<DependencyObject> Ancestors()
        {
            DependencyObject current = VisualTreeHelper.GetParent(this);
            while (current != null)
            {
                yield return current;
                current = VisualTreeHelper.GetParent(current);
            }
        }

        /// <summary>
        /// Refreshes the object combo box first, which clears its selection and re-selects the
        /// variable's object if it is listed. A variable with no object yet opens the drop-down to
        /// prompt for one. ForceOutput is enabled for any selected variable and is not disabled
        /// here.
        /// </summary>
        private void ExcelVariableList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateObjectSearchBox();

            SelsaTo.Wrappers.V1.IExcelVariable var = GetSelectedExcelVariable();
            if (var != null)
            {
                if (var.Object == null)
                {
                    ObjectSearchBox.IsDropDownOpen = true;
                    ObjectSearchBox.Focus();
                }
                
                ForceOutput.IsEnabled = true;

            }
        }

        /// <summary>
        /// Called by parent of this window when window is about to close.
        /// </summary>
        public void ParentClosing()
        {

        }

        /// <summary>
        /// Rebuilds the visible tree and radio state for the chosen object, then makes that object
        /// SpaceClaim's single selection so it is highlighted in the model.
        /// </summary>
        private void ObjectSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateBindingList();

            if (ObjectSearchBox.SelectedItem != null)
            {
                ComponentElement ce = ObjectSearchBox.SelectedItem as ComponentElement;

                if (ce.CustomObject != null)
                {
                    SpaceClaim.Api.V251.Window.ActiveWindow.ActiveContext.SingleSelection = ce.CustomObject;
                }
            }
        }

        private void ObjectComboBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        void FinalizeModelDescriptionText()
        {
            SimulationController sc = this.SimulationController;
            if (sc == null)
                return;

            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sc.Document);
        }
        
        #endregion Event Handlers

        /// <summary>
        /// Skipped while m_ignoreChanges is set. The callstring is copied into a local before the
        /// task is built, and the update runs inside SpaceClaimUtils.ExecuteTask under the
        /// ChangedExcelVariableText label.
        /// </summary>
        void RadioButtonChanged_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (m_ignoreChanges)
                return;

            RadioButtonWithCallstring rb = sender as RadioButtonWithCallstring;

            if ( rb != null)
            {
                string cs = rb.Callstring;

                SpaceClaimUtils.ExecuteTask(SelsaTo.Properties.Resources.ChangedExcelVariableText, new Task(() =>
                {
                    UpdateExcelVariableFromRadioButton(cs);
                }), false);
            }
        }

        void NewVariableButton_Click(object sender, RoutedEventArgs e)
        {
            // The button handler only delegates; CreateEmptyVariable does the work.
            CreateEmptyVariable();
        }

        /// <summary>
        /// The default name starts at the count of existing variables, e.g. with 3 variables it is
        /// "ExcelVar3", and counts up past any name already in use.
        /// </summary>
        public void CreateEmptyVariable()
        {
            SimulationController sc = this.SimulationController;
            if (sc == null)
                return;
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sc.Document);
            ExcelWrapper excel = dos.Excel;

            // Starts the search from the variable count and steps up past taken names.
            int n = excel.Variables.Count();
            while (excel.VariableExists("ExcelVar" + n.ToString()))
                n++;
            // Created with an empty callstring and no object; the user binds it next through the
            // combo box and the tree.
            SelsaTo.Wrappers.V1.IExcelVariable var = CreateExcelVariable(excel, "ExcelVar" + n.ToString(), "", null);
            // The list must be rebuilt before selecting, because SetSelectedExcelVariable matches
            // existing list items by name.
            SetVariables( excel.Variables.ToList() );
            SetSelectedExcelVariable(var);

            // Opens the object drop-down so the next step for the user is choosing an object.
            ObjectSearchBox.IsDropDownOpen = true;
            ObjectSearchBox.Focus();
        }

        /// <summary>
        /// The result is captured from inside the task lambda, so the returned value is set only if
        /// ExecuteTask has run the task by the time it returns; otherwise null is returned.
        /// </summary>
        public IExcelVariable CreateExcelVariable(SelsaTo.Wrappers.V1.ExcelWrapper Excel, string name, string callstring, ICustomObject cObj)
        {
            IExcelVariable returnVar = null;
            SpaceClaimUtils.ExecuteTask("Creating Excel Variable", new Task(() => { returnVar = Excel.CreateExcelVariable(name, callstring, cObj); }), false);
            return returnVar;
        }

        /// <summary>
        /// Refreshes the variable list and the object combo box from the document. Because
        /// SetVariables clears the list, the selected variable is captured first and then
        /// re-selected by name. It is re-selected only if it is still complete, valid and present;
        /// otherwise nothing is selected and ForceOutput is disabled.
        /// </summary>
        public void UpdateAllComponents()
        {
            SimulationController sc = this.SimulationController;
            if (sc == null)
                return;


            SelsaTo.Wrappers.V1.IExcelVariable original_var = GetSelectedExcelVariable();
            SelsaTo.DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sc.Document);
            ExcelWrapper excel = dos.Excel;

            // Validates the wrapper before its variables are listed.
            excel.ValidateExcelWrapper();

            SetVariables(excel.Variables.ToList());

            UpdateObjectSearchBox(dos);


            if (original_var != null && original_var.IsCompleteAndValid() && excel.VariableExists(original_var.Name) )
            {
                // Looks the variable up again by name because the list now holds new ListBoxItems
                // and the wrapper's own instance should be selected.
                SetSelectedExcelVariable( excel.GetVariable( original_var.Name ) );
                ForceOutput.IsEnabled = true;
            }
            else
            {
                ForceOutput.IsEnabled = false;
            }
            
        }

        /// <summary>
        /// Remembers the selected row index before the refresh and re-selects the same row
        /// afterwards, moving up one when it fell off the end. For example, with 5 rows and index 4
        /// selected, deleting leaves 4 rows, so index 3 is chosen. The row landed on may be a
        /// header, for which GetSelectedExcelVariable returns null.
        /// </summary>
        void DeleteSelectedExcelVariable()
        {
            SimulationController sc = this.SimulationController;
            if (sc == null)
                return;
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sc.Document);
            SelsaTo.Wrappers.V1.IExcelVariable variable = GetSelectedExcelVariable();
            int index = ExcelVariableList.SelectedIndex;
            if (variable != null)
            {
                // Removal runs as a SpaceClaim task; the list is refreshed afterwards even when no
                // variable was selected.
                SpaceClaimUtils.ExecuteTask("Removing Excel Variable", new Task(() => { dos.Excel.RemoveExcelVariable(variable); }), false);
                
            }

            UpdateAllComponents();
            if (index >= ExcelVariableList.Items.Count)
            {
                ExcelVariableList.SelectedIndex = --index;
            }
            else
            {
                ExcelVariableList.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Rebuilds the list only, without validating the wrapper or restoring the selection.
        /// </summary>
        void UpdateVariables()
        {
            SimulationController sc = this.SimulationController;
            if (sc == null)
                return;
            SelsaTo.DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sc.Document);
            ExcelWrapper excel = dos.Excel;
            SetVariables(excel.Variables);
        }

        /// <summary>
        /// Drops everything up to and including the first dot, so "Hinge.motor.speed" becomes
        /// "motor.speed". With no dot, IndexOf returns -1 and the whole string is kept.
        /// </summary>
        string RemoveObjectInCommand(string command)
        {
            return command.Substring(command.IndexOf('.') + 1);
        }
        /// <summary>
        /// Builds "&lt;object&gt;.&lt;callstring&gt;" and appends a counter starting at 1 until the
        /// name is free. For example, if "Hinge1.motor.speed" is taken, "Hinge1.motor.speed1" is
        /// tried next, then "...2". An empty object name becomes "Simulation".
        /// </summary>
        static string generateName(ExcelWrapper Excel, string objectName, string callstring)
        {
            if( objectName == "" )
            {
                objectName = "Simulation";
            }
            string name = objectName + "." + callstring;
            string name_orig = name;
            int postfix = 1;

            while( Excel.VariableExists(name) )
            {
                name = name_orig + postfix;
                postfix++;
            }

            return name;
        }


        /// <summary>
        /// Runs inside the task started by the radio-button handler. It strips the object prefix,
        /// reads the function-type flags for that callstring, and chooses the direction and value
        /// type. It then renames the variable and writes all five fields before refreshing the
        /// view. A callstring that is neither writable nor readable leaves the variable unchanged.
        /// </summary>
        void UpdateExcelVariableFromRadioButton( string command )
        {
            if (command == "")
                return;

            ExcelWrapper excel = StructureUtils.LoadDynamicsObjects(SimulationController.Document).Excel;

            ComponentElement comp = ObjectSearchBox.SelectedItem as ComponentElement;
            IExcelVariable var = GetSelectedExcelVariable();

            // Returns quietly when no list row holding a variable is selected, for example a
            // header row.
            if (var == null)
            {
                return;
            }


            CustomObject CO = comp.CustomObject as CustomObject;
            string callstring = RemoveObjectInCommand(command);
            FMIUtils.GetFMICallStringsFromCustomObject(CO);


            string name = var.Name;

            ExcelWrapper.Direction dir;
            CallTree.FunctionType functionType = FMIUtils.GetFunctionTypeFromCallString(CO, callstring);
            // A writable callstring becomes FROM_DOCUMENT, which SetVariables lists under Input,
            // unless ForceOutput is ticked. In that case it falls through to the READ test and
            // becomes TO_DOCUMENT, listed under Output.
            if ((functionType & CallTree.FunctionType.WRITE) != 0 && !var.ForceOutput)
            {
                dir = ExcelWrapper.Direction.FROM_DOCUMENT;
            }
            else if ((functionType & CallTree.FunctionType.READ) != 0)
            {
                dir = ExcelWrapper.Direction.TO_DOCUMENT;
            }
            else
            {
                return;
            }

            ExcelWrapper.ValueType type;

            // The checks run in order, so when several type flags are set, REAL wins over BOOLEAN,
            // which wins over UINT.
            if ((functionType & CallTree.FunctionType.REAL) != 0)
            {
                type = ExcelWrapper.ValueType.REAL;
            }
            else if ((functionType & CallTree.FunctionType.BOOLEAN) != 0)
            {
                type = ExcelWrapper.ValueType.BOOLEAN;
            }
            else if ((functionType & CallTree.FunctionType.UINT) != 0)
            {
                type = ExcelWrapper.ValueType.UINT;
            }
            else
            {
                type = ExcelWrapper.ValueType.UNDEFINED;
            }


            // The name is regenerated from the object's name and the stripped callstring,
            // replacing whatever name the variable had.
            name = generateName(excel, CO.Name, callstring);

            var.CallString = callstring;
            var.Direction = dir;
            var.Object = CO;
            var.Name = name;
            var.ValueType = type;

            UpdateAllComponents();
        }

        /// <summary>
        /// Recomputes direction and value type from the selected variable's stored object and
        /// callstring; it does nothing unless a variable with a callstring and an object is
        /// selected. Unlike UpdateExcelVariableFromRadioButton, the WRITE test here does not look
        /// at ForceOutput.
        /// </summary>
        public void ReplaceVariableFromCurrentOptions()
        {
            ExcelWrapper excel = StructureUtils.LoadDynamicsObjects(this.SimulationController.Document).Excel;

            if (HasSelectedAndCompleteVariable())
            {
                IExcelVariable var = GetSelectedExcelVariable();
                ICustomObject CO = var.Object;
                string callstring = var.CallString;
                string name = var.Name;

                ExcelWrapper.Direction dir;
                CallTree.FunctionType functionType = FMIUtils.GetFunctionTypeFromCallString(CO, callstring);
                // Same precedence as the radio-button path: WRITE then READ, and otherwise return
                // without changes.
                if ((functionType & CallTree.FunctionType.WRITE) != 0)
                {
                    dir = ExcelWrapper.Direction.FROM_DOCUMENT;
                }
                else if ((functionType & CallTree.FunctionType.READ) != 0)
                {
                    dir = ExcelWrapper.Direction.TO_DOCUMENT;
                }
                else
                {
                    return;
                }

                ExcelWrapper.ValueType type;

                if ((functionType & CallTree.FunctionType.REAL) != 0)
                {
                    type = ExcelWrapper.ValueType.REAL;
                }
                else if ((functionType & CallTree.FunctionType.BOOLEAN) != 0)
                {
                    type = ExcelWrapper.ValueType.BOOLEAN;
                }
                else if ((functionType & CallTree.FunctionType.UINT) != 0)
                {
                    type = ExcelWrapper.ValueType.UINT;
                }
                else
                {
                    type = ExcelWrapper.ValueType.UNDEFINED;
                }

                // Name, callstring and object are written back with the values just read; only
                // direction and value type can change.
                var.Name = name;
                var.CallString = callstring;
                var.Object = CO;
                var.Direction = dir;
                var.ValueType = type;


                UpdateAllComponents();

            }
        }

        /// <summary>
        /// Matches list rows by variable name. Header rows and separators yield null from
        /// GetExcelVar and are skipped. If nothing matches, the current selection is left as it
        /// was. var must be non-null once any row holding a variable is reached.
        /// </summary>
        void SetSelectedExcelVariable( IExcelVariable var )
        {
            foreach (var chld in ExcelVariableList.Items)
            {
                ListBoxItem listBoxItem = chld as ListBoxItem;
               IExcelVariable ev = GetExcelVar(listBoxItem);
                if (ev != null && ev.Name == var.Name)
                {
                    ExcelVariableList.SelectedItem = chld;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the combo selection first so the previous variable's object does not stay shown.
        /// It then picks the element whose CustomObject is the same instance as the variable's
        /// object; == on these interface types compares references. With no selected row, the box
        /// is disabled instead.
        /// </summary>
        void UpdateObjectSearchBox()
        {
            if (!HasSelectedVariable())
            {
                ObjectSearchBox.IsEnabled = false;
                ObjectSearchBox.SelectedItem = null;
            }
            else
            {
                ObjectSearchBox.IsEnabled = true;
                ObjectSearchBox.SelectedItem = null;

                IExcelVariable var = GetSelectedExcelVariable();

                if (var != null && var.Object != null)
                {
                   
                    foreach (ComponentElement ce in ObjectSearchBox.Items)
                    {
                        if (ce.CustomObject == var.Object)
                        {
                            ObjectSearchBox.SelectedItem = ce;
                            return;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Hides or shows all nine tree views at once, including ConveyorBeltTreeView.
        /// </summary>
        void SetTreeViewVisibility(Visibility vb)
        {
            SimulationTreeView.Visibility = vb;
            HingeTreeView.Visibility = vb;
            RigidBodyTreeView.Visibility = vb;
            PrismaticTreeView.Visibility = vb;
            CylindricalTreeView.Visibility = vb;
            LockTreeView.Visibility = vb;
            BallJointTreeView.Visibility = vb;
            SpringTreeView.Visibility = vb;
            ConveyorBeltTreeView.Visibility = vb;
        }

        /// <summary>
        /// Hides every tree, then shows at most one tree chosen by the object's type, and for
        /// constraints by the constraint kind. The trees are built here on the first valid object.
        /// </summary>
        void SetActiveBindingListFromSelectedComponent(ICustomObject cObj)
        {

            SetTreeViewVisibility(Visibility.Hidden);

            if (!SpaceClaimUtils.IsValid(cObj))
            {
                m_activeTreeView = null;
            }
            else
            {

                if (m_needsSort)
                {
                    BuildAllTrees();
                    m_needsSort = false;
                }

                if (cObj.Type == SelsaTo.Wrappers.V1.RigidBodyWrapper.Type)
                {
                    m_activeTreeView = RigidBodyTreeView;
                }
                else if (cObj.Type == SelsaTo.Wrappers.V1.ConstraintWrapper.Type)
                {
                    // Constraints share one wrapper type, so the concrete joint kind picks the
                    // tree.
                    ConstraintWrapper cw = ConstraintWrapper.TryGetConstraintWrapper(cObj);
                    if (cw.CType == ConstraintWrapper.ConstraintType.HINGE)
                    {
                        m_activeTreeView = HingeTreeView;
                    }
                    else if (cw.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
                    {
                        m_activeTreeView = PrismaticTreeView;
                    }
                    else if (cw.CType == ConstraintWrapper.ConstraintType.BALL)
                    {
                        m_activeTreeView = BallJointTreeView;
                    }
                    else if (cw.CType == ConstraintWrapper.ConstraintType.LOCK)
                    {
                        m_activeTreeView = LockTreeView;
                    }
                    else if (cw.CType == ConstraintWrapper.ConstraintType.CYLINDRICAL)
                    {
                        m_activeTreeView = CylindricalTreeView;
                    }
                    else if (cw.CType == ConstraintWrapper.ConstraintType.DISTANCE)
                    {
                        m_activeTreeView = SpringTreeView;
                    }
                }
                else if (cObj.Type == SelsaTo.Wrappers.V1.ConveyorBeltWrapper.Type)
                {
                    m_activeTreeView = ConveyorTreeView;
                }
                else if (cObj.Type == SelsaTo.Wrappers.V1.SimulationWrapper.Type)
                {
                    m_activeTreeView = SimulationTreeView;
                }
                else
                {
                    m_activeTreeView = null;
                }
            }


            // Only the chosen tree becomes visible; the others stay hidden from the first step.
            if (m_activeTreeView != null)
                m_activeTreeView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the tree for the combo box's object and mirrors the selected variable's state into
        /// it. The dictionary key is rebuilt as AgXNameFromType(object) + "." + stored callstring,
        /// e.g. "Hinge" + "." + "motor.speed". That button is checked only when the combo's object
        /// shares a Master with the variable's object; otherwise any checked button is cleared.
        /// </summary>
        void UpdateBindingList()
        {
            StructureUtils.LoadDynamicsObjects(this.SimulationController.Document);
            
            ComponentElement comp = ObjectSearchBox.SelectedItem as ComponentElement;

            if (comp != null)
            {
                ICustomObject CO = comp.CustomObject;
                
                SetActiveBindingListFromSelectedComponent(CO);

                string callstring = "";
                IExcelVariable var = GetSelectedExcelVariable();

                // Guards the IsChecked writes below so they don't fire
                // RadioButtonChanged_SelectionChanged or ForceOutput_Checked as user edits.
                m_ignoreChanges = true;
                if (var != null)
                {
                    callstring = SpaceClaimUtils.AgXNameFromType(var.Object) + "." + var.CallString;
                    ForceOutput.IsChecked = var.ForceOutput;
                }

                if (m_radioButtons.ContainsKey(callstring) && CO.Master == var.Object.Master)
                {
                    m_radioButtons[callstring].IsChecked = true;
                }
                else
                {
                    // Clearing each checked button leaves the tree with no selection when the
                    // variable is bound elsewhere or not at all.
                    foreach (var rb in m_radioButtons.Where((rb) => rb.Value.IsChecked.HasValue && rb.Value.IsChecked.Value))
                    {
                        rb.Value.IsChecked = false;
                    }
                }

                m_ignoreChanges = false;

                
            }
            else
            {
                // With no object chosen, all trees are hidden and the ForceOutput box is cleared.
                SetActiveBindingListFromSelectedComponent(null);
                ForceOutput.IsChecked = false;
            }
        }

        /// <summary>
        /// Stores the tick state on the selected variable, then recomputes its direction with the
        /// same rule as the radio-button path. For example, a writable and readable callstring
        /// turns from FROM_DOCUMENT to TO_DOCUMENT once ForceOutput is ticked. The list is
        /// refreshed only if the direction was set.
        /// </summary>
        private void ForceOutput_Checked(object sender, RoutedEventArgs e)
        {
            if (m_ignoreChanges)
                return;


            
            IExcelVariable var = GetSelectedExcelVariable();

            if (var == null)
            {
                return;
            }
            // An indeterminate (null) check state changes nothing.
            if (ForceOutput.IsChecked.HasValue)
            {
                var.ForceOutput = ForceOutput.IsChecked.Value;
            }
            else
            {
                return;
            }



            // A variable with no object, or whose object was deleted, keeps the new flag but no
            // new direction.
            if (var.Object == null || var.Object.IsDeleted)
                return;

            ExcelWrapper.Direction dir;
            CallTree.FunctionType functionType = FMIUtils.GetFunctionTypeFromCallString(var.Object, var.CallString);
            if ((functionType & CallTree.FunctionType.WRITE) != 0 && !var.ForceOutput)
            {
                dir = ExcelWrapper.Direction.FROM_DOCUMENT;
                var.Direction = dir;
            }
            else if ((functionType & CallTree.FunctionType.READ) != 0)
            {
                dir = ExcelWrapper.Direction.TO_DOCUMENT;
                var.Direction = dir;
            }
            else
            {
                return;
            }

            UpdateAllComponents();

        }


        #region IPlot Events

        /// <summary>
        /// Rebuilds the list from scratch and buckets variables by direction. Each bucket is sorted
        /// by name with string.CompareTo. Non-empty buckets are added in the order Input, Output,
        /// Undefined, each behind a bold header and a separator that are neither hit-testable nor
        /// focusable. For example, 2 inputs and 1 undefined variable give 7 rows: header,
        /// separator, 2 items, header, separator, 1 item.
        /// </summary>
        void SetVariables(IEnumerable<IExcelVariable> variables)
        {
            ExcelVariableList.Items.Clear();
            List<ListBoxItem> inputs = new List<ListBoxItem>();
            List<ListBoxItem> outputs = new List<ListBoxItem>();
            List<ListBoxItem> undefined = new List<ListBoxItem>();

            foreach (IExcelVariable var in variables)
            {
                ListBoxItem li = new ListBoxItem();

                // The variable object itself is the row content; GetExcelVar reads it back with an
                // as-cast.
                li.Content = var;

                if (var.Direction == ExcelWrapper.Direction.FROM_DOCUMENT)
                {
                    inputs.Add(li);
                }
                else if (var.Direction == ExcelWrapper.Direction.TO_DOCUMENT)
                {
                    outputs.Add(li);
                }
                else
                {
                    undefined.Add(li);
                }
            }

            // Comparing by name throws if a variable's Name is null.
            inputs.Sort((ListBoxItem lb1, ListBoxItem lb2) =>
            {
                IExcelVariable var1 = lb1.Content as IExcelVariable;
                IExcelVariable var2 = lb2.Content as IExcelVariable;

                return var1.Name.CompareTo(var2.Name);

            });

            outputs.Sort((ListBoxItem lb1, ListBoxItem lb2) =>
            {
                IExcelVariable var1 = lb1.Content as IExcelVariable;
                IExcelVariable var2 = lb2.Content as IExcelVariable;

                return var1.Name.CompareTo(var2.Name);

            });

            undefined.Sort((ListBoxItem lb1, ListBoxItem lb2) =>
            {
                IExcelVariable var1 = lb1.Content as IExcelVariable;
                IExcelVariable var2 = lb2.Content as IExcelVariable;

                return var1.Name.CompareTo(var2.Name);

            });

            // Header rows hold a plain string, so GetExcelVar returns null for them and selection
            // logic treats them as "no variable".
            if( inputs.Count > 0 )
            {
                ListBoxItem header = new ListBoxItem();
                header.Content = SelsaTo.Properties.Resources.InputText;
                header.FontWeight = FontWeights.Bold;
                header.IsHitTestVisible = false;
                header.Focusable = false;
                ExcelVariableList.Items.Add(header);

                Separator sep = new Separator();
                sep.IsHitTestVisible = false;
                sep.Focusable = false;
                ExcelVariableList.Items.Add(sep);

                foreach (var i in inputs)
                {
                    ExcelVariableList.Items.Add(i);
                }
            }

            if( outputs.Count > 0 )
            {
                ListBoxItem header = new ListBoxItem();
                header.Content = SelsaTo.Properties.Resources.OutputText;
                header.FontWeight = FontWeights.Bold;
                header.IsHitTestVisible = false;
                header.Focusable = false;
                ExcelVariableList.Items.Add(header);

                Separator sep = new Separator();
                sep.IsHitTestVisible = false;
                sep.Focusable = false;
                ExcelVariableList.Items.Add(sep);

                foreach (var o in outputs)
                {
                    ExcelVariableList.Items.Add(o);
                }
            }

            if( undefined.Count > 0 )
            {
                ListBoxItem header = new ListBoxItem();
                header.Content = SelsaTo.Properties.Resources.UndefinedText;
                header.FontWeight = FontWeights.Bold;
                header.IsHitTestVisible = false;
                header.Focusable = false;
                ExcelVariableList.Items.Add(header);

                Separator sep = new Separator();
                sep.IsHitTestVisible = false;
                sep.Focusable = false;
                ExcelVariableList.Items.Add(sep);
                foreach (var u in undefined)
                {
                    ExcelVariableList.Items.Add(u);
                }
            }
        }

        /// <summary>
        /// Returns null for a null row and for rows whose content is not a variable, such as
        /// headers.
        /// </summary>
        IExcelVariable GetExcelVar(ListBoxItem li)
        {
            if (li == null)
                return null;
            return li.Content as IExcelVariable;
        }

        IExcelVariable GetSelectedExcelVariable()
        {
            // A selected Separator is not a ListBoxItem, so it also yields null.
            ListBoxItem lb = ExcelVariableList.SelectedItem as ListBoxItem;
            return GetExcelVar(lb);
        }

        /// <summary>
        /// Lists the simulation first, then constraints, rigid bodies and conveyor belts. New
        /// ComponentElement instances are made on each call, so the selection must be restored by
        /// matching CustomObject, as UpdateObjectSearchBox() does.
        /// </summary>
        void UpdateObjectSearchBox(DynamicsObjects dos)
        {
            List<ComponentElement> comps = new List<ComponentElement>();
            
                comps.Add(new ComponentElement(dos.SimWrapper.Subject, SpaceClaimUtils.GetResourceImage("Simulation.png", "structure/"), SelsaTo.Properties.Resources.SimulationText));
                foreach(var con in dos.Constraints)
                {
                    comps.Add(new ComponentElement(con.Subject, con.IndexImage, con.Name));
                }
                foreach (var rb in dos.RigidBodies)
                {
                    comps.Add(new ComponentElement(rb.Subject, SpaceClaimUtils.GetResourceImage("RigidBody16x16.png", "common/"), rb.Name));
                }
                foreach (var con in dos.ConveyorBelts)
                {
                    comps.Add(new ComponentElement(con.Subject, SpaceClaimUtils.GetResourceImage("ConveyorBelt16x16.png", "common/"), con.Name));
                }
            
            ObjectSearchBox.ItemsSource = comps;
        }

        /// <summary>
        /// True for any selected row, including header or separator rows, so callers that need a
        /// variable still check GetSelectedExcelVariable.
        /// </summary>
        bool HasSelectedVariable()
        {
            return (ExcelVariableList.SelectedItem != null && ExcelVariableList.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Complete here means a non-empty callstring and a set object; IsCompleteAndValid is not
        /// consulted.
        /// </summary>
        bool HasSelectedAndCompleteVariable()
        {
            if (HasSelectedVariable())
            {
                IExcelVariable iev = GetSelectedExcelVariable();
                if ( iev != null && iev.CallString != "" && iev.Object != null)
                    return true;
            }
            return false;
        }

        #endregion IPlot Events

        #region Properties

        /// <summary>Form that hosts this element.</summary>
        public System.Windows.Forms.Form ParentControl
        {
            get { return m_parentControl; }
            set { m_parentControl = value; }
        }

        /// <summary>
        /// Read-only; only NewSimulationController replaces the backing field.
        /// </summary>
        public SimulationController SimulationController
        {
            get { return m_simulationController; }
        }

        /// <summary>
        /// Matches an item when its Name contains the search text, or when any of its curves' names
        /// does; string.Contains is case-sensitive. Items are cast to IPlotFigure.
        /// </summary>
        public AutoCompleteFilterPredicate<object> CallStringFilter
        {
            get
            {
                return delegate (string searchText, object obj)
                {
                    return (obj as IPlotFigure).Name.Contains(searchText) || (obj as IPlotFigure).Curves.FindAll(curve => curve.Name.Contains(searchText)).Count != 0;
                };
            }
        }


        #endregion Properties

        /// <summary>
        /// Pairs a model object with the icon and display name shown in the object combo box. The
        /// values are fixed at construction.
        /// </summary>
        class ComponentElement
        {
            ICustomObject m_cObj;
            ImageSource m_image;
            string m_name;
            public ComponentElement(ICustomObject cObj, ImageSource image, string name)
            {
                m_cObj = cObj;
                m_image = image;
                m_name = name;
            }

            public ICustomObject CustomObject
            {
                get { return m_cObj; }
            }

            public ImageSource Image
            {
                get { return m_image; }
            }

            public string Name
            {
                get { return m_name; }
            }

            /// <summary>
            /// Returning Name lets any control that shows items as text display the object's name.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// A plain name and check-flag pair with auto-properties.
        /// </summary>
        public class CheckableBindingListItem
        {
            public string Name { get; set; }
            public bool IsChecked { get; set; }
        }

        /// <summary>
        /// Unlike the Delete key path, the button first requires some row to be selected.
        /// </summary>
        private void DeleteVariableButton_Click(object sender, RoutedEventArgs e)
        {
            if (HasSelectedVariable())
            {
                DeleteSelectedExcelVariable();
            }
        }

        /// <summary>
        /// Pushes spreadsheet values into the model; does nothing when no simulation is active.
        /// </summary>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            SimulationController sc = this.SimulationController;
            if (sc == null)
                return;
            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(sc.Document);

            // Copies values from the spreadsheet into the document through the Excel wrapper.
            dos.Excel.ToDocument();
        }

        private delegate void UpdateComponentDelegate();
    }
}
