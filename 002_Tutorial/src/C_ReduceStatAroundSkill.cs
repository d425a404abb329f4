/*
 * Lowers one stat of every enemy. For each enemy, Interact spawns a delayed debuff effect from the
 * caster's position, using the prefab mapped to the model's stat and carrying an Addon. When that
 * effect applies, the Addon reuses or creates a timed status for this model on the enemy, set up
 * with the negated amount, and activates it for the model's duration. ReadyToAct and
 * IsStillApplicable always return true.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_ReduceStatAroundSkill : C_ActiveSkill<M_ReduceStatAroundSkill>
{
	/// <summary>
	/// Only Armor and AttackSpeed have entries, here and in _soundMap; for any other stat, the
	/// lookups in Interact and PlaySound throw KeyNotFoundException.
	/// </summary>
	protected static readonly Dictionary<Stat, string> _effectsMap = new Dictionary<Stat, string>
	{
		[Stat.Armor] = "Effects/Prefabs/armor-reducer-debuff",
		[Stat.AttackSpeed] = "Effects/Prefabs/slower-debuff"
	};
	protected static readonly Dictionary<Stat, string> _soundMap = new Dictionary<Stat, string>
	{
		[Stat.Armor] = "ReduceArmorAround",
		[Stat.AttackSpeed] = "slower_cast"
	};
	public override string BTName => "NC-Skill";


	public C_ReduceStatAroundSkill(M_ReduceStatAroundSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{

	}

	public C_ReduceStatAroundSkill(M_ReduceStatAroundSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{

	}

	public override bool ReadyToAct()
	{
		return true;
	}

	public override bool IsStillApplicable()
	{
		return true;
	}

	protected override void PlaySound()
	{
		PlaySound(_soundMap[_model.stat]);
	}

	protected override void Interact()
	{
		var enemies = unit.team.enemy.units;
		for (int i = 0; i < enemies.Count; ++i)
		{
			var effect = M_Effect.Get<M_DelayedDebuffEffect>();
			effect.unit = enemies[i];
			effect.sourcePosition = view.tr.position;
			// No unit is passed to the addon; it reads its victim from effect.unit.
			effect.addons.Add(ActiveSkillEffectAddon<M_ReduceStatAroundSkill, M_DelayedDebuffEffect>.Get<Addon>(_model, null, effect));
			effect.creationTime = Time.time;
			Services.PrefabEffectPool.Create(effect, _effectsMap[_model.stat], 0.56f);
		}
	}

	class Addon : ActiveSkillEffectAddon<M_ReduceStatAroundSkill, M_DelayedDebuffEffect>
	{
		private IC_Status<M_StatBonusStatus> _statusController;

		protected override void OnInit()
		{
			base.OnInit();
			// The status controller is chosen from the model's stat once, when the addon is
			// initialised.
			_statusController = model.stat.GetStatusController();
		}

		protected override void OnApply()
		{
			var status = _statusController.GetStatus(effect.unit, model);
			if (status == null)
			{
				status = _statusController.CreateStatus(effect.unit, StatusScope.Timed, StatusPriority.Temporary, model, $"Reduce{model.stat}Around");
				// Setup runs only on creation: amount 5 with percentage true becomes -5 percent.
				// An existing status keeps its original amount and is only activated again.
				status.Setup(-model.amount, model.percentage);
			}
			_statusController.Activate(status, model.duration);
		}
	}
}
