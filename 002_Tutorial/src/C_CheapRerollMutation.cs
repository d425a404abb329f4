/*
 * Lowers the item shop's reroll cost by the mutation's discount, reacting to each change of the
 * shop's roll cost. OnCost writes the reduced cost through a delayed call. The frame field makes
 * any call within five frames of the last applied one return early, which keeps the handler from
 * reacting to its own write.
 */
using System;
using MEC;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_CheapRerollMutation : C_Mutation<M_CheapRerollMutation>
{
	/// <summary>
	/// Starts at Int32.MinValue so the first OnCost always passes the five-frame check.
	/// </summary>
	private int frame = Int32.MinValue;

	//------------------------------------------------------------------------------------------------------------

	public C_CheapRerollMutation(M_CheapRerollMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if ((model.team.identity == Team.Enemy) || (this.session.mode == GameMode.KingOfTheHill) || (session.itemShop == null))
			return;

		session.itemShop.Get<float>(M_Shop._rollCost).Subscribe(OnCost);

		if (!fromSave)
			OnCost(session.itemShop.rollCost);
	}

	private void OnCost(float cost)
	{
		// дешевое обновление работает асинхронно, нужно след. стоимость обновления уменьшать
		// потому что RollController будет его перезаписывать
		if (frame + 5 > Time.frameCount)
			return;

		frame = Time.frameCount;

		MECUtils.Delay(() => session.itemShop.Set(M_Shop._rollCost, Mathf.Max(cost - model.discount, 0)));
	}

	protected override void UpgradeInternal(int level)
	{
		int diff = model.discount;
		model.discount = model.discounts[level - 1];

		if (session.itemShop == null)
			return;

		float cost = session.itemShop.rollCost;

		// Adds the old discount back so the new one is taken from the undiscounted cost. Example:
		// cost 8, old discount 2, new discount 3 gives OnCost(10) and a final cost of 7, never
		// below 0.
		OnCost(cost + diff);
	}
}
