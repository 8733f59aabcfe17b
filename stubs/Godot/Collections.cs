// Stand-in for Godot.Collections (own code, not Godot's): typed and untyped arrays over a list.
using System.Collections;
using System.Collections.Generic;

namespace Godot.Collections;

public sealed class Array<T> : IEnumerable<T>
{
    readonly List<T> items = new();
    public int Count => items.Count;
    public void Add(T item) => items.Add(item);
    public bool Remove(T item) => items.Remove(item);
    public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
}

public sealed class Array { }
