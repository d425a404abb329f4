using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A static pool dedicated to objects of <see cref="CList{T}"/> subtype of a given type <typeparamref name="T"/>.
/// </summary>
/// <typeparam name="T">The type of the <see cref="CList{T}"/>.</typeparam>
public static class CListPool <T> {
    /// <summary>
    /// Claims the first available <see cref="CList{T}"/> in the pool of the given type, optionally setting
    /// a custom capacity if a new list should be created.
    /// </summary>
    /// <param name="capacity">The capacity of the claimed list in case a new one has to be created.</param>
    /// <returns>An empty <see cref="CList{T}"/> with computed capacity from last claim/release. </returns>
    public static CList<T> Claim(int capacity = 8) {
        // Pooled lists keep their previous capacity, so only grow when the caller asks for more; a
        // pooled list is never shrunk.
        if (stack.Count > 0) {
            var list = stack.Pop();
            if (list.Capacity < capacity) list.Capacity = capacity;
            return list;
        } else {
            return new CList<T>(capacity);
        }
    }

    /// <summary>
    /// A pooled list is reused as is and filled by Init, so its capacity is whatever it had; only a
    /// new list is sized to the source count.
    /// </summary>
    public static CList<T> Claim(IList<T> other) {
        var list = stack.Count > 0 ? stack.Pop() : new CList<T>(other.Count);
        list.Init(other);
        return list;
    }

    public static CList<T> Claim(params T[] values) {
        var list = stack.Count > 0 ? stack.Pop() : new CList<T>(values.Length);
        list.Init(values);
        return list;
    }

    /// <summary>
    /// Releases the <see cref="CList{T}"/> into the pool for later Claim.
    /// </summary>
    /// <param name="list">The list to release.</param>
    public static void Release(CList<T> list) {
        // Releasing null is logged and ignored rather than pushed, so a later Claim never hands
        // out null.
        if (list == null) {
            Debug.LogError($"null was released into {nameof(CListPool<T>)}<{typeof(T)}>");
            return;
        }

        // Clearing and dropping storage before pushing keeps a released list from holding
        // references to old items or to a shared backing array.
        list.Clear();
        list.storage = null;
        stack.Push(list);
    }

    private static Stack<CList<T>> stack = new Stack<CList<T>>();
}
