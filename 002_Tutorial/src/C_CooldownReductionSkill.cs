/*
 * Shortens the cooldowns of the unit's actions, active skills or class skill, as chosen by
 * model.skillType. Init wraps the cooldown property of each matching model in a
 * CooldownModificator and records it in _alreadyDecorated. For the Action and Active types it also
 * subscribes to later insertions and keeps the token in _tokenMap. OnDispose extracts every
 * recorded wrapper, unsubscribes the tokens and releases both pooled dictionaries.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public class C_CooldownReductionSkill
	: C_PassiveSkill<M_CooldownReductionSkill>
{
	/// <summary>
	/// Pooled map from each decorated action to its wrapper. It prevents double wrapping and lets
	/// OnDispose remove the exact wrapper.
	/// </summary>
	Dictionary<M_Action, CooldownModificator> _alreadyDecorated;

	/// <summary>
	/// Holds at most one token, stored under model.skillType. The Class case stores none.
	/// </summary>
	Dictionary<SkillType, ISubscriptionToken> _tokenMap;


	public C_CooldownReductionSkill(M_CooldownReductionSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_CooldownReductionSkill(M_CooldownReductionSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();

		_alreadyDecorated = DictionaryPool<
			M_Action, CooldownModificator
		>.Claim(4);

		_tokenMap = DictionaryPool<
			SkillType, ISubscriptionToken
		>.Claim(4);


		switch (model.skillType)
		{
			case SkillType.Action:
				for (var i = 0; i < unit.actions.Count; i++)
					DecorateSkill(unit.actions[i]);

				_tokenMap[model.skillType] = unit.Get(M_Unit._actions).Cast<ListObservable<M_Action>>().SubscribeToInserted(DecorateSkill);
				break;

			case SkillType.Active:
				for (var i = 0; i < unit.activeSkills.Count; i++)
					DecorateSkill(unit.activeSkills[i]);

				_tokenMap[model.skillType] = unit.Get(M_Unit._activeSkills).Cast<ListObservable<M_ActiveSkill>>().SubscribeToInserted(DecorateSkill);
				break;
			
			// Only the first M_CSkill among the actions is decorated, and no subscription is made,
			// so a class skill added later is not reduced.
			case SkillType.Class:
				for (var i = 0; i < unit.actions.Count; i++)
				{
					if (unit.actions[i] is M_CSkill)
					{
						DecorateSkill(unit.actions[i]);
						// Leaves Init directly; since nothing follows the switch, this has the
						// same effect as break.
						return;
					}
				}
				break;

			// Any other skill type throws after both dictionaries have been claimed.
			default: throw new System.NotImplementedException(
				$"Can't handle SkillType::{model.skillType}"
			);
		}
	}


	protected override void OnDispose()
	{
		base.OnDispose();

		foreach (var action in _alreadyDecorated.Keys)
		{
			if (action is IPropertyCompositor<float> compositor)
				compositor.ExtractComposition(
					M_Action._cooldown,
					DestructModelDecorator
				);
		}

		DictionaryPool.Release<
			M_Action, CooldownModificator
		>(_alreadyDecorated);

		_alreadyDecorated = null;

		foreach (var token in _tokenMap.Values)
			token.Unsubscribe();

		DictionaryPool.Release<
			SkillType, ISubscriptionToken
		>(_tokenMap);

		_tokenMap = null;
	}


	void DecorateSkill(M_Action action)
	{
		if (_alreadyDecorated.ContainsKey(action))
			return;

		if (action is IPropertyCompositor<float> compositor)
			compositor.EmbedComposition(
				M_Action._cooldown,
				CreateModelDecorator
			);
		else
			throw new System.NotImplementedException(
				$"Can't composite property on model {action.GetType()}"
			);

		// Outside a fight, elapsed cooldown is set to the cooldown read after decorating, which is
		// the reduced value. During a fight the running timer is left untouched.
		if (Global.Root.session.stage != SessionStage.Fight)
			action.elapsedCooldown = action.cooldown;
	}


	protected IPropertyComposition<float> CreateModelDecorator(
		IPropertyCompositor<float> compositor,
		IPropertyComposition<float> property
	)
	{
		var decorator = new CooldownModificator(property, Modify);

		// Keyed by the action model, so DestructModelDecorator can find this exact wrapper.
		_alreadyDecorated.Add(compositor as M_Action, decorator);

		return decorator;
	}


	protected IPropertyComposition<float> DestructModelDecorator(
		IPropertyCompositor<float> compositor,
		IPropertyComposition<float> property
	)
	{
		return ((IDecorator<IPropertyComposition<float>>)property)
			.RemoveDecorator<CooldownModificator, IPropertyComposition<float>>(
				_alreadyDecorated[compositor as M_Action]
			);
	}


	public float Modify(float cooldown)
	{
		// In percent mode, value 25 on cooldown 8 gives 0.75 × 8 = 6. In flat mode the value is
		// subtracted, so value 10 on cooldown 8 gives −2, clamped to 0.
		return Mathf.Max(0, model.percentage
			? (1f - model.value / 100f) * cooldown
			: cooldown - model.value
		);
	}


	public float Unmodify(float modifiedCooldown)
	{
		// Reverses Modify: in percent mode with value 25, 6 gives 6 / 0.75 = 8. In flat mode the
		// value is added back.
		return Mathf.Max(0, model.percentage
			? modifiedCooldown / (1f - model.value / 100f)
			: modifiedCooldown + model.value
		);
	}
}
