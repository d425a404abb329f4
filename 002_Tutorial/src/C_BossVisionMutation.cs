/*
 * For the player's team outside King of the Hill, marks every boss room as Unexplored. It does
 * this once when constructed and again each time the session's rooms value changes, so the boss
 * rooms of every new level get the same state.
 */
using System;
using Newtonsoft.Json.Linq;

public class C_BossVisionMutation : C_Mutation<M_BossVisionMutation>
{
	//------------------------------------------------------------------------------------------------------------

	public C_BossVisionMutation(M_BossVisionMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if (model.team.identity == Team.Enemy || this.session.mode == GameMode.KingOfTheHill)
			return;

		session.Get<M_Rooms>(M_Session._rooms).Subscribe(OnNewLevel);

		OnNewLevel(session.rooms);
	}

	private void OnNewLevel(M_Rooms rooms)
	{
		// A null rooms value is ignored.
		if (rooms == null)
			return;

		foreach (var item in rooms.rooms.Values)
			if (item.type.Has(RoomType.Boss))
				item.Set(M_Room._state, RoomState.Unexplored);
	}
}
