/*
 * Class model pairing a class value with a linked skill group and its own tooltip; the skill
 * descriptor sets link = true while the tooltip's does not.
 */
using Newtonsoft.Json;

public class M_Class : Model
{
	#region properties
	public static ReactiveProperty<Class> _classValue = new ReactiveProperty<Class>();
	public static ModelProperty<M_CSGroup> _skill = new ModelProperty<M_CSGroup> { link = true };
	public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>();

	public Class classValue
	{
		get => _classValue.Get(this);
		set => _classValue.Set(this, value);
	}

	public M_CSGroup skill
	{
		get => _skill.Get(this);
		set => _skill.Set(this, value);
	}

	public M_Tooltip tooltip
	{
		get => _tooltip.Get(this);
		set => _tooltip.Set(this, value);
	}
	#endregion
}
