/*
 * Base for typed script values: it stores the value, notifies subscribers on Change, and can bind
 * to a typed variable whose updates arrive through Change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class DSLValue<T> : DSLValue, IDSLValue<T>
{
    public T value;

    private event Action OnChange;

    protected static readonly EqualityComparer<T> defaultComparer = EqualityComparer<T>.Default;

    public T GetValue()
    {
        return value;
    }

    public void Change(T _value)
    {
        value = _value;
        // Listeners run after the new value is stored, so they read the updated value.
        OnChange?.Invoke();
    }

    public override void SubscribeToVariable(Variable _variable)
    {
        var variable = (C_Variable<T>)_variable;
        variable.Subscribe(Change);
        // Takes the variable's current value right away, so the holder starts in sync with it.
        value = variable.value;
    }

    public override void Subscribe(Action action)
    {
        if (action == null) return;
        OnChange += action;
    }

    public override string ToString()
    {
        return value.ToString();
    }
}
