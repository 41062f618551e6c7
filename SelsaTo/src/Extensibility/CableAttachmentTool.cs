/*
 * Attaches a chosen cable segment to a rigid body or removes its attachment. On start it takes the
 * segment from the selected cable, clears the selection, syncs the four attachment-type commands
 * in the tool guide and draws the segment as selected. A click on a preselected rigid body
 * attaches the segment at the picked point using the checked type. SwitchBack then reselects the
 * cable and hands control to CableAttachmentCreationTool, and Escape does the same without any
 * change. The chosen type lives in the command check states and in a static field that outlives
 * the tool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using Window = SpaceClaim.Api.V251.Window;
using SelsaTo.Properties;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
	public class CableAttachmentTool : CableToolBase<CableAttachmentTool>
    {
        /// <summary>
        /// Segment being attached, taken from the first selected cable on initialization;
        /// AttachToRigidBody, RemoveAttachment and SwitchBack dereference it, so they need it
        /// non-null.
        /// </summary>
        ICableSegment m_selectedSegment;
        public CableAttachmentTool() : base(InteractionMode.Section, InteractionMode.Sketch, InteractionMode.Solid)
        { }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            SelectionTypes = new List<Type> { typeof(IDesignFace),
                    typeof(IDesignEdge), typeof(IDesignAxis), typeof(IDesignCurve)  };

            StatusText = Properties.Resources.CableAttachmentToolStatusText;

            var selectedSegment = StructureUtils.LoadDynamicsObjectsSelection(Window);
            if (selectedSegment.Cables.Count > 0)
            {
                m_selectedSegment = selectedSegment.Cables.First().SelectedSegment;
            }
            // The selection is cleared once the segment has been read, since only the stored
            // segment is needed from it.
            Window.ActiveContext.SingleSelection = null;


            SetupToolGuide();
            UpdateRendering();
        }

        protected override void SelectionChanged(object sender, EventArgs e) { }

        static readonly AttachmentType DEFAULT_ATTACHMENT_TYPE = AttachmentType.Lock;
        /// <summary>
        /// Remembers the last attachment type chosen and is shared by all instances, so it survives
        /// switching tools; it starts as None, which the setter turns into Lock.
        /// </summary>
        static AttachmentType s_selectedAttachmentType = AttachmentType.None;

        AttachmentType CheckedAttachmentType
        {
            // Checks the four commands in a fixed order, so if several were checked BallJoint wins
            // over Lock, Hinge and Prismatic; with none checked the default Lock is returned.
            get
            {
                if (ModificationManager.CableBallJointAttachmentCapsule.Command.IsChecked)
                {
                    return AttachmentType.BallJoint;
                }
                else if (ModificationManager.CableLockAttachmentCapsule.Command.IsChecked)
                {
                    return AttachmentType.Lock;
                }
                else if (ModificationManager.CableHingeAttachmentCapsule.Command.IsChecked)
                {
                    return AttachmentType.Hinge;
                }
                else if (ModificationManager.CablePrismaticAttachmentCapsule.Command.IsChecked)
                {
                    return AttachmentType.Prismatic;
                }
                else
                {
                    return DEFAULT_ATTACHMENT_TYPE;
                }
            }
            set
            {
                // The setter leaves exactly one command checked: Hinge checks only the hinge
                // command, and None checks Lock.
                if (value == AttachmentType.None)
                {
                    value = DEFAULT_ATTACHMENT_TYPE;
                }
                ModificationManager.CableBallJointAttachmentCapsule.Command.IsChecked = value == AttachmentType.BallJoint;
                ModificationManager.CableLockAttachmentCapsule.Command.IsChecked = value == AttachmentType.Lock;
                ModificationManager.CableHingeAttachmentCapsule.Command.IsChecked = value == AttachmentType.Hinge;
                ModificationManager.CablePrismaticAttachmentCapsule.Command.IsChecked = value == AttachmentType.Prismatic;
            }
        }

        private void SwitchBack()
        {
            // Re-selecting the cable lets the new CableAttachmentCreationTool pick it up in
            // OnInitialize, where it reads a single selected cable.
            Window.ActiveContext.SingleSelection = m_selectedSegment.CableWrapper.Subject;
            SetTool(new CableAttachmentCreationTool());
        }

        protected override bool OnKeyDown(System.Windows.Forms.Keys modifiers, System.Windows.Forms.Keys code)
        {
            if (code.HasFlag(System.Windows.Forms.Keys.Escape))
            {
                SwitchBack();
                return true;
            }
            return false;
        }

        protected override bool OnEscape()
        {
            return true;
        }

        public void AttachToRigidBody(Point worldPosition, RigidBodyWrapper rigidBody, bool useNodePosition = false)
        {
            // With useNodePosition the clicked point is replaced by the segment's start position.
            if (useNodePosition)
            {
                worldPosition = m_selectedSegment.StartPosition;
            }
            m_selectedSegment.AttachToRigidBody(worldPosition, rigidBody, CheckedAttachmentType);
            UpdateRendering();
            SwitchBack();
        }

        public void RemoveAttachment()
        {
            m_selectedSegment.RemoveAttachment();
            UpdateRendering();
            SwitchBack();
        }

        public void AttachmentTypeChanged()
        {
            s_selectedAttachmentType = CheckedAttachmentType;
            // An unattached segment keeps no type, so the choice only updates an existing
            // attachment; otherwise it is just remembered for the next attachment.
            if (m_selectedSegment != null && m_selectedSegment.AttachmentType != AttachmentType.None)
            {
                m_selectedSegment.AttachmentType = CheckedAttachmentType;
            }
        }

        protected override bool OnClickEvent(System.Drawing.Point cursorPos, SpaceClaim.Api.V251.Geometry.Line cursorRay)
        {
            var position = this.Window.ActiveContext.PreselectionPoint;
            if (position == null)
            {
                return false;
            }
            var worldPosition = (Point)position;
            var dynMap = StructureUtils.LoadDynamicsObjectsPreselection(Window);
            // Attaches to the first entry of the preselection's rigid body list at the picked
            // point, not the segment start; other clicks are not handled.
            if (dynMap.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0)
            {
                AttachToRigidBody(worldPosition, dynMap.RigidBodiesWithRigidBodiesFromDesignObjects.First(), false);
                return true;
            }
            return false;
        }

        private void SetupToolGuide()
        {
            var layout = new ToolGuideLayout();
            var commands = new List<Command>();

            // A segment without an attachment shows the remembered type, while an attached one
            // shows its own type, so the buttons reflect what a change would affect.
            if (m_selectedSegment == null || m_selectedSegment.AttachmentType == AttachmentType.None)
            {
                CheckedAttachmentType = s_selectedAttachmentType;
            }
            else
            {
                CheckedAttachmentType = m_selectedSegment.AttachmentType;
            }

            commands.Add(ModificationManager.CableBallJointAttachmentCapsule.Command);
            commands.Add(ModificationManager.CableLockAttachmentCapsule.Command);
            commands.Add(ModificationManager.CableHingeAttachmentCapsule.Command);
            commands.Add(ModificationManager.CablePrismaticAttachmentCapsule.Command);

            // The four type commands form one button group; attach-to-world and remove get
            // separate buttons.
            layout.AddButtonGroup(1, commands);
            layout.AddButton(ModificationManager.CableAttachToWorldCapsule.Command);
            layout.AddButton(ModificationManager.CableRemoveAttachmentCapsule.Command);


            SetToolGuideLayout(layout);
        }

        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            // Only objects that resolve to a rigid body can be preselected; everything else
            // returns null.
            if (StructureUtils.LoadDynamicsObjectsSingleSelection(docObject).RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0)
            {
                return docObject;
            }
            return null;
        }

        private void UpdateRendering()
        {
            var graphicsLists = new List<Graphic>();
            if (m_selectedSegment != null)
            {
                graphicsLists.AddRange(m_selectedSegment.CreateSelectedGraphics(false));
            }


            this.Rendering = Graphic.Create(null, null, graphicsLists, SpaceClaim.Api.V251.Geometry.Matrix.Identity);

        }

    }
}
