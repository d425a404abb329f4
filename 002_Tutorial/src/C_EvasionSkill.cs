/*
 * Gives the unit a percent chance to evade, answered through the fight controller's OnTryToEvade
 * hook. The hook is subscribed in Init and removed in OnDispose.
 */
using Newtonsoft.Json.Linq;

public class C_EvasionSkill
	: C_PassiveSkill<M_EvasionSkill>
{
	public C_EvasionSkill(M_EvasionSkill _model, M_Unit _unit, JObject parameters = null)
		: base(_model, _unit, parameters)
	{
	}

	public C_EvasionSkill(M_EvasionSkill _model, M_Unit _unit, bool fromSave)
		: base(_model, _unit, fromSave)
	{
	}


	protected override void Init()
	{
		base.Init();
		
		unit.fightController.OnTryToEvade += OnTryToEvade;
	}


	protected override void OnDispose()
	{
		base.OnDispose();
		
		unit.fightController.OnTryToEvade -= OnTryToEvade;
	}


	void OnTryToEvade(ref bool success)
	{
		// Once success is true it stays true and no roll is made. Otherwise, with chance 30, the
		// unit evades when Global.rnd.Value() is below 0.3.
		success = success || Global.rnd.Value() < model.chance / 100f;
	}
}
