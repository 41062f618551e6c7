// Stands in for the CAD host's API (SpaceClaim.Api.V251): custom objects that add-ins keep in a document, and the
// wrapper base whose state is kept in the custom object on Commit and handed back by GetWrapper; written from the
// add-in's callers only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;

namespace SpaceClaim.Api.V251
{
    /// <summary>
    /// Something that can hold custom objects (a part).
    /// </summary>
    public interface ICustomObjectParentMaster
    {
    }

    /// <summary>
    /// A custom object, master or occurrence.
    /// </summary>
    public interface ICustomObject : IDocObject
    {
        /// <summary>The master custom object.</summary>
        new CustomObject Master { get; }

        /// <summary>The wrapper type the object belongs to.</summary>
        string Type { get; }

        /// <summary>The object as a document object.</summary>
        IDocObject DocObject { get; }

        /// <summary>Deletes the (master) object.</summary>
        void Delete();

        /// <summary>Shows or hides the object; null restores the default (shown).</summary>
        void SetVisibility(IAppearanceContext context, bool? visible);
    }

    /// <summary>
    /// Which transformations a custom object accepts when moved.
    /// </summary>
    [Flags]
    public enum Transformations
    {
        /// <summary>None.</summary>
        None = 0,
        /// <summary>Translation.</summary>
        Translate = 1,
        /// <summary>Same as Translate.</summary>
        Translation = Translate,
        /// <summary>Rotation.</summary>
        Rotate = 2,
        /// <summary>Scaling.</summary>
        Scale = 4,
        /// <summary>Translation, rotation and scaling.</summary>
        All = Translate | Rotate | Scale,
        /// <summary>All of them, relative to the parent.</summary>
        AllParentRelative = All | 8
    }

    /// <summary>
    /// The image indices shown for an object in the structure tree.
    /// </summary>
    public sealed class DisplayImage
    {
        /// <summary>Creates the pair of image indices.</summary>
        public DisplayImage(int imageIndex, int selectedImageIndex)
        {
            ImageIndex = imageIndex;
            SelectedImageIndex = selectedImageIndex;
        }

        /// <summary>Image index when not selected.</summary>
        public int ImageIndex { get; }

        /// <summary>Image index when selected.</summary>
        public int SelectedImageIndex { get; }
    }

    /// <summary>
    /// An add-in object stored in a part; its state is the committed state of its wrapper.
    /// </summary>
    public sealed class CustomObject : DocObject, ICustomObject
    {
        private bool m_isVisible = true;

        internal CustomObject(Part parent, string type)
            : base(parent, type)
        {
            Type = type;
        }

        /// <summary>The wrapper type the object belongs to.</summary>
        public string Type { get; }

        /// <summary>The part holding the object.</summary>
        public new Part Parent => (Part)MasterParent;

        /// <summary>The committed wrapper state.</summary>
        internal CustomWrapper State { get; set; }

        /// <summary>The wrapper that created the object, read as its state until the first commit.</summary>
        internal CustomWrapper Creator { get; set; }

        /// <summary>The graphic the wrapper gave the object.</summary>
        internal Graphic Rendering { get; set; }

        /// <summary>The tree images the wrapper gave the object.</summary>
        internal DisplayImage DisplayImage { get; set; }

        /// <summary>Deletes the object.</summary>
        public void Delete()
        {
            DeleteObject();
        }

        /// <summary>Whether the object is shown.</summary>
        public bool IsVisible(IAppearanceContext context)
        {
            return m_isVisible;
        }

        /// <summary>Shows or hides the object; null restores the default (shown).</summary>
        public void SetVisibility(IAppearanceContext context, bool? visible)
        {
            m_isVisible = visible ?? true;
        }

        /// <summary>The occurrence of the object seen through the component, or null when the component does not show it.</summary>
        public ICustomObject GetOccurrence(IComponent component)
        {
            return (component as IOccurrenceSource)?.GetOccurrence(this) as ICustomObject;
        }

        /// <summary>The object's wrapper as T; null when the object belongs to another wrapper type.</summary>
        public T GetWrapper<T>() where T : CustomWrapper<T>
        {
            return TryGetWrapper<T>();
        }

        /// <summary>The object's wrapper as T; null when the object belongs to another wrapper type or has no state.</summary>
        public T TryGetWrapper<T>() where T : CustomWrapper<T>
        {
            CustomWrapper state = State ?? Creator;
            return Type == CustomWrapper<T>.Type && state != null ? (T)state.Restore(this) : null;
        }

        /// <summary>The master object: the object itself.</summary>
        public new CustomObject Master => this;

        IDocObject ICustomObject.DocObject => this;
    }

    internal sealed class CustomObjectOccurrence : Occurrence, ICustomObject
    {
        internal CustomObjectOccurrence(IOccurrenceSource source, CustomObject master)
            : base(source, master)
        {
        }

        private CustomObject CustomMaster => (CustomObject)MasterObject;

        CustomObject ICustomObject.Master => CustomMaster;

        public string Type => CustomMaster.Type;

        public IDocObject DocObject => this;

        public void Delete() => CustomMaster.Delete();

        public void SetVisibility(IAppearanceContext context, bool? visible) => CustomMaster.SetVisibility(context, visible);
    }

    /// <summary>
    /// The base of add-in wrappers around custom objects.
    /// </summary>
    public abstract class CustomWrapper
    {
        private CustomObject m_subject;

        internal CustomWrapper(CustomObject subject)
        {
            m_subject = subject ?? throw new ArgumentNullException(nameof(subject));
        }

        /// <summary>The custom object.</summary>
        public CustomObject Subject => m_subject;

        /// <summary>Wrappers are equal when they wrap the same custom object.</summary>
        public override bool Equals(object obj)
        {
            return obj is CustomWrapper other && Equals(other.m_subject, m_subject);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return m_subject.GetHashCode();
        }

        /// <summary>True when both wrap the same custom object (or both are null).</summary>
        public static bool operator ==(CustomWrapper a, CustomWrapper b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        /// <summary>True unless both wrap the same custom object.</summary>
        public static bool operator !=(CustomWrapper a, CustomWrapper b)
        {
            return !(a == b);
        }

        /// <summary>True once the custom object is deleted.</summary>
        public bool IsDeleted => m_subject.IsDeleted;

        /// <summary>Whether the wrapper still wants its object; the default follows the object.</summary>
        protected virtual bool IsAlive => !m_subject.IsDeleted;

        /// <summary>The graphic shown for the object.</summary>
        public Graphic Rendering
        {
            get => m_subject.Rendering;
            set => m_subject.Rendering = value;
        }

        /// <summary>The tree images shown for the object.</summary>
        public DisplayImage DisplayImage
        {
            get => m_subject.DisplayImage;
            set => m_subject.DisplayImage = value;
        }

        /// <summary>Keeps the wrapper's state in the custom object; a change of the object.</summary>
        public void Commit()
        {
            m_subject.CheckModifiable();
            m_subject.State = (CustomWrapper)StateCopier.Copy(this, null);
            m_subject.Touch();
        }

        /// <summary>Commits the state the constructor set up.</summary>
        public void Initialize()
        {
            Commit();
        }

        /// <summary>Deletes the custom object.</summary>
        public void Delete()
        {
            m_subject.Delete();
        }

        /// <summary>Moves the object; the host calls it while the object is dragged.</summary>
        public virtual void Transform(Matrix trans, bool final)
        {
        }

        /// <summary>The frame the object is dragged by, and which transformations it accepts; false when it cannot be moved.</summary>
        public virtual bool TryGetTransformFrame(out Frame frame, out Transformations transformations)
        {
            frame = Frame.World;
            transformations = Transformations.None;
            return false;
        }

        /// <summary>A copy of the kept state, bound to the subject.</summary>
        internal CustomWrapper Restore(CustomObject subject)
        {
            var wrapper = (CustomWrapper)StateCopier.Copy(this, null);
            wrapper.m_subject = subject;
            return wrapper;
        }

        /// <summary>
        /// Copies a wrapper's state the way serialising and reading it back would: fields marked NonSerialized come
        /// back empty, collections and the add-in's own data are copied, and references to host objects are kept.
        /// </summary>
        private static class StateCopier
        {
            internal static object Copy(object value, Dictionary<object, object> copies)
            {
                if (value == null)
                {
                    return null;
                }
                Type type = value.GetType();
                if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is DateTime || value is TimeSpan || value is Guid)
                {
                    return value;
                }
                copies = copies ?? new Dictionary<object, object>(new ReferenceComparer());
                if (!type.IsValueType && copies.TryGetValue(value, out object done))
                {
                    return done;
                }
                if (!IsCopied(type, value))
                {
                    return value;
                }
                if (value is Array array)
                {
                    var arrayCopy = (Array)array.Clone();
                    copies[value] = arrayCopy;
                    if (!type.GetElementType().IsPrimitive)
                    {
                        CopyElements(array, arrayCopy, new int[array.Rank], 0, copies);
                    }
                    return arrayCopy;
                }
                if (value is ISerializable serializable && type.Assembly == typeof(object).Assembly)
                {
                    return CopySerializable(serializable, copies);
                }
                object copy = FormatterServices.GetUninitializedObject(type);
                if (!type.IsValueType)
                {
                    copies[value] = copy;
                }
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object fieldValue = field.IsNotSerialized ? null : Copy(field.GetValue(value), copies);
                        if (fieldValue != null || !field.FieldType.IsValueType)
                        {
                            field.SetValue(copy, fieldValue);
                        }
                    }
                }
                return copy;
            }

            private static void CopyElements(Array source, Array target, int[] index, int dimension, Dictionary<object, object> copies)
            {
                for (int i = source.GetLowerBound(dimension); i <= source.GetUpperBound(dimension); i++)
                {
                    index[dimension] = i;
                    if (dimension + 1 < source.Rank)
                    {
                        CopyElements(source, target, index, dimension + 1, copies);
                    }
                    else
                    {
                        target.SetValue(Copy(source.GetValue(index), copies), index);
                    }
                }
            }

            private static object CopySerializable(ISerializable value, Dictionary<object, object> copies)
            {
                var context = new StreamingContext(StreamingContextStates.Clone);
                var info = new SerializationInfo(value.GetType(), new FormatterConverter());
                value.GetObjectData(info, context);
                var copyInfo = new SerializationInfo(value.GetType(), new FormatterConverter());
                foreach (SerializationEntry entry in info)
                {
                    copyInfo.AddValue(entry.Name, Copy(entry.Value, copies), entry.ObjectType);
                }
                object copy = Activator.CreateInstance(value.GetType(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { copyInfo, context }, null);
                (copy as IDeserializationCallback)?.OnDeserialization(null);
                copies[value] = copy;
                return copy;
            }

            /// <summary>Arrays, framework collections and data, and the add-in's own types are copied; host objects, delegates and disposables are kept.</summary>
            private static bool IsCopied(Type type, object value)
            {
                if (value is Array)
                {
                    return true;
                }
                if (type.Assembly == typeof(CustomWrapper).Assembly && !(value is CustomWrapper))
                {
                    return false;
                }
                if (value is Delegate || value is Type || value is IDisposable || value is MemberInfo || value is IDocObject)
                {
                    return false;
                }
                if (type.Assembly == typeof(object).Assembly || type.Assembly == typeof(Enumerable).Assembly || type.Assembly == typeof(Uri).Assembly)
                {
                    return type.IsSerializable;
                }
                return type.Assembly.GetReferencedAssemblies().Any(a => a.FullName == typeof(CustomWrapper).Assembly.FullName);
            }

            private sealed class ReferenceComparer : IEqualityComparer<object>
            {
                public new bool Equals(object x, object y) => ReferenceEquals(x, y);

                public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    /// <summary>
    /// The base of an add-in wrapper type T around custom objects of type CustomWrapper&lt;T&gt;.Type.
    /// </summary>
    public abstract class CustomWrapper<T> : CustomWrapper where T : CustomWrapper<T>
    {
        /// <summary>Wraps an existing custom object.</summary>
        protected CustomWrapper(CustomObject subject)
            : base(subject)
        {
        }

        /// <summary>Creates a new custom object of this wrapper type in the parent.</summary>
        protected CustomWrapper(ICustomObjectParentMaster parent)
            : base(CreateSubject(parent))
        {
            Subject.Creator = this;
        }

        private static CustomObject CreateSubject(ICustomObjectParentMaster parent)
        {
            var part = parent as Part ?? throw new ArgumentException("Custom objects live in parts.", nameof(parent));
            part.CheckModifiable();
            var subject = new CustomObject(part, Type);
            part.Add(subject);
            return subject;
        }

        /// <summary>The type name of custom objects of this wrapper type.</summary>
        public static string Type => typeof(T).FullName;

        /// <summary>
        /// The wrapper of a custom object, master or occurrence, with its committed state (before the first commit: the
        /// state its creating wrapper has so far); null for null and for an object of another wrapper type. Throws
        /// ArgumentException when the object has no state.
        /// </summary>
        public static T GetWrapper(ICustomObject customObject)
        {
            CustomObject master = customObject?.Master;
            if (master == null || master.Type != Type)
            {
                return null;
            }
            CustomWrapper state = master.State ?? master.Creator;
            if (state == null)
            {
                throw new ArgumentException("The custom object has no committed state.", nameof(customObject));
            }
            return (T)state.Restore(master);
        }
    }
}
