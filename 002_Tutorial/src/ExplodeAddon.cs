/// <summary>
/// During the fight stage, deals the skill's magical damage to every attackable enemy of the unit
/// within the skill radius of the effect position, disposing each damage object after applying it.
/// </summary>
public class ExplodeAddon : PassiveSkillEffectAddon<M_ExplodeSkill, M_Effect>
{
    protected override void OnApply()
    {
        if (Global.Root.session.stage == SessionStage.Fight)
        {
            var units = unit.team.enemy.units;

            for (int i = units.Count - 1; i >= 0; i--)
            {
                var target = units[i];
                if (target.canBeAttacked && DistanceUtils.InRadius(effect.pos, unit, target, model.radius))
                    CS_Damage.Apply(M_Damage.Get(DamageType.Magical, model.damage, unit, target)).Dispose();
            }
        }
    }
}
