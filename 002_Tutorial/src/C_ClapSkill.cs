/*
 * Clap attack: ReadyToAct stores a valid target only when it is in range. Interact walks jc,
 * pruning dead or disposed units. Each visible unit in range that has no active knockback receives
 * a fly knockback pushing it away from the clapper, carrying magical damage.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class C_ClapSkill : C_ActiveSkill<M_ClapSkill>
{
    private static readonly string[] _animationNames = { "clap", "clap-recovery" };
    private static readonly float knockbackSpeed = 180f;
    private static readonly float knockbackAcceleration = -150f;
	private static readonly KnockbackType knockbackType = KnockbackType.Fly;
    public override string BTName => "NC-ClapSkill";
    public override float SkillRange => 16f;
    public override string[] animationNames => _animationNames;

    public C_ClapSkill(M_ClapSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {

    }

    public C_ClapSkill(M_ClapSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {

    }

    public override bool ReadyToAct()
    {
        var target = FindValidTarget();
        if (target != null && InRange(target))
        {
            _model.target = target;
            return true;
        }
        return false;
    }

    protected override M_Damage CreateDamage()
    {
        return M_Damage.Get(DamageType.Magical, _model.damage, unit, _model.target);
    }

    protected M_Knockback CreateKnockback(M_Unit target)
    {
        // The knockback is built from the clapper's and the victim's positions, so it points away
        // from the clapper.
        return M_Knockback.Get(knockbackType, knockbackSpeed, knockbackAcceleration, unit.view.tr.position, target.view.tr.position);
    }

    protected override void Interact()
    {
        // Reverse iteration keeps the indices valid while RemoveAt drops entries.
        for (int i = jc.Count - 1; i >= 0; --i)
        {
            var u = jc[i];
            if (u.dead || u.disposed)
            {
                jc.RemoveAt(i);
                continue;
            }
            // Units that already have a knockback are skipped, so a second knockback never stacks
            // on the first.
            if (!u.hidden && u.knockback == null && InRange(jc[i]))
            {
                var d = CreateDamage();
                // CreateDamage aims at the stored skill target, so the damage is retargeted to
                // each victim.
                d.target = u;
                var k = CreateKnockback(u);
                k.damage = d;
                u.fightController.ApplyKnockBack(k);
            }
        }
    }
}
