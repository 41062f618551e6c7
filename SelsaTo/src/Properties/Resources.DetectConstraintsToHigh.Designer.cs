#pragma warning disable 1591

namespace SelsaTo.Properties {
    public partial class Resources {

        public static string DetectConstraintsHint {
            get {
                return ResourceManager.GetString("DetectConstraintsHint", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap DetectConstraintsImage {
            get {
                object obj = ResourceManager.GetObject("DetectConstraintsImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string DetectConstraintsInstructionText {
            get {
                return ResourceManager.GetString("DetectConstraintsInstructionText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptions {
            get {
                return ResourceManager.GetString("DetectConstraintsOptions", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsGroupText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsGroupText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMaxAngleLabelText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMaxAngleLabelText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMaxAxialDistanceInfoText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMaxAxialDistanceInfoText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMaxAxialDistanceLabelText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMaxAxialDistanceLabelText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMaxDiameterDifferenceInfoText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMaxDiameterDifferenceInfoText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMaxDiameterDifferenceLabelText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMaxDiameterDifferenceLabelText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMinCylinderOverlapInfoText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMinCylinderOverlapInfoText", resourceCulture);
            }
        }

        public static string DetectConstraintsOptionsMinCylinderOverlapLabelText {
            get {
                return ResourceManager.GetString("DetectConstraintsOptionsMinCylinderOverlapLabelText", resourceCulture);
            }
        }

        public static string DetectConstraintsText {
            get {
                return ResourceManager.GetString("DetectConstraintsText", resourceCulture);
            }
        }

        public static string DetectingConstraintsText_AnalyzingMatches {
            get {
                return ResourceManager.GetString("DetectingConstraintsText_AnalyzingMatches", resourceCulture);
            }
        }

        public static string DetectingConstraintsText_FindingCylinders {
            get {
                return ResourceManager.GetString("DetectingConstraintsText_FindingCylinders", resourceCulture);
            }
        }

        public static string DetectingConstraintsText_MatchingCylinders {
            get {
                return ResourceManager.GetString("DetectingConstraintsText_MatchingCylinders", resourceCulture);
            }
        }

        public static string DetectNumberOfConstraintsFoundText {
            get {
                return ResourceManager.GetString("DetectNumberOfConstraintsFoundText", resourceCulture);
            }
        }
        
        public static string DirectAndIterativeSolverType {
            get {
                return ResourceManager.GetString("DirectAndIterativeSolverType", resourceCulture);
            }
        }

        public static string DirectSolveHint {
            get {
                return ResourceManager.GetString("DirectSolveHint", resourceCulture);
            }
        }

        public static string DirectSolverType {
            get {
                return ResourceManager.GetString("DirectSolverType", resourceCulture);
            }
        }
        
        public static string DirectSolveText {
            get {
                return ResourceManager.GetString("DirectSolveText", resourceCulture);
            }
        }
        
        public static string Disable {
            get {
                return ResourceManager.GetString("Disable", resourceCulture);
            }
        }
        
        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }
        
        public static string DisabledConstraintComponent {
            get {
                return ResourceManager.GetString("DisabledConstraintComponent", resourceCulture);
            }
        }
        
        public static string DisableForSimulationText {
            get {
                return ResourceManager.GetString("DisableForSimulationText", resourceCulture);
            }
        }
        
        public static string DisableScriptText {
            get {
                return ResourceManager.GetString("DisableScriptText", resourceCulture);
            }
        }
        
        public static string DisplacementThresholdPropertyText {
            get {
                return ResourceManager.GetString("DisplacementThresholdPropertyText", resourceCulture);
            }
        }

        public static string DistanceJointToolHint {
            get {
                return ResourceManager.GetString("DistanceJointToolHint", resourceCulture);
            }
        }

        public static string DistanceJointToolText {
            get {
                return ResourceManager.GetString("DistanceJointToolText", resourceCulture);
            }
        }
        
        public static string DistanceType {
            get {
                return ResourceManager.GetString("DistanceType", resourceCulture);
            }
        }
        
        public static string DistributionOptionsText {
            get {
                return ResourceManager.GetString("DistributionOptionsText", resourceCulture);
            }
        }
        
        public static string DistributionText {
            get {
                return ResourceManager.GetString("DistributionText", resourceCulture);
            }
        }
        
        public static string DocumentSavedInNewerVersionCaption {
            get {
                return ResourceManager.GetString("DocumentSavedInNewerVersionCaption", resourceCulture);
            }
        }
        
        public static string DurationClampedText {
            get {
                return ResourceManager.GetString("DurationClampedText", resourceCulture);
            }
        }
        
        public static string DurationHint {
            get {
                return ResourceManager.GetString("DurationHint", resourceCulture);
            }
        }
        
        public static string DurationText {
            get {
                return ResourceManager.GetString("DurationText", resourceCulture);
            }
        }
        
        public static string DynamicsForSpaceClaimActivatedText {
            get {
                return ResourceManager.GetString("DynamicsForSpaceClaimActivatedText", resourceCulture);
            }
        }
        
        public static string DynamicsForSpaceClaimText {
            get {
                return ResourceManager.GetString("DynamicsForSpaceClaimText", resourceCulture);
            }
        }
        
        public static string DynamicsForSpaceClaimWebLink {
            get {
                return ResourceManager.GetString("DynamicsForSpaceClaimWebLink", resourceCulture);
            }
        }
        
        public static string DynamicsType {
            get {
                return ResourceManager.GetString("DynamicsType", resourceCulture);
            }
        }
        
        public static string EditCurrentOperationHint {
            get {
                return ResourceManager.GetString("EditCurrentOperationHint", resourceCulture);
            }
        }
        
        public static string EditCurrentOperationText {
            get {
                return ResourceManager.GetString("EditCurrentOperationText", resourceCulture);
            }
        }
        
        public static string EditGroupText {
            get {
                return ResourceManager.GetString("EditGroupText", resourceCulture);
            }
        }
        
        public static string Elasticity {
            get {
                return ResourceManager.GetString("Elasticity", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ElasticityOptionsImage {
            get {
                object obj = ResourceManager.GetObject("ElasticityOptionsImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ElasticityPropertyText {
            get {
                return ResourceManager.GetString("ElasticityPropertyText", resourceCulture);
            }
        }
        
        public static string EmailContactText {
            get {
                return ResourceManager.GetString("EmailContactText", resourceCulture);
            }
        }
        
        public static string EmittedBodiesText {
            get {
                return ResourceManager.GetString("EmittedBodiesText", resourceCulture);
            }
        }
        
        public static string EmittedMassText {
            get {
                return ResourceManager.GetString("EmittedMassText", resourceCulture);
            }
        }
        
        public static byte[] emitter {
            get {
                object obj = ResourceManager.GetObject("emitter", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Emitter16x16Image {
            get {
                object obj = ResourceManager.GetObject("Emitter16x16Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap emitter32x32 {
            get {
                object obj = ResourceManager.GetObject("emitter32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Emitter32x32Image {
            get {
                object obj = ResourceManager.GetObject("Emitter32x32Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string EmitterCreationButtonText {
            get {
                return ResourceManager.GetString("EmitterCreationButtonText", resourceCulture);
            }
        }
        
        public static string EmitterFlowHint {
            get {
                return ResourceManager.GetString("EmitterFlowHint", resourceCulture);
            }
        }
        
        public static string EmitterFlowText {
            get {
                return ResourceManager.GetString("EmitterFlowText", resourceCulture);
            }
        }
        
        public static string EmitterFlowUnit {
            get {
                return ResourceManager.GetString("EmitterFlowUnit", resourceCulture);
            }
        }
        
        public static string EmitterFlowUnitHint {
            get {
                return ResourceManager.GetString("EmitterFlowUnitHint", resourceCulture);
            }
        }
        
        public static string EmitterMassFlowHint {
            get {
                return ResourceManager.GetString("EmitterMassFlowHint", resourceCulture);
            }
        }
        
        public static string EmitterModeNSPText {
            get {
                return ResourceManager.GetString("EmitterModeNSPText", resourceCulture);
            }
        }
        
        public static string EmitterModeParticlesText {
            get {
                return ResourceManager.GetString("EmitterModeParticlesText", resourceCulture);
            }
        }
        
        public static string EmitterModeText {
            get {
                return ResourceManager.GetString("EmitterModeText", resourceCulture);
            }
        }
        
        public static string EmitterOptions {
            get {
                return ResourceManager.GetString("EmitterOptions", resourceCulture);
            }
        }
        
        public static string EmitterOptionsText {
            get {
                return ResourceManager.GetString("EmitterOptionsText", resourceCulture);
            }
        }
        
        public static string EmitterToolHint {
            get {
                return ResourceManager.GetString("EmitterToolHint", resourceCulture);
            }
        }
        
        public static string EmitterToolOptions {
            get {
                return ResourceManager.GetString("EmitterToolOptions", resourceCulture);
            }
        }
        
        public static string EmitterToolStatusText {
            get {
                return ResourceManager.GetString("EmitterToolStatusText", resourceCulture);
            }
        }
        
        public static string EmitterToolText {
            get {
                return ResourceManager.GetString("EmitterToolText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap EmptyImage {
            get {
                object obj = ResourceManager.GetObject("EmptyImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        
        public static string EnableForSimulationText {
            get {
                return ResourceManager.GetString("EnableForSimulationText", resourceCulture);
            }
        }
        
        public static string EnableImpactThresholdHint {
            get {
                return ResourceManager.GetString("EnableImpactThresholdHint", resourceCulture);
            }
        }
        
        public static string EnableImpactThresholdText {
            get {
                return ResourceManager.GetString("EnableImpactThresholdText", resourceCulture);
            }
        }
        
        public static string EnableMotorHint {
            get {
                return ResourceManager.GetString("EnableMotorHint", resourceCulture);
            }
        }
        
        public static string EnableMotorText {
            get {
                return ResourceManager.GetString("EnableMotorText", resourceCulture);
            }
        }
        
        public static string EnablePropertyText {
            get {
                return ResourceManager.GetString("EnablePropertyText", resourceCulture);
            }
        }
        
        public static string EnableRangeHint {
            get {
                return ResourceManager.GetString("EnableRangeHint", resourceCulture);
            }
        }
        
        public static string EnableRangeText {
            get {
                return ResourceManager.GetString("EnableRangeText", resourceCulture);
            }
        }
        
        public static string EnableScriptingButtonText {
            get {
                return ResourceManager.GetString("EnableScriptingButtonText", resourceCulture);
            }
        }
        
        public static string EnableScriptingHint {
            get {
                return ResourceManager.GetString("EnableScriptingHint", resourceCulture);
            }
        }
        
        public static string EnableScriptingStatusText {
            get {
                return ResourceManager.GetString("EnableScriptingStatusText", resourceCulture);
            }
        }
        
        public static string EnableScriptingWarningCaption {
            get {
                return ResourceManager.GetString("EnableScriptingWarningCaption", resourceCulture);
            }
        }
        
        public static string EnableScriptingWarningText {
            get {
                return ResourceManager.GetString("EnableScriptingWarningText", resourceCulture);
            }
        }
        
        public static string EnableScriptText {
            get {
                return ResourceManager.GetString("EnableScriptText", resourceCulture);
            }
        }
        
        public static string EnableSpringHint {
            get {
                return ResourceManager.GetString("EnableSpringHint", resourceCulture);
            }
        }
        
        public static string EnableSpringText {
            get {
                return ResourceManager.GetString("EnableSpringText", resourceCulture);
            }
        }
        
        public static string EnableTeleportText {
            get {
                return ResourceManager.GetString("EnableTeleportText", resourceCulture);
            }
        }
        
        public static string EndOfSimulationDisabledHint {
            get {
                return ResourceManager.GetString("EndOfSimulationDisabledHint", resourceCulture);
            }
        }
        
        public static string EnteredValidLicenseForeverText {
            get {
                return ResourceManager.GetString("EnteredValidLicenseForeverText", resourceCulture);
            }
        }
        
        public static string EnteredValidLicenseText {
            get {
                return ResourceManager.GetString("EnteredValidLicenseText", resourceCulture);
            }
        }
        
        public static string EnterNewLicenseCaption {
            get {
                return ResourceManager.GetString("EnterNewLicenseCaption", resourceCulture);
            }
        }
        
        public static string ErrorInitalizingSimulation {
            get {
                return ResourceManager.GetString("ErrorInitalizingSimulation", resourceCulture);
            }
        }
        
        public static string ErrorLoadingSimulationCaption {
            get {
                return ResourceManager.GetString("ErrorLoadingSimulationCaption", resourceCulture);
            }
        }
        
        public static string ErrorLoadingSimulationMessage {
            get {
                return ResourceManager.GetString("ErrorLoadingSimulationMessage", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ErrorOutputImage {
            get {
                object obj = ResourceManager.GetObject("ErrorOutputImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ErrorSavingSimulationCaption {
            get {
                return ResourceManager.GetString("ErrorSavingSimulationCaption", resourceCulture);
            }
        }
        
        public static string ErrorSavingSimulationMessage {
            get {
                return ResourceManager.GetString("ErrorSavingSimulationMessage", resourceCulture);
            }
        }
        
        public static string ErrorSelectingJournalFileText {
            get {
                return ResourceManager.GetString("ErrorSelectingJournalFileText", resourceCulture);
            }
        }
        
        public static string ErrorStartingProcess {
            get {
                return ResourceManager.GetString("ErrorStartingProcess", resourceCulture);
            }
        }
        
        public static string ErrorWhileExportingCaption {
            get {
                return ResourceManager.GetString("ErrorWhileExportingCaption", resourceCulture);
            }
        }
        
        public static string ErrorWhileExportingMessage {
            get {
                return ResourceManager.GetString("ErrorWhileExportingMessage", resourceCulture);
            }
        }
        
        public static string ErrorWritingScriptFile {
            get {
                return ResourceManager.GetString("ErrorWritingScriptFile", resourceCulture);
            }
        }
        
        public static string EstimateCharacteristicDiameterHint {
            get {
                return ResourceManager.GetString("EstimateCharacteristicDiameterHint", resourceCulture);
            }
        }
        
        public static string EstimateCharacteristicDiameterText {
            get {
                return ResourceManager.GetString("EstimateCharacteristicDiameterText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap Excel {
            get {
                object obj = ResourceManager.GetObject("Excel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Excel_Linked {
            get {
                object obj = ResourceManager.GetObject("Excel_Linked", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Excel_noLink {
            get {
                object obj = ResourceManager.GetObject("Excel_noLink", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ExcelAlreadyConnectedText {
            get {
                return ResourceManager.GetString("ExcelAlreadyConnectedText", resourceCulture);
            }
        }
        
        public static string ExcelChangedText {
            get {
                return ResourceManager.GetString("ExcelChangedText", resourceCulture);
            }
        }
        
        public static string ExcelHint {
            get {
                return ResourceManager.GetString("ExcelHint", resourceCulture);
            }
        }
        
        public static string ExcelIncompleteErrorText {
            get {
                return ResourceManager.GetString("ExcelIncompleteErrorText", resourceCulture);
            }
        }
        
        public static string ExcelLoadErrorText {
            get {
                return ResourceManager.GetString("ExcelLoadErrorText", resourceCulture);
            }
        }
        
        public static string ExcelRunningError {
            get {
                return ResourceManager.GetString("ExcelRunningError", resourceCulture);
            }
        }
        
        public static string ExcelText {
            get {
                return ResourceManager.GetString("ExcelText", resourceCulture);
            }
        }
        
        public static string ExecutionOrderText {
            get {
                return ResourceManager.GetString("ExecutionOrderText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ExpandImage {
            get {
                object obj = ResourceManager.GetObject("ExpandImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ExportAgxOptimizationGroupText {
            get {
                return ResourceManager.GetString("ExportAgxOptimizationGroupText", resourceCulture);
            }
        }
        
        public static string ExportDistributionErrorText {
            get {
                return ResourceManager.GetString("ExportDistributionErrorText", resourceCulture);
            }
        }
        
        public static string ExportDistributionText {
            get {
                return ResourceManager.GetString("ExportDistributionText", resourceCulture);
            }
        }
        
        public static string ExportMaterialsHint {
            get {
                return ResourceManager.GetString("ExportMaterialsHint", resourceCulture);
            }
        }
        
        public static string ExportMaterialsText {
            get {
                return ResourceManager.GetString("ExportMaterialsText", resourceCulture);
            }
        }
        
        public static string ExportMergeGeometriesText {
            get {
                return ResourceManager.GetString("ExportMergeGeometriesText", resourceCulture);
            }
        }
        
        public static string ExportMergeRenderDataText {
            get {
                return ResourceManager.GetString("ExportMergeRenderDataText", resourceCulture);
            }
        }
        
        public static string ExportOnlyEnabledRigidBodiesText {
            get {
                return ResourceManager.GetString("ExportOnlyEnabledRigidBodiesText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ExporttoAgX {
            get {
                object obj = ResourceManager.GetObject("ExporttoAgX", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ExternalParticleTriangleRenderingText {
            get {
                return ResourceManager.GetString("ExternalParticleTriangleRenderingText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ExternalSimulation32x32 {
            get {
                object obj = ResourceManager.GetObject("ExternalSimulation32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ExternalSimulation32x32GPU {
            get {
                object obj = ResourceManager.GetObject("ExternalSimulation32x32GPU", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string FailedToInitializeOpenGLWarning {
            get {
                return ResourceManager.GetString("FailedToInitializeOpenGLWarning", resourceCulture);
            }
        }
        
        public static string FailedToSaveLicenseToRegistry {
            get {
                return ResourceManager.GetString("FailedToSaveLicenseToRegistry", resourceCulture);
            }
        }
        
        public static string FailedWroteMaterialsText {
            get {
                return ResourceManager.GetString("FailedWroteMaterialsText", resourceCulture);
            }
        }
        
        public static string FalseString {
            get {
                return ResourceManager.GetString("FalseString", resourceCulture);
            }
        }
        
        public static string FbxAnimation {
            get {
                return ResourceManager.GetString("FbxAnimation", resourceCulture);
            }
        }
        
        public static string FBXWriterMessage {
            get {
                return ResourceManager.GetString("FBXWriterMessage", resourceCulture);
            }
        }
        
        public static string FinishMergeHint {
            get {
                return ResourceManager.GetString("FinishMergeHint", resourceCulture);
            }
        }
        
        public static string FlipConstraintHint {
            get {
                return ResourceManager.GetString("FlipConstraintHint", resourceCulture);
            }
        }
        
        public static string FlipConstraintText {
            get {
                return ResourceManager.GetString("FlipConstraintText", resourceCulture);
            }
        }
        
        public static string FlowVelocityText {
            get {
                return ResourceManager.GetString("FlowVelocityText", resourceCulture);
            }
        }
        
        public static string FMIHint {
            get {
                return ResourceManager.GetString("FMIHint", resourceCulture);
            }
        }
        
        public static byte[] FmuMainAgxLua {
            get {
                object obj = ResourceManager.GetObject("FmuMainAgxLua", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static string ForceLimitPropertyText {
            get {
                return ResourceManager.GetString("ForceLimitPropertyText", resourceCulture);
            }
        }
        
        public static string ForceLimitText {
            get {
                return ResourceManager.GetString("ForceLimitText", resourceCulture);
            }
        }
        
        public static string ForceOutputText {
            get {
                return ResourceManager.GetString("ForceOutputText", resourceCulture);
            }
        }
        
        public static string ForcesText {
            get {
                return ResourceManager.GetString("ForcesText", resourceCulture);
            }
        }
        
        public static string ForceText {
            get {
                return ResourceManager.GetString("ForceText", resourceCulture);
            }
        }
        
        public static string FrequencyHint {
            get {
                return ResourceManager.GetString("FrequencyHint", resourceCulture);
            }
        }
        
        public static string GpuAccelerationDisabledStatusText {
            get {
                return ResourceManager.GetString("GpuAccelerationDisabledStatusText", resourceCulture);
            }
        }
        
        public static string GpuAccelerationEnabledStatusText {
            get {
                return ResourceManager.GetString("GpuAccelerationEnabledStatusText", resourceCulture);
            }
        }
        
        public static string GpuAccelerationExternalStatusHintFormat {
            get {
                return ResourceManager.GetString("GpuAccelerationExternalStatusHintFormat", resourceCulture);
            }
        }
        
        public static string GpuAccelerationHintDetails {
            get {
                return ResourceManager.GetString("GpuAccelerationHintDetails", resourceCulture);
            }
        }
        
        public static string GpuAccelerationHintFirstLine {
            get {
                return ResourceManager.GetString("GpuAccelerationHintFirstLine", resourceCulture);
            }
        }
        
        public static string GpuAccelerationInternalSimulationHintFirstLine {
            get {
                return ResourceManager.GetString("GpuAccelerationInternalSimulationHintFirstLine", resourceCulture);
            }
        }
        
        public static string GpuAccelerationText {
            get {
                return ResourceManager.GetString("GpuAccelerationText", resourceCulture);
            }
        }
        
        public static string GpuDeviceHint {
            get {
                return ResourceManager.GetString("GpuDeviceHint", resourceCulture);
            }
        }
        
        public static string GpuDeviceDefaultName {
            get {
                return ResourceManager.GetString("GpuDeviceDefaultName", resourceCulture);
            }
        }
        
        public static string GpuDeviceDriverFormat {
            get {
                return ResourceManager.GetString("GpuDeviceDriverFormat", resourceCulture);
            }
        }
        
        public static string GpuDeviceFallbackFormat {
            get {
                return ResourceManager.GetString("GpuDeviceFallbackFormat", resourceCulture);
            }
        }
        
        public static string GpuDeviceText {
            get {
                return ResourceManager.GetString("GpuDeviceText", resourceCulture);
            }
        }
        
        public static string FrequencyText {
            get {
                return ResourceManager.GetString("FrequencyText", resourceCulture);
            }
        }
        
        public static string FrictionCoefficient {
            get {
                return ResourceManager.GetString("FrictionCoefficient", resourceCulture);
            }
        }
        
        public static string FrictionControllerForwardDirection {
            get {
                return ResourceManager.GetString("FrictionControllerForwardDirection", resourceCulture);
            }
        }
        
        public static string FrictionControllerInvalidForwardStatic {
            get {
                return ResourceManager.GetString("FrictionControllerInvalidForwardStatic", resourceCulture);
            }
        }
        
        public static string FrictionControllerInvalidReverseStatic {
            get {
                return ResourceManager.GetString("FrictionControllerInvalidReverseStatic", resourceCulture);
            }
        }
        
        public static string FrictionControllerMinimumStaticFrictionForceRange {
            get {
                return ResourceManager.GetString("FrictionControllerMinimumStaticFrictionForceRange", resourceCulture);
            }
        }
        
        public static string FrictionControllerReverseDirection {
            get {
                return ResourceManager.GetString("FrictionControllerReverseDirection", resourceCulture);
            }
        }
        
        public static string FrictionForceText {
            get {
                return ResourceManager.GetString("FrictionForceText", resourceCulture);
            }
        }
        
        public static string FrictionHint {
            get {
                return ResourceManager.GetString("FrictionHint", resourceCulture);
            }
        }
        
        public static string FrictionTorqueText {
            get {
                return ResourceManager.GetString("FrictionTorqueText", resourceCulture);
            }
        }
        
        public static string functionTree {
            get {
                return ResourceManager.GetString("functionTree", resourceCulture);
            }
        }
        
        public static string GeneralText {
            get {
                return ResourceManager.GetString("GeneralText", resourceCulture);
            }
        }
        
        public static string GeometryComplexityHighLabel {
            get {
                return ResourceManager.GetString("GeometryComplexityHighLabel", resourceCulture);
            }
        }
        
        public static string GeometryComplexityLowLabel {
            get {
                return ResourceManager.GetString("GeometryComplexityLowLabel", resourceCulture);
            }
        }
        
        public static string GeometryComplexityUndefinedLabel {
            get {
                return ResourceManager.GetString("GeometryComplexityUndefinedLabel", resourceCulture);
            }
        }
        
        public static string GeometryPropertyAlwaysExportText {
            get {
                return ResourceManager.GetString("GeometryPropertyAlwaysExportText", resourceCulture);
            }
        }
        
        public static string GeometryPropertySensorText {
            get {
                return ResourceManager.GetString("GeometryPropertySensorText", resourceCulture);
            }
        }
        
        public static string GeometryPropertyText {
            get {
                return ResourceManager.GetString("GeometryPropertyText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap GoToBottomImage {
            get {
                object obj = ResourceManager.GetObject("GoToBottomImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string GoToBottomText {
            get {
                return ResourceManager.GetString("GoToBottomText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap GoToTopImage {
            get {
                object obj = ResourceManager.GetObject("GoToTopImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string GoToTopText {
            get {
                return ResourceManager.GetString("GoToTopText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap GranularBodySystem16x16 {
            get {
                object obj = ResourceManager.GetObject("GranularBodySystem16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap GranularBodySystem16x16_2 {
            get {
                object obj = ResourceManager.GetObject("GranularBodySystem16x16_2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string GranularModeText {
            get {
                return ResourceManager.GetString("GranularModeText", resourceCulture);
            }
        }
        
        public static string GranularObjectsNoLicenseWarningText {
            get {
                return ResourceManager.GetString("GranularObjectsNoLicenseWarningText", resourceCulture);
            }
        }
        
        public static string GranularOptionsHint {
            get {
                return ResourceManager.GetString("GranularOptionsHint", resourceCulture);
            }
        }
        
        public static string GranularOptionsText {
            get {
                return ResourceManager.GetString("GranularOptionsText", resourceCulture);
            }
        }
        
        public static string GranularRibbonTabText {
            get {
                return ResourceManager.GetString("GranularRibbonTabText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap GranularSettings32x32 {
            get {
                object obj = ResourceManager.GetObject("GranularSettings32x32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string GraphicsTesselationText {
            get {
                return ResourceManager.GetString("GraphicsTesselationText", resourceCulture);
            }
        }
        
        public static string GravityDirection_NegX {
            get {
                return ResourceManager.GetString("GravityDirection_NegX", resourceCulture);
            }
        }
        
        public static string GravityDirection_NegY {
            get {
                return ResourceManager.GetString("GravityDirection_NegY", resourceCulture);
            }
        }
        
        public static string GravityDirection_NegZ {
            get {
                return ResourceManager.GetString("GravityDirection_NegZ", resourceCulture);
            }
        }
        
        public static string GravityDirection_PosX {
            get {
                return ResourceManager.GetString("GravityDirection_PosX", resourceCulture);
            }
        }
        
        public static string GravityDirection_PosY {
            get {
                return ResourceManager.GetString("GravityDirection_PosY", resourceCulture);
            }
        }
        
        public static string GravityDirection_PosZ {
            get {
                return ResourceManager.GetString("GravityDirection_PosZ", resourceCulture);
            }
        }
        
        public static string GravityDirectionHint {
            get {
                return ResourceManager.GetString("GravityDirectionHint", resourceCulture);
            }
        }
        
        public static string GravityDirectionLabel {
            get {
                return ResourceManager.GetString("GravityDirectionLabel", resourceCulture);
            }
        }
        
        public static string GravityStrengthHint {
            get {
                return ResourceManager.GetString("GravityStrengthHint", resourceCulture);
            }
        }
        
        public static string GravityStrengthLabel {
            get {
                return ResourceManager.GetString("GravityStrengthLabel", resourceCulture);
            }
        }
        
        public static string GravityText {
            get {
                return ResourceManager.GetString("GravityText", resourceCulture);
            }
        }
        
        public static string GrowthModelOptionsText {
            get {
                return ResourceManager.GetString("GrowthModelOptionsText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap HelpButtonImage {
            get {
                object obj = ResourceManager.GetObject("HelpButtonImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap HelpButtonImageSmall {
            get {
                object obj = ResourceManager.GetObject("HelpButtonImageSmall", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string HelpCapsuleHint {
            get {
                return ResourceManager.GetString("HelpCapsuleHint", resourceCulture);
            }
        }
        
        public static string HelpCapsuleText {
            get {
                return ResourceManager.GetString("HelpCapsuleText", resourceCulture);
            }
        }
        
        public static string HelpFileNotFoundMessage {
            get {
                return ResourceManager.GetString("HelpFileNotFoundMessage", resourceCulture);
            }
        }
        
        public static string HideUnusedDynamicsObjects {
            get {
                return ResourceManager.GetString("HideUnusedDynamicsObjects", resourceCulture);
            }
        }
        
        public static string HighestText {
            get {
                return ResourceManager.GetString("HighestText", resourceCulture);
            }
        }
        
        public static string HighText {
            get {
                return ResourceManager.GetString("HighText", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap Hinge16x16Image {
            get {
                object obj = ResourceManager.GetObject("Hinge16x16Image", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}

#pragma warning restore 1591
