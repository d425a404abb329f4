using System.Collections.Generic;

/// <summary>
/// Saves a queue as a JSON array from its front to its back, and reads it back in that order, so
/// the next item to dequeue stays first (CollectionConverter).
/// </summary>
public class QueueConverter<T> : CollectionConverter<Queue<T>, T>
{
    protected override void Clear(Queue<T> queue) => queue.Clear();
    protected override void Add(Queue<T> queue, T item) => queue.Enqueue(item);
}
