/*
 * Lets the user pick one segment of a cable. The cable comes from a single selected cable, read
 * when the tool starts or when the selection changes. Each mouse move resolves the preselection
 * point to a segment of that cable and draws its hover graphics, and a click on such a segment
 * opens CableAttachmentTool. Selection is restricted to the tracked cable, and Escape returns to
 * CableCreationTool. The hovered segment is shared between OnMouseMove and UpdateRendering, so the
 * rendering shows the segment found by the last move.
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
using SelsaTo.Extensibility;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
    public class CableAttachmentCreationTool : CableToolBase<CableAttachmentCreationTool>
    {
        /// <summary>
        /// Cable whose segments are hovered and picked; it is set from a single selected cable in
        /// OnInitialize or SelectionChanged and stays null if the tool opens without one.
        /// </summary>
        CableWrapper m_cable;
        ICableSegment m_hoveredSegment;
        public CableAttachmentCreationTool() : base(InteractionMode.Section, InteractionMode.Sketch, InteractionMode.Solid)
        { }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            SelectionTypes = new List<Type> { typeof(ICustomObject) };
            StatusText = Properties.Resources.CableAttachmentCreationToolStatusText;

            var SelectionMap = StructureUtils.LoadDynamicsObjectsSelection(Window);
            if (SelectionMap.Cables.Count > 0 && SelectionMap.HasSingleSelection)
            {
                m_cable = SelectionMap.Cables.First();
            }
            Rendering = null;
        }

        protected override void SelectionChanged(object sender, EventArgs e)
        {
            var map = StructureUtils.LoadDynamicsObjectsSelection(Window);
            if (map.Cables.Count > 0 && map.HasSingleSelection)
            {
                m_cable = map.Cables.First();
                return;
            }
            else if (Window.ActiveContext.Selection.Count == 0 && m_cable.IsDeleted == false)
            {
                Window.ActiveContext.SingleSelection = m_cable.Subject;
            }
            else
                Close();

        }

        protected override bool OnKeyDown(System.Windows.Forms.Keys modifiers, System.Windows.Forms.Keys code)
        {
            if (code.HasFlag(System.Windows.Forms.Keys.Escape))
            {
                SetTool(new CableCreationTool());
                return true;
            }
            return false;
        }

        protected override bool OnEscape()
        {
            return true;
        }

        protected override bool OnMouseMove(System.Drawing.Point cursorPos, SpaceClaim.Api.V251.Geometry.Line cursorRay, MouseButtons button)
        {
            m_hoveredSegment = FindClosesNode();
            UpdateRendering();
            return base.OnMouseMove(cursorPos, cursorRay, button);
        }

        protected override bool OnClickEvent(System.Drawing.Point cursorPos, SpaceClaim.Api.V251.Geometry.Line cursorRay)
        {
            var hovered = FindClosesNode();
            UpdateRendering();
            // A hit alone is not enough: the preselection must still contain a cable before
            // switching to the tool that attaches the chosen segment.
            if (hovered != null && StructureUtils.LoadDynamicsObjectsPreselection(Window).Cables.Count > 0)
            {
                SetTool(new CableAttachmentTool());
            }
            return (hovered != null) ? true : false;
        }

        private ICableSegment FindClosesNode()
        {
            var position = this.Window.ActiveContext.PreselectionPoint;
            if (position == null)
            {
                return null;
            }
            var worldPosition = (Point)position;
            var dynMap = StructureUtils.LoadDynamicsObjectsPreselection(Window);

            // Only segments of the tracked cable count; hovering another cable or anything else
            // yields null, which clears the highlight.
            if (dynMap.Cables.Count > 0 && dynMap.Cables.First() == m_cable)
            {
                return m_cable.SelectSegment(worldPosition);
            }

            return null;
        }

        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            var map = StructureUtils.LoadDynamicsObjectsSingleSelection(docObject);
            if (map.Cables.Count > 0 && map.Cables.First() == m_cable)
            {
                return m_cable.Subject;
            }
            return null;
        }

        private void UpdateRendering()
        {
            var graphicsLists = new List<Graphic>();
            if (m_hoveredSegment != null)
            {
                graphicsLists.AddRange(m_hoveredSegment.CreateHoverGraphics());
            }


            // An empty list still yields a graphic, so rendering with no hovered segment removes
            // the previous highlight.
            this.Rendering = Graphic.Create(null, null, graphicsLists, SpaceClaim.Api.V251.Geometry.Matrix.Identity);

        }

    }
}
