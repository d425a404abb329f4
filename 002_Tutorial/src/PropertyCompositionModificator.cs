/*
 * Applies a function to the wrapped value on every read while writes pass through unchanged; with
 * x => x * 2, writing 5 stores 5 and reading returns 10.
 */
using System;

public class PropertyCompositionModificator<TProperty> : PropertyCompositionDecorator<TProperty>
{
    protected Func<TProperty, TProperty> _modificator;

    public PropertyCompositionModificator(IPropertyComposition<TProperty> toDecorate, Func<TProperty, TProperty> modificator) : base(toDecorate)
    {
        _modificator = modificator;
    }

    public override TProperty compositeProperty
    {
        get => _modificator(base.compositeProperty);
        set => base.compositeProperty = value;
    }
}
