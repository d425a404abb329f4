/*
 * Sometimes raises the unit's crit multiplier to the model's value, through the fight controller's
 * crit hook. The hook is subscribed in Init and removed in OnDispose.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_CriticalStrikeSkill
	: C_PassiveSkill<M_CriticalStrikeSkill>
{
	public C_CriticalStrikeSkill(M_CriticalStrikeSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_CriticalStrikeSkill(M_CriticalStrikeSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();

		unit.fightController.OnModifyCrit += ModifyCrit;
	}


	protected override void OnDispose()
	{
		base.OnDispose();

		unit.fightController.OnModifyCrit -= ModifyCrit;
	}


	void ModifyCrit(ref float mult)
	{
		// Chance is in percent, so 25 gives a threshold of 0.25. Max keeps any higher multiplier
		// already set by another handler.
		if (Global.rnd.Value() < model.chance / 100f)
			mult = Mathf.Max(mult, model.mult);
	}
}
