/*
 * Builds and holds, in static fields, the add-in's command capsules, save handlers, options pages
 * and property displays, and answers the host's document, save, selection and context-menu events.
 * The static constructor calls Initialize, which fills the fields and the capsules array that the
 * getters hand out, then subscribes to license changes. A completed document is queued to
 * NewDocument, which re-attaches its journal, plots and editor data, and a license unlock sends
 * every open document through NewDocument again. Saving writes a journal beside the file.
 * Selection changes build a secondary selection whose ownership is tracked in m_wasOurSelection,
 * and pooled item capsules back the add-to submenus.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using agxCollide;
using agx;
using CommandCapsule = SpaceClaim.Api.V251.Extensibility.CommandCapsule;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Wrappers.V1;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.IO;
using SystemTask = System.Threading.Tasks.Task;
using Thread = System.Threading.Thread;
using System.Linq;
using SequenceEditor = SelsaTo.TimelineControlImp.SequenceEditor;
using SelsaTo.Extensibility.SimulationOptions;
using SelsaTo.Extensibility.SimulationReport;
using SelsaTo.Extensibility.Render;
using SelsaTo.Extensibility;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Central registry for the add-in's UI: it builds every command capsule, save handler, options
    /// page and property display, and handles the document, save, selection and context-menu
    /// events.
    /// </summary>
    internal class ModificationManager
    {
        /// <summary>
        /// Each field from here to m_excelCapsule is set by Initialize and read by a getter further
        /// down. Fields left out of the capsules array, such as the window tab handlers, are
        /// reachable only through those getters.
        /// </summary>
        private static CommandCapsule m_simulationStructureViewCapsule;
        private static CommandCapsule m_playbackControllerViewCapsule;
        private static CommandCapsule m_detectConstraintsPanelCapsule;
        /// <summary>
        /// Typed by its own class rather than CommandCapsule, so callers of the
        /// ColorByTypePanelCapsule getter reach that class's members without a cast.
        /// </summary>
        private static ColorByTypePanelCapsule m_colorByTypePanelCapsule;
        /// <summary>
        /// AllowedCommands reads this capsule's command through RibbonTab, so the tab stays usable
        /// in the restricted command set.
        /// </summary>
        private static CommandCapsule m_ribbonTab;
        private static PlayStopCapsule m_playStopCapsule;
        private static SimulationViewCapsule m_simulationViewCapsule;
        /// <summary>
        /// Not placed in the capsules array. SimulationViewCommand reads its Command, and
        /// AllowedCommands lists that command next to the SimulationViewCapsule's own.
        /// </summary>
        private static SimulationViewWindowTabHandler m_simulationViewWindowTabHandler;
        private static CommandCapsule m_simulationGroupCapsule;
        private static CommandCapsule m_infoGroupCapsule;
        /// <summary>
        /// Declared as CommandCapsule, but Initialize stores a CollisiongGroupsHelpCapsule in it.
        /// The CollisionGroupsCapsule getter near the end returns it.
        /// </summary>
        private static CommandCapsule m_collisionGroupsHelpCapsule;
        private static CommandCapsule m_updateDetectConstraintsButton;
        private static CommandCapsule m_resetDetectConstraintsButton;
        private static ConstraintTypeComboBoxCapsule m_constraintTypeComboBoxCapsule;
        private static ConstraintSolverTypeComboBoxCapsule m_constraintSolverTypeComboBoxCapsule;
        /// <summary>
        /// The one constraint-tool option group that Initialize keeps in a field. The other
        /// constraint-tool option groups exist only inside the capsules array and have no getter.
        /// </summary>
        private static CommandCapsule m_constraintToolLockGroup;
        
        private static MergeCapsule m_mergeCapsule;
        private static SplitCapsule m_splitCapsule;
        private static MaterialPairsCapsule m_materialPairsCapsule;
        private static SortingComponentCapsule m_sortingComponentCapsule;
        private static SortingRigidBodyCapsule m_sortingRigidBodyCapsule;
        private static SortingConstraintCapsule m_sortingConstraintCapsule;
        private static MakeStaticCapsule m_makeStaticCapsule;
        private static MakeKinematicsCapsule m_makeKinematicsCapsule;
        private static MakeDynamicsCapsule m_makeDynamicsCapsule;
        private static UseInSequenceEditorSelectedCapsule m_useControlsSelectedCapsule;
        private static CommandCapsule m_simulationOptionsPageCapsule;
        private static CreateHingeFromSelectionCapsule m_createHingeFromSelectionCapsule;
        private static CreatePrismaticFromSelectionCapsule m_createPrismaticFromSelectionCapsule;
        private static CreateCylindricalFromSelectionCapsule m_createCylindricalFromSelectionCapsule;
        private static CreateLockJointFromSelectionCapsule m_createLockJointFromSelectionCapsule;
        private static CableAttachToWorldCapsule m_cableAttachToWorldCapsule;
        private static CableRemoveAttachmentCapsule m_cableRemoveAttachmentCapsule;
        private static CableHingeAttachmentCapsule m_cableHingeAttachmentCapsule;
        private static CablePrismaticAttachmentCapsule m_cablePrismaticAttachmentCapsule;
        private static CableBallJointAttachmentCapsule m_cableBallJointAttachmentCapsule;
        private static CableLockAttachmentCapsule m_cableLockAttachmentCapsule;
        private static DetectConstraintsCapsule m_detectConstraintsCapsule;
        private static SetLinearVelocityCapsule m_setLinearVelocityCapsule;
        private static SetAngularVelocityCapsule m_setAngularVelocityCapsule;
        private static RenameCapsule m_renameCapsule;
        private static AddNewOperationCapsule m_addNewOperationCapsule;
        private static EditCurrentOperationCapsule m_editCurrentOperationCapsule;
        private static RemoveCurrentOperationCapsule m_removeCurrentOperationCapsule;
        /// <summary>
        /// Kept outside the capsules array and reached only through the
        /// SequenceEditorWindowTabHandler getter.
        /// </summary>
        private static SequenceEditorWindowTabHandler m_sequenceEditorWindowTabHandler;
        private static OpenSequenceEditorCapsule m_openSequenceEditorCapsule;
        /// <summary>
        /// Kept outside the capsules array. AllowedCommands reads its Command through the
        /// PythonScriptEditorWindowTabHandler getter.
        /// </summary>
        private static PythonScriptEditorWindowTabHandler m_pythonScriptEditorWindowTabHandler;
        private static PythonScriptEditorCapsule m_pythonScriptEditorCapsule;
        private static CreateScriptCapsule m_createScriptCapsule;
        private static CreateAnalysisScriptCapsule m_createAnalysisScriptCapsule;
        private static ConvertToHingeCapsule m_convertToHingeCapsule;
        private static ConvertToPrismaticCapsule m_convertToPrismaticCapsule;
        private static ConvertToCylindricalCapsule m_convertToCylindricalCapsule;
        private static EnableForSimulationCapsule m_enableForSimulationCapsule;
        private static DisableForSimulationCapsule m_disableForSimulationCapsule;
        private static SelectAllSimulatedObjectsCapsule m_selectAllSimulatedObjectsCapsule;
        private static RemoveFromSequenceEditorCapsule m_removeFromSequenceEditorCapsule;
        private static LocateInTreeCapsule m_locateInTreeCapsule;
        private static FlipConstraintCapsule m_flipConstraintCapsule;
        private static ConvertCableToSplineCapsule m_convertCableToSplineCapsule;
        private static CreateGroupCapsule m_createGroupCapsule;
        private static AddToGroupCapsule m_addToGroupCapsule;
        /// <summary>
        /// Its command is the parent entry of the group submenu in OnContextOpen. Its visibility,
        /// refreshed there by ExternalUpdate, decides whether that submenu is added at all.
        /// </summary>
        private static AddToGroupSubMenuCapsule m_addToGroupSubMenuCapsule;
        private static ToggleColorByCapsule m_toggleColorByCapsule;
        /// <summary>
        /// Not listed in the capsules array. The CommandCapsules getter appends it on each read, so
        /// it is reported once, at the end.
        /// </summary>
        private static InfoCapsule m_infoCapsule;
        private static SimulationReportCapsule m_simulationReportCapsule;
        private static SelectAllComponentsCapsule m_selectAllComponentsCapsule;
        private static SelectAllDesignBodiesCapsule m_selectAllDesignBodiesCapsule;
        private static SelectAllRigidBodiesCapsule m_selectAllRigidBodiesCapsule;
        private static ResetJointViolationCapsule m_resetJointViolationCapsule;
        private static DeleteSelectionCapsule m_deleteSelectionCapsule;
        private static AddToScriptEditorCapsule m_addToScriptEditorCapsule;
        /// <summary>
        /// OnContextOpen uses its command as the parent of the motion-control submenu, which is
        /// filled from the three Make*Capsule commands.
        /// </summary>
        private static SelectMotionControlCapsule m_selectMotionControlCapsule;
        private static EnterLicenseCapsule m_enterLicenseCapsule;
        private static AddCurveToFigureCapsule m_addCurveToFigureCapsule;
        /// <summary>
        /// Parent entry for the add-to-figure submenu in OnContextOpen. That submenu is shown only
        /// when this command is visible after ExternalUpdate.
        /// </summary>
        private static AddToFigureSubMenuCapsule m_addToFigureSubMenuCapsule;
        private static PlotSetupCapsule m_plotSetupCapsule;
        private static FMISetupCapsule m_fmiSetupCapsule;
        /// <summary>
        /// NewDocument sets FileName and ShouldDestroySimulation through the ExcelCapsule getter
        /// before starting StartExcel on a new thread.
        /// </summary>
        private static ExcelCapsule m_excelCapsule;
        /// <summary>
        /// Pool of item capsules reused by GetAddToCommands for the group submenu. It is shared by
        /// every document and window and only grows: entry n serves the n-th menu item, whichever
        /// group that item stands for this time.
        /// </summary>
        private static List<AddToGroupItemCapsule> m_addToGroupItemCapsules = new List<AddToGroupItemCapsule>();
        /// <summary>
        /// The same pooling for figure items, filled by GetAddToFigureCommands.
        /// </summary>
        private static List<AddToFigureItemCapsule> m_addToFigureItemCapsules = new List<AddToFigureItemCapsule>();
        /// <summary>
        /// The same pooling for distribution items, filled by GetAddToDistCommands. OnContextOpen
        /// and AddToDistCommandsToContextMenuStrip both draw from it, so both show the same capsule
        /// instances.
        /// </summary>
        private static List<AddToDistributionItemCapsule> m_addToDistItemCapsules = new List<AddToDistributionItemCapsule>();

        /// <summary>
        /// Registered set built by Initialize. This class hands it out only as a copy, through
        /// CommandCapsules, which also appends m_infoCapsule.
        /// </summary>
        private static CommandCapsule[] capsules;

        /// <summary>
        /// Fixed handlers shared by every FileSaveHandlers read; license-dependent ones are added
        /// there.
        /// </summary>
        private static readonly SpaceClaim.Api.V251.FileSaveHandler[] saveHandlers = new SpaceClaim.Api.V251.FileSaveHandler[]
        {
            new AgxFileSaveHandler(),
            new MpyzFileSaveHandler(),
            new AAgxFileSaveHandler(),
            new FbxFileSaveHandler(),
            new BipFileSaveHandler(),
            new FMUFileSaveHandler()
        };
        /// <summary>
        /// Empty, and FileOpenHandlers returns this same array, so no open handler is registered
        /// from here.
        /// </summary>
        private static readonly SpaceClaim.Api.V251.FileOpenHandler[] openHandlers = new SpaceClaim.Api.V251.FileOpenHandler[]
        {
        };
        /// <summary>
        /// Holds one shared instance. OptionsPages returns this array itself rather than a copy, so
        /// every read reports the same SimulationOptionsPage.
        /// </summary>
        private static readonly SpaceClaim.Api.V251.OptionsPage[] optionPages = new SpaceClaim.Api.V251.OptionsPage[]
        {
            new SimulationOptionsPage()
        };
        /// <summary>
        /// Cable bulk properties take one instance per direction, so each direction gets its own
        /// panel entry.
        /// </summary>
        private static readonly SpaceClaim.Api.V251.PropertyDisplay[] propertyDisplays = new SpaceClaim.Api.V251.PropertyDisplay[]
        {
            new CableRadiusProperty(),
            new CableMaxSegmentLengthProperty(),
            new CableMaterialNameProperty(),
            new CableMaterialDensityProperty(),
            new CableBulkPropertyBreakPoint(CableDirection.Lateral),
            new CableBulkPropertyBreakPoint(CableDirection.Vertical),
            new CableBulkPropertyBreakPoint(CableDirection.Torsional),
            new CableBulkPropertyBreakPoint(CableDirection.Tensile),
            new CableBulkPropertyPoissonsRatio(CableDirection.Lateral),
            new CableBulkPropertyPoissonsRatio(CableDirection.Vertical),
            new CableBulkPropertyPoissonsRatio(CableDirection.Torsional),
            new CableBulkPropertyPoissonsRatio(CableDirection.Tensile),
            new CableBulkPropertyYieldPoint(CableDirection.Lateral),
            new CableBulkPropertyYieldPoint(CableDirection.Vertical),
            new CableBulkPropertyYieldPoint(CableDirection.Torsional),
            new CableBulkPropertyYieldPoint(CableDirection.Tensile),
            new CableBulkPropertyYoungsModulus(CableDirection.Lateral),
            new CableBulkPropertyYoungsModulus(CableDirection.Vertical),
            new CableBulkPropertyYoungsModulus(CableDirection.Torsional),
            new CableBulkPropertyYoungsModulus(CableDirection.Tensile),
            new ConstraintEnableProperty(),
            new ConstraintEnableCollisionProperty(),
            new ConstraintTypeProperty(),
            new ConstraintSolverTypeProperty(),
            new ConstraintComponent1Property(),
            new ConstraintComponent2Property(),
            new ConstraintBody1Property(),
            new ConstraintBody2Property(),
            new ConstraintFlippedProperty(),
            new ConstraintNameProperty(),
            new ConstraintIsAttachedProperty(),
            new ConstraintMotor1DEnableProperty(),
            new ConstraintMotor1DSpeedProperty(),
            new ConstraintMotor1DLockAtZeroSpeedEnableProperty(),
            new ConstraintMotor1DMinTorqueProperty(),
            new ConstraintMotor1DMinForceProperty(),
            new ConstraintMotor1DMaxTorqueProperty(),
            new ConstraintMotor1DMaxForceProperty(),
            new ConstraintMotor1DElasticityProperty(),
            new ConstraintMotor1DDampingProperty(),
            new ConstraintMotor1DCurrentForceProperty(),
            new ConstraintMotor1DCurrentTorqueProperty(),
            new ConstraintMotor1DLinearEnableProperty(),
            new ConstraintMotor1DLinearSpeedProperty(),
            new ConstraintMotor1DLinearLockAtZeroSpeedEnableProperty(),
            new ConstraintMotor1DLinearMinForceProperty(),
            new ConstraintMotor1DLinearMaxForceProperty(),
            new ConstraintMotor1DLinearElasticityProperty(),
            new ConstraintMotor1DLinearDampingProperty(),
            new ConstraintMotor1DLinearCurrentForceProperty(),
            new ConstraintMotor1DAngularEnableProperty(),
            new ConstraintMotor1DAngularSpeedProperty(),
            new ConstraintMotor1DAngularLockAtZeroSpeedEnableProperty(),
            new ConstraintMotor1DAngularMinTorqueProperty(),
            new ConstraintMotor1DAngularMaxTorqueProperty(),
            new ConstraintMotor1DAngularElasticityProperty(),
            new ConstraintMotor1DAngularDampingProperty(),
            new ConstraintMotor1DAngularCurrentTorqueProperty(),
            new ConstraintLock1DEnableProperty(),
            new ConstraintLock1DPositionProperty(),
            new ConstraintLock1DMinForceProperty(),
            new ConstraintLock1DMinTorqueProperty(),
            new ConstraintLock1DMaxTorqueProperty(),
            new ConstraintLock1DMaxForceProperty(),
            new ConstraintLock1DElasticityProperty(),
            new ConstraintLock1DDampingProperty(),
            new ConstraintLockElasticityXTranslationProperty(),
            new ConstraintLockElasticityYTranslationProperty(),
            new ConstraintLockElasticityZTranslationProperty(),
            new ConstraintLockElasticityXRotationProperty(),
            new ConstraintLockElasticityYRotationProperty(),
            new ConstraintLockElasticityZRotationProperty(),
            new ConstraintLockDampingXTranslationProperty(),
            new ConstraintLockDampingYTranslationProperty(),
            new ConstraintLockDampingZTranslationProperty(),
            new ConstraintLockDampingXRotationProperty(),
            new ConstraintLockDampingYRotationProperty(),
            new ConstraintLockDampingZRotationProperty(),
            new ConstraintLock1DCurrentForceProperty(),
            new ConstraintLock1DCurrentTorqueProperty(),
            new ConstraintLock1DLinearEnableProperty(),
            new ConstraintLock1DLinearPositionProperty(),
            new ConstraintLock1DLinearMinForceProperty(),
            new ConstraintLock1DLinearMaxForceProperty(),
            new ConstraintLock1DLinearElasticityProperty(),
            new ConstraintLock1DLinearDampingProperty(),
            new ConstraintLock1DLinearCurrentForceProperty(),
            new ConstraintLock1DAngularEnableProperty(),
            new ConstraintLock1DAngularPositionProperty(),
            new ConstraintLock1DAngularMinTorqueProperty(),
            new ConstraintLock1DAngularMaxTorqueProperty(),
            new ConstraintLock1DAngularElasticityProperty(),
            new ConstraintLock1DAngularDampingProperty(),
            new ConstraintLock1DAngularCurrentTorqueProperty(),
            new ConstraintFrictionController1DEnableProperty(),
            new ConstraintFrictionController1DLinearEnableProperty(),
            new ConstraintFrictionController1DAngularEnableProperty(),
            new ConstraintFrictionController1DMinStaticFrictionForceRangeProperty(),
            new ConstraintFrictionController1DMaxStaticFrictionForceRangeProperty(),
            new ConstraintFrictionController1DFrictionCoefficientProperty(() => { return ""; }),
            new ConstraintFrictionController1DLinearFrictionCoefficientProperty(),
            new ConstraintFrictionController1DAngularFrictionCoefficientProperty(),
            new ConstraintFrictionController1DNonLinearEnableProperty(),
            new ConstraintFrictionController1DLinearNonLinearEnableProperty(),
            new ConstraintFrictionController1DAngularNonLinearEnableProperty(),
            new ConstraintFrictionController1DLinearMinStaticFrictionForceRangeProperty(true),
            new ConstraintFrictionController1DLinearMaxStaticFrictionForceRangeProperty(),
            new ConstraintFrictionController1DAngularMinStaticFrictionForceRangeProperty(true),
            new ConstraintFrictionController1DAngularMaxStaticFrictionForceRangeProperty(),
            new ConstraintRange1DEnableProperty(),
            new ConstraintRange1DMinRangeProperty(),
            new ConstraintRange1DMaxRangeProperty(),
            new ConstraintRange1DMaxForceProperty(),
            new ConstraintRange1DMaxTorqueProperty(),
            new ConstraintRange1DElasticityProperty(),
            new ConstraintRange1DDampingProperty(),
            new ConstraintRange1DCurrentForceProperty(),
            new ConstraintRange1DCurrentTorqueProperty(),
            new ConstraintRange1DLinearEnableProperty(),
            new ConstraintRange1DLinearMinRangeProperty(),
            new ConstraintRange1DLinearMaxRangeProperty(),
            new ConstraintRange1DLinearMaxForceProperty(),
            new ConstraintRange1DLinearElasticityProperty(),
            new ConstraintRange1DLinearDampingProperty(),
            new ConstraintRange1DLinearCurrentForceProperty(),
            new ConstraintRange1DAngularEnableProperty(),
            new ConstraintRange1DAngularMinRangeProperty(),
            new ConstraintRange1DAngularMaxRangeProperty(),
            new ConstraintRange1DAngularMaxTorqueProperty(),
            new ConstraintRange1DAngularElasticityProperty(),
            new ConstraintRange1DAngularDampingProperty(),
            new ConstraintRange1DAngularCurrentTorqueProperty(),
            new Constraint1DAngularPositionProperty(),
            new Constraint1DLinearPositionProperty(),
            new ConstraintDistanceElasticityProperty(),
            new ConstraintDistanceDampingProperty(),
            new ConstraintDistanceCurrentLengthProperty(),
            new ConstraintDistanceRestingLengthProperty(),
            new ConstraintDistanceCurrentForce(),
            new ConstraintDisplacementThresholdProperty(),
            new ConveyorBeltEnabled(),
            new ConveyorBeltDirectionInverted(),
            new ConveyorBeltSpeed(),
            new HookPositionXProperty(),
            new HookPositionYProperty(),
            new HookPositionZProperty(),
            new UseInMassPropertiesProperty(),
            new CollideProperty(),
            new GeometryPropertySurfaceVelocityX(),
            new GeometryPropertySurfaceVelocityY(),
            new GeometryPropertySurfaceVelocityZ(),
            new GeometryPropertySurfaceVelocityMagnitude(),
            new GeometryPropertySurfaceDeviation(),
            new GeometryPropertyAngleDeviation(),
            new GeometryPropertyMaxAspectRatio(),
            new GeometryPropertyMaxEdgeLength(),
            new GeometryPropertySensor(),
            new GeometryPropertyAlwaysExport(),
            new GeometryPropertyEnable(),
            new AdvancedGeometryGroupProperty(),
            new RigidBodyPropertyInitialVelocityX(),
            new RigidBodyPropertyInitialVelocityY(),
            new RigidBodyPropertyInitialVelocityZ(),
            new RigidBodyPropertyInitialAngularVelocityX(),
            new RigidBodyPropertyInitialAngularVelocityY(),
            new RigidBodyPropertyInitialAngularVelocityZ(),
            new RigidBodyPropertyDefaultTranslationX(),
            new RigidBodyPropertyDefaultTranslationY(),
            new RigidBodyPropertyDefaultTranslationZ(),
            new RigidBodyPropertyDefaultRotationX(),
            new RigidBodyPropertyDefaultRotationY(),
            new RigidBodyPropertyDefaultRotationZ(),
            new RigidBodyPropertyInitialVelocityMagnitude(),
            new RigidBodyPropertyInitialAngularVelocityMagnitude(),
            new RigidBodyPropertyMotionControl(),
            new RigidBodyPropertyEnable(),
            new RigidBodyPropertyMass(),
            new RigidBodyPropertyTotalMass(),
            new RigidBodyPropertyInertiaTensor(),
            new RigidBodyPropertyCoMOffsetX(),
            new RigidBodyPropertyCoMOffsetY(),
            new RigidBodyPropertyCoMOffsetZ(),
            new RigidBodyPropertyDefaultMassValues(),
            new RigidBodyPropertyName(),
            new RigidBodyPropertyCenterOfMass(),
            new RigidBodyPropertyCombinedCenterOfMass(),
            new RigidBodyPropertyPrincipalAxisX(),
            new RigidBodyPropertyPrincipalAxisY(),
            new RigidBodyPropertyPrincipalAxisZ(),
            new ObserverPropertyTransform(),
            new ObserverPropertyAttachment()
        };

        /// <summary>
        /// Runs once per process before first use: builds every capsule, then subscribes to license
        /// changes so documents can be restored when the license collects.
        /// </summary>
        static ModificationManager()
        {
            // Runs before the license subscription below. A license change handled by
            // LicenseControl_Changed therefore reaches NewDocument only after every capsule field,
            // including the one behind ExcelCapsule, is set.
            Initialize();
            // The handler is static and this class never detaches it, so it stays attached for the
            // life of the process.
            LicenseControl.Changed += LicenseControl_Changed;
        }

        /// <summary>
        /// Public, so a second call replaces every capsule and the capsules array with new
        /// instances. Code holding the old capsules keeps the old ones.
        /// </summary>
        public static void Initialize()
        {
            // Create TranslationCommandCapsules. The SpaceClaim text is used as default, it will be overwritten when the command is translated
            m_simulationStructureViewCapsule = new TranslationCommandCapsule("SelsaTo.SimulationStructureView", () => Properties.Resources.SimulationStructureViewText, () => Properties.Resources.SimulationStructureViewHint);
            // Text and hint are passed as lambdas, so the resource strings are read each time the
            // capsule invokes them rather than once here.
            m_playbackControllerViewCapsule = new TranslationCommandCapsule("SelsaTo.PlaybackControlView", () => Properties.Resources.PlaybackControlViewText, () => Properties.Resources.PlaybackControlViewHint);
            m_detectConstraintsPanelCapsule = new TranslationCommandCapsule("SelsaTo.DetectConstraintsPanel", () => Properties.Resources.DetectConstraintsText, () => Properties.Resources.DetectConstraintsHint);
            m_colorByTypePanelCapsule = new ColorByTypePanelCapsule();
            // The tab capsule gets a text lambda only; no hint lambda is passed.
            m_ribbonTab = new TranslationCommandCapsule("SelsaTo.RibbonTab", () => Properties.Resources.RibbonTabText);
            m_playStopCapsule = new PlayStopCapsule();
            m_simulationViewCapsule = new SimulationViewCapsule();
            m_simulationViewWindowTabHandler = new SimulationViewWindowTabHandler();
            m_simulationGroupCapsule = new TranslationCommandCapsule("SelsaTo.SimulationGroup", () => Properties.Resources.SimulationGroupText);
            m_infoGroupCapsule = new TranslationCommandCapsule("SelsaTo.InfoGroup", () => Properties.Resources.InfoGroupText);
            m_updateDetectConstraintsButton = new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Update", () => Properties.Resources.UpdateDetectConstraintsText);
            m_resetDetectConstraintsButton = new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Reset", () => Properties.Resources.ResetDetectConstraintsText);
            m_constraintTypeComboBoxCapsule = new ConstraintTypeComboBoxCapsule();
            m_constraintSolverTypeComboBoxCapsule = new ConstraintSolverTypeComboBoxCapsule();
            // Unlike the text lambda, ConstraintTool.GetCurrentToolLockImage() is called here,
            // once per Initialize. The capsule receives whatever that call returns at this moment.
            m_constraintToolLockGroup = new TranslationCommandCapsule("SelsaTo.ConstraintTool.LockOptions", () => Properties.Resources.ConstraintLockOptions, ConstraintTool.GetCurrentToolLockImage());
            
            // No arguments are passed to these capsules, so their identifiers and texts are not
            // set from this method.
            m_mergeCapsule = new MergeCapsule();
            m_splitCapsule = new SplitCapsule();
            m_materialPairsCapsule = new MaterialPairsCapsule();
            m_sortingComponentCapsule = new SortingComponentCapsule();
            m_sortingRigidBodyCapsule = new SortingRigidBodyCapsule();
            m_sortingConstraintCapsule = new SortingConstraintCapsule();
            m_makeStaticCapsule = new MakeStaticCapsule();
            m_makeKinematicsCapsule = new MakeKinematicsCapsule();
            m_makeDynamicsCapsule = new MakeDynamicsCapsule();
            m_useControlsSelectedCapsule = new UseInSequenceEditorSelectedCapsule();
            m_simulationOptionsPageCapsule = new TranslationCommandCapsule("SelsaTo.SimulationOptionsPage", () => Properties.Resources.OptionsPageText, null, () => Properties.Resources.OptionsPageHint, "Add-In Options");
            m_createHingeFromSelectionCapsule = new CreateHingeFromSelectionCapsule();
            m_createCylindricalFromSelectionCapsule = new CreateCylindricalFromSelectionCapsule();
            m_createPrismaticFromSelectionCapsule = new CreatePrismaticFromSelectionCapsule();
            m_createLockJointFromSelectionCapsule = new CreateLockJointFromSelectionCapsule();
            m_cableAttachToWorldCapsule = new CableAttachToWorldCapsule();
            m_cableRemoveAttachmentCapsule = new CableRemoveAttachmentCapsule();
            m_cableHingeAttachmentCapsule = new CableHingeAttachmentCapsule();
            m_cablePrismaticAttachmentCapsule = new CablePrismaticAttachmentCapsule();
            m_cableBallJointAttachmentCapsule = new CableBallJointAttachmentCapsule();
            m_cableLockAttachmentCapsule = new CableLockAttachmentCapsule();
            m_detectConstraintsCapsule = new DetectConstraintsCapsule();
            m_setLinearVelocityCapsule = new SetLinearVelocityCapsule();
            m_setAngularVelocityCapsule = new SetAngularVelocityCapsule();
            m_renameCapsule = new RenameCapsule();
            m_addNewOperationCapsule = new AddNewOperationCapsule();
            m_editCurrentOperationCapsule = new EditCurrentOperationCapsule();
            m_removeCurrentOperationCapsule = new RemoveCurrentOperationCapsule();
            m_sequenceEditorWindowTabHandler = new SequenceEditorWindowTabHandler();
            m_openSequenceEditorCapsule = new OpenSequenceEditorCapsule();
            m_pythonScriptEditorWindowTabHandler = new PythonScriptEditorWindowTabHandler();
            m_pythonScriptEditorCapsule = new PythonScriptEditorCapsule();
            m_createScriptCapsule = new CreateScriptCapsule();
            m_createAnalysisScriptCapsule = new CreateAnalysisScriptCapsule();
            m_removeFromSequenceEditorCapsule = new RemoveFromSequenceEditorCapsule();
            m_convertToHingeCapsule = new ConvertToHingeCapsule();
            m_convertToPrismaticCapsule = new ConvertToPrismaticCapsule();
            m_convertToCylindricalCapsule = new ConvertToCylindricalCapsule();
            m_enableForSimulationCapsule = new EnableForSimulationCapsule();
            m_disableForSimulationCapsule = new DisableForSimulationCapsule();
            m_selectAllSimulatedObjectsCapsule = new SelectAllSimulatedObjectsCapsule();
            m_locateInTreeCapsule = new LocateInTreeCapsule();
            m_flipConstraintCapsule = new FlipConstraintCapsule();
            m_convertCableToSplineCapsule = new ConvertCableToSplineCapsule();
            m_addCurveToFigureCapsule = new AddCurveToFigureCapsule();
            m_createGroupCapsule = new CreateGroupCapsule();
            m_addToGroupCapsule = new AddToGroupCapsule();
            m_addToGroupSubMenuCapsule = new AddToGroupSubMenuCapsule();
            m_toggleColorByCapsule = new ToggleColorByCapsule();
            // The field is typed CommandCapsule, so only base members of this help capsule are
            // reachable through CollisionGroupsCapsule.
            m_collisionGroupsHelpCapsule = new CollisiongGroupsHelpCapsule();
            m_infoCapsule = new InfoCapsule();
            m_simulationReportCapsule = new SimulationReportCapsule();
            m_selectAllComponentsCapsule = new SelectAllComponentsCapsule();
            m_selectAllDesignBodiesCapsule = new SelectAllDesignBodiesCapsule();
            m_selectAllRigidBodiesCapsule = new SelectAllRigidBodiesCapsule();
            m_deleteSelectionCapsule = new DeleteSelectionCapsule();
            m_addToScriptEditorCapsule = new AddToScriptEditorCapsule();
            m_resetJointViolationCapsule = new ResetJointViolationCapsule();
            m_selectMotionControlCapsule = new SelectMotionControlCapsule();
            m_enterLicenseCapsule = new EnterLicenseCapsule();
            m_addToFigureSubMenuCapsule = new AddToFigureSubMenuCapsule();
            m_plotSetupCapsule = new PlotSetupCapsule();
            m_fmiSetupCapsule = new FMISetupCapsule();
            // Every field-backed capsule must be assigned before the capsules array below is
            // built, because the array stores whatever the fields hold at that point. Moving an
            // assignment below the array would register a null entry.
            m_excelCapsule = new ExcelCapsule();

            // A bad function tree resource is only logged. The other capsules are still
            // registered, and FunctionTree stays null, or keeps its earlier value on a repeat
            // call.
            try
            {
                // The field is assigned only after the constructor returns. A CallTree constructor
                // that throws therefore never replaces the earlier value with a partly built one.
                m_functionTree = new CallTree(Properties.Resources.functionTree);
            }
            catch (Exception)
            {
                // Only this fixed message is logged; the exception object is not passed to the
                // logger. Initialize then carries on and builds the capsules array.
                Logger.Warning(null, "Caught exception when loading function tree.");
            }

            // Create SpaceClaimCommandCapsules
            capsules = new CommandCapsule[]
            {
                // Windows
                m_simulationStructureViewCapsule,
                m_playbackControllerViewCapsule,
                m_detectConstraintsPanelCapsule,
                m_simulationReportCapsule,

                // Ribbon tab
                m_ribbonTab,

                // Ribbon groups
                new TranslationCommandCapsule("SelsaTo.PartGroup", () => Properties.Resources.PartGroupText),
                m_playStopCapsule, //SelsaTo.Playback.Play
                new StepSimulationCapsule(),
                m_mergeCapsule,
                m_splitCapsule,
                new SelectDependentComponentsCapsule(),
                m_materialPairsCapsule,
                new ShowInitialVelocityCapsule(),
                m_simulationViewCapsule,
                new SimulationOptionsCapsule(),
                new TranslationCommandCapsule("SelsaTo.SimulationOptions.TextBoxes.DurationLabel", () => Properties.Resources.DurationText, null, () => Properties.Resources.DurationHint, "Ribbon Simulation", "Settings"),
                new DurationCapsule(),
                new TranslationCommandCapsule("SelsaTo.SimulationOptions.TextBoxes.FrequencyLabel", () => Properties.Resources.FrequencyText, null, () => Properties.Resources.FrequencyHint, "Ribbon Simulation", "Settings"),
                new FrequencyCapsule(),
                new TranslationCommandCapsule("SelsaTo.SimulationOptions.TextBoxes.RecordingFrequencyLabel", () => Properties.Resources.RecordingFrequencyText, null, () => Properties.Resources.RecordingFrequencyHint, "Ribbon Simulation", "Settings"),
                new RecordingFrequencyCapsule(),
                new UseGpuAccelerationCapsule(),
                new TranslationCommandCapsule("SelsaTo.SimulationOptions.GpuAcceleration.DeviceLabel", () => Properties.Resources.GpuDeviceText, null, () => Properties.Resources.GpuDeviceHint, "Ribbon Simulation", "Settings"),
                new GpuDeviceCapsule(),
                new SelsaTo.Extensibility.SimulationOptions.SpeedControllerLabelCapsule(),
                new SelsaTo.Extensibility.SimulationOptions.SpeedControllerCapsule(),
                new SelsaTo.Extensibility.SimulationOptions.SpeedControllerOfRealTimeCapsule(),
                new CalculateDampingAutomaticallyCapsule(),
                new UseRigidConditionsCapsule(),

                new MomentumPassiveModeCapsule(),
                
                new AgxSaveAsCapsule(),
                new RenderCapsule(),
                new RenderOptionsCapsule(),
                new SelsaTo.Extensibility.Render.SpeedControllerLabelCapsule(),
                new SelsaTo.Extensibility.Render.SpeedControllerCapsule(),
                new SelsaTo.Extensibility.Render.SpeedControllerOfRealTimeCapsule(),

                // Pick Tool
                new PickToolCapsule(),
                new InteractionToolCapsule(),
                new CableToolCapsule(),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.Group", () => Properties.Resources.CableToolOptionsGroupText),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.Radius.Label", () => Properties.Resources.CableToolOptionsRadiusLabelText + ":"),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.MaxSegmentLength.Label", () => Properties.Resources.CableToolOptionsMaxSegmentLengthText + ":"),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.Lateral.Group", () => Properties.Resources.CableDirectionLateralText + " " + Properties.Resources.CableBulkPropertiesGroupText),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.Vertical.Group", () => Properties.Resources.CableDirectionVerticalText + " " + Properties.Resources.CableBulkPropertiesGroupText),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.Torsional.Group", () => Properties.Resources.CableDirectionTorsionalText + " " + Properties.Resources.CableBulkPropertiesGroupText),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.Tensile.Group", () => Properties.Resources.CableDirectionTensileText + " " + Properties.Resources.CableBulkPropertiesGroupText),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.BreakPoint.Label", () => Properties.Resources.CableBulkPropertiesBreakPointText + ":"),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.PoissonsRatio.Label", () => Properties.Resources.CableBulkPropertiesPoissonsRatioText + ":"),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.YieldPoint.Label", () => Properties.Resources.CableBulkPropertiesYieldPointText + ":"),
                new TranslationCommandCapsule("SelsaTo.CableTool.Options.YoungsModulus.Label", () => Properties.Resources.CableBulkPropertiesYoungsModulusText + ":"),

                m_simulationGroupCapsule,
                new TranslationCommandCapsule("SelsaTo.RenderGroup", () => Properties.Resources.RenderGroupText),
                new TranslationCommandCapsule("SelsaTo.EditGroup", () => Properties.Resources.EditGroupText),
                new TranslationCommandCapsule("SelsaTo.MotionControlGroup", () => Properties.Resources.MotionControlGroupText),
                new TranslationCommandCapsule("SelsaTo.ToolsGroup", () => Properties.Resources.ToolsGroupText),
                new TranslationCommandCapsule("SelsaTo.FMIGroup", () => "FMI"),
 
                
                new TranslationCommandCapsule("SelsaTo.JointsGroup", () => Properties.Resources.JointsGroupText),
                new TranslationCommandCapsule("SelsaTo.JointModifiersGroup", () => Properties.Resources.JointModifiersGroupText),
                m_infoGroupCapsule,

                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.Group", () => Properties.Resources.DetectConstraintsOptionsGroupText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MaxDiameterDifference.Label", () => Properties.Resources.DetectConstraintsOptionsMaxDiameterDifferenceLabelText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MaxDiameterDifference.Info", () => Properties.Resources.DetectConstraintsOptionsMaxDiameterDifferenceInfoText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MaxAxialDistance.Label", () => Properties.Resources.DetectConstraintsOptionsMaxAxialDistanceLabelText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MaxAxialDistance.Info", () => Properties.Resources.DetectConstraintsOptionsMaxAxialDistanceInfoText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MinCylinderOverlap.Label", () => Properties.Resources.DetectConstraintsOptionsMinCylinderOverlapLabelText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MinCylinderOverlap.Info", () => Properties.Resources.DetectConstraintsOptionsMinCylinderOverlapInfoText),
                new TranslationCommandCapsule("SelsaTo.DetectConstraintsTool.Options.MaxAngle.Label", () => Properties.Resources.DetectConstraintsOptionsMaxAngleLabelText),
                m_resetDetectConstraintsButton,
                m_updateDetectConstraintsButton,
                m_constraintTypeComboBoxCapsule,
                m_constraintSolverTypeComboBoxCapsule,
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.ElasticityOptions", () => Properties.Resources.Elasticity, Properties.Resources.ElasticityOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.DampingOptions", () => Properties.Resources.DampingPropertyText, Properties.Resources.ElasticityOptionsImage, () => !SelsaTo.Wrappers.V1.SimulationWrapperExtensions.CalculateDampingAutomaticallyNullSafe(StructureUtils.LoadActiveSimulationWrapper())),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.MotorOptions", () => Properties.Resources.ConstraintMotorOptions, Properties.Resources.MotorOptionsImage),
                m_constraintToolLockGroup,
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.RangeOptions", () => Properties.Resources.ConstraintRangeOptions, Properties.Resources.RangeOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.FrictionControllerOptions", () => Properties.Resources.ConstraintFrictionControllerOptions, Properties.Resources.RangeOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.LinearFrictionControllerOptions", () => Properties.Resources.ConstraintFrictionControllerOptions, Properties.Resources.RangeOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.AngularFrictionControllerOptions", () => Properties.Resources.ConstraintFrictionControllerOptions, Properties.Resources.RangeOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.LinearMotorOptions", () => Properties.Resources.LinearMotorOptions, Properties.Resources.MotorOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.LinearLockOptions", () => Properties.Resources.LinearSpringOptions, Properties.Resources.LinearSpring16x16Image),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.LinearRangeOptions", () => Properties.Resources.LinearRangeOptions, Properties.Resources.RangeOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.AngularMotorOptions", () => Properties.Resources.AngularMotorOptions, Properties.Resources.MotorOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.AngularLockOptions", () => Properties.Resources.AngularSpringOptions, Properties.Resources.TorsionSpring16x16Image),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.AngularRangeOptions", () => Properties.Resources.AngularRangeOptions, Properties.Resources.RangeOptionsImage),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.SpringOptions", () => Properties.Resources.SpringOptions, Properties.Resources.LinearSpring16x16Image),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.Constraint.Group", () => Properties.Resources.JointOptionsText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.Constraint.TypeLabel", () => Properties.Resources.TypeText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.Constraint.SolverTypeLabel", () => Properties.Resources.SolverTypeText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.Constraint.CollisionEnabledLabel", () => Properties.Resources.CollisionsText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.SpeedLabel", () => Properties.Resources.TargetSpeedText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.ForceLabel", () => Properties.Resources.ForceLimitText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.TorqueLabel", () => Properties.Resources.TorqueLimitText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.MinLabel", () => Properties.Resources.MinString),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.MaxLabel", () => Properties.Resources.MaxString),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.MaxForceLabel", () => Properties.Resources.MaxForcePropertyText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.MaxTorqueLabel", () => Properties.Resources.MaxTorquePropertyText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.ElasticityLabel", () => Properties.Resources.ElasticityPropertyText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.DampingLabel", () => Properties.Resources.DampingPropertyText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.PositionLabel", () => Properties.Resources.PositionPropertyText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.RangeLabel", () => Properties.Resources.RangePropertyText),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.TranslationXLabel", () => Properties.Resources.TranslationPropertyText + " X"),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.TranslationYLabel", () => Properties.Resources.TranslationPropertyText + " Y"),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.TranslationZLabel", () => Properties.Resources.TranslationPropertyText + " Z"),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.RotationXLabel", () => Properties.Resources.RotationPropertyText + " X"),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.RotationYLabel", () => Properties.Resources.RotationPropertyText + " Y"),
                new TranslationCommandCapsule("SelsaTo.ConstraintTool.Options.RotationZLabel", () => Properties.Resources.RotationPropertyText + " Z"),

                new ConstraintToolCapsule(),

                new TranslationCommandCapsule("SelsaTo.ConveyorBeltTool.Options.Speed.Label", () => Properties.Resources.ConveyorBeltSpeed),

                new TranslationCommandCapsule("SelsaTo.Gravity.Direction", () => Properties.Resources.GravityDirectionLabel, () => Properties.Resources.GravityDirectionHint, "Ribbon Simulation", "Settings"),
                new TranslationCommandCapsule("SelsaTo.Gravity.StrengthLabel", () => Properties.Resources.GravityStrengthLabel, () => Properties.Resources.GravityStrengthHint, "Ribbon Simulation", "Settings"),
                new GravityStrengthCapsule(),
                new GravityDirCapsule_PosX(),
                new GravityDirCapsule_NegX(),
                new GravityDirCapsule_PosY(),
                new GravityDirCapsule_NegY(),
                new GravityDirCapsule_PosZ(),
                new GravityDirCapsule_NegZ(),

                m_makeStaticCapsule,
                m_makeKinematicsCapsule,
                m_makeDynamicsCapsule,
                new CreateLockJointCapsule(),


                new CreateCylindricalCapsule(),
                new CreateHingeCapsule(),
                new CreatePrismaticCapsule(),
                new CreateBallJointCapsule(),
                new CreateDistanceJointCapsule(),
                m_useControlsSelectedCapsule,
                m_sortingComponentCapsule,
                m_sortingRigidBodyCapsule,
                m_sortingConstraintCapsule,

                // Tools - Add-In Options
                m_simulationOptionsPageCapsule,
                new RenderContactsCapsule(),
                new RenderConstraintsCapsule(),
                new RenderVelocityColoringCapsule(),
                new RealTimeCapsule(),
                new VideoCaptureCapsule(),
                new ElasticityUnitCapsule(),

                m_convertToHingeCapsule,
                m_convertToPrismaticCapsule,
                m_convertToCylindricalCapsule,
              
                

                // Help
                new AboutCapsule(),
                new FullHelpCapsule(),
                new TutorialsCapsule(),
                new PositionUnitCapsule(),
                new SpeedUnitCapsule(),
                new ForceUnitCapsule(),
                new ConveyorBeltToolCapsule(),
                new ConveyorBeltFromEdgesCapsule(),
                m_createHingeFromSelectionCapsule,
                m_createPrismaticFromSelectionCapsule,
                m_createCylindricalFromSelectionCapsule,
                m_createLockJointFromSelectionCapsule,
                m_cableAttachToWorldCapsule,
                m_cableRemoveAttachmentCapsule,
                m_cableHingeAttachmentCapsule,
                m_cablePrismaticAttachmentCapsule,
                m_cableBallJointAttachmentCapsule,
                m_cableLockAttachmentCapsule,
                m_detectConstraintsCapsule,
                new ClearSimulationDataCapsule(),
                m_setLinearVelocityCapsule,
                m_setAngularVelocityCapsule,
                m_renameCapsule,
                m_addNewOperationCapsule,
                m_editCurrentOperationCapsule,
                m_removeCurrentOperationCapsule,
                m_openSequenceEditorCapsule,
                m_pythonScriptEditorCapsule,
                m_createScriptCapsule,
                m_createAnalysisScriptCapsule,
                m_enableForSimulationCapsule,
                m_disableForSimulationCapsule,
                m_selectAllSimulatedObjectsCapsule,
                m_removeFromSequenceEditorCapsule,
                m_locateInTreeCapsule,
                m_flipConstraintCapsule,
                m_convertCableToSplineCapsule,
                new FrequencyHelpCapsule(),
                new RecordingFrequencyHelpCapsule(),
                m_collisionGroupsHelpCapsule,
                new EnableMotorCapsule(),
                new EnableRangeCapsule(),
                new EnableSpringCapsule(),
                m_selectAllComponentsCapsule,
                m_selectAllDesignBodiesCapsule,
                m_selectAllRigidBodiesCapsule,
                m_createGroupCapsule,
                m_addToGroupCapsule,
                m_addToGroupSubMenuCapsule,
                m_toggleColorByCapsule,
                m_colorByTypePanelCapsule,
                m_deleteSelectionCapsule,
                m_addToScriptEditorCapsule,
                m_selectMotionControlCapsule,
                new DoRenameCapsule(),
                new ToggleRenderMeshCapsule(),
                new MergeToolCapsule(),
                new ColorByBodyCapsule(),
                new ColorByMaterialCapsule(),
                new ColorByMotionCapsule(),
                new ColorByMassPropertiesComplexityCapsule(),
                new ColorByGeometryShapeCapsule(),
                new ClearMeshDataCapsule(),
                new ReloadJournalCapsule(),
                new AutoColorMaterialPairsCapsule(),
                m_resetJointViolationCapsule,
                m_enterLicenseCapsule,
                new ObserverToolCapsule(),
                m_addCurveToFigureCapsule,
                m_addToFigureSubMenuCapsule,
                m_plotSetupCapsule,
                new PlotSelectedCapsule(),
                new ShowPlotDevToolsCapsule(),
                m_fmiSetupCapsule,
                m_excelCapsule,
                new NewExcelDocumentCapsule(),
                new OpenExcelDocumentCapsule(),
                new ShowTransformCapsule(),
                new ClearPlotCapsule(),
                new PrintPlotSetupCapsule()
            };
        }

        /// <summary>
        /// Matches NewDocument's signature, so NewDocument can be queued through
        /// SpaceClaimUtils.BeginInvoke with a one-element argument array.
        /// </summary>
        private delegate void NewDocumentDelegate(SpaceClaim.Api.V251.Document document);

        /// <summary>
        /// Defers NewDocument through BeginInvoke rather than running it inside the completion
        /// event. Events with no document are ignored.
        /// </summary>
        public static void OnDocumentCompleted(object sender, SubjectEventArgs<SpaceClaim.Api.V251.Document> args)
        {
            // Returning here queues nothing, so this path never hands NewDocument a null document.
            if (args.Subject == null)
                return;

            NewDocumentDelegate command = new NewDocumentDelegate(NewDocument);
            // The single element becomes NewDocument's one parameter, so its count and type must
            // match the delegate's parameter list.
            object[] parameters = new object[1] { args.Subject };
            // The document can be removed between queueing and running, which is why NewDocument
            // checks IsRemoved first.
            SpaceClaimUtils.BeginInvoke(command, parameters);
        }

        /// <summary>
        /// Runs after the host has written the document. For a valid document with a simulation
        /// controller it writes a journal beside the file and synchronizes state. Any other
        /// document gets nothing beyond the scope log.
        /// </summary>
        public static void OnDocumentSaved(object sender, SaveDocumentEventArgs args)
        {
            Document document = args.Document;
            // The ScopeLogger is disposed at the end of the using block, so the log scope covers
            // the journal save and the state synchronization below.
            using (new ScopeLogger(document, "OnDocumentSaved, path: {0}", args.Path))
            {
                if (SpaceClaimUtils.IsValid(document))
                {
                    // TryGetSimulationController gives null for a document without a controller,
                    // and such a document is left alone.
                    SimulationController simulationController = document.TryGetSimulationController();

                    if (simulationController != null)
                    {
                        // Documents without a path skip the journal. Otherwise the journal is
                        // written beside the saved file, e.g. "D:\x\rig.scdoc" gives
                        // "D:\x\rig.agxJournal".
                        if (args.Path != "")
                        {
                            // Loaded from the controller's document rather than from
                            // args.Document, so the journal is written from the objects the
                            // controller belongs to.
                            DynamicsObjects dos = simulationController.Document.LoadDynamicsObjects();
                            // NewDocument looks for a journal with the same base name and
                            // extension next to the document. The two naming rules must stay in
                            // step, or a saved journal is not found when the document is reopened.
                            simulationController.SaveJournal(Path.GetDirectoryName(args.Path) + "\\" + Path.GetFileNameWithoutExtension(args.Path) + ".agxJournal", dos);
                        }

                        // State synchronization runs after every save of a valid document with a
                        // controller, whether or not a journal was written.
                        simulationController.StateSynchronization();
                    }
                }
            }
        }

        /// <summary>
        /// Runs before the host writes the document, so the material pair strings refreshed here
        /// are part of the saved data.
        /// </summary>
        public static void OnDocumentSaving(object sender, SaveDocumentEventArgs args)
        {
            Document document = args.Document;
            using (new ScopeLogger(document, "OnDocumentSaving, path: {0}", args.Path))
            {
                // A document with no simulation controller skips every step below, including the
                // scripting record.
                SimulationController simulationController = args.Document.TryGetSimulationController();
                if (simulationController != null)
                {
                    // Loaded before the null check on document below. The same snapshot supplies
                    // both the material pairs and the script count.
                    DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(document);

                    // Only run BeforeSaveJournal when we have a document as well
                    if (document != null)
                        simulationController.BeforeSaveJournal(dos);

                    // Material pair strings are refreshed before the document is written, so the
                    // saved data matches the current pairs.
                    foreach (MaterialPairWrapper pairWrap in dos.MaterialPairs)
                    {
                        pairWrap.UpdateMaterialStrings();
                    }
                    // The scripting status is stored under the document path only for saves the
                    // user started and only when the document has scripts. The stored value is
                    // what the user will get when this path is opened again.
                    if (args.Originator == SaveDocumentOriginator.UseCommand && dos.PythonScripts.Count > 0)
                    {
                        // ToFormatedString feeds both the log line and the stored value, so the
                        // log shows exactly what is written.
                        Logger.Info(simulationController, "The user saved a document whith scripts. Remember the scripting enabled status ({0}) for the document.", simulationController.IsScriptingEnabled.ToFormatedString());
                        // Keyed by args.Path, so each save path has its own entry, and a later
                        // user save to the same path overwrites the earlier value.
                        RegistryUtils.SetRegistryValue(args.Path, simulationController.IsScriptingEnabled.ToFormatedString(), @"Scripting\");
                    }
                }
            }
        }

        /// <summary>
        /// Adds our commands and submenus only to the structure tree and viewport background menus.
        /// </summary>
        public static void OnContextOpen(object sender, ContextMenuEventArgs e)
        {
            SpaceClaim.Api.V251.ContextMenu contextMenu = e.ContextMenu;
            // Context menus with any other Id are left untouched.
            if (contextMenu.Id == ContextMenuId.CasStructure
                || contextMenu.Id == ContextMenuId.ViewportBackground)
            {
                // Commands are gathered with fromSimulationStructure set to false. They are added
                // as one group ahead of every submenu below.
                var commands = GetCommandsInContext(false);
                contextMenu.AddGroup(commands);

                // ExternalUpdate is called first because visibility is read from the command
                // straight after.
                m_addToGroupSubMenuCapsule.ExternalUpdate();
                bool addToGroupCapsule = m_addToGroupSubMenuCapsule.Command.IsVisible;

                m_selectMotionControlCapsule.ExternalUpdate();
                // This visibility is read before the group, distribution and figure submenus are
                // added but used only after them, so the motion-control submenu still comes last.
                bool selectMotionControlCapsule = m_selectMotionControlCapsule.Command.IsVisible;
                
                if (addToGroupCapsule)
                {
                    // GetAddToGroupCommands draws from the pooled capsules. The submenu lists one
                    // item per body group of the active document, plus a final new-group item.
                    ContextSubMenu submenuAddToGroup = ContextSubMenu.Create(GetAddToGroupCommands());
                    contextMenu.AddSubMenu(m_addToGroupSubMenuCapsule.Command, submenuAddToGroup);
                }

                // This capsule belongs to GranularModificationManager, but its submenu is filled
                // from this class's distribution pool.
                AddToDistributionSubMenuCapsule addToDistributionCapsule = GranularModificationManager.AddToDistributionSubMenuCapsule; 
                // ExternalUpdate refreshes visibility before it is read on the next line.
                addToDistributionCapsule.ExternalUpdate();

                if (addToDistributionCapsule.Command.IsVisible)
                {
                    // Lists one item per body distribution of the active document, then a final
                    // item labelled with the fixed new-distribution text.
                    ContextSubMenu submenuAddToDist = ContextSubMenu.Create(GetAddToDistCommands());
                    contextMenu.AddSubMenu(addToDistributionCapsule.Command, submenuAddToDist);
                }

                // Refreshed just before its visibility is checked, like the other submenu
                // capsules.
                m_addToFigureSubMenuCapsule.ExternalUpdate();

                if (m_addToFigureSubMenuCapsule.Command.IsVisible)
                {
                    // Lists each plot figure of the active document, then a final new-plot item.
                    ContextSubMenu submenuAddToFigure = ContextSubMenu.Create(GetAddToFigureCommands());
                    contextMenu.AddSubMenu(m_addToFigureSubMenuCapsule.Command, submenuAddToFigure);
                }

                if (selectMotionControlCapsule)
                {
                    // Holds the static, kinematic and dynamic commands, in that order.
                    ContextSubMenu submenu = ContextSubMenu.Create(GetSelectMotionControlCommands());
                    contextMenu.AddSubMenu(m_selectMotionControlCapsule.Command, submenu);
                }

                // The trailing separator depends only on the group and motion-control submenus,
                // not on the distribution or figure submenus.
                if (addToGroupCapsule || selectMotionControlCapsule)
                    contextMenu.AddSeparator();
            }
        }

        /// <summary>
        /// ExternalUpdate runs first, so IsVisible and the command's text, image and enabled state
        /// are current when they are copied into the item.
        /// </summary>
        public static void AddCommandToContextMenuStrip(TranslationCommandCapsule capsule, ContextMenuStrip strip)
        {
            capsule.ExternalUpdate();
            Command command = capsule.Command;
            // Plain commands are added even when disabled, and appear greyed out. Check commands
            // below are added only when enabled.
            if (command != null && capsule.IsVisible)
            {
                var stripItem = CreateStripItemFromCommand(command);
                // The image is set only by this helper; the check variant shows a check mark
                // instead.
                stripItem.Image = command.Image;
                strip.Items.Add(stripItem);
            }
        }

        /// <summary>
        /// Follows the same refresh-then-copy order as AddCommandToContextMenuStrip. The item is
        /// left out unless the capsule is both enabled and visible.
        /// </summary>
        public static void AddCheckCommandToContextMenuStrip(TranslationCommandCapsule capsule, ContextMenuStrip strip)
        {
            capsule.ExternalUpdate();
            Command command = capsule.Command;
            if (command != null && capsule.IsEnabled && capsule.IsVisible)
            {
                var stripItem = CreateStripItemFromCommand(command);
                // Copied once at creation. The check mark does not follow later changes to the
                // command; a new strip must be built to show them.
                stripItem.Checked = command.IsChecked;
                strip.Items.Add(stripItem);
            }
        }

        /// <summary>
        /// Copies text, enabled state and hint from the command when the item is created. A strip
        /// therefore shows the command's state from the moment it was built.
        /// </summary>
        private static ToolStripMenuItem CreateStripItemFromCommand(Command command)
        {
            var stripItem = new ToolStripMenuItem()
            {
                Text = command.Text,
                Enabled = command.IsEnabled,
                ToolTipText = command.Hint,
                Tag = command
            };
            // The click handler executes the command stored in Tag, so Tag must always hold the
            // Command.
            stripItem.Click += new System.EventHandler(CommandMenuHandler);
            return stripItem;
        }

        /// <summary>
        /// Unlike the top-level helpers, this adds the item whether or not the capsule is visible
        /// or enabled. A disabled command appears greyed through the Enabled value copied in
        /// CreateStripItemFromCommand.
        /// </summary>
        private static void CreateSubItemFromCommand(TranslationCommandCapsule capsule, ToolStripMenuItem stripItem)
        {
            capsule.ExternalUpdate();
            Command command = capsule.Command;
            if (command != null)
            {
                var subStripItem = CreateStripItemFromCommand(command);
                subStripItem.Checked = command.IsChecked;
                stripItem.DropDownItems.Add(subStripItem);
            }
        }
        /// <summary>
        /// Takes a command as it is, with no ExternalUpdate. The callers pass pooled add-to
        /// commands whose text GetAddToCommands has just set.
        /// </summary>
        private static void CreateSubItemFromCommand(Command command, ToolStripMenuItem stripItem)
        {
            if (command != null)
            {
                var subStripItem = CreateStripItemFromCommand(command);
                subStripItem.Checked = command.IsChecked;
                stripItem.DropDownItems.Add(subStripItem);
            }
        }

        public static void AddMotionControlCommandsToContextMenuStrip(ContextMenuStrip contextMenuStrip)
        {
            // Items.Add with a string creates a ToolStripMenuItem on a ContextMenuStrip, which is
            // what the cast relies on to reach DropDownItems.
            var motionControl = contextMenuStrip.Items.Add(Properties.Resources.MotionControlText) as ToolStripMenuItem;
            motionControl.ToolTipText = Properties.Resources.MotionControlHint;
            // The three motion-control commands appear as check items in the same order
            // GetSelectMotionControlCommands returns them.
            CreateSubItemFromCommand(MakeStaticCapsule, motionControl);
            CreateSubItemFromCommand(MakeKinematicsCapsule, motionControl);
            CreateSubItemFromCommand(MakeDynamicsCapsule, motionControl);
        }

        /// <summary>
        /// Builds its items straight from dos.BodyGroups with click handlers, instead of using the
        /// pooled capsules that GetAddToGroupCommands fills for the host context menu.
        /// </summary>
        public static void AddAddToGroupCommandsToContextMenuStrip(ContextMenuStrip contextMenuStrip, DynamicsObjects dos, DynamicsObjectsSelection doss)
        {
            var addToGroup = contextMenuStrip.Items.Add(Properties.Resources.AddToGroupText) as ToolStripMenuItem;
            addToGroup.ToolTipText = Properties.Resources.AddToGroupHint;

            // Read once before the loop; each group is then checked against it with Contains.
            var bodyGroupsWithChildBodyGroups = doss.BodyGroupsWithChildBodyGroups;
            // Groups that contain child groups are left out as targets; the "new group" item is
            // always added last.
            foreach (BodyGroupWrapper bodyGroupWrap in dos.BodyGroups)
            {
                // Skip groups in the list
                if (bodyGroupsWithChildBodyGroups.Contains(bodyGroupWrap))
                    continue;

                var subItem = new ToolStripMenuItem();
                subItem.Text = bodyGroupWrap.Name;
                // bodyGroupWrap is a fresh variable on each foreach pass, so every item's click
                // passes its own group, not the last one in the loop.
                subItem.Click += (object sender, EventArgs e) => { AddToGroupListener(sender, bodyGroupWrap); };
                addToGroup.DropDownItems.Add(subItem);
            }

            var newGroup = new ToolStripMenuItem();
            newGroup.Text = Properties.Resources.NewGroupText;
            // Passing null tells AddToGroupListener that a new group is wanted.
            newGroup.Click += (object sender, EventArgs e) => { AddToGroupListener(sender, null); };
            addToGroup.DropDownItems.Add(newGroup);
        }

        /// <summary>
        /// Fills the submenu from GetAddToDistCommands, so its items are pooled capsule commands:
        /// the active document's distributions plus the new-distribution entry.
        /// </summary>
        public static void AddToDistCommandsToContextMenuStrip(ContextMenuStrip contextMenuStrip, DynamicsObjects dos, DynamicsObjectsSelection doss)
        {
            var addToDistGroup = contextMenuStrip.Items.Add(Properties.Resources.AddToDistributionText) as ToolStripMenuItem;
            addToDistGroup.ToolTipText = Properties.Resources.AddToDistributionText;

            foreach (Command command in GetAddToDistCommands())
                CreateSubItemFromCommand(command, addToDistGroup);
        }

        /// <summary>
        /// Each item is a pooled figure command from GetAddToFigureCommands; the last one is the
        /// new-plot entry.
        /// </summary>
        public static void AddAddToFigureCommandsToContextMenuStrip(ContextMenuStrip contextMenuStrip)
        {
            var addToPlot = contextMenuStrip.Items.Add(Properties.Resources.AddToPlotText) as ToolStripMenuItem;
            addToPlot.ToolTipText = Properties.Resources.AddToGroupHint;

            foreach (Command command in GetAddToFigureCommands())
                CreateSubItemFromCommand(command, addToPlot);
            
        }


        private static void AddToGroupListener(object sender, BodyGroupWrapper group)
        {
            // A null group means a new group is created for the selection.
            AddToGroupCapsule.SetGroupToAdd(group != null ? group.Subject : null);
            // Runs after SetGroupToAdd, so the command executes with this click's group stored on
            // the capsule.
            AddToGroupCapsule.Command.Execute();
        }

        /// <summary>
        /// For each sub rigid body that has a component, adds the DocObject of every design body
        /// mesh under that component and reports whether anything was added. Example: two sub
        /// bodies, one without a component and one with three meshes, add three entries and return
        /// true.
        /// </summary>
        private static bool AddRigidBodyChildsToSecondarySelection(DynamicsObjects dos, RigidBodyWrapper rigidBody, List<IDocObject> secondary)
        {
            bool addedAnything = false;
            foreach (SubRigidBodyWrapper subRigidBodyWrap in rigidBody.SubRigidBodyWrappers)
            {
                IComponent comp = subRigidBodyWrap.Component;
                if (comp == null)
                    continue;

                foreach (DesignBodyMesh designBodyMesh in DesignBodyMeshExtensions.BodyMeshes(comp))
                {
                    secondary.Add(designBodyMesh.DocObject);
                    addedAnything = true;
                }
            }

            // Rendering is updated even when no mesh was added, e.g. when every sub body has no
            // component.
            rigidBody.UpdateRendering(dos, false);

            return addedAnything;
        }

        /// <summary>
        /// Adds at most one entry, the emitter's mesh, and only when that mesh is still valid.
        /// </summary>
        private static bool AddDesignMeshChildToSecondarySelection(DynamicsObjects dos, EmitterWrapper emitter, List<IDocObject> secondary)
        {
            bool addedAnything = false;

            if (SpaceClaimUtils.IsValid(emitter.DesignBodyMesh))
            {
                secondary.Add(emitter.DesignBodyMesh.DocObject);
                addedAnything = true;
            }
            
            return addedAnything;
        }

        /// <summary>
        /// Adds at most one entry, the sensor's own mesh, and only when that mesh is still valid.
        /// </summary>
        private static bool AddDesignMeshChildToSecondarySelection(DynamicsObjects dos, SensorWrapper sensor, List<IDocObject> secondary)
        {
            bool addedAnything = false;

            if (SpaceClaimUtils.IsValid(sensor.DesignBodyMesh))
            {
                secondary.Add(sensor.DesignBodyMesh.DocObject);
                addedAnything = true;
            }

            return addedAnything;
        }

        private static bool AddSensorTeleportTargetToSecondarySelection(DynamicsObjects dos, SensorWrapper sensor, List<IDocObject> secondary)
        {
            bool addedAnything = false;
            // The teleport target is shown only when teleporting is enabled and the target is
            // still valid.
            if (sensor.EnableTeleportToSensor && sensor.TeleportTargetSensor != null && SpaceClaimUtils.IsValid(sensor.TeleportTargetSensor))
            {
                secondary.Add(sensor.TeleportTargetSensor.DocObject);
                addedAnything = true;
            }
            return addedAnything;
        }
        /// <summary>
        /// Adds at most one entry, the surface modifier's mesh, under the same validity rule as the
        /// emitter and sensor helpers.
        /// </summary>
        private static bool AddDesignMeshChildToSecondarySelection(DynamicsObjects dos, SurfaceModifierWrapper sm, List<IDocObject> secondary)
        {
            bool addedAnything = false;

            if (SpaceClaimUtils.IsValid(sm.DesignBodyMesh))
            {
                secondary.Add(sm.DesignBodyMesh.DocObject);
                addedAnything = true;
            }

            return addedAnything;
        }

        /// <summary>
        /// Runs on every selection change in any window. It marks the mass totals stale, then
        /// builds a secondary selection from the objects tied to the current selection and writes
        /// it to the window's active context.
        /// </summary>
        public static void OnSelectionChanged(object sender, SubjectEventArgs<Window> args)
        {
            Window targetWindow = args.Subject;
            if (targetWindow == null)
                return;

            // Looked up before the ScopeLogger so the log scope can carry the controller. It may
            // be null here and is checked below.
            SimulationController simulationController = targetWindow.Document.TryGetSimulationController();

            using (new ScopeLogger(simulationController, LogLevel.Spam, "ModificationManager.OnSelectionChanged"))
            {
                // While a write block is active, selection changes made by our own writes are
                // ignored.
                if (WriteBlock.IsActive)
                    return;

                // Without a simulation controller there is nothing to do.
                if (simulationController == null)
                    return;

                // Mass totals depend on the selection, so they are marked stale and recalculated
                // on demand.
                simulationController.HasCalculatedTotalMass = false;
                // The early returns above leave m_wasOurSelection unchanged, so a later pass in a
                // document with a controller can still clear an earlier secondary selection.
                simulationController.HasCalculatedCombinedCenterOfMass = false;

                // Holds the whole document's dynamics objects; the selected subset comes from
                // LoadDynamicsObjectsSelection below.
                DynamicsObjects dos = targetWindow.Document.LoadDynamicsObjects();
                // Example: selecting a hinge sets this true and writes its meshes. Clicking empty
                // space then leaves it false, but because m_wasOurSelection is true, an empty list
                // is written once. A third change with nothing of ours writes nothing.
                bool hasSecondarySelection = false;
                // Entries are appended in a fixed order: constraint tool component, constraint
                // meshes, rigid body meshes, emitters, sensors, surface modifiers, templates, body
                // models, hooks. Nothing removes duplicates, so an object reached two ways appears
                // twice.
                List<IDocObject> secondarySelection = new List<IDocObject>();

                // Secondary selection for ConstraintTool
                if (targetWindow.ActiveTool is ConstraintTool constraintTool && constraintTool.Comp != null)
                {
                    // The component held by an active constraint tool is highlighted even when it
                    // is not part of the selection.
                    secondarySelection.Add(constraintTool.Comp);
                    hasSecondarySelection = true;
                }

                // Secondary selection for SimulationStructure selection
                DynamicsObjectsSelection doss = targetWindow.LoadDynamicsObjectsSelection();
                {
                    // When SimWrapper is null, only the rendering refresh is skipped; the
                    // secondary selection is still built.
                    SimulationWrapper sw = dos.SimWrapper;
                    if (sw != null)
                    {
                        // The simulation wrapper's rendering is refreshed only when fewer than two
                        // rigid bodies are selected.
                        if (doss.RigidBodies.Count < 2)
                        {
                            sw.UpdateRendering(false);
                        }
                    }

                    // Add design body of components involved in constraints
                    foreach (var body in doss.BodyMeshesFromConstraints)
                    {
                        secondarySelection.Add(body.DocObject);
                        hasSecondarySelection = true;
                    }
                    // Bodies reached through selected body groups count too, so a selected group
                    // highlights every body in it.
                    foreach (RigidBodyWrapper rigidBodyWrap in doss.RigidBodiesWithRigidBodiesFromBodyGroups)
                    {
                        // Each call also refreshes that body's rendering, whether or not it added
                        // a mesh.
                        if (AddRigidBodyChildsToSecondarySelection(dos, rigidBodyWrap, secondarySelection))
                            hasSecondarySelection = true;
                    }
                    foreach (EmitterWrapper emitterWrap in doss.Emitters)
                    {
                        // A selected emitter contributes its mesh only while
                        // SpaceClaimUtils.IsValid accepts it.
                        if (AddDesignMeshChildToSecondarySelection(dos, emitterWrap, secondarySelection))
                            hasSecondarySelection = true;
                    }
                    foreach (SensorWrapper sensorWrap in doss.Sensors)
                    {
                        if (AddDesignMeshChildToSecondarySelection(dos, sensorWrap, secondarySelection))
                            hasSecondarySelection = true;
                        // Called after the mesh helper, so a sensor can add both its own mesh and
                        // its teleport target.
                        if (AddSensorTeleportTargetToSecondarySelection(dos, sensorWrap, secondarySelection))
                            hasSecondarySelection = true;
                    }
                    foreach (SurfaceModifierWrapper smWrap in doss.SurfaceModifiers)
                    {
                        if (AddDesignMeshChildToSecondarySelection(dos, smWrap, secondarySelection))
                            hasSecondarySelection = true;
                    }
                    foreach (TemplateWrapper templateWrap in doss.Templates)
                    {
                        // A template adds the meshes of its rigid body through the same helper
                        // used for selected rigid bodies.
                        if (AddRigidBodyChildsToSecondarySelection(dos, templateWrap.RigidBodyWrapper, secondarySelection))
                            hasSecondarySelection = true;
                    }
                    foreach (var bodyModelWrapper in doss.BodyModels)
                    {
                        // Body models without a template or template body are skipped; they add
                        // nothing to the secondary selection.
                        if (bodyModelWrapper?.TemplateWrapper?.RigidBodyWrapper != null)
                        {
                            // The null check above already rules out a null chain here, so the
                            // repeated ?. operators do not change the result.
                            if (AddRigidBodyChildsToSecondarySelection(dos, bodyModelWrapper?.TemplateWrapper?.RigidBodyWrapper, secondarySelection))
                                hasSecondarySelection = true;
                        }
                    }
                    foreach (var hookWrapper in doss.Hooks)
                    {
                        // Hooks put their constraint object itself into the secondary selection,
                        // not a mesh.
                        secondarySelection.Add(hookWrapper.Constraint);
                        hasSecondarySelection = true;
                    }
                }

                // Only overwrite the secondary selection when this pass produced one, or when the
                // previous pass did. An empty list is then written once to clear what we set
                // before. After that, secondary selections made by anyone else are left alone.
                if (hasSecondarySelection || m_wasOurSelection)
                {
                    targetWindow.ActiveContext.SecondarySelection = secondarySelection;
                }
                // Remembers whether the secondary selection now shown came from here, so the next
                // change knows whether to clear it.
                m_wasOurSelection = hasSecondarySelection;
            }
        }
        /// <summary>
        /// Shared across all windows and documents, so it only tracks the most recent selection
        /// change.
        /// </summary>
        static bool m_wasOurSelection = false;

        /// <summary>
        /// A HashSet, so a document open in several windows is returned once. Deleted windows and
        /// removed documents are skipped.
        /// </summary>
        public static System.Collections.Generic.HashSet<SpaceClaim.Api.V251.Document> GetAllDocuments()
        {
            System.Collections.Generic.HashSet<SpaceClaim.Api.V251.Document> documents = new System.Collections.Generic.HashSet<SpaceClaim.Api.V251.Document>();
            foreach (SpaceClaim.Api.V251.Window window in SpaceClaim.Api.V251.Window.AllWindows)
                if (!window.IsDeleted && !window.Document.IsRemoved)
                    documents.Add(window.Document);
            // A new set is built on each call, so callers may change it without affecting later
            // calls.
            return documents;
        }

        /// <summary>
        /// On license unlock, every open document goes through NewDocument again, so features the
        /// new license unlocks are restored.
        /// </summary>
        private static void LicenseControl_Changed(object sender, LicenseControl.LicenseEventArgs e)
        {
            // Only the Unlocked status reprocesses documents; any other license status does
            // nothing in this handler.
            if (e.ChangeStatus == LicenseControl.LicenseChangeStatus.Unlocked)
            {
                foreach (SpaceClaim.Api.V251.Document document in GetAllDocuments())
                {
                    // Called directly, not through BeginInvoke as in OnDocumentCompleted, so the
                    // documents are processed one after another inside this event. The HashSet
                    // gives no defined order, which decides which document ends up in the shared
                    // editors.
                    NewDocument(document);
                }
            }
        }

        /// <summary>
        /// Re-attaches simulation state to an opened document: the journal, plots, the Excel link
        /// and editor data. It runs when a document finishes loading and again for every open
        /// document when the license unlocks.
        /// </summary>
        private static void NewDocument(Document document)
        {
            Logger.BigBreak(document, "NewDocument");
            using (new ScopeLogger(document, "ModificationManager.NewDocument: '{0}'", StructureUtils.FindGoodName(document)))
            {
                // Covers the deferred case: a document removed after OnDocumentCompleted queued
                // this call does nothing.
                if (document.IsRemoved)
                    return;

                // Documents that are unsaved (empty path) or have no dynamics data are skipped
                // entirely.
                if (document.Path != "" && VersionUtils.DocumentHasDynamics(document))
                {
                    // The root is the active window's document, which need not be the document
                    // being restored.
                    Document rootDocument = null;
                    ICollection<Document> referencedDocuments = null;

                    // With no active window, rootDocument stays null, referencedDocuments stays
                    // null, and the document is treated as standalone.
                    if (Window.ActiveWindow != null)
                        rootDocument = Window.ActiveWindow.Document;

                    // Referenced documents are looked up only when the root is live; otherwise the
                    // reference check below cannot match.
                    if (rootDocument != null && !rootDocument.IsRemoved)
                        referencedDocuments = rootDocument.GetReferencedDocuments(true);

                    // When this document is referenced by the active root document, its dynamics
                    // objects are only hidden, and the method returns early. No simulation
                    // controller is reactivated for it.
                    if (referencedDocuments != null && referencedDocuments.Contains(document))
                    {
                        //It could be part of a referenced document. It does not have its own nodes in the tree.

                        Logger.WarnUser(rootDocument, Properties.Resources.IncludedDocumentContainsDynamicsObjects, document.MainPart.DisplayName);

                        // Runs as a host task named by the HideUnusedDynamicsObjects resource. The
                        // lambda captures rootDocument and document.
                        SpaceClaimUtils.ExecuteTask(Properties.Resources.HideUnusedDynamicsObjects, () =>
                        {
                            IPart documentMainPart = null;

                            // Searches every descendant part of the root's main part for one whose
                            // Master is this document's main part.
                            foreach (IPart part in rootDocument.MainPart.GetDescendants<IPart>())
                            {
                                // Finds the first occurrence of the referenced document inside the
                                // root; only that one occurrence is hidden.
                                if (part.Master == document.MainPart)
                                {
                                    documentMainPart = part;
                                    break;
                                }
                            }

                            // If no occurrence was found, documentMainPart stays null and nothing
                            // is hidden.
                            if (SpaceClaimUtils.IsValid(documentMainPart))
                            {
                                foreach (ICustomObject co in documentMainPart.GetDescendants<ICustomObject>())
                                {
                                    // Only dynamics custom objects are hidden; other custom
                                    // objects under the occurrence keep their visibility.
                                    if (StructureUtils.IsDynamicsObject(co))
                                    {
                                        co.SetVisibility(null, false);
                                        // Only constraint wrappers get a rendering update; other
                                        // dynamics objects are just hidden.
                                        var cw = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper(co, false);
                                        if (cw != null)
                                        {
                                            cw.UpdateRendering(null); // There seems to be some issues with recalculating and removing when input sets are swapped.
                                        }
                                    }
                                }
                            }

                        });

                        // Leaves after the hide task, skipping controller reactivation, the
                        // journal, the ExcelCapsule start and the editor steps.
                        return;
                    }

                    // ReActivateLoadedDocument may return null, and the restore steps below then
                    // do not run.
                    SimulationController sc = SimulationController.ReActivateLoadedDocument(document);
                    // All restore steps below require a controller and the basic license. Without
                    // them the document opens with no journal or editor data.
                    if (sc != null && LicenseControl.IsBasicEnabled)
                    {
                        // This first snapshot supplies the ExcelCapsule path, the simulation
                        // wrapper and the plot. The editors later get a second load, taken after
                        // buffering.
                        DynamicsObjects dos = document.LoadDynamicsObjects();

                        //Check for excel file to load
                        if (ExcelApplication.HasExcel && dos.Excel.ExcelPath != "")
                        {
                            ExcelCapsule.FileName = dos.Excel.ExcelPath;
                            ExcelCapsule.ShouldDestroySimulation = false;
                            // Excel is started on its own thread so opening the document does not
                            // wait for it. ShouldDestroySimulation is set first because StartExcel
                            // reads the static settings.
                            Thread thread = new Thread(ExcelCapsule.StartExcel);
                            // The thread is not joined; NewDocument goes straight on to the
                            // journal.
                            thread.Start();
                        }

                        // The journal sits next to the document with the same base name, e.g.
                        // "C:\models\arm.scdoc" gives "C:\models\arm.agxJournal". If the path has
                        // no directory part, no backslash is added.
                        string journalPath = Path.GetDirectoryName(document.Path);
                        if (journalPath != "")
                            journalPath += @"\";
                        // Path.GetFileNameWithoutExtension strips only the last extension. For
                        // example, "C:\models\arm.v2.scdoc" looks for
                        // "C:\models\arm.v2.agxJournal".
                        journalPath = journalPath + Path.GetFileNameWithoutExtension(document.Path) + ".agxJournal";
                        if (File.Exists(journalPath))
                        {
                            // A journal is only loaded when the document has a simulation wrapper.
                            // Otherwise the file is ignored.
                            if (dos.SimWrapper != null)
                                sc.LoadJournal(journalPath, dos, false);
                        }
                        else
                        {
                            // With no journal on disk, any plot data left from before would not
                            // match a recording, so it is cleared.
                            if (dos.Plot != null)
                                dos.Plot.ClearOldPlots();
                        }

                        // Documents that have no stored journal configuration get the default one
                        // for new documents.
                        if (JournalConfigurationUtils.GetConfigurationFromController(sc).IsEmpty())
                        {
                            // The default is stored in the controller, so later
                            // GetConfigurationFromController calls see a non-empty configuration
                            // and it is not applied again.
                            JournalConfigurationUtils.StoreConfigurationInController(sc, JournalConfigurationUtils.CreateNewDocumentJournalConfiguration());
                        }

                        // This only warns; the restore carries on, including
                        // StoreActiveGranularObjects on the next step.
                        if (document.HasParticleSystem() && !LicenseControl.IsGranularEnabled)
                        {
                            Logger.WarnUser(document, Properties.Resources.GranularObjectsNoLicenseWarningText);
                        }

                        // Called for every restored document, with or without the granular
                        // license.
                        sc.StoreActiveGranularObjects();

                        // Buffer first, then load again, so the sequence and distribution editors
                        // are given the buffered objects rather than the earlier snapshot.
                        document.BufferDynamicsObjects(true);

                        DynamicsObjects docDOs = document.LoadDynamicsObjects();

                        // Both editors come from static accessors and are set from this document.
                        // After several calls, such as on a license unlock, they hold the data of
                        // whichever document was processed last.
                        SequenceEditor.GetSequenceEditor().SetFromData(sc, docDOs);
                        BodyDistributionEditor.GetBodyDistributionEditor().SetFromData(sc, docDOs);

                        // Runs as a separate named host task, after the editors have been set.
                        SpaceClaimUtils.ExecuteTask("Delete Old ShapeModels", () => { document.RemoveShapeModelWrappers(); });
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks for every item built by CreateStripItemFromCommand.
        /// </summary>
        private static void CommandMenuHandler(object sender, EventArgs args)
        {
            var stripItem = sender as ToolStripItem;
            // A sender that is not a ToolStripItem is ignored.
            if (stripItem == null)
                return;

            // An item with no Tag does nothing when clicked.
            if (stripItem.Tag != null)
            {
                var command = stripItem.Tag as Command;
                // Tag is always set to a Command by CreateStripItemFromCommand.
                command.Execute();
            }
        }

        /// <summary>
        /// Each getter reads its field on every access, so it returns whatever instance Initialize
        /// stored most recently.
        /// </summary>
        public static CommandCapsule SimulationStructureViewCapsule
        {
            get { return m_simulationStructureViewCapsule; }
        }
        public static CommandCapsule PlaybackControllerViewCapsule
        {
            get { return m_playbackControllerViewCapsule;  }
        }
        public static CommandCapsule DetectConstraintsPanelCapsule
        {
            get { return m_detectConstraintsPanelCapsule; }
        }
        public static ColorByTypePanelCapsule ColorByTypePanelCapsule
        {
            get { return m_colorByTypePanelCapsule; }
        }

        public static CommandCapsule RibbonTab
        {
            get { return m_ribbonTab; }
        }

        public static SimulationReportCapsule SimulationReportCapsule
        {
            get { return m_simulationReportCapsule; } 
        }

        public static PlayStopCapsule PlayStopCapsule
        {
            get { return m_playStopCapsule; }
        }

        public static SimulationViewCapsule SimulationViewCapsule
        {
            get { return m_simulationViewCapsule; }
        }

        public static SimulationViewWindowTabHandler SimulationViewWindowTabHandler
        {
            get { return m_simulationViewWindowTabHandler; }
        }

        /// <summary>
        /// This command comes from the window tab handler, not from SimulationViewCapsule;
        /// AllowedCommands lists both.
        /// </summary>
        public static Command SimulationViewCommand
        {
            get { return m_simulationViewWindowTabHandler.Command; }
        }

        public static CommandCapsule SimulationGroupCapsule { get { return m_simulationGroupCapsule; } }

        public static CommandCapsule InfoGroupCapsule { get { return m_infoGroupCapsule; } }

        public static CommandCapsule UpdateDetectConstraintsButton
        {
            get { return m_updateDetectConstraintsButton; }
        }

        public static CommandCapsule ResetDetectConstraintsButton
        {
            get { return m_resetDetectConstraintsButton; }
        }

        public static ConstraintTypeComboBoxCapsule ConstraintTypeComboBoxCapsule
        {
            get { return m_constraintTypeComboBoxCapsule; }
        }

        public static ConstraintSolverTypeComboBoxCapsule ConstraintSolverTypeComboBoxCapsule
        {
            get { return m_constraintSolverTypeComboBoxCapsule; }
        }

        public static CommandCapsule ConstraintToolLockGroup { get { return m_constraintToolLockGroup; } }
        public static MergeCapsule MergeCapsule { get { return m_mergeCapsule; } }
        public static SplitCapsule SplitCapsule { get { return m_splitCapsule; } }
        public static MaterialPairsCapsule MaterialPairsCapsule { get { return m_materialPairsCapsule; } } 
        public static MakeStaticCapsule MakeStaticCapsule { get { return m_makeStaticCapsule; } }
        public static MakeKinematicsCapsule MakeKinematicsCapsule { get { return m_makeKinematicsCapsule; } }
        public static MakeDynamicsCapsule MakeDynamicsCapsule { get { return m_makeDynamicsCapsule; } }
        public static UseInSequenceEditorSelectedCapsule UseControlsSelectedCapsule { get { return m_useControlsSelectedCapsule; } }
        public static SortingComponentCapsule SortingComponentCapsule { get { return m_sortingComponentCapsule; } }
        public static SortingRigidBodyCapsule SortingRigidBodyCapsule { get { return m_sortingRigidBodyCapsule; } }
        public static SortingConstraintCapsule SortingConstraintCapsule { get { return m_sortingConstraintCapsule; } }

        public static CommandCapsule SimulationOptionsPageCapsule { get { return m_simulationOptionsPageCapsule; } }
        public static CreateHingeFromSelectionCapsule CreateHingeFromSelectionCapsule { get { return m_createHingeFromSelectionCapsule; } }
        public static CreatePrismaticFromSelectionCapsule CreatePrismaticFromSelectionCapsule { get { return m_createPrismaticFromSelectionCapsule; } }
        public static CreateCylindricalFromSelectionCapsule CreateCylindricalFromSelectionCapsule { get { return m_createCylindricalFromSelectionCapsule; } }

        public static CreateLockJointFromSelectionCapsule CreateLockJointFromSelectionCapsule { get { return m_createLockJointFromSelectionCapsule; } }
        public static CableAttachToWorldCapsule CableAttachToWorldCapsule { get { return m_cableAttachToWorldCapsule; } }
        public static CableRemoveAttachmentCapsule CableRemoveAttachmentCapsule { get { return m_cableRemoveAttachmentCapsule; } }
        public static CableHingeAttachmentCapsule CableHingeAttachmentCapsule { get { return m_cableHingeAttachmentCapsule; } }
        public static CablePrismaticAttachmentCapsule CablePrismaticAttachmentCapsule { get { return m_cablePrismaticAttachmentCapsule; } }
        public static CableBallJointAttachmentCapsule CableBallJointAttachmentCapsule { get { return m_cableBallJointAttachmentCapsule; } }
        public static CableLockAttachmentCapsule CableLockAttachmentCapsule { get { return m_cableLockAttachmentCapsule; } }
        public static SetLinearVelocityCapsule SetLinearVelocityCapsule { get { return m_setLinearVelocityCapsule; } }
        public static SetAngularVelocityCapsule SetAngularVelocityCapsule { get { return m_setAngularVelocityCapsule; } }
        public static RenameCapsule RenameCapsule { get { return m_renameCapsule; } }
        public static AddNewOperationCapsule AddNewOperationCapsule { get { return m_addNewOperationCapsule; } }
        public static EditCurrentOperationCapsule EditCurrentOperationCapsule { get { return m_editCurrentOperationCapsule; } }
        public static RemoveCurrentOperationCapsule RemoveCurrentOperationCapsule { get { return m_removeCurrentOperationCapsule; } }
        public static SequenceEditorWindowTabHandler SequenceEditorWindowTabHandler { get { return m_sequenceEditorWindowTabHandler; } }
        public static OpenSequenceEditorCapsule OpenSequenceEditorCapsule { get { return m_openSequenceEditorCapsule; } }

        public static AddToFigureSubMenuCapsule AddToFigureSubMenuCapsule { get { return m_addToFigureSubMenuCapsule; } }

        public static PythonScriptEditorWindowTabHandler PythonScriptEditorWindowTabHandler { get { return m_pythonScriptEditorWindowTabHandler; } }
        public static PythonScriptEditorCapsule PythonScriptEditorCapsule { get { return m_pythonScriptEditorCapsule; } }
        public static CreateScriptCapsule CreateScriptCapsule { get { return m_createScriptCapsule; } }
        public static CreateAnalysisScriptCapsule CreateAnalysisScriptCapsule { get { return m_createAnalysisScriptCapsule; } }
        public static EnableForSimulationCapsule EnableForSimulationCapsule { get { return m_enableForSimulationCapsule; } }
        public static DisableForSimulationCapsule DisableForSimulationCapsule { get { return m_disableForSimulationCapsule; } }
        public static SelectAllSimulatedObjectsCapsule SelectAllSimulatedObjectsCapsule { get { return m_selectAllSimulatedObjectsCapsule; } }
        public static RemoveFromSequenceEditorCapsule RemoveFromSequenceEditorCapsule { get { return m_removeFromSequenceEditorCapsule; } }
        public static EnterLicenseCapsule EnterLicenseCapsule { get { return m_enterLicenseCapsule; } }

        public static ConvertToHingeCapsule ConvertToHingeCapsule { get { return m_convertToHingeCapsule; } }
        public static ConvertToPrismaticCapsule ConvertToPrismaticCapsule { get { return m_convertToPrismaticCapsule; } }
        public static ConvertToCylindricalCapsule ConvertToCylindricalCapsule { get { return m_convertToCylindricalCapsule; } }

        public static InfoCapsule InfoCapsule { get { return m_infoCapsule; } }

        /// <summary>
        /// Commands that stay usable in the restricted mode; the caller supplies the plot command.
        /// </summary>
        public static Command[] AllowedCommands(Command plotCommand)
        {
            // Built fresh on every call from the current capsule getters. The play command is
            // looked up by identifier through Command.GetCommand rather than read from a field,
            // and plotCommand goes last.
            return new Command[]
            {
                PlaybackControllerViewCapsule.Command,
                RibbonTab.Command,
                SimulationGroupCapsule.Command,
                PlayStopCapsule.Command,
                SimulationViewCapsule.Command,
                SimulationViewCommand,
                InfoGroupCapsule.Command,
                InfoCapsule.Command,
                PythonScriptEditorWindowTabHandler.Command,
                Command.GetCommand("SelsaTo.Playback.Play"),
                plotCommand
            };
        }

        public static CommandCapsule[] CommandCapsules
        {
            get {
                // Appends the info capsule to the registered set. Each read builds a new array, so
                // callers may modify the result freely.
                var commandCapsules = capsules.ToList();
                // Added on every read. m_infoCapsule is not in the capsules array, so it appears
                // exactly once, at the end.
                commandCapsules.Add(m_infoCapsule);
                return commandCapsules.ToArray();
            }
        }

        public static SpaceClaim.Api.V251.FileSaveHandler[] FileSaveHandlers
        {
            get
            {
                // The two path-export handlers are only offered when that license feature is on.
                // They are created anew on each read, and the shared array is left untouched.
                var saveHnadlers = saveHandlers.ToList();
                if (LicenseControl.IsExportPathSupportEnabled)
                {
                    saveHnadlers.Add(new AgxFilePathFileSaveHandler());
                    saveHnadlers.Add(new AgxFileWithPythonScriptsSaveHandler());
                }
                // The fixed handlers keep their order and come first, with the two path handlers
                // after them.
                return saveHnadlers.ToArray();
            }
        }

        /// <summary>
        /// Returns the shared empty array itself.
        /// </summary>
        public static SpaceClaim.Api.V251.FileOpenHandler[] FileOpenHandlers { get { return openHandlers; } }

        public static SpaceClaim.Api.V251.PropertyDisplay[] PropertyDisplays
        {
            get
            {
                // Gamepad properties are added only with the gamepad license; each read returns a
                // new array.
                var properties = propertyDisplays.ToList();
                if (LicenseControl.IsGamePadSupportEnabled)
                {
                    // The six gamepad displays are appended after every fixed display. They are
                    // created anew on each read, so two reads return different instances.
                    properties.Add(new ConstraintMotor1DGamepadButtonProperty());
                    properties.Add(new ConstraintMotor1DGamepadAxisProperty());
                    properties.Add(new ConstraintMotor1DLinearGamepadButtonProperty());
                    properties.Add(new ConstraintMotor1DLinearGamepadAxisProperty());
                    properties.Add(new ConstraintMotor1DAngularGamepadButtonProperty());
                    properties.Add(new ConstraintMotor1DAngularGamepadAxisProperty());
                }
                return properties.ToArray();
            }
        }

        /// <summary>
        /// Returns the shared array itself, unlike the handler and display getters, which return
        /// copies.
        /// </summary>
        public static SpaceClaim.Api.V251.OptionsPage[] OptionsPages { get { return optionPages; } }
        public static DetectConstraintsCapsule DetectConstraintsCapsule { get { return m_detectConstraintsCapsule; } }
        public static LocateInTreeCapsule LocateInTreeCapsule { get { return m_locateInTreeCapsule; } }
        public static SelectAllComponentsCapsule SelectAllComponentsCapsule { get { return m_selectAllComponentsCapsule; } }
        public static SelectAllDesignBodiesCapsule SelectAllDesignBodiesCapsule { get { return m_selectAllDesignBodiesCapsule; } }
        public static SelectAllRigidBodiesCapsule SelectAllRigidBodiesCapsule { get { return m_selectAllRigidBodiesCapsule; } }
        public static ResetJointViolationCapsule ResetJointViolationCapsule { get { return m_resetJointViolationCapsule; } }
        public static FlipConstraintCapsule FlipConstraintCapsule { get { return m_flipConstraintCapsule; } }
        public static ConvertCableToSplineCapsule ConvertCableToSplineCapsule { get { return m_convertCableToSplineCapsule; } }
        public static CreateGroupCapsule CreateGroupCapsule { get { return m_createGroupCapsule; } }
        public static AddToGroupCapsule AddToGroupCapsule { get { return m_addToGroupCapsule; } }
        public static ToggleColorByCapsule ToggleColorByCapsule { get { return m_toggleColorByCapsule; } }
        public static DeleteSelectionCapsule DeleteSelectionCapsule { get { return m_deleteSelectionCapsule; } }
        public static AddToScriptEditorCapsule AddToScriptEditorCapsule { get { return m_addToScriptEditorCapsule; } }
        public static AddCurveToFigureCapsule AddCurveToFigureCapsule { get { return m_addCurveToFigureCapsule; } }
        public static PlotSetupCapsule PlotSetupCapsule { get { return m_plotSetupCapsule; } }
        public static FMISetupCapsule FMISetupCapsule { get { return m_fmiSetupCapsule; } }
        public static ExcelCapsule ExcelCapsule { get { return m_excelCapsule; } }

        /// <summary>
        /// Stays null if the first CallTree construction in Initialize throws. FunctionTree then
        /// returns null, so callers must handle that case.
        /// </summary>
        private static CallTree m_functionTree;
        public static CallTree FunctionTree { get { return m_functionTree; } }

        // Legacy

        public static CommandCapsule CollisionGroupsCapsule { get { return m_collisionGroupsHelpCapsule; } }

        /// <summary>
        /// Builds the commands from the capsules that fit the current selection, in the order the
        /// structure view returns them.
        /// </summary>
        public static List<Command> GetCommandsInContext(bool fromSimulationStructure)
        {
            List<Command> commands = new List<Command>();

            // Capsules come back in the order SimulationStructureView gives them, and each
            // contributes its current Command.
            var capsules = SimulationStructureView.GetCapsulesFromSelection(fromSimulationStructure);
            foreach (var capsule in capsules)
            {
                commands.Add(capsule.Command);
            }

            return commands;
        }

        /// <summary>
        /// Builds one command per identifier, reusing pooled capsules by position. The pool only
        /// grows: if five items were shown before and now three are, capsules 3 and 4 stay in the
        /// list but are not returned. A null identifier gets the nullIdentifier text as its label.
        /// </summary>
        public static Command[] GetAddToCommands<Capsule, Identifier>(IEnumerable<Identifier> identifiers, List<Capsule> items, string nullIdentifier)
            where Capsule : AddToItemCapsule<Identifier>, new()
            where Identifier : IIdentifiableName
        {
            // Each call returns a new array; only the capsules behind its commands are shared
            // between calls.
            List<Command> commands = new List<Command>();
            var enumerator = identifiers.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                var identifier = enumerator.Current;

                string idString;
                // A null entry takes the nullIdentifier label, and its capsule gets a null
                // Identifier. The GetAddTo* callers add exactly one null, at the end.
                if (identifier == null)
                    idString = nullIdentifier;
                else
                    idString = identifier.IdentifierName;

                Capsule capsule;
                // No pooled capsule exists at this index yet, so a new one is created, initialized
                // once and kept for later menus.
                if (i >= items.Count)
                {
                    // Initialize runs once per pooled capsule, right after construction and before
                    // the capsule's Command is touched below.
                    capsule = new Capsule();
                    capsule.Initialize();
                    items.Add(capsule);
                }
                else
                    capsule = items[i];

                // Text and identifier are overwritten every call because a pooled capsule may have
                // stood for a different item last time.
                capsule.Command.Text = idString;
                // Set together with the text, so the label and the identifier refer to the same
                // entry.
                capsule.Identifier = identifier;
                // Example: three groups plus the null give four commands from capsules 0 to 3. If
                // a later menu has one group, capsules 0 and 1 are reused and the pool keeps all
                // four.
                commands.Add(capsule.Command);
                i++;
            }

            return commands.ToArray();
        }

        public static Command[] GetAddToFigureCommands()
        {
            // Copied into a new list, so appending null below does not change the document's
            // Figures collection.
            var list = new List<IPlotFigure>(StructureUtils.LoadActiveDynamicsObjects().Plot.Figures);
            // The null entry becomes the last menu item and is labelled as the "new plot" choice.
            list.Add(null);

            // Example: two figures give three commands, the last one labelled with NewPlotText.
            return GetAddToCommands(list, m_addToFigureItemCapsules, Properties.Resources.NewPlotText);
        }

        public static Command[] GetAddToGroupCommands()
        {
            // Copied into a new list for the same reason as in GetAddToFigureCommands.
            var list = new List<BodyGroupWrapper>(StructureUtils.LoadActiveDynamicsObjects().BodyGroups);
            // The null entry becomes the last menu item and is labelled as the "new group" choice.
            list.Add(null);

            return GetAddToCommands(list, m_addToGroupItemCapsules, Properties.Resources.NewGroupText);
        }

        public static Command[] GetAddToDistCommands()
        {
            // Copied into a new list so the null entry stays out of the document's
            // BodyDistributions.
            var list = new List<BodyDistributionWrapper>(StructureUtils.LoadActiveDynamicsObjects().BodyDistributions);
            // The null entry becomes the last menu item and is labelled as the "new distribution"
            // choice.
            list.Add(null);

            // The new-distribution label is the literal passed here rather than a
            // Properties.Resources entry.
            return GetAddToCommands(list, m_addToDistItemCapsules, "New Distribution");
        }

        public static Command[] GetSelectMotionControlCommands()
        {
            // Returns a new array on each call, holding the three motion-control commands in
            // static, kinematic, dynamic order, the same order
            // AddMotionControlCommandsToContextMenuStrip uses.
            return new Command[]
            {
                MakeStaticCapsule.Command,
                MakeKinematicsCapsule.Command,
                MakeDynamicsCapsule.Command
            };
        }
    }
}
