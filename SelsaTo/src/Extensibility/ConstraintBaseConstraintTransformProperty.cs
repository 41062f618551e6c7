/*
 * Read-only constraint properties that turn a constraint into display text: two show the
 * simulation's base and attachment transforms, and four show the names of the constraint's first
 * and second nodes or of the rigid bodies that own them. Each class passes the ConstraintOptions
 * category and a label to DynamicsReadOnlyProperty and overrides GetDynamicsValue, which maps the
 * wrapper to a string. The transform pair reads the running simulation's data. The name properties
 * load the document's dynamics objects and format any disabled item through the
 * DisabledConstraintComponent resource.
 */
using static SelsaTo.PropertyUtils;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using System;

namespace SelsaTo.Extensibility
{
    class ConstraintBaseConstraintTransformProperty : DynamicsReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintBaseConstraintTransformProperty() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => "BaseConstraintTransform")
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper)
        {
            var agxc = wrapper.Subject.Document.TryGetSimulationController().SimulationData.GetAgxConstraint(wrapper.Subject);
            if (agxc == null)
                return "<none>";
            else
                return ConversionUtils.ToString(PhysicsUtils.GetConstraintBaseTransform(agxc), true);
        }
    }

    class ConstraintAttachConstraintTransformProperty : DynamicsReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintAttachConstraintTransformProperty() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => "AttachConstraintTransform")
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper)
        {
            var agxc = wrapper.Subject.Document.TryGetSimulationController().SimulationData.GetAgxConstraint(wrapper.Subject);
            if (agxc == null || agxc.getBodyAt(1) == null)
                return "<none>";
            else
                return ConversionUtils.ToString(PhysicsUtils.GetConstraintAttachmentTransform(agxc), true);
        }
    }


    class ConstraintComponent1Property : DynamicsReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintComponent1Property() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => SelsaTo.Properties.Resources.ComponentPropertyText + "1")
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper)
        {
            var dos = wrapper.Subject.Document.LoadDynamicsObjects();
            // GetBaseNode resolves the first node against the loaded dynamics objects; when none
            // is found the text is "<None>".
            var sub = wrapper.GetBaseNode(dos);
            if (sub == null)
                return "<None>";
            // An enabled node shows its bare name; otherwise the name is the format argument of
            // the DisabledConstraintComponent resource string.
            if (sub.GetHierarchicalEnable(dos))
                return sub.Name;
            return String.Format(Resources.DisabledConstraintComponent, sub.Name);
        }
    }


    class ConstraintComponent2Property : DynamicsReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintComponent2Property() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => SelsaTo.Properties.Resources.ComponentPropertyText + "2")
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper)
        {
            var dos = wrapper.Subject.Document.LoadDynamicsObjects();
            var sub = wrapper.GetAttachmentNode(dos);
            // A missing second node displays "<World>", unlike the "<None>" of the first-node
            // property.
            if (sub == null)
                return "<World>";
            if (sub.GetHierarchicalEnable(dos))
                return sub.Name;
            return String.Format(Resources.DisabledConstraintComponent, sub.Name);
        }
    }

    class ConstraintBody1Property : DynamicsReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintBody1Property() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => Resources.BodyPropertyText + "1")
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper)
        {
            var dos = wrapper.Subject.Document.LoadDynamicsObjects();
            var subRigidBody = wrapper.GetBaseNode(dos);
            if (subRigidBody == null)
                return "<None>";
            // Maps the sub rigid body node to its rigid body wrapper; if that lookup fails the
            // method returns null rather than a placeholder, and the enable test and name then
            // come from the body, not the node.
            var body = dos.GetRigidBodyWrapperFromSubRigidBody(subRigidBody);
            if (body == null)
                return null;
            if (body.GetHierarchicalEnable(dos))
                return body.Name;
            return String.Format(Resources.DisabledConstraintComponent, body.Name);
        }
    }

    class ConstraintBody2Property : DynamicsReadOnlyProperty<ConstraintWrapper>
    {
        public ConstraintBody2Property() :
            base(() => SelsaTo.Properties.Resources.ConstraintOptions, () => Resources.BodyPropertyText + "2")
        {
        }

        protected override string GetDynamicsValue(ConstraintWrapper wrapper)
        {
            var dos = wrapper.Subject.Document.LoadDynamicsObjects();
            // Same steps as ConstraintBody1Property, applied to the attachment node, with
            // "<World>" when that node is absent.
            var subRigidBody = wrapper.GetAttachmentNode(dos);
            if (subRigidBody == null)
                return "<World>";
            var body = dos.GetRigidBodyWrapperFromSubRigidBody(subRigidBody);
            if (body == null)
                return null;
            if (body.GetHierarchicalEnable(dos))
                return body.Name;
            return String.Format(Resources.DisabledConstraintComponent, body.Name);
        }
    }

}
