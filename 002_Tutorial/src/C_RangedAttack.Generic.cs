/*
 * Default attack whose Interact launches a projectile carrying the damage rather than applying it
 * at once; ranged subclasses build on this.
 */
using Newtonsoft.Json.Linq;

public class C_RangedAttack<TSkillModel> : C_DefaultAttack<TSkillModel> where TSkillModel : M_DefaultAttack
{
	//construct
	public C_RangedAttack(TSkillModel model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
	{
	}

	public C_RangedAttack(TSkillModel model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
	{
	}

	protected override void Interact()
	{
		M_Damage damage = CreateDamage();
		view.LaunchProjectile(damage);
	}
}
