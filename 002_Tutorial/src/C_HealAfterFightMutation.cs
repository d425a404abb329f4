/*
 * After every fight, heals each unit of the team by percent of its total max health, caps the
 * result at that maximum and commits the health. The subscription is dropped when the model is
 * disposed. Example: max 200, health 150, percent 30 gives 150 + 60, capped to 200.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_HealAfterFightMutation : C_Mutation<M_HealAfterFightMutation>
{
	//------------------------------------------------------------------------------------------------------------

	public C_HealAfterFightMutation(M_HealAfterFightMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		session.triggers.Get<bool>(M_SessionTriggers._afterFight).Subscribe(OnFightEnd);
		model.OnDispose += () => session.triggers.Get<bool>(M_SessionTriggers._afterFight).Unsubscribe(OnFightEnd);
	}

	private void OnFightEnd(bool value)
	{
		CList<M_Unit> units = model.team.units;

		for (int i = 0; i < units.Count; i++)
		{
			float max = units[i].totalMaxHealth;
			units[i].health = Mathf.Min(max, units[i].health + max * model.percent / 100f);
			units[i].Commit(M_Unit._health);
		}
	}

	protected override void UpgradeInternal(int level)
	{
		// level is 1-based: level 1 reads percents[0].
		model.percent = model.percents[level - 1];
	}
}
