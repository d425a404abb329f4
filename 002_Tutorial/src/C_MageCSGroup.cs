/*
 * Coordinates three-unit lightning casts. A unit calling TryJoin forms or enters a subgroup of
 * three ready group units aimed at one enemy, and the members then join one at a time. Update
 * settles each subgroup once joining is over: Finish spawns a lightning-strike effect whose
 * LightningDamage addon applies the damage. Each subgroup is marked Finished or Cancelled, which
 * channeling units poll through HasFinished. busyUnits and subgroups are shared state and are
 * cleared after each fight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class C_MageCSGroup : C_CSGroup<M_MageCSGroup>
{
    private CList<float> damages;
    private CList<float> manaCosts;
    private CList<float> cooldowns;

    public C_MageCSGroup(M_MageCSGroup _model) : base(_model)
    {
        // Join timing on fresh creation: a member may join 0.3s after the previous one, and the
        // cast waits a further 0.2s after the last join.
        model.joinPeriod = 0.3f;
        model.afterJoinPeriod = 0.2f;
    }

    public C_MageCSGroup(M_MageCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Init()
    {
        base.Init();

        damages = model.param1;
        manaCosts = model.param2;
        cooldowns = model.param3;
    }

    protected override void Deactivate()
    {

    }

    protected override void Activate()
    {
        model.damage = damages[model.level];
        model.cooldown = cooldowns[model.level];
        model.manaCost = manaCosts[model.level];
    }

    public override void BeforeFight()
    {
        base.BeforeFight();

        // Negative infinity lets the first cast of a fight skip the 0.2s spacing between releases.
        model.lastReleaseTime = float.NegativeInfinity;
    }

    public override void AfterFight()
    {
        base.AfterFight();

        model.busyUnits.Clear();
        model.subgroups.Clear();
    }

    public override void Update()
    {
        if (!model.active) return;

        // Удаляем закрывшиеся саб-группы
        for (int i = model.subgroups.Count - 1; i >= 0; i--)
        {
            var subgroup = model.subgroups[i];
            if (subgroup.result != M_MageCSGroup.CastResult.None)
            {
                // Freeing the members lets GetUnits pick them again; iterating backwards keeps
                // RemoveAt from skipping entries.
                for (int u = 0; u < subgroup.units.Length; u++)
                {
                    model.busyUnits.Remove(subgroup.units[u]);
                }
                model.subgroups.RemoveAt(i);
            }
        }

        TryFinish();
    }

    private void TryFinish()
    {
        for (int i = model.subgroups.Count - 1; i >= 0; i--)
        {
            var subgroup = model.subgroups[i];
            // A subgroup waits while a cast was released under 0.2s ago or its join window is
            // still open; a last join at 5.0 lets it finish from 5.5. It also waits while any
            // unjoined member can still act.
            if (model.lastReleaseTime + 0.2f > C_Fight.time || subgroup.lastJoin + model.joinPeriod + model.afterJoinPeriod > C_Fight.time) continue;
            if (!subgroup.joined[0] && subgroup.units[0].canAct ||
                !subgroup.joined[1] && subgroup.units[1].canAct ||
                !subgroup.joined[2] && subgroup.units[2].canAct) continue;
            Finish(subgroup);
        }
    }

    private void Finish(M_MageCSGroup.Subgroup subgroup)
    {
        // A target that can no longer be attacked is replaced with a new one; if none is left, the
        // cast is cancelled.
        if (!subgroup.target.canBeAttacked) subgroup.target = GetTarget();
        if (subgroup.target != null)
        {
            var damage = CreateDamage(subgroup);
            if (damage != null)
            {
                var effect = M_Effect.Get<M_LightningStrikeEffect>();
                effect.unit = subgroup.target;
                Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/lightning-strike");
                effect.damage = damage;
                effect.addons.Add(EffectAddon<M_LightningStrikeEffect>.Get<LightningDamage>(effect));
                // Stamping lastReleaseTime spaces lightning strikes across all subgroups.
                model.lastReleaseTime = C_Fight.time;
                subgroup.result = M_MageCSGroup.CastResult.Finished;
            }
            else subgroup.result = M_MageCSGroup.CastResult.Cancelled;
        }
        else subgroup.result = M_MageCSGroup.CastResult.Cancelled;
    }

    /// <summary>
    /// A unit found in no subgroup gets Cancelled, with a warning.
    /// </summary>
    public M_MageCSGroup.CastResult HasFinished(M_Unit unit)
    {
        var (subgroup, _) = GetExistingSubgroup(unit);
        if (subgroup == null)
        {
            Debug.LogWarning("A channeling mage unit could not find its subgroup");
            return M_MageCSGroup.CastResult.Cancelled;
        }
        return subgroup.result;
    }

    /// <summary>
    /// Returns false when no subgroup can form, or when the previous join was under joinPeriod ago;
    /// a join at 2.0 blocks the next until 2.3. A unit that has already joined gets true.
    /// </summary>
    public bool TryJoin(M_Unit unit)
    {
        var (subgroup, index) = GetExistingSubgroup(unit);
        if (index == -1) (subgroup, index) = CreateNewSubgroup(unit);
        if (index == -1) return false;
        if (subgroup.joined[index]) return true;
        if (subgroup.lastJoin + model.joinPeriod > C_Fight.time) return false;

        subgroup.lastJoin = C_Fight.time;
        subgroup.joined[index] = true;
        return true;
    }

    private (M_MageCSGroup.Subgroup subgroup, int index) GetExistingSubgroup(M_Unit unit)
    {
        for (int i = 0; i < model.subgroups.Count; i++)
        {
            var subgroup = model.subgroups[i];
            for (int u = 0; u < 3; u++)
            {
                if (unit == subgroup.units[u]) return (subgroup, u);
            }
        }
        return (null, -1);
    }

    private (M_MageCSGroup.Subgroup subgroup, int index) CreateNewSubgroup(M_Unit unit)
    {
        var units = GetUnits(unit);
        if (units == null) return (null, -1);

        // GetUnits marked these members busy, so they are released when there is no target.
        var target = GetTarget();
        if (target == null)
        {
            for (int i = 0; i < units.Length; i++)
            {
                model.busyUnits.Remove(units[i]);
            }
            return (null, -1);
        }

        var subgroup = new M_MageCSGroup.Subgroup();
        subgroup.target = target;
        subgroup.units = units;
        subgroup.joined = new bool[3];
        subgroup.lastJoin = float.NegativeInfinity;
        model.subgroups.Add(subgroup);
        // Index 0 is the caller, which GetUnits places first.
        return (subgroup, 0);
    }

    private M_Unit GetTarget()
    {
        if (model.team.enemy.units.Count == 0) return null;

        // Sorting by health descending makes the loop pick the healthiest attackable enemy not
        // already targeted by a subgroup.
        var list = ListPool<M_Unit>.Claim(model.team.enemy.units);
        list.Sort(targetComparison);

        M_Unit target = null;
        for (int i = 0; i < list.Count; i++)
        {
            if (!list[i].canBeAttacked) continue;

            bool assigned = false;
            for (int s = 0; s < model.subgroups.Count; s++)
            {
                if (model.subgroups[s].target == list[i])
                {
                    assigned = true;
                    break;
                }
            }
            if (assigned) continue;

            target = list[i];
            break;
        }

        ListPool<M_Unit>.Release(list);
        return target;
    }

    private M_Unit[] GetUnits(M_Unit unit)
    {
        // Needs at least three group units that are not busy.
        if (model.units.Count - model.busyUnits.Count < 3) return null;

        M_Unit second = null, third = null;
        var units = model.units;

        // The caller is marked busy first so the loop cannot pick it. Partners must be able to
        // act, be off cooldown and have mana for the cast.
        model.busyUnits.Add(unit);
        for (int i = 0; i < units.Count; i++)
        {
            var target = units[i];
            if (target.canAct && target.classSkill.elapsedCooldown >= target.classSkill.cooldown && target.mana >= model.manaCost && !model.busyUnits.Contains(target))
            {
                model.busyUnits.Add(target);
                if (second == null) second = target;
                else third = target;

                if (second != null && third != null) break;
            }
        }

        if (second != null && third != null) return new M_Unit[] { unit, second, third };

        // On failure, the caller and any first partner found are unmarked.
        model.busyUnits.Remove(unit);
        model.busyUnits.Remove(second);
        return null;
    }

    private M_Damage CreateDamage(M_MageCSGroup.Subgroup subgroup)
    {
        // Only joined members that can still act count: damage 40 with two counting gives 80.
        int unitCount = 0;
        for (int i = 0; i < 3; i++)
        {
            if (subgroup.joined[i] && subgroup.units[i].canAct) unitCount++;
        }

        if (unitCount == 0) return null;
        return M_Damage.Get(DamageType.Magical, model.damage * unitCount, source: null, target: subgroup.target);
    }

    private static Comparison<M_Unit> targetComparison = (t1, t2) =>
    {
        if (t1.health > t2.health) return -1;
        else if (t1.health < t2.health) return 1;
        else return 0;
    };

    public class LightningDamage : EffectAddon<M_LightningStrikeEffect>
    {
        protected override void OnApply()
        {
            // Nothing happens if the damage is gone, invalid, or aimed at a disposed target.
            // Otherwise the damage is applied if the target can still be attacked, then disposed
            // and cleared, and the view is detached.
            if (effect.damage == null || !effect.damage.valid || effect.damage.target.disposed) return;

            if (effect.damage.target.canBeAttacked) CS_Damage.Apply(effect.damage);

            effect.damage.Dispose();
            effect.damage = null;
            effect.view.Detach();
        }
    }
}
