/*
 * Maps the settings of a particle sensor onto entries of a property panel: each nested class reads
 * one member of the SensorWrapper it is handed and writes it back, converting between what the
 * panel shows and what the wrapper stores, such as diameters against radii, execution order
 * against priority, and a sampling period against a step stride. Setters that can reject input
 * return false, for example for moisture limits in the wrong order or an execution order outside
 * 0..100. Many classes override a condition hook that ties their field to an on/off member such as
 * EnableGranularGrowthModel, IsRecordingData or EnableTeleportToSensor, so a toggle and its
 * dependent fields form a group. The three file properties open Windows Forms dialogs from
 * GetEditorControl and store the chosen path through MakeRelativePath. MakeAbsolutePath is the
 * inverse and resolves such a stored path against the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using Application = SpaceClaim.Api.V251.Application;

namespace SelsaTo
{
    /// <summary>
    /// Serves only as a container: the two static path helpers and the nested property classes
    /// share no fields. Each nested class works on the SensorWrapper passed to its hooks, or looks
    /// one up itself in the case of the execution order.
    /// </summary>
    public class SensorProperties
    {
        /// <summary>
        /// Expresses absolutePath relative to documentPath using URI rules. A path that is already
        /// relative, or that has no document path to be relative to, is returned as it is; null
        /// gives "".
        /// </summary>
        public static String MakeRelativePath(String absolutePath, String documentPath)
        {
            // Null becomes "" here, so IsPathRooted below never sees null and the method never
            // returns null. An empty input also comes back as "".
            String result = absolutePath ?? "";
            // A path that is not rooted, such as "j/x.agx", skips the conversion and is returned
            // as it is. Calling the method again on its own result therefore gives the same
            // result.
            if (System.IO.Path.IsPathRooted(result) && !String.IsNullOrEmpty(documentPath))
            {
                // Both strings must be absolute for these Uri constructors, which throw on a
                // relative string. absolutePath is rooted by the check above, and documentPath
                // must be a full file path, not a folder or a bare file name.
                Uri uri1 = new Uri(absolutePath);
                Uri uri2 = new Uri(documentPath);
                // The relative URI is taken from the document's location, so the result is
                // relative to the document's folder. For example, document C:/a/doc.scdoc and file
                // C:/a/j/x.agx give "j/x.agx".
                Uri relativeUri = uri2.MakeRelativeUri(uri1);
                // MakeRelativeUri percent-escapes characters such as spaces. Unescaping restores a
                // plain file path. On a different drive the result stays an absolute URI string.
                result = Uri.UnescapeDataString(relativeUri.ToString());
            }

            // The result is "" for null, the unchanged input for a relative path or a missing
            // document path, and otherwise the relative or cross-drive form computed above.
            return result;
        }

        /// <summary>
        /// Inverse of MakeRelativePath. Rooted paths pass through unchanged, relative ones are
        /// resolved against the document's folder. Returns "" if either input is null or empty.
        /// </summary>
        public static String MakeAbsolutePath(String relativePath, String documentPath)
        {
            // Unlike MakeRelativePath, a rooted path with no document path gives "" here instead
            // of passing through. The two helpers are inverses only when a document path exists.
            String result = "";
            if (!String.IsNullOrEmpty(relativePath) && !String.IsNullOrEmpty(documentPath))
            {
                // Rooted input covers paths that MakeRelativePath left absolute, such as a file on
                // another drive than the document.
                if (System.IO.Path.IsPathRooted(relativePath))
                {
                    result = relativePath;
                }
                else
                {
                    // Resolving against the document file URI drops its file name, so "j/x.agx"
                    // next to C:/a/doc.scdoc becomes C:/a/j/x.agx.
                    Uri uri1 = new Uri(new Uri(documentPath), relativePath);
                    // LocalPath turns the resolved file URI back into an ordinary local path and
                    // unescapes it, so the result can be passed straight to file APIs.
                    result = uri1.LocalPath;
                }
            }

            return result;
        }

        /// <summary>
        /// Master toggle of the growth-model group. Every field below whose condition hook reads
        /// EnableGranularGrowthModel, including the read-only diameters and the size coloring
        /// toggle, follows this value.
        /// </summary>
        public class UseGranularGrowthModelProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public UseGranularGrowthModelProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Enable Growth Model") { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableGranularGrowthModel;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableGranularGrowthModel = value;
        }

        /// <summary>
        /// Integer seed of the growth model. Its condition hook ties it to the model toggle, and it
        /// is stored in an unsigned wrapper member.
        /// </summary>
        public class GranularGrowthModelSeedProperty : PropertyUtils.IntSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelSeedProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Model Seed") { }
            protected sealed override bool GetIntConditionValue(SensorWrapper wrapper) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetIntValue(SensorWrapper wrapper, int value)
            {
                // The int from the panel is reinterpreted as unsigned. A negative entry wraps to a
                // large uint, and the getter casts it back to the same negative int.
                wrapper.GranularGrowthModelSeed = (uint)value;

                return true;
            }
            /// <summary>
            /// The cast mirrors the setter. A seed above int.MaxValue, which can only come from
            /// outside this panel, reads back as a negative number.
            /// </summary>
            protected sealed override int GetIntValue(SensorWrapper wrapper) => (int)wrapper.GranularGrowthModelSeed;
        }

        /// <summary>
        /// Seed size entered as a diameter. The unit is fixed and the general length interval
        /// bounds the entry, while the wrapper keeps only the radius.
        /// </summary>
        public class GranularGrowthModelSeedDiameterProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelSeedDiameterProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Seed diameter") { }
            /// <summary>
            /// Returns a new LengthMilimeterMeasuremntUnit on every call, whatever units argument
            /// is passed, so the document's unit choice has no effect on this field.
            /// </summary>
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LengthMilimeterMeasuremntUnit();
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.LengthInterval;
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // The panel shows diameters while the wrapper stores radii. Entering 2 mm stores 1
                // mm, and the getter doubles it back.
                wrapper.GranularGrowthModelSeedRadius = value / 2;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelSeedRadius * 2;
        }
        /// <summary>
        /// Unitless growth speed. Unlike the size fields, the value is stored exactly as entered,
        /// with no halving.
        /// </summary>
        public class GranularGrowthModelGrowthSpeed : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelGrowthSpeed() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Growth Speed") { }
            /// <summary>
            /// No presentation object is supplied, which matches the unitless 0..1 range below. The
            /// same null is returned by each of the k coefficients and the moisture limits.
            /// </summary>
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            /// <summary>
            /// Growth speed is unitless and limited to the closed range 0..1.
            /// </summary>
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Stored as entered. The 0..1 interval from GetInterval is the only bound this
                // class declares.
                wrapper.GranularGrowthModelGrowthSpeed = value;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelGrowthSpeed;
        }
        /// <summary>
        /// Integer growth step, tied to the model toggle like the seed and stored in an unsigned
        /// wrapper member.
        /// </summary>
        public class GranularGrowthModelDeltaGrowth : PropertyUtils.IntSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelDeltaGrowth() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Delta Growth") { }
            protected sealed override bool GetIntConditionValue(SensorWrapper wrapper) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetIntValue(SensorWrapper wrapper, int value)
            {
                // The same unsigned reinterpretation as the seed applies here: negative input
                // wraps rather than failing.
                wrapper.GranularGrowthModelGrowthDeltaGrowth = (uint)value;

                return true;
            }
            /// <summary>
            /// Casts back from uint exactly as the seed getter does, so a value written as -1 reads
            /// back as -1.
            /// </summary>
            protected sealed override int GetIntValue(SensorWrapper wrapper) => (int)wrapper.GranularGrowthModelGrowthDeltaGrowth;
        }

        /// <summary>
        /// Display-only field. The class overrides no setter and no interval, so the nuclei size
        /// can be read here but not changed.
        /// </summary>
        public class GranularGrowthModelNucleiDiameterProperty : PropertyUtils.DoubleReadOnlyProperty<SensorWrapper>
        {
            public GranularGrowthModelNucleiDiameterProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Nuclei diameter") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LengthMilimeterMeasuremntUnit();
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper) => wrapper.EnableGranularGrowthModel;
            /// <summary>
            /// Read-only value, shown as a diameter derived from the stored radius.
            /// </summary>
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelNucleiRadius * 2;
        }

        /// <summary>
        /// Lower bound of the undersize band, shown but not editable. Its editable counterpart is
        /// the undersize higher diameter below.
        /// </summary>
        public class GranularGrowthModelUnderSizeLowerRadiusProperty : PropertyUtils.DoubleReadOnlyProperty<SensorWrapper>
        {
            public GranularGrowthModelUnderSizeLowerRadiusProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Undersize diameter radius") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LengthMilimeterMeasuremntUnit();
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper) => wrapper.EnableGranularGrowthModel;
            /// <summary>
            /// Despite its label, this shows twice the stored lower radius, that is, a diameter.
            /// </summary>
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelUnderSizeLowerRadius * 2;
        }

        /// <summary>
        /// Editable upper bound of the undersize band. No check ties it to the lower radius or to
        /// the on-size diameter, unlike the moisture pair, which checks its order.
        /// </summary>
        public class GranularGrowthModelUnderSizeHigherDiameterProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelUnderSizeHigherDiameterProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Undersize higher diameter") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LengthMilimeterMeasuremntUnit();
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.LengthInterval;
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            /// <summary>
            /// Doubles the stored radius, so a stored 1.5 reads as 3.
            /// </summary>
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelUnderSizeHigherRadius * 2;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Halving mirrors the getter: entering 3 stores 1.5 and reads back as 3.
                wrapper.GranularGrowthModelUnderSizeHigherRadius = value / 2;

                return true;
            }
        }
        /// <summary>
        /// On-size diameter, stored as a radius with the same length interval and millimetre
        /// presentation as the other size fields.
        /// </summary>
        public class GranularGrowthModelOnSizeDiameterProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelOnSizeDiameterProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "OnSize diameter") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LengthMilimeterMeasuremntUnit();
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.LengthInterval;
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelOnSizeRadius * 2;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Same diameter-to-radius halving as the other size fields, for example 4 becomes
                // 2.
                wrapper.GranularGrowthModelOnSizeRadius = value / 2;

                return true;
            }
        }
        /// <summary>
        /// Upper size band, entered as a diameter and stored as a radius like the undersize and
        /// on-size fields.
        /// </summary>
        public class GranularGrowthModelOverSizeDiameterProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelOverSizeDiameterProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "OverSize diameter") { }
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.LengthInterval;
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LengthMilimeterMeasuremntUnit();
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelOverSizeRadius * 2;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Entering 10 stores a radius of 5, and the getter reads it back as 10.
                wrapper.GranularGrowthModelOverSizeRadius = value / 2;

                return true;
            }
        }
        /// <summary>
        /// First of four unitless rate coefficients (kBreakage, kGrowthMin, kGrowthMax,
        /// kCoalescence). Each takes the closed interval 0..1 and is stored exactly as entered.
        /// </summary>
        public class GranularGrowthModelkBreakage : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelkBreakage() : base(() => Properties.Resources.GrowthModelOptionsText, () => "kBreakage") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            /// <summary>
            /// Both ends are included, as for growth speed, so 0 and 1 themselves are accepted.
            /// </summary>
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                wrapper.GranularGrowthModelkBreakage = value;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelkBreakage;
        }
        /// <summary>
        /// Lower growth coefficient. Nothing here keeps it below kGrowthMax, so the two can be
        /// entered in either order.
        /// </summary>
        public class GranularGrowthModelkGrowthMin : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelkGrowthMin() : base(() => Properties.Resources.GrowthModelOptionsText, () => "kGrowthMin") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Stored directly, with no comparison against the stored kGrowthMax.
                wrapper.GranularGrowthModelkGrowthMin = value;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelkGrowthMin;
        }
        /// <summary>
        /// Upper growth coefficient, with the same closed 0..1 range as its lower counterpart and
        /// no ordering check between them.
        /// </summary>
        public class GranularGrowthModelkGrowthMax : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelkGrowthMax() : base(() => Properties.Resources.GrowthModelOptionsText, () => "kGrowthMax") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                wrapper.GranularGrowthModelkGrowthMax = value;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelkGrowthMax;
        }

        /// <summary>
        /// Coalescence coefficient, unitless, limited to 0..1 and tied to the growth-model toggle
        /// like the other coefficients.
        /// </summary>
        public class GranularGrowthModelkCoalescence : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelkCoalescence() : base(() => Properties.Resources.GrowthModelOptionsText, () => "kCoalescence") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                wrapper.GranularGrowthModelkCoalescence = value;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelkCoalescence;
        }

        /// <summary>
        /// Lower moisture limit. Two checks apply: the 0..1 interval and, in the setter, the
        /// requirement that it stays strictly below MoistureMax.
        /// </summary>
        public class GranularGrowthModelMoistureMin : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelMoistureMin() : base(() => Properties.Resources.GrowthModelOptionsText, () => "MoistureMin") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Keeps Min strictly below Max. An equal or larger value is rejected and the old
                // Min is kept, so Max must be raised first when widening upward.
                if (wrapper.GranularGrowthModelMoistureMax > value)
                {
                    // For example, with MoistureMax 0.8, entering 0.3 is stored, while 0.8 or 0.9
                    // returns false and Min keeps its old value.
                    wrapper.GranularGrowthModelMoistureMin = value;

                    return true;
                }
                else
                    return false;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelMoistureMin;
        }
        /// <summary>
        /// Upper moisture limit, limited to 0..1 and required to stay strictly above MoistureMin.
        /// </summary>
        public class GranularGrowthModelMoistureMax : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelMoistureMax() : base(() => Properties.Resources.GrowthModelOptionsText, () => "MoistureMax") { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => null;
            protected sealed override Utils.Physics.Interval GetInterval() => new Utils.Physics.Interval(0, 1, true, true);
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableGranularGrowthModel;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Mirror of the Min check: Max must stay strictly above Min, so Min must be
                // lowered first when widening downward.
                if (wrapper.GranularGrowthModelMoistureMin < value)
                {
                    // For example, with MoistureMin 0.3, entering 0.5 is stored, while 0.3 or 0.2
                    // returns false and Max keeps its old value.
                    wrapper.GranularGrowthModelMoistureMax = value;

                    return true;
                }
                else
                    return false;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.GranularGrowthModelMoistureMax;
        }

        /// <summary>
        /// Turns size coloring on or off. It uses the boolean condition hook, so the toggle is tied
        /// to EnableGranularGrowthModel like the numeric growth fields.
        /// </summary>
        public class GranularGrowthModelEnableSizeColoringProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public GranularGrowthModelEnableSizeColoringProperty() : base(() => Properties.Resources.GrowthModelOptionsText, () => "Enable Size Coloring") { }
            protected sealed override bool GetBooleanConditionValue(SensorWrapper wrapper) => wrapper.EnableGranularGrowthModel;
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableGranularGrowthModelSizeColoring;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableGranularGrowthModelSizeColoring = value;
        }

        /// <summary>
        /// Derives directly from SimplePropertyDisplay rather than from a PropertyUtils helper. It
        /// therefore finds the SensorWrapper itself and converts between text and the stored
        /// priority by hand.
        /// </summary>
        public class SensorExecutionOrderProperty : SimplePropertyDisplay
        {
            /// <summary>
            /// Priorities are stored inverted against the displayed execution order. Display = 100
            /// - SensorPriority, so priority 100 shows as 0 and priority 0 shows as 100.
            /// </summary>
            private const int HIGHEST_PRIORITY = 100;
            /// <summary>
            /// Bottom of the stored priority range. Stored priority 0 displays as execution order
            /// 100.
            /// </summary>
            private const int LOWEST_PRIORITY = 0;

            /// <summary>
            /// Unlike the PropertyUtils-based classes, category and label are passed as resource
            /// strings read once at construction, not as lambdas.
            /// </summary>
            public SensorExecutionOrderProperty() : base(Properties.Resources.SensorPropertiesText, Properties.Resources.ExecutionOrderText) { }

            public override string GetValue(IDocObject obj)
            {
                // Non-sensor objects yield null, which leaves the field empty.
                SensorWrapper sensor = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(obj, false);
                if (sensor != null)
                {
                    // Stored priority 70 displays as 30. A stored value outside 0..100 displays
                    // outside that range as well, for example 120 displays as -20.
                    return (HIGHEST_PRIORITY - sensor.SensorPriority).ToString();
                }
                else
                {
                    return null;
                }
            }

            public override bool SetValue(IDocObject obj, string value)
            {
                SensorWrapper sensor = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(obj, false);
                // Text that is not a whole number, such as "abc" or "3.5", fails int.TryParse and
                // returns false without touching the sensor.
                if (sensor != null && int.TryParse(value, out int parsedValue))
                {
                    // Inverts the entered order back into a stored priority. Entering 30 stores
                    // 70. Only entries 0..100 yield a priority in range; anything else is
                    // rejected.
                    int newValue = HIGHEST_PRIORITY - parsedValue;
                    // Entry -5 gives 105 and entry 101 gives -1, and both return false. Entries 0
                    // and 100 are accepted and store 100 and 0.
                    if (newValue <= HIGHEST_PRIORITY && newValue >= 0)
                    {
                        sensor.SensorPriority = newValue;

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Plain pass-through of IsBlocker. It overrides no condition hook, so it does not depend
        /// on any other sensor toggle.
        /// </summary>
        public class SensorIsBlockerPriority : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorIsBlockerPriority() : base(() => Properties.Resources.SensorPropertiesText, () => Properties.Resources.BlockerText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.IsBlocker;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.IsBlocker = value;
        }

        /// <summary>
        /// Blend toggle tied through its condition hook to IsColoringParticles, which
        /// IsColorMarkerProperty sets.
        /// </summary>
        public class SensorBlendColorProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorBlendColorProperty() : base(() => Properties.Resources.SensorColorPropertiesText, () => Properties.Resources.BlendColorText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.BlendColor;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.BlendColor = value;
            /// <summary>
            /// Links this toggle to the color-marker toggle further down, so turning particle
            /// coloring off also affects this field.
            /// </summary>
            protected override bool GetBooleanConditionValue(SensorWrapper wrapper) => wrapper.IsColoringParticles;
        }

        /// <summary>
        /// IsRecordingData is the toggle that the record-once property and the sampling frequency
        /// property both check.
        /// </summary>
        public class SensorRecordInformationProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorRecordInformationProperty() : base(() => Properties.Resources.RecordContactsText, () => Properties.Resources.EnablePropertyText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.IsRecordingData;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.IsRecordingData = value;
        }

        /// <summary>
        /// Record-once flag, tied to IsRecordingData through its condition hook.
        /// </summary>
        public class SensorRecordInformationOnceProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorRecordInformationOnceProperty() : base(() => Properties.Resources.RecordContactsText, () => Properties.Resources.RecordContactsOnceText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.IsRecordingContactOnce;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.IsRecordingContactOnce = value;
            protected override bool GetBooleanConditionValue(SensorWrapper obj) => obj.IsRecordingData;
        }

        /// <summary>
        /// The field shows a frequency but accepts a period: the getter formats Hz, while the
        /// setter parses the typed text as a time. Typing back the displayed text therefore goes
        /// through the time parser, not a frequency parser.
        /// </summary>
        public class SensorInformationSamplingFrequnecyProperty : PropertyUtils.DynamicsSimpleProperty<SensorWrapper>
        {
            public SensorInformationSamplingFrequnecyProperty() : base(() => Properties.Resources.RecordContactsText, () => Properties.Resources.FrequencyText) { }
            protected override string GetDynamicsValue(SensorWrapper sensor, DynamicsObjects cos)
            {
                // Null, not zero, is returned while recording is off, so no rate is shown for a
                // sensor that is not recording.
                if (!sensor.IsRecordingData)
                    return null;

                // Displays the effective rate, simulation frequency divided by stride. For
                // example, 1000 Hz with stride 4 shows 250 Hz. Returning null while recording is
                // off hides the value.
                return UnitHelper.Format(cos.SimWrapper.Frequency / sensor.SensorSamplingStride, "Hz");
            }
            protected override bool SetDynamicsValue(SensorWrapper sensor, string value, DynamicsObjects cos)
            {
                // Parses the typed text as a time (a sampling period) and rejects negatives. A
                // zero period yields infinity, which the branch below clamps to stride 1.
                if (UnitHelper.TryParse(value, new TimeMeasurementUnit(sensor.Subject.Document.Units, true), out double result, new Utils.Physics.Interval(0.0, double.PositiveInfinity, true, true)))
                {
                    // The user enters a period, but the sensor stores a stride of simulation
                    // steps. For example, a 0.01 s period gives 100 Hz; at a 1000 Hz simulation
                    // the stride is 1000 / 100 = 10.
                    double samplingFrequency = 1 / result;
                    // Guards against a non-positive frequency before it is used as a divisor in
                    // the stride computation.
                    if (samplingFrequency <= 0)
                        return false;
                    // Read once and used for both the clamp comparison and the stride division, so
                    // both use the same rate. For example, at 1000 Hz a period of 0.0005 s asks
                    // for 2000 Hz and is clamped to stride 1.
                    double simFrequency = cos.SimWrapper.Frequency;
                    // A sampling rate faster than the simulation rate cannot be met, so it is
                    // clamped to sampling every step.
                    if (samplingFrequency > simFrequency)
                    {
                        sensor.SensorSamplingStride = 1;

                        return true;
                    }
                    else
                    {
                        // Rounds to the nearest whole step, so the stored rate only approximates
                        // the requested one. For example, 1000 Hz sim and 300 Hz requested gives
                        // round(3.33) = 3, read back as 333.3 Hz.
                        var stride = (uint)Math.Round(simFrequency / samplingFrequency);
                        // Math.Round rounds midpoints to the nearest even number by default. At
                        // 1000 Hz, asking for 400 Hz gives 2.5, which rounds to 2 and reads back
                        // as 500 Hz.
                        sensor.SensorSamplingStride = stride;
                        return true;
                    }
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Plain pass-through of IsSink, with no condition hook and no related field in this file.
        /// </summary>
        public class IsSinkDisplayProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public IsSinkDisplayProperty() : base(() => Properties.Resources.SensorPropertiesText, () => Properties.Resources.ParticleSinkText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.IsSink;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.IsSink = value;
        }

        /// <summary>
        /// Particle coloring toggle. The blend color property above checks IsColoringParticles.
        /// </summary>
        public class IsColorMarkerProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public IsColorMarkerProperty() : base(() => Properties.Resources.SensorColorPropertiesText, () => Properties.Resources.ColorParticlesText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.IsColoringParticles;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.IsColoringParticles = value;
        }

        /// <summary>
        /// Material switch toggle. SensorSwitchMaterialProperty shows a value only while
        /// IsMaterialSwitcher is true.
        /// </summary>
        public class IsParticleMaterialSwitcherProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public IsParticleMaterialSwitcherProperty() : base(() => Properties.Resources.SensorSwitchMaterialCategory, () => Properties.Resources.SwitchMaterialText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.IsMaterialSwitcher;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.IsMaterialSwitcher = value;
        }

        /// <summary>
        /// Shows the switch material's name and offers the material names of the active window's
        /// document. A chosen name is then looked up in the sensor's own document.
        /// </summary>
        public class SensorSwitchMaterialProperty : PropertyUtils.DynamicsSimpleProperty<SensorWrapper>
        {
            public SensorSwitchMaterialProperty() : base(() => Properties.Resources.SensorSwitchMaterialCategory, () => Properties.Resources.MaterialNameText) { }

            protected override string GetDynamicsValue(SensorWrapper wrapper, DynamicsObjects cos)
            {
                // Null while switching is off, so the material name is hidden rather than shown as
                // the default.
                if (!wrapper.IsMaterialSwitcher)
                    return null;
                string materialValue = Properties.Resources.DefaultMaterialName;
                // A material missing or unnamed falls back to the default material's display name.
                if (wrapper.SwitchMaterial != null && wrapper.SwitchMaterial.Name != null)
                {
                    materialValue = wrapper.SwitchMaterial.Name;
                }

                return materialValue;
            }

            protected override bool SetDynamicsValue(SensorWrapper wrapper, string value, DynamicsObjects cos)
            {
                DocumentMaterial material = null;

                // The incoming text is used as the material key without trimming or other changes.
                var matName = value;
                // A name not found in the document's materials clears the switch material rather
                // than rejecting the input. The setter still reports success.
                if (wrapper.Subject.Document.Materials.TryGetValue(matName, out material))
                {
                    // The DocumentMaterial found by the lookup is stored, not the name, so the
                    // name shown later is read back from the material itself.
                    wrapper.SwitchMaterial = material;
                    return true;
                }
                wrapper.SwitchMaterial = null;
                return true;
            }

            public override ICollection<string> AllowableValues
            {
                get
                {
                    // Lists materials of the active window's document, which may differ from the
                    // edited sensor's document.
                    return Window.ActiveWindow.Document.Materials.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// Base for one component of a three-element velocity array. Each subclass fixes the axis,
        /// and the component is then read and written through m_index.
        /// </summary>
        public abstract class SensorDoubleArraySimpleProperty : PropertyUtils.DoubleArraySimpleProperty<SensorWrapper>
        {
            /// <summary>
            /// The base takes lambdas, so the plain category and name strings are captured here and
            /// returned unchanged on every call.
            /// </summary>
            public SensorDoubleArraySimpleProperty(string category, PropertyUtils.CartesianIndex index, string name) : base(() => category, index, () => name) { }
            /// <summary>
            /// The velocity fields are shown only while velocity overriding is on.
            /// </summary>
            protected override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.SetParticleVelocity;
        }

        /// <summary>
        /// Translation velocity component, presented through LinearSpeedMeasurementUnit with the
        /// document's units and bounded by the velocity interval.
        /// </summary>
        public abstract class SensorParticleTranslationVelocity : SensorDoubleArraySimpleProperty
        {
            /// <summary>
            /// The label joins AxisText with the enum member's name, for example AxisText followed
            /// by "X".
            /// </summary>
            public SensorParticleTranslationVelocity(PropertyUtils.CartesianIndex index) : base(Properties.Resources.VelocityOptionsText, index, Properties.Resources.AxisText + index.ToString()) { }
            protected override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new LinearSpeedMeasurementUnit(units);
            /// <summary>
            /// ElementAt with the enum cast to int picks the component that m_index selects in the
            /// translation array.
            /// </summary>
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.ParticleTranslationVelocity.ElementAt((int)m_index);
            protected override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.VelocityInterval;
            protected override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // The array is copied, changed and reassigned instead of changed in place, so the
                // wrapper's setter runs with the new value. The other two axes keep their current
                // values.
                var newVelocity = wrapper.ParticleTranslationVelocity.Clone() as double[];
                newVelocity[(int)m_index] = value;
                wrapper.ParticleTranslationVelocity = newVelocity;

                return true;
            }
        }
        /// <summary>
        /// The three concrete axis classes differ only in the CartesianIndex passed to the shared
        /// base, so all behaviour lives in SensorParticleTranslationVelocity.
        /// </summary>
        public class SensorParticleTranslationVelocityX : SensorParticleTranslationVelocity
        {
            public SensorParticleTranslationVelocityX() : base(PropertyUtils.CartesianIndex.X) { }
        }
        public class SensorParticleTranslationVelocityY : SensorParticleTranslationVelocity
        {
            public SensorParticleTranslationVelocityY() : base(PropertyUtils.CartesianIndex.Y) { }
        }
        public class SensorParticleTranslationVelocityZ : SensorParticleTranslationVelocity
        {
            public SensorParticleTranslationVelocityZ() : base(PropertyUtils.CartesianIndex.Z) { }
        }

        /// <summary>
        /// Angular counterpart of the translation velocity: the same copy, change and reassign
        /// scheme, with AngularSpeedMeasurementUnit and the AngularText label prefix. GetInterval
        /// is sealed here.
        /// </summary>
        public abstract class SensorParticleAngularVelocity : SensorDoubleArraySimpleProperty
        {
            public SensorParticleAngularVelocity(PropertyUtils.CartesianIndex index) : base(Properties.Resources.VelocityOptionsText, index, Properties.Resources.AngularText + index.ToString()) { }
            protected override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new AngularSpeedMeasurementUnit(units);
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.ParticleAngularVelocity.ElementAt((int)m_index);
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.VelocityInterval;

            protected override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // As with the translation axes, the other two angular components are carried over
                // unchanged from the clone.
                var newVelocity = wrapper.ParticleAngularVelocity.Clone() as double[];
                newVelocity[(int)m_index] = value;
                wrapper.ParticleAngularVelocity = newVelocity;

                return true;
            }
        }
        /// <summary>
        /// The three angular axis classes differ only in the index passed to
        /// SensorParticleAngularVelocity.
        /// </summary>
        public class SensorParticleAngularVelocityX : SensorParticleAngularVelocity
        {
            public SensorParticleAngularVelocityX() : base(PropertyUtils.CartesianIndex.X) { }
        }
        public class SensorParticleAngularVelocityY : SensorParticleAngularVelocity
        {
            public SensorParticleAngularVelocityY() : base(PropertyUtils.CartesianIndex.Y) { }
        }
        public class SensorParticleAngularVelocityZ : SensorParticleAngularVelocity
        {
            public SensorParticleAngularVelocityZ() : base(PropertyUtils.CartesianIndex.Z) { }
        }

        /// <summary>
        /// SetParticleVelocity is the toggle that all six velocity components check, through
        /// SensorDoubleArraySimpleProperty, and that the local-frame toggle checks too.
        /// </summary>
        public class SensorSetVelocityProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorSetVelocityProperty() : base(() => Properties.Resources.VelocityOptionsText, () => Properties.Resources.SetParticleVelocityText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.SetParticleVelocity;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.SetParticleVelocity = value;

        }
        /// <summary>
        /// Local-frame toggle, tied to SetParticleVelocity so that it belongs to the velocity
        /// group.
        /// </summary>
        public class SensorUseLocalFrameForVelocityProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorUseLocalFrameForVelocityProperty() : base(() => Properties.Resources.VelocityOptionsText, () =>
            Properties.Resources.UseLocalFrameText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.UseLocalFrameForVelocity;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.UseLocalFrameForVelocity = value;
            protected override bool GetBooleanConditionValue(SensorWrapper obj) => obj.SetParticleVelocity;
        }

        /// <summary>
        /// EnableFreezeParticles is the toggle that the kinematic mode property reads before
        /// showing a mode.
        /// </summary>
        public class SensorMakeParticlesKinematicProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorMakeParticlesKinematicProperty() : base(() => Properties.Resources.ParticleKinematicCategory, () => Properties.Resources.EnablePropertyText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableFreezeParticles;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableFreezeParticles = value;
        }

        /// <summary>
        /// Maps between the two localized mode strings and SensorWrapper.KinematicFreezeMode.
        /// AllowableValues offers exactly those two strings.
        /// </summary>
        public class SensorParticlesFreezeModeProperty : PropertyUtils.DynamicsSimpleProperty<SensorWrapper>
        {
            public SensorParticlesFreezeModeProperty() : base(() => Properties.Resources.ParticleKinematicCategory, () => Properties.Resources.KinematicModeText) { }

            protected override string GetDynamicsValue(SensorWrapper wrapper, DynamicsObjects cos)
            {
                // While freezing is disabled the mode is hidden, even though ParticleFreezeMode
                // keeps its stored value.
                if (wrapper.EnableFreezeParticles)
                {
                    // Only the two known modes have labels. Any other mode shows nothing, as does
                    // a disabled freeze.
                    if (wrapper.ParticleFreezeMode == SensorWrapper.KinematicFreezeMode.FREEZE)
                        return Properties.Resources.ParticlesMakeKinematicString;
                    else if (wrapper.ParticleFreezeMode == SensorWrapper.KinematicFreezeMode.UNFREEZE)
                        return Properties.Resources.ParticlesMakeDynamicString;
                }

                return null;
            }

            protected override bool SetDynamicsValue(SensorWrapper wrapper, string value, DynamicsObjects cos)
            {
                // The comparison is exact string equality against the resource text. Any other
                // text sets UNFREEZE, so the last two branches give the same result.
                if (value == Properties.Resources.ParticlesMakeKinematicString)
                {
                    wrapper.ParticleFreezeMode = SensorWrapper.KinematicFreezeMode.FREEZE;
                }
                else if (value == Properties.Resources.ParticlesMakeDynamicString)
                {
                    wrapper.ParticleFreezeMode = SensorWrapper.KinematicFreezeMode.UNFREEZE;
                }
                else
                {
                    wrapper.ParticleFreezeMode = SensorWrapper.KinematicFreezeMode.UNFREEZE;
                }

                return true;
            }

            public override ICollection<string> AllowableValues
            {
                get
                {
                    // A new list is built on each read, with the kinematic string first and the
                    // dynamic string second.
                    List<string> allowableModes = new List<string>
                    {
                        Properties.Resources.ParticlesMakeKinematicString,
                        Properties.Resources.ParticlesMakeDynamicString
                    };

                    return allowableModes;
                }
            }
        }

        /// <summary>
        /// EnableTeleportToSensor is the toggle that the time dilation field and the target sensor
        /// field both depend on.
        /// </summary>
        public class SensorEnableTeleportProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableTeleportProperty() : base(() => Properties.Resources.TeleportOptionsText, () => Properties.Resources.EnableTeleportText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableTeleportToSensor;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableTeleportToSensor = value;
        }

        /// <summary>
        /// Teleport time dilation, entered as a time with TimeInterval bounds and tied to the
        /// teleport toggle.
        /// </summary>
        public class SensorTeleportTimeDilationProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public SensorTeleportTimeDilationProperty() : base(() => Properties.Resources.TeleportOptionsText, () => Properties.Resources.TimeDilationText) { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new TimeMeasurementUnit(units, false);
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.TimeInterval;
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableTeleportToSensor;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Stored exactly as entered, with no conversion.
                wrapper.TeleportTimeDilation = value;

                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.TeleportTimeDilation;
        }

        /// <summary>
        /// Chooses the teleport target by sensor name. Names come from the active simulation's
        /// DesignBodyMeshesToSensors, and the sensor's Subject is what gets stored.
        /// </summary>
        public class SensorTargetTeleportProperty : PropertyUtils.DynamicsSimpleProperty<SensorWrapper>
        {
            public SensorTargetTeleportProperty() : base(() => Properties.Resources.TeleportOptionsText, () => Properties.Resources.TargetSensorText) { }

            protected override string GetDynamicsValue(SensorWrapper sensor, DynamicsObjects cos)
            {
                // While teleporting is off, null hides the target, even when a target is still
                // set.
                if (!sensor.EnableTeleportToSensor)
                    return null;

                // A target deleted from the document is shown as "None" even though the reference
                // is still held.
                if ((sensor.TeleportTargetSensor != null) && !sensor.TeleportTargetSensor.IsDeleted)
                    return sensor.TeleportTargetSensor.Master.Name;
                else
                    return "None";
            }

            protected override bool SetDynamicsValue(SensorWrapper sensor, string value, DynamicsObjects cos)
            {
                // Matches by display name. With duplicate names the last match wins. With no match
                // the previous target is kept, yet the setter returns true.
                foreach (var target in cos.DesignBodyMeshesToSensors.Values)
                    if (target.Name == value)
                        sensor.TeleportTargetSensor = target.Subject;
                return true;
            }

            public override ICollection<string> AllowableValues
            {
                get
                {
                    // With no active simulation there are no sensors to choose from, so the list
                    // is empty.
                    if(SimulationController.ActiveSimulationOrNull != null)
                        return StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document).DesignBodyMeshesToSensors.Values.Select(x => x.Name).ToList();

                    return new List<string>();
                }
            }
        }

        /// <summary>
        /// Reset toggle for accumulated contact energy. SensorResetParticleImpactEnergyValue
        /// overrides no condition hook, so it is not tied to this toggle the way other value fields
        /// are tied to theirs.
        /// </summary>
        public class SensorEnableResetParticleImpactEnergy : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableResetParticleImpactEnergy() : base(() => Properties.Resources.ResetParticleAccumulatedImpactsText, () => Properties.Resources.EnablePropertyText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableResetParticleContactEnergy;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableResetParticleContactEnergy = value;
        }

        /// <summary>
        /// Energy threshold for the reset, presented through EnergyMeasurementUnit with the
        /// document's units and bounded by EnergyInterval.
        /// </summary>
        public class SensorResetParticleImpactEnergyValue : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public SensorResetParticleImpactEnergyValue() : base(() => Properties.Resources.ResetParticleAccumulatedImpactsText, () => Properties.Resources.ResetParticleAccumulatedImpactsValueText) { }
            protected override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new EnergyMeasurementUnit(units);
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.ResetParticleContactEnergyValue;
            protected override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.EnergyInterval;
            protected override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                wrapper.ResetParticleContactEnergyValue = value;

                return true;
            }
        }

        /// <summary>
        /// EnableLoadParticleJournal is the toggle that the load-after time, the load file display
        /// and the initial material all check.
        /// </summary>
        public class SensorEnableLoadParticleJournalProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableLoadParticleJournalProperty() : base(() => Properties.Resources.LoadParticleJournalText, () => Properties.Resources.EnablePropertyText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableLoadParticleJournal;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableLoadParticleJournal = value;
        }

        /// <summary>
        /// Time after which loading of the particle file starts, entered in document time units and
        /// tied to the load toggle.
        /// </summary>
        public class SensorLoadParticleJournalAfterTimeProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public SensorLoadParticleJournalAfterTimeProperty() : base(() => Properties.Resources.LoadParticleJournalText, () => Properties.Resources.LoadAfterText) { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new TimeMeasurementUnit(units, false);
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.TimeInterval;
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableLoadParticleJournal;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                // Stored as entered. GetInterval supplies the time bounds for this field.
                wrapper.StartLoadingParticleFileAfter = value;
                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.StartLoadingParticleFileAfter;
        }

        /// <summary>
        /// EnableRecordParticleJournal is the toggle for begin-on-contact and for the journal file
        /// display.
        /// </summary>
        public class SensorEnableStoreParticleJournalProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableStoreParticleJournalProperty() : base(() => Properties.Resources.RecordParticleJournal, () => Properties.Resources.EnablePropertyText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableRecordParticleJournal;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableRecordParticleJournal = value;
        }

        /// <summary>
        /// Begin-on-contact flag, tied through its condition hook to EnableRecordParticleJournal.
        /// </summary>
        public class SensorEnableStoreParticleJournalAfterContactProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableStoreParticleJournalAfterContactProperty() : base(() => Properties.Resources.RecordParticleJournal, () => Properties.Resources.BeginStoreOnContactText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.BeginParticleStoreOnContact;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.BeginParticleStoreOnContact = value;
            protected override bool GetBooleanConditionValue(SensorWrapper wrapper) => wrapper.EnableRecordParticleJournal;

        }

        /// <summary>
        /// Shows the record journal path as text and edits it only through a save dialog in
        /// GetEditorControl. SetDynamicsValue discards typed input.
        /// </summary>
        public class SensorStoreParticleJournalAdvancedProperty : PropertyUtils.DynamicsAdvancedProperyDisplay<SensorWrapper>
        {
            public SensorStoreParticleJournalAdvancedProperty() : base(() => Properties.Resources.RecordParticleJournal, () => Properties.Resources.JournalFileText) { }

            protected override string GetDynamicsValue(SensorWrapper wrapper)
            {
                // Disabled recording gives null. When enabled, a null or empty path shows the
                // ConfigureFileText prompt, so the field is never left blank while it applies.
                if (wrapper.EnableRecordParticleJournal)
                {
                    if (wrapper.RecordParticleJournalFilePath == null || wrapper.RecordParticleJournalFilePath == "")
                        return Properties.Resources.ConfigureFileText;
                    else
                        return wrapper.RecordParticleJournalFilePath;
                }

                return null;
            }

            /// <summary>
            /// The path is set only through the file dialog in GetEditorControl, so typed text is
            /// ignored.
            /// </summary>
            protected override bool SetDynamicsValue(SensorWrapper wrapper, string value)
            {
                return true;
            }

            /// <summary>
            /// Opens the save dialog as a side effect and returns a placeholder control. It acts
            /// only when exactly one sensor is selected, because the chosen path is written to that
            /// sensor.
            /// </summary>
            public override Control GetEditorControl(IPropertyEditorContext context)
            {
                // The selection comes from the active window at the moment the editor opens, not
                // from the context argument.
                DynamicsObjectsSelection sel = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow);

                // With several objects selected, or no single sensor, no dialog opens and only the
                // placeholder control is returned.
                if (sel.HasSingleSelection && sel.Sensors.Count == 1)
                {
                    // The lambda captures sel, so the chosen path goes to the sensor that was
                    // selected when the editor was requested.
                    AddIn.ExecuteWindowsFormsCode(() => 
                        {
                        var d = Application.MainWindow;

                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            // For an unsaved document the initial folder falls back to the
                            // temporary journal path.
                            var docPath = SimulationController.ActiveSimulationOrNull.Document.Path;
                            String currentDirectory = SelsaToPlugin.TempJournalPath;
                            if(docPath != null && docPath != "")
                            {
                                // GetDirectoryName gives the document's folder, for example C:/a
                                // for C:/a/doc.scdoc, which is also the folder MakeRelativePath
                                // measures from.
                                currentDirectory = System.IO.Path.GetDirectoryName(docPath);
                            }
                            saveFileDialog.InitialDirectory = currentDirectory;
                            // The filter string alternates description and pattern. FilterIndex is
                            // one-based, so 1 preselects the .agxJournal pair.
                            saveFileDialog.Filter = "AgX Journal (*.agxJournal)|*.agxJournal|All files (*.*)|*.*";
                            saveFileDialog.FilterIndex = 1;
                            // RestoreDirectory makes the dialog put the process's current
                            // directory back after it closes.
                            saveFileDialog.RestoreDirectory = true;
                            saveFileDialog.AutoUpgradeEnabled = true;
                            saveFileDialog.Title = Properties.Resources.StoreParticleJournalTitleText;

                            string currFile = sel.Sensors.ElementAt(0).RecordParticleJournalFilePath;
                            // Preselects the stored path exactly as it is stored. A relative
                            // stored path is handed to the dialog without being resolved through
                            // MakeAbsolutePath.
                            saveFileDialog.FileName = currFile;

                            // Show the dialog and get result.
                            var result = saveFileDialog.ShowDialog(Application.MainWindow);
                            // Any result other than OK or Cancel is reported and discards the
                            // choice. Cancel keeps currFile at the sensor's existing path.
                            if (result != System.Windows.Forms.DialogResult.OK && result != System.Windows.Forms.DialogResult.Cancel)
                            {
                                Application.ReportStatus(Properties.Resources.ErrorSelectingJournalFileText, StatusMessageType.Warning, null);
                                currFile = "";
                            }
                            else if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                // Only OK replaces currFile with the dialog's choice. It is still
                                // converted to a relative path below before being stored.
                                currFile = saveFileDialog.FileName;
                            }
                            // Cancel rewrites the existing path through MakeRelativePath as well,
                            // which leaves a stored relative path, or any path of an unsaved
                            // document, as it is.
                            if(currFile != "")
                            {
                                // Stored relative to the document, so the journal location follows
                                // the document when both are moved together.
                                sel.Sensors.ElementAt(0).RecordParticleJournalFilePath = MakeRelativePath(currFile, docPath);
                            }
                            
                        }
                    });
                }

                // The placeholder is returned whether or not a dialog was shown, because the path
                // change happens inside the dialog code and not through the returned control.
                return new DummyControl();
            }
        }

        /// <summary>
        /// EnableParticleSnapShot is the toggle that the snapshot file display and the snapshot
        /// time check.
        /// </summary>
        public class SensorEnableParticleSnapShotJournalProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableParticleSnapShotJournalProperty() : base(() => Properties.Resources.RecordParticleSnapshotText, () => Properties.Resources.EnablePropertyText) { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableParticleSnapShot;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableParticleSnapShot = value;
        }

        /// <summary>
        /// Snapshot counterpart of the record journal property. It shows the path or the
        /// ConfigureFileText prompt and edits it only through a save dialog.
        /// </summary>
        public class SensorParticleSnapShotJournalAdvancedProperty : PropertyUtils.DynamicsAdvancedProperyDisplay<SensorWrapper>
        {
            public SensorParticleSnapShotJournalAdvancedProperty() : base(() => Properties.Resources.RecordParticleSnapshotText, () => Properties.Resources.SnapshotFileText) { }

            protected override string GetDynamicsValue(SensorWrapper wrapper)
            {
                if (wrapper.EnableParticleSnapShot)
                {
                    if (wrapper.ParticleSnapShotJournalFilePath == null || wrapper.ParticleSnapShotJournalFilePath == "")
                        return Properties.Resources.ConfigureFileText;
                    else
                        return wrapper.ParticleSnapShotJournalFilePath;
                }

                return null;
            }

            /// <summary>
            /// As with the journal file, typed text is discarded and true is returned, so the path
            /// changes only through the dialog.
            /// </summary>
            protected override bool SetDynamicsValue(SensorWrapper wrapper, string value)
            {
                return true;
            }

            public override Control GetEditorControl(IPropertyEditorContext context)
            {
                DynamicsObjectsSelection sel = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow);

                // Same single-sensor requirement as the journal dialog. Otherwise nothing opens.
                if (sel.HasSingleSelection && sel.Sensors.Count == 1)
                {
                    AddIn.ExecuteWindowsFormsCode(() =>
                    {
                        var d = Application.MainWindow;

                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            var docPath = SimulationController.ActiveSimulationOrNull.Document.Path;
                            // The snapshot dialog falls back to the plugin's document path, not
                            // the temporary journal folder.
                            String currentDirectory = SelsaToPlugin.DocumentPath;
                            if (docPath != null && docPath != "")
                            {
                                currentDirectory = System.IO.Path.GetDirectoryName(docPath);
                            }
                            saveFileDialog.InitialDirectory = currentDirectory;
                            // Offers only the .agx binary pattern and All files. FilterIndex 1
                            // preselects .agx.
                            saveFileDialog.Filter = "AgX Binary File (*.agx)|*.agx|All files (*.*)|*.*";
                            saveFileDialog.FilterIndex = 1;
                            saveFileDialog.RestoreDirectory = true;
                            saveFileDialog.AutoUpgradeEnabled = true;
                            saveFileDialog.Title = Properties.Resources.StoreParticleSnapshotTitleText;

                            string currFile = sel.Sensors.ElementAt(0).ParticleSnapShotJournalFilePath;
                            // Preselects the stored snapshot path as it is stored, like the
                            // journal dialog.
                            saveFileDialog.FileName = currFile;

                            // Show the dialog and get result.
                            var result = saveFileDialog.ShowDialog(Application.MainWindow);
                            // An unexpected dialog result reports the same warning as the journal
                            // dialog. currFile is not written afterwards, so the sensor keeps its
                            // path.
                            if (result != System.Windows.Forms.DialogResult.OK && result != System.Windows.Forms.DialogResult.Cancel)
                            {
                                Application.ReportStatus(Properties.Resources.ErrorSelectingJournalFileText, StatusMessageType.Warning, null);
                                currFile = "";
                            }
                            else if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                // Unlike the journal dialog, the path is stored only on OK, so
                                // Cancel leaves the sensor unchanged.
                                currFile = saveFileDialog.FileName;

                                sel.Sensors.ElementAt(0).ParticleSnapShotJournalFilePath = MakeRelativePath(currFile, docPath);
                            }
                        }
                    });
                }

                // Returned in every case, as in the other file editors.
                return new DummyControl();
            }
        }

        /// <summary>
        /// Snapshot time, entered in document time units with TimeInterval bounds and tied to
        /// EnableParticleSnapShot.
        /// </summary>
        public class SensorParticleSnapShotTimeProperty : PropertyUtils.DoubleSimpleProperty<SensorWrapper>
        {
            public SensorParticleSnapShotTimeProperty() : base(() => Properties.Resources.RecordParticleSnapshotText, () => Properties.Resources.SnapshotTimeText) { }
            protected sealed override INumericPresentation GetDoubleUnit(SensorWrapper wrapper, Units units) => new TimeMeasurementUnit(units, false);
            protected sealed override Utils.Physics.Interval GetInterval() => Utils.Physics.Interval.TimeInterval;
            protected sealed override bool GetDoubleConditionValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableParticleSnapShot;
            protected sealed override bool SetDoubleValue(SensorWrapper wrapper, double value)
            {
                wrapper.ParticleSnapShotTime = value;
                return true;
            }
            protected override double GetDoubleValue(SensorWrapper wrapper) => wrapper.ParticleSnapShotTime;
        }

        /// <summary>
        /// Toggles EnableParticleSnapShotInterval. Its getter is sealed here, while the setter and
        /// the condition hook stay overridable.
        /// </summary>
        public class SensorParticleSnapShotTimeRepeatProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorParticleSnapShotTimeRepeatProperty() : base(() => Properties.Resources.RecordParticleSnapshotText, () => Properties.Resources.SnapshotTimeIntervalText) { }
            /// <summary>
            /// The repeat toggle is shown for any valid sensor, regardless of whether snapshots are
            /// enabled.
            /// </summary>
            protected override bool GetBooleanConditionValue(SensorWrapper wrapper) => wrapper.IsValid();
            protected sealed override bool GetBooleanValue(SensorWrapper wrapper, DynamicsObjects dos) => wrapper.EnableParticleSnapShotInterval;

            protected override void SetBooleanValue(SensorWrapper wrapper, bool value, DynamicsObjects dos) => wrapper.EnableParticleSnapShotInterval = value;
        }

        /// <summary>
        /// Shows the journal file to load and sets it only through an open dialog. Typed text is
        /// discarded, like in the other two file properties.
        /// </summary>
        public class SensorLoadParticleJournalAdvancedProperty : PropertyUtils.DynamicsAdvancedProperyDisplay<SensorWrapper>
        {
            public SensorLoadParticleJournalAdvancedProperty() : base(() => Properties.Resources.LoadParticleJournalText, () => Properties.Resources.LoadFileText) { }

            protected override string GetDynamicsValue(SensorWrapper wrapper)
            {
                // Null while loading is off, the ConfigureFileText prompt for a missing path, and
                // otherwise the stored path, which may be relative.
                if (wrapper.EnableLoadParticleJournal)
                {
                    if (wrapper.LoadParticleJournalFilePath == null || wrapper.LoadParticleJournalFilePath == "")
                        return Properties.Resources.ConfigureFileText;
                    else
                        return wrapper.LoadParticleJournalFilePath;
                }

                return null;
            }

            protected override bool SetDynamicsValue(SensorWrapper wrapper, string value)
            {
                return true;
            }

            public override Control GetEditorControl(IPropertyEditorContext context)
            {
                DynamicsObjectsSelection sel = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow);

                // The dialog opens only for a single selected sensor, as in the other file
                // editors.
                if (sel.HasSingleSelection && sel.Sensors.Count == 1)
                {
                    AddIn.ExecuteWindowsFormsCode(() => 
                        {
                        var d = Application.MainWindow;

                        using (OpenFileDialog openFileDialog = new OpenFileDialog())
                        {
                            var docPath = SimulationController.ActiveSimulationOrNull.Document.Path;
                            // An unsaved document falls back to the temporary journal folder, like
                            // the store-journal dialog and unlike the snapshot dialog.
                            String currentDirectory = SelsaToPlugin.TempJournalPath;
                            if (docPath != null && docPath != "")
                            {
                                currentDirectory = System.IO.Path.GetDirectoryName(docPath);
                            }
                            openFileDialog.InitialDirectory = currentDirectory;
                            // Three filter pairs. FilterIndex 1 preselects the .agx binary
                            // pattern, and .agxJournal can be chosen as the second filter.
                            openFileDialog.Filter = "AgX Binary File (*.agx)|*.agx|AgX Journal (*.agxJournal)|*.agxJournal|All files (*.*)|*.*";
                            openFileDialog.FilterIndex = 1;
                            openFileDialog.RestoreDirectory = true;
                            openFileDialog.AutoUpgradeEnabled = true;

                            // The load dialog does not preselect the current file, so it always
                            // opens empty.
                            string currFile = "";

                            // Show the dialog and get result.
                            var result = openFileDialog.ShowDialog(Application.MainWindow);
                            // Only OK writes a path. Cancel and the warning branch leave
                            // LoadParticleJournalFilePath as it was.
                            if (result != System.Windows.Forms.DialogResult.OK && result != System.Windows.Forms.DialogResult.Cancel)
                            {
                                Application.ReportStatus(Properties.Resources.ErrorSelectingJournalFileText, StatusMessageType.Warning, null);
                                currFile = "";
                            }
                            else if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                currFile = openFileDialog.FileName;

                                // Stored relative to the document. For an unsaved document
                                // the chosen path is stored as it is.
                                sel.Sensors.ElementAt(0).LoadParticleJournalFilePath = MakeRelativePath(currFile, docPath);
                            }
                        }
                    });
                }

                return new DummyControl();
            }
        }

        /// <summary>
        /// Initial material for particles loaded from the journal. It follows the same name lookup
        /// and default-name display as the switch material property.
        /// </summary>
        public class SensorLoadParticleMateiralProperty : PropertyUtils.DynamicsSimpleProperty<SensorWrapper>
        {
            public SensorLoadParticleMateiralProperty() : base(() => Properties.Resources.LoadParticleJournalText, () => Properties.Resources.InitialMaterialText) { }

            protected override string GetDynamicsValue(SensorWrapper wrapper, DynamicsObjects cos)
            {
                // Null while loading is off, so the material name is hidden along with the other
                // load fields.
                if (wrapper.EnableLoadParticleJournal==false)
                {
                    return null;
                }

                string materialValue = Properties.Resources.DefaultMaterialName;
                if (wrapper.LoadParticleJournalMaterial != null && wrapper.LoadParticleJournalMaterial.Name != null)
                {
                    materialValue = wrapper.LoadParticleJournalMaterial.Name;
                }

                return materialValue;
            }

            protected override bool SetDynamicsValue(SensorWrapper wrapper, string value, DynamicsObjects cos)
            {
                DocumentMaterial material = null;

                var matName = value;
                // An unknown name clears the load material, which then displays as the default
                // material.
                if (wrapper.Subject.Document.Materials.TryGetValue(matName, out material))
                {
                    // The DocumentMaterial object is stored, so a later rename of the material
                    // shows up here without re-entering it.
                    wrapper.LoadParticleJournalMaterial = material;
                    return true;
                }
                wrapper.LoadParticleJournalMaterial = null;
                return true;
            }

            public override ICollection<string> AllowableValues
            {
                get
                {
                    // Names come from the active window's document, while SetDynamicsValue looks
                    // the chosen name up in the sensor's own document.
                    return Window.ActiveWindow.Document.Materials.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// Plain pass-through of EnableFMIDataFilters with a literal label and no condition hook.
        /// </summary>
        public class SensorEnableFMIDataFilterProperty : PropertyUtils.BooleanSimpleProperty<SensorWrapper>
        {
            public SensorEnableFMIDataFilterProperty() : base(() => Properties.Resources.SensorPropertiesText, () => "Enable FMI Data Filters") { }
            protected override bool GetBooleanValue(SensorWrapper obj, DynamicsObjects cos) => obj.EnableFMIDataFilters;
            protected override void SetBooleanValue(SensorWrapper obj, bool value, DynamicsObjects cos) => obj.EnableFMIDataFilters = value;
        }
    }
}
