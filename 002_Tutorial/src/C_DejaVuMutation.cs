/*
 * Gives the player one second chance. Before each move it snapshots the session into savedData. On
 * a loss it cancels the loss only if used is false, starts the DejaVu dialog and unsubscribes, so
 * it intervenes at most once per controller. When the current level changes, a set used flag is
 * cleared and the tooltip is rebuilt.
 */
using Newtonsoft.Json.Linq;

public class C_DejaVuMutation : C_Mutation<M_DejaVuMutation>
{
	public C_DejaVuMutation(M_DejaVuMutation _model, bool fromSave, JObject parameters)
		: base(_model, fromSave, parameters)
	{
		if ((model.team.identity == Team.Enemy) || (this.session.mode == GameMode.KingOfTheHill))
			return;

		session.triggers.Get<bool>(M_SessionTriggers._beforeMove).Subscribe(OnBeforeMove);
		session.levels.Get<int>(M_Levels._currentLevel).Subscribe(OnLevel);
		session.controller.OnLoss += OnLoss;
	}

	private void OnBeforeMove(bool a)
	{
		if (model.used)
			return;

		// used is true while the snapshot is taken, so the saved data records the mutation as
		// used; the live flag is reset to false right after.
		model.tooltip.parameters["used"] = model.used = true;
		model.savedData = null;
		model.savedData = Savegame.PrepareData(Global.Root.session);
		model.tooltip.parameters["used"] = model.used = false;
	}

	private void OnLevel(int a)
	{
		if (model.used)
		{
			model.Set(M_DejaVuMutation._used, false);

			model.tooltip.parameters["used"] = false;
			model.tooltip.controller.Build(null);
		}
	}

	private void OnLoss(ref bool proceed)
	{
		// Another handler has already cancelled the loss, so there is nothing to do.
		if (!proceed)
			return;

		if (model.used)
			return;

		session.controller.OnLoss -= OnLoss;
		Services.Dialogs.StartDialog("DejaVu");
		proceed = false;
	}
}
