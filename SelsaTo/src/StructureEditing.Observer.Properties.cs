/*
 * Exposes an observer's world transformation as an editable 4x4 matrix property and its attachment
 * as read-only text. Reads format wrapper.WorldTransformation through the base class. Writes load
 * the document's dynamics objects, parse the text against the old matrix, then set the
 * transformation and refresh rendering. The editor control is built from the matrices of every
 * observer in the active selection.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Collections.Generic;

namespace SelsaTo
{
    public class ObserverPropertyTransform : PropertyUtils.Matrix4x4Property<ObserverWrapper>
    {
        public ObserverPropertyTransform()
            : base(() => SelsaTo.Properties.Resources.ObserverFrameText, () => Resources.TransformationText)
        {
        }

        protected override string GetDynamicsValue(ObserverWrapper wrapper)
        {
            Matrix local = wrapper.WorldTransformation;
            return GetDynamicsValue(local);
        }

        protected override bool SetDynamicsValue(ObserverWrapper wrapper, string value)
        {
            StructureUtils.LoadDynamicsObjects(wrapper.Subject.Document);

            bool success;
            Matrix old = wrapper.WorldTransformation;

            // Parsing starts from the current matrix. The transformation changes only when success
            // is set, though the method returns true either way.
            Matrix trans = GetDynamicsValue(value, old, out success);
            if (success)
            {
                wrapper.SetWorldTransformation(trans, true);
                wrapper.UpdateRendering();
            }

            return true;
        }

        public override System.Windows.Forms.Control GetEditorControl(IPropertyEditorContext context)
        {
            StructureUtils.LoadActiveDynamicsObjects();
            DynamicsObjectsSelection selection = StructureUtils.LoadActiveDynamicsObjectsSelection();

            ICollection<ObserverWrapper> resS = new List<ObserverWrapper>();
            ICollection<Matrix> mats = new List<Matrix>();

            foreach (ObserverWrapper x in selection.Observers)
            {
                resS.Add(x);

                Matrix mat = x.WorldTransformation;
                mats.Add(mat);
            }

            var editContr = SetMatrixControl(mats);
            foreach (ObserverWrapper x in resS)
            {
                // Each selected observer's WorldTransformChanged handler runs when the editor
                // control is disposed.
                editContr.Disposed += x.WorldTransformChanged;
            }

            return editContr;
        }
    }

    public class ObserverPropertyAttachment : PropertyUtils.DynamicsReadOnlyProperty<ObserverWrapper>
        
    {
        public ObserverPropertyAttachment() : base(() => SelsaTo.Properties.Resources.ObserverFrameText, () => Resources.AttachmentText)
        { }

        protected override string GetDynamicsValue(ObserverWrapper wrapper)
        {
            // An attachment without content or master yields null, while no attachment at all
            // yields the None resource text.
            return (wrapper.Attachment != null) ? wrapper.Attachment.Content?.Master?.Name : Resources.None;
        }
    }
}
