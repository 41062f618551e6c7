/*
 * Builds the viewport graphic for one constraint from its joint type, its two hooks, its two rigid
 * bodies and the simulation frame, and stores it in Rendering. UpdateRendering first decides
 * whether anything should be drawn at all, then picks a five-colour palette, then pushes either
 * that palette or a void onto both hook wrappers. After that it gathers joint symbols, a
 * start-to-end line and axis triads into one list. It wraps that list in several state-dependent
 * styles (unselected, selected, inactive, hovered, halo). When the base body is simulating past
 * frame zero, positions are taken from the current frame; otherwise the stored initial positions
 * are used.
 */
using System;
using System.Collections.Generic;
using agx;
using System.Windows.Media.Media3D;
using System.Windows;
using System.IO;
using Newtonsoft.Json;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Modeler;
using System.Drawing;
using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SelsaTo.Wrappers.V1
{
    public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
    {
        /// <summary>
        /// Rebuilds Rendering and the colours of both hooks; onlyHooks stops once the hooks are
        /// updated, and saving clears everything instead of drawing.
        /// </summary>
        public void UpdateRendering(DynamicsObjects dos, bool onlyHooks = false, bool saving = false)
        {
            // Both bodies are looked up before the guard because the guard and the world test
            // below depend on them; attRb may be null when there is no attachment.
            RigidBodyWrapper baseRb = GetRigidBodyBase(dos);
            RigidBodyWrapper attRb = GetRigidBodyAttachment(dos);

            // Operator precedence groups this as: (dos given and constraint rendering switched
            // off) or (not alive | (dos given and no base body)) or (either hook missing) or
            // saving. Any of these clears the drawing. For example, a joint whose attachment hook
            // is gone loses its graphic and voids its base hook.
            if (dos != null && !dos.SimWrapper.RenderConstraints || !IsAlive | ((dos != null) && baseRb == null) || (! (GetBaseHook(true) != null && GetAttachHook(true) != null))  || saving)
            {
                // A deleted constraint returns without touching Rendering or its hooks.
                if (IsDeleted)
                {
                    return;
                }

                // Clearing Rendering and voiding both hooks keeps stale joint or hook graphics
                // from staying on screen.
                Rendering = null;
                if (GetBaseHook(true) != null)
                    CustomWrapper<HookWrapper>.GetWrapper(GetBaseHook(true).Master).VoidRendering();
                if (GetAttachHook(true) != null)
                    CustomWrapper<HookWrapper>.GetWrapper(GetAttachHook(true).Master).VoidRendering();

                return;
            }

            // worldRb selects the world palette; nWorld counts how many of the two bodies are not
            // dynamics-driven, from 0 to 2.
            bool worldRb = false;
            int nWorld = 0;

            // With no attachment the joint is tied to the world, so the world palette applies and
            // nWorld stays 0.
            if (Attachment == null)
            {
                worldRb = true;
            }
            else
            {
                // An attachment body whose motion control is not dynamics counts as world, as does
                // a base body like that below. For example, a kinematic attachment on a dynamic
                // base gives worldRb true and nWorld 1.
                if (attRb != null && attRb.MotionControl != RigidBodyWrapper.MOTIONCONTROL_DYNAMICS)
                {
                    worldRb = true;
                    nWorld++;
                }

                // The inner test only sets worldRb if the attachment check left it false; the
                // count goes up either way.
                if (baseRb != null && baseRb.MotionControl != RigidBodyWrapper.MOTIONCONTROL_DYNAMICS)
                {
                    nWorld++;
                    if (!worldRb)
                        worldRb = true;
                }
            }

            Color preColor;
            Color selColor;
            Color unColor;
            Color preHaloColor;
            Color selHaloColor;

            // The enabled palette needs fewer than two non-dynamic bodies, a DynamicsObjects to
            // query, hierarchical enable and no shared rigid parent. Two kinematic bodies (nWorld
            // 2) or a null dos always fall back to the disabled palette.
            if(nWorld < 2 && dos != null && GetHierarchicalEnable(dos) && !HasSameRigidParentRigidBody(dos))
            {
                // In both palettes motor colours take priority over world colours, which take
                // priority over the plain joint colours.
                if (HasAnyMotorEnabled)
                {
                    preColor = m_preSelectedMotorColorEnabled;
                    selColor = m_selectedMotorColorEnabled;
                    unColor = m_unSelectedMotorColorEnabled;
                    preHaloColor = m_preSelectedMotorHaloColorEnabled;
                    selHaloColor = m_selectedMotorHaloColorEnabled;
                }
                else if (worldRb)
                {
                    preColor = m_preSelectedWorldColorEnabled;
                    selColor = m_selectedWorldColorEnabled;
                    unColor = m_unSelectedWorldColorEnabled;
                    preHaloColor = m_preSelectedWorldHaloColorEnabled;
                    selHaloColor = m_selectedWorldHaloColorEnabled;
                }
                else
                {
                    preColor = m_preSelectedColorEnabled;
                    selColor = m_selectedColorEnabled;
                    unColor = m_unSelectedColorEnabled;
                    preHaloColor = m_preSelectedHaloColorEnabled;
                    selHaloColor = m_selectedHaloColorEnabled;
                }
            }
            else
            {
                if (HasAnyMotorEnabled)
                {
                    preColor = m_preSelectedMotorColorDisabled;
                    selColor = m_selectedMotorColorDisabled;
                    unColor = m_unSelectedMotorColorDisabled;
                    preHaloColor = m_preSelectedMotorHaloColorDisabled;
                    selHaloColor = m_selectedMotorHaloColorDisabled;
                }
                else if (worldRb)
                {
                    preColor = m_preSelectedWorldColorDisabled;
                    selColor = m_selectedWorldColorDisabled;
                    unColor = m_unSelectedWorldColorDisabled;
                    preHaloColor = m_preSelectedWorldHaloColorDisabled;
                    selHaloColor = m_selectedWorldHaloColorDisabled;
                }
                else
                {
                    preColor = m_preSelectedColorDisabled;
                    selColor = m_selectedColorDisabled;
                    unColor = m_unSelectedColorDisabled;
                    preHaloColor = m_preSelectedHaloColorDisabled;
                    selHaloColor = m_selectedHaloColorDisabled;
                }
            }


            // graphics collects every piece that is recoloured by state; motorGraphics holds the
            // distance line and spring, which are added to graphics later.
            List<Graphic> graphics = new List<Graphic>();
            List<Graphic> motorGraphics = new List<Graphic>();

            // A distance joint draws its hooks in the joint's colours, so hover and selection look
            // the same on hooks and joint. Other types void the hooks.
            if (CType == ConstraintType.DISTANCE)
            {
                if (GetBaseHook(true) != null )
                    CustomWrapper<HookWrapper>.GetWrapper(GetBaseHook(true).Master).UpdateRendering(preColor, selColor, unColor, preHaloColor, selHaloColor);
                if (GetAttachHook(true) != null )
                    CustomWrapper<HookWrapper>.GetWrapper(GetAttachHook(true).Master).UpdateRendering(preColor, selColor, unColor, preHaloColor, selHaloColor);
            }
            else
            {
                if (GetBaseHook(true) != null )
                    CustomWrapper<HookWrapper>.GetWrapper(GetBaseHook(true).Master).VoidRendering();
                if (GetAttachHook(true) != null )
                    CustomWrapper<HookWrapper>.GetWrapper(GetAttachHook(true).Master).VoidRendering();
            }

            // With onlyHooks the hook colours are refreshed but Rendering keeps its previous
            // graphic.
            if (onlyHooks)
                return;

            // This is the same base-body lookup as baseRb, used to move the stored points into the
            // current frame.
            RigidBodyWrapper rb = GetRigidBodyBase(dos);

            // The stored endpoints are rounded to 15 decimal places before the line primitive is
            // built from them.
            var start = Point.Create(Math.Round(m_start.X, 15), Math.Round(m_start.Y, 15), Math.Round(m_start.Z, 15));
            var end = Point.Create(Math.Round(m_end.X, 15), Math.Round(m_end.Y, 15), Math.Round(m_end.Z, 15));
            Point posStart, posEnd;

            // Only during a running simulation past frame 0 are the points mapped through the base
            // body's initial-to-current transform; at frame 0 or when stopped the stored points
            // are drawn as they are.
            if (rb != null && Controller != null && Controller.IsSimulating && Controller.CurrentFrame > 0)
            {
                posStart = rb.InitialToCurrent * start;
                posEnd = rb.InitialToCurrent * end;
            }
            else
            {
                posStart = start;
                posEnd = end;
            }
         
            // Ball, lock and distance joints have no start-to-end line.
            if (m_type != ConstraintType.BALL && m_type != ConstraintType.LOCK && m_type != ConstraintType.DISTANCE)
            {
                // The line runs from the mapped start point to the mapped end point, and it is
                // drawn only for free joint types.
                List<Primitive> ans = new List<Primitive>();
                ans.Add(CreateLinePrimitive(posStart, posEnd));

                var gfe = Graphic.Create(null, ans);
                graphics.Add(gfe);
            }

      

            // The guard above returns whenever the base hook is missing, so GetBaseHook(true) is
            // non-null here.
            var hook = CustomWrapper<HookWrapper>.GetWrapper(GetBaseHook(true).Master);
            Matrix middle = hook.Transformation;

            // While stopped or at frame 0 the symbols sit at the hook's old transformation; with
            // no Controller the current transformation is kept.
            if (Controller != null)
            {
                if (!Controller.IsSimulating || Controller.CurrentFrame == 0)
                {
                    middle = hook.OldTransformation;
                }
            }

            // pos is the joint frame used by the triad of every type except distance.
            Matrix pos = GetTransformation(dos);


            // Pixel-space symbols keep a fixed on-screen size whatever the zoom, and transparent
            // lines hide their outlines so only fills show.
            GraphicStyle symbolStyle = new GraphicStyle { IsPixelSpace = true, EnableCulling = true, LineColor = Color.Transparent };

            if(m_type != ConstraintType.LOCK && m_type != ConstraintType.DISTANCE && m_type != ConstraintType.BALL)
            {
            // Prismatic shows only the arrow, Hinge only the rotate symbol, and every other
            // free type shows both.
            if (m_type != ConstraintType.PRISMATIC)
            {
                var symbolGraphic = Graphic.Create(symbolStyle, null, new Graphic[] { SelsaToPlugin.RotateGraphic }, middle, MeshEdgeDisplay.None);
                graphics.Add(symbolGraphic);

            }

            if (m_type != ConstraintType.HINGE)
            {
                var symbolGraphic = Graphic.Create(symbolStyle, null, new Graphic[] { SelsaToPlugin.ArrowGraphic }, middle, MeshEdgeDisplay.None);
                graphics.Add(symbolGraphic);
            }
            }
            else if(m_type == ConstraintType.LOCK)
            {
                // The lock image and its axis pieces are built at identity and placed together at
                // middle through the wrapping graphics.
                var LockImage = Graphic.Create(null, null, new Graphic[] { SelsaToPlugin.LockGraphic }, Matrix.Identity, MeshEdgeDisplay.None);

                // Each axis piece takes its fill from one of the m_*AxisColor fields.
                var zLine = Graphic.Create(new GraphicStyle { FillColor = m_zAxisColor }, null, new Graphic[] { SelsaToPlugin.XGraphic }, Matrix.Identity, MeshEdgeDisplay.None);
                var xLine = Graphic.Create(new GraphicStyle { FillColor = m_xAxisColor }, null, new Graphic[] { SelsaToPlugin.YGraphic }, Matrix.Identity, MeshEdgeDisplay.None);
                var yLine = Graphic.Create(new GraphicStyle { FillColor = m_yAxisColor }, null, new Graphic[] { SelsaToPlugin.ZGraphic }, Matrix.Identity, MeshEdgeDisplay.None);

                var symbolGraphic = Graphic.Create(symbolStyle, null, new Graphic[] { LockImage }, middle, MeshEdgeDisplay.None);
                graphics.Add(symbolGraphic);

                symbolGraphic = Graphic.Create(symbolStyle, null, new Graphic[] { zLine, xLine, yLine }, middle, MeshEdgeDisplay.None);
                graphics.Add(symbolGraphic);
            }
            else if(m_type == ConstraintType.BALL)
            {
                // A ball joint shows a single symbol at the hook frame and no line.
                var symbolGraphic = Graphic.Create(symbolStyle, null, new Graphic[] { SelsaToPlugin.BallJointGraphic }, middle, MeshEdgeDisplay.None);
                graphics.Add(symbolGraphic);
            }
            else if (m_type == ConstraintType.DISTANCE)
            {
                // The guard above returns whenever the attachment hook is missing, so
                // GetAttachHook(true) is non-null here.
                var hook2 = CustomWrapper<HookWrapper>.GetWrapper(GetAttachHook(true).Master);

                var vec = hook.Location - hook2.Location;
                // Hooks closer than 1e-6 draw no line or spring, so coincident hooks show nothing
                // between them.
                if(vec.Magnitude > 0.000001)
                {
                    List<Primitive> ans = new List<Primitive>();
                    ans.Add(CreateLinePrimitive(hook.Location, hook2.Location));
                    var line = Graphic.Create(null,ans);
                    motorGraphics.Add(line);


                    // The spring symbol is placed at parameter 0.5, the midpoint between the two
                    // hook locations.
                    var spring = Graphic.Create(symbolStyle, null, new Graphic[] { SelsaToPlugin.SpringGraphic }, GetTransformationFromPointsWithoutBody(hook.Location, hook2.Location, 0.5), MeshEdgeDisplay.None);
                    motorGraphics.Add(spring);
                }
            }


            // The four triad pieces (red, green, blue axes and a yellow origin, all alpha 200)
            // show only when active and are sized in pixels.
            var centerOfMassX = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.Transparent,
                FillColor = Color.FromArgb(200, Color.Red),
                ShowWhen = ShowWhen.WhenActive,
                IsPixelSpace = true,
                LineWidth = (float)(1)
            }, null, new Graphic[] { SelsaToPlugin.CenterOfMassXGraphic }, Matrix.Identity);

            var centerOfMassY = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.Transparent,
                FillColor = Color.FromArgb(200, Color.Green),
                ShowWhen = ShowWhen.WhenActive,
                IsPixelSpace = true,
                LineWidth = (float)(1)
            }, null, new Graphic[] { SelsaToPlugin.CenterOfMassYGraphic }, Matrix.Identity);

            var centerOfMassZ = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.Transparent,
                FillColor = Color.FromArgb(200, Color.Blue),
                ShowWhen = ShowWhen.WhenActive,
                IsPixelSpace = true,
                LineWidth = (float)(1)
            }, null, new Graphic[] { SelsaToPlugin.CenterOfMassZGraphic }, Matrix.Identity);

            var centerOfMassOrigo = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.Transparent,
                FillColor = Color.FromArgb(200, Color.Yellow),
                ShowWhen = ShowWhen.WhenActive,
                IsPixelSpace = true,
                LineWidth = (float)(1)
            }, null, new Graphic[] { SelsaToPlugin.CenterOfMassOrigoGraphic }, Matrix.Identity);




            List<Primitive> list = new List<Primitive>();


         

            // Each axis label is a text primitive anchored 90 units along its own axis, next to
            // the tip of that axis.
            var gr = TextPrimitive.Create("X", LocationPoint.BottomLeft, Point.Create(90, 0, 0));
            list.Add(gr);

            var gs = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.FromArgb(200, Color.Black),
                FillColor = Color.FromArgb(200, Color.Transparent)
            }, list, null, Matrix.Identity);
            
            list = new List<Primitive>();

            gr = TextPrimitive.Create("Y", LocationPoint.BottomLeft, Point.Create(0, 90, 0));
            list.Add(gr);

            var gs1 = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.FromArgb(200, Color.Black),
                FillColor = Color.FromArgb(200, Color.Transparent)
            }, list, null, Matrix.Identity);

            list = new List<Primitive>();

            gr = TextPrimitive.Create("Z", LocationPoint.BottomLeft, Point.Create(0, 0, 90));
            list.Add(gr);

            var gs2 = Graphic.Create(new GraphicStyle
            {
                LineColor = Color.FromArgb(200, Color.Black),
                FillColor = Color.FromArgb(200, Color.Transparent)
            }, list, null, Matrix.Identity);

            // A distance joint puts its triad at each hook location. Other types use the joint
            // frame pos. The triad is added once for active and once for inactive.
            if (CType == ConstraintType.DISTANCE)
            {
                var arr = new Graphic[] { centerOfMassZ, centerOfMassY, centerOfMassX, centerOfMassOrigo, gs, gs1, gs2 };
                var triad = Graphic.Create(new GraphicStyle() { ShowWhen = ShowWhen.WhenActive, IsPixelSpace = true }, null,
                    arr, Matrix.CreateTranslation(hook.Location.Vector));
                graphics.Add(triad);

                var arr2 = new Graphic[] { centerOfMassZ, centerOfMassY, centerOfMassX, centerOfMassOrigo, gs, gs1, gs2 };
                var triadInactive = Graphic.Create(new GraphicStyle() { ShowWhen = ShowWhen.WhenInactive, IsPixelSpace = true }, null,
                    arr2, Matrix.CreateTranslation(hook.Location.Vector));
                graphics.Add(triadInactive);

                // The attachment-side triads are added only when an attachment exists; both of
                // them use WhenActive.
                if(Attachment != null)
                {
                    var hook2 = CustomWrapper<HookWrapper>.GetWrapper(GetAttachHook(true).Master);
                    var arr3 = new Graphic[] { centerOfMassZ, centerOfMassY, centerOfMassX, centerOfMassOrigo, gs, gs1, gs2 };
                    var attachTriad = Graphic.Create(new GraphicStyle() { ShowWhen = ShowWhen.WhenActive, IsPixelSpace = true }, null,
                        arr3, Matrix.CreateTranslation(hook2.Location.Vector));
                    graphics.Add(attachTriad);

                    var arr4 = new Graphic[] { centerOfMassZ, centerOfMassY, centerOfMassX, centerOfMassOrigo, gs, gs1, gs2 };
                    var attachTriad2 = Graphic.Create(new GraphicStyle() { ShowWhen = ShowWhen.WhenActive, IsPixelSpace = true }, null,
                        arr4, Matrix.CreateTranslation(hook2.Location.Vector));
                    graphics.Add(attachTriad2);
                }
                
            }
            else
            {
                // Non-distance joints place both triads at pos, the frame from GetTransformation,
                // instead of at a hook location.
                var arr = new Graphic[] { centerOfMassZ, centerOfMassY, centerOfMassX, centerOfMassOrigo, gs, gs1, gs2 };
                var triad = Graphic.Create(new GraphicStyle() { ShowWhen = ShowWhen.WhenActive, IsPixelSpace = true }, null,
                    arr, pos);
                graphics.Add(triad);

                var arr2 = new Graphic[] { centerOfMassZ, centerOfMassY, centerOfMassX, centerOfMassOrigo, gs, gs1, gs2 };
                var triadInactive = Graphic.Create(new GraphicStyle() { ShowWhen = ShowWhen.WhenInactive, IsPixelSpace = true }, null,
                    arr2, pos);
                graphics.Add(triadInactive);
            }

            // The unselected layer uses unColor with line width 3, and its depth testing is off.
            GraphicStyle gf2 = new GraphicStyle { ShowWhen = ShowWhen.WhenNotSelected, LineWidth = (float)(3), LineColor = unColor, FillColor = unColor, EnableDepthBuffer = false };
            var gfe2 = Graphic.Create(gf2, null, graphics );
            // The distance line and spring are appended after the unselected layer is created; the
            // layers below are built from the extended list.
            graphics.AddRange(motorGraphics);



            // The selected layer repaints the same pieces in selColor.
            GraphicStyle gf1 = new GraphicStyle { ShowWhen = ShowWhen.WhenSelected, LineWidth = (float)(3), EnableDepthBuffer = false, FillColor = selColor, LineColor = selColor };
            var gfe1 = Graphic.Create(gf1, null, graphics);

            // The inactive layer also uses selColor, not unColor.
            GraphicStyle gf3 = new GraphicStyle { ShowWhen = ShowWhen.WhenInactive, LineWidth = (float)(3), EnableDepthBuffer = false, FillColor = selColor, LineColor = selColor };
            var gfe3 = Graphic.Create(gf3, null, graphics);


            // The hovered layer uses the preselection colour with the same width 3 and no depth
            // testing.
            GraphicStyle gf4 = new GraphicStyle { ShowWhen = ShowWhen.WhenHovered, LineWidth = (float)(3), EnableDepthBuffer = false, FillColor = preColor, LineColor = preColor };
            var gfe4 = Graphic.Create(gf4, null, graphics);


            // The halo layers draw wider lines behind the main layers: width 5 in the hover halo
            // colour and width 7 in the selection halo colour.
            GraphicStyle gf6 = new GraphicStyle { ShowWhen = ShowWhen.WhenHovered, LineColor = preHaloColor, LineWidth = (float)(5) };
            var gfe6 = Graphic.Create(gf6, null, graphics);

            GraphicStyle gf7 = new GraphicStyle { ShowWhen = ShowWhen.WhenSelected, LineColor = selHaloColor, LineWidth = (float)(7) };
            var gfe7 = Graphic.Create(gf7, null, graphics);

            // The two halo layers are grouped under one default-styled graphic.
            GraphicStyle gf = new GraphicStyle();
            var graphicTotal = Graphic.Create(gf, null, new Graphic[] { gfe6, gfe7 });


            // The layers go into Rendering in this order: inactive, unselected, hovered, selected,
            // then the halo group. Each one is shown only in its own display state.
            Rendering = Graphic.Create(null, null, new Graphic[] { gfe3, gfe2, gfe4, gfe1, graphicTotal }, Matrix.Identity, MeshEdgeDisplay.None);
        }
    }
}
