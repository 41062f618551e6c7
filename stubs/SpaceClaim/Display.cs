// Stands in for the CAD host's API (SpaceClaim.Api.V251.Display): a plain graphics tree that keeps what it is given
// and draws nothing; written from the add-in's callers only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SpaceClaim.Api.V251.Geometry;
using Point = SpaceClaim.Api.V251.Geometry.Point;

namespace SpaceClaim.Api.V251.Display
{
    /// <summary>
    /// When a graphic is shown. Spelling variants of one state share its value.
    /// </summary>
    public enum ShowWhen
    {
        /// <summary>Always shown.</summary>
        Always,
        /// <summary>Shown in the normal state.</summary>
        Normal,
        /// <summary>Never shown.</summary>
        Hidden,
        /// <summary>Never shown.</summary>
        NEVER,
        /// <summary>Shown when selected.</summary>
        Selected,
        /// <summary>Same as Selected.</summary>
        SELECTED = Selected,
        /// <summary>Shown when selected.</summary>
        WhenSelected,
        /// <summary>Shown only when selected.</summary>
        OnlySelected,
        /// <summary>Shown when primarily selected.</summary>
        PrimarySelected,
        /// <summary>Shown when secondarily selected.</summary>
        SecondarySelected,
        /// <summary>Shown when not selected.</summary>
        Unselected,
        /// <summary>Shown when not selected.</summary>
        NotSelected,
        /// <summary>Shown when not selected.</summary>
        WhenNotSelected,
        /// <summary>Shown only when not selected.</summary>
        OnlyUnselected,
        /// <summary>Shown when preselected.</summary>
        Preselected,
        /// <summary>Same as Preselected.</summary>
        PRESELECTED = Preselected,
        /// <summary>Shown when preselected.</summary>
        Preselect,
        /// <summary>Shown only when preselected.</summary>
        OnlyPreSelected,
        /// <summary>Shown when the cursor is over it.</summary>
        RolledOver,
        /// <summary>Shown when the cursor is over it.</summary>
        WhenHovered,
        /// <summary>Shown when highlighted.</summary>
        Highlighted,
        /// <summary>Same as Highlighted.</summary>
        HIGHLIGHTED = Highlighted,
        /// <summary>Shown when highlighted directly.</summary>
        HighlightedDirectly,
        /// <summary>Shown when focused.</summary>
        Focused,
        /// <summary>Shown while the owner is active.</summary>
        WhenActive,
        /// <summary>Shown while the owner is inactive.</summary>
        WhenInactive,
        /// <summary>Shown over everything else.</summary>
        Overlay
    }

    /// <summary>
    /// How mesh edges are drawn.
    /// </summary>
    public enum MeshEdgeDisplay
    {
        /// <summary>The host's default.</summary>
        Default,
        /// <summary>Edges hidden.</summary>
        Hide,
        /// <summary>No edges.</summary>
        None
    }

    /// <summary>
    /// Where text is anchored at its location.
    /// </summary>
    public enum LocationPoint
    {
        /// <summary>Bottom left corner.</summary>
        BottomLeft,
        /// <summary>Middle of the top edge.</summary>
        TopMiddle
    }

    /// <summary>
    /// Drawing attributes of a graphic.
    /// </summary>
    public class GraphicStyle
    {
        /// <summary>Fill colour; null inherits it.</summary>
        public Color? FillColor { get; set; }

        /// <summary>Line colour.</summary>
        public Color LineColor { get; set; }

        /// <summary>Line width in pixels.</summary>
        public float LineWidth { get; set; } = 1;

        /// <summary>When the graphic is shown.</summary>
        public ShowWhen ShowWhen { get; set; } = ShowWhen.Always;

        /// <summary>Whether depth testing applies.</summary>
        public bool EnableDepthBuffer { get; set; } = true;

        /// <summary>Whether back faces are culled.</summary>
        public bool EnableCulling { get; set; }

        /// <summary>Whether sizes are in pixels.</summary>
        public bool IsPixelSpace { get; set; }

        /// <summary>Whether the graphic can be picked.</summary>
        public bool IsSelectable { get; set; } = true;

        /// <summary>Whether the graphic faces the viewer.</summary>
        public bool IsFlatOn { get; set; }
    }

    /// <summary>
    /// Something that can be drawn.
    /// </summary>
    public abstract class Primitive
    {
    }

    /// <summary>
    /// A position with a normal.
    /// </summary>
    public struct PositionNormal
    {
        /// <summary>Creates the pair.</summary>
        public PositionNormal(Point position, Direction normal)
        {
            Position = position;
            Normal = normal;
        }

        /// <summary>The position.</summary>
        public Point Position { get; }

        /// <summary>The normal.</summary>
        public Direction Normal { get; }
    }

    /// <summary>
    /// A position with a normal and texture parameters.
    /// </summary>
    public struct PositionNormalTextured
    {
        /// <summary>Creates the triple.</summary>
        public PositionNormalTextured(Point position, Direction normal, PointUV param)
        {
            Position = position;
            Normal = normal;
            Param = param;
        }

        /// <summary>The position.</summary>
        public Point Position { get; }

        /// <summary>The normal.</summary>
        public Direction Normal { get; }

        /// <summary>The texture parameters.</summary>
        public PointUV Param { get; }
    }

    /// <summary>
    /// A triangle as three vertex indices.
    /// </summary>
    public struct Facet
    {
        /// <summary>Creates the triangle.</summary>
        public Facet(int vertex0, int vertex1, int vertex2)
        {
            Vertex0 = vertex0;
            Vertex1 = vertex1;
            Vertex2 = vertex2;
        }

        /// <summary>First vertex index.</summary>
        public int Vertex0 { get; }

        /// <summary>Second vertex index.</summary>
        public int Vertex1 { get; }

        /// <summary>Third vertex index.</summary>
        public int Vertex2 { get; }
    }

    /// <summary>
    /// Triangles to draw.
    /// </summary>
    public sealed class MeshPrimitive : Primitive
    {
        private MeshPrimitive(IList<PositionNormal> vertices, IList<Facet> facets)
        {
            Vertices = vertices;
            Facets = facets;
        }

        /// <summary>The vertices.</summary>
        public IList<PositionNormal> Vertices { get; }

        /// <summary>The triangles.</summary>
        public IList<Facet> Facets { get; }

        /// <summary>Triangles from vertices and index triples.</summary>
        public static MeshPrimitive CreateFacets(IList<PositionNormal> vertices, IList<Facet> facets)
        {
            return new MeshPrimitive(vertices.ToList(), facets.ToList());
        }

        /// <summary>The side of a cylinder of the given radius and length along the frame's Z axis.</summary>
        public static MeshPrimitive CreateCylinder(Frame frame, int resolution, double radius, double length)
        {
            var vertices = new List<PositionNormal>();
            var facets = new List<Facet>();
            int n = Math.Max(3, resolution);
            for (int i = 0; i <= n; i++)
            {
                Direction normal = Radial(frame, 2 * Math.PI * i / n);
                vertices.Add(new PositionNormal(frame.Origin + normal * radius, normal));
                vertices.Add(new PositionNormal(frame.Origin + normal * radius + frame.DirZ * length, normal));
            }
            for (int i = 0; i < n; i++)
            {
                facets.Add(new Facet(2 * i, 2 * i + 2, 2 * i + 3));
                facets.Add(new Facet(2 * i, 2 * i + 3, 2 * i + 1));
            }
            return new MeshPrimitive(vertices, facets);
        }

        /// <summary>A cone with its base circle at the frame origin and its tip at the given height along Z.</summary>
        public static MeshPrimitive CreateCone(Frame frame, int resolution, double radius, double height)
        {
            var vertices = new List<PositionNormal> { new PositionNormal(frame.Origin + frame.DirZ * height, frame.DirZ) };
            var facets = new List<Facet>();
            int n = Math.Max(3, resolution);
            for (int i = 0; i < n; i++)
            {
                Direction normal = Radial(frame, 2 * Math.PI * i / n);
                vertices.Add(new PositionNormal(frame.Origin + normal * radius, normal));
            }
            for (int i = 1; i <= n; i++)
            {
                facets.Add(new Facet(0, i, i == n ? 1 : i + 1));
            }
            return new MeshPrimitive(vertices, facets);
        }

        /// <summary>The half sphere on the frame's +Z side.</summary>
        public static MeshPrimitive CreateHemisphere(Frame frame, int resolutionAround, int resolutionUp, double radius)
        {
            var vertices = new List<PositionNormal>();
            var facets = new List<Facet>();
            int n = Math.Max(3, resolutionAround), m = Math.Max(1, resolutionUp);
            for (int j = 0; j <= m; j++)
            {
                double elevation = Math.PI / 2 * j / m;
                for (int i = 0; i <= n; i++)
                {
                    Vector normal = Radial(frame, 2 * Math.PI * i / n).UnitVector * Math.Cos(elevation) + frame.DirZ.UnitVector * Math.Sin(elevation);
                    vertices.Add(new PositionNormal(frame.Origin + normal * radius, normal.Direction));
                }
            }
            for (int j = 0; j < m; j++)
            {
                for (int i = 0; i < n; i++)
                {
                    int a = j * (n + 1) + i, b = a + n + 1;
                    facets.Add(new Facet(a, a + 1, b + 1));
                    facets.Add(new Facet(a, b + 1, b));
                }
            }
            return new MeshPrimitive(vertices, facets);
        }

        private static Direction Radial(Frame frame, double angle)
        {
            return (frame.DirX * Math.Cos(angle) + frame.DirY * Math.Sin(angle)).Direction;
        }
    }

    /// <summary>
    /// A curve to draw.
    /// </summary>
    public sealed class CurvePrimitive : Primitive
    {
        private CurvePrimitive(ITrimmedCurve curve)
        {
            Curve = curve;
        }

        /// <summary>The curve.</summary>
        public ITrimmedCurve Curve { get; }

        /// <summary>Draws the bounded curve.</summary>
        public static CurvePrimitive Create(ITrimmedCurve curve)
        {
            return new CurvePrimitive(curve);
        }
    }

    /// <summary>
    /// Straight segments to draw.
    /// </summary>
    public sealed class LinePrimitive : Primitive
    {
        private LinePrimitive(IEnumerable<LineSegment> segments)
        {
            Segments = segments.ToList();
        }

        /// <summary>The segments.</summary>
        public IList<LineSegment> Segments { get; }

        /// <summary>Draws the segments.</summary>
        public static LinePrimitive Create(IEnumerable<LineSegment> segments)
        {
            return new LinePrimitive(segments);
        }

        /// <summary>Draws one segment.</summary>
        public static LinePrimitive Create(LineSegment segment)
        {
            return new LinePrimitive(new[] { segment });
        }
    }

    /// <summary>
    /// Text to draw at a location.
    /// </summary>
    public sealed class TextPrimitive : Primitive
    {
        private TextPrimitive(string text, LocationPoint anchor, Point location)
        {
            Text = text;
            Anchor = anchor;
            Location = location;
        }

        /// <summary>The text.</summary>
        public string Text { get; }

        /// <summary>Where the text is anchored.</summary>
        public LocationPoint Anchor { get; }

        /// <summary>The location.</summary>
        public Point Location { get; }

        /// <summary>Draws text anchored at the location.</summary>
        public static TextPrimitive Create(string text, LocationPoint anchor, Point location)
        {
            return new TextPrimitive(text, anchor, location);
        }
    }

    /// <summary>
    /// A node of the graphics tree: a style, primitives, children and a placement.
    /// </summary>
    public sealed class Graphic
    {
        private Graphic(GraphicStyle style, IEnumerable<Primitive> primitives, IEnumerable<Graphic> children, Matrix placement, MeshEdgeDisplay meshEdgeDisplay)
        {
            Style = style;
            Primitives = (primitives ?? Enumerable.Empty<Primitive>()).Where(p => p != null).ToList();
            Children = (children ?? Enumerable.Empty<Graphic>()).Where(g => g != null).ToList();
            Placement = placement ?? Matrix.Identity;
            MeshEdgeDisplay = meshEdgeDisplay;
        }

        /// <summary>The style; null inherits the parent's.</summary>
        public GraphicStyle Style { get; }

        /// <summary>The primitives.</summary>
        public IList<Primitive> Primitives { get; }

        /// <summary>The children.</summary>
        public IList<Graphic> Children { get; }

        /// <summary>The placement relative to the parent.</summary>
        public Matrix Placement { get; }

        /// <summary>How mesh edges are drawn.</summary>
        public MeshEdgeDisplay MeshEdgeDisplay { get; }

        /// <summary>Creates a graphic from a style, primitives, children and a placement (all optional).</summary>
        public static Graphic Create(GraphicStyle style, IEnumerable<Primitive> primitives, IEnumerable<Graphic> children = null, Matrix placementMatrix = null, MeshEdgeDisplay meshEdgeDisplay = MeshEdgeDisplay.Default)
        {
            return new Graphic(style, primitives, children, placementMatrix, meshEdgeDisplay);
        }

        /// <summary>Creates a graphic from a style, primitives and children.</summary>
        public static Graphic Create(GraphicStyle style, IEnumerable<Primitive> primitives, params Graphic[] children)
        {
            return new Graphic(style, primitives, children, null, MeshEdgeDisplay.Default);
        }

        /// <summary>Creates a graphic from a style and primitives.</summary>
        public static Graphic Create(GraphicStyle style, params Primitive[] primitives)
        {
            return new Graphic(style, primitives, null, null, MeshEdgeDisplay.Default);
        }
    }
}
