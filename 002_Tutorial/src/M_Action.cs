/*
 * Action model whose fields are stored through static reactive property descriptors, each accessor
 * passing the instance so values live per object. Only cooldown is routed through the float
 * composite map created in the constructor, and BeforeDispose clears that map. Both
 * IPropertyCompositor methods hand their function to the map's Replace, so embedding and
 * extracting differ only in the function the caller passes. Json.NET serialization hooks switch
 * composition off before writing and back on afterwards.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

public class M_Action : Model, IM_Action, IPropertyCompositor<float>
{
	/// <summary>
	/// Created in the constructor with this instance as owner, and every cooldown read and write
	/// goes through it.
	/// </summary>
	protected CompositeMap<M_Action, float> _floatComposites;

	#region properties
	[JsonIgnore]
	public IC_Action controller { get; set; }

	public static ReactiveStringProperty _name = new ReactiveStringProperty();
	public static ReactiveStringProperty _subType = new ReactiveStringProperty();
	public static ReactiveStringProperty _icon = new ReactiveStringProperty();
	public static ModelProperty<M_Unit> _target = new ModelProperty<M_Unit>() { link = true };
	public static ReactiveProperty<float> _channelDuration = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _nextSearchTime = new ReactiveProperty<float>();
	public static ReactiveProperty<bool> _searching = new ReactiveProperty<bool>();
	public static ReactiveProperty<float> _manaCost = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _elapsedCooldown = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _castStartTime = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _cooldown = new ReactiveProperty<float>() { triggerNativeValue = true };

	public int attackState { get; set; }
	public HashSet<M_Unit> priorityTargets { get; set; } = new HashSet<M_Unit>();
	/// <summary>
	/// Kept out of JSON, so it is not restored by deserialization.
	/// </summary>
	[JsonIgnore]
	public float lastSortTime { get; set; }

	public string name
	{
		get => _name.Get(this);
		set => _name.Set(this, value);
	}

	public string subType
	{
		get => _subType.Get(this);
		set => _subType.Set(this, value);
	}

	[JsonIgnore]
	public string icon
	{
		get => _icon.Get(this);
		set => _icon.Set(this, value);
	}

	public M_Unit target
	{
		get => _target.Get(this);
		set => _target.Set(this, value);
	}

	public float channelDuration
	{
		get => _channelDuration.Get(this);
		set => _channelDuration.Set(this, value);
	}

	public float nextSearchTime
	{
		get => _nextSearchTime.Get(this);
		set => _nextSearchTime.Set(this, value);
	}

	[JsonIgnore]
	public bool searching
	{
		get => _searching.Get(this);
		set => _searching.Set(this, value);
	}

	public float manaCost
	{
		get => _manaCost.Get(this);
		set => _manaCost.Set(this, value);
	}

	public float elapsedCooldown
	{
		get => _elapsedCooldown.Get(this);
		set => _elapsedCooldown.Set(this, value);
	}

	public float castStartTime
	{
		get => _castStartTime.Get(this);
		set => _castStartTime.Set(this, value);
	}

	public float cooldown
	{
		// Unlike the other accessors, this goes through _floatComposites, so compositions embedded
		// through the compositor interface take part in the value.
		get => _floatComposites.GetValue(_cooldown);
		set => _floatComposites.SetValue(_cooldown, value);
	}
	#endregion

	#region messages
	public M_Action()
	{
		_floatComposites = new CompositeMap<M_Action, float>(this);
	}

	protected override void BeforeDispose()
	{
		_floatComposites.Clear();
	}
	#endregion
	#region composites
	void IPropertyCompositor<float>.EmbedComposition(Property<float> property, Func<IPropertyCompositor<float>, IPropertyComposition<float>, IPropertyComposition<float>> construction)
	{
		_floatComposites.Replace(property, construction);
	}

	void IPropertyCompositor<float>.ExtractComposition(Property<float> property, Func<IPropertyCompositor<float>, IPropertyComposition<float>, IPropertyComposition<float>> deconstruction)
	{
		// Same call as EmbedComposition, so whether a composition is added or removed depends
		// entirely on the deconstruction function supplied.
		_floatComposites.Replace(property, deconstruction);
	}

	[OnSerializing]
	private void OnSerializingMethod(StreamingContext context)
	{
		// Stays off until OnSerializedMethod runs, so the two callbacks work as a pair around the
		// serialization pass.
		_floatComposites.CompositionEnabled = false;
	}

	[OnSerialized]
	private void OnSerializedMethod(StreamingContext context)
	{
		_floatComposites.CompositionEnabled = true;
	}
	#endregion
}
