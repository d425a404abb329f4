/*
 * Base model for a skill group, storing its data through static property descriptors that take the
 * instance on each read and write. castSpeed alone is read and written through the float composite
 * map built in the constructor and cleared in BeforeDispose. Both compositor methods pass their
 * function to Replace. The serialization callbacks disable composition before Json.NET writes the
 * object and re-enable it afterwards.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

public class M_BaseCSGroup : Model, IPropertyCompositor<float>
{
	protected CompositeMap<M_BaseCSGroup, float> _floatComposites;

	#region properties
	/// <summary>
	/// Public field excluded from JSON, so a deserialized group has it null until it is assigned.
	/// </summary>
	[JsonIgnore] public IC_BaseCSGroup controller;

	public static ReactiveProperty<Class> _classValue = new ReactiveProperty<Class>();
	public static ReactiveStringProperty _name = new ReactiveStringProperty();
	public static ModelPropertyList<M_Unit> _units = new ModelPropertyList<M_Unit> { link = true };
	public static ModelProperty<M_Team> _team = new ModelProperty<M_Team> { link = true };
	public static ReactiveProperty<int> _variants = new ReactiveProperty<int>();
	public static ReactiveProperty<int> _maxVariants = new ReactiveProperty<int>();
	public static ModelProperty<M_Class> _classModel = new ModelProperty<M_Class>();
	public static ReactivePropertyList<M_PassiveSkill> _passiveSkills = new ReactivePropertyList<M_PassiveSkill>();
	/// <summary>
	/// Constructed with 1, unlike the other float descriptors here; the accessors reach it only
	/// through _floatComposites.
	/// </summary>
	public static ReactiveProperty<float> _castSpeed = new ReactiveProperty<float>(1) { triggerNativeValue = true };

	/// <summary>
	/// A plain field, not a reactive descriptor, initialized empty so callers can add names without
	/// a null check.
	/// </summary>
	public HashSet<string> itemNames = new HashSet<string>();

	public Class classValue
	{
		get => _classValue.Get(this);
		set => _classValue.Set(this, value);
	}

	public string name
	{
		get => _name.Get(this);
		set => _name.Set(this, value);
	}

	public CList<M_Unit> units
	{
		get => _units.Get(this);
		set => _units.Set(this, value);
	}

	public M_Team team
	{
		get => _team.Get(this);
		set => _team.Set(this, value);
	}

	public int variants
	{
		get => _variants.Get(this);
		set => _variants.Set(this, value);
	}

	public int maxVariants
	{
		get => _maxVariants.Get(this);
		set => _maxVariants.Set(this, value);
	}

	public M_Class classModel
	{
		get => _classModel.Get(this);
		set => _classModel.Set(this, value);
	}

	public CList<M_PassiveSkill> passiveSkills
	{
		get => _passiveSkills.Get(this);
		set => _passiveSkills.Set(this, value);
	}

	public float castSpeed
	{
		get => _floatComposites.GetValue(_castSpeed);
		set => _floatComposites.SetValue(_castSpeed, value);
	}
	#endregion

	#region messages
	public M_BaseCSGroup()
	{
		_floatComposites = new CompositeMap<M_BaseCSGroup, float>(this);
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
		_floatComposites.Replace(property, deconstruction);
	}

	[OnSerializing]
	private void OnSerializingMethod(StreamingContext context)
	{
		// The map keeps CompositionEnabled false from here until OnSerializedMethod runs.
		_floatComposites.CompositionEnabled = false;
	}

	[OnSerialized]
	private void OnSerializedMethod(StreamingContext context)
	{
		_floatComposites.CompositionEnabled = true;
	}
	#endregion
}
