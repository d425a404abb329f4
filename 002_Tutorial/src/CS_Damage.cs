/*
 * Resolves one damage record against its target. Apply first lets the target's fight controller
 * mark the record as evaded. If the record is not evaded, the first matching type flag picks a
 * modification path: armor, resistance, heal or direct, with controller events raised around it.
 * InflictDamage then changes health or mana and rewrites amount to the change that was actually
 * made. The record's BeforeModification, BeforeApplication and AfterApplication hooks run only for
 * damage that was not evaded.
 */
using UnityEngine;

public static class CS_Damage {
    public static M_Damage Apply(this M_Damage damage) {
        var target = damage.target;
        var fc     = target.fightController;
        fc.TryToEvade(damage);
        
        if (!damage.evaded) {
            switch (damage.type) {
                // The guards are checked from top to bottom, so a type that carries both Physical
                // and Magical takes only the armor path. A type with none of these four flags gets
                // no modification, but BeforeApplication still runs.
                case var _ when damage.type.Has(DamageType.Physical): {
                    fc.RaiseOnPhysicalDamage(damage);
                    damage.BeforeModification();
                    fc.RaiseOnBeforeArmorApplied(damage);
                    damage.ApplyArmor(target);
                    fc.RaiseOnAfterArmorApplied(damage);
                    break;
                }
                case var _ when damage.type.Has(DamageType.Magical): {
                    damage.BeforeModification();
                    fc.RaiseOnBeforeResistanceApplied(damage);
                    damage.ApplyResistance(target);
                    fc.RaiseOnAfterResistanceApplied(damage);
                    break;
                }
                case var _ when damage.type.Has(DamageType.Heal): {
                    damage.BeforeModification();
                    fc.RaiseOnHeal(damage);
                    break;
                }
                case var _ when damage.type.Has(DamageType.Direct): {
                    damage.BeforeModification();
                    break;
                }
            }
            damage.BeforeApplication();
        }
        // This is reached even for evaded damage, so that the miss badge is shown.
        InflictDamage(damage, target);
        if (!damage.evaded) damage.AfterApplication();
        return damage;
    }
    
    private static void ApplyArmor(this M_Damage damage, M_Unit target) {
        // Example: amount 10, armor 3, bonusArmor 1 and armorMult 1.5 give 10 - 6 = 4. The floor
        // Min(amount, 1) means a hit of at least 1 still deals 1 when armor exceeds it, and a
        // smaller hit keeps its full amount.
        damage.amount = Mathf.Max(damage.amount - (target.armor + target.bonusArmor) * target.armorMult, Mathf.Min(damage.amount, 1));
    }
    
    private static void ApplyResistance(this M_Damage damage, M_Unit target) {
        // Example: resistance 0.25 turns amount 100 into 75.
        damage.amount = damage.amount * (1f - target.resistance);
    }
    
    private static void InflictDamage(M_Damage damage, M_Unit target) {
        if (damage.evaded) {
            // The miss badge goes on the source unit, not the target, and is skipped when there is
            // no source.
            if (damage.source != null) {
                var effect = M_Effect.Get();
                effect.unit = damage.source;
                Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/MissBadge");
                effect.view.Detach();
            }
            return;
        }
        
        if (damage.crit) {
            var effect = M_Effect.Get<M_TextBadgeEffect>();
            effect.unit = target;
            // The badge shows the amount after armor or resistance, but before invulnerability and
            // clamping.
            effect.text = $"{Mathf.Round(damage.amount)}⚡";
            Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/TextBadge");
            effect.view.Detach();
        }

        float health;
        // Heal is checked before Mana. Any type with neither flag reduces health.
        switch (damage.type) {
            case var _ when damage.type.Has(DamageType.Heal): {
                health = target.health;
                target.health = Mathf.Min(target.health + damage.amount, target.totalMaxHealth);
                // The amount becomes the amount actually healed. Example: health 90, max 100 and
                // heal 25 give health 100 and amount 10.
                damage.amount = target.health - health;
                break;
            }
            case var _ when damage.type.Has(DamageType.Mana): {
                if (target.traits.Has(Traits.Invulnerable)) {
                    damage.amount = 0;
                }
                var mana = target.mana;
                target.mana = Mathf.Max(target.mana - damage.amount, 0);
                // The amount becomes the mana actually drained. Example: mana 5 and damage 8 give
                // mana 0 and amount 5.
                damage.amount = mana - target.mana;
                break;
            }
            default: {
                if (target.traits.Has(Traits.Invulnerable)) {
                    damage.amount = 0;
                }
                health = target.health;
                target.health = Mathf.Max(target.health - damage.amount, 0);
                damage.amount = health - target.health;
                // The view's hit reaction plays only when health actually dropped.
                if (damage.amount > 0) {
                    target.view.GetDamage();
                }
                break;
            }
        }

        // Health is committed on every path, including the mana path.
        target.Commit(M_Unit._health);
    }
}
