/*
 * Skill group model that adds a set of fields to the base group: activation, level, five float
 * parameter lists, required human counts, cooldown, mana cost and an owned tooltip.
 */
using Newtonsoft.Json;

using System.Diagnostics.CodeAnalysis;

public class M_CSGroup : M_BaseCSGroup
{
	#region properties
	public static ReactiveProperty<bool> _active = new ReactiveProperty<bool>();
	public static ReactivePropertyList<int> _humansRequired = new ReactivePropertyList<int>();
	public static ReactiveProperty<int> _level = new ReactiveProperty<int>();
	/// <summary>
	/// The five param lists are independent CLists of floats, and nothing here ties their lengths
	/// to each other or to level.
	/// </summary>
	public static ReactivePropertyList<float> _param1 = new ReactivePropertyList<float>();
	public static ReactivePropertyList<float> _param2 = new ReactivePropertyList<float>();
	public static ReactivePropertyList<float> _param3 = new ReactivePropertyList<float>();
	public static ReactivePropertyList<float> _param4 = new ReactivePropertyList<float>();
	public static ReactivePropertyList<float> _param5 = new ReactivePropertyList<float>();
	public static ReactiveProperty<float> _cooldown = new ReactiveProperty<float>();
	public static ReactiveProperty<float> _manaCost = new ReactiveProperty<float>();
	/// <summary>
	/// Declared without link = true, unlike the unit and team descriptors in the base class.
	/// </summary>
	public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>();

	public bool active
	{
		get => _active.Get(this);
		set => _active.Set(this, value);
	}

	public CList<int> humansRequired
	{
		get => _humansRequired.Get(this);
		set => _humansRequired.Set(this, value);
	}

	public int level
	{
		get => _level.Get(this);
		set => _level.Set(this, value);
	}

	public CList<float> param1
	{
		get => _param1.Get(this);
		set => _param1.Set(this, value);
	}

	public CList<float> param2
	{
		get => _param2.Get(this);
		set => _param2.Set(this, value);
	}

	public CList<float> param3
	{
		get => _param3.Get(this);
		set => _param3.Set(this, value);
	}

	public CList<float> param4
	{
		get => _param4.Get(this);
		set => _param4.Set(this, value);
	}

	public CList<float> param5
	{
		get => _param5.Get(this);
		set => _param5.Set(this, value);
	}

	/// <summary>
	/// A plain reactive value, not routed through a composite map the way castSpeed is in the base
	/// class or cooldown is in M_Action.
	/// </summary>
	public float cooldown
	{
		get => _cooldown.Get(this);
		set => _cooldown.Set(this, value);
	}

	public float manaCost
	{
		get => _manaCost.Get(this);
		set => _manaCost.Set(this, value);
	}

	public M_Tooltip tooltip
	{
		get => _tooltip.Get(this);
		set => _tooltip.Set(this, value);
	}
	#endregion
}
