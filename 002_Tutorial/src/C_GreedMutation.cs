/*
 * For the player's team outside King of the Hill, scales each gold change that passes through the
 * session's gold updater by 1 + percent/100. For example, percent 20 turns a diff of 10 into 12.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class C_GreedMutation : C_Mutation<M_GreedMutation>
{
	//------------------------------------------------------------------------------------------------------------

	public C_GreedMutation(M_GreedMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if ((model.team.identity == Team.Enemy) || (this.session.mode == GameMode.KingOfTheHill))
			return;

		session.goldUpdater.Subscribe(OnGoldUpdate);
	}

	private float OnGoldUpdate(M_Session session, float diff)
	{
		diff *= 1 + (model.percent / 100f);
		return diff;
	}

	protected override void UpgradeInternal(int level)
	{
		// level is 1-based: level 1 reads percents[0].
		model.percent = model.percents[level - 1];
	}
}
