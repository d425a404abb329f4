/// <summary>
/// Wraps another property composition and forwards its value and compositor to it, forming one link
/// of a decorator chain. Subclasses override compositeProperty or Init to change behavior. Disable
/// cuts the link by dropping the wrapped composition. UnchainChildDecorator skips a wrapped
/// decorator by taking that decorator's own inner composition, then reruns Init.
/// </summary>
public class PropertyCompositionDecorator<TProperty> :  IPropertyComposition<TProperty>,
                                                        IDecorator<IPropertyComposition<TProperty>>
{
    protected IPropertyComposition<TProperty> _decorated;
    IPropertyComposition<TProperty> IDecorator<IPropertyComposition<TProperty>>.Decorated => _decorated;

    public IPropertyCompositor<TProperty> Compositor => _decorated.Compositor;

    public PropertyCompositionDecorator(IPropertyComposition<TProperty> toDecorate)
    {
        _decorated = toDecorate;

        Init();
    }

    /// <summary>
    /// The untyped Get and Set cast this to IPropertyComposition&lt;T&gt;, so T must match
    /// TProperty or the cast throws InvalidCastException.
    /// </summary>
    T IPropertyComposition.Get<T>() { return ((IPropertyComposition<T>)this).compositeProperty; }
    void IPropertyComposition.Set<T>(T value) { ((IPropertyComposition<T>)this).compositeProperty = value; }
    
    public virtual TProperty compositeProperty
    {
        get => _decorated.compositeProperty;
        set => _decorated.compositeProperty = value;
    }

    protected virtual void Init()
    {
    }

    void IDecorator<IPropertyComposition<TProperty>>.Disable(){ Disable(); }
    protected virtual void Disable()
    {
        _decorated = null;
    }

    void IDecorator<IPropertyComposition<TProperty>>.UnchainChildDecorator(){ UnchainChildDecorator(); }
    private void UnchainChildDecorator()
    {
        var decorator = _decorated as IDecorator<IPropertyComposition<TProperty>>;
        if (decorator == null){ return; }

        _decorated = decorator.Decorated;
        Init();
    }
}
