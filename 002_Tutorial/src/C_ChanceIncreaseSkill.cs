/*
 * Raises the chance of the unit's other probabilistic passive skills. Init wraps the chance
 * property of every current IProbable passive skill and subscribes to skills inserted later. Each
 * wrapper is recorded per skill in _alreadyDecorated, so a skill is wrapped only once and its
 * exact wrapper can be removed on dispose. OnDispose extracts those wrappers, returns the pooled
 * dictionary and drops the subscription.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class C_ChanceIncreaseSkill
	: C_PassiveSkill<M_ChanceIncreaseSkill>
{
	/// <summary>
	/// Pooled. It is claimed in Init and released in OnDispose, and is null outside that span.
	/// </summary>
	Dictionary<M_PassiveSkill, ChanceModificator> _alreadyDecorated;

	ISubscriptionToken _token;

	public C_ChanceIncreaseSkill(M_ChanceIncreaseSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_ChanceIncreaseSkill(M_ChanceIncreaseSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();

		// Must be claimed before the loop, because CreateModelDecorator writes into it during
		// decoration.
		_alreadyDecorated = DictionaryPool<
			M_PassiveSkill, ChanceModificator
		>.Claim(4);

		for (var i = 0; i < unit.passiveSkills.Count; i++)
			DecorateSkill(unit.passiveSkills[i]);

		// Skills inserted later go through the same checks in DecorateSkill.
		_token = unit.Get(M_Unit._passiveSkills).Cast<ListObservable<M_PassiveSkill>>().SubscribeToInserted(DecorateSkill);
	}


	protected override void OnDispose()
	{
		base.OnDispose();

		foreach (var action in _alreadyDecorated.Keys)
		{
			if (action is IPropertyCompositor<float> compositor)
				compositor.ExtractComposition(
					action.ResolveProperty<float>(nameof(IProbable.chance)),
					DestructModelDecorator
				);
		}

		DictionaryPool.Release<
			M_PassiveSkill, ChanceModificator
		>(_alreadyDecorated);

		_alreadyDecorated = null;

		_token?.Unsubscribe();
	}


	void DecorateSkill(M_PassiveSkill skill)
	{
		if (skill is IProbable == false)
			return;

		// Skips skills already wrapped, so the same skill is never decorated twice.
		if (_alreadyDecorated.ContainsKey(skill))
			return;

		// A probable skill that can't compose a float property makes the caller throw.
		if (skill is IPropertyCompositor<float> compositor)
			compositor.EmbedComposition(
				skill.ResolveProperty<float>(nameof(IProbable.chance)),
				CreateModelDecorator
			);
		else
			throw new System.NotImplementedException(
				$"Can't composite property on model {skill.GetType()}"
			);
	}


	protected IPropertyComposition<float> CreateModelDecorator(
		IPropertyCompositor<float> compositor,
		IPropertyComposition<float> property
	)
	{
		var decorator = new ChanceModificator(property, Modify);

		// Keyed by the skill model, so DestructModelDecorator can later find this exact wrapper.
		_alreadyDecorated.Add(compositor as M_PassiveSkill, decorator);

		return decorator;
	}


	protected IPropertyComposition<float> DestructModelDecorator(
		IPropertyCompositor<float> compositor,
		IPropertyComposition<float> property
	)
	{
		// Removes the specific wrapper recorded for this skill rather than just any
		// ChanceModificator.
		return ((IDecorator<IPropertyComposition<float>>)property)
			.RemoveDecorator<ChanceModificator, IPropertyComposition<float>>(
				_alreadyDecorated[compositor as M_PassiveSkill]
			);
	}


	public float Modify(float chance)
	{
		// The result stays within 0 to 100. In percent mode, value 50 turns 40 into 60. In flat
		// mode, value 70 turns 40 into 110, which is clamped to 100.
		return Mathf.Clamp(
			model.percentage
				? (1f + model.value / 100f) * chance
				: chance + model.value,
			0, 100
		);
	}


	/// <summary>
	/// Inverse of Modify before clamping: in percent mode with value 50, 60 gives back 40. A value
	/// that Modify capped at 100 does not map back to its input.
	/// </summary>
	public float Unmodify(float modifiedChance)
	{
		return Mathf.Max(0, model.percentage
			? modifiedChance / (1f + model.value / 100f)
			: modifiedChance - model.value
		);
	}
}
