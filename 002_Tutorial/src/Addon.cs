/*
 * Base for small effect objects kept in a per-type pool. Get pops a recycled instance of the
 * requested type or constructs a new one, and Release pushes an instance back. Apply runs the
 * subclass action, then clears the object and returns it to the pool if IsFinished holds.
 */
using System;
using System.Collections.Generic;

public abstract class Addon : IAddon
{
    protected static U Get<T, U>() where T : Addon, U, new() where U : IAddon
    {
        var type = typeof(T);
        IAddon result = null;
    
        if (pool.TryGetValue(type, out var stack) && stack.Count > 0)
            result = (U)stack.Pop();
        else
            result = new T();
    
        return (U)result;
    }
    
    public static void Release(IAddon effect)
    {
        var type = effect.GetType();
        if (!pool.TryGetValue(type, out var stack))
        {
            stack = new Stack<IAddon>();
            pool.Add(type, stack);
        }    
    
        stack.Push(effect);
    }
    
    private static Dictionary<Type, Stack<IAddon>> pool = new Dictionary<Type, Stack<IAddon>>();
    
    public virtual bool IsFinished { get; private set; }   
    
    public virtual IAddon Clone()
    {
        // Clone takes a pooled object of the same runtime type when one is waiting; otherwise it
        // builds one through the parameterless constructor.
        var result = pool.TryGetValue(GetType(), out var stack) && stack.Count > 0 ? stack.Pop() : (IAddon)Activator.CreateInstance(GetType());
        return result;
    }
    
    public void Apply()
    {
        OnApply();
        IsFinished = true;
    
        // IsFinished is read through the virtual property. A subclass whose override still returns
        // false here is neither cleared nor pooled, and stays usable.
        if (!IsFinished) return;
    
        OnRelease();
        Release(this);
    }
    
    protected abstract void OnApply();
    protected abstract void OnRelease();
}
