namespace SelsaTo.Properties {
    public partial class Resources {
        public static global::System.Drawing.Bitmap Hinge48x48Image {
            get {
                object obj = ResourceManager.GetObject("Hinge48x48Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static global::System.Drawing.Bitmap HingeMotor16x16Image {
            get {
                object obj = ResourceManager.GetObject("HingeMotor16x16Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string HingeType {
            get {
                return ResourceManager.GetString("HingeType", resourceCulture);
            }
        }
        public static string HookOptions {
            get {
                return ResourceManager.GetString("HookOptions", resourceCulture);
            }
        }
        public static string IgnoreText {
            get {
                return ResourceManager.GetString("IgnoreText", resourceCulture);
            }
        }
        public static string IllegalValueText {
            get {
                return ResourceManager.GetString("IllegalValueText", resourceCulture);
            }
        }
        public static string ImportDistributionErrorText {
            get {
                return ResourceManager.GetString("ImportDistributionErrorText", resourceCulture);
            }
        }
        public static string ImportDistributionLoadErrorText {
            get {
                return ResourceManager.GetString("ImportDistributionLoadErrorText", resourceCulture);
            }
        }
        public static string ImportDistributionTaskText {
            get {
                return ResourceManager.GetString("ImportDistributionTaskText", resourceCulture);
            }
        }
        public static string ImportDistributionText {
            get {
                return ResourceManager.GetString("ImportDistributionText", resourceCulture);
            }
        }
        public static string IncludedDocumentContainsDynamicsObjects {
            get {
                return ResourceManager.GetString("IncludedDocumentContainsDynamicsObjects", resourceCulture);
            }
        }
        public static string IncorrectMeshText {
            get {
                return ResourceManager.GetString("IncorrectMeshText", resourceCulture);
            }
        }
        public static string InertiaChangeCurrentlyDisabled {
            get {
                return ResourceManager.GetString("InertiaChangeCurrentlyDisabled", resourceCulture);
            }
        }
        public static string InertiaTensorText {
            get {
                return ResourceManager.GetString("InertiaTensorText", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap InfoButtonImage {
            get {
                object obj = ResourceManager.GetObject("InfoButtonImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string InfoCapsuleHint {
            get {
                return ResourceManager.GetString("InfoCapsuleHint", resourceCulture);
            }
        }
        public static string InfoCapsuleText {
            get {
                return ResourceManager.GetString("InfoCapsuleText", resourceCulture);
            }
        }
        public static string InfoGroupText {
            get {
                return ResourceManager.GetString("InfoGroupText", resourceCulture);
            }
        }
        public static string InitialAngularVelocityToolSelectAxisText {
            get {
                return ResourceManager.GetString("InitialAngularVelocityToolSelectAxisText", resourceCulture);
            }
        }
        public static string InitialAngularVelocityToolSelectBaseText {
            get {
                return ResourceManager.GetString("InitialAngularVelocityToolSelectBaseText", resourceCulture);
            }
        }
        public static string InitialAngularVelocityToolText {
            get {
                return ResourceManager.GetString("InitialAngularVelocityToolText", resourceCulture);
            }
        }
        public static string InitialLinearVelocityToolSelectAxisText {
            get {
                return ResourceManager.GetString("InitialLinearVelocityToolSelectAxisText", resourceCulture);
            }
        }
        public static string InitialLinearVelocityToolSelectBaseText {
            get {
                return ResourceManager.GetString("InitialLinearVelocityToolSelectBaseText", resourceCulture);
            }
        }
        public static string InitialMaterialText {
            get {
                return ResourceManager.GetString("InitialMaterialText", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap InitialVelocityImage {
            get {
                object obj = ResourceManager.GetObject("InitialVelocityImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string InitialVelocityToolText {
            get {
                return ResourceManager.GetString("InitialVelocityToolText", resourceCulture);
            }
        }
        public static string InputText {
            get {
                return ResourceManager.GetString("InputText", resourceCulture);
            }
        }
        public static string InstancesText {
            get {
                return ResourceManager.GetString("InstancesText", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap InteractionImage {
            get {
                object obj = ResourceManager.GetObject("InteractionImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string InvalidDensityText {
            get {
                return ResourceManager.GetString("InvalidDensityText", resourceCulture);
            }
        }
        public static string InvalidEmitterOperationSensorText {
            get {
                return ResourceManager.GetString("InvalidEmitterOperationSensorText", resourceCulture);
            }
        }
        public static string InvalidEmitterOperationText {
            get {
                return ResourceManager.GetString("InvalidEmitterOperationText", resourceCulture);
            }
        }
        public static string InvalidInertia {
            get {
                return ResourceManager.GetString("InvalidInertia", resourceCulture);
            }
        }
        public static string InvalidLicenceTitle {
            get {
                return ResourceManager.GetString("InvalidLicenceTitle", resourceCulture);
            }
        }
        public static string InvalidLicenseEnteredText {
            get {
                return ResourceManager.GetString("InvalidLicenseEnteredText", resourceCulture);
            }
        }
        public static string InvalidLicenseText {
            get {
                return ResourceManager.GetString("InvalidLicenseText", resourceCulture);
            }
        }
        public static string InvalidLicenseVersionText {
            get {
                return ResourceManager.GetString("InvalidLicenseVersionText", resourceCulture);
            }
        }
        public static string InvalidSelectionNeedTwoComponentsDisabledHint {
            get {
                return ResourceManager.GetString("InvalidSelectionNeedTwoComponentsDisabledHint", resourceCulture);
            }
        }
        public static string InvalidSelectionNoConstraintWithModifierDisabledHint {
            get {
                return ResourceManager.GetString("InvalidSelectionNoConstraintWithModifierDisabledHint", resourceCulture);
            }
        }
        public static string InvalidSelectionNoRigidBodiesDisabledHint {
            get {
                return ResourceManager.GetString("InvalidSelectionNoRigidBodiesDisabledHint", resourceCulture);
            }
        }
        public static string InvalidSensorOperationEmitterText {
            get {
                return ResourceManager.GetString("InvalidSensorOperationEmitterText", resourceCulture);
            }
        }
        public static string InvalidSensorOperationText {
            get {
                return ResourceManager.GetString("InvalidSensorOperationText", resourceCulture);
            }
        }
        public static string InvalidSurfaceModifierExistingText {
            get {
                return ResourceManager.GetString("InvalidSurfaceModifierExistingText", resourceCulture);
            }
        }
        public static string InvalidSurfaceModifierNoComponentText {
            get {
                return ResourceManager.GetString("InvalidSurfaceModifierNoComponentText", resourceCulture);
            }
        }
        public static string InvalidText {
            get {
                return ResourceManager.GetString("InvalidText", resourceCulture);
            }
        }
        public static string IterativeSolverType {
            get {
                return ResourceManager.GetString("IterativeSolverType", resourceCulture);
            }
        }
        public static string JointModifiersGroupText {
            get {
                return ResourceManager.GetString("JointModifiersGroupText", resourceCulture);
            }
        }
        public static string JointOptionsText {
            get {
                return ResourceManager.GetString("JointOptionsText", resourceCulture);
            }
        }
        public static string JointsGroupText {
            get {
                return ResourceManager.GetString("JointsGroupText", resourceCulture);
            }
        }
        public static string JointText {
            get {
                return ResourceManager.GetString("JointText", resourceCulture);
            }
        }
        public static string JournalFileText {
            get {
                return ResourceManager.GetString("JournalFileText", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap JournalViewer32x32 {
            get {
                object obj = ResourceManager.GetObject("JournalViewer32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string JournalViewerHint {
            get {
                return ResourceManager.GetString("JournalViewerHint", resourceCulture);
            }
        }
        public static string JournalViewerText {
            get {
                return ResourceManager.GetString("JournalViewerText", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap KeyframeImage {
            get {
                object obj = ResourceManager.GetObject("KeyframeImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string KeyShotError {
            get {
                return ResourceManager.GetString("KeyShotError", resourceCulture);
            }
        }
        public static string KinematicModeText {
            get {
                return ResourceManager.GetString("KinematicModeText", resourceCulture);
            }
        }
        public static string KinematicsType {
            get {
                return ResourceManager.GetString("KinematicsType", resourceCulture);
            }
        }
        public static string LanguageChangedNeedRestartCaption {
            get {
                return ResourceManager.GetString("LanguageChangedNeedRestartCaption", resourceCulture);
            }
        }
        public static string LanguageChangedNeedRestartText {
            get {
                return ResourceManager.GetString("LanguageChangedNeedRestartText", resourceCulture);
            }
        }
        public static string LargeShapes {
            get {
                return ResourceManager.GetString("LargeShapes", resourceCulture);
            }
        }
        public static string LaunchExternalSimulationWindowText {
            get {
                return ResourceManager.GetString("LaunchExternalSimulationWindowText", resourceCulture);
            }
        }
        public static string LaunchSettingsViewToolTip {
            get {
                return ResourceManager.GetString("LaunchSettingsViewToolTip", resourceCulture);
            }
        }
        public static string LaunchSimulationHint {
            get {
                return ResourceManager.GetString("LaunchSimulationHint", resourceCulture);
            }
        }
        public static string LaunchSimulationText {
            get {
                return ResourceManager.GetString("LaunchSimulationText", resourceCulture);
            }
        }
        public static string LicenseAcademicLabel {
            get {
                return ResourceManager.GetString("LicenseAcademicLabel", resourceCulture);
            }
        }
        public static string LicenseActivatedText {
            get {
                return ResourceManager.GetString("LicenseActivatedText", resourceCulture);
            }
        }
        public static string LicenseActivatedViaSpaceClaimLicenseRst {
            get {
                return ResourceManager.GetString("LicenseActivatedViaSpaceClaimLicenseRst", resourceCulture);
            }
        }
        public static string LicenseActivationButtonText {
            get {
                return ResourceManager.GetString("LicenseActivationButtonText", resourceCulture);
            }
        }
        public static string LicenseActivationCodeText {
            get {
                return ResourceManager.GetString("LicenseActivationCodeText", resourceCulture);
            }
        }
        public static string LicenseActivationErrorInvalidActivateionCodeText {
            get {
                return ResourceManager.GetString("LicenseActivationErrorInvalidActivateionCodeText", resourceCulture);
            }
        }
        public static string LicenseActivationErrorInvalidIdText {
            get {
                return ResourceManager.GetString("LicenseActivationErrorInvalidIdText", resourceCulture);
            }
        }
        public static string LicenseActivationLog {
            get {
                return ResourceManager.GetString("LicenseActivationLog", resourceCulture);
            }
        }
        public static string LicenseActivationServiceText {
            get {
                return ResourceManager.GetString("LicenseActivationServiceText", resourceCulture);
            }
        }
        public static string LicenseAddLicenseKeyText {
            get {
                return ResourceManager.GetString("LicenseAddLicenseKeyText", resourceCulture);
            }
        }
        public static string LicenseContactText {
            get {
                return ResourceManager.GetString("LicenseContactText", resourceCulture);
            }
        }
        public static string LicenseCreativeLabel {
            get {
                return ResourceManager.GetString("LicenseCreativeLabel", resourceCulture);
            }
        }
        public static string LicenseDaysValidNDaysText {
            get {
                return ResourceManager.GetString("LicenseDaysValidNDaysText", resourceCulture);
            }
        }
        public static string LicenseDaysValidOneDayText {
            get {
                return ResourceManager.GetString("LicenseDaysValidOneDayText", resourceCulture);
            }
        }
        public static string LicenseDaysValidUnlimitedText {
            get {
                return ResourceManager.GetString("LicenseDaysValidUnlimitedText", resourceCulture);
            }
        }
        public static string LicenseDeactivatedByUserText {
            get {
                return ResourceManager.GetString("LicenseDeactivatedByUserText", resourceCulture);
            }
        }
        public static string LicenseDeactivationButtonText {
            get {
                return ResourceManager.GetString("LicenseDeactivationButtonText", resourceCulture);
            }
        }
        public static string LicenseEnabledBySpaceClaimText {
            get {
                return ResourceManager.GetString("LicenseEnabledBySpaceClaimText", resourceCulture);
            }
        }
        public static string LicenseEndDateText {
            get {
                return ResourceManager.GetString("LicenseEndDateText", resourceCulture);
            }
        }
        public static string LicenseExpiredText {
            get {
                return ResourceManager.GetString("LicenseExpiredText", resourceCulture);
            }
        }
        public static string LicenseFloatingLicenseInfo {
            get {
                return ResourceManager.GetString("LicenseFloatingLicenseInfo", resourceCulture);
            }
        }
        public static string LicenseGranularLimitEmittedNssInfo {
            get {
                return ResourceManager.GetString("LicenseGranularLimitEmittedNssInfo", resourceCulture);
            }
        }
        public static string LicenseGranularLimitEmittedParticleInfo {
            get {
                return ResourceManager.GetString("LicenseGranularLimitEmittedParticleInfo", resourceCulture);
            }
        }
        public static string LicenseGranularLimitInfo {
            get {
                return ResourceManager.GetString("LicenseGranularLimitInfo", resourceCulture);
            }
        }
        public static string LicenseGranularLimitNssInfo {
            get {
                return ResourceManager.GetString("LicenseGranularLimitNssInfo", resourceCulture);
            }
        }
        public static string LicenseGranularLimitParticleInfo {
            get {
                return ResourceManager.GetString("LicenseGranularLimitParticleInfo", resourceCulture);
            }
        }
        public static string LicenseIdText {
            get {
                return ResourceManager.GetString("LicenseIdText", resourceCulture);
            }
        }
        public static string LicenseInformationRefreshedText {
            get {
                return ResourceManager.GetString("LicenseInformationRefreshedText", resourceCulture);
            }
        }
        public static string LicenseInformationText {
            get {
                return ResourceManager.GetString("LicenseInformationText", resourceCulture);
            }
        }
        public static string LicenseLegacyActivationButtonText {
            get {
                return ResourceManager.GetString("LicenseLegacyActivationButtonText", resourceCulture);
            }
        }
        public static string LicenseLegacyActivationHint1 {
            get {
                return ResourceManager.GetString("LicenseLegacyActivationHint1", resourceCulture);
            }
        }
        public static string LicenseLegacyActivationHint2 {
            get {
                return ResourceManager.GetString("LicenseLegacyActivationHint2", resourceCulture);
            }
        }
        public static string LicenseLegacyActivationHint3 {
            get {
                return ResourceManager.GetString("LicenseLegacyActivationHint3", resourceCulture);
            }
        }
        public static string LicenseLegacyActivationKeyText {
            get {
                return ResourceManager.GetString("LicenseLegacyActivationKeyText", resourceCulture);
            }
        }
        public static string LicenseLegacyActivationKeyTitleText {
            get {
                return ResourceManager.GetString("LicenseLegacyActivationKeyTitleText", resourceCulture);
            }
        }
        public static string LicenseModulesText {
            get {
                return ResourceManager.GetString("LicenseModulesText", resourceCulture);
            }
        }
        public static string LicenseNeedConsultingContactRst {
            get {
                return ResourceManager.GetString("LicenseNeedConsultingContactRst", resourceCulture);
            }
        }
        public static string LicenseNeedHelpContact {
            get {
                return ResourceManager.GetString("LicenseNeedHelpContact", resourceCulture);
            }
        }
        public static string LicenseNeedProContact {
            get {
                return ResourceManager.GetString("LicenseNeedProContact", resourceCulture);
            }
        }
        public static string LicenseNeedUnlimitedContact {
            get {
                return ResourceManager.GetString("LicenseNeedUnlimitedContact", resourceCulture);
            }
        }
        public static string LicenseProLabel {
            get {
                return ResourceManager.GetString("LicenseProLabel", resourceCulture);
            }
        }
        public static string LicenseRefreshButtonText {
            get {
                return ResourceManager.GetString("LicenseRefreshButtonText", resourceCulture);
            }
        }
        public static string LicenseStatusText {
            get {
                return ResourceManager.GetString("LicenseStatusText", resourceCulture);
            }
        }
        public static string LicenseText {
            get {
                return ResourceManager.GetString("LicenseText", resourceCulture);
            }
        }
        public static string LicenseUnlimitedLabel {
            get {
                return ResourceManager.GetString("LicenseUnlimitedLabel", resourceCulture);
            }
        }
        public static string LicenseUserText {
            get {
                return ResourceManager.GetString("LicenseUserText", resourceCulture);
            }
        }
        public static byte[] LinarSpring {
            get {
                object obj = ResourceManager.GetObject("LinarSpring", resourceCulture);
                return ((byte[])(obj));
            }
        }
        public static string LinearMotorOptions {
            get {
                return ResourceManager.GetString("LinearMotorOptions", resourceCulture);
            }
        }
        public static string LinearPositionText {
            get {
                return ResourceManager.GetString("LinearPositionText", resourceCulture);
            }
        }
        public static string LinearPropertyText {
            get {
                return ResourceManager.GetString("LinearPropertyText", resourceCulture);
            }
        }
        public static string LinearRangeOptions {
            get {
                return ResourceManager.GetString("LinearRangeOptions", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap LinearSpring16x16Image {
            get {
                object obj = ResourceManager.GetObject("LinearSpring16x16Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string LinearSpringOptions {
            get {
                return ResourceManager.GetString("LinearSpringOptions", resourceCulture);
            }
        }
        public static byte[] LinearSpringSphere {
            get {
                object obj = ResourceManager.GetObject("LinearSpringSphere", resourceCulture);
                return ((byte[])(obj));
            }
        }
        public static global::System.Drawing.Bitmap LinearVelocity48x48Image {
            get {
                object obj = ResourceManager.GetObject("LinearVelocity48x48Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string LinearVelocityText {
            get {
                return ResourceManager.GetString("LinearVelocityText", resourceCulture);
            }
        }
        public static string LoadAfterText {
            get {
                return ResourceManager.GetString("LoadAfterText", resourceCulture);
            }
        }
        public static string LoadFileText {
            get {
                return ResourceManager.GetString("LoadFileText", resourceCulture);
            }
        }
        public static string LoadMaterialsHint {
            get {
                return ResourceManager.GetString("LoadMaterialsHint", resourceCulture);
            }
        }
        public static string LoadMaterialsText {
            get {
                return ResourceManager.GetString("LoadMaterialsText", resourceCulture);
            }
        }
        public static string LoadParticleJournalText {
            get {
                return ResourceManager.GetString("LoadParticleJournalText", resourceCulture);
            }
        }
        public static string LocateInTreeHint {
            get {
                return ResourceManager.GetString("LocateInTreeHint", resourceCulture);
            }
        }
        public static string LocateInTreeText {
            get {
                return ResourceManager.GetString("LocateInTreeText", resourceCulture);
            }
        }
        public static string LocateTemplateErrorText {
            get {
                return ResourceManager.GetString("LocateTemplateErrorText", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap Lock16x16Image {
            get {
                object obj = ResourceManager.GetObject("Lock16x16Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static global::System.Drawing.Bitmap Lock48x48Image {
            get {
                object obj = ResourceManager.GetObject("Lock48x48Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string LockedDocumentDisabledHint {
            get {
                return ResourceManager.GetString("LockedDocumentDisabledHint", resourceCulture);
            }
        }
        public static string LockJointToolHint {
            get {
                return ResourceManager.GetString("LockJointToolHint", resourceCulture);
            }
        }
        public static string LockJointToolText {
            get {
                return ResourceManager.GetString("LockJointToolText", resourceCulture);
            }
        }
        public static byte[] LockMesh {
            get {
                object obj = ResourceManager.GetObject("LockMesh", resourceCulture);
                return ((byte[])(obj));
            }
        }
        public static string LockType {
            get {
                return ResourceManager.GetString("LockType", resourceCulture);
            }
        }
        public static string LowestText {
            get {
                return ResourceManager.GetString("LowestText", resourceCulture);
            }
        }
        public static string LowText {
            get {
                return ResourceManager.GetString("LowText", resourceCulture);
            }
        }
        public static string Magnitude {
            get {
                return ResourceManager.GetString("Magnitude", resourceCulture);
            }
        }
        public static string MakeDynamicsHint {
            get {
                return ResourceManager.GetString("MakeDynamicsHint", resourceCulture);
            }
        }
        public static string MakeDynamicsText {
            get {
                return ResourceManager.GetString("MakeDynamicsText", resourceCulture);
            }
        }
        public static string MakeKinematicsHint {
            get {
                return ResourceManager.GetString("MakeKinematicsHint", resourceCulture);
            }
        }
        public static string MakeKinematicsText {
            get {
                return ResourceManager.GetString("MakeKinematicsText", resourceCulture);
            }
        }
        public static string MakeStaticHint {
            get {
                return ResourceManager.GetString("MakeStaticHint", resourceCulture);
            }
        }
        public static string MakeStaticText {
            get {
                return ResourceManager.GetString("MakeStaticText", resourceCulture);
            }
        }
        public static string ManualComponentAssignCaption {
            get {
                return ResourceManager.GetString("ManualComponentAssignCaption", resourceCulture);
            }
        }
        public static string ManualComponentAssignMessage {
            get {
                return ResourceManager.GetString("ManualComponentAssignMessage", resourceCulture);
            }
        }
        public static string MassChangeCurrentlyDisabled {
            get {
                return ResourceManager.GetString("MassChangeCurrentlyDisabled", resourceCulture);
            }
        }
        public static string MassFlowText {
            get {
                return ResourceManager.GetString("MassFlowText", resourceCulture);
            }
        }
        public static string MassFractionToolTip {
            get {
                return ResourceManager.GetString("MassFractionToolTip", resourceCulture);
            }
        }
        public static string MassText {
            get {
                return ResourceManager.GetString("MassText", resourceCulture);
            }
        }
        public static string MaterialDensityText {
            get {
                return ResourceManager.GetString("MaterialDensityText", resourceCulture);
            }
        }
        public static string MaterialNameText {
            get {
                return ResourceManager.GetString("MaterialNameText", resourceCulture);
            }
        }
        public static string MaterialPairsAdhesionText {
            get {
                return ResourceManager.GetString("MaterialPairsAdhesionText", resourceCulture);
            }
        }
        public static string MaterialPairsAdhesiveOverlapText {
            get {
                return ResourceManager.GetString("MaterialPairsAdhesiveOverlapText", resourceCulture);
            }
        }
        public static string MaterialPairsAllowedPenetrationText {
            get {
                return ResourceManager.GetString("MaterialPairsAllowedPenetrationText", resourceCulture);
            }
        }
        public static string MaterialPairsDampingText {
            get {
                return ResourceManager.GetString("MaterialPairsDampingText", resourceCulture);
            }
        }
        public static string MaterialPairsDirectSolverText {
            get {
                return ResourceManager.GetString("MaterialPairsDirectSolverText", resourceCulture);
            }
        }
        public static string MaterialPairsDirectText {
            get {
                return ResourceManager.GetString("MaterialPairsDirectText", resourceCulture);
            }
        }
        public static string MaterialPairsFrictionText {
            get {
                return ResourceManager.GetString("MaterialPairsFrictionText", resourceCulture);
            }
        }
        public static string MaterialPairsHint {
            get {
                return ResourceManager.GetString("MaterialPairsHint", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap MaterialPairsImage {
            get {
                object obj = ResourceManager.GetObject("MaterialPairsImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string MaterialPairsInteractionPropertiesText {
            get {
                return ResourceManager.GetString("MaterialPairsInteractionPropertiesText", resourceCulture);
            }
        }
        public static string MaterialPairsIterativeText {
            get {
                return ResourceManager.GetString("MaterialPairsIterativeText", resourceCulture);
            }
        }
        public static string MaterialPairsMaterialAText {
            get {
                return ResourceManager.GetString("MaterialPairsMaterialAText", resourceCulture);
            }
        }
        public static string MaterialPairsMaterialBText {
            get {
                return ResourceManager.GetString("MaterialPairsMaterialBText", resourceCulture);
            }
        }
        public static string MaterialPairsRestitutionText {
            get {
                return ResourceManager.GetString("MaterialPairsRestitutionText", resourceCulture);
            }
        }
        public static string MaterialPairsRigidContactsText {
            get {
                return ResourceManager.GetString("MaterialPairsRigidContactsText", resourceCulture);
            }
        }
        public static string MaterialPairsSolveTypeText {
            get {
                return ResourceManager.GetString("MaterialPairsSolveTypeText", resourceCulture);
            }
        }
        public static string MaterialPairsSplitText {
            get {
                return ResourceManager.GetString("MaterialPairsSplitText", resourceCulture);
            }
        }
        public static string MaterialPairsText {
            get {
                return ResourceManager.GetString("MaterialPairsText", resourceCulture);
            }
        }
        public static string MaterialPairsYoungsModulusText {
            get {
                return ResourceManager.GetString("MaterialPairsYoungsModulusText", resourceCulture);
            }
        }
        public static string MaterialPropertiesDifferSingleDocumentWarningMessage {
            get {
                return ResourceManager.GetString("MaterialPropertiesDifferSingleDocumentWarningMessage", resourceCulture);
            }
        }
        public static string MaterialPropertiesDifferWarningMessage {
            get {
                return ResourceManager.GetString("MaterialPropertiesDifferWarningMessage", resourceCulture);
            }
        }
        public static string MaterialsToolTipText {
            get {
                return ResourceManager.GetString("MaterialsToolTipText", resourceCulture);
            }
        }
        public static string MaterialText {
            get {
                return ResourceManager.GetString("MaterialText", resourceCulture);
            }
        }
        public static string MaterialToolTip {
            get {
                return ResourceManager.GetString("MaterialToolTip", resourceCulture);
            }
        }
        public static string MaxAspectRatio {
            get {
                return ResourceManager.GetString("MaxAspectRatio", resourceCulture);
            }
        }
        public static string MaxEdgeLength {
            get {
                return ResourceManager.GetString("MaxEdgeLength", resourceCulture);
            }
        }
        public static string MaxForcePropertyText {
            get {
                return ResourceManager.GetString("MaxForcePropertyText", resourceCulture);
            }
        }
        public static string MaximumMassText {
            get {
                return ResourceManager.GetString("MaximumMassText", resourceCulture);
            }
        }
        public static string MaximumParticlesText {
            get {
                return ResourceManager.GetString("MaximumParticlesText", resourceCulture);
            }
        }
        public static string MaximumRestElasticityHint {
            get {
                return ResourceManager.GetString("MaximumRestElasticityHint", resourceCulture);
            }
        }
        public static string MaximumRestElasticityText {
            get {
                return ResourceManager.GetString("MaximumRestElasticityText", resourceCulture);
            }
        }
        public static string MaxString {
            get {
                return ResourceManager.GetString("MaxString", resourceCulture);
            }
        }
        public static string MaxTorquePropertyText {
            get {
                return ResourceManager.GetString("MaxTorquePropertyText", resourceCulture);
            }
        }
        public static string MediumText {
            get {
                return ResourceManager.GetString("MediumText", resourceCulture);
            }
        }
        public static string MergeFinishStatusText {
            get {
                return ResourceManager.GetString("MergeFinishStatusText", resourceCulture);
            }
        }
        public static string MergeHint {
            get {
                return ResourceManager.GetString("MergeHint", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap MergeImage {
            get {
                object obj = ResourceManager.GetObject("MergeImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string MergeNewBodyHint {
            get {
                return ResourceManager.GetString("MergeNewBodyHint", resourceCulture);
            }
        }
        public static string MergeNewBodyText {
            get {
                return ResourceManager.GetString("MergeNewBodyText", resourceCulture);
            }
        }
        public static string MergeSelectStatusText {
            get {
                return ResourceManager.GetString("MergeSelectStatusText", resourceCulture);
            }
        }
        public static string MergeText {
            get {
                return ResourceManager.GetString("MergeText", resourceCulture);
            }
        }
        public static string MeshProperties {
            get {
                return ResourceManager.GetString("MeshProperties", resourceCulture);
            }
        }
        public static string MeshTypeText {
            get {
                return ResourceManager.GetString("MeshTypeText", resourceCulture);
            }
        }
        public static string MinString {
            get {
                return ResourceManager.GetString("MinString", resourceCulture);
            }
        }
        public static global::System.Drawing.Bitmap MinusImage {
            get {
                object obj = ResourceManager.GetObject("MinusImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        public static string MirroredObjectMessage {
            get {
                return ResourceManager.GetString("MirroredObjectMessage", resourceCulture);
            }
        }
        public static string MirroredUnknownObjectMessage {
            get {
                return ResourceManager.GetString("MirroredUnknownObjectMessage", resourceCulture);
            }
        }
        public static string ModeText {
            get {
                return ResourceManager.GetString("ModeText", resourceCulture);
            }
        }
        public static byte[] modify_surface {
            get {
                object obj = ResourceManager.GetObject("modify_surface", resourceCulture);
                return ((byte[])(obj));
            }
        }
        public static string ModifyColorCommandName {
            get {
                return ResourceManager.GetString("ModifyColorCommandName", resourceCulture);
            }
        }
        public static string ModifySurfaceColorCommandName {
            get {
                return ResourceManager.GetString("ModifySurfaceColorCommandName", resourceCulture);
            }
        }
        public static string MomentumDeactivatePassiveModeInfo {
            get {
                return ResourceManager.GetString("MomentumDeactivatePassiveModeInfo", resourceCulture);
            }
        }
        public static string MomentumPassiveModeHint {
            get {
                return ResourceManager.GetString("MomentumPassiveModeHint", resourceCulture);
            }
        }
        public static string MomentumPassiveModeText {
            get {
                return ResourceManager.GetString("MomentumPassiveModeText", resourceCulture);
            }
        }
        public static string MomentumPassiveModeWarning {
            get {
                return ResourceManager.GetString("MomentumPassiveModeWarning", resourceCulture);
            }
        }
        public static string MotionControlGroupText {
            get {
                return ResourceManager.GetString("MotionControlGroupText", resourceCulture);
            }
        }
        public static string MotionControlHint {
            get {
                return ResourceManager.GetString("MotionControlHint", resourceCulture);
            }
        }
        public static string MotionControlPropertyText {
            get {
                return ResourceManager.GetString("MotionControlPropertyText", resourceCulture);
            }
        }
        public static string MotionControlText {
            get {
                return ResourceManager.GetString("MotionControlText", resourceCulture);
            }
        }
        public static string MotorAutoGenerateForceHint {
            get {
                return ResourceManager.GetString("MotorAutoGenerateForceHint", resourceCulture);
            }
        }
        public static string MotorAutoGenerateForceText {
            get {
                return ResourceManager.GetString("MotorAutoGenerateForceText", resourceCulture);
            }
        }
    }
}
