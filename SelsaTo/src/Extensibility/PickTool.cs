/*
 * Lets a developer drag a rigid body through the running physics simulation with the mouse. At the
 * start of a drag OnDragEvent records the point under the cursor and the first rigid body in the
 * preselection, replaces any earlier pick handler with a new one attached to that body at that
 * point, and builds a plane through the point facing along the cursor ray. Each OnDragMove
 * intersects the cursor ray with that plane, moves the handler's target there, steps the
 * simulation once and redraws markers at the attachment point and the mouse point. Ending or
 * cancelling the drag removes the handler and clears the drawing. OnDragMove depends on the plane
 * and handler set by a successful OnDragEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    public class PickTool : Tool
    {
        /// <summary>
        /// World point grabbed at drag start, where the handler is attached to the body.
        /// </summary>
        private Point m_point;
        /// <summary>
        /// Drag plane through the grabbed point; moves stay in this plane.
        /// </summary>
        private Plane m_plane;

        private RigidBodyWrapper m_rigidBody;

        /// <summary>
        /// Handler currently added to the simulation; null until the first successful drag.
        /// </summary>
        private agxSDK.PickHandler m_pickHandler = null;

        public PickTool()
            : base(InteractionMode.Section, InteractionMode.Sketch, InteractionMode.Solid)
        {

        }

        protected override void OnInitialize()
        {
            List<Type> selectionTypes = new List<Type>();
            selectionTypes.Add(typeof(IDesignFace));
            SelectionTypes = selectionTypes;

            // Runs the controller's physics and state synchronization once when the tool starts;
            // skipped when no simulation is active.
            SimulationController simulation = SimulationController.ActiveSimulationOrNull;
            if (simulation != null)
            {
                simulation.PhysicsSynchronization(false, true, true);
                simulation.StateSynchronization();
            }

            // Nothing is drawn until the first drag move.
            Rendering = null;
        }

        protected override bool OnDragEvent(System.Drawing.Point cursorPos, Line cursorRay)
        {
            // Null when the cursor is not over geometry; the drag is then not handled.
            Point? pointOpt = Window.ActiveContext.PreselectionPoint;
            if (pointOpt != null)
            {
                m_point = (Point)pointOpt;

                // Takes the first rigid body under the cursor; the drag is ignored if the
                // preselection holds no rigid body.
                m_rigidBody = StructureUtils.LoadDynamicsObjectsPreselection(Window).RigidBodiesWithRigidBodiesFromDesignObjects.FirstOrDefault();
                if (m_rigidBody == null)
                {
                    return false;
                }

                SimulationController simulation = SimulationController.ActiveSimulationOrNull;
                if (simulation != null)
                {
                    if (m_pickHandler != null)
                    {
                        simulation.Simulation.remove(m_pickHandler); // Remove to make sure we do not have more than 1 attached
                    }
                    m_pickHandler = new agxSDK.PickHandler();
                    // Synchronization runs again before the new handler is added to the
                    // simulation.
                    simulation.PhysicsSynchronization(false, true, true);
                    
                    simulation.Simulation.add(m_pickHandler);

                    // Playback mode is read before EndPlayback, so a simulation that was in
                    // playback is stopped again once the body is attached.
                    bool playback = simulation.PlaybackMode;

                    simulation.EndPlayback(StructureUtils.LoadActiveDynamicsObjects(), false, true);

                    // The handler attaches to the simulation body looked up from the rigid body's
                    // subject, at the grabbed point.
                    m_pickHandler.attachBody(m_point.ToVector(), simulation.SimulationData.GetAgxBody(m_rigidBody.Subject));
                    if (playback)
                    {
                        simulation.Stop(false, false);
                    }

                    // The frame's Z axis is the cursor ray direction, so the plane faces the
                    // viewer and the dragged target keeps the grabbed point's depth along the ray.
                    Frame frame = Frame.Create(m_point, cursorRay.Direction);
                    m_plane = Plane.Create(frame);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every drag start is accepted, so the later drag events reach this tool.
        /// </summary>
        protected override bool OnDragStart(System.Drawing.Point cursorPos, Line cursorRay)
        {
            return true;
        }

        /// <summary>
        /// Clears the tool's graphics and removes the handler so the body is no longer pulled; the
        /// field still holds the handler.
        /// </summary>
        private void Reset()
        {
            Rendering = null;
            SimulationController simulation = SimulationController.ActiveSimulationOrNull;
            if (simulation != null)
            {
                if (m_pickHandler != null)
                {
                    simulation.Simulation.remove(m_pickHandler); // Clear out mouse constraint
                }
            }
        }

        protected override void OnDragCancel()
        {
            Reset();
        }

        protected override void OnDragEnd(System.Drawing.Point cursorPos, Line cursorRay)
        {
            Reset();
        }

        protected override void OnDragMove(System.Drawing.Point cursorPos, Line cursorRay)
        {
            Point newPoint;
            // Projects the cursor onto the drag plane to get the handler's new target.
            m_plane.TryIntersectLine(cursorRay, out newPoint);

            m_pickHandler.updateAttachment(newPoint.ToVector());

            SimulationController simulation = SimulationController.ActiveSimulationOrNull;
            if (simulation != null)
            {
                // One simulation step per mouse move, so the body follows only while the mouse
                // moves.
                simulation.Step(StructureUtils.LoadActiveDynamicsObjects(), false);
            }

            // Read after the step, so the markers show where the body point ended up against where
            // the mouse target is.
            Point attachment = m_pickHandler.getWorldAttachmentPoint().ToPoint();
            Point worldMouse = m_pickHandler.getCurrentWorldMousePoint().ToPoint();

            List<SpaceClaim.Api.V251.Display.Graphic> graphics = new List<SpaceClaim.Api.V251.Display.Graphic>();

            // Pixel-space style, so the marker keeps its screen size at any zoom.
            GraphicStyle lineStyle = new GraphicStyle() { LineWidth = 1f, EnableDepthBuffer = false, IsPixelSpace = true, EnableCulling = true };
            Graphic gizmoGraphic = SelsaToPlugin.CenterOfMassOrigoGraphic;
            // Reuses the center-of-mass gizmo with a yellow fill at alpha 200, then translates it
            // to the attachment point.
            Graphic attachmentGraphic = Graphic.Create(new GraphicStyle() { LineColor = System.Drawing.Color.Transparent, FillColor = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Yellow) }, null, new Graphic[] { gizmoGraphic }, Matrix.Identity, MeshEdgeDisplay.Default);
            graphics.Add(Graphic.Create(lineStyle, null, new Graphic[] { attachmentGraphic }, Matrix.CreateTranslation(attachment.Vector), MeshEdgeDisplay.Default));

            // The connecting line is drawn only when the points are more than 1e-6 apart, so no
            // zero-length segment is built once the body point reaches the target.
            if ((attachment-worldMouse).Magnitude > 1e-6)
            {
                List<Primitive> lineGeometry = new List<Primitive>();
                CurveSegment segment = CurveSegment.Create(attachment, worldMouse);
                lineGeometry.Add(CurvePrimitive.Create(segment));
                graphics.Add(Graphic.Create(null, lineGeometry));
            }
            Graphic worldMouseGraphic = Graphic.Create(new GraphicStyle() { LineColor = System.Drawing.Color.Transparent, FillColor = System.Drawing.Color.FromArgb(200, System.Drawing.Color.Yellow) }, null, new Graphic[] { gizmoGraphic }, Matrix.Identity, MeshEdgeDisplay.Default);
            graphics.Add(Graphic.Create(lineStyle, null, new Graphic[] { worldMouseGraphic }, Matrix.CreateTranslation(worldMouse.Vector), MeshEdgeDisplay.Default));

            Graphic render = Graphic.Create(null, null, graphics);

            // Replaces the previous move's drawing with this combined graphic.
            Rendering = render;
        }

        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            // Faces are selectable only while the window has a simulation controller.
            if (StructureUtils.TryGetSimulationController(Window) == null)
            {
                return null;
            }

            IDesignFace face = docObject as IDesignFace;
            if (face != null)
            {
                return face;
            }
            return null;
        }
    }
}
