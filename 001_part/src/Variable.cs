/*
 * Builds a tree of typed variables bound to model properties by path. Variable.Create parses one
 * path segment, which has an optional "Type!" prefix, a property name and an optional [index],
 * takes the type from the parent's subType by reflection, and constructs a C_Variable of that
 * type. Each C_Variable either subscribes to its key's observable on the model it is bound to or,
 * when indexed, reads the entry once. It caches the value and passes changes to its subscribers.
 * When the value is a Model, the variable rebinds its children to it, and CreateSubscription is
 * the call that does that rebinding.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class Variable
{

    public Type type;
    public Type subType;
    public Model model;
    public Variable parent;

    public abstract void CreateSubscription(Model root);

    public abstract void AddChild(Variable child);

    public abstract object GetValue();

    /// <summary>
    /// Matches the five-argument C_Variable constructor: key, index, type, subType and parent.
    /// </summary>
    static Type[] types = new Type[]{typeof(string), typeof(string), typeof(Type), typeof(Type), typeof(Variable)};
    static Type cVariableType = typeof(C_Variable<>);
    
    public static Variable Create(Assembly rootAssembly, string path, Variable parent)
    {
        // Example: "items[2]" gives realKey "items" and index "2", and "Foo!b" makes typeAsType
        // the type Foo looked up in rootAssembly, with realKey "b".
        var realKey = path;
        var last = path.LastIndexOf('.');
        if (last != -1)
            realKey = path.Substring(last + 1);
        string index = null;
        var start = realKey.IndexOf('[');
        if (start != -1)
        {
            var end = realKey.IndexOf(']');
            index = realKey.Substring(start + 1, end - start - 1);
            realKey = realKey.Substring(0, start);
        }
        
        Type type;

        Type typeAsType = null;
        var typeIndex = realKey.LastIndexOf('!');
        if (typeIndex != -1)
        {
            typeAsType = rootAssembly.GetType(realKey.Substring(0, typeIndex));
            realKey = realKey.Substring(typeIndex + 1);
        }

        if (index == null)
        {
            // Instance and static properties are both searched. When none is found, GetProperty
            // returns null and reading PropertyType throws.
            type = parent.subType.GetProperty(realKey, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).PropertyType;
        }
        else
        {
            // An indexed segment takes its parent's subType, which the parent's constructor has
            // already reduced to the element type.
            type = parent.subType;
        }

        // Without a "Type!" prefix, or for a generic non-indexed type, the declared type is also
        // the subType.
        if (typeAsType == null || type.IsGenericType && index == null)
            typeAsType = type;

        // T is always the declared type; typeAsType becomes only the subType used to filter
        // values.
        var constructor = cVariableType.MakeGenericType(type).GetConstructor(types);
        var obj = constructor.Invoke(new object[] {realKey, index, type, typeAsType, parent});
        return obj as Variable;
    }
}

public class C_Variable<T> : Variable
{
    public T value;
    
    private Observable<T>.ValueDelegate onChangeDelegate;
    private List<Action<T>> subscribers;

    private static readonly EqualityComparer<T> defaultComparer = EqualityComparer<T>.Default;

    private string key;
    private string index = null;
    private bool collection;
    private List<Variable> children;
    
    private SubscriptionToken subscription;
    

    public C_Variable()
    {

    }
    public C_Variable(Model root)
    {
        type = subType = root.GetType();
        model = root;
    }
    public C_Variable(string _key, string _index, Type _type, Type _subType, Variable _parent)
    {
        key = _key;
        index = _index;
        parent = _parent;
        // For a CList the element type is used and for a Dictionary the value type, and the
        // variable is marked as a collection.
        if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(CList<>))
        {
            _type = _type.GenericTypeArguments[0];
            _subType = _subType.GenericTypeArguments[0];
            collection = true;
        }
        else if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            _type = _type.GenericTypeArguments[1];
            _subType = _subType.GenericTypeArguments[1];
            collection = true;
        }
        
        type = _type;
        subType = _subType;

        // Value types and strings use a plain equality check. Everything else goes through the
        // type filter and child rebinding in OnNullableChange.
        if (typeof(ValueType).IsAssignableFrom(typeof(T)) || typeof(string).IsAssignableFrom(typeof(T)))
        {
            this.onChangeDelegate = OnValueChange;
        }
        else
        {
            this.onChangeDelegate = OnNullableChange;
        }

        // An indexed element whose parent is a collection binds to the grandparent's model,
        // because a collection variable holds no model of its own.
        if (parent.model != null)
        {
            CreateSubscription(parent.model);
        }
        else if (index != null)
        {
            CreateSubscription(parent.parent.model);
        }
    }

    public override void AddChild(Variable child)
    {
        if (children == null)
            children = new List<Variable>();
        children.Add(child);
    }
    
    public override void CreateSubscription(Model root)
    {
        // The token starts as default with valid false, so this does nothing on the first call.
        subscription.Unsubscribe();
        if (root != null)
        {
            if (index == null)
            {
                // Subscribes only when the parent has no cast or the bound model really has the
                // cast type. Otherwise the variable gets default, so "Foo!b" reads nothing unless
                // the model is a Foo.
                if (parent.type == parent.subType || root.modelType == parent.subType)
                {
                    var obs = root.Get<T>(key);
                    subscription = obs.Subscribe(onChangeDelegate);
                    onChangeDelegate.Invoke(root.GetValue<T>(key));
                }
                else
                {
                    onChangeDelegate.Invoke(default);
                }
            }
            else
            {
                // An indexed entry is read once and not watched; it is read again only when
                // CreateSubscription runs again.
                onChangeDelegate.Invoke(root.GetValue<T>(key, index));
            }
        }
        else
        {
            onChangeDelegate.Invoke(default);
        }

        if (children != null)
        {
            UpdateChildren();
        }
    }

    private void UpdateChildren()
    {
        for (int i = 0; i < children.Count; i++)
        {
            // Children of a collection are indexed entries read by key from the owning model, or
            // get null when the collection is null. Other children bind to the model held in this
            // variable's value.
            children[i].CreateSubscription(collection ? (value != null ? parent.model : null) : model);
        }
    }
    
    private void OnValueChange(T _value)
    {
        // Subscribers get the new value as the argument while this.value still holds the old one.
        if (!defaultComparer.Equals(_value, value))
        {
            if (subscribers != null)
            {
                Trigger(_value);
            }
        }
        this.value = _value;
    }

    private void OnNullableChange(T _value)
    {
        // When a cast type is set, a value of any other runtime type counts as default. Example: a
        // subType of Foo and a value of type Bar store default.
        if (_value != null && subType != type && _value.GetType() != subType)
        {
            _value = default;
        }
        bool changed = !defaultComparer.Equals(_value, value);
        this.value = _value;
        if (changed)
        {
            if (subscribers != null)
            {
                Trigger(_value);
            }
            // model becomes null when the new value isn't a Model, and the children then get null.
            model = _value as Model;
            if (children != null)
            {
                UpdateChildren();
            }
        }
        else
        {
            // The same CList reference can still have changed contents; a dirty list triggers the
            // subscribers again, and the children are always re-read.
            if (_value is ICList list)
            {
                if (list.dirty && subscribers != null)
                {
                    Trigger(_value);
                }
                if (children != null)
                {
                    UpdateChildren();
                }
            }
        }
    }
    
    public void Subscribe(Action<T> action)
    {
        if (subscribers == null)
            subscribers = new List<Action<T>>();
        // Adding the same action twice is ignored, and the new subscriber isn't called with the
        // current value.
        if(!subscribers.Contains(action))
            subscribers.Add(action);
    }

    private void Trigger(T value)
    {
        for (int i = 0; i < subscribers.Count; i++)
        {
            subscribers[i](value);
        }
    }
    
    public override object GetValue() => value;
}
