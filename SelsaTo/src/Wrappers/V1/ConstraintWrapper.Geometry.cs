namespace SelsaTo.Wrappers.V1
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using SpaceClaim.Api.V251;
  using SpaceClaim.Api.V251.Extensibility;
  using SpaceClaim.Api.V251.Geometry;
  using SpaceClaim.Api.V251.Modeler;
  using Properties;

  public partial class ConstraintWrapper : DynamicsCustomWrapper<ConstraintWrapper>
  {
    public static string GenerateName(int type, DynamicsObjects dos)
    {
      // The counter is shared across calls and only grows. The call repeats until a name is not
      // already taken, so numbers can be skipped.
      m_numGenerated++;
      string s = NameFromType(type) + m_numGenerated.ToString();
      if (dos.HasConstraintName(s))
        return GenerateName(type, dos);
      return s;
    }

    public static bool IsGeneratedName(string name)
    {
      foreach (string s in NameList)
      {
        // The pattern is not anchored, so any name that contains a listed prefix followed by
        // digits matches.
        if (Regex.IsMatch(name, s + @"[0-9]+"))
          return true;
      }

      if (Regex.IsMatch(name, Resources.DefaultConstraintName + @"[0-9]+"))
        return true;
      return false;
    }

    /// <summary> Gets the base of the constraint </summary>
    public SubRigidBodyWrapper GetBaseNode(DynamicsObjects dos)
    {
      return dos.GetSubRigidBodyFromComponent(Base);
    }

    /// <summary> Gets the attachment of the constraint </summary>
    public SubRigidBodyWrapper GetAttachmentNode(DynamicsObjects dos)
    {
      if (Attachment != null)
        return dos.GetSubRigidBodyFromComponent(Attachment);
      return null;
    }

    /// <summary> Checks if any ancestor of our Designtofollow is deleted </summary>
    private bool IsDesignToFollowDeleted()
    {
      IDocObject docObject = DesignToFollow;
      while (docObject != null)
      {
        // Each ancestor has to be IDeletable. Otherwise the cast gives null and reading IsDeleted
        // throws.
        if ((docObject as IDeletable).IsDeleted)
          return true;
        docObject = docObject.Parent;
      }
      return false;
    }

    /// <summary> Context function to handle invalidation and deletion of constraints </summary>
    public override void UpdateWithCO(DynamicsObjects dos)
    {
      // Start off by determining updated validity
      bool alive = m_isAlive;

      // The checks run in order, and the first failure marks the constraint not alive. The
      // attachment hook check relies on the hooks existing.
      if (m_isInvalid
          || HasSameRigidParentRigidBody(dos)
          || !Base.IsValid() || !Base.Parent.IsValid())
      {
        alive = false;
      }
      else if ((Attachment != null && (Attachment.IsDeleted || Attachment.Parent.IsDeleted))
          || (Attachment == null && (m_attachedNodeMoniker != "")))
      {
        alive = false;
      }
      else if (DesignToFollow != null && IsDesignToFollowDeleted())
      {
        alive = false;
      }
      else if (!GetBaseHook(true).IsValid() || GetAttachHook(true) == null)
      {
        // This constraint is missing a base or attachment
        alive = false;
      }
      else if (!GetRigidBodyBase(dos).IsValid())
      {
        // RigidBodyBase has been deleted so this constraint is no longer valid
        alive = false;
      }

      if (alive)
      {
        // Only generate and update rendering if OK, reduces crashing
        if (!HasMovedFromOriginal)
          GenerateFromOriginal(dos, false /* Use HasMovedFromOriginal and persist angular / linear position XP setup */);

        // GenerateFromOriginal() can fail and set m_isInvalid, so double-check
        if (!m_isInvalid)
          UpdateRendering(dos, false, false /* Not first time rendering */);
        else
          alive = false;
      }

      // Set updated validity
      if (m_isAlive != alive)
      {
        m_isAlive = alive;
        // A commit happens only when liveness changes, which avoids a commit on every update.
        CommitWithoutDestroyingUpdateState();
      }
    }

    /// <summary> Help function to transform a line </summary>
    private static Line Transform(Line baseLine, Matrix transform)
    {
      Point p = transform * baseLine.Origin;
      Vector d = transform * (baseLine.Direction.UnitVector);
      return Line.Create(p, d.Direction);
    }

    /// <summary> Help function retrieving the point outside the body going in the given direction from the given origin </summary>
    private static Point GetOutsidePoint(Point origin, Direction direction, ITrimmedSpace body, double distance = 0.1)
    {
      // The step grows tenfold until the point leaves the body: 0.1, then 1, then 10, and so on.
      // The recursion never ends if the body contains every point along the ray.
      Point p = origin + (direction * distance);
      if (body.ContainsPoint(p))
          return GetOutsidePoint(origin, direction, body, distance * 10);
      return p;
    }

    /// <summary> Help function to find extreme point on axis, within bounds </summary>
    private static bool FindExtremePointOnLine(Point origin, Direction direction, out Point point, ITrimmedSpace body)
    {
      point = default(Point);
      if (!body.ContainsPoint(origin))
      {
        return false;
      }

      Point best = GetOutsidePoint(origin, direction, body);
      double distance = (best - origin).Magnitude / 2d;

      // Bisection: 18 halvings of the gap between an outside point and the origin narrow the
      // surface crossing to about 1/2^19 of the first gap, so the result stays just outside the
      // body.
      for (int j = 0; j < 18; j++)
      {
        Point current = best - (direction * distance);

        if (!body.ContainsPoint(current))
          best = current;

        distance /= 2d;
      }

      point = best;

      return true;
    }

    /// <summary> Help function to find extreme points on axis, within bounds </summary>
    private static bool FindExtremePointsOnLine(Point origin, Direction direction, out Point start, out Point end, ITrimmedSpace body)
    {
      start = default(Point);
      end = default(Point);

      Point pos;
      if (!FindExtremePointOnLine(origin, direction, out pos, body))
      {
        return false;
      }

      Point neg;
      if (!FindExtremePointOnLine(origin, -direction, out neg, body))
      {
        return false;
      }

      start = pos;
      end = neg;
      return true;
    }

    private static bool ArePointsOk(Point pA, Point pB)
    {
      // Points at most 1e7 apart and within 1e33 of the origin count as usable, which rejects
      // runaway results from the search.
      return ((pA - pB).Magnitude < 1e+07)
        && ((pA.Vector).Magnitude < (1e+33) && (pB.Vector).Magnitude < (1e+33)); // Something is really weird if greater...
    }

    /// <summary> Help function retreiving relevant points from a face attachment </summary>
    public static KeyValuePair<Point, Point> GetPointsFromFace(IDesignFace faceAttachment, out bool found, DynamicsObjects dos)
    {
      IComponent comparingComponent = faceAttachment.GetAncestor<IComponent>();
      Line axis = null;
      SubRigidBodyWrapper srb = dos.GetSubRigidBodyFromComponent(comparingComponent);
      bool ok = false;

      Cylinder cylinder = faceAttachment.Master.Shape.GetGeometry<Cylinder>();
      Cone cone = faceAttachment.Master.Shape.GetGeometry<Cone>();
      Torus torus = faceAttachment.Master.Shape.GetGeometry<Torus>();
      if (cylinder != null || cone != null || torus != null)
      {
        if (srb != null)
        {
          axis = (cylinder != null) ? cylinder.Axis : ((cone != null) ? cone.Axis : torus.Axis);
          ok = true;
          Matrix compositeMatrix = ConversionUtils.GetCompositePlacementMatrix(srb.Component);
          Line scAxis = Transform(axis, compositeMatrix); // Means that faces/edges are assumed relative to their body...

          // The face's V range gives the extent along the axis for cylinders, cones and tori,
          // evaluated on the transformed axis line.
          Interval interval = faceAttachment.Shape.BoxUV.RangeV;
          Point start = scAxis.Evaluate(interval.Start).Point;
          Point end = scAxis.Evaluate(interval.End).Point;
          // A zero-length V span falls through to the bisection search against the body below.
          if (start != end)
          {
            found = ArePointsOk(start, end);
            return new KeyValuePair<Point, Point>(start, end);
          }
        }
      }

      Sphere sphere = faceAttachment.Master.Shape.GetGeometry<Sphere>();
      if (sphere != null && srb != null)
      {
        // A sphere has no axis of its own, so its frame Y direction through the centre is used.
        axis = Line.Create(sphere.Frame.Origin, sphere.Frame.DirY);
        ok = true;
      }

      if (ok)
      {
        // Only reached with ok set, which happens only when srb is not null.
        Line scAxis = Transform(axis, ConversionUtils.GetCompositePlacementMatrix(srb.Component));

        Point pos;
        Point neg;
        if (FindExtremePointsOnLine(scAxis.Origin, scAxis.Direction, out pos, out neg, faceAttachment.Parent.Shape))
        {
          found = ArePointsOk(pos, neg);
          return new KeyValuePair<Point, Point>(pos, neg);
        }
        // If we get to here, then our attempt to clip to an intersection failed, so resort to guessing/screw it
        double epsilon = CONSTRAINT_EPSILON;
        // As a last resort a segment of length 2 * CONSTRAINT_EPSILON centred on the axis origin
        // is used.
        Point epsilonNeg = scAxis.Evaluate(-epsilon).Point;
        Point epsilonPos = scAxis.Evaluate(epsilon).Point;
        found = ArePointsOk(epsilonNeg, epsilonPos);
        return new KeyValuePair<Point, Point>(epsilonNeg, epsilonPos);
      }

      found = false;
      // When nothing is found, both points are the origin and found is false.
      return new KeyValuePair<Point, Point>(Point.Create(0, 0, 0), Point.Create(0, 0, 0));
    }

    /// <summary> Given a start, an end, sync status, flips if inappropriate but are not identical a second time </summary>
    private void SetStartAndEnd(Point start, Point end, bool firstSync)
    {
      // With no usable stored direction (start and end nearly equal), the current swap state is
      // applied as it is.
      if ((m_start - m_end).Magnitude > 1e-6)
      {
        Vector currentDir;
        if (m_swapped)
          currentDir = (m_start - m_end).Direction.UnitVector;
        else
          currentDir = (m_end - m_start).Direction.UnitVector;

        Vector newDir = (end - start).Direction.UnitVector;
        // Two unit vectors differ by a magnitude of 2 only when they point opposite ways, so the
        // swap toggles only for a reversed direction. The stored order is kept otherwise.
        if ((currentDir - newDir).Magnitude - 2 > -1e-6)
        {
          m_swapped = !m_swapped;
        }
      }

      if (m_swapped)
      {
        m_start = end;
        m_end = start;
      }
      else
      {
        m_start = start;
        m_end = end;
      }
    }

    /// <summary>Generates endpoints assuming DesignToFollow has been provided, otherwise it uses default values to generate for those constraints that do not inherently support endpoints (RevoluteJoint, PrisimaticJoint, etc.)</summary>
    public void GenerateFromOriginal(DynamicsObjects dos, bool doResetLinearAngularPosition)
    {
      try // Computation hiccups can happen; treat it silently
      {
        SimulationController controller = Controller;
        if (controller == null)
          return;

        bool firstSync = controller.FirstSyncInProgress;
        bool generatePoints = false;

        // If the DesignToFollow is not null, then we should try to use it to generate points
        Point startPoint, endPoint;
        GetDesignStartEnd(dos, out startPoint, out endPoint);

        // Coincident points give no axis direction, so nothing is stored and the constraint is
        // marked invalid below.
        if (!Accuracy.LengthIsZero((startPoint - endPoint).Magnitude))
        {
          if (Flipped)
          {
            if (m_type == ConstraintType.CYLINDRICAL || m_type == ConstraintType.PRISMATIC)
            {
              // A flipped sliding joint shifts both points by LinearPosition along the axis, so
              // the segment keeps its length.
              agx.Vec3 translation = ConversionUtils.ToAgxVector(((endPoint - startPoint).Direction) * LinearPosition);
              startPoint = ConversionUtils.ToPoint(ConversionUtils.ToVector(startPoint) + translation);
              endPoint = ConversionUtils.ToPoint(ConversionUtils.ToVector(endPoint) + translation);
            }
          }
          // SetStartAndEnd has to run before DuplicateStartEnd and ResetPositions so that both use
          // the possibly swapped order.
          SetStartAndEnd(startPoint, endPoint, firstSync);
          DuplicateStartEnd();

          if (doResetLinearAngularPosition)
          {
            ResetLinearAndAngularPosition();
          }
          ResetPositions(dos, false);

          generatePoints = true;
        }

        if (!generatePoints)
        { // We failed to be able to generate points from something or other (DesignToFollow is invalid or default generation wasn't possible....so delete)
          m_isInvalid = true;
        }
        else if (!firstSync)
        {
          CommitWithoutDestroyingUpdateState();
        }
      }
      catch (Exception)
      { // Computation hiccups can happen; treat it silently by making deletion block
        // Any failure marks the constraint invalid and re-runs the validity check, so it turns not
        // alive instead of keeping stale points.
        m_isInvalid = true;
        Commit();
        UpdateWithCO(dos);
      }
    }

    /// <summary> Gets the start and end point based on our type and the design we are to follow </summary>
    private void GetDesignStartEnd(DynamicsObjects dos, out Point startPoint, out Point endPoint)
    {
      startPoint = default(Point);
      endPoint = default(Point);

      // Casts to curve, face, and mesh
      IHasTrimmedCurve curveAttachment = DesignToFollow as IHasTrimmedCurve;
      IDesignFace faceAttachment = DesignToFollow as IDesignFace;
      IDesignMesh meshAttachment = DesignToFollow as IDesignMesh;

      if (curveAttachment != null) // Generate from curve sketching by the user, marking a pre-established axis
      {
        ITrimmedCurve trimmedCurve = curveAttachment.Shape;
        startPoint = trimmedCurve.StartPoint;
        endPoint = trimmedCurve.EndPoint;
        m_isReversed = trimmedCurve.IsReversed;

        // If we are a circle, get the axis and bounds directly (this can be applied to the above by making line from end to end)
        if (Accuracy.LengthIsZero((startPoint - endPoint).Magnitude))
        {
          Circle circle = trimmedCurve.GetGeometry<Circle>();
          if (circle != null)
          {
            startPoint = circle.Axis.Origin;
            endPoint = circle.Axis.Origin + (circle.Axis.Direction.UnitVector);
          }
        }
      }
      else if (faceAttachment != null) // Generate from face by marking a pre-established axis from full geoemtry
      {
        bool found;
        var points = GetPointsFromFace(faceAttachment, out found, dos);
        if (found)
        {
          startPoint = points.Key;
          endPoint = points.Value;
        }
      }
      else if (meshAttachment != null) // Generate from mesh edge to use a predetermined encasing axis
      {
        Mesh mesh = meshAttachment.Shape;
        // The stored edge index may be past the end of a changed mesh, and then the points stay at
        // their defaults.
        if (mesh != null && mesh.Edges.Count > m_meshEdgeIndex)
        {
          MeshEdge edge = mesh.Edges[m_meshEdgeIndex];
          if (edge.Vertices.Count >= 2)
          {
            startPoint = edge.Vertices[0].Position;
            endPoint = edge.Vertices[1].Position;
          }
        }
      }
    }

    public static Matrix GetTransformationFromPoints(Point start, Point end, double offset, RigidBodyWrapper rb)
    {
      Matrix fromPointsMatrix = GetTransformationFromPointsWithoutBody(start, end, offset);

      return ((rb != null) ? rb.InitialToCurrent : Matrix.Identity) * fromPointsMatrix;
    }

    /// <summary> Gets the position matrix for a linear move, translating along local (W.R.T. Base body) X axis </summary>
    public Matrix GetLinearPositionTranslationMatrix()
    {
      if ((CType == ConstraintType.PRISMATIC) || (CType == ConstraintType.CYLINDRICAL))
      {
        // The matrix is inverted so the shape moves back by LinearPosition along the start-to-end
        // direction.
        return Matrix.CreateTranslation((m_end.Vector - m_start.Vector).Direction * LinearPosition).Inverse;
      }
      else
        return Matrix.Identity;
    }

    /// <summary> Gets the position matrix for an angular move, translating along local (W.R.T. Base body) X axis </summary>
    public Matrix GetAngularPositionRotationMatrix(Matrix transformation)
    {
      if ((CType == ConstraintType.HINGE) || (CType == ConstraintType.CYLINDRICAL))
      {
        Matrix toOrigin = Matrix.CreateTranslation(transformation.Translation);
        Matrix angularPositionRotationMatrix = ConversionUtils.ConvertQuatToMatrix(
          agx.Quat.rotate(-AngularPosition, ConversionUtils.ToAgxVector((m_end.Vector - m_start.Vector).Direction)));
        // Rotation happens about the transformation's own translation point: move there, rotate by
        // -AngularPosition about the joint axis, then move back.
        return toOrigin * angularPositionRotationMatrix * toOrigin.Inverse;
      }
      else
        return Matrix.Identity;
    }

    public static Matrix GetTransformationFromPointsWithoutBody(Point start, Point end, double offset)
    {
      // The offset is a fraction of the segment from start, so 0 places the frame at start and 1
      // at end.
      Matrix translationToStart = Matrix.CreateTranslation(start.Vector + (end.Vector - start.Vector) * offset);

      Vector dir = Vector.Create(0, 0, -1);
      Vector fromEnd = start.Vector - end.Vector;
      Vector flatFromEnd = Vector.Create(fromEnd.X, fromEnd.Y, 0);
      Matrix firstMatrix;
      // For a vertical axis the horizontal part is zero and has no direction, so the first
      // rotation is skipped.
      if (Accuracy.LengthIsZero(flatFromEnd.Magnitude))
        firstMatrix = Matrix.Identity;
      else
        firstMatrix = ConversionUtils.ConvertQuatToMatrix(
            agx.Quat.rotate(ConversionUtils.ConvertVector(dir), ConversionUtils.ConvertVector(flatFromEnd / flatFromEnd.Magnitude)));

      // The first rotation turns -Z toward the axis's horizontal direction, and the second tilts
      // it onto the full start-minus-end direction. Coincident start and end divide by a zero
      // magnitude here.
      Matrix secondMatrix = ConversionUtils.ConvertQuatToMatrix(
          agx.Quat.rotate(ConversionUtils.ConvertVector(firstMatrix * dir), ConversionUtils.ConvertVector(fromEnd / fromEnd.Magnitude)));

      // Transforms apply right to left: both rotations first, then the move to the point at the
      // given fraction along the segment. For example, offset 0.5 gives the midpoint.
      return translationToStart * secondMatrix * firstMatrix;
    }

    public bool HasSameRigidParentRigidBody(DynamicsObjects dos)
    {
      if (Attachment == null)
        return false;
      SubRigidBodyWrapper baseSRB = dos.GetSubRigidBodyFromComponent(Base);
      if (baseSRB != null)
      {
        SubRigidBodyWrapper attachmentSRB = dos.GetSubRigidBodyFromComponent(Attachment);
        if (attachmentSRB != null)
        {
          RigidBodyWrapper rbBase = dos.GetRigidBodyWrapperFromSubRigidBody(baseSRB);
          RigidBodyWrapper rbAttachment = dos.GetRigidBodyWrapperFromSubRigidBody(attachmentSRB);
          if (rbBase == null || rbAttachment == null)
            return false;
          CustomObject rigidParentBase = rbBase.Subject;
          // A deleted rigid body on either side is treated the same as sharing one rigid body,
          // which makes the constraint invalid.
          return rigidParentBase.IsDeleted || rbAttachment.Subject.IsDeleted || rigidParentBase == rbAttachment.Subject;
        }
      }
      return false;
    }

    public Matrix GetTransformation(DynamicsObjects dos = null)
    {
      // A null dos gives a transform with no rigid body motion applied.
      RigidBodyWrapper rb = dos == null ? null : GetRigidBodyBase(dos);
      return GetTransformationFromPoints(m_start, m_end, 0.5, rb);
    }

    public void UpdateStartEnd()
    {
      m_start = m_tempStart;
      m_end = m_tempEnd;
    }

    public void UpdateHooks()
    {
      DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(Subject.Document);
      UpdateRendering(dos, true, false);
    }
  }
}
