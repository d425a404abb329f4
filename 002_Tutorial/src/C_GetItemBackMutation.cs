/*
 * For the player's team outside King of the Hill, a unit added to the team's dead units returns
 * its item with a chance of percent per cent. For example, percent 25 succeeds when the random
 * value is below 0.25.
 */
using Newtonsoft.Json.Linq;

public class C_GetItemBackMutation : C_Mutation<M_GetItemBackMutation>
{
	//------------------------------------------------------------------------------------------------------------

	public C_GetItemBackMutation(M_GetItemBackMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if (model.team.identity == Team.Enemy || this.session.mode == GameMode.KingOfTheHill)
			return;

		model.team.Get<CList<M_Unit>>(M_Team._deadUnits).Cast<ListObservable<M_Unit>>().SubscribeToInserted(OnInserted);
	}

	private void OnInserted(M_Unit unit)
	{
		if (unit.item == null)
			return;

		if (Global.rnd.Value() < model.percent / 100f)
			Services.Items.AddItem(unit.item.name);
	}


	protected override void UpgradeInternal(int level)
	{
		// level is 1-based: level 1 reads percents[0].
		model.percent = model.percents[level - 1];
	}
}
