/*
 * Forms spirit-link subgroups on each update: three ready monks close together, plus up to
 * unitCount of the nearest living, visible teammates. Each grouped unit is recorded in busyUnits
 * and subgroupsByUnit. When a member calls Cast, every member gets a timed status linking them
 * all, and the subgroup is dissolved. AfterFight clears the shared collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class C_SpiritLinkCSGroup : C_CSGroup<M_SpiritLinkCSGroup>
{
    /// <summary>
    /// One status controller, looked up once and shared by all instances.
    /// </summary>
    private static readonly IC_Status<M_SpiritLinkStatus> _statusController = M_Status.LookForController<M_SpiritLinkStatus>();

    private CList<float> manaCosts;
    private CList<float> cooldowns;
    private CList<float> durations;
    private CList<float> shares;
    private CList<float> unitCounts;

    public C_SpiritLinkCSGroup(M_SpiritLinkCSGroup _model) : base(_model)
    {
        model.share = 0;
    }

    public C_SpiritLinkCSGroup(M_SpiritLinkCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Init()
    {
        base.Init();

        manaCosts = model.param1;
        cooldowns = model.param2;
        durations = model.param3;
        shares = model.param4;
        unitCounts = model.param5;
    }

    protected override void Deactivate()
    {

    }

    protected override void Activate()
    {
        model.manaCost = manaCosts[model.level];
        model.cooldown = cooldowns[model.level];
        model.duration = durations[model.level];
        // Param4 is a percentage: 30 becomes 0.3. Param5 is stored as a float and rounded to a
        // unit count.
        model.share = shares[model.level] / 100;
        model.unitCount = Mathf.RoundToInt(unitCounts[model.level]);
    }

    public override void AfterFight()
    {
        base.AfterFight();

        model.subgroups.Clear();
        model.busyUnits.Clear();
        model.subgroupsByUnit.Clear();
    }

    public override void Update()
    {
        if (!model.active) return;

        var units = model.team.units;

        var monks = ListPool<M_Unit>.Claim(model.units.Count);
        var others = ListPool<M_Unit>.Claim(Mathf.Max(model.team.units.Count - model.units.Count, 0));
        for (int i = 0; i < units.Count; i++)
        {
            var unit = units[i];
            // Units already in a subgroup are skipped, so a unit is not placed in a second
            // subgroup while it waits.
            if (model.busyUnits.Contains(unit)) continue;

            if (unit.classValue == Class.Monk)
            {
                // Monks that are not ready are left out of both lists.
                if (IsReadyToCast(unit)) monks.Add(unit);
            }
            else if (!unit.dead && !unit.hidden) others.Add(unit);
        }

        if (monks.Count >= 3)
        {
            var sortingTargets = ListPool<M_Unit>.Claim(monks);
            sortingTargets.Sort(positionComparison);

            while (monks.Count >= 3)
            {
                // The reference point is the first monk in x+y order. Sorting by distance from it
                // puts the nearest ready monks first, and the first three are moved into the
                // subgroup.
                refPos = sortingTargets[0].view.tr.position;
                monks.Sort(distanceComparison);

                var subgroup = new M_SpiritLinkCSGroup.Subgroup();
                subgroup.units = ListPool<M_Unit>.Claim(12);
                for (int i = 0; i < 3; i++)
                {
                    model.busyUnits.Add(monks[0]);
                    subgroup.units.Add(monks[0]);
                    model.subgroupsByUnit.Add(monks[0].ID, subgroup);
                    monks.RemoveAt(0);
                }

                // Adds min(others, unitCount) teammates, each time taking the remaining one with
                // the smallest squared distance to any current member, including teammates added
                // in earlier passes. With unitCount 2 and five others, two are added.
                for (int i = Mathf.Min(others.Count, model.unitCount) - 1; i >= 0; i--)
                {
                    float min = float.PositiveInfinity;
                    M_Unit closest = null;
                    for (int u = 0; u < others.Count; u++)
                    {
                        for (int m = 0; m < subgroup.units.Count; m++)
                        {
                            float dist = DistanceUtils.SqrDistance(others[u], subgroup.units[m]);
                            if (dist < min)
                            {
                                min = dist;
                                closest = others[u];
                            }
                        }
                    }
                    subgroup.units.Add(closest);
                    others.Remove(closest);
                    model.busyUnits.Add(closest);
                    model.subgroupsByUnit.Add(closest.ID, subgroup);
                }

                model.subgroups.Add(subgroup);
            }
        }

        ListPool<M_Unit>.Release(monks);
        ListPool<M_Unit>.Release(others);
    }

    private bool IsReadyToCast(M_Unit unit)
    {
        // Ready means able to act, with enough mana for the level's cost and the cooldown elapsed.
        if (!unit.canAct || unit.mana < model.manaCost || unit.classSkill.elapsedCooldown < unit.classSkill.cooldown) return false;
        return true;
    }

    public bool ReadyToAct(M_Unit unit)
    {
        // True once the unit sits in a formed subgroup waiting for Cast.
        return model.subgroupsByUnit.ContainsKey(unit.ID);
    }

    public void Cast(M_Unit unit)
    {
        model.subgroupsByUnit.TryGetValue(unit.ID, out var subgroup);
        // A unit that is in no subgroup casts nothing.
        if (subgroup == null) return;

        var effect = M_Effect.Get<M_SpiritLinkEffect>();
        effect.units = new List<M_Unit>(subgroup.units);
        Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/spirit-link");

        var len = subgroup.units.Count;
        for (int i = 0; i < len; i++)
        {
            var target = subgroup.units[i];

            var status = _statusController.CreateStatus(target, StatusScope.Timed, StatusPriority.Temporary);
            status.share = model.share;
            // Each member's linkedUnits contains itself as well as the others.
            status.linkedUnits.AddRange(subgroup.units);
            _statusController.Activate(status, model.duration);

            // Removing each member frees it to be grouped again in a later Update.
            model.subgroupsByUnit.Remove(target.ID);
            model.busyUnits.Remove(target);
        }

        model.subgroups.Remove(subgroup);
    }
}
