using System;
using System.Collections.Generic;

/// <summary>
/// A List that a model property holds (ListStorage): its edits mark the owning storage dirty, so
/// the next commit of the model reports the in-place change to the observers.
/// </summary>
public class CList<T> : List<T>, ICList
{
    /// <summary>The owning property storage; null for a list no model holds.</summary>
    public ListStorage<T> storage;

    public bool dirty => storage != null && storage.dirty;

    public CList() { }
    public CList(int capacity) : base(capacity) { }
    public CList(IEnumerable<T> collection) : base(collection) { }

    void MarkDirty()
    {
        if (storage != null)
            storage.dirty = true;
    }

    /// <summary>Replaces the contents with the given items.</summary>
    public void Init(IList<T> items)
    {
        base.Clear();
        base.AddRange(items);
        MarkDirty();
    }

    public new T this[int index]
    {
        get => base[index];
        set { base[index] = value; MarkDirty(); }
    }

    public new void Add(T item) { base.Add(item); MarkDirty(); }
    public new void AddRange(IEnumerable<T> items) { base.AddRange(items); MarkDirty(); }
    public new void Insert(int index, T item) { base.Insert(index, item); MarkDirty(); }
    public new void InsertRange(int index, IEnumerable<T> items) { base.InsertRange(index, items); MarkDirty(); }
    public new bool Remove(T item) { MarkDirty(); return base.Remove(item); }
    public new void RemoveAt(int index) { base.RemoveAt(index); MarkDirty(); }
    public new int RemoveAll(Predicate<T> match) { MarkDirty(); return base.RemoveAll(match); }
    public new void RemoveRange(int index, int count) { base.RemoveRange(index, count); MarkDirty(); }
    public new void Clear() { base.Clear(); MarkDirty(); }
    public new void Reverse() { base.Reverse(); MarkDirty(); }
    public new void Sort() { base.Sort(); MarkDirty(); }
    public new void Sort(Comparison<T> comparison) { base.Sort(comparison); MarkDirty(); }
    public new void Sort(IComparer<T> comparer) { base.Sort(comparer); MarkDirty(); }
}
