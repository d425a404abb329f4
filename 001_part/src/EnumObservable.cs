/*
 * Tracks individual flags of an enum value on top of the plain value observable. Subscribe files a
 * callback under one enum value, keeping it in a pooled list in actions and recording the value in
 * values. Trigger first runs the base handlers, then calls each flag's callbacks with the flag's
 * new presence whenever HasFlag differs between the old and new value. The SubscriptionToken
 * structs hold the observable and delegate and route their Unsubscribe back through Unsubscribe,
 * where the base delegate types are tried before the per-flag lists. Dispose hands the pooled
 * lists back to ListPool before the base pushes the instance onto the shared stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class EnumObservable<T> : Observable<T> where T : struct, Enum
{
    public static new Observable<T> Get()
    {
        // Pops from the static stack declared on Observable<T>, which every observable with the
        // same T shares.
        if (stack.Count > 0)
            return stack.Pop();
        return new EnumObservable<T>();
    }

    protected Dictionary<T, List<Action<bool>>> actions = new Dictionary<T, List<Action<bool>>>();
    protected List<T> values = new List<T>();

    public SubscriptionToken<T> Subscribe(T value, Action<bool> action)
    {
        if (!actions.TryGetValue(value, out var col))
        {
            // The list comes from ListPool and is handed back to it in Dispose.
            col = ListPool<Action<bool>>.Claim(8);
            actions[value] = col;
        }
        col.Add(action);
        if (!values.Contains(value))
            values.Add(value);
        
        return new SubscriptionToken<T>(this, action, value);
    }

    public override bool Unsubscribe(Delegate a, ISubscriptionToken token)
    {
        if (base.Unsubscribe(a, token))
        {
            return true;
        }

        if (a is Action<bool> del1)
        {
            var param1 = ((SubscriptionToken<T>)token).param1;
            if (actions.TryGetValue(param1, out var list))
            {
                var index = list.IndexOf(del1);
                if (index != -1)
                {
                    list.RemoveAt(index);
                    if (list.Count == 0)
                    {
                        // Only the flag's entry in values goes; its emptied list stays in actions,
                        // and a later Subscribe for the same flag reuses it and adds the flag
                        // back.
                        values.Remove(param1);
                    }
                    return true;
                }
            }
        }

        return false;
    }

    public override void Trigger(T value, T oldValue)
    {
        base.Trigger(value, oldValue);
        // Both loops run backwards, so a callback that unsubscribes itself during the call doesn't
        // shift entries that are still to be visited.
        for (int i = values.Count - 1; i >= 0; i--)
        {
            var val = values[i];
            var oldHasVal = oldValue.HasFlag(val);
            // Example: with a subscription on flag B = 2, an old value A|B = 3 and a new value A =
            // 1, oldHasVal is true and hasVal is false, so B's callbacks get false. A zero-valued
            // member always passes HasFlag, so it never fires.
            var hasVal = value.HasFlag(val);
            if (hasVal != oldHasVal)
            {
                for (int j = actions[val].Count - 1; j >= 0; j--)
                {
                    actions[val][j](hasVal);
                }
            }
        }
    }

    public override void Dispose()
    {
        for (int i = values.Count - 1; i >= 0; i--)
        {
            ListPool<Action<bool>>.Release(actions[values[i]]);
        }
        actions.Clear();
        values.Clear();
        base.Dispose();
    }
}

public struct SubscriptionToken<T>: ISubscriptionToken where T : struct, Enum
{
    /// <summary>
    /// Only the constructor sets this flag. A default-constructed token has it false, so its
    /// Unsubscribe does nothing.
    /// </summary>
    public bool valid;
    private Observable obs;
    private System.Delegate action;
    public T param1;

    public SubscriptionToken(Observable _obs, System.Delegate _action, T _param1)
    {
        valid = true;
        this.obs = _obs;
        this.action = _action;
        this.param1 = _param1;
    }
    public void Unsubscribe()
    {
        // The flag stops a second call from unsubscribing again, and clearing the references drops
        // the token's hold on the observable.
        if (valid)
        {
            obs.Unsubscribe(action, this);
            obs = null;
            action = null;
            param1 = default;
            valid = false;
        }
    }
}

/// <summary>
/// Same as the generic token but carries no flag value, for delegates that aren't keyed.
/// </summary>
public struct SubscriptionToken : ISubscriptionToken
{
    public bool valid;
    private Observable obs;
    private System.Delegate action;
    
    public static void Unsubscribe(params ISubscriptionToken[] tokens)
    {
        for (int i = 0; i < tokens.Length; i++)
        {
            // Null entries in the array are skipped.
            tokens[i]?.Unsubscribe();
        }
    }
    
    public SubscriptionToken(Observable _obs, System.Delegate _action)
    {
        valid = true;
        this.obs = _obs;
        this.action = _action;
    }
    public void Unsubscribe()
    {
        if (valid)
        {
            obs.Unsubscribe(action, this);
            obs = null;
            action = null;
            valid = false;
        }
    }
}
