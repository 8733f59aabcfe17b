// Stand-in for Godot.Collections (own code, not Godot's): typed and untyped arrays over a list.
using System.Collections;
using System.Collections.Generic;

namespace Godot.Collections;

public sealed class Array<[MustBeVariant] T> : IList<T>
{
    readonly List<T> items = new();
    public T this[int index] { get => items[index]; set => items[index] = value; }
    public int Count => items.Count;
    public bool IsReadOnly => false;
    public void Add(T item) => items.Add(item);
    public void Clear() => items.Clear();
    public bool Contains(T item) => items.Contains(item);
    public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
    public int IndexOf(T item) => items.IndexOf(item);
    public void Insert(int index, T item) => items.Insert(index, item);
    public bool Remove(T item) => items.Remove(item);
    public void RemoveAt(int index) => items.RemoveAt(index);
    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}

public sealed class Array : IEnumerable<Variant>
{
    readonly List<Variant> items = new();
    public int Count => items.Count;
    public void Add(Variant item) => items.Add(item);
    public IEnumerator<Variant> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}
