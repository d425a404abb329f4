/// <summary>
/// An observable over a whole CList&lt;T&gt; that also reports changes to single items. Trigger
/// runs the base value handlers first, then raises OnRemoved for each old item the new list doesn't
/// contain and OnInserted for each new item the old list lacks, and raises OnCount when the length
/// changed. A null list counts as empty. Each Subscribe method returns a token whose Unsubscribe
/// comes back here, and the base delegate types are tried first.
/// </summary>
public class ListObservable<T> : Observable<CList<T>>
{
    public static new Observable<CList<T>> Get()
    {
        if (stack.Count > 0)
            return stack.Pop();
        return new ListObservable<T>();
    }
    
    public delegate void InsertedDelegate(T value);
    public event InsertedDelegate OnInserted;
    public delegate void RemovedDelegate(T value);
    public event RemovedDelegate OnRemoved;
    public delegate void CountDelegate(int count);
    public event CountDelegate OnCount;
    public SubscriptionToken SubscribeToInserted(InsertedDelegate a)
    {
        this.OnInserted += a;
        return new SubscriptionToken(this, a);
    }
    public SubscriptionToken SubscribeToDeleted(RemovedDelegate a)
    {
        this.OnRemoved += a;
        return new SubscriptionToken(this, a);
    }
    public SubscriptionToken SubscribeToCount(CountDelegate a)
    {
        this.OnCount += a;
        return new SubscriptionToken(this, a);
    }

    public override bool Unsubscribe(System.Delegate a, ISubscriptionToken token)
    {
        if (base.Unsubscribe(a, token))
        {
            return true;
        }
        if (a is InsertedDelegate del1)
        {
            OnInserted -= del1;
            return true;
        }
        if (a is RemovedDelegate del2)
        {
            OnRemoved -= del2;
            return true;
        }
        if (a is CountDelegate del3)
        {
            OnCount -= del3;
            return true;
        }
        return false;
    }

    public override void Trigger(CList<T> value, CList<T> oldValue)
    {
        base.Trigger(value, oldValue);

        var oldCount = oldValue != null ? oldValue.Count : 0;
        var newCount = value != null ? value.Count : 0;
        
        // The membership diff runs only when someone listens, and it costs old count times new
        // count Contains calls. Example: old [a, b] and new [b, c] raise OnRemoved(a) and
        // OnInserted(c), and OnCount stays quiet because both lengths are 2. The check is by
        // membership, so going from [a, a] to [a] removes nothing but still reports a count of 1.
        if (OnInserted != null || OnRemoved != null)
        {
            if (oldValue != null)
            {
                for (var i = oldCount - 1; i >= 0; i--)
                {
                    if (value == null || !value.Contains(oldValue[i]))
                    {
                        if (OnRemoved != null) OnRemoved(oldValue[i]);
                    }
                }
            }

            if (value != null)
            {
                for (var i = newCount - 1; i >= 0; i--)
                {
                    if (oldValue == null || !oldValue.Contains(value[i]))
                    {
                        if (OnInserted != null) OnInserted(value[i]);
                    }
                }
            }
        }

        if (OnCount != null && newCount != oldCount)
            OnCount(newCount);
    }

    public override void Dispose()
    {
        // Handlers are cleared before the base pushes this instance back to the shared pool, so a
        // later user of it starts with no subscribers.
        OnInserted = null;
        OnRemoved = null;
        OnCount = null;
        base.Dispose();
    }
}

public static class ListObservableExtensions
{
    /// <summary>
    /// A direct cast, which throws InvalidCastException when the instance isn't a
    /// ListObservable&lt;T&gt;.
    /// </summary>
    public static ListObservable<T> Cast<T>(this Observable<CList<T>> observable)
    {
        return (ListObservable<T>)observable;
    }
}
