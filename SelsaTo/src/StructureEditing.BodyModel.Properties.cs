/*
 * Defines read-only property descriptors for a body model's mass, volume, name, material names and
 * template name. Each passes two resource lookups as delegates to its PropertyUtils base class and
 * overrides only the getters that base calls. The numeric ones also supply a condition and a unit.
 * Every value except the body model's own name is read through the wrapper's TemplateWrapper, and
 * each getter returns a neutral value instead of reading an invalid template.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using System.Windows.Automation;
using System.Windows.Forms;

namespace SelsaTo
{
    public class BodyModelProperties
    {
        public class BodyModelMassProperty : PropertyUtils.DoubleReadOnlyProperty<BodyModelWrapper>
        {
            public BodyModelMassProperty() : base(() => SelsaTo.Properties.Resources.BodyModelPropertyString, () => Resources.TemplateMassText)
            { }

            protected override bool GetDoubleConditionValue(BodyModelWrapper wrapper)
            {
                // The condition is false once the body model is deleted; the value getter below
                // still guards the template on its own.
                return !wrapper.IsDeleted;
            }

            protected override INumericPresentation GetDoubleUnit(BodyModelWrapper wrapper, Units units)
            {
                // Mass is always given in kilograms, whatever unit system is passed.
                return new MassKgMeasuremntUnit();
            }

            protected override double GetDoubleValue(BodyModelWrapper wrapper)
            {
                // Get a hold of our template model
                TemplateWrapper tempWrapper = wrapper.TemplateWrapper;
                // Either an invalid template wrapper or invalid template contents yields 0.0
                // rather than a calculated mass.
                if (!tempWrapper.IsValid() || !tempWrapper.ContentsAreValid) { return 0.0; }

                return tempWrapper.CalculateTemplateMass();
            }
        }

        public class BodyModelVolumeProperty : PropertyUtils.DoubleReadOnlyProperty<BodyModelWrapper>
        {
            /// <summary>
            /// Unlike the mass, this volume is grouped under the template resource string.
            /// </summary>
            public BodyModelVolumeProperty() : base(() => SelsaTo.Properties.Resources.TemplatePropertyString, () => Resources.TemplateVolumeText)
            { }

            protected override bool GetDoubleConditionValue(BodyModelWrapper wrapper)
            {
                return !wrapper.IsDeleted;
            }

            protected override INumericPresentation GetDoubleUnit(BodyModelWrapper wrapper, Units units)
            {
                // The volume unit, unlike the mass unit, follows the units passed in.
                return new VolumeMeasurementUnit(units);
            }

            protected override double GetDoubleValue(BodyModelWrapper wrapper)
            {
                // Get a hold of our template model
                TemplateWrapper tempWrapper = wrapper.TemplateWrapper;
                if (!tempWrapper.IsValid() || !tempWrapper.ContentsAreValid) { return 0.0; }


                return tempWrapper.CalculateTemplateVolume();
            }
        }

        public class BodyModelNameProperty : PropertyUtils.DynamicsReadOnlyProperty<BodyModelWrapper>
        {
            public BodyModelNameProperty() : base(() => SelsaTo.Properties.Resources.BodyModelPropertyString, () => Resources.NameText)
            { }

            protected override string GetDynamicsValue(BodyModelWrapper bodyModelWrapper)
            {
                return bodyModelWrapper.Name;
            }
        }

        public class BodyModelMaterialNameProperty : PropertyUtils.DynamicsReadOnlyProperty<BodyModelWrapper>
        {
            public BodyModelMaterialNameProperty() : base(() => SelsaTo.Properties.Resources.BodyModelPropertyString, () => Resources.TemplateMateiralsText)
            { }

            protected override string GetDynamicsValue(BodyModelWrapper bodyModelWrapper)
            {
                // Both the body model and its template must be valid; otherwise the material list
                // is shown as an empty string.
                if (bodyModelWrapper.IsValid() && bodyModelWrapper.TemplateWrapper.IsValid())
                {
                    return TemplateData.GetMaterialsStringFromTemplate(bodyModelWrapper.TemplateWrapper);
                }

                return "";
            }
        }

        public class BodyModelTemplateNameProperty : PropertyUtils.DynamicsReadOnlyProperty<BodyModelWrapper>
        {
            public BodyModelTemplateNameProperty() : base(() => SelsaTo.Properties.Resources.TemplatePropertyString, () => Resources.NameText)
            { }

            protected override string GetDynamicsValue(BodyModelWrapper bodyModelWrapper)
            {
                var templateWrapper = bodyModelWrapper.TemplateWrapper;
                // An invalid template gives null here, where the material property above gives an
                // empty string.
                return templateWrapper.IsValid() ? templateWrapper.Name : null;
            }
        }

    }


}
