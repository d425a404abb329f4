/*
 * Base model for passive skills, holding a reactive name, subType, icon, tooltip, mana cost and a
 * linked source mutation. It also holds a per-instance CompositeMap, and subclasses route float
 * properties such as chance through it. Outside code adds or removes compositions on a float
 * property through the IPropertyCompositor members. Composition is switched off while Json.NET
 * serializes the model.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Runtime.Serialization;

public class M_PassiveSkill : Model, IM_Skill, IM_PassiveSkill, IPropertyCompositor<float>
{
	/// <summary>
	/// Created in the constructor for each instance, and cleared again in BeforeDispose.
	/// </summary>
	protected CompositeMap<M_PassiveSkill, float> _floatComposites;
	public M_PassiveSkill()
	{
		_floatComposites = new CompositeMap<M_PassiveSkill, float>(this);
	}
	protected override void BeforeDispose()
	{
		_floatComposites.Clear();
	}

	/// <summary>
	/// The explicit interface member forwards to the protected virtual method, so subclasses can
	/// override embedding.
	/// </summary>
	void IPropertyCompositor<float>.EmbedComposition(Property<float> property, System.Func<IPropertyCompositor<float>, IPropertyComposition<float>, IPropertyComposition<float>> construction)
	{
		EmbedComposition(property, construction);
	}
	/// <summary>
	/// Embedding and extracting both call Replace and differ only in the function they pass for the
	/// property.
	/// </summary>
	protected virtual void EmbedComposition(Property<float> property, System.Func<IPropertyCompositor<float>, IPropertyComposition<float>, IPropertyComposition<float>> construction)
	{
		_floatComposites.Replace(property, construction);
	}
	void IPropertyCompositor<float>.ExtractComposition(Property<float> property, System.Func<IPropertyCompositor<float>, IPropertyComposition<float>, IPropertyComposition<float>> deconstruction)
	{
		ExtractComposition(property, deconstruction);
	}
	protected virtual void ExtractComposition(Property<float> property, System.Func<IPropertyCompositor<float>, IPropertyComposition<float>, IPropertyComposition<float>> deconstruction)
	{
		_floatComposites.Replace(property, deconstruction);
	}

	/// <summary>
	/// Json.NET calls this before writing the object and the method below after it, so composition
	/// is off only while the object is being written.
	/// </summary>
	[OnSerializing]
	void OnSerializingMethod(StreamingContext context)
	{
		_floatComposites.CompositionEnabled = false;
	}
	[OnSerialized]
	void OnSerializedMethod(StreamingContext context)
	{
		_floatComposites.CompositionEnabled = true;
	}

	/// <summary>
	/// When complete is true the model is committed first; the _refresh trigger fires in both
	/// cases.
	/// </summary>
	public void Refresh(bool complete)
	{
		if(complete)
		{
			Commit();
		}
		_refresh.Set(this, true);
	}

	/// <summary>
	/// Left out of the JSON output.
	/// </summary>
	[JsonIgnore]
	public IC_PassiveSkill controller;
	public static TriggerProperty _refresh = new TriggerProperty();

	public static ReactiveStringProperty _name = new ReactiveStringProperty();

	public string name 
	{
		get => _name.Get(this);
        set => _name.Set(this, value);
    }

	public static ReactiveStringProperty _subType = new ReactiveStringProperty();

    public string subType
    {
        get => _subType.Get(this);
        set => _subType.Set(this, value);
    }

	public static ReactiveStringProperty _icon = new ReactiveStringProperty();

	/// <summary>
	/// The icon is left out of the JSON output.
	/// </summary>
	[JsonIgnore]
	public string icon 
	{
		get => _icon.Get(this);
		set => _icon.Set(this, value); 
	}
	public static ModelProperty<M_Mutation> _sourceMutation = new ModelProperty<M_Mutation>() { link = true };

	public M_Mutation sourceMutation 
	{
		get => _sourceMutation.Get(this);
        set => _sourceMutation.Set(this, value);
    }

	public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>();

	public M_Tooltip tooltip
	{
		get => _tooltip.Get(this);
        set => _tooltip.Set(this, value);
    }

	public static ReactiveProperty<float> _manaCost = new ReactiveProperty<float>();

	public float manaCost 
	{ 
		get => _manaCost.Get(this);
		set => _manaCost.Set(this, value); 
	}
}
