/*
 * Maps each property of an owner model to a composition that can wrap the raw value. It exposes
 * GetValue and SetValue delegates that go either through that composition or straight to the
 * property, and CompositionEnabled chooses which. With AutoFill on, looking up an unknown property
 * creates and stores a plain composition for it. The inner dictionary is claimed from a pool and
 * released when the owner raises OnDispose; composition is then off and Replace does nothing. The
 * other dictionary members pass through to the inner dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class CompositeMap<TOwner, T> : IDictionary<Property<T>, IPropertyComposition<T>>
                                        where TOwner : Model, IPropertyCompositor<T>
{
    public Func<Property<T>, T> GetValue{ get; private set; }
    public Action<Property<T>, T> SetValue { get; private set; }

    public bool CompositionEnabled
    {
        get => _compositionEnabled;
        set
        {
            // An unchanged value returns early, so the delegates are only swapped on a real
            // change.
            if(_compositionEnabled == value){ return; }

            _compositionEnabled = value;

            // When enabled, reads and writes go through this[key], which may create an entry under
            // AutoFill; when disabled they skip the map and use the property's own Get and Set on
            // the owner.
            GetValue = value ? new Func<Property<T>, T>(_DefaultGetter) : new Func<Property<T>, T>(_CleanGetter);
            SetValue = value ? new Action<Property<T>, T>(_DefaultSetter) : new Action<Property<T>, T>(_CleanSetter);

        }
    }
    private bool _compositionEnabled = true;

    public bool AutoFill{ get; set; } = true;

    private TOwner _owner;
    private Dictionary<Property<T>, IPropertyComposition<T>> _innerDictionary;

    public CompositeMap(TOwner owner)
    {
        _owner = owner;
        // The delegates are set here because the CompositionEnabled assignment below matches the
        // field's default of true and returns before assigning them.
        GetValue = (Property<T> key) => _DefaultGetter(key);
        SetValue = (Property<T> key, T value) => _DefaultSetter(key, value);

        CompositionEnabled = true;
        // The dictionary is taken from a pool and handed back in Dispose; after that only Replace
        // checks for it.
        _innerDictionary = DictionaryPool<Property<T>, IPropertyComposition<T>>.Claim(4);

        // Ties the map's lifetime to the owner: disposing the owner releases the pooled
        // dictionary.
        _owner.OnDispose += Dispose;
    }



    public void Dispose()
    {
        // Switching composition off first points GetValue and SetValue at the raw property, so
        // they no longer touch the released dictionary.
        CompositionEnabled = false;

        // A second Dispose stops here and does not release the same dictionary again.
        if(_innerDictionary == null) {return;}

        DictionaryPool.Release(_innerDictionary);
        _innerDictionary = null;
    }

    /// <summary>
    /// The function receives the owner and the current composition, and its result replaces the
    /// entry; this lets a caller wrap the composition, for example in a
    /// PropertyCompositionModificator.
    /// </summary>
    public virtual void Replace(Property<T> key, Func<IPropertyCompositor<T>, IPropertyComposition<T>, IPropertyComposition<T>> replacement)
    {
        if(_innerDictionary == null) {return;}

        // With no entry and AutoFill on, a fresh composition for the key is passed in; with no
        // entry and AutoFill off, the function receives null.
        _innerDictionary[key] = !_innerDictionary.TryGetValue(key, out IPropertyComposition<T> composition) && AutoFill ? replacement(_owner, new PropertyComposition<T>(_owner, key)) : replacement(_owner, composition);
    }

    public ICollection<Property<T>> Keys => _innerDictionary.Keys;

    public ICollection<IPropertyComposition<T>> Values => _innerDictionary.Values;

    public int Count => _innerDictionary.Count;

    public bool IsReadOnly => false;

    
    /// <summary>
    /// The default accessors go through the indexer, so with AutoFill they create the composition
    /// on first access.
    /// </summary>
    private T _DefaultGetter(Property<T> key) => this[key].compositeProperty;
    private void _DefaultSetter(Property<T> key, T value) => this[key].compositeProperty = value; 
    /// <summary>
    /// The clean accessors act on the owner through the property itself and skip any decorators
    /// stored in the map.
    /// </summary>
    private T _CleanGetter(Property<T> key) => key.Get(_owner);

    private void _CleanSetter(Property<T> key, T value) => key.Set(_owner, value);

    public IPropertyComposition<T> this[Property<T> key]
    {
        get
        {
            // Without AutoFill a missing key throws KeyNotFoundException, as a plain dictionary
            // does.
            if(!AutoFill){ return _innerDictionary[key]; }

            IPropertyComposition<T> composition;
            if(_innerDictionary.TryGetValue(key, out composition)){ return composition; }

            // The new composition is stored, so later lookups and Replace calls see the same
            // object.
            var newComposition = new PropertyComposition<T>(_owner, key);

            _innerDictionary.Add(key, newComposition);

            return newComposition;
        }
        set => _innerDictionary[key] = value;
    }

    public void Add(Property<T> key, IPropertyComposition<T> value) => _innerDictionary.Add(key, value);
    public bool ContainsKey(Property<T> key) => _innerDictionary.ContainsKey(key);
    public bool Remove(Property<T> key) => _innerDictionary.Remove(key);
    public bool TryGetValue(Property<T> key, out IPropertyComposition<T> value) => _innerDictionary.TryGetValue(key, out value);


    public void Clear() => _innerDictionary.Clear();
    

    void ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>.Add(KeyValuePair<Property<T>, IPropertyComposition<T>> item) => ((ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>)_innerDictionary).Add(item);


    bool ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>.Contains(KeyValuePair<Property<T>, IPropertyComposition<T>> item) => _innerDictionary.Contains(item);

    void ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>.CopyTo(KeyValuePair<Property<T>, IPropertyComposition<T>>[] array, int arrayIndex) => ((ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>)_innerDictionary).CopyTo(array, arrayIndex);

    bool ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>.Remove(KeyValuePair<Property<T>, IPropertyComposition<T>> item) => ((ICollection<KeyValuePair<Property<T>, IPropertyComposition<T>>>)_innerDictionary).Remove(item);



    IEnumerator<KeyValuePair<Property<T>, IPropertyComposition<T>>> IEnumerable<KeyValuePair<Property<T>, IPropertyComposition<T>>>.GetEnumerator() => _innerDictionary.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _innerDictionary.GetEnumerator();

}
