/*
 * Creates one instance of each command capsule and property display of the granular add-in the
 * first time the type is used, and hands them out through static getters. The static constructor
 * first builds the capsules that other code reaches by name and stores them in fields. It then
 * builds the property displays, whose set depends on the licence state at that moment. Last, it
 * builds an ordered capsule array that mixes those field instances with capsules created inline.
 * Callers read the two arrays to get everything at once, or a named getter to reach one instance,
 * and both routes yield the same objects.
 */
using System.Collections.Generic;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Web;
using SelsaTo.Wrappers.V1;
using System.Windows.Forms;
using System.Drawing;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Holds the command capsules and property displays of the granular add-in, built once in the
    /// static constructor and exposed through static getters.
    /// </summary>
    class GranularModificationManager
    {
        /// <summary>
        /// Compile-time switch; being const false, code guarded by it is never reached.
        /// </summary>
        public const bool ENABLE_PARTICLE_GROWTH_MODEL = false;

        /// <summary>
        /// Readonly fixes only the reference, so the slots stay writable through the getter.
        /// Capsules created inline in the array, such as the translation and option capsules, have
        /// no field and can be reached only through this array. The window tab handler field is not
        /// one of its entries.
        /// </summary>
        private static readonly CommandCapsule[] capsules;
        /// <summary>
        /// Set once from constructPropertiesArray, which fixes its length at that point: 87 entries
        /// without the creative licence, or 89 with it.
        /// </summary>
        private static readonly PropertyDisplay[] propertyDisplays;
        /// <summary>
        /// This field and the capsule fields below it are assigned only in the static constructor
        /// and read only by their getters. Each instance also sits in the capsule array, so state
        /// kept on it is seen both by the command and by code that reaches it through a getter.
        /// </summary>
        private static SortingSensorCapsule m_sortingSensorCapsule;
        private static LaunchExternalSimulationCapsule m_LaunchExternalSimulationCapsule;
        private static UpdateEmitterToolCapsule m_updateEmitterToolValuesCapsule;
        private static CreateSensorCapsule m_createSensorCapsule;
        private static CreateEmitterCapsule m_createEmitterCapsule;
        private static AddToTemplateCapsule m_addToTemplateCapsule;
        private static RemoveFromTemplateCapsule m_removeFromTemplateCapsule;
        private static AddToDistributionSubMenuCapsule m_addToDistSubMenuCapsule;
        private static AddToDistributionCapsule m_addToDistCapsule;
        private static ExportDistributionCapsule m_exportDistributionCapsule;
        private static ImportDistributionCapsule m_importDistributionCapsule;
        private static SelsaTo.GranularColoring.ColorByNssPropertyPanelCapsule m_colorByNssPropertyPanelCapsule;
        /// <summary>
        /// Built in the static constructor but left out of the capsule array, so its getter is the
        /// only place this class hands it out.
        /// </summary>
        private static BodyDistributionEditorWindowTabHandler m_bodyDistributionEditorWindowTabHandler;
        private static OpenBodyDistributionEditorCapsule m_openBodyDistributionEditorCapsule;
        /// <summary>
        /// Also the first entry of the capsule array, at index 0.
        /// </summary>
        private static GranularRibbonCapsule m_GranularRibbonTab;

        /// <summary>
        /// Capsules that other code needs to reach are kept in fields and also placed in the
        /// capsule array, so the getter and the registered command are the same instance.
        /// </summary>
        static GranularModificationManager()
        {
            // These assignments set only the construction order, and all of them run before
            // constructPropertiesArray and its licence check. The hand-out order comes from the
            // array below. For example, the distribution submenu is built after the
            // add-to-distribution capsule but listed before it. If any constructor here throws,
            // the runtime raises a TypeInitializationException, and every later use of this class
            // fails the same way.
            m_GranularRibbonTab = new GranularRibbonCapsule();
            m_sortingSensorCapsule = new SortingSensorCapsule();
            m_LaunchExternalSimulationCapsule = new LaunchExternalSimulationCapsule();
            m_updateEmitterToolValuesCapsule = new UpdateEmitterToolCapsule();
            m_createSensorCapsule = new CreateSensorCapsule();
            m_createEmitterCapsule = new CreateEmitterCapsule();
            m_addToTemplateCapsule = new AddToTemplateCapsule();
            m_removeFromTemplateCapsule = new RemoveFromTemplateCapsule();
            m_addToDistCapsule = new AddToDistributionCapsule();
            m_addToDistSubMenuCapsule = new AddToDistributionSubMenuCapsule();
            m_openBodyDistributionEditorCapsule = new OpenBodyDistributionEditorCapsule();
            // Constructed together with the capsules, but it does not appear in the capsule array.
            m_bodyDistributionEditorWindowTabHandler = new BodyDistributionEditorWindowTabHandler();
            m_importDistributionCapsule = new ImportDistributionCapsule();
            m_exportDistributionCapsule = new ExportDistributionCapsule();
            // The type is named through SelsaTo.GranularColoring, the namespace it belongs to,
            // rather than through this file's namespace.
            m_colorByNssPropertyPanelCapsule = new SelsaTo.GranularColoring.ColorByNssPropertyPanelCapsule();

            // Property displays are built before the capsule array; the licence check inside runs
            // once, when the type is first used.
            propertyDisplays = constructPropertiesArray();

            // The order of this array is the order capsules are handed out, so option labels are
            // listed next to the controls they describe.
            capsules = new CommandCapsule[] {
                m_GranularRibbonTab,
                new UnlockMomentumGranularTabCapsule(),
                new GotoMomentumGranularCapsule(),
                new CloseGranularLicenseTabCapsule(),
                new ActivateGranularCapsule(),
                new LoadMaterialsCapsule(),
                new ExportMaterialsCapsule(),
                m_LaunchExternalSimulationCapsule,
                new LaunchSimulationControlCapsule(),
                new UseJournalCapsule(),
                new DisplayGraphicsCapsule(),
                new LaunchJournalEditorCapsule(),
                new Extensibility.GranularOptions.GranularOptionsCapsule(),
                
                    new TranslationCommandCapsule("SelsaTo.GranularOptions.TextBoxes.NumberOfIterationsLabel", () =>SelsaTo.Properties.Resources.NumberOfIterationsText,null,()=>SelsaTo.Properties.Resources.NumberOfIterationsHint,"Granular Settings"),
                    new TranslationCommandCapsule("SelsaTo.GranularOptions.TextBoxes.NumberOfImpactIterationsLabel", () =>SelsaTo.Properties.Resources.NumberOfImpactIterations,null,()=>SelsaTo.Properties.Resources.NumberOfImpactIterationsHint,"Granular Settings"),
                    new Extensibility.GranularOptions.NumberOfImpactIterationsCapsule(),
                    new Extensibility.GranularOptions.EnableManualImpactThresholdCapsule(),
                    new Extensibility.GranularOptions.EstimateCharacteristicDiameter(),
                    new GranularOptions.CharacteristicDiameterLabelCapsule(),
                    new GranularOptions.CharacteristicDiameterInputCapsule(),
                    new Extensibility.GranularOptions.NumberOfIterationsCapsule(),
                    new Extensibility.GranularOptions.UseParallelPGSCapsule(),
                    new Extensibility.GranularOptions.UseGranularWarmStartingCapsule(),
                    new Extensibility.GranularOptions.UseFloatSolverCapsule(),
                    new Extensibility.GranularOptions.UseRollingResistanceCapsule(),
                    new Extensibility.GranularOptions.UseTwistingResistanceCapsule(),
                    new Extensibility.GranularOptions.UseTemplateConvexDetection(),
                    new Extensibility.GranularOptions.EnableTaskProfilingCapsule(),
                    new Extensibility.GranularOptions.EnableParticleTriangleRendering(),
                    new Extensibility.GranularOptions.ConvexDetectionThresholdLabelCapsule(),
                    new Extensibility.GranularOptions.ConvexDetectionThresholdInputCapsule(),
                    new Extensibility.GranularContactAnalysis.GranularContactAnalysisGroupCapsule(),
                    new Extensibility.GranularContactAnalysis.GranularContactAnalysisCapsule(),
                    new Extensibility.GranularContactAnalysis.StoreContactImpactDataCapsule(),
                    new Extensibility.GranularContactAnalysis.ContactEnergyThresholdCapsule(),
                    new TranslationCommandCapsule("SelsaTo.GranularContactAnalysis.TextBoxes.ContactEnergyThresholdLabel", () => "Record Energy Threshold"),
                    new GranularColoring.SettingsCapsule(),
                m_colorByNssPropertyPanelCapsule,
                m_updateEmitterToolValuesCapsule,
                new SensorToolCapsule(),
                m_createSensorCapsule,
                m_createEmitterCapsule,
                new EmitterToolCapsule(),
                new SurfaceModifierToolCapsule(),
                m_addToDistSubMenuCapsule,
                m_addToDistCapsule,
                m_addToTemplateCapsule,
                m_removeFromTemplateCapsule,
                new TemplateToolCapsule(),

                // translations
                    new TranslationCommandCapsule("SelsaTo.Granular.EmitterTool.Options",() => "Emitter", SelsaTo.Properties.Resources.Emitter16x16Image),
                    new TranslationCommandCapsule("SelsaTo.Granular.EmitterTool.MassFlowLabel",() =>"Mass Flow"),
                    new TranslationCommandCapsule("SelsaTo.Granular.EmitterTool.ParticleDensityLabel",() =>"Particle Density"),
                    new TranslationCommandCapsule("SelsaTo.Granular.EmitterTool.ParticleDiameterLabel",() =>"Particle Diameter"),
                new Extensibility.SimulationOptions.RenderGranularObjectsCapsule(),
                m_sortingSensorCapsule,
                new OpenParticleEditorCapsule(),
                m_openBodyDistributionEditorCapsule,
                m_exportDistributionCapsule,

                m_importDistributionCapsule};
        }

        /// <summary>
        /// Builds the property panel entries; the order of the list is the order they are returned
        /// in.
        /// </summary>
        private static PropertyDisplay[] constructPropertiesArray()
        {
            // Holds 87 displays in a fixed order, grouped as particle system, emitter, advanced
            // emitter, sensor, surface modifier and body model entries. Without the creative
            // licence, the last entry is BodyModelVolumeProperty at index 86.
            List<PropertyDisplay> propertyDisplays = new List<PropertyDisplay>
            {
                new ParticleSystemProperties.ParticleSystemPropertyNumParticles(),
                new ParticleSystemProperties.ParticleSystemPropertyTotalMass(),
                new ParticleSystemProperties.ParticleSystemPropertyTotalMassTon(),
                new ParticleSystemProperties.ParticleSystemPropertyTotalVolume(),

                new EmitterProperties.EmitterPropertyFlowRatePs(),
                new EmitterProperties.EmitterPropertyFlowTonSecond(),
                new EmitterProperties.EmitterPropertyEmittedMass(),
                new EmitterProperties.EmitterPropertyNumEmitted(),
                new EmitterProperties.EmitterStopConditionParticlesReadOnlyProperty(),
                new EmitterProperties.EmitterFlowTonHourDisplayProperty(),
                new EmitterProperties.ParticlePropertyLifetime(),
                new EmitterProperties.EmitterParticleTranslationVelocityX(),
                new EmitterProperties.EmitterParticleTranslationVelocityY(),
                new EmitterProperties.EmitterParticleTranslationVelocityZ(),

                new EmitterProperties.EmitterStopConditionMassProperty(),
                new EmitterProperties.EmitterModeProperty(),
                new EmitterProperties.BodyDistributionProperty(),
                new EmitterProperties.ParticleDistributionProperty(),
                new EmitterProperties.ParticleDistributionSeedProperty(),
                new EmitterProperties.UseRandomSeedForParticleDistributionProperty(),
                new EmitterAdvancedColorProperty("Emitter Options", "Color"),
                new EmitterProperties.EmitterPropertyMaterial(),
                new EmitterProperties.EmitterPropertyMaterialDensity(),
                new EmitterProperties.EmitterPropertyMaterialDensityReadOnly(),
                new EmitterProperties.EmitterPropertyParticleDiameter(),
                new EmitterProperties.EmitterPropertyParticleMass(),
                new EmitterProperties.EmitterPropertyEnableParticleMoisture(),
                new EmitterProperties.EmitterPropertyDefaultMoisture(),

                new AdvancedEmitterGroupProperty(),
                new EmitterProperties.UseFixedPositionProperty(),
                new EmitterProperties.EmitterFixedPositionX(),
                new EmitterProperties.EmitterFixedPositionY(),
                new EmitterProperties.EmitterFixedPositionZ(),

                new EmitterProperties.UseFixedRotationProperty(),
                new EmitterProperties.EmitterFixedRotationAxisX(),
                new EmitterProperties.EmitterFixedRotationAxisY(),
                new EmitterProperties.EmitterFixedRotationAxisZ(),

                new SensorProperties.IsSinkDisplayProperty(),
                new SensorProperties.SensorExecutionOrderProperty(),
                new SensorProperties.SensorIsBlockerPriority(),
                new SensorProperties.IsColorMarkerProperty(),
                new SensorProperties.IsParticleMaterialSwitcherProperty(),
                new SensorProperties.SensorSwitchMaterialProperty(),

                new SensorAdvancedColorProperty(),
                new SensorProperties.SensorBlendColorProperty(),
                new SensorProperties.SensorRecordInformationProperty(),
                new SensorProperties.SensorRecordInformationOnceProperty(),
                new SensorProperties.SensorSetVelocityProperty(),
                new SensorProperties.SensorUseLocalFrameForVelocityProperty(),

                new SensorProperties.SensorParticleTranslationVelocityX(),
                new SensorProperties.SensorParticleTranslationVelocityY(),
                new SensorProperties.SensorParticleTranslationVelocityZ(),
                new SensorProperties.SensorParticleAngularVelocityX(),
                new SensorProperties.SensorParticleAngularVelocityY(),
                new SensorProperties.SensorParticleAngularVelocityZ(),
                new SensorProperties.SensorMakeParticlesKinematicProperty(),
                new SensorProperties.SensorParticlesFreezeModeProperty(),

                new SensorProperties.SensorInformationSamplingFrequnecyProperty(),

                new SensorProperties.SensorEnableTeleportProperty(),
                new SensorProperties.SensorTeleportTimeDilationProperty(),
                new SensorProperties.SensorTargetTeleportProperty(),
                new SensorProperties.SensorEnableLoadParticleJournalProperty(),
                new SensorProperties.SensorLoadParticleJournalAfterTimeProperty(),
                new SensorProperties.SensorLoadParticleJournalAdvancedProperty(),

                new SensorProperties.SensorEnableParticleSnapShotJournalProperty(),
                new SensorProperties.SensorParticleSnapShotJournalAdvancedProperty(),
                new SensorProperties.SensorParticleSnapShotTimeProperty(),
                new SensorProperties.SensorParticleSnapShotTimeRepeatProperty(),

                new SensorProperties.SensorLoadParticleMateiralProperty(),

                new SensorProperties.SensorEnableStoreParticleJournalProperty(),
                new SensorProperties.SensorEnableStoreParticleJournalAfterContactProperty(),
                new SensorProperties.SensorStoreParticleJournalAdvancedProperty(),
                new SensorProperties.SensorEnableFMIDataFilterProperty(),

                // Surface
                new SurfaceModifierProperties.SurfaceModifierDensityProperty(),
                new SurfaceModifierProperties.SurfaceModifierMinWidtProperty(),
                new SurfaceModifierProperties.SurfaceModifierMaxWidthProperty(),
                new SurfaceModifierProperties.SurfaceModifierMinHeightProperty(),
                new SurfaceModifierProperties.SurfaceModifierMaxHeightProperty(),
                new SurfaceModifierProperties.SurfaceModifierMaxTotalHeightProperty(),
                new SurfaceModifierProperties.SurfaceModifierResolutionProperty(),
                new SurfaceModifierProperties.SurfaceModifierLockTextureProperty(),
                new SurfaceModifierProperties.SurfaceModifierSeedProperty(),
                new BodyModelProperties.BodyModelNameProperty(),
                new BodyModelProperties.BodyModelTemplateNameProperty(),
                new BodyModelProperties.BodyModelMaterialNameProperty(),
                new BodyModelProperties.BodyModelMassProperty(),
                new BodyModelProperties.BodyModelVolumeProperty(),                
            };

            // The impact energy reset properties are added only when the creative licence is
            // enabled at type initialisation; a licence change afterwards does not add or remove
            // them.
            if (LicenseControl.IsCreativeEnabled)
            {
                // Appended after the fixed list, so with the licence this pair lands at indices 87
                // and 88, the enable switch ahead of its value.
                propertyDisplays.Add(new SensorProperties.SensorEnableResetParticleImpactEnergy());
                // Added only together with the enable switch above, because both depend on the
                // same single licence check.
                propertyDisplays.Add(new SensorProperties.SensorResetParticleImpactEnergyValue());
            }

            // Returned as an array so the set is fixed after construction.
            return propertyDisplays.ToArray();
            
        }

        /// <summary>
        /// Same object as capsules[0]. Reading this or any other static member first runs the
        /// static constructor, so every capsule and property display exists before the first value
        /// is returned.
        /// </summary>
        public static GranularRibbonCapsule GranularRibbonTab
        {
            get
            {
                // Returns the field set once; no new instance is made per call.
                return m_GranularRibbonTab;
            }
        }

        /// <summary>
        /// Returns the shared array itself, so a caller writing into it changes what every other
        /// caller sees.
        /// </summary>
        public static CommandCapsule[] CommandCapsules
        {
            get 
            {
                // Returns the field directly, not a copy, so every caller shares the one array
                // built in the static constructor.
                return GranularModificationManager.capsules;
            }
        }

        /// <summary>
        /// Like CommandCapsules, it returns one shared array. Its content reflects the licence
        /// state when the type was first used, not the current one.
        /// </summary>
        public static PropertyDisplay[] PropertyDisplays
        {
            get { return GranularModificationManager.propertyDisplays; }
        }

        /// <summary>
        /// Same instance as the sorting sensor entry in the capsule array, which comes after the
        /// render option capsule there.
        /// </summary>
        public static SortingSensorCapsule SortingSensorCapsule
        {
            get { return m_sortingSensorCapsule; }
        }

        /// <summary>
        /// This getter and the ones like it return the single instance stored by the static
        /// constructor, the same object placed in the capsule array.
        /// </summary>
        public static CreateSensorCapsule CreateSensorCapsule { get { return m_createSensorCapsule; } }
        public static CreateEmitterCapsule CreateEmitterCapsule { get { return m_createEmitterCapsule; } }

        /// <summary>
        /// Both distribution capsules are in the array, with the submenu listed ahead of the add
        /// capsule.
        /// </summary>
        public static AddToDistributionCapsule AddToDistributionCapsule { get { return m_addToDistCapsule; } }
        public static AddToDistributionSubMenuCapsule AddToDistributionSubMenuCapsule { get { return m_addToDistSubMenuCapsule; } }

        /// <summary>
        /// The add and remove template capsules sit next to each other in the array, add first,
        /// followed by the template tool capsule.
        /// </summary>
        public static AddToTemplateCapsule AddToTemplateCapsule { get { return m_addToTemplateCapsule; } }
        public static RemoveFromTemplateCapsule RemoveFromTemplateCapsule { get { return m_removeFromTemplateCapsule; } }

        /// <summary>
        /// Returns the instance the array lists right after the coloring panel capsule.
        /// </summary>
        public static UpdateEmitterToolCapsule UpdateEmitterToolValuesCapsule { get { return m_updateEmitterToolValuesCapsule; } }

        /// <summary>
        /// Sits at index 7 of the capsule array, directly after the export-materials capsule.
        /// </summary>
        public static LaunchExternalSimulationCapsule LaunchExternalSimulationCapsule { get { return m_LaunchExternalSimulationCapsule; } }

        /// <summary>
        /// Since the handler is not in the capsule array, code that needs it must come through this
        /// getter.
        /// </summary>
        public static BodyDistributionEditorWindowTabHandler BodyDistributionEditorWindowTabHandler
        {
            get
            {
                return m_bodyDistributionEditorWindowTabHandler;
            }
        }

        /// <summary>
        /// Listed in the capsule array just after the particle editor capsule and ahead of the
        /// export capsule.
        /// </summary>
        public static OpenBodyDistributionEditorCapsule OpenBodyDistributionEditorCapsule
        {
            get
            {
                return m_openBodyDistributionEditorCapsule;
            }
        }

        /// <summary>
        /// The property names are spelled as they stand and must be kept that way by callers.
        /// </summary>
        public static ExportDistributionCapsule ExportDisitributionCapsule
        {
            // Returns the export capsule, which the array places just before the import capsule.
            get
            {
                return m_exportDistributionCapsule;
            }
        }

        /// <summary>
        /// The import capsule is the final element of the capsule array.
        /// </summary>
        public static ImportDistributionCapsule ImportDisitributionCapsule
        {
            get
            {
                return m_importDistributionCapsule;
            }
        }

        /// <summary>
        /// Listed in the capsule array directly after the coloring SettingsCapsule and before the
        /// emitter tool update capsule.
        /// </summary>
        public static SelsaTo.GranularColoring.ColorByNssPropertyPanelCapsule ColorByNssPropertyPanelCapsule
        {
            get
            {
                return m_colorByNssPropertyPanelCapsule;
            }
        }
    }
}
