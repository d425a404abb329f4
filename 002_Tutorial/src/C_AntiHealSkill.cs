/*
 * Turns healing received by enemy units into direct damage for the length of a fight. BeforeFight
 * subscribes OnHeal to each living enemy's fight controller. AfterFight removes the handler from
 * both living and dead enemies.
 */
using Newtonsoft.Json.Linq;

public class C_AntiHealSkill
	: C_PassiveSkill<M_AntiHealSkill>
{
	public C_AntiHealSkill(M_AntiHealSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_AntiHealSkill(M_AntiHealSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	void OnHeal(M_Damage damage)
	{
		if (damage.type.Has(DamageType.Heal) == false)
			return;

		// The assignment replaces the whole flag set, so any other flags combined with Heal are
		// dropped along with it.
		damage.type = DamageType.Direct;
	}


	public override void BeforeFight()
	{
		// Only enemies present when the fight starts are hooked. Units that join the team later
		// get no handler.
		for (var i = 0; i < unit.team.enemy.units.Count; i++)
			unit.team.enemy.units[i].fightController.OnHeal += OnHeal;
	}


	/// <summary>
	/// Unhooks every enemy, both living and dead, since dead units can still hold the handler.
	/// </summary>
	public override void AfterFight()
	{
		for (var i = 0; i < unit.team.enemy.units.Count; i++)
		{
			var u = unit.team.enemy.units[i];

			u.fightController.OnHeal -= OnHeal;
		}

		for (var i = 0; i < unit.team.enemy.deadUnits.Count; i++)
		{
			var u = unit.team.enemy.deadUnits[i];

			u.fightController.OnHeal -= OnHeal;
		}
	}
}
