/*
 * Stores a cable as a chain of equal-length segments and draws it. All per-segment state lives in
 * seven parallel lists on the wrapper, and the nested Segment type is only a cable-plus-index view
 * over those lists, so any segment object reads and writes the shared data directly. Segment
 * setters call Commit after each write, and UpdateRendering rebuilds the Rendering graphic from
 * the current positions and directions. Simulation frames arrive through PushTransform, which
 * either copies node poses into the lists or restores the initial pose, and NewInitialState copies
 * the current pose back into the initial lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using agxModel;
using SelsaTo.Extensibility;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SelsaTo.Wrappers.V1;

public class CableWrapper : DynamicsCustomWrapper<CableWrapper>
{
	/// <summary>
	/// A view onto one index of the cable's parallel lists; it holds no segment data of its own, so
	/// two Segment objects with the same index see the same values and can be created cheaply.
	/// </summary>
	private class Segment : ICableSegment
	{
		private int m_index;

		private CableWrapper m_cable;

		public CableWrapper CableWrapper => m_cable;

		public int Index => m_index;

		public Color Color
		{
			// A segment attached to a rigid body gets the dynamics color, one attached without a
			// body gets the static color, and a free segment is green.
			get
			{
				if (IsAttached)
				{
					if (RigidBody != null)
					{
						return RenderOverAllObjectsUtils.MOTION_CONTROL_DYNAMICS_COLOR;
					}
					return RenderOverAllObjectsUtils.MOTION_CONTROL_STATIC_COLOR;
				}
				return PIGMENT_GREEN;
			}
		}

		/// <summary>
		/// The initial values are the pose that PushTransform restores on the initial frame; each
		/// setter commits at once, so changing both position and direction commits twice.
		/// </summary>
		private Point InitialStartPosition
		{
			get
			{
				return m_cable.m_initialPositions[m_index];
			}
			set
			{
				m_cable.m_initialPositions[m_index] = value;
				m_cable.Commit();
			}
		}

		public Point StartPosition
		{
			get
			{
				return m_cable.m_positions[m_index];
			}
			set
			{
				m_cable.m_positions[m_index] = value;
				m_cable.Commit();
			}
		}

		/// <summary>
		/// Derived from the start point, the direction and the cable-wide segment length; for
		/// example, start (0,0,0), direction +X and length 0.1 give a mid point of (0.05,0,0) and
		/// an end point of (0.1,0,0).
		/// </summary>
		public Point MidPosition => StartPosition + Direction * (CableWrapper.SegmentLength / 2.0);

		public Point EndPosition => StartPosition + Direction * CableWrapper.SegmentLength;

		private Direction InitialDirection
		{
			get
			{
				return m_cable.m_initialDirections[m_index];
			}
			set
			{
				m_cable.m_initialDirections[m_index] = value;
				m_cable.Commit();
			}
		}

		public Direction Direction
		{
			get
			{
				return m_cable.m_directions[m_index];
			}
			private set
			{
				m_cable.m_directions[m_index] = value;
				m_cable.Commit();
			}
		}

		public bool IsAttached => AttachmentType != AttachmentType.None;

		/// <summary>
		/// The list stores the enum as an int, and the value is cast on both read and write.
		/// </summary>
		public AttachmentType AttachmentType
		{
			get
			{
				return (AttachmentType)m_cable.m_attachmentType[m_index];
			}
			set
			{
				m_cable.m_attachmentType[m_index] = (int)value;
				m_cable.Commit();
			}
		}

		public ICustomObject RigidBody
		{
			get
			{
				return m_cable.m_rigidBodies[m_index];
			}
			private set
			{
				SetRigidBody(value, commit: true);
			}
		}

		public Point RigidBodyWorldPosition
		{
			// Maps the stored body-local anchor into world space with the body's current transform
			// from the document's dynamics objects; UpdateRendering reads it only for attached
			// segments whose RigidBody is not null.
			get
			{
				RigidBodyWrapper rigidBodyWrapper = DynamicsCustomWrapper<RigidBodyWrapper>.TryGetWrapper(m_cable.m_rigidBodies[m_index], false);
				DynamicsObjects ds = StructureUtils.LoadDynamicsObjects(m_cable.Subject.Document);
				return rigidBodyWrapper.GetCurrentTransform(ds) * m_cable.m_rigidBodyRelativePositions[m_index];
			}
		}

		public Point RigidBodyRelativePosition
		{
			get
			{
				return m_cable.m_rigidBodyRelativePositions[m_index];
			}
			private set
			{
				m_cable.m_rigidBodyRelativePositions[m_index] = value;
				m_cable.Commit();
			}
		}

		public double Radius => m_cable.Radius;

		/// <summary>
		/// Wraps an existing index without checking it, so an index outside the lists fails only
		/// when a property is read.
		/// </summary>
		private Segment(CableWrapper cable, int index)
		{
			m_cable = cable;
			m_index = index;
		}

		/// <summary>
		/// Appends one entry to each of the seven lists, so the new index equals the previous
		/// count; the lists must grow together or an index would refer to mismatched data.
		/// </summary>
		private Segment(CableWrapper cable, PositionDirection positionDirection, Point localPosition, ICustomObject rigidBody)
		{
			m_cable = cable;
			m_index = m_cable.m_initialPositions.Count;
			m_cable.m_initialPositions.Add(positionDirection.Position);
			m_cable.m_initialDirections.Add(positionDirection.Direction);
			m_cable.m_positions.Add(positionDirection.Position);
			m_cable.m_directions.Add(positionDirection.Direction);
			m_cable.m_attachmentType.Add(0);
			m_cable.m_rigidBodyRelativePositions.Add(localPosition);
			m_cable.m_rigidBodies.Add(rigidBody);
			m_cable.Commit();
		}

		/// <summary>
		/// Returns null for a null cable; otherwise the segment is appended to the end of the cable
		/// with no body and the origin as its local anchor.
		/// </summary>
		public static Segment Create(CableWrapper cable, PositionDirection positionDirection)
		{
			if (cable != null)
			{
				return new Segment(cable, positionDirection, Point.Origin, null);
			}
			return null;
		}

		public static Segment Get(CableWrapper cable, int index)
		{
			return new Segment(cable, index);
		}

		/// <summary>
		/// On a cable with no segments this yields index -1, so callers check the count first, as
		/// ConvertToSpline does.
		/// </summary>
		public static Segment GetLast(CableWrapper cable)
		{
			return new Segment(cable, cable.m_positions.Count - 1);
		}

		/// <summary>
		/// A None type leaves the segment unchanged. With a body, the world point is stored in the
		/// body's local frame through the inverse of its current transform, so
		/// RigidBodyWorldPosition later follows the body; without a body the world point is stored
		/// as is. Each of the three setters commits separately before the rendering is rebuilt.
		/// </summary>
		public void AttachToRigidBody(Point worldPosition, RigidBodyWrapper rigidBody, AttachmentType attachmentType)
		{
			if (attachmentType != AttachmentType.None)
			{
				AttachmentType = attachmentType;
				if (rigidBody != null)
				{
					DynamicsObjects ds = StructureUtils.LoadDynamicsObjects(m_cable.Subject.Document);
					RigidBodyRelativePosition = rigidBody.GetCurrentTransform(ds).Inverse * worldPosition;
					RigidBody = rigidBody.Subject;
				}
				else
				{
					RigidBodyRelativePosition = worldPosition;
					RigidBody = null;
				}
				CableWrapper.UpdateRendering();
			}
		}

		/// <summary>
		/// Clears the type, anchor and body, committing after each, then redraws so the attachment
		/// markers disappear.
		/// </summary>
		public void RemoveAttachment()
		{
			AttachmentType = AttachmentType.None;
			RigidBodyRelativePosition = Point.Origin;
			RigidBody = null;
			CableWrapper.UpdateRendering();
		}

		/// <summary>
		/// Clears the body reference without committing; DynamicsObjectRemoved calls it before
		/// RemoveAttachment so that no redraw reaches a deleted body.
		/// </summary>
		public void NullifyRigidBody()
		{
			SetRigidBody(null, commit: false);
		}

		private void SetRigidBody(ICustomObject value, bool commit)
		{
			m_cable.m_rigidBodies[m_index] = value;
			if (commit)
			{
				m_cable.Commit();
			}
		}

		/// <summary>
		/// Compares against the initial-position count, which matches the other lists as long as
		/// they grow together.
		/// </summary>
		public bool IsLastSegment => m_index + 1 == m_cable.m_initialPositions.Count;

		/// <summary>
		/// Draws the segment at 0.6 of its radius in the attachment color; with depth testing off,
		/// the marker is not hidden by the surrounding cable mesh.
		/// </summary>
		public List<Graphic> CreateHoverGraphics()
		{
			List<Graphic> list = new List<Graphic>();
			GraphicStyle style = new GraphicStyle();
			style.EnableDepthBuffer = false;
			style.EnableCulling = true;
			style.FillColor = Color;
			list.Add(Graphic.Create(style, CreateSegmentGraphics(0.6)));
			return list;
		}

		/// <summary>
		/// Builds an opaque inner shell at 0.6 of the radius and a translucent outer shell (alpha
		/// 150) at 0.9 of the radius. It then wraps the same two graphics for the unselected,
		/// selected and preselected states, so the attachment marker shows in each of them.
		/// </summary>
		public List<Graphic> CreateSelectedGraphics(bool saving = false)
		{
			List<Graphic> list = new List<Graphic>();
			GraphicStyle style = new GraphicStyle();
			style.EnableDepthBuffer = false;
			style.EnableCulling = true;
			style.FillColor = Color;
			GraphicStyle innerStyle = style;
			style = new GraphicStyle();
			style.EnableDepthBuffer = false;
			style.EnableCulling = true;
			style.FillColor = Color.FromArgb(150, Color);
			GraphicStyle outerStyle = style;
			Graphic innerGraphic = Graphic.Create(innerStyle, CreateSegmentGraphics(0.6, saving));
			Graphic outerGraphic = Graphic.Create(outerStyle, CreateSegmentGraphics(0.9, saving));
			GraphicStyle showStyle = new GraphicStyle();
			showStyle.ShowWhen = ShowWhen.Unselected;
			list.Add(Graphic.Create(showStyle, (Primitive[])null, new Graphic[1] { innerGraphic }));
			list.Add(Graphic.Create(showStyle, (Primitive[])null, new Graphic[1] { outerGraphic }));
			showStyle = new GraphicStyle();
			showStyle.ShowWhen = ShowWhen.Selected;
			list.Add(Graphic.Create(showStyle, (Primitive[])null, new Graphic[1] { innerGraphic }));
			list.Add(Graphic.Create(showStyle, (Primitive[])null, new Graphic[1] { outerGraphic }));
			showStyle = new GraphicStyle();
			showStyle.ShowWhen = ShowWhen.Preselected;
			list.Add(Graphic.Create(showStyle, (Primitive[])null, new Graphic[1] { innerGraphic }));
			list.Add(Graphic.Create(showStyle, (Primitive[])null, new Graphic[1] { outerGraphic }));
			return list;
		}

		private Primitive[] CreateSegmentGraphics(double inflateRadius, bool saving = false)
		{
			return CableWrapper.CreateSegmentGraphics(StartPosition, Direction, CableWrapper.SegmentLength, Radius, inflateRadius, 1.0, saving);
		}

		/// <summary>
		/// On the initial frame the saved initial pose is restored. Otherwise the matching cable
		/// node from the simulation data supplies position and direction, and a missing node leaves
		/// the current pose unchanged. Each write commits.
		/// </summary>
		public void PushTransform(SimulationData simulationData, bool initialFrame)
		{
			if (initialFrame)
			{
				StartPosition = InitialStartPosition;
				Direction = InitialDirection;
			}
			else
			{
				Deformable1DNodeRef agxCableNode = simulationData.GetAgxCableNode(m_cable.Subject, m_index);
				if (agxCableNode != null)
				{
					StartPosition = ConversionUtils.ToPoint(agxCableNode.getPosition());
					Direction = ConversionUtils.ToDirection(agxCableNode.getDirection());
				}
			}
		}

		/// <summary>
		/// Copies the current pose into the initial lists so the next initial-frame PushTransform
		/// returns to it.
		/// </summary>
		public void NewInitialState()
		{
			InitialStartPosition = StartPosition;
			InitialDirection = Direction;
		}
	}

	/// <summary>
	/// The enumerable and the enumerator are the same object, since GetEnumerator returns this;
	/// each enumeration therefore needs a fresh instance, which the Segments property provides.
	/// </summary>
	private class SegmentEnumerable : IEnumerable<Segment>, IEnumerable, IEnumerator<Segment>, IDisposable, IEnumerator
	{
		private CableWrapper m_cable;

		private int m_current;

		/// <summary>
		/// A new Segment view is created on every read of Current.
		/// </summary>
		public Segment Current => Segment.Get(m_cable, m_current);

		object IEnumerator.Current => Current;

		public SegmentEnumerable(CableWrapper cable)
		{
			m_cable = cable;
			m_current = -1;
		}

		public IEnumerator<Segment> GetEnumerator()
		{
			return this;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool MoveNext()
		{
			// Reads the position count on every call, so segments appended during a loop are
			// visited too; the index starts at -1, so the first call moves to index 0.
			bool hasNext = m_current + 1 < m_cable.m_positions.Count;
			if (hasNext)
			{
				m_current++;
			}
			return hasNext;
		}

		public void Reset()
		{
			m_current = -1;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Mesh tessellation counts used by GetResolution: the lower one when saving, the higher one
	/// for display.
	/// </summary>
	private static readonly int SAVING_RESOLUTION = 4;

	private static readonly int RESOLUTION = 10;

	public static readonly Color PIGMENT_GREEN = Color.FromArgb(0, 165, 80);

	public static readonly Color UNSELECTED_COLOR = Color.FromArgb(28, 28, 36);

	public static readonly Color PRE_SELECTED_COLOR = Color.FromArgb(48, 48, 56);

	public static readonly Color PRIMARY_SELECTED_COLOR = Color.FromArgb(28, 66, 28);

	public static readonly Color SECONDARY_SELECTED_COLOR = Color.FromArgb(28, 28, 66);

	public static readonly double DEFAULT_RADIUS = 0.01;

	public static readonly double DEFAULT_MAX_SEGMENT_LENGTH = 0.1;

	public static readonly double DEFAULT_BREAK_POINT = double.PositiveInfinity;

	public static readonly double DEFAULT_POISSONS_RATIO = 0.333;

	public static readonly double DEFAULT_YIELD_POINT = double.PositiveInfinity;

	public static readonly double DEFAULT_YOUNGS_MODULUS = 2.1E+07;

	/// <summary>
	/// Shared by all cables and incremented once per new cable, so names get increasing suffixes
	/// starting at 1 across every cable created in this process.
	/// </summary>
	private static uint NAME_NUMBER = 1u;

	/// <summary>
	/// The four listed directions; the per-direction arrays below are indexed by the integer value
	/// of a CableDirection.
	/// </summary>
	public static readonly CableDirection[] EnabledCableDirections = new CableDirection[4]
	{
		CableDirection.Lateral,
		CableDirection.Vertical,
		CableDirection.Torsional,
		CableDirection.Tensile
	};

	private double m_radius;

	private double m_segmentLength;

	private double m_maxSegmentLength;

	/// <summary>
	/// Per-direction material values, indexed by (int)CableDirection and copied from the bulk
	/// properties at creation.
	/// </summary>
	private double[] m_breakPoint;

	private double[] m_poissonsRatio;

	private double[] m_yieldPoint;

	private double[] m_youngsModulus;

	/// <summary>
	/// Resolved lazily from m_materialName and not serialized, so it is looked up again after the
	/// object is restored.
	/// </summary>
	[global::System.NonSerialized]
	private Material m_material;

	private string m_materialName;

	[global::System.NonSerialized]
	private Box m_cachedBox = Box.Empty;

	/// <summary>
	/// Seven parallel lists with one entry per segment at the same index; the initial lists hold
	/// the restorable pose and the others hold the current pose.
	/// </summary>
	private List<Point> m_initialPositions;

	private List<Direction> m_initialDirections;

	private List<Point> m_positions;

	private List<Direction> m_directions;

	private List<int> m_attachmentType;

	private List<ICustomObject> m_rigidBodies;

	private List<Point> m_rigidBodyRelativePositions;

	/// <summary>
	/// Set by SelectSegment; not serialized.
	/// </summary>
	[global::System.NonSerialized]
	private ICableSegment m_selectedSegment;

	public static string DefaultDisplayName => Properties.Resources.DefaultCableName;

	public static global::System.Drawing.Image[] ImageList
	{
		get
		{
			global::System.Drawing.Bitmap[] result = new global::System.Drawing.Bitmap[1] { Properties.Resources.RigidBody16x16Image };
			return result;
		}
	}

	protected override bool IsAlive => base.IsAlive;

	public double Radius
	{
		get
		{
			return m_radius;
		}
		// Changing the radius commits and redraws at once, since every segment mesh uses it.
		set
		{
			m_radius = value;
			Commit();
			UpdateRendering();
		}
	}

	public double SegmentLength => m_segmentLength;

	public double MaxSegmentLength => m_maxSegmentLength;

	/// <summary>
	/// The per-direction getters and setters index the arrays directly; each setter commits, and an
	/// out-of-range direction throws.
	/// </summary>
	public double GetBreakPoint(CableDirection direction)
	{
		return m_breakPoint[(int)direction];
	}

	public void SetBreakPoint(double value, CableDirection direction)
	{
		m_breakPoint[(int)direction] = value;
		Commit();
	}

	public double GetPoissonsRatio(CableDirection direction)
	{
		return m_poissonsRatio[(int)direction];
	}

	public void SetPoissonsRatio(double value, CableDirection direction)
	{
		m_poissonsRatio[(int)direction] = value;
		Commit();
	}

	public double GetYieldPoint(CableDirection direction)
	{
		return m_yieldPoint[(int)direction];
	}

	public void SetYieldPoint(double value, CableDirection direction)
	{
		m_yieldPoint[(int)direction] = value;
		Commit();
	}

	public double GetYoungsModulus(CableDirection direction)
	{
		return m_youngsModulus[(int)direction];
	}

	public void SetYoungsModulus(double value, CableDirection direction)
	{
		m_youngsModulus[(int)direction] = value;
		Commit();
	}

	/// <summary>
	/// The default material name is not kept: the setter stores an empty name in its place, and the
	/// getter maps the empty name back to the default resource text.
	/// </summary>
	public string MaterialName
	{
		get
		{
			if (m_materialName == "")
			{
				return Properties.Resources.DefaultMaterialName;
			}
			return m_materialName;
		}
		set
		{
			if (value == Properties.Resources.DefaultMaterialName)
			{
				m_materialName = "";
			}
			else
			{
				m_materialName = value;
			}
			Commit();
		}
	}

	public Material Material
	{
		get
		{
			// Resolved on the first read by looking up the stored name in the document's
			// materials. A failed lookup leaves null, so the lookup is retried on each later read
			// until it succeeds.
			if (m_material == null && m_materialName != null && !MaterialManager.LoadMaterials(Subject.Document).TryGetValue(m_materialName, out m_material))
			{
				m_material = null;
			}
			return m_material;
		}
		set
		{
			m_material = value;
		}
	}

	public ICableSegment SelectedSegment => m_selectedSegment;

	/// <summary>
	/// Each read returns a new enumerator over the live lists.
	/// </summary>
	public IEnumerable<ICableSegment> Segments => new SegmentEnumerable(this);

	public static int GetResolution(bool saving)
	{
		if (saving)
		{
			return SAVING_RESOLUTION;
		}
		return RESOLUTION;
	}

	/// <summary>
	/// Allocates empty lists only; the radius, lengths, material name and per-direction arrays stay
	/// at their field defaults here.
	/// </summary>
	public CableWrapper(CustomObject cObj)
		: base(cObj)
	{
		m_initialPositions = new List<Point>();
		m_initialDirections = new List<Direction>();
		m_positions = new List<Point>();
		m_directions = new List<Direction>();
		m_attachmentType = new List<int>();
		m_rigidBodyRelativePositions = new List<Point>();
		m_rigidBodies = new List<ICustomObject>();
	}

	/// <summary>
	/// Initialize runs before the name, fields and lists are set. Each PositionDirection becomes
	/// one segment through Segment.Create, which commits per segment, and the rendering is built
	/// once before the final Commit.
	/// </summary>
	private CableWrapper(Part part, IList<PositionDirection> positionDirections, double radius, double segmentLength, double maxSegmentLength, BulkProperties bulkProperties)
		: base(part)
	{
		Initialize();
		// The name gets the shared counter's current value; for example, the first cable gets
		// suffix 1 and the counter moves to 2.
		Subject.Name = Properties.Resources.DefaultCableName + NAME_NUMBER++;
		m_radius = radius;
		m_segmentLength = segmentLength;
		m_maxSegmentLength = maxSegmentLength;
		// ToArray takes copies, so later edits to the bulk properties do not reach this cable.
		m_breakPoint = bulkProperties.BreakPoint.ToArray();
		m_poissonsRatio = bulkProperties.PoissonsRatio.ToArray();
		m_yieldPoint = bulkProperties.YieldPoint.ToArray();
		m_youngsModulus = bulkProperties.YoungsModulus.ToArray();
		m_materialName = "";
		m_initialPositions = new List<Point>();
		m_initialDirections = new List<Direction>();
		m_positions = new List<Point>();
		m_directions = new List<Direction>();
		m_attachmentType = new List<int>();
		m_rigidBodyRelativePositions = new List<Point>();
		m_rigidBodies = new List<ICustomObject>();
		foreach (PositionDirection positionDirection in positionDirections)
		{
			Segment.Create(this, positionDirection);
		}
		UpdateRendering();
		Commit();
	}

	public static CableWrapper Create(Part part, IList<PositionDirection> positionDirections, double radius, double segmentLength, double maxSegmentLength, BulkProperties bulkProperties)
	{
		return new CableWrapper(part, positionDirections, radius, segmentLength, maxSegmentLength, bulkProperties);
	}

	/// <summary>
	/// Needs at least two segments. The points are every segment start plus the last segment's end,
	/// so three segments give four points. A curve through them is created in the main part and the
	/// cable is deleted, all inside one task.
	/// </summary>
	public void ConvertToSpline()
	{
		if (m_positions.Count <= 1)
		{
			return;
		}
		// Copied before the task runs, so the curve uses the pose at the time of the call.
		List<Point> points = m_positions.ToList();
		points.Add(Segment.GetLast(this).EndPosition);
		SpaceClaimUtils.ExecuteTask(Properties.Resources.ConvertToSplineText, new Task(delegate
		{
			NurbsCurve curve = NurbsCurve.CreateThroughPoints(false, points, Accuracy.LinearResolution);
			DesignCurve.Create(Subject.Document.MainPart, CurveSegment.Create(curve));
			Delete();
		}), false);
	}

	public Box GetBoundingBox()
	{
		return m_cachedBox;
	}

	public override void UpdateWithCO(DynamicsObjects dos)
	{
		UpdateRendering();
	}

	/// <summary>
	/// Finds attached segments whose body has been deleted. Bodies are cleared on all of them
	/// before any attachment is removed, because RemoveAttachment redraws the whole cable, and the
	/// redraw reads RigidBodyWorldPosition for any attached segment that still holds a body.
	/// </summary>
	public void DynamicsObjectRemoved()
	{
		List<ICableSegment> list = new List<ICableSegment>();
		foreach (ICableSegment segment in Segments)
		{
			if (segment.IsAttached && segment.RigidBody != null && ((IDeletable)segment.RigidBody).IsDeleted)
			{
				list.Add(segment);
			}
		}
		foreach (ICableSegment item in list)
		{
			item.NullifyRigidBody();
		}
		foreach (ICableSegment item2 in list)
		{
			item2.RemoveAttachment();
		}
	}

	/// <summary>
	/// Scores each segment by the sum of distances from the point to its start and end, which is
	/// smallest near the segment; for example, a point at the midpoint of a segment of length 0.1
	/// scores 0.1. A strict less-than keeps the first of equal scores, and a cable with no segments
	/// stores and returns null.
	/// </summary>
	public ICableSegment SelectSegment(Point worldPosition)
	{
		ICableSegment segment = null;
		double minDistance = double.PositiveInfinity;
		foreach (ICableSegment candidate in Segments)
		{
			Vector offset = candidate.StartPosition - worldPosition;
			double magnitude = offset.Magnitude;
			offset = candidate.EndPosition - worldPosition;
			double distance = magnitude + offset.Magnitude;
			if (distance < minDistance)
			{
				minDistance = distance;
				segment = candidate;
			}
		}
		m_selectedSegment = segment;
		return segment;
	}

	public void NewInitialState()
	{
		foreach (Segment segment in Segments)
		{
			segment.NewInitialState();
		}
	}

	public void PushTransform(SimulationData simulationData, bool initialFrame)
	{
		// Moves every segment, then redraws once for the frame.
		foreach (Segment segment in Segments)
		{
			segment.PushTransform(simulationData, initialFrame);
		}
		UpdateRendering();
	}

	/// <summary>
	/// Builds a capsule: a cylinder from the start along the direction, plus a hemisphere at each
	/// end, with the start one facing backwards. The radius is scaled by inflateRadius and the
	/// length by inflateLength. For inflateLength 0.5 and length 0.1, the body is 0.05 long and
	/// starts 0.025 along the direction. Any inflateLength other than 1 replaces the caps with flat
	/// cones twice the linear resolution tall.
	/// </summary>
	public static Primitive[] CreateSegmentGraphics(Point position, Direction direction, double length, double radius, double inflateRadius = 1.0, double inflateLength = 1.0, bool saving = false)
	{
		length *= inflateLength;
		Point start = position + direction * (1.0 - inflateLength) * length;
		Point end = start + direction * length;
		radius *= inflateRadius;
		int resolution = GetResolution(saving);
		MeshPrimitive startCap = MeshPrimitive.CreateHemisphere(Frame.Create(start, -direction), resolution, resolution, radius);
		MeshPrimitive body = MeshPrimitive.CreateCylinder(Frame.Create(start, direction), resolution, radius, length);
		MeshPrimitive endCap = MeshPrimitive.CreateHemisphere(Frame.Create(end, direction), resolution, resolution, radius);
		if (inflateLength != 1.0)
		{
			startCap = MeshPrimitive.CreateCone(Frame.Create(start, -direction), resolution, radius, Accuracy.LinearResolution * 2.0);
			endCap = MeshPrimitive.CreateCone(Frame.Create(end, direction), resolution, radius, Accuracy.LinearResolution * 2.0);
		}
		Primitive[] result = new MeshPrimitive[3] { startCap, body, endCap };
		return result;
	}

	public void UpdateRendering(bool saving = false)
	{
		// Every segment mesh goes into one list, and that list is wrapped four times with a fill
		// color per selection state, so all segments share one color per state.
		List<Graphic> list = new List<Graphic>();
		GraphicStyle segmentStyle = new GraphicStyle();
		segmentStyle.EnableDepthBuffer = true;
		segmentStyle.EnableCulling = true;
		foreach (ICableSegment current in Segments)
		{
			Primitive[] array = CreateSegmentGraphics(current.StartPosition, current.Direction, SegmentLength, Radius, 1.0, 1.0, saving);
			list.Add(Graphic.Create(segmentStyle, array));
		}
		Color unselectedColor = UNSELECTED_COLOR;
		Color preSelectedColor = PRE_SELECTED_COLOR;
		Color primarySelectedColor = PRIMARY_SELECTED_COLOR;
		Color secondarySelectedColor = SECONDARY_SELECTED_COLOR;
		// When a material pair is selected, all four state colors become one highlight: material A
		// is checked before B, and a material in neither gets the no-match color.
		MaterialPairWrapper selectedMaterialPairWrapper = MaterialPairWrapper.SelectedMaterialPairWrapper;
		if (selectedMaterialPairWrapper != null)
		{
			if (selectedMaterialPairWrapper.HasMaterialA(Material))
			{
				Color materialAColor = RenderOverAllObjectsUtils.MATERIAL_A_COLOR;
				unselectedColor = (secondarySelectedColor = (primarySelectedColor = (preSelectedColor = materialAColor)));
			}
			else if (selectedMaterialPairWrapper.HasMaterialB(Material))
			{
				Color materialBColor = RenderOverAllObjectsUtils.MATERIAL_B_COLOR;
				unselectedColor = (secondarySelectedColor = (primarySelectedColor = (preSelectedColor = materialBColor)));
			}
			else
			{
				Color materialNoColor = RenderOverAllObjectsUtils.MATERIAL_NO_COLOR;
				unselectedColor = (secondarySelectedColor = (primarySelectedColor = (preSelectedColor = materialNoColor)));
			}
		}
		GraphicStyle style = new GraphicStyle();
		style.ShowWhen = ShowWhen.Unselected;
		style.FillColor = unselectedColor;
		Graphic unselectedGraphic = Graphic.Create(style, (Primitive[])null, list);
		style = new GraphicStyle();
		style.ShowWhen = ShowWhen.Preselected;
		style.FillColor = preSelectedColor;
		Graphic preSelectedGraphic = Graphic.Create(style, (Primitive[])null, list);
		style = new GraphicStyle();
		style.ShowWhen = ShowWhen.PrimarySelected;
		style.FillColor = primarySelectedColor;
		Graphic primarySelectedGraphic = Graphic.Create(style, (Primitive[])null, list);
		style = new GraphicStyle();
		style.ShowWhen = ShowWhen.SecondarySelected;
		style.FillColor = secondarySelectedColor;
		Graphic secondarySelectedGraphic = Graphic.Create(style, (Primitive[])null, list);
		List<Graphic> list2 = new Graphic[4] { unselectedGraphic, preSelectedGraphic, primarySelectedGraphic, secondarySelectedGraphic }.ToList();
		// Attachment markers are added only for attached segments; a segment attached without a
		// body gets only its markers and no connector line.
		foreach (Segment segment in Segments)
		{
			if (!segment.IsAttached)
			{
				continue;
			}
			if (segment.RigidBody == null)
			{
				list2.AddRange(segment.CreateSelectedGraphics(saving));
				continue;
			}
			Point midPosition = segment.MidPosition;
			Point rigidBodyWorldPosition = segment.RigidBodyWorldPosition;
			Vector offset = midPosition - rigidBodyWorldPosition;
			// A connector line from the segment middle to the body anchor is drawn only when they
			// are more than 1E-06 apart; it shows on preselection and, thicker, on selection.
			if (offset.Magnitude > 1E-06)
			{
				List<Primitive> list3 = new List<Primitive>();
				CurveSegment line = CurveSegment.Create(midPosition, rigidBodyWorldPosition);
				list3.Add(CurvePrimitive.Create(line));
				style = new GraphicStyle();
				style.ShowWhen = ShowWhen.Preselected;
				style.LineColor = PRIMARY_SELECTED_COLOR;
				list2.Add(Graphic.Create(style, list3));
				style = new GraphicStyle();
				style.ShowWhen = ShowWhen.Selected;
				style.LineWidth = 3f;
				style.LineColor = Color.FromArgb(28, 96, 28);
				list2.Add(Graphic.Create(style, list3));
			}
			list2.AddRange(segment.CreateSelectedGraphics(saving));
		}
		// Replaces the whole rendering on each call, with no style and an identity transform on
		// the top graphic.
		Rendering = Graphic.Create((GraphicStyle)null, (Primitive[])null, list2, Matrix.Identity);
	}
}
