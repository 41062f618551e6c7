// Stands in for the physics engine's .NET bindings: the vector classes, plain lists that the callers
// index, count and enumerate (also with LINQ).
namespace agx
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class ListVector<T> : Referenced, IEnumerable<T>
    {
        internal readonly List<T> Items;

        public ListVector() { Items = new List<T>(); }

        internal ListVector(IEnumerable<T> items) { Items = new List<T>(items); }

        /// <summary>A wrapper of the vector the pointer names; both see the same items.</summary>
        public ListVector(IntPtr cPtr, bool cMemoryOwn) : base(cPtr, cMemoryOwn)
        {
            ListVector<T> v = Target as ListVector<T>;
            Items = v != null && !ReferenceEquals(v, this) ? v.Items : new List<T>();
        }

        public int Count { get { return Items.Count; } }

        public int Capacity { get { return Items.Capacity; } set { Items.Capacity = value; } }

        public T this[int i] { get { return Items[i]; } set { Items[i] = value; } }

        public int size() { return Items.Count; }

        public T at(uint i) { return Items[(int)i]; }

        public void Add(T item) { Items.Add(item); }

        public void AddRange(IEnumerable<T> items) { Items.AddRange(items); }

        public void Clear() { Items.Clear(); }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Vec3Vector : ListVector<Vec3>
    {
        public Vec3Vector() { }

        internal Vec3Vector(IEnumerable<Vec3> items) : base(items) { }
    }

    public class Vec2Vector : ListVector<Vec2>
    {
        public Vec2Vector() { }
    }

    public class UInt32Vector : ListVector<uint>
    {
        public UInt32Vector() { }

        internal UInt32Vector(IEnumerable<uint> items) : base(items) { }
    }

    public class RealVector : ListVector<double>
    {
        internal RealVector(IEnumerable<double> items) : base(items) { }
    }

    public class StringVector : ListVector<string>
    {
        public StringVector() { }
    }

    public class NameVector : ListVector<string>
    {
        public NameVector() { }

        public List<string> ToList() { return new List<string>(Items); }
    }
}
