/*
 * Non-generic default attack bound to M_DefaultAttack models; both constructors pass straight
 * through to the generic base.
 */
using Newtonsoft.Json.Linq;

public class C_DefaultAttack : C_DefaultAttack<M_DefaultAttack>
{
	//construst
	public C_DefaultAttack(M_DefaultAttack model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_DefaultAttack(M_DefaultAttack model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}
}
