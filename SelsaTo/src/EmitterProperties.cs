/*
 * Exposes the settings and derived figures of an emitter as separate property entries. Each nested
 * class binds one value of an EmitterWrapper to a generic base: read-only, double, double-array,
 * int, boolean or free string. Every get and set reads or writes the wrapper directly, so the
 * classes share no state of their own. Condition hooks decide which entries apply. These hooks
 * depend on the emitter mode, on single-particle mode, on whether a material is set and on the
 * fixed-position, fixed-rotation, random-seed and moisture toggles.
 */
using SpaceClaim.Api.V251;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SelsaTo
{
    using Wrappers.V1;
    using Utils.Physics;
    using static SelsaTo.PropertyUtils;

    /// <summary>
    /// Acts only as a container. Each nested class is a self-contained property with a
    /// parameterless constructor, except the abstract axis bases, whose concrete X, Y and Z
    /// subclasses supply the index.
    /// </summary>
    public class EmitterProperties
    {


        /// <summary>
        /// Shows the emission rate as a body count per second instead of as mass.
        /// </summary>
        public class EmitterPropertyFlowRatePs : DynamicsReadOnlyProperty<EmitterWrapper>
        {
            /// <summary>
            /// Both base arguments are lambdas, so the resource text is read when the base asks for
            /// it, not only once at construction.
            /// </summary>
            public EmitterPropertyFlowRatePs() : base(() => Properties.Resources.EmitterOptionsText, () => Properties.Resources.MassFlowText) { }
            protected override string GetDynamicsValue(EmitterWrapper emitter)
            {
                // In single-particle mode every body has the same radius and material, so the
                // count is exact. It is derived from the material density, the particle radius and
                // the mass rate. Otherwise the bodies come from a distribution, and only an
                // average count can be derived, which is why that branch is prefixed with
                // "approx.".
                if (emitter.IsSingleParticleMode)
                    return UnitHelper.Format(GranularPropertyUtils.ConvertMassKgSToParticles(MaterialManager.TryGetGranularDensity(new Material(emitter.ParticleMaterial)), emitter.ParticleRadius, emitter.EmitterRate), " bodies/s");
                return "approx. " + UnitHelper.Format(GranularPropertyUtils.GetAverageNumberOfBodiesFromMass(emitter, emitter.EmitterRate), " bodies/s");
            }
        }

        /// <summary>
        /// Editable counterpart of the read-only rate displays. It stores the raw value in
        /// EmitterRate and leaves scaling to the ton-per-hour presentation object.
        /// </summary>
        public class EmitterFlowTonHourDisplayProperty : DoubleSimpleProperty<EmitterWrapper>
        {
            public EmitterFlowTonHourDisplayProperty() : base(() => Properties.Resources.EmitterOptions, () => Properties.Resources.MassFlowText) { }

            protected sealed override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new MassFlowTonHourMeasurementUnit();

            protected sealed override Interval GetInterval()
                => Interval.RateInterval;

            /// <summary>
            /// Always true, so this entry does not depend on mode or any toggle.
            /// </summary>
            protected sealed override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => true;

            /// <summary>
            /// Writes the value without further checks beyond what the base does with GetInterval,
            /// and always reports success.
            /// </summary>
            protected sealed override bool SetDoubleValue(EmitterWrapper wrapper, double value)
            {
                wrapper.EmitterRate = value;
                return true;
            }

            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => wrapper.EmitterRate;
        }

        /// <summary>
        /// EmitterRate is divided by 1000 for a ton-per-second reading. For example, a rate of 2500
        /// is formatted as 2.5 with the suffix "ton/s".
        /// </summary>
        public class EmitterPropertyFlowTonSecond : DynamicsReadOnlyProperty<EmitterWrapper>
        {
            public EmitterPropertyFlowTonSecond() : base(() => Properties.Resources.EmitterOptionsText, () => Properties.Resources.MassFlowText) { }
            protected override string GetDynamicsValue(EmitterWrapper emitter)
                => UnitHelper.Format(emitter.EmitterRate / 1000.0, "ton/s");
        }

        /// <summary>
        /// Uses the same divide-by-1000 scaling as the rate display. An EmittedMass of 750 is shown
        /// as 0.75 with the suffix "ton".
        /// </summary>
        public class EmitterPropertyEmittedMass : DynamicsReadOnlyProperty<EmitterWrapper>
        {
            public EmitterPropertyEmittedMass() : base(() => Properties.Resources.EmitterOptionsText, () => Properties.Resources.EmittedMassText) { }
            protected override string GetDynamicsValue(EmitterWrapper emitter)
                => UnitHelper.Format(emitter.EmittedMass / 1000.0, "ton");
        }

        /// <summary>
        /// Shows the wrapper's running body count with no conversion.
        /// </summary>
        public class EmitterPropertyNumEmitted : DynamicsReadOnlyProperty<EmitterWrapper>
        {
            public EmitterPropertyNumEmitted() : base(() => Properties.Resources.EmitterOptionsText, () => Properties.Resources.EmittedBodiesText) { }
            protected override string GetDynamicsValue(EmitterWrapper emitter)
                => UnitHelper.Format(emitter.NumEmittedBodies, " bodies");
        }

        /// <summary>
        /// Shared base for the three-component vector entries, namely velocity, fixed position and
        /// fixed rotation.
        /// </summary>
        public abstract class EmitterDoubleArraySimpleProperty : DoubleArraySimpleProperty<EmitterWrapper>
        {
            /// <summary>
            /// Category and name arrive as plain strings and are wrapped in constant lambdas.
            /// Resource text passed here by subclasses is therefore read once, when the instance is
            /// built, not on each display.
            /// </summary>
            public EmitterDoubleArraySimpleProperty(string category, CartesianIndex index, string name) : base(() => category, index, () => name) { }

            /// <summary>
            /// Default condition of true. The position and rotation subclasses override it with
            /// their toggle, while velocity keeps it.
            /// </summary>
            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => true;
        }

        /// <summary>
        /// One instance per axis edits a single component of EmitterFlowVelocity.
        /// </summary>
        public abstract class EmitterParticleTranslationVelocity : EmitterDoubleArraySimpleProperty
        {
            /// <summary>
            /// The display name is the axis text followed by the enum member name, such as "X".
            /// </summary>
            public EmitterParticleTranslationVelocity(CartesianIndex index) : base(Properties.Resources.FlowVelocityText, index, Properties.Resources.AxisText + index.ToString()) { }

            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new LinearSpeedMeasurementUnit(units);

            /// <summary>
            /// The cast of m_index to int selects the array element, so the enum's underlying
            /// values must match the array positions.
            /// </summary>
            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => wrapper.EmitterFlowVelocity.ElementAt((int)m_index);

            /// <summary>
            /// Copies the current vector, changes one component and assigns the whole array back
            /// through the property setter. The other two components keep their values, and the
            /// wrapper receives a new array instead of an in-place edit of the one it returned.
            /// </summary>
            protected override bool SetDoubleValue(EmitterWrapper wrapper, double value)
            {
                var array = wrapper.EmitterFlowVelocity.Clone() as double[];
                array[(int)m_index] = value;

                wrapper.EmitterFlowVelocity = array;

                return true;
            }
            /// <summary>
            /// Sealed, so every axis shares one velocity range.
            /// </summary>
            protected sealed override Interval GetInterval() => Interval.VelocityInterval;
        }

        /// <summary>
        /// The three concrete classes differ only in the axis they pass, which gives one entry per
        /// component.
        /// </summary>
        public class EmitterParticleTranslationVelocityX : EmitterParticleTranslationVelocity { public EmitterParticleTranslationVelocityX() : base(CartesianIndex.X) { } }
        public class EmitterParticleTranslationVelocityY : EmitterParticleTranslationVelocity { public EmitterParticleTranslationVelocityY() : base(CartesianIndex.Y) { } }
        public class EmitterParticleTranslationVelocityZ : EmitterParticleTranslationVelocity { public EmitterParticleTranslationVelocityZ() : base(CartesianIndex.Z) { } }

        /// <summary>
        /// Particle lifetime applies only in PARTICLE mode. In other modes the getter returns null.
        /// </summary>
        public class ParticlePropertyLifetime : DynamicsSimpleProperty<EmitterWrapper>
        {
            public ParticlePropertyLifetime() : base(() => Properties.Resources.EmitterOptions, () => Properties.Resources.ParticleLifeTimeText) { }

            /// <summary>
            /// The time presentation is built from the units of the document that owns the
            /// wrapper's subject, so the text follows that document's unit settings.
            /// </summary>
            protected override string GetDynamicsValue(EmitterWrapper wrapper, DynamicsObjects cos)
                => wrapper.Mode == EmitterWrapper.EmitterMode.PARTICLE ? new TimeMeasurementUnit(((DocObject)wrapper.Subject).Document.Units).Format(wrapper.ParticleLifeTime) : null;

            /// <summary>
            /// The input is parsed in the same document time units the getter uses.
            /// </summary>
            protected override bool SetDynamicsValue(EmitterWrapper wrapper, string value, DynamicsObjects cos)
            {
                double resultValue = 0;
                // The parse is limited to the interval from 0 to positive infinity. Text that
                // fails to parse or falls outside it returns false, and the stored lifetime stays
                // unchanged.
                if (!UnitHelper.TryParse(value, new TimeMeasurementUnit(((DocObject)wrapper.Subject).Document.Units), out resultValue, new Interval(0.0, double.PositiveInfinity, true, true)))
                    return false;

                wrapper.ParticleLifeTime = resultValue;

                return true;
            }
        }

        /// <summary>
        /// Stop condition given as a maximum emitted mass, presented in tons and bounded by the
        /// mass stop interval.
        /// </summary>
        public class EmitterStopConditionMassProperty : DoubleSimpleProperty<EmitterWrapper>
        {
            public EmitterStopConditionMassProperty() : base(() => Properties.Resources.StopConditionText, () => Properties.Resources.MaximumMassText) { }
            protected override sealed Interval GetInterval() => Interval.MassStopInterval;
            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => true;
            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new MassTonMeasuremntUnit();
            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => wrapper.MaximumMass;
            protected override bool SetDoubleValue(EmitterWrapper wrapper, double value)
            {
                // Stores the value as given. The read-only particle entry below treats an infinite
                // value as "no limit".
                wrapper.MaximumMass = value;

                return true;
            }
        }

        /// <summary>
        /// Translates the mass stop condition into a body count, using the same two paths as the
        /// rate display.
        /// </summary>
        public class EmitterStopConditionParticlesReadOnlyProperty : DynamicsReadOnlyProperty<EmitterWrapper>
        {
            public EmitterStopConditionParticlesReadOnlyProperty() : base(() => Properties.Resources.StopConditionText, () => Properties.Resources.MaximumParticlesText) { }
            protected override string GetDynamicsValue(EmitterWrapper emitter)
            {
                // An infinite MaximumMass means no mass limit, and that case is shown as the text
                // "infinity".
                if (!double.IsInfinity(emitter.MaximumMass))
                {
                    // The exact count is rounded and cast to uint, so it is printed as a whole
                    // number without the unit suffix. For example, a computed 1234.6 becomes
                    // "1235".
                    if (emitter.IsSingleParticleMode)
                        return ((uint)Math.Round(GranularPropertyUtils.ConvertMassKgSToParticles(MaterialManager.TryGetGranularDensity(new Material(emitter.ParticleMaterial)), emitter.ParticleRadius, emitter.MaximumMass))).ToString();
                    return "approx. " + UnitHelper.Format(GranularPropertyUtils.GetAverageNumberOfBodiesFromMass(emitter, emitter.MaximumMass), " bodies");
                }
                else
                    return "infinity";
            }
        }

        /// <summary>
        /// Switches the emitter between PARTICLE and RIGID_BODIES. The choice decides which
        /// distribution entry returns a value.
        /// </summary>
        public class EmitterModeProperty : DynamicsSimpleProperty<EmitterWrapper>
        {
            public EmitterModeProperty() : base(() => Properties.Resources.EmitterModeText, () => Properties.Resources.ModeText) { }

            protected override string GetDynamicsValue(EmitterWrapper wrapper, DynamicsObjects cos)
            {
                if (wrapper.Mode == EmitterWrapper.EmitterMode.PARTICLE)
                    return Properties.Resources.EmitterModeParticlesText;
                else if (wrapper.Mode == EmitterWrapper.EmitterMode.RIGID_BODIES)
                    return Properties.Resources.EmitterModeNSPText;

                // Any mode other than the two known ones has no text.
                return null;
            }

            /// <summary>
            /// Compares against the same two resource strings that AllowableValues offers. Any
            /// other text falls back to PARTICLE, so this setter never reports failure.
            /// </summary>
            protected override bool SetDynamicsValue(EmitterWrapper wrapper, string value, DynamicsObjects cos)
            {
                if (value == Properties.Resources.EmitterModeParticlesText)
                    wrapper.Mode = EmitterWrapper.EmitterMode.PARTICLE;
                else if (value == Properties.Resources.EmitterModeNSPText)
                    wrapper.Mode = EmitterWrapper.EmitterMode.RIGID_BODIES;
                else
                    wrapper.Mode = EmitterWrapper.EmitterMode.PARTICLE;
                return true;
            }

            public override ICollection<string> AllowableValues
                => new List<string> { Properties.Resources.EmitterModeParticlesText, Properties.Resources.EmitterModeNSPText };

        }

        /// <summary>
        /// Selects a particle distribution by name. It applies only in PARTICLE mode, and the
        /// getter returns null in other modes.
        /// </summary>
        public class ParticleDistributionProperty : DynamicsSimpleProperty<EmitterWrapper>
        {
            public ParticleDistributionProperty() : base(() => Properties.Resources.DistributionOptionsText, () => Properties.Resources.ParticleDistributionText) { }

            protected sealed override string GetDynamicsValue(EmitterWrapper wrapper, DynamicsObjects cos)
            {
                if (wrapper.Mode == EmitterWrapper.EmitterMode.PARTICLE)
                {
                    var distribution = wrapper.ParticleDistribution;

                    // An emitter with no distribution shows the literal "None", the same sentinel
                    // the setter and AllowableValues use.
                    return distribution != null ? distribution.Name : "None";
                }

                return null;
            }

            protected sealed override bool SetDynamicsValue(EmitterWrapper emitter, string value, DynamicsObjects cos)
            {
                // "None" is tested before any lookup, so it always clears the selection, even if a
                // distribution carries that name.
                if (value == "None")
                {
                    emitter.ParticleDistribution = null;
                    return true;
                }

                // Matches by name against the DynamicsObjects passed in. Exactly one match is
                // required: zero matches or several with the same name return false and leave the
                // current distribution in place.
                var pDist = cos.ParticleDistributions.Where(x => x.Name == value).ToList();
                if (pDist.Count == 1)
                {
                    emitter.ParticleDistribution = pDist.First();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Built afresh on each read from the active simulation's document. With no active
            /// simulation the list holds only "None".
            /// </summary>
            public override ICollection<string> AllowableValues
            {
                get
                {
                    List<string> result = new List<string>();

                    if (SimulationController.ActiveSimulationOrNull != null)
                        result = StructureUtils.GetParticleDistributionsFromDocument(SimulationController.ActiveSimulationOrNull.Document).Select(x => x.Name).ToList();

                    // Appended last in both cases, so the clearing choice is always offered.
                    result.Add("None");
                    return result;
                }
            }
        }

        /// <summary>
        /// Rigid-body counterpart of the particle distribution entry. It applies only in
        /// RIGID_BODIES mode.
        /// </summary>
        public class BodyDistributionProperty : DynamicsSimpleProperty<EmitterWrapper>
        {
            public BodyDistributionProperty() : base(() => Properties.Resources.DistributionOptionsText, () => Properties.Resources.BodyDistributionText) { }

            protected sealed override string GetDynamicsValue(EmitterWrapper wrapper, DynamicsObjects cos)
            {
                if (wrapper.Mode == EmitterWrapper.EmitterMode.RIGID_BODIES)
                {
                    var distribution = wrapper.BodyDistribution;

                    return distribution != null ? distribution.Name : "None";
                }

                return null;
            }

            protected sealed override bool SetDynamicsValue(EmitterWrapper emitter, string value, DynamicsObjects cos)
            {
                if (value == "None")
                {
                    emitter.BodyDistribution = null;
                    return true;
                }

                // The name must match exactly one entry in the passed DynamicsObjects. A missing
                // or duplicated name returns false without changing the selection.
                var pDist = cos.BodyDistributions.Where(x => x.Name == value).ToList();
                if (pDist.Count == 1)
                {
                    emitter.BodyDistribution = pDist.First();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Choices come from dynamics objects loaded from the active simulation's document,
            /// while the setter matches against the DynamicsObjects it receives. The two lists are
            /// separate sources.
            /// </summary>
            public override ICollection<string> AllowableValues
            {
                get
                {
                    List<string> result = new List<string>();

                    if (SimulationController.ActiveSimulationOrNull != null)
                        result = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document).BodyDistributions.Select(x => x.Name).ToList();

                    // Added after the loaded names, or on its own when no simulation is active.
                    result.Add("None");
                    return result;
                }
            }
        }

        /// <summary>
        /// Seeding applies only to distribution-based emission. The condition excludes
        /// single-particle mode and invalid wrappers.
        /// </summary>
        public class UseRandomSeedForParticleDistributionProperty : BooleanSimpleProperty<EmitterWrapper>
        {
            public UseRandomSeedForParticleDistributionProperty() : base(() => Properties.Resources.DistributionOptionsText, () => Properties.Resources.UseRandomSeedText) { }

            protected sealed override bool GetBooleanConditionValue(EmitterWrapper wrapper)
                => wrapper.IsValid() && !wrapper.IsSingleParticleMode;

            protected sealed override void SetBooleanValue(EmitterWrapper wrapper, bool value, DynamicsObjects cos)
                => wrapper.UseRandomDistributionSeed = value;

            protected sealed override bool GetBooleanValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.UseRandomDistributionSeed;
        }

        /// <summary>
        /// Fixed seed value, relevant only when the random-seed toggle is off. The condition adds
        /// that test to the same checks as the toggle.
        /// </summary>
        public class ParticleDistributionSeedProperty : IntSimpleProperty<EmitterWrapper>
        {
            public ParticleDistributionSeedProperty() : base(() => Properties.Resources.DistributionOptionsText, () => Properties.Resources.SeedText) { }

            protected sealed override bool GetIntConditionValue(EmitterWrapper wrapper)
                => wrapper.IsValid() && !wrapper.IsSingleParticleMode && !wrapper.UseRandomDistributionSeed;

            protected sealed override bool SetIntValue(EmitterWrapper wrapper, int value)
            {
                // The seed is stored as uint, so the int from the editor is reinterpreted. In an
                // unchecked context, -1 becomes 4294967295.
                wrapper.DisitrubtionSeed = (uint)value;

                return true;
            }

            /// <summary>
            /// The reverse cast brings such a value back. In an unchecked context, 4294967295 reads
            /// as -1, so values above int.MaxValue round-trip through negative numbers.
            /// </summary>
            protected sealed override int GetIntValue(EmitterWrapper wrapper)
                => (int)wrapper.DisitrubtionSeed;
        }

        /// <summary>
        /// Computed mass of one particle, shown only in single-particle mode.
        /// </summary>
        public class EmitterPropertyParticleMass : DoubleReadOnlyProperty<EmitterWrapper>
        {
            public EmitterPropertyParticleMass() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.ParticleMassText) { }

            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper)
                => wrapper.IsSingleParticleMode;

            /// <summary>
            /// Unlike most entries here, it uses the document's own mass unit, not a fixed ton or
            /// millimetre presentation.
            /// </summary>
            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => wrapper.Subject.Document.Units.Mass;

            /// <summary>
            /// Mass equals the volume from the particle radius times the granular density of the
            /// emitter's material. The same density lookup feeds the rate and stop-condition
            /// conversions.
            /// </summary>
            protected override double GetDoubleValue(EmitterWrapper emitter)
                => GranularPropertyUtils.CalculateParticleVolume(emitter.ParticleRadius) * MaterialManager.TryGetGranularDensity(new Material(emitter.ParticleMaterial));
        }

        /// <summary>
        /// Material of single-particle emission, selected by document material name.
        /// </summary>
        public class EmitterPropertyMaterial : DynamicsSimpleProperty<EmitterWrapper>
        {
            public EmitterPropertyMaterial() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.MaterialNameText) { }
            protected sealed override string GetDynamicsValue(EmitterWrapper emitter, DynamicsObjects cos)
            {
                if (emitter.IsSingleParticleMode)
                {
                    // Falls back to the default material name when no material is set or it has no
                    // name. The display is never empty in single-particle mode.
                    string result = Properties.Resources.DefaultMaterialName;

                    if (emitter.ParticleMaterial != null && emitter.ParticleMaterial.Name != null)
                        result = emitter.ParticleMaterial.Name;

                    return result;
                }
                return null;
            }
            protected sealed override bool SetDynamicsValue(EmitterWrapper emitter, string value, DynamicsObjects cos)
            {
                DocumentMaterial material = null;
                string name = value;
                // Looks the name up in the materials of the document that owns the emitter.
                if (emitter.Subject.Document.Materials.TryGetValue(name, out material))
                {
                    emitter.ParticleMaterial = material;
                    return true;
                }
                else
                {
                    // An unknown name clears the material and returns false. After a failed set,
                    // the emitter falls back to the default density shown by the read-only density
                    // entry.
                    emitter.ParticleMaterial = null;
                    return false;
                }
            }
            /// <summary>
            /// Choices are the material keys of the active window's document, which is not
            /// necessarily the emitter's document used by the setter.
            /// </summary>
            public override ICollection<string> AllowableValues
                => Window.ActiveWindow.Document.Materials.Keys.ToList();
        }

        /// <summary>
        /// Editable density, offered only when single-particle mode has a material set. It is
        /// paired with the read-only entry below, whose condition is the opposite material test.
        /// </summary>
        public class EmitterPropertyMaterialDensity : DoubleSimpleProperty<EmitterWrapper>
        {
            public EmitterPropertyMaterialDensity() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.ParticleDensityText) { }
            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
            {
                return wrapper.IsSingleParticleMode && wrapper.ParticleMaterial != null;
            }
            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new DensityTonMeasurementUnit();
            protected sealed override double GetDoubleValue(EmitterWrapper emitter)
            {
                // Reads through the same density lookup the mass and count conversions use, so the
                // displayed value matches what those computations see.
                return MaterialManager.TryGetGranularDensity(new Material(emitter.ParticleMaterial));
            }
            protected override Interval GetInterval() => Interval.DensityInterval;

            /// <summary>
            /// Writes to the document material object, not to the emitter. Other users of that
            /// material see the new density too.
            /// </summary>
            protected sealed override bool SetDoubleValue(EmitterWrapper emitter, double value)
            {
                // Requires both a material and a name, and returns false otherwise. That can
                // happen if the condition is bypassed.
                if (emitter.ParticleMaterial != null && emitter.ParticleMaterial.Name != null)
                {
                    emitter.ParticleMaterial.Density = value;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Shown instead of the editable entry when single-particle mode has no material. It
        /// displays the density the lookup returns for a null material.
        /// </summary>
        public class EmitterPropertyMaterialDensityReadOnly : DoubleReadOnlyProperty<EmitterWrapper>
        {
            public EmitterPropertyMaterialDensityReadOnly() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.ParticleDensityText) { }

            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => MaterialManager.TryGetGranularDensity(null);

            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper)
                => wrapper.IsSingleParticleMode && wrapper.ParticleMaterial == null;

            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new DensityTonMeasurementUnit();
        }

        /// <summary>
        /// The user edits a diameter, but the wrapper stores a radius. The getter and setter
        /// convert between the two.
        /// </summary>
        public class EmitterPropertyParticleDiameter : DoubleSimpleProperty<EmitterWrapper>
        {
            public EmitterPropertyParticleDiameter() : base(() => Properties.Resources.ParticleModelOptions, () => Properties.Resources.ParticleDiameterText) { }

            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.IsSingleParticleMode;

            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new LengthMilimeterMeasuremntUnit();

            /// <summary>
            /// The radius range is applied to the diameter value the user enters.
            /// </summary>
            protected override Interval GetInterval()
                => Interval.RadiusInterval;

            protected override bool SetDoubleValue(EmitterWrapper emitter, double value)
            {
                // Zero and negative diameters are rejected with false before any change is made.
                if (value > 0.0)
                {
                    // For example, entering 10 stores a radius of 5, and the getter shows 5 * 2 =
                    // 10 again.
                    double radius = value / 2.0;

                    emitter.ParticleRadius = radius;
                    return true;
                }
                return false;
            }

            protected override double GetDoubleValue(EmitterWrapper emitter) => emitter.ParticleRadius * 2.0;
        }

        /// <summary>
        /// Toggles particle moisture. Its category and name are fixed English strings, not resource
        /// text.
        /// </summary>
        public class EmitterPropertyEnableParticleMoisture : BooleanSimpleProperty<EmitterWrapper>
        {
            public EmitterPropertyEnableParticleMoisture() : base(() => "Particle Moisture", () => "Enable Moisture") { }

            protected sealed override bool GetBooleanConditionValue(EmitterWrapper wrapper)
                => wrapper.IsValid();

            protected sealed override void SetBooleanValue(EmitterWrapper wrapper, bool value, DynamicsObjects cos)
                => wrapper.EnableParticleMoisture = value;

            protected sealed override bool GetBooleanValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.EnableParticleMoisture;
        }

        /// <summary>
        /// Default moisture value, offered only while moisture is enabled.
        /// </summary>
        public class EmitterPropertyDefaultMoisture : DoubleSimpleProperty<EmitterWrapper>
        {
            public EmitterPropertyDefaultMoisture() : base(() => "Particle Moisture", () => "Default moisture") { }

            /// <summary>
            /// Unbounded in both directions, so any finite double is accepted, including negative
            /// values.
            /// </summary>
            protected sealed override Interval GetInterval() => new Interval(double.NegativeInfinity, double.PositiveInfinity, true, true);
            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.EnableParticleMoisture;
            /// <summary>
            /// Returns no unit presentation, so the value is handled as a plain number.
            /// </summary>
            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => null;

            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => wrapper.DefaultMoisture;

            protected override bool SetDoubleValue(EmitterWrapper wrapper, double value)
            {
                // Stored as given, and the set always succeeds.
                wrapper.DefaultMoisture = value;

                return true;
            }
        }

        /// <summary>
        /// Turns on the fixed emission position. The three position axes depend on this flag.
        /// </summary>
        public class UseFixedPositionProperty : BooleanSimpleProperty<EmitterWrapper>
        {
            public UseFixedPositionProperty() : base(() => Properties.Resources.SpatialEmitSettingsText, () => Properties.Resources.UseFixedPositionText) { }

            protected sealed override bool GetBooleanConditionValue(EmitterWrapper wrapper)
                => wrapper.IsValid();

            protected sealed override void SetBooleanValue(EmitterWrapper wrapper, bool value, DynamicsObjects cos)
                => wrapper.UseFixedPosition = value;

            protected sealed override bool GetBooleanValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.UseFixedPosition;
        }

        /// <summary>
        /// Per-axis fixed emission position in millimetres, shown only when UseFixedPosition is
        /// set.
        /// </summary>
        public abstract class EmitterFixedPositionProperty : EmitterDoubleArraySimpleProperty
        {
            public EmitterFixedPositionProperty(CartesianIndex index) : base(Properties.Resources.SpatialEmitSettingsText, index, Properties.Resources.AxisText + index.ToString()) { }

            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new LengthMilimeterMeasuremntUnit();

            /// <summary>
            /// Reads one component, relying on the same enum-to-array-position mapping as the
            /// velocity axes.
            /// </summary>
            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => wrapper.EmitterFixedPosition.ElementAt((int)m_index);

            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.UseFixedPosition;

            /// <summary>
            /// Uses the copy-and-reassign pattern of the velocity entry, so the untouched axes keep
            /// their stored values.
            /// </summary>
            protected override bool SetDoubleValue(EmitterWrapper wrapper, double value)
            {
                var array = wrapper.EmitterFixedPosition.Clone() as double[];
                array[(int)m_index] = value;

                wrapper.EmitterFixedPosition = array;

                return true;
            }

            protected sealed override Interval GetInterval()
                => Interval.PositionInterval;
        }

        public class EmitterFixedPositionX : EmitterFixedPositionProperty { public EmitterFixedPositionX() : base(CartesianIndex.X) { } }
        public class EmitterFixedPositionY : EmitterFixedPositionProperty { public EmitterFixedPositionY() : base(CartesianIndex.Y) { } }
        public class EmitterFixedPositionZ : EmitterFixedPositionProperty { public EmitterFixedPositionZ() : base(CartesianIndex.Z) { } }

        /// <summary>
        /// Turns on the fixed emission rotation, which the three rotation axes depend on.
        /// </summary>
        public class UseFixedRotationProperty : BooleanSimpleProperty<EmitterWrapper>
        {
            public UseFixedRotationProperty() : base(() => Properties.Resources.SpatialEmitSettingsText, () => Properties.Resources.UseFixedRotationText) { }

            protected sealed override bool GetBooleanConditionValue(EmitterWrapper wrapper)
                => wrapper.IsValid();

            protected sealed override void SetBooleanValue(EmitterWrapper wrapper, bool value, DynamicsObjects cos)
                => wrapper.UseFixedRotation = value;

            protected sealed override bool GetBooleanValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.UseFixedRotation;
        }

        /// <summary>
        /// Per-axis fixed rotation angle, shown only when UseFixedRotation is set and limited to
        /// the half-circle interval.
        /// </summary>
        public abstract class EmitterFixedRotationProperty : EmitterDoubleArraySimpleProperty
        {
            public EmitterFixedRotationProperty(CartesianIndex index) : base(Properties.Resources.SpatialEmitSettingsText, index, Properties.Resources.AxisText + index.ToString()) { }

            /// <summary>
            /// The angle presentation takes the document units, so the displayed angle unit follows
            /// the document settings.
            /// </summary>
            protected override INumericPresentation GetDoubleUnit(EmitterWrapper wrapper, Units units)
                => new AngleMeasurementUnit(units);

            protected override double GetDoubleValue(EmitterWrapper wrapper)
                => wrapper.EmitterFixedRotation.ElementAt((int)m_index);

            /// <summary>
            /// Same copy-and-reassign update as position and velocity: only the selected axis
            /// changes.
            /// </summary>
            protected override bool SetDoubleValue(EmitterWrapper wrapper, double value)
            {
                var array = wrapper.EmitterFixedRotation.Clone() as double[];
                array[(int)m_index] = value;

                wrapper.EmitterFixedRotation = array;

                return true;
            }

            protected override bool GetDoubleConditionValue(EmitterWrapper wrapper, DynamicsObjects dos)
                => wrapper.UseFixedRotation;

            protected sealed override Interval GetInterval()
                => Interval.HalfCircleInterval;
        }

        /// <summary>
        /// The concrete rotation axes differ only in the CartesianIndex passed to the base.
        /// </summary>
        public class EmitterFixedRotationAxisX : EmitterFixedRotationProperty { public EmitterFixedRotationAxisX() : base(CartesianIndex.X) { } }
        public class EmitterFixedRotationAxisY : EmitterFixedRotationProperty { public EmitterFixedRotationAxisY() : base(CartesianIndex.Y) { } }
        public class EmitterFixedRotationAxisZ : EmitterFixedRotationProperty { public EmitterFixedRotationAxisZ() : base(CartesianIndex.Z) { } }
    }
}
