/*
 * Static helpers shared across the add-in. They cover resource and directory utilities, status
 * reporting that can locate the reported object in the tree, and palette and color conversions
 * between System.Drawing and AGX. They also compute the closest distance between two segments or
 * lines, provide null-and-deleted checks for SpaceClaim and wrapper objects, and map AGX
 * simulation objects back to document objects for selection. Document work goes through WriteBlock
 * while a MassPropertiesManager.Blocker is held, and UI-thread work is marshalled through the
 * first open Windows Forms form. Most lookup helpers return null, "", or do nothing when a link in
 * their chain is missing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using agx;
using agxCollide;
using agxRender;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Application = SpaceClaim.Api.V251.Application;
using Color = System.Drawing.Color;
using Command = SpaceClaim.Api.V251.Command;
using Point = SpaceClaim.Api.V251.Geometry.Point;
using Task = SpaceClaim.Api.V251.Task;
using Vector = SpaceClaim.Api.V251.Geometry.Vector;
using System.Reflection;

namespace SelsaTo
{
    public static class SpaceClaimUtils
    {
        /// <summary>
        /// Segments clamps a line's parameter to [0,1], so the closest point stays between the two
        /// end points. Infinite leaves the parameter free, treating the segment as the whole line
        /// through them.
        /// </summary>
        public enum MatchOption
        {
            Segments,
            Infinite
        }

        /// <summary>
        /// Builds a WPF pack URI into this assembly's Resources/images folder. path is concatenated
        /// straight before imageName, so it must be empty or end with a slash: path "icons/" with
        /// "a.png" gives ".../Resources/images/icons/a.png".
        /// </summary>
        public static System.Windows.Media.ImageSource GetResourceImage(string imageName, string path)
        {
            return System.Windows.Media.Imaging.BitmapFrame.Create(
            new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/images/" + path + imageName, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Copies a directory to an other directory.
        /// Based on https://msdn.microsoft.com/en-us/library/bb762914(v=vs.110).aspx
        /// </summary>
        /// <param name="sourceDirName">The source directory path.</param>
        /// <param name="destDirName">The destination directory path.</param>
        /// <param name="copySubDirs">if set to <c>true</c> also copy all sub directories.</param>
        /// <returns>If the files where copied.</returns>
        public static bool DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs = true)
        {
            // Returns false only when a source directory, top level or nested, doesn't exist; any
            // other failure surfaces as an exception rather than false.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            bool worked = true;

            if (!dir.Exists)
            {
                return false;
            }

            // Get the subdirectories for the specified directory.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string destPath = Path.Combine(destDirName, file.Name);
                // Overwrite is false, so a same-named file already in the destination makes CopyTo
                // throw an IOException and stops the copy part way.
                file.CopyTo(destPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string destPath = Path.Combine(destDirName, subdir.Name);
                    // Recursion continues after a failed subdirectory, so the remaining ones are
                    // still copied and the failure shows only in the final false.
                    if (!DirectoryCopy(subdir.FullName, destPath, copySubDirs))
                        worked = false;


                }
            }

            return worked;
        }

        #region Color and Reporting

        public static void ReportDocObj(
            SimulationController controller,
            DesignBodyMesh bodyMesh,
            StatusMessageType messageType,
            string format, params object[] args)
        {
            // Forwards the mesh's document object; logging and status handling happen in the
            // overload below.
            ReportDocObj(controller, bodyMesh.DocObject, messageType, format, args);
        }

        public static void ReportDocObj(
            this SimulationController controller,
            IDocObject docObj,
            StatusMessageType messageType,
            string format, params object[] args)
        {
            // The message is formatted once and used both for the log, with a "ReportSolid: "
            // prefix, and for the status bar, without it. Any type other than Error or Warning is
            // logged as info.
            string message = Logger.SafeFormat(format, args);

            if (messageType == StatusMessageType.Error)
                Logger.Error(controller, "ReportSolid: " + message);
            else if (messageType == StatusMessageType.Warning)
                Logger.Warning(controller, "ReportSolid: " + message);
            else
                Logger.Info(controller, "ReportSolid: " + message);

            if (docObj != null)
            {
                // The task attached to the status message checks IsValid when it runs, not now,
                // because the object may be deleted in between. If it is still valid, it becomes
                // the single selection and LocateInTree runs on it.
                Application.ReportStatus(message, messageType, new Task(()
                    =>
                {
                    bool isValid = docObj.IsValid();
                    if (isValid)
                    {
                        Window.ActiveWindow.ActiveContext.SingleSelection = docObj;
                        Command.Execute("LocateInTree");
                    }
                }));
            }
            else
                Application.ReportStatus(message, messageType, null);
        }

        public static System.Drawing.Color GetColorFromScale(Color beginColor, Color endColor, double scale)
        {
            // Clamping first keeps every channel between the two colors, so FromArgb never sees a
            // value outside 0 to 255. Each channel is begin + (end - begin) * scale truncated
            // toward zero: red from 0 to 255 at scale 0.5 gives 127.
            scale = PhysicsUtils.Clamp(scale, 0, 1);

            //find difference between all channels
            int ad = endColor.A - beginColor.A;
            int rd = endColor.R - beginColor.R;
            int gd = endColor.G - beginColor.G;
            int bd = endColor.B - beginColor.B;

            //lerp all channels
            return Color.FromArgb(
                (int)(beginColor.A + ad * scale),
                (int)(beginColor.R + rd * scale),
                (int)(beginColor.G + gd * scale),
                (int)(beginColor.B + bd * scale)
                );
        }

        public static System.Drawing.Color GetColorFromTable(UInt32 i, bool forceSaturation = false)
        {
            // A fresh empty list means no index counts as used, so only the saturation filter can
            // move past i; the chosen index is discarded.
            List<UInt32> used = new List<UInt32>();
            UInt32 usedIndex = 0;
            return SpaceClaimUtils.GetColorFromTable(i, out usedIndex, used, forceSaturation);
        }

        public static System.Drawing.Color GetColorFromTable(UInt32 i, out UInt32 used, ICollection<UInt32> usedValues, bool forceSaturation)
        {
            agxRender.Color c = agxRender.Color.getColor(i);

            // Walks forward from i past indices already in usedValues and, when forceSaturation is
            // set, past colors IsValidColor rejects. For example, i = 3 with usedValues {3, 4}
            // settles on 5 if that color passes. The search stops at 2^30 even if that color
            // fails.
            while ((!IsValidColor(c) && forceSaturation)
                || usedValues.Contains(i))
            {
                i++;
                c = agxRender.Color.getColor(i);
                if (i >= 1 << 30)
                    break;
            }

            // The index actually used is returned through used. usedValues is not changed here, so
            // a caller wanting distinct colors must add the index itself.
            used = i;

            // Alpha is always 255, and each [0,1] channel is scaled to 0..255 and truncated.
            return Color.FromArgb(255, (int)(c.r() * 255), (int)(c.g() * 255), (int)(c.b() * 255));
        }

        /// <summary>
        /// Determines whether a color is saturated enough and not too dark to be used.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private static bool IsValidColor(agxRender.Color c)
        {
            // Requires the y component of asHSV, the saturation in H, S, V order, to be at least
            // 0.10, and a brightness of at least 20 on the 0..255 scale.
            float brightness = GetColorBrightness(c);
            return c.asHSV().y >= 0.10 && !IsDark(brightness);
        }

        private static bool IsDark(float brightness)
        {
            //28 is dark, 20 very dark anything less is too close to black
            return brightness < 20;
        }

        private static bool IsLight(float brightness)
        {
            // 200 is light, 240 is very light, anything above that is too close to white
            return brightness > 200;
        }

        private static float GetColorBrightness(agxRender.Color c)
        {
            // Weights the channels with the Rec. 709 luminance coefficients and scales the result
            // to 0..255. Pure blue gives 0.0722 * 255 ≈ 18.4, which IsDark treats as too dark;
            // pure green gives about 182.
            return (0.2126f * c.r() + 0.7152f * c.g() + 0.0722f * c.b()) * 255f;
        }

        /// <summary>
        /// Convert linear rgb to srgb
        /// </summary>
        /// <param name="linearRgbValue"></param>
        /// <returns></returns>
        private static float GammaaCorrectionRgbB(float linearRgbValue)
        {
            // Applies the sRGB transfer curve: linear below 0.0031308 and a 1/2.4 power above it,
            // so 0.5 maps to about 0.735.
            return linearRgbValue <= 0.0031308f ? linearRgbValue * 12.92f : (float)Math.Pow(linearRgbValue, 1.0f / 2.4f) * 1.055f - 0.055f;
        }

        /// <summary>
        /// One shared generator, so calls in quick succession draw from a single sequence instead
        /// of reseeding.
        /// </summary>
        static Random rand = new Random();

        public static System.Drawing.Color GetRandomColor()
        {
            int Num = (int)agxRender.Color.getNumColors();
            agxRender.Color c = agxRender.Color.getColor((uint)rand.Next(0, Num - 1));
            // The three-argument FromArgb gives an opaque color.
            return Color.FromArgb((int)(c.r() * 255), (int)(c.g() * 255), (int)(c.b() * 255));
        }

        public static void removeDeadObjectsFromList(ref List<ICustomObject> list)
        {
            // Filters the list in place, keeping only entries whose IsValid() is true.
            list.RemoveAll(cObj => cObj.IsValid() == false);
        }

        public static void DisableTool()
        {
            // Activating the Select command replaces whatever tool is active.
            Command.GetCommand("Select").Execute();
        }

        public static void ExecuteTask(string blockName, Task task, bool fromApplyLoop = false)
        {
            // The blocker is created before the write block and disposed as soon as WriteBlock
            // returns, limiting whatever MassPropertiesManager blocks to this call.
            using (new MassPropertiesManager.Blocker())
            {
                WriteBlock.ExecuteTask(blockName, task);
            }
        }


        public static void AppendTask(Task task, bool fromApplyLoop = false)
        {

            // Same blocker scoping as ExecuteTask, but the task is appended rather than executed
            // under a named block.
            using (new MassPropertiesManager.Blocker())
            {
                WriteBlock.AppendTask(task);
            }
        }

        public static void BeginInvokeIfNeeded(Delegate method, params object[] args)
        {
            // The first open Windows Forms form stands in for the UI thread; with no form open the
            // call is dropped and method never runs.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
            {
                if (System.Windows.Forms.Application.OpenForms[0].InvokeRequired)
                {
                    // Off the UI thread the call is queued without waiting. On the UI thread,
                    // DynamicInvoke runs it synchronously and wraps any exception in a
                    // TargetInvocationException.
                    BeginInvoke(method, args);
                }
                else
                {
                    method.DynamicInvoke(args);
                }
            }
        }

        public static void BeginInvoke(Delegate method, params object[] args)
        {
            // Queues method on the first form's thread and returns at once; does nothing when no
            // form is open.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.OpenForms[0].BeginInvoke(method, args);
        }

        public static void SelectSolidBasedOnAgXGeometry(SimulationController controller, List<agxCollide.Geometry> geometries)
        {
            if (geometries == null || geometries.Count == 0)
                return;

            var selection = new List<IDocObject>();
            // Each AGX geometry maps to its custom object, then its GeometryWrapper, then its
            // DesignBodyMesh. A missing custom object or wrapper for any geometry returns before
            // the selection is touched, while a mesh that is no longer valid is only skipped.
            foreach (var geometry in geometries)
            {
                ICustomObject cObj = controller.SimulationData.GetGeometryCustomObject(geometry);
                if (cObj == null)
                    return;

                var geomWrapper = CustomWrapper<GeometryWrapper>.GetWrapper(cObj.Master);
                if (geomWrapper == null)
                    return;

                if (geomWrapper.DesignBodyMesh.IsValid())
                    selection.Add(geomWrapper.DesignBodyMesh.DocObject);

            }

            // Replaces the whole selection, with an empty list if every mesh was invalid, then
            // locates it in the tree.
            Window.ActiveWindow.ActiveContext.Selection = selection;
            Command.Execute("LocateInTree");
        }

        public static void SelectRigidBodyBasedOnAgXRigidBody(SimulationController controller, agx.RigidBody body)
        {
            if (body == null)
                return;

            // Same lookup chain as for geometries, but selects the wrapper's Subject alone and
            // runs SelsaTo.LocateInTree rather than LocateInTree.
            ICustomObject cObj = controller.SimulationData.GetRigidBodyCustomObject(body);
            if (cObj == null)
                return;

            var rbWrapper = CustomWrapper<RigidBodyWrapper>.GetWrapper(cObj.Master);
            if (rbWrapper == null)
                return;

            Window.ActiveWindow.ActiveContext.SingleSelection = rbWrapper.Subject;
            Command.Execute("SelsaTo.LocateInTree");
        }

        public static void SelectJointBasedOnAgXConstraint(SimulationController controller, agx.Constraint constraint)
        {
            if (constraint == null)
                return;


            // Constraint counterpart of SelectRigidBodyBasedOnAgXRigidBody, with the same early
            // returns and command.
            ICustomObject cObj = controller.SimulationData.GetConstraintCustomObject(constraint);
            if (cObj == null)
                return;

            var cWrapper = CustomWrapper<ConstraintWrapper>.GetWrapper(cObj.Master);
            if (cWrapper == null)
                return;

            Window.ActiveWindow.ActiveContext.SingleSelection = cWrapper.Subject;
            Command.Execute("SelsaTo.LocateInTree");
        }
        #endregion

        #region Math

        /// <summary>
        /// Convenience overload that discards the two closest points.
        /// </summary>
        public static double ClosestDistanceBetweenLineSegs(Point stPointA, Point enPointA,
            Point stPointB, Point enPointB, MatchOption optionsA, MatchOption optionsB, double epsilon)
        {
            Point pointA, pointB;
            return ClosestDistanceBetweenLineSegs(stPointA, enPointA, stPointB, enPointB, optionsA, optionsB, out pointA, out pointB, epsilon);
        }

        public static double ClosestDistanceBetweenLineSegs(Point stPointA, Point enPointA,
            Point stPointB, Point enPointB, MatchOption optionsA, MatchOption optionsB, out Point lineAPoint, out Point lineBPoint, double epsilon = 0.000001)
        {
            // The points are P = stPointA + u·tA and Q = stPointB + v·tB, with tA and tB chosen to
            // minimize |P - Q|. Here a = |u|², b = u·v, c = |v|², e = v·w and f = u·w.
            double tA, tB;

            Vector u = enPointA - stPointA;
            Vector v = enPointB - stPointB;
            Vector w = stPointA - stPointB;

            double a = Vector.Dot(u, u);
            double b = Vector.Dot(u, v);
            double c = Vector.Dot(v, v);
            double e = Vector.Dot(v, w);

            // epsilon is compared with squared lengths, so the default 1e-6 treats a segment
            // shorter than about 1e-3 as a point.
            if (a <= epsilon && c <= epsilon)
            {
                // both line segments are points
                double[] dists = new double[] {
                    w.Magnitude, //distance between both points
                    (stPointA - enPointB).Magnitude, //distance between start point on a and end point on b
                    (enPointA - enPointB).Magnitude, //distance between both end points
                    (enPointA - stPointB).Magnitude //distance between end point on a and start point on b
                };
                // For two points the four distances are nearly equal; the start points are
                // returned as the closest pair.
                lineBPoint = stPointB;
                lineAPoint = stPointA;
                return dists.Min();

            }
            else if (a <= epsilon)
            {
                // line a is a single point
                tA = 0;

                // Projects A's start onto line B: tB = v·(stA - stB) / |v|².
                tB = e / c;
                if (optionsB == MatchOption.Segments)
                    tB = PhysicsUtils.Clamp(tB, 0, 1);

            }
            else
            {
                // a is not degenerate
                double f = Vector.Dot(u, w);
                if (c <= epsilon)
                {
                    // line b is a single point
                    tB = 0;
                    // Projects B's start onto line A, mirroring the case above.
                    tA = -f / a;
                    if (optionsA == MatchOption.Segments)
                        tA = PhysicsUtils.Clamp(tA, 0, 1);

                }
                else
                {
                    // general case: neither a nor b degenerate
                    double invDenm = a * c - b * b;
                    // The denominator a·c - b² is zero when u and v are parallel. In that case any
                    // point on A works, so tA = 0 and tB follows from it.
                    if (invDenm != 0)
                    {
                        // Unconstrained minimizer. Example: A from (0,0,0) to (2,0,0) and B from
                        // (1,-1,1) to (1,1,1) give a = 4, b = 0, c = 4, e = 2, f = -2 and
                        // denominator 16. Then tA = 8/16 = 0.5 and tB = 2/4 = 0.5, giving points
                        // (1,0,0) and (1,0,1) at distance 1.
                        tA = (b * e - f * c) / invDenm;
                        if (optionsA == MatchOption.Segments)
                            tA = PhysicsUtils.Clamp(tA, 0, 1);

                    }
                    else
                        tA = 0;
                    // The best tB for the chosen tA, i.e. the projection of P(tA) onto line B.
                    tB = (b * tA + e) / c;

                    // When tB falls outside B's segment it is pinned to the nearer end, and tA is
                    // recomputed as that end's projection onto A: -f/a for B's start, (b - f)/a
                    // for B's end.
                    if (tB < 0)
                    {
                        if (optionsB == MatchOption.Segments)
                            tB = 0;
                        if (optionsA == MatchOption.Segments)
                            tA = PhysicsUtils.Clamp(-f / a, 0, 1);
                    }
                    else if (tB > 1)
                    {
                        if (optionsB == MatchOption.Segments)
                            tB = 1;
                        if (optionsA == MatchOption.Segments)
                            tA = PhysicsUtils.Clamp((b - f) / a, 0, 1);
                    }
                }
            }

            lineAPoint = stPointA + u * tA;
            lineBPoint = stPointB + v * tB;

            return (lineAPoint - lineBPoint).Magnitude;
        }
        #endregion

        #region WrapperUtility

        /// <summary>
        /// A Document counts as valid while it is not null and not removed.
        /// </summary>
        public static bool IsValid(this Document document)
        {
            return document != null && !document.IsRemoved;
        }

        /// <summary>
        /// The IDeletable and Topology overloads share the same rule: not null and not deleted.
        /// </summary>
        public static bool IsValid(this IDeletable deletableObject)
        {
            return deletableObject != null && !deletableObject.IsDeleted;
        }

        public static bool IsValid(this Topology topology)
        {
            return topology != null && !topology.IsDeleted;
        }




        /// <summary>
        /// Mesh faces, edges and vertices have no deleted flag here, so only null is checked.
        /// </summary>
        public static bool IsValid(this MeshFace face)
        {
            return face != null;
        }

        public static bool IsValid(this MeshEdge edge)
        {
            return edge != null;
        }

        public static bool IsValid(this MeshVertex vertex)
        {
            return vertex != null;
        }

        /// <summary>
        /// Dispatches to whichever object the mesh wraps, a DesignBody or a DesignMesh; one that is
        /// neither counts as invalid. The face, edge and vertex overloads below dispatch the same
        /// way.
        /// </summary>
        public static bool IsValid(this DesignBodyMesh bodyMesh)
        {
            if (bodyMesh == null)
                return false;

            if (bodyMesh.IsDesignBody)
                return bodyMesh.DesignBody.IsValid();
            else if (bodyMesh.IsDesignMesh)
                return bodyMesh.DesignMesh.IsValid();
            return false;
        }

        public static bool IsValid(this DesignBodyMeshFace face)
        {
            if (face == null)
                return false;

            if (face.IsBodyFace)
                return face.BodyFace.IsValid();
            else if (face.IsMeshFace)
                return face.MeshFace.IsValid();
            return false;
        }

        public static bool IsValid(this DesignBodyMeshEdge edge)
        {
            if (edge == null)
                return false;

            if (edge.IsBodyEdge)
                return edge.BodyEdge.IsValid();
            else if (edge.IsMeshEdge)
                return edge.MeshEdge.IsValid();
            return false;
        }

        public static bool IsValid(this DesignBodyMeshVertex vertex)
        {
            if (vertex == null)
                return false;

            if (vertex.IsBodyVertex)
                return vertex.BodyVertex.IsValid();
            else if (vertex.IsMeshVertex)
                return vertex.MeshVertex.IsValid();
            return false;
        }

        /// <summary>
        /// A wrapper is valid only if it is not null, not marked deleted, and its Subject passes
        /// its own IsValid check.
        /// </summary>
        public static bool IsValid<T>(this DynamicsCustomWrapper<T> customWrapper) where T : DynamicsCustomWrapper<T>
        {
            return customWrapper != null && customWrapper.IsDeleted == false && customWrapper.Subject.IsValid();
        }

        /// <summary>
        /// Two dictionary lookups, component to sub and sub to RigidBodyWrapper; a missing key or
        /// null entry at either step returns null.
        /// </summary>
        public static RigidBodyWrapper GetRBFromComponent(IComponent comp, DynamicsObjects dos)
        {
            if (comp == null)
                return null;

            if (!dos.ICompToSubRigidBodies.ContainsKey(comp))
                return null;

            var sub = dos.ICompToSubRigidBodies[comp];
            if (sub == null)
                return null;

            if (!dos.SubsToRigidBody.ContainsKey(sub))
                return null;

            var rigidBodyWrapper = dos.SubsToRigidBody[sub];
            if (rigidBodyWrapper == null)
                return null;

            return rigidBodyWrapper;
        }
        #endregion

        #region API and Space Claim Utility

        /// <summary>
        /// These properties return null when there is no active window; ActiveMainPart also returns
        /// null when the window has no document.
        /// </summary>
        public static Tool ActiveTool
        {
            get
            {
                Window window = Window.ActiveWindow;
                if (window == null)
                {
                    return null;
                }
                return window.ActiveTool;
            }
        }

        public static InteractionContext ActiveContext
        {
            get
            {
                Window window = Window.ActiveWindow;
                if (window == null)
                {
                    return null;
                }
                return window.ActiveContext;
            }
        }

        public static Document ActiveDocument
        {
            get
            {
                Window window = Window.ActiveWindow;
                if (window == null)
                {
                    return null;
                }
                return window.Document;
            }
        }

        public static IPart ActiveMainPart
        {
            get
            {
                Window window = Window.ActiveWindow;
                if (window == null || window.Document == null)
                {
                    return null;
                }
                return window.Document.MainPart;
            }
        }

        /// <summary>
        /// Gets the emitters contained in a selection
        /// </summary>
        /// <param name="selection">selection to check for emitters.</param>
        /// returns a ICollection of emitter wrappers
        public static ICollection<EmitterWrapper> GetEmitters(this ICollection<IDocObject> selection, DynamicsObjects co)
        {
            // Keeps only custom objects whose Master has the emitter wrapper's Type and wraps each
            // one. Other objects are ignored, and an empty selection gives an empty list.
            var emitters = new List<EmitterWrapper>();
            foreach (var docObj in selection)
            {
                if (docObj is ICustomObject)
                {
                    CustomObject temp = (docObj as ICustomObject).Master;
                    if (temp.Type == DynamicsCustomWrapper<EmitterWrapper>.Type)
                    {
                        var emitterWrapper = DynamicsCustomWrapper<EmitterWrapper>.TryGetWrapper(temp, false);
                        emitters.Add(emitterWrapper);
                    }
                }
            }
            return emitters;
        }

        /// <summary>
        /// Gets the sensors contained in a selection
        /// </summary>
        /// <param name="selection">selection to check for sensors.</param>
        /// returns a ICollection of sensor wrappers
        public static ICollection<SensorWrapper> GetSensors(this ICollection<IDocObject> selection, DynamicsObjects co)
        {
            // Same filter as GetEmitters, applied to the sensor wrapper type.
            var sensors = new List<SensorWrapper>();
            foreach (var docObj in selection)
            {
                if (docObj is ICustomObject)
                {
                    CustomObject temp = (docObj as ICustomObject).Master;
                    if (temp.Type == DynamicsCustomWrapper<SensorWrapper>.Type)
                    {
                        var sensorWrapper = DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(temp, false);
                        sensors.Add(sensorWrapper);
                    }
                }
            }
            return sensors;
        }

        /// <summary>
        /// Check if locked, and if then jump back to beginning
        /// </summary>
        /// <param name="document"></param> 
        public static bool CheckAndJumpBackIfLocked(this Document document)
        {
            // A null or removed document is reported as not locked.
            if (document == null || document.IsRemoved)
                return false;

            SimulationController co = document.TryGetSimulationController();
            if (document.IsLocked &&
                co != null)
            {
                // When the document is locked and a simulation controller exists, jumps back to
                // frame 0, which may unlock it.
                co.JumpToFrame(0UL, false, true, true);
            }

            // IsLocked is read again after the jump, so the user is warned and true is returned
            // only if the document is still locked.
            bool isLocked = document.IsLocked;

            if (isLocked)
                Logger.WarnUser(document, Resources.TriedToModifyLockedDocument);

            return isLocked;
        }

        public static void SetDynamicsTool(this Window window, Tool tool, string toolText)
        {
            // The tool is set later by a task appended to WriteBlock, not at this call.
            WriteBlock.AppendTask(new Task(() => { window.SetTool(tool); }));
        }

        /// <summary>
        /// Convert color to agx.Vec4 with value [0,1]
        /// </summary>
        /// <param name="color"></param> 
        public static agx.Vec4 ToVec4(this System.Drawing.Color color)
        {
            // Channels R, G, B, A map to x, y, z, w, so opaque pure red gives (1, 0, 0, 1).
            return new agx.Vec4(color.R / 255.0, color.G / 255.0, color.B / 255.0, color.A / 255.0);
        }

        /// <summary>
        /// Convert color to agx.Vec4f with value [0,1]
        /// </summary>
        /// <param name="color"></param>
        public static agx.Vec4f ToVec4f(this System.Drawing.Color color)
        {
            return new agx.Vec4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
        }

        /// <summary>
        /// Convert agx.Vec4f with value [0,1] to color
        /// </summary>
        /// <param name="color"></param>
        public static System.Drawing.Color ToColor(agx.Vec4f color)
        {
            // w becomes alpha and negative components are raised to 0. A component above 1 yields
            // a value over 255, which Color.FromArgb rejects with an ArgumentException. Example:
            // (1, 0.5, 0, 1) gives R 255, G 127, B 0, A 255.
            return System.Drawing.Color.FromArgb((int)(Math.Max(0, color.w) * 255), (int)(Math.Max(0, color.x) * 255), (int)(Math.Max(0, color.y) * 255), (int)(Math.Max(0, color.z) * 255));
        }

        /// <summary>
        /// Get the section of AgX this belongs to
        /// </summary>
        /// <param name="cObj"></param> 
        public static string AgXNameFromType(this ICustomObject cObj)
        {
            if (cObj == null)
                return "";

            // nameof yields the string "RigidBody".
            if (cObj.Type == CustomWrapper<RigidBodyWrapper>.Type)
                return nameof(RigidBody);


            if (cObj.Type == CustomWrapper<SimulationWrapper>.Type)
                return "Simulation";


            if (cObj.Type == CustomWrapper<ConstraintWrapper>.Type)
            {
                // A constraint's name comes from its CType. If the wrapper can't be obtained, or
                // its CType matches none of the cases below, the method falls through to the empty
                // string.
                var constraintWrapper = DynamicsCustomWrapper<ConstraintWrapper>.TryGetWrapper(cObj, false);
                if (constraintWrapper != null)
                {
                    if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.HINGE)
                        return "Hinge";

                    if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.PRISMATIC)
                        return "Prismatic";

                    if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.CYLINDRICAL)
                        return "CylindricalJoint";

                    if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.DISTANCE)
                        return "DistanceJoint";

                    if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.LOCK)
                        return "LockJoint";

                    if (constraintWrapper.CType == ConstraintWrapper.ConstraintType.BALL)
                        return "BallJoint";

                }
            }


            return "";

        }
        #endregion

        public static Direction Invert(this Direction dir)
        {
            // Multiplying by -1 gives a vector pointing the other way, and .Direction turns it
            // back into a unit Direction.
            return (dir * -1).Direction;
        }
    }
}
