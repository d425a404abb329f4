using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Saves a stack as a JSON array from its bottom to its top and pushes the items back in that
/// order, so the top stays on top (a plain array would come back reversed) (CollectionConverter).
/// </summary>
public class StackConverter<T> : CollectionConverter<Stack<T>, T>
{
    protected override void Clear(Stack<T> stack) => stack.Clear();
    protected override void Add(Stack<T> stack, T item) => stack.Push(item);
    // Enumerating a stack lists the top first.
    protected override IEnumerable<T> Saved(Stack<T> stack) => stack.Reverse();
}
