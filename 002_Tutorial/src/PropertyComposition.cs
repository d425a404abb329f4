/*
 * Binds one reactive property to a compositor object, so that compositeProperty reads and writes
 * that property's value on the compositor. The constructor rejects any compositor that is not a
 * Model. The untyped Get and Set cast this object to the typed interface, so they work only when T
 * is TProperty.
 */
using System;
using System.Linq;

public class PropertyComposition<TProperty> : IPropertyComposition<TProperty>, IPropertyComposition
  {
    private Property<TProperty> _reactiveProperty;
    private IPropertyCompositor<TProperty> _compositor;

    IPropertyCompositor<TProperty> IPropertyComposition<TProperty>.Compositor
    {
      get
      {
        return _compositor;
      }
    }

    public PropertyComposition( IPropertyCompositor<TProperty> compositor, Property<TProperty> reactiveProperty )
    {
      if ( !( compositor is Model ) )
      {
        throw new System.ArgumentException( "Only compositors inheriting from Model are supported.", "compositor" );
      }

      _compositor = compositor;
      _reactiveProperty = reactiveProperty;
    }

    /// <summary>
    /// For a PropertyComposition&lt;int&gt;, Get&lt;int&gt;() returns the value, while
    /// Get&lt;string&gt;() fails the cast with an InvalidCastException.
    /// </summary>
    T IPropertyComposition.Get<T>()
    {
      return (( IPropertyComposition<T> )this).compositeProperty;
    }

    void IPropertyComposition.Set<T>( T value )
    {
      ((IPropertyComposition<T>)this).compositeProperty = value;
    }

    public TProperty compositeProperty
    {
      get
      {
        return _reactiveProperty.Get( _compositor as Model );
      }

      set
      {
        _reactiveProperty.Set( _compositor as Model, value );
      }
    }
  }
