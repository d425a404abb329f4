/*
 * Casts a random stat change each time ReadyToAct runs. A coin flip chooses buff or debuff, and
 * with it the animations, and one of Armor, Damage or AttackSpeed is picked. StartExecution spawns
 * a cast effect whose view receives a stat index and a buff flag. Interact gives every attackable
 * ally, for a buff, or every attackable enemy, for a debuff, a percentage status for that stat,
 * reusing one already tied to this model.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_SciCastSkill : C_ActiveSkill<M_SciCastSkill>
{
	private static readonly string[] buffAnimationNames = { "cast-buff", "cast-buff-recovery" };
	private static readonly string[] debuffAnimationNames = { "cast-debuff", "cast-debuff-recovery" };
	private static readonly Stat[] stats = new Stat[3] { Stat.Armor, Stat.Damage, Stat.AttackSpeed };
	/// <summary>
	/// Because this field is static, the most recent ReadyToAct of any instance decides which
	/// animations every instance reports.
	/// </summary>
	private static string[] _animationNames;
	public override string BTName => "NC-SciCast";
	public override string[] animationNames => _animationNames;

	public C_SciCastSkill(M_SciCastSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{

	}

	public C_SciCastSkill(M_SciCastSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{

	}

	public override bool ReadyToAct()
	{
		// A roll below 0.5 means buff, so buff and debuff are about equally likely.
		bool isBuff = Global.rnd.Value() < 0.5f;
		_model.castType = isBuff ? M_SciCastSkill.CastType.Buff : M_SciCastSkill.CastType.Debuff;
		_animationNames = isBuff ? buffAnimationNames : debuffAnimationNames;
		_model.stat = Global.rnd.Element(stats);
		return true;
	}

	public override void StartExecution()
	{
		base.StartExecution();
		var effect = M_Effect.Get();
		effect.unit = unit;
		Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/sci-tower-cast", 0f);
		// Damage maps to 0, Armor to 1, and any other stat (here AttackSpeed) to 2.
		effect.view.SetInt("type", _model.stat == Stat.Damage ? 0 : _model.stat == Stat.Armor ? 1 : 2);
		effect.view.SetBool("buff", _model.castType == M_SciCastSkill.CastType.Buff);
	}

	public override bool IsStillApplicable()
	{
		return true;
	}

	protected override void Interact()
	{
		AddStatusesToUnits();
	}

	#region private
	private M_StatBonusStatus ConstructStatus(IC_Status<M_StatBonusStatus> statusController, M_Unit unit)
	{
		bool isBuff = _model.castType == M_SciCastSkill.CastType.Buff;
		float amount;
		switch (_model.stat)
		{
			case Stat.Damage:
				// Debuff amounts are negated; for example, armorDebuff 20 gives a -20 percent
				// status.
				amount = isBuff ? _model.damageBuff : -_model.damageDebuff;
				break;
			case Stat.Armor:
				amount = isBuff ? _model.armorBuff : -_model.armorDebuff;
				break;
			case Stat.AttackSpeed:
				amount = isBuff ? _model.asBuff : -_model.asDebuff;
				break;
			default:
				// Unreachable with the stats array, which holds only the three handled stats.
				return null;
		}
		var status = statusController.CreateStatus(unit, StatusScope.Timed, StatusPriority.Temporary, _model, "SciCast");
		status.Setup(amount, true);
		return status;
	}

	void AddStatusesToUnits()
	{
		var units = _model.castType == M_SciCastSkill.CastType.Debuff ? unit.team.enemy.units : unit.team.units;
		var statusController = _model.stat.GetStatusController();
		for (int i = 0; i < units.Count; i++)
		{
			var u = units[i];
			if (!u.canBeAttacked)
			{
				continue;
			}
			// An existing status for this model keeps the amount it was created with; only its
			// duration is activated again.
			var status = statusController.GetStatus(u, _model) ?? ConstructStatus(statusController, u);
			statusController.Activate(status, _model.duration);
		}
	}

	/// <summary>
	/// Left empty because AddStatusesToUnits chooses its own units from the allied or enemy team.
	/// </summary>
	protected override void DetermineTargets()
	{

	}
	#endregion
}
