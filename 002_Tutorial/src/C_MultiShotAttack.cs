/*
 * Non-generic multi-shot attack for M_MultiShotAttack models; both constructors forward unchanged
 * to the generic base.
 */
using Newtonsoft.Json.Linq;

public class C_MultiShotAttack : C_MultiShotAttack<M_MultiShotAttack>
{
	//construst
	public C_MultiShotAttack(M_MultiShotAttack model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_MultiShotAttack(M_MultiShotAttack model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}
}
