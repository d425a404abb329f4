/*
 * On each shop reroll, discounts one random shop item by percent of its cost and marks it
 * discounted. The discount is at least 1, the new cost is rounded and kept at or above zero. At
 * level 0 the mutation does nothing, and rerolls within five frames of the last applied one are
 * ignored.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_ItemDiscountMutation : C_Mutation<M_ItemDiscountMutation>
{
	private int frame = Int32.MinValue;

	//------------------------------------------------------------------------------------------------------------

	public C_ItemDiscountMutation(M_ItemDiscountMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if ((model.team.identity == Team.Enemy) || (this.session.mode == GameMode.KingOfTheHill))
			return;

		session.triggers.Get<bool>(M_SessionTriggers._reroll).Subscribe(OnRoll);
	}

	private void OnRoll(bool value)
	{
		if (model.level == 0)
			return;

		// скидка работает асинхронно, нужно след. стоимость обновления уменьшать
		// потому что RollController будет его перезаписывать
		if (frame + 5 > Time.frameCount)
			return;

		frame = Time.frameCount;

		M_Item item = Global.rnd.Element(session.itemShop.items);
		// Example: cost 7 at 10% gives diff max(0.7, 1) = 1 and a new cost of round(6) = 6.
		float diff = Mathf.Max(item.cost * model.percent / 100f, 1f);
		item.Set(M_Item._cost, Mathf.Max(Mathf.Round(item.cost - diff), 0));
		item.Set(M_Item._discount, true);
	}


	protected override void UpgradeInternal(int level)
	{
		model.percent = model.percents[level - 1];
	}
}
