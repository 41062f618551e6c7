using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Gui;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Finds pairs of coaxial cylindrical faces on different rigid bodies, lists them in the
    /// detect-constraints panel and starts the DetectConstraintsTool over them, so the user can
    /// turn the candidates into joints.
    /// </summary>
    public class DetectConstraintsCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.DetectConstraints";

        private PanelTab m_tab;

        /// <summary>
        /// One candidate joint: the faces on each side that share an axis, and the joint made
        /// from them, if any.
        /// </summary>
        public class AxisInformation
        {
            /// <summary>Faces of the first body on the common axis.</summary>
            public List<IDesignFace> SolidA = new List<IDesignFace>();

            /// <summary>Faces of the second body on the common axis.</summary>
            public List<IDesignFace> SolidB = new List<IDesignFace>();

            /// <summary>The joint created for this candidate, or null.</summary>
            public ICustomObject Constraint { get; set; }

            /// <summary>True while the joint of this candidate exists.</summary>
            public bool HasConstraint
            {
                get { return SpaceClaimUtils.IsValid(Constraint); }
            }
        }

        public DetectConstraintsCapsule()
            : base(CommandName, () => Resources.DetectConstraintsText, Resources.DetectConstraintsImage, () => Resources.DetectConstraintsHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window window = Window.ActiveWindow;
            command.IsEnabled = window != null && SimulationController.IsCurrentActivated();
            command.IsChecked = window != null && window.ActiveTool is DetectConstraintsTool;
        }

        /// <summary>
        /// Detection runs on every execution, so the tool's refresh closes the tool and executes
        /// this command again to get a new candidate list.
        /// </summary>
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Window window = Window.ActiveWindow;
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (window == null || simulationController == null)
            {
                return;
            }

            DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(simulationController.Document);
            if (dos.RigidBodies.Count < 2)
            {
                Logger.WarnUser(simulationController, Resources.DetectConstraintFail_TooFewBodies);
                return;
            }

            List<AxisInformation> candidates = FindCandidates(dos);
            DetectConstraintsMenu menu = DetectConstraintsMenu.ShowMyDialog(candidates, dos);
            DetectConstraintsView view = DetectConstraintsView.GetDetectConstraintsView();
            view.SetMenu(menu);

            if (m_tab == null)
            {
                m_tab = PanelTab.Create(ModificationManager.DetectConstraintsPanelCapsule.Command, view, Panel.ToolProperties);
                if (view.Parent != null)
                {
                    view.Parent.SizeChanged += view.Parent_SizeChanged;
                }
            }
            else
            {
                m_tab.Activate();
            }

            window.SetTool(new DetectConstraintsTool(candidates, menu));
        }

        /// <summary>
        /// Leaves the detect-constraints tool, if it is the active one, and closes its panel.
        /// </summary>
        public void CloseTool()
        {
            Window window = Window.ActiveWindow;
            if (window != null && window.ActiveTool is DetectConstraintsTool)
            {
                SpaceClaimUtils.DisableTool();
            }
            m_tab?.Close();
            m_tab = null;
        }

        /// <summary>
        /// Tells whether two cylindrical faces can share one joint axis: their axes are parallel
        /// within DetectConstraintsTool.MaxAngle, their diameters differ by at most
        /// MaxDiameterDifferenceFactor of the larger one, and their axes lie within
        /// MaxAxialDistanceFactor of that diameter. With MatchOption.Segments the axis segments
        /// must also overlap by MinCylinderOverlapFactor of the shorter one. Mesh faces and faces
        /// that are not cylinders never match.
        /// </summary>
        public static bool CylindersMatch(DesignBodyMeshFace faceA, DesignBodyMeshFace faceB, SpaceClaimUtils.MatchOption option)
        {
            if (faceA == null || faceB == null || !faceA.IsBodyFace || !faceB.IsBodyFace)
            {
                return false;
            }
            Cylinder cylinderA = faceA.AsCylinder();
            Cylinder cylinderB = faceB.AsCylinder();
            if (cylinderA == null || cylinderB == null)
            {
                return false;
            }

            CylinderFace a = new CylinderFace(faceA.BodyFace, cylinderA);
            CylinderFace b = new CylinderFace(faceB.BodyFace, cylinderB);

            if (Math.Abs(Vector.Dot(a.UnitVector, b.UnitVector)) < DetectConstraintsTool.MaxAngleCos)
            {
                return false;
            }

            double diameterA = 2 * cylinderA.Radius;
            double diameterB = 2 * cylinderB.Radius;
            double maxDiameter = Math.Max(diameterA, diameterB);
            if (Math.Abs(diameterA - diameterB) > DetectConstraintsTool.MaxDiameterDifferenceFactor * maxDiameter)
            {
                return false;
            }

            double axialDistance = SpaceClaimUtils.ClosestDistanceBetweenLineSegs(a.StPoint, a.EnPoint, b.StPoint, b.EnPoint, option, option, 0.000001);
            if (axialDistance > DetectConstraintsTool.MaxAxialDistanceFactor * maxDiameter)
            {
                return false;
            }

            if (option == SpaceClaimUtils.MatchOption.Segments)
            {
                // Both segments are projected on the axis of A; the overlap is the common part of
                // the two parameter ranges.
                double startA = 0;
                double endA = (a.EnPoint - a.StPoint).Magnitude;
                double startB = Vector.Dot(b.StPoint - a.StPoint, a.UnitVector);
                double endB = Vector.Dot(b.EnPoint - a.StPoint, a.UnitVector);
                if (Vector.Dot(a.EnPoint - a.StPoint, a.UnitVector) < 0)
                {
                    startB = -startB;
                    endB = -endB;
                }
                double overlap = Math.Min(endA, Math.Max(startB, endB)) - Math.Max(startA, Math.Min(startB, endB));
                double shorter = Math.Min(endA, Math.Abs(endB - startB));
                if (overlap < DetectConstraintsTool.MinCylinderOverlapFactor * shorter)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches every cylindrical face of every enabled part against the faces of parts that
        /// belong to other rigid bodies. Faces that match the same counterpart are gathered in one
        /// candidate, so a cylinder split into several faces gives one joint.
        /// </summary>
        private static List<AxisInformation> FindCandidates(DynamicsObjects dos)
        {
            var faces = new List<KeyValuePair<IComponent, IDesignFace>>();
            foreach (var pair in dos.ICompToSubRigidBodies)
            {
                if (!pair.Value.GetHierarchicalEnable(dos))
                {
                    continue;
                }
                foreach (DesignBodyMesh bodyMesh in pair.Key.BodyMeshes())
                {
                    foreach (IDesignFace face in bodyMesh.BodyFaces)
                    {
                        if (face.Master.Shape.Geometry is Cylinder)
                        {
                            faces.Add(new KeyValuePair<IComponent, IDesignFace>(pair.Key, face));
                        }
                    }
                }
            }

            var candidates = new List<AxisInformation>();
            for (int i = 0; i < faces.Count; i++)
            {
                RigidBodyWrapper bodyA = dos.GetRigidBodyWrapperFromSubRigidBody(dos.ICompToSubRigidBodies[faces[i].Key]);
                for (int j = i + 1; j < faces.Count; j++)
                {
                    RigidBodyWrapper bodyB = dos.GetRigidBodyWrapperFromSubRigidBody(dos.ICompToSubRigidBodies[faces[j].Key]);
                    if (bodyA == bodyB)
                    {
                        continue;
                    }
                    IDesignFace faceA = faces[i].Value;
                    IDesignFace faceB = faces[j].Value;
                    if (!CylindersMatch(faceA.ToDesignBodyMeshFace(), faceB.ToDesignBodyMeshFace(), SpaceClaimUtils.MatchOption.Segments))
                    {
                        continue;
                    }

                    AxisInformation candidate = candidates.FirstOrDefault(c => c.SolidA.Contains(faceA) || c.SolidB.Contains(faceB));
                    if (candidate == null)
                    {
                        candidate = new AxisInformation();
                        candidate.Constraint = StructureUtils.GetSameConstraint(faceA, faces[j].Key, dos.Constraints);
                        candidates.Add(candidate);
                    }
                    if (!candidate.SolidA.Contains(faceA))
                    {
                        candidate.SolidA.Add(faceA);
                    }
                    if (!candidate.SolidB.Contains(faceB))
                    {
                        candidate.SolidB.Add(faceB);
                    }
                }
            }
            return candidates;
        }
    }
}
