/*
 * For the player's team outside King of the Hill, hooks the health modifier of every current unit
 * and of every unit added later. OnHealthUpdate discards the incoming diff and returns percent of
 * total max health, capped at the missing health. When that amount is positive, it also spawns a
 * heal effect.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_MetabolismMutation : C_Mutation<M_MetabolismMutation>
{
	//------------------------------------------------------------------------------------------------------------

	public C_MetabolismMutation(M_MetabolismMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if ((model.team.identity == Team.Enemy) || (this.session.mode == GameMode.KingOfTheHill))
			return;

		model.team.Get<CList<M_Unit>>(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(OnInserted);

		var units = model.team.units;
		// Units already in the team are hooked here, since the insert subscription only sees later
		// additions.
		for (int i = 0; i < units.Count; i++)
			OnInserted(units[i]);
	}

	private void OnInserted(M_Unit unit)
	{
		unit.healthModifier.Subscribe(OnHealthUpdate);
	}

	/// <summary>
	/// Обработчик изменения здоровья.
	/// </summary>
	/// <returns>Скорректированное изменение здоровья.</returns>
	private float OnHealthUpdate(M_Unit unit, float diff)
	{
		float max = unit.totalMaxHealth;
		// Example: max 100, health 95, percent 10 gives min(10, 5) = 5. At full health the result
		// is 0 and no effect plays.
		diff = Mathf.Min(max * model.percent / 100f, max - unit.health);

		if (diff > 0)
		{
			var effect = M_Effect.Get();
			effect.unit = unit;
			Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/heal", 0f);
		}

		return diff;
	}

	protected override void UpgradeInternal(int level)
	{
		model.percent = model.percents[level - 1];
	}
}
