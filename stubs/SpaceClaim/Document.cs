// Stands in for the CAD host's API (SpaceClaim.Api.V251): the document tree of a CAD system - documents, parts,
// components with master objects and their occurrences, design bodies, faces, edges, meshes and curves, monikers,
// update states, materials and layers; written from the add-in's callers only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SpaceClaim.Api.V251
{
    /// <summary>
    /// Something that can be deleted.
    /// </summary>
    public interface IDeletable
    {
        /// <summary>True once deleted.</summary>
        bool IsDeleted { get; }
    }

    /// <summary>
    /// Something that belongs to a document.
    /// </summary>
    public interface IHasDocument
    {
        /// <summary>The document.</summary>
        Document Document { get; }
    }

    /// <summary>
    /// A context in which visibility and colour are asked (a window); null means the document itself.
    /// </summary>
    public interface IAppearanceContext
    {
    }

    /// <summary>
    /// An object of the document tree: a master object or an occurrence of one seen through components.
    /// </summary>
    public interface IDocObject : IDeletable, IHasDocument
    {
        /// <summary>The parent in the tree.</summary>
        IDocObject Parent { get; }

        /// <summary>The master object (the object itself for a master).</summary>
        DocObject Master { get; }

        /// <summary>The object's name.</summary>
        string Name { get; set; }

        /// <summary>A persistent reference to the object.</summary>
        Moniker<IDocObject> Moniker { get; }

        /// <summary>The nearest ancestor of type T, or null.</summary>
        T GetAncestor<T>() where T : class, IDocObject;
    }

    /// <summary>
    /// A part: the content of a document or of a component.
    /// </summary>
    public interface IPart : IDocObject
    {
        /// <summary>The master part.</summary>
        new Part Master { get; }

        /// <summary>The components.</summary>
        IList<IComponent> Components { get; }

        /// <summary>The custom objects.</summary>
        IList<ICustomObject> CustomObjects { get; }

        /// <summary>The design bodies.</summary>
        IList<IDesignBody> Bodies { get; }

        /// <summary>The design meshes.</summary>
        IList<IDesignMesh> Meshes { get; }

        /// <summary>The design curves.</summary>
        IList<IDesignCurve> Curves { get; }

        /// <summary>The mating conditions between the part's components.</summary>
        IList<IMatingCondition> MatingConditions { get; }

        /// <summary>All objects of type T below the part, through nested components.</summary>
        IList<T> GetDescendants<T>() where T : class, IDocObject;
    }

    /// <summary>
    /// A component: a placed use of a template part.
    /// </summary>
    public interface IComponent : IDocObject
    {
        /// <summary>The master component.</summary>
        new Component Master { get; }

        /// <summary>The original this object was derived from, or null.</summary>
        IComponent Original { get; }

        /// <summary>The part holding the component.</summary>
        new IPart Parent { get; }

        /// <summary>The template part as seen through this component.</summary>
        IPart Content { get; }
    }

    /// <summary>
    /// Something with mass properties.
    /// </summary>
    public interface IHasMassProperties
    {
        /// <summary>The mass properties for unit density.</summary>
        MassProperties MassProperties { get; }
    }

    /// <summary>
    /// A solid design body.
    /// </summary>
    public interface IDesignBody : IDocObject, IHasTrimmedSpace, IHasMassProperties
    {
        /// <summary>The master body.</summary>
        new DesignBody Master { get; }

        /// <summary>The original this object was derived from, or null.</summary>
        IDesignBody Original { get; }

        /// <summary>The part holding the body.</summary>
        new IPart Parent { get; }

        /// <summary>The faces.</summary>
        IList<IDesignFace> Faces { get; }

        /// <summary>The edges.</summary>
        IList<IDesignEdge> Edges { get; }

        /// <summary>Maps this object's coordinates to its master's.</summary>
        Matrix TransformToMaster { get; }

        /// <summary>Whether the body is shown in the context.</summary>
        bool IsVisible(IAppearanceContext context);
    }

    /// <summary>
    /// A face of a design body.
    /// </summary>
    public interface IDesignFace : IDocObject, IHasTrimmedSurface
    {
        /// <summary>The master face.</summary>
        new DesignFace Master { get; }

        /// <summary>The original this object was derived from, or null.</summary>
        IDesignFace Original { get; }

        /// <summary>The body.</summary>
        new IDesignBody Parent { get; }

        /// <summary>The bounding edges.</summary>
        IList<IDesignEdge> Edges { get; }

        /// <summary>The faces sharing an edge with this one.</summary>
        IList<IDesignFace> AdjacentFaces { get; }
    }

    /// <summary>
    /// An edge of a design body.
    /// </summary>
    public interface IDesignEdge : IDocObject, IHasTrimmedCurve
    {
        /// <summary>The master edge.</summary>
        new DesignEdge Master { get; }

        /// <summary>The original this object was derived from, or null.</summary>
        IDesignEdge Original { get; }

        /// <summary>The body.</summary>
        new IDesignBody Parent { get; }

        /// <summary>The faces meeting at the edge.</summary>
        IList<IDesignFace> Faces { get; }

        /// <summary>Maps this object's coordinates to its master's.</summary>
        Matrix TransformToMaster { get; }
    }

    /// <summary>
    /// A triangle-mesh body.
    /// </summary>
    public interface IDesignMesh : IDocObject
    {
        /// <summary>The master mesh body.</summary>
        new DesignMesh Master { get; }

        /// <summary>The part holding the mesh.</summary>
        new IPart Parent { get; }

        /// <summary>The mesh.</summary>
        Mesh Shape { get; }

        /// <summary>Maps this object's coordinates to its master's.</summary>
        Matrix TransformToMaster { get; }

        /// <summary>Whether the mesh is shown in the context.</summary>
        bool IsVisible(IAppearanceContext context);
    }

    /// <summary>
    /// A free curve of a part.
    /// </summary>
    public interface IDesignCurve : IDocObject, IHasTrimmedCurve
    {
        /// <summary>Deletes the (master) curve.</summary>
        void Delete();
    }

    /// <summary>
    /// A datum axis.
    /// </summary>
    public interface IDesignAxis : IDocObject
    {
        /// <summary>The bounded axis line.</summary>
        AxisShape Shape { get; }
    }

    /// <summary>
    /// The bounded line of a datum axis.
    /// </summary>
    public sealed class AxisShape
    {
        /// <summary>The line.</summary>
        public Line Geometry { get; }
    }

    /// <summary>
    /// A picked piece of a mesh (vertex, edge or triangle).
    /// </summary>
    public interface IDesignMeshTopology : IDocObject
    {
        /// <summary>The mesh topology.</summary>
        Topology Topology { get; }
    }

    /// <summary>
    /// A mating condition between components.
    /// </summary>
    public interface IMatingCondition
    {
        /// <summary>Whether the condition applies.</summary>
        bool IsEnabled { get; set; }
    }

    /// <summary>
    /// A change stamp; a new one is given on every change of an object.
    /// </summary>
    public sealed class UpdateState : IEquatable<UpdateState>
    {
        private static long s_counter;
        private readonly long m_value;

        private UpdateState(long value)
        {
            m_value = value;
        }

        /// <summary>The stamp of nothing.</summary>
        public static UpdateState Empty => new UpdateState(0);

        internal static UpdateState Next()
        {
            return new UpdateState(Interlocked.Increment(ref s_counter));
        }

        /// <summary>Reads a stamp written by ToString; Empty for anything else.</summary>
        public static UpdateState FromString(string text)
        {
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? new UpdateState(value) : Empty;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return m_value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Equal stamps.</summary>
        public bool Equals(UpdateState other)
        {
            return !ReferenceEquals(other, null) && other.m_value == m_value;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as UpdateState);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        /// <summary>Equal stamps (two nulls are equal).</summary>
        public static bool operator ==(UpdateState a, UpdateState b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        /// <summary>Different stamps.</summary>
        public static bool operator !=(UpdateState a, UpdateState b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// A persistent reference to a document object: the chain of components it is seen through and the master's id.
    /// </summary>
    public sealed class Moniker<T> : IEquatable<Moniker<T>> where T : class, IDocObject
    {
        private readonly string[] m_path;
        private readonly string m_refId;

        internal Moniker(string[] path, string refId)
        {
            m_path = path;
            m_refId = refId;
        }

        /// <summary>Reads a moniker written by ToString; null when the text is not one.</summary>
        public static Moniker<T> FromString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            string path = ReadAttribute(text, "path=\"");
            string refId = ReadAttribute(text, "refId=\"");
            if (path == null || string.IsNullOrEmpty(refId))
            {
                return null;
            }
            return new Moniker<T>(path.Length == 0 ? new string[0] : path.Split('/'), refId);
        }

        private static string ReadAttribute(string text, string key)
        {
            int start = text.IndexOf(key, StringComparison.Ordinal);
            if (start < 0)
            {
                return null;
            }
            start += key.Length;
            int end = text.IndexOf('"', start);
            return end < 0 ? null : text.Substring(start, end - start);
        }

        /// <summary>The object in the document, or null when it is not there (or not a T).</summary>
        public T Resolve(Document document)
        {
            DocObject master = DocObject.Find(m_refId);
            if (master == null || master.IsDeleted || document == null)
            {
                return null;
            }
            if (m_path.Length == 0)
            {
                return master.Document == document ? master as T : null;
            }
            Component first = DocObject.Find(m_path[0]) as Component;
            if (first == null || first.IsDeleted || first.Document != document)
            {
                return null;
            }
            IOccurrenceSource source = first;
            for (int i = 1; i < m_path.Length; i++)
            {
                Component next = DocObject.Find(m_path[i]) as Component;
                if (next == null || next.IsDeleted)
                {
                    return null;
                }
                source = source.GetOccurrence(next) as IOccurrenceSource;
                if (source == null)
                {
                    return null;
                }
            }
            return source.GetOccurrence(master) as T;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "<Moniker path=\"" + string.Join("/", m_path) + "\" refId=\"" + m_refId + "\" />";
        }

        /// <summary>Same path and id.</summary>
        public bool Equals(Moniker<T> other)
        {
            return !ReferenceEquals(other, null) && other.ToString() == ToString();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as Moniker<T>);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>Same path and id (two nulls are equal).</summary>
        public static bool operator ==(Moniker<T> a, Moniker<T> b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        /// <summary>Different path or id.</summary>
        public static bool operator !=(Moniker<T> a, Moniker<T> b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// Allows changes to a locked document while it is alive.
    /// </summary>
    public sealed class ModifyLockedDocumentBlock : IDisposable
    {
        [ThreadStatic]
        private static int s_depth;

        /// <summary>Opens the block.</summary>
        public ModifyLockedDocumentBlock()
        {
            s_depth++;
        }

        internal static bool IsActive => s_depth > 0;

        /// <summary>Closes the block.</summary>
        public void Dispose()
        {
            s_depth--;
        }
    }

    /// <summary>
    /// A master object of the document tree.
    /// </summary>
    public abstract class DocObject : IDocObject
    {
        private static readonly Dictionary<string, DocObject> s_objects = new Dictionary<string, DocObject>();
        private static long s_nextId;
        private string m_name;
        private bool m_isDeleted;

        internal DocObject(DocObject parent, string name)
        {
            MasterParent = parent;
            m_name = name ?? "";
            Id = Interlocked.Increment(ref s_nextId).ToString("x8", CultureInfo.InvariantCulture) + Guid.NewGuid().ToString("N").Substring(0, 8);
            UpdateState = UpdateState.Next();
            lock (s_objects)
            {
                s_objects[Id] = this;
            }
        }

        internal static DocObject Find(string id)
        {
            lock (s_objects)
            {
                return id != null && s_objects.TryGetValue(id, out DocObject obj) ? obj : null;
            }
        }

        internal string Id { get; }

        internal DocObject MasterParent { get; }

        internal virtual IEnumerable<DocObject> MasterChildren => Enumerable.Empty<DocObject>();

        /// <summary>The document holding the object.</summary>
        public virtual Document Document => MasterParent?.Document;

        /// <summary>True once deleted (or once the document was closed).</summary>
        public bool IsDeleted => m_isDeleted || (Document != null && Document.IsRemoved);

        /// <summary>The parent in the tree.</summary>
        public IDocObject Parent => MasterParent;

        /// <summary>The master object: the object itself.</summary>
        public DocObject Master => this;

        /// <summary>The object's name; setting it is a change.</summary>
        public virtual string Name
        {
            get => m_name;
            set
            {
                CheckModifiable();
                m_name = value ?? "";
                Touch();
            }
        }

        /// <summary>The change stamp.</summary>
        public UpdateState UpdateState { get; private set; }

        /// <summary>A persistent reference to the object.</summary>
        public Moniker<IDocObject> Moniker => new Moniker<IDocObject>(new string[0], Id);

        /// <summary>The nearest ancestor of type T, or null.</summary>
        public T GetAncestor<T>() where T : class, IDocObject
        {
            return FindAncestor<T>(this);
        }

        internal static T FindAncestor<T>(IDocObject obj) where T : class, IDocObject
        {
            for (IDocObject p = obj.Parent; p != null; p = p.Parent)
            {
                if (p is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Deletes the object and everything below it.</summary>
        internal void DeleteObject()
        {
            if (m_isDeleted)
            {
                return;
            }
            CheckModifiable();
            (MasterParent as Part)?.Remove(this);
            MarkDeleted();
            MasterParent?.Touch();
        }

        private void MarkDeleted()
        {
            m_isDeleted = true;
            foreach (DocObject child in MasterChildren.ToList())
            {
                child.MarkDeleted();
            }
        }

        /// <summary>Gives the object and its master ancestors a new change stamp.</summary>
        internal void Touch()
        {
            Touch(new HashSet<DocObject>());
        }

        internal virtual void Touch(HashSet<DocObject> done)
        {
            if (!done.Add(this))
            {
                return;
            }
            UpdateState = UpdateState.Next();
            MasterParent?.Touch(done);
        }

        /// <summary>Throws when the document is locked and no ModifyLockedDocumentBlock is open.</summary>
        internal void CheckModifiable()
        {
            Document.CheckModifiable(Document);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return GetType().Name + " '" + m_name + "'";
        }
    }

    /// <summary>
    /// A part: holds bodies, meshes, curves, components and custom objects.
    /// </summary>
    public sealed class Part : DocObject, IPart, ICustomObjectParentMaster
    {
        private readonly Document m_document;
        private readonly List<DesignBody> m_bodies = new List<DesignBody>();
        private readonly List<DesignMesh> m_meshes = new List<DesignMesh>();
        private readonly List<DesignCurve> m_curves = new List<DesignCurve>();
        private readonly List<Component> m_components = new List<Component>();
        private readonly List<CustomObject> m_customObjects = new List<CustomObject>();
        private readonly Dictionary<string, string> m_textAttributes = new Dictionary<string, string>();
        private readonly List<Component> m_usages = new List<Component>();

        internal Part(Document document, string name)
            : base(null, name)
        {
            m_document = document;
        }

        /// <summary>Creates a part in the document that components can use as their template.</summary>
        public static Part Create(Document document, string name)
        {
            Document.CheckModifiable(document);
            return new Part(document, name);
        }

        /// <inheritdoc/>
        public override Document Document => m_document;

        internal override IEnumerable<DocObject> MasterChildren =>
            m_bodies.Cast<DocObject>().Concat(m_meshes).Concat(m_curves).Concat(m_components).Concat(m_customObjects);

        /// <summary>The name shown for the part: the document's file name for a main part that shows it.</summary>
        public string DisplayName =>
            m_document != null && m_document.MainPart == this && m_document.MainPartDisplaysFileName && !string.IsNullOrEmpty(m_document.Path)
                ? System.IO.Path.GetFileNameWithoutExtension(m_document.Path)
                : Name;

        /// <summary>The part's material.</summary>
        public DocumentMaterial Material { get; }

        /// <summary>The design bodies.</summary>
        public IList<DesignBody> Bodies => m_bodies.AsReadOnly();

        /// <summary>The design meshes.</summary>
        public IList<DesignMesh> Meshes => m_meshes.AsReadOnly();

        /// <summary>The design curves.</summary>
        public IList<DesignCurve> Curves => m_curves.AsReadOnly();

        /// <summary>The components.</summary>
        public IList<Component> Components => m_components.AsReadOnly();

        /// <summary>The custom objects (an object shows once its wrapper has committed a state).</summary>
        public IList<CustomObject> CustomObjects => m_customObjects.Where(c => c.State != null).ToList().AsReadOnly();

        /// <summary>The mating conditions (this stand-in keeps none).</summary>
        public IList<IMatingCondition> MatingConditions => new List<IMatingCondition>().AsReadOnly();

        /// <summary>Sets a named text attribute.</summary>
        public void SetTextAttribute(string name, string value)
        {
            CheckModifiable();
            m_textAttributes[name] = value;
        }

        /// <summary>Reads a named text attribute.</summary>
        public bool TryGetTextAttribute(string name, out string value)
        {
            return m_textAttributes.TryGetValue(name, out value);
        }

        /// <summary>Removes a named text attribute.</summary>
        public void RemoveTextAttribute(string name)
        {
            CheckModifiable();
            m_textAttributes.Remove(name);
        }

        /// <summary>All objects of type T below the part, through nested components (not the part itself).</summary>
        public IList<T> GetDescendants<T>() where T : class, IDocObject
        {
            return Descendants(this, this).OfType<T>().ToList();
        }

        internal static IEnumerable<IDocObject> Descendants(IPart part, Part master)
        {
            foreach (IDocObject obj in part.Bodies.Cast<IDocObject>().Concat(part.Meshes).Concat(part.Curves).Concat(part.CustomObjects))
            {
                yield return obj;
                if (obj is IDesignBody body)
                {
                    foreach (IDocObject face in body.Faces)
                    {
                        yield return face;
                    }
                    foreach (IDocObject edge in body.Edges)
                    {
                        yield return edge;
                    }
                }
            }
            foreach (IComponent component in part.Components)
            {
                yield return component;
                if (component.Content != null && component.Content.Master != master)
                {
                    yield return component.Content;
                    foreach (IDocObject obj in Descendants(component.Content, master))
                    {
                        yield return obj;
                    }
                }
            }
        }

        internal void Add(DocObject obj)
        {
            switch (obj)
            {
                case DesignBody body: m_bodies.Add(body); break;
                case DesignMesh mesh: m_meshes.Add(mesh); break;
                case DesignCurve curve: m_curves.Add(curve); break;
                case Component component: m_components.Add(component); break;
                case CustomObject custom: m_customObjects.Add(custom); break;
            }
            Touch();
        }

        internal void Remove(DocObject obj)
        {
            m_bodies.Remove(obj as DesignBody);
            m_meshes.Remove(obj as DesignMesh);
            m_curves.Remove(obj as DesignCurve);
            m_components.Remove(obj as Component);
            m_customObjects.Remove(obj as CustomObject);
            if (obj is Component component)
            {
                component.Template.m_usages.Remove(component);
            }
        }

        internal void AddUsage(Component component)
        {
            m_usages.Add(component);
        }

        internal override void Touch(HashSet<DocObject> done)
        {
            if (done.Contains(this))
            {
                return;
            }
            base.Touch(done);
            foreach (Component usage in m_usages.ToList())
            {
                usage.Touch(done);
            }
        }

        /// <summary>The master object: the object itself.</summary>
        public new Part Master => this;

        IList<IComponent> IPart.Components => m_components.Cast<IComponent>().ToList().AsReadOnly();

        IList<ICustomObject> IPart.CustomObjects => CustomObjects.Cast<ICustomObject>().ToList().AsReadOnly();

        IList<IDesignBody> IPart.Bodies => m_bodies.Cast<IDesignBody>().ToList().AsReadOnly();

        IList<IDesignMesh> IPart.Meshes => m_meshes.Cast<IDesignMesh>().ToList().AsReadOnly();

        IList<IDesignCurve> IPart.Curves => m_curves.Cast<IDesignCurve>().ToList().AsReadOnly();
    }

    /// <summary>
    /// Gives occurrences of master objects of a component's template.
    /// </summary>
    internal interface IOccurrenceSource : IComponent
    {
        /// <summary>The occurrence of a master object of the template, one per master.</summary>
        IDocObject GetOccurrence(DocObject master);

        /// <summary>Maps template coordinates to the coordinates of the root part.</summary>
        Matrix PlacementToRoot { get; }

        /// <summary>The ids of the master components from the root down to this one.</summary>
        string[] Path { get; }
    }

    /// <summary>
    /// Keeps one occurrence per master for a component.
    /// </summary>
    internal sealed class OccurrenceCache
    {
        private readonly Dictionary<DocObject, IDocObject> m_occurrences = new Dictionary<DocObject, IDocObject>();

        internal IDocObject Get(IOccurrenceSource source, DocObject master)
        {
            if (master == null)
            {
                return null;
            }
            lock (m_occurrences)
            {
                return GetLocked(source, master);
            }
        }

        private IDocObject GetLocked(IOccurrenceSource source, DocObject master)
        {
            if (!m_occurrences.TryGetValue(master, out IDocObject occurrence))
            {
                switch (master)
                {
                    case Part part: occurrence = new PartOccurrence(source, part); break;
                    case Component component: occurrence = new ComponentOccurrence(source, component); break;
                    case DesignBody body: occurrence = new DesignBodyOccurrence(source, body); break;
                    case DesignFace face: occurrence = new DesignFaceOccurrence(source, face); break;
                    case DesignEdge edge: occurrence = new DesignEdgeOccurrence(source, edge); break;
                    case DesignMesh mesh: occurrence = new DesignMeshOccurrence(source, mesh); break;
                    case DesignCurve curve: occurrence = new DesignCurveOccurrence(source, curve); break;
                    case CustomObject custom: occurrence = new CustomObjectOccurrence(source, custom); break;
                    default: return null;
                }
                m_occurrences.Add(master, occurrence);
            }
            return occurrence;
        }
    }

    /// <summary>
    /// A placed use of a template part inside a part.
    /// </summary>
    public sealed class Component : DocObject, IOccurrenceSource
    {
        private readonly OccurrenceCache m_cache = new OccurrenceCache();
        private Matrix m_placement;

        private Component(Part parent, Part template, Matrix placement)
            : base(parent, template.Name)
        {
            Template = template;
            m_placement = placement ?? Matrix.Identity;
        }

        /// <summary>Places the template part in the parent part.</summary>
        public static Component Create(Part parent, Part template, Matrix placement = null)
        {
            parent.CheckModifiable();
            var component = new Component(parent, template, placement);
            template.AddUsage(component);
            parent.Add(component);
            return component;
        }

        /// <summary>The template part.</summary>
        public Part Template { get; }

        /// <summary>The placement of the template in the parent part; setting it is a change.</summary>
        public Matrix Placement
        {
            get => m_placement;
            set
            {
                CheckModifiable();
                m_placement = value ?? Matrix.Identity;
                Touch();
            }
        }

        /// <summary>The part holding the component.</summary>
        public new Part Parent => (Part)MasterParent;

        /// <summary>The template part as seen through this component.</summary>
        public IPart Content => (IPart)m_cache.Get(this, Template);

        /// <summary>The master object: the object itself.</summary>
        public new Component Master => this;

        IComponent IComponent.Original => null;

        IPart IComponent.Parent => Parent;

        IDocObject IOccurrenceSource.GetOccurrence(DocObject master) => m_cache.Get(this, master);

        Matrix IOccurrenceSource.PlacementToRoot => m_placement;

        string[] IOccurrenceSource.Path => new[] { Id };
    }

    /// <summary>
    /// A solid body of a part.
    /// </summary>
    public sealed class DesignBody : DocObject, IDesignBody
    {
        private readonly List<DesignFace> m_faces = new List<DesignFace>();
        private readonly List<DesignEdge> m_edges = new List<DesignEdge>();
        private Color? m_color;
        private bool m_isVisible = true;

        private DesignBody(Part parent, string name, Body shape)
            : base(parent, name)
        {
            Shape = shape;
            foreach (Face face in shape.Faces)
            {
                m_faces.Add(new DesignFace(this, face));
            }
            foreach (Edge edge in shape.Edges)
            {
                m_edges.Add(new DesignEdge(this, edge));
            }
        }

        /// <summary>Adds a body with the given shape to the part.</summary>
        public static DesignBody Create(Part parent, string name, Body shape)
        {
            parent.CheckModifiable();
            var body = new DesignBody(parent, name, shape);
            parent.Add(body);
            return body;
        }

        internal override IEnumerable<DocObject> MasterChildren => m_faces.Cast<DocObject>().Concat(m_edges);

        /// <summary>The solid.</summary>
        public Body Shape { get; }

        /// <summary>The part holding the body.</summary>
        public new Part Parent => (Part)MasterParent;

        /// <summary>The faces.</summary>
        public IList<DesignFace> Faces => m_faces.AsReadOnly();

        /// <summary>The edges.</summary>
        public IList<DesignEdge> Edges => m_edges.AsReadOnly();

        /// <summary>The layer the body is on.</summary>
        public Layer Layer { get; }

        /// <summary>The body's material.</summary>
        public DocumentMaterial Material { get; }

        /// <summary>The rendering material of the surface.</summary>
        public SurfaceMaterial SurfaceMaterial { get; }

        /// <summary>The mass properties for unit density.</summary>
        public MassProperties MassProperties => new MassProperties(Shape);

        /// <summary>The body's own colour, or null when it shows its layer's.</summary>
        public Color? GetColor(IAppearanceContext context)
        {
            return m_color;
        }

        /// <summary>Sets the body's own colour.</summary>
        public void SetColor(IAppearanceContext context, Color? color)
        {
            m_color = color;
        }

        /// <summary>Whether the body is shown.</summary>
        public bool IsVisible(IAppearanceContext context)
        {
            return m_isVisible;
        }

        /// <summary>The display tessellation of the given faces (all when null).</summary>
        public IDictionary<Face, FaceTessellation> GetTessellation(ICollection<Face> faces)
        {
            return Shape.GetTessellation(faces, null);
        }

        internal DesignFace FaceOf(Face face) => m_faces.FirstOrDefault(f => f.Shape == face);

        internal DesignEdge EdgeOf(Edge edge) => m_edges.FirstOrDefault(e => e.Shape == edge);

        /// <summary>The master object: the object itself.</summary>
        public new DesignBody Master => this;

        IDesignBody IDesignBody.Original => null;

        IPart IDesignBody.Parent => Parent;

        IList<IDesignFace> IDesignBody.Faces => m_faces.Cast<IDesignFace>().ToList().AsReadOnly();

        IList<IDesignEdge> IDesignBody.Edges => m_edges.Cast<IDesignEdge>().ToList().AsReadOnly();

        Matrix IDesignBody.TransformToMaster => Matrix.Identity;

        ITrimmedSpace IHasTrimmedSpace.Shape => Shape;
    }

    /// <summary>
    /// A face of a design body.
    /// </summary>
    public sealed class DesignFace : DocObject, IDesignFace
    {
        internal DesignFace(DesignBody parent, Face shape)
            : base(parent, "")
        {
            Shape = shape;
        }

        /// <summary>The face.</summary>
        public Face Shape { get; }

        /// <summary>The body.</summary>
        public new DesignBody Parent => (DesignBody)MasterParent;

        /// <summary>The bounding edges.</summary>
        public IList<DesignEdge> Edges => Shape.Edges.Select(e => Parent.EdgeOf(e)).ToList().AsReadOnly();

        /// <summary>The faces sharing an edge with this one.</summary>
        public IList<DesignFace> AdjacentFaces => Shape.AdjacentFaces.Select(f => Parent.FaceOf(f)).ToList().AsReadOnly();

        /// <summary>The master object: the object itself.</summary>
        public new DesignFace Master => this;

        IDesignFace IDesignFace.Original => null;

        IDesignBody IDesignFace.Parent => Parent;

        IList<IDesignEdge> IDesignFace.Edges => Edges.Cast<IDesignEdge>().ToList().AsReadOnly();

        IList<IDesignFace> IDesignFace.AdjacentFaces => AdjacentFaces.Cast<IDesignFace>().ToList().AsReadOnly();

        ITrimmedSurface IHasTrimmedSurface.Shape => Shape;
    }

    /// <summary>
    /// An edge of a design body.
    /// </summary>
    public sealed class DesignEdge : DocObject, IDesignEdge
    {
        internal DesignEdge(DesignBody parent, Edge shape)
            : base(parent, "")
        {
            Shape = shape;
        }

        /// <summary>The edge.</summary>
        public Edge Shape { get; }

        /// <summary>The body.</summary>
        public new DesignBody Parent => (DesignBody)MasterParent;

        /// <summary>The faces meeting at the edge.</summary>
        public IList<DesignFace> Faces => Shape.Faces.Select(f => Parent.FaceOf(f)).ToList().AsReadOnly();

        /// <summary>The master object: the object itself.</summary>
        public new DesignEdge Master => this;

        IDesignEdge IDesignEdge.Original => null;

        IDesignBody IDesignEdge.Parent => Parent;

        IList<IDesignFace> IDesignEdge.Faces => Faces.Cast<IDesignFace>().ToList().AsReadOnly();

        Matrix IDesignEdge.TransformToMaster => Matrix.Identity;

        ITrimmedCurve IHasTrimmedCurve.Shape => Shape;
    }

    /// <summary>
    /// A triangle-mesh body of a part.
    /// </summary>
    public sealed class DesignMesh : DocObject, IDesignMesh
    {
        private Color? m_color;
        private bool m_isVisible = true;

        private DesignMesh(Part parent, string name, Mesh shape)
            : base(parent, name)
        {
            Shape = shape;
        }

        /// <summary>The mesh.</summary>
        public Mesh Shape { get; }

        /// <summary>The part holding the mesh.</summary>
        public new Part Parent => (Part)MasterParent;

        /// <summary>The layer the mesh is on.</summary>
        public Layer Layer { get; }

        /// <summary>The mesh's own colour, or null when it shows its layer's.</summary>
        public Color? GetColor(IAppearanceContext context)
        {
            return m_color;
        }

        /// <summary>Sets the mesh's own colour.</summary>
        public void SetColor(IAppearanceContext context, Color? color)
        {
            m_color = color;
        }

        /// <summary>Whether the mesh is shown.</summary>
        public bool IsVisible(IAppearanceContext context)
        {
            return m_isVisible;
        }

        /// <summary>The master object: the object itself.</summary>
        public new DesignMesh Master => this;

        IPart IDesignMesh.Parent => Parent;

        Matrix IDesignMesh.TransformToMaster => Matrix.Identity;
    }

    /// <summary>
    /// A free curve of a part.
    /// </summary>
    public sealed class DesignCurve : DocObject, IDesignCurve
    {
        private DesignCurve(Part parent, CurveSegment shape)
            : base(parent, "Curve")
        {
            Shape = shape;
        }

        /// <summary>Adds a curve to the part.</summary>
        public static DesignCurve Create(Part parent, CurveSegment shape)
        {
            parent.CheckModifiable();
            var curve = new DesignCurve(parent, shape);
            parent.Add(curve);
            return curve;
        }

        /// <summary>The bounded curve.</summary>
        public CurveSegment Shape { get; }

        /// <summary>Deletes the curve.</summary>
        public void Delete()
        {
            DeleteObject();
        }

        ITrimmedCurve IHasTrimmedCurve.Shape => Shape;
    }

    /// <summary>
    /// A master object seen through a component: coordinates are those of the root part.
    /// </summary>
    internal abstract class Occurrence : IDocObject
    {
        protected Occurrence(IOccurrenceSource source, DocObject master)
        {
            Source = source;
            MasterObject = master;
        }

        internal IOccurrenceSource Source { get; }

        internal DocObject MasterObject { get; }

        public Document Document => Source.Document;

        public bool IsDeleted => MasterObject.IsDeleted || Source.IsDeleted;

        public virtual IDocObject Parent
        {
            get
            {
                DocObject parent = MasterObject.MasterParent;
                if (parent == null)
                {
                    return null;
                }
                return parent == Source.Master.Template ? Source.Content : Source.GetOccurrence(parent);
            }
        }

        public DocObject Master => MasterObject;

        public string Name
        {
            get => MasterObject.Name;
            set => MasterObject.Name = value;
        }

        public Moniker<IDocObject> Moniker => new Moniker<IDocObject>(Source.Path, MasterObject.Id);

        public Matrix TransformToMaster => Source.PlacementToRoot.Inverse;

        public T GetAncestor<T>() where T : class, IDocObject
        {
            return DocObject.FindAncestor<T>(this);
        }

        public override string ToString()
        {
            return "Occurrence of " + MasterObject;
        }
    }

    internal sealed class PartOccurrence : Occurrence, IPart
    {
        internal PartOccurrence(IOccurrenceSource source, Part master)
            : base(source, master)
        {
        }

        private Part PartMaster => (Part)MasterObject;

        public override IDocObject Parent => Source;

        Part IPart.Master => PartMaster;

        public IList<IComponent> Components => PartMaster.Components.Select(c => (IComponent)Source.GetOccurrence(c)).ToList().AsReadOnly();

        public IList<ICustomObject> CustomObjects => PartMaster.CustomObjects.Select(c => (ICustomObject)Source.GetOccurrence(c)).ToList().AsReadOnly();

        public IList<IDesignBody> Bodies => PartMaster.Bodies.Select(b => (IDesignBody)Source.GetOccurrence(b)).ToList().AsReadOnly();

        public IList<IDesignMesh> Meshes => PartMaster.Meshes.Select(m => (IDesignMesh)Source.GetOccurrence(m)).ToList().AsReadOnly();

        public IList<IDesignCurve> Curves => PartMaster.Curves.Select(c => (IDesignCurve)Source.GetOccurrence(c)).ToList().AsReadOnly();

        public IList<IMatingCondition> MatingConditions => PartMaster.MatingConditions;

        public IList<T> GetDescendants<T>() where T : class, IDocObject
        {
            return Part.Descendants(this, PartMaster).OfType<T>().ToList();
        }
    }

    internal sealed class ComponentOccurrence : Occurrence, IOccurrenceSource
    {
        private readonly OccurrenceCache m_cache = new OccurrenceCache();

        internal ComponentOccurrence(IOccurrenceSource source, Component master)
            : base(source, master)
        {
        }

        private Component ComponentMaster => (Component)MasterObject;

        Component IComponent.Master => ComponentMaster;

        IComponent IComponent.Original => null;

        IPart IComponent.Parent => (IPart)Parent;

        public IPart Content => (IPart)m_cache.Get(this, ComponentMaster.Template);

        IDocObject IOccurrenceSource.GetOccurrence(DocObject master) => m_cache.Get(this, master);

        Matrix IOccurrenceSource.PlacementToRoot => Source.PlacementToRoot * ComponentMaster.Placement;

        string[] IOccurrenceSource.Path => Source.Path.Concat(new[] { ComponentMaster.Id }).ToArray();
    }

    internal sealed class DesignBodyOccurrence : Occurrence, IDesignBody
    {
        private Body m_shape;
        private string m_shapeKey;

        internal DesignBodyOccurrence(IOccurrenceSource source, DesignBody master)
            : base(source, master)
        {
        }

        private DesignBody BodyMaster => (DesignBody)MasterObject;

        /// <summary>The master body moved into root coordinates (rebuilt when master or placement changes).</summary>
        internal Body Shape
        {
            get
            {
                Matrix placement = Source.PlacementToRoot;
                string key = BodyMaster.UpdateState + placement.ToString();
                if (m_shape == null || key != m_shapeKey)
                {
                    m_shape = BodyMaster.Shape.CreateTransformedCopy(placement);
                    m_shapeKey = key;
                }
                return m_shape;
            }
        }

        DesignBody IDesignBody.Master => BodyMaster;

        public IDesignBody Original => null;

        IPart IDesignBody.Parent => (IPart)Parent;

        public IList<IDesignFace> Faces => BodyMaster.Faces.Select(f => (IDesignFace)Source.GetOccurrence(f)).ToList().AsReadOnly();

        public IList<IDesignEdge> Edges => BodyMaster.Edges.Select(e => (IDesignEdge)Source.GetOccurrence(e)).ToList().AsReadOnly();

        public bool IsVisible(IAppearanceContext context) => BodyMaster.IsVisible(context);

        public MassProperties MassProperties => new MassProperties(Shape);

        ITrimmedSpace IHasTrimmedSpace.Shape => Shape;
    }

    internal sealed class DesignFaceOccurrence : Occurrence, IDesignFace
    {
        internal DesignFaceOccurrence(IOccurrenceSource source, DesignFace master)
            : base(source, master)
        {
        }

        private DesignFace FaceMaster => (DesignFace)MasterObject;

        private DesignBodyOccurrence Body => (DesignBodyOccurrence)Source.GetOccurrence(FaceMaster.Parent);

        DesignFace IDesignFace.Master => FaceMaster;

        public IDesignFace Original => null;

        IDesignBody IDesignFace.Parent => Body;

        public IList<IDesignEdge> Edges => FaceMaster.Edges.Select(e => (IDesignEdge)Source.GetOccurrence(e)).ToList().AsReadOnly();

        public IList<IDesignFace> AdjacentFaces => FaceMaster.AdjacentFaces.Select(f => (IDesignFace)Source.GetOccurrence(f)).ToList().AsReadOnly();

        ITrimmedSurface IHasTrimmedSurface.Shape => Body.Shape.Faces[FaceMaster.Shape.Index];
    }

    internal sealed class DesignEdgeOccurrence : Occurrence, IDesignEdge
    {
        internal DesignEdgeOccurrence(IOccurrenceSource source, DesignEdge master)
            : base(source, master)
        {
        }

        private DesignEdge EdgeMaster => (DesignEdge)MasterObject;

        private DesignBodyOccurrence Body => (DesignBodyOccurrence)Source.GetOccurrence(EdgeMaster.Parent);

        DesignEdge IDesignEdge.Master => EdgeMaster;

        public IDesignEdge Original => null;

        IDesignBody IDesignEdge.Parent => Body;

        public IList<IDesignFace> Faces => EdgeMaster.Faces.Select(f => (IDesignFace)Source.GetOccurrence(f)).ToList().AsReadOnly();

        ITrimmedCurve IHasTrimmedCurve.Shape => Body.Shape.Edges[EdgeMaster.Shape.Index];
    }

    internal sealed class DesignMeshOccurrence : Occurrence, IDesignMesh
    {
        private Mesh m_shape;
        private string m_shapeKey;

        internal DesignMeshOccurrence(IOccurrenceSource source, DesignMesh master)
            : base(source, master)
        {
        }

        private DesignMesh MeshMaster => (DesignMesh)MasterObject;

        DesignMesh IDesignMesh.Master => MeshMaster;

        IPart IDesignMesh.Parent => (IPart)Parent;

        public Mesh Shape
        {
            get
            {
                Matrix placement = Source.PlacementToRoot;
                string key = MeshMaster.UpdateState + placement.ToString();
                if (m_shape == null || key != m_shapeKey)
                {
                    m_shape = MeshMaster.Shape.CreateTransformedCopy(placement);
                    m_shapeKey = key;
                }
                return m_shape;
            }
        }

        public bool IsVisible(IAppearanceContext context) => MeshMaster.IsVisible(context);
    }

    internal sealed class DesignCurveOccurrence : Occurrence, IDesignCurve
    {
        internal DesignCurveOccurrence(IOccurrenceSource source, DesignCurve master)
            : base(source, master)
        {
        }

        private DesignCurve CurveMaster => (DesignCurve)MasterObject;

        public void Delete() => CurveMaster.Delete();

        ITrimmedCurve IHasTrimmedCurve.Shape => CurveMaster.Shape.CreateTransformedCopy(Source.PlacementToRoot);
    }

    /// <summary>
    /// Mass properties of a solid for unit density (mass equals volume).
    /// </summary>
    public sealed class MassProperties
    {
        private readonly Vector m_moments;

        internal MassProperties(Body body)
        {
            Mass = body.Volume;
            PrincipleAxes = body.PrincipalFrame;
            m_moments = body.PrincipalMoments;
        }

        /// <summary>The mass for unit density.</summary>
        public double Mass { get; }

        /// <summary>The principal axes, placed at the centre of mass.</summary>
        public Frame PrincipleAxes { get; }

        /// <summary>The inertia tensor about the frame's origin in the frame's axes.</summary>
        public double[,] GetInertiaTensor(Frame frame)
        {
            Vector[] q = { PrincipleAxes.DirX.UnitVector, PrincipleAxes.DirY.UnitVector, PrincipleAxes.DirZ.UnitVector };
            double[] m = { m_moments.X, m_moments.Y, m_moments.Z };
            Vector d = PrincipleAxes.Origin - frame.Origin;
            var world = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        sum += q[k][i] * m[k] * q[k][j];
                    }
                    // Parallel axis theorem: I_o = I_c + m (|d|^2 E - d d^T).
                    world[i, j] = sum + Mass * ((i == j ? Vector.Dot(d, d) : 0) - d[i] * d[j]);
                }
            }
            Vector[] f = { frame.DirX.UnitVector, frame.DirY.UnitVector, frame.DirZ.UnitVector };
            var result = new double[3, 3];
            for (int a = 0; a < 3; a++)
            {
                for (int b = 0; b < 3; b++)
                {
                    double sum = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            sum += f[a][i] * world[i, j] * f[b][j];
                        }
                    }
                    result[a, b] = sum;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// A layer with a display colour.
    /// </summary>
    public sealed class Layer
    {
        private readonly Color m_color;

        internal Layer(string name, Color color)
        {
            Name = name;
            m_color = color;
        }

        /// <summary>The name.</summary>
        public string Name { get; }

        /// <summary>The layer's colour.</summary>
        public Color? GetColor(IAppearanceContext context = null)
        {
            return m_color;
        }
    }

    /// <summary>
    /// A rendering material of a surface.
    /// </summary>
    public abstract class SurfaceMaterial
    {
        /// <summary>Texture rotation (radians).</summary>
        public double TextureAngle { get; }

        /// <summary>Texture offset along U.</summary>
        public double TextureOffsetU { get; }

        /// <summary>Texture offset along V.</summary>
        public double TextureOffsetV { get; }

        /// <summary>Texture scale along U.</summary>
        public double TextureScaleU { get; } = 1;

        /// <summary>Texture scale along V.</summary>
        public double TextureScaleV { get; } = 1;
    }

    /// <summary>
    /// A surface material from an image file.
    /// </summary>
    public sealed class TextureSurfaceMaterial : SurfaceMaterial
    {
        /// <summary>The image file.</summary>
        public string FileName { get; }
    }

    /// <summary>
    /// A surface material for the KeyShot renderer.
    /// </summary>
    public sealed class KeyShotSurfaceMaterial : SurfaceMaterial
    {
        /// <summary>The material description.</summary>
        public string Bip { get; }
    }

    /// <summary>
    /// A named property value of a material.
    /// </summary>
    public sealed class MaterialProperty
    {
        /// <summary>Creates the property.</summary>
        public MaterialProperty(string id, string name, double value, string units)
        {
            Id = id;
            Name = name;
            Value = value;
            Units = units;
        }

        /// <summary>The key.</summary>
        public string Id { get; }

        /// <summary>The display name.</summary>
        public string Name { get; }

        /// <summary>The value.</summary>
        public double Value { get; }

        /// <summary>The unit symbol of the value.</summary>
        public string Units { get; }
    }

    /// <summary>
    /// A material of the host's library.
    /// </summary>
    public sealed class LibraryMaterial
    {
        private LibraryMaterial(string name, double density)
        {
            Name = name;
            Density = density;
        }

        /// <summary>The library by name.</summary>
        public static IDictionary<string, LibraryMaterial> Library { get; } = new ReadOnlyDictionary<string, LibraryMaterial>(
            new[] { new LibraryMaterial("Steel", 7850), new LibraryMaterial("Aluminum", 2700), new LibraryMaterial("Copper", 8960), new LibraryMaterial("Rubber", 1100), new LibraryMaterial("Wood", 700) }
                .ToDictionary(m => m.Name));

        /// <summary>The name.</summary>
        public string Name { get; }

        /// <summary>The density (kg/m^3).</summary>
        public double Density { get; }
    }

    /// <summary>
    /// A material of a document.
    /// </summary>
    public sealed class DocumentMaterial : IDeletable
    {
        /// <summary>The key of the density property.</summary>
        internal const string DensityKey = "General.Density.Mass";

        private readonly Dictionary<string, MaterialProperty> m_properties = new Dictionary<string, MaterialProperty>();

        private DocumentMaterial(Document document, string name, double density)
        {
            Document = document;
            Name = name;
            Density = density;
        }

        /// <summary>Creates a material in the document (replacing one of the same name).</summary>
        public static DocumentMaterial Create(Document document, string name, double density)
        {
            Document.CheckModifiable(document);
            if (document.Materials.TryGetValue(name, out DocumentMaterial old))
            {
                old.IsDeleted = true;
            }
            var material = new DocumentMaterial(document, name, density);
            document.Materials[name] = material;
            return material;
        }

        /// <summary>Copies a library material into the document.</summary>
        public static DocumentMaterial Copy(Document document, LibraryMaterial material)
        {
            return Create(document, material.Name, material.Density);
        }

        /// <summary>The document.</summary>
        public Document Document { get; }

        /// <summary>The name.</summary>
        public string Name { get; }

        /// <summary>True once replaced or removed.</summary>
        public bool IsDeleted { get; private set; }

        /// <summary>The density (kg/m^3).</summary>
        public double Density
        {
            get => m_properties[DensityKey].Value;
            set => m_properties[DensityKey] = new MaterialProperty(DensityKey, "Density", value, "kg/m^3");
        }

        /// <summary>The property values by key.</summary>
        public IDictionary<string, MaterialProperty> Properties => m_properties;
    }

    /// <summary>
    /// A named value stored with a document.
    /// </summary>
    public sealed class CustomProperty
    {
        private readonly Document m_document;

        /// <summary>The name.</summary>
        public string Name { get; }

        /// <summary>The value.</summary>
        public object Value { get; }

        /// <summary>Removes the value from the document.</summary>
        public void Delete()
        {
            Document.CheckModifiable(m_document);
            m_document.CustomProperties.Remove(Name);
        }
    }

    /// <summary>
    /// Event data naming one object.
    /// </summary>
    public class SubjectEventArgs<T> : EventArgs
    {
        /// <summary>Creates the data.</summary>
        public SubjectEventArgs(T subject)
        {
            Subject = subject;
        }

        /// <summary>The object.</summary>
        public T Subject { get; }
    }

    /// <summary>
    /// What started a save.
    /// </summary>
    public enum SaveDocumentOriginator
    {
        /// <summary>A save command.</summary>
        UseCommand,
    }

    /// <summary>
    /// Event data of a save.
    /// </summary>
    public sealed class SaveDocumentEventArgs : EventArgs
    {
        /// <summary>The document.</summary>
        public Document Document { get; }

        /// <summary>The file.</summary>
        public string Path { get; }

        /// <summary>What started the save.</summary>
        public SaveDocumentOriginator Originator { get; }
    }

    /// <summary>
    /// Event data of a change to a document.
    /// </summary>
    public sealed class DocumentChangedEventArgs : EventArgs
    {
        /// <summary>Objects added.</summary>
        public IList<DocObject> AddedObjects { get; }

        /// <summary>Objects changed.</summary>
        public IList<DocObject> ChangedObjects { get; }
    }

    /// <summary>
    /// A document: a main part with everything in it, materials, units and its file.
    /// </summary>
    public sealed class Document
    {
        private static readonly List<Document> s_documents = new List<Document>();
        private static int s_count;

        private Document()
        {
            int number = Interlocked.Increment(ref s_count);
            MainPart = new Part(this, "Design" + number);
            Units = new Units();
            Layer = new Layer("Layer0", Color.FromArgb(143, 175, 143));
        }

        /// <summary>Creates a new, empty and complete document.</summary>
        public static Document Create()
        {
            var document = new Document();
            lock (s_documents)
            {
                s_documents.Add(document);
            }
            DocumentOpened?.Invoke(document, new SubjectEventArgs<Document>(document));
            document.IsComplete = true;
            DocumentCompleted?.Invoke(document, new SubjectEventArgs<Document>(document));
            return document;
        }

        /// <summary>Raised when a document has been opened.</summary>
        public static event EventHandler<SubjectEventArgs<Document>> DocumentOpened;

        /// <summary>Raised when a document has completed loading.</summary>
        public static event EventHandler<SubjectEventArgs<Document>> DocumentCompleted;

        /// <summary>Raised when a document has been closed.</summary>
        public static event EventHandler<SubjectEventArgs<Document>> DocumentClosed;

        /// <summary>Raised before a document is saved.</summary>
        public static event EventHandler<SaveDocumentEventArgs> DocumentSaving;

        /// <summary>Raised after a document was saved.</summary>
        public static event EventHandler<SaveDocumentEventArgs> DocumentSaved;

        /// <summary>The main part.</summary>
        public Part MainPart { get; }

        /// <summary>The file of the document; empty while unsaved.</summary>
        public string Path { get; } = "";

        /// <summary>Whether the main part shows the file name as its name.</summary>
        public bool MainPartDisplaysFileName { get; }

        /// <summary>Whether changes are refused (see ModifyLockedDocumentBlock).</summary>
        public bool IsLocked { get; set; }

        /// <summary>True once the document was closed.</summary>
        public bool IsRemoved { get; }

        /// <summary>True once the document has completed loading.</summary>
        public bool IsComplete { get; private set; }

        /// <summary>The units the document shows values in.</summary>
        public Units Units { get; }

        /// <summary>The materials by name.</summary>
        public IDictionary<string, DocumentMaterial> Materials { get; } = new Dictionary<string, DocumentMaterial>();

        /// <summary>Named values stored with the document.</summary>
        public IDictionary<string, CustomProperty> CustomProperties { get; } = new Dictionary<string, CustomProperty>();

        /// <summary>The default layer.</summary>
        public Layer Layer { get; }

        /// <summary>The other documents whose parts the main part uses through components.</summary>
        public ICollection<Document> GetReferencedDocuments(bool recursive)
        {
            var result = new List<Document>();
            var pending = new Queue<Part>();
            var seen = new HashSet<Part> { MainPart };
            pending.Enqueue(MainPart);
            while (pending.Count > 0)
            {
                foreach (Component component in pending.Dequeue().Components)
                {
                    Part template = component.Template;
                    if (!seen.Add(template))
                    {
                        continue;
                    }
                    if (template.Document != this && !result.Contains(template.Document))
                    {
                        result.Add(template.Document);
                    }
                    if (recursive || template.Document == this)
                    {
                        pending.Enqueue(template);
                    }
                }
            }
            return result;
        }

        internal static void CheckModifiable(Document document)
        {
            if (document != null && document.IsLocked && !ModifyLockedDocumentBlock.IsActive)
            {
                throw new InvalidOperationException("The document is locked.");
            }
        }
    }
}
