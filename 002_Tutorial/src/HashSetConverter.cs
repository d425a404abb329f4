using System.Collections.Generic;

/// <summary>
/// Saves a hash set as a JSON array of its items (CollectionConverter).
/// </summary>
public class HashSetConverter<T> : CollectionConverter<HashSet<T>, T>
{
    protected override void Clear(HashSet<T> set) => set.Clear();
    protected override void Add(HashSet<T> set, T item) => set.Add(item);
}
