/*
 * A value observable with two events: one gets the new value, the other gets both the new and the
 * old. Instances are pooled per closed type T: Get pops one or creates it, and Dispose clears the
 * handlers and pushes the instance back, so a disposed instance may be handed out again. Subscribe
 * returns a token whose Unsubscribe calls the non-generic Unsubscribe, which picks the event by
 * delegate type. Subclasses extend that method and call the base first. ConfirmationObservable
 * adds handlers that can each vote on a ref bool.
 */
using System;
using System.Collections.Generic;

public abstract class Observable
{
    public abstract bool Unsubscribe(Delegate a, ISubscriptionToken token);
}

public class Observable<T> : Observable
{
    /// <summary>
    /// A static field of a generic class exists once per closed T, so the pool is shared with every
    /// subclass that uses the same T.
    /// </summary>
    protected static Stack<Observable<T>> stack = new Stack<Observable<T>>();
    public static Observable<T> Get()
    {
        if (stack.Count > 0)
            return stack.Pop();
        return new Observable<T>();
    }

    public delegate void ValueDelegate(T value);
    public event ValueDelegate OnValue;
    public delegate void ValueDelegateWithPrevious(T value, T oldValue);
    public event ValueDelegateWithPrevious OnValueWithPrevious;

    public SubscriptionToken Subscribe(ValueDelegate a)
    {
        OnValue += a;
        return new SubscriptionToken(this, a);
    }
    public SubscriptionToken this[ValueDelegate a] => Subscribe(a);
    public bool Unsubscribe(ValueDelegate @delegate)
    {
        OnValue -= @delegate;
        return true;
    }
    public SubscriptionToken Subscribe(ValueDelegateWithPrevious a)
    {
        OnValueWithPrevious += a;
        return new SubscriptionToken(this, a);
    }
    public bool Unsubscribe(ValueDelegateWithPrevious @delegate)
    {
        OnValueWithPrevious -= @delegate;
        return true;
    }

    /// <summary>
    /// Returns false for a delegate type it doesn't know, so the caller can try its own events.
    /// </summary>
    public override bool Unsubscribe(Delegate a, ISubscriptionToken token)
    {
        if (a is ValueDelegate del1)
        {
            return Unsubscribe(del1);
        }
        if (a is ValueDelegateWithPrevious del2)
        {
            return Unsubscribe(del2);
        }
        
        return false;
    }

    /// <summary>
    /// OnValue handlers always run before OnValueWithPrevious handlers.
    /// </summary>
    public virtual void Trigger(T value, T oldValue)
    {
        if (OnValue != null)
        {
            OnValue(value);
        }
        if (OnValueWithPrevious != null)
        {
            OnValueWithPrevious(value, oldValue);
        }
    }

    /// <summary>
    /// The cast goes through object so the compiler accepts the downcast; it throws at run time
    /// when the instance isn't a U.
    /// </summary>
    public U Cast<U>() where U : Observable<T>
    {
        return (U)(object)this;
    }

    public virtual void Dispose()
    {
        OnValue = null;
        OnValueWithPrevious = null;
        stack.Push(this);
    }
}


public class ConfirmationObservable : Observable<bool>
{
    /// <summary>
    /// Hides the base pool, so these instances go to their own stack and not to the
    /// Observable&lt;bool&gt; one.
    /// </summary>
    protected static new Stack<ConfirmationObservable> stack = new Stack<ConfirmationObservable>();
    public static new ConfirmationObservable Get()
    {
        if (stack.Count > 0)
            return stack.Pop();
        return new ConfirmationObservable();
    }

    public delegate void ConfirmationDelegate(ref bool confirm);
    public event ConfirmationDelegate OnConfirmation;
    
    public SubscriptionToken Subscribe(ConfirmationDelegate a)
    {
        this.OnConfirmation += a;
        return new SubscriptionToken(this, a);
    }
    public SubscriptionToken this[ConfirmationDelegate a] => Subscribe(a);

    public override bool Unsubscribe(Delegate a, ISubscriptionToken token)
    {
        if (a is ConfirmationDelegate del)
        {
            OnConfirmation -= del;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts from true, and each handler sees the value left by the ones before it, so a later
    /// handler can undo an earlier false. With no handlers the result is true.
    /// </summary>
    public bool Trigger()
    {
        bool confirmed = true;
        if (OnConfirmation != null)
        {
            OnConfirmation(ref confirmed);
        }

        return confirmed;
    }
    
    public override void Dispose()
    {
        OnConfirmation = null;
        stack.Push(this);
    }
}
