/*
 * Active skill model that adds four things to the action model: a duration, an owned tooltip, a
 * linked source mutation and a refresh trigger.
 */
using Newtonsoft.Json;


public class M_ActiveSkill : M_Action, IM_ActiveSkill
{
	#region properties
	public static TriggerProperty _refresh = new TriggerProperty();
	public static ReactiveProperty<float> _duration = new ReactiveProperty<float>();
	public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>();
	public static ModelProperty<M_Mutation> _sourceMutation = new ModelProperty<M_Mutation>() { link = true };

	public float duration
	{
		get => _duration.Get(this);
		set => _duration.Set(this, value);
	}

	public M_Tooltip tooltip
	{
		get => _tooltip.Get(this);
		set => _tooltip.Set(this, value);
	}

	public M_Mutation sourceMutation
	{
		get => _sourceMutation.Get(this);
		set => _sourceMutation.Set(this, value);
	}
	#endregion

	#region methods
	public void Refresh(bool complete)
	{
		// The trigger is always set, but Commit runs only when complete is true; with false,
		// committing is left to the caller.
		_refresh.Set(this, true);
		if (complete)
		{
			Commit();
		}
	}
	#endregion
}
