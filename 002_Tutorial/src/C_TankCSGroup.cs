/*
 * Forms taunting groups of three nearby units. When a group casts, each member gets a combined
 * speed and armor bonus status and taunts enemies near it. Update collects units that can cast and
 * have an attackable enemy within triggerRadius, then chains them by allyRadius into subgroups.
 * ReadyToAct reports whether a unit is grouped, and Cast applies the effects and dissolves the
 * group. BeforeFight gives every unit the bonus status or refreshes its values, and AfterFight
 * deactivates the statuses and drops all groups.
 */
using System.Collections.Generic;

public class C_TankCSGroup : C_CSGroup<M_TankCSGroup>
{
    private static readonly IC_Status<M_CombinedStatus> _statusController = M_Status.LookForController<M_CombinedStatus>();
    private static readonly IC_Status<M_TauntedStatus> _tauntedStatusController = M_Status.LookForController<M_TauntedStatus>();
    
    private CList<float> manaCosts;
    private CList<float> cooldowns;
    private CList<float> durations;
    private CList<float> armorBonuses;
    private CList<float> speedBonuses;

    public C_TankCSGroup(M_TankCSGroup _model) : base(_model)
    {
        // These radii are used by MaybeCreateSubgroup, IsReadyToCast and Cast. They are set only
        // in this constructor, not in the one used when restoring from save.
        model.allyRadius = 32f;
        model.triggerRadius = 70f;
        model.tauntRadius = 90f;
    }

    public C_TankCSGroup(M_TankCSGroup _model, bool fromSave) : base(_model, fromSave)
    {
    }

    protected override void Init()
    {
        base.Init();
        
        manaCosts = model.param1;
        cooldowns = model.param2;
        durations = model.param3;
        armorBonuses = model.param4;
        speedBonuses = model.param5;
    }

    private M_CombinedStatus ConstructStatus(M_Unit unit)
    {
        M_CombinedStatus combinedStatus = _statusController.CreateStatus(unit, StatusScope.Permanent, StatusPriority.Temporary, model, model.name, false);

        // Children are added speed first and armor second, and BeforeFight relies on this order
        // when it refreshes children[0] and children[1].
        M_StatBonusStatus statBonusStatus = M_Status.LookForController<M_SpeedBonusStatus>().CreateStatus(unit, StatusScope.None, StatusPriority.None, null, model.name, false);
        statBonusStatus.Setup(model.speedBonus, false);
        combinedStatus.AddChild(statBonusStatus);
        
        statBonusStatus = M_Status.LookForController<M_ArmorBonusStatus>().CreateStatus(unit, StatusScope.None, StatusPriority.None, null, model.name, false);
        statBonusStatus.Setup(model.armorBonus, true);
        combinedStatus.AddChild(statBonusStatus);
        
        unit.Commit(M_Unit._statuses);

        return combinedStatus;
    }

    protected override void Activate()
    {
        model.cooldown = cooldowns[model.level];
        model.manaCost = manaCosts[model.level];
        model.duration = durations[model.level];
        model.armorBonus = armorBonuses[model.level];
        model.speedBonus = speedBonuses[model.level];
    }

    protected override void Deactivate()
    {
    }
    
    public override void BeforeFight()
    {
        base.BeforeFight();
        
        if (!model.active)
        {
            return;
        }

        for (int i = model.units.Count - 1; i >= 0; --i)
        {
            M_CombinedStatus status = _statusController.GetStatus(model.units[i], model);
            if (status == null)
            {
                // A unit without the status gets one built from the current level's bonuses; an
                // existing status only has its two values updated.
                ConstructStatus(model.units[i]);
            }
            else
            {
                ((M_StatBonusStatus)status.children[0]).Setup(model.speedBonus);
                ((M_StatBonusStatus)status.children[1]).Setup(model.armorBonus);
            }
        }
    }
    
    public override void AfterFight()
    {
        base.AfterFight();
        
        for (int i = model.units.Count - 1; i >= 0; --i)
        {
            M_CombinedStatus status = _statusController.GetStatus(model.units[i], model);

            if (status != null)
            {
                _statusController.Deactivate(status);
            }
        }

        // Groups that were formed but never cast are discarded, which frees their members.
        model.subgroups.Clear();
        model.busyUnits.Clear();
        model.subgroupsByUnit.Clear();
    }

    public override void Update()
    {
        if (!model.active)
        {
            return;
        }

        CList<M_Unit> units = model.units;
        
        List<M_Unit> readyUnits = ListPool<M_Unit>.Claim(units.Count);
        for (int i = 0; i < units.Count; i++)
        {
            if (!model.busyUnits.Contains(units[i]) && IsReadyToCast(units[i]))
            {
                readyUnits.Add(units[i]);
            }
        }

        // Pops units from the end. A unit already taken as a partner in an earlier iteration is
        // still in the list and is skipped by the busy check.
        for (int i = readyUnits.Count - 1; i >= 0; i--)
        {
            M_Unit unit = readyUnits[i];
            readyUnits.RemoveAt(i);
            if (model.busyUnits.Contains(unit))
            {
                continue;
            }

            // With fewer than two units left no triple can form, and the list only shrinks from
            // here, so the loop stops.
            if (readyUnits.Count < 2)
            {
                break;
            }

            // Partners are sought in a copy sorted by distance from this unit, with refPos set to
            // its position for distanceComparison.
            List<M_Unit> otherUnits = ListPool<M_Unit>.Claim(readyUnits);
            refPos = unit.view.tr.position;
            otherUnits.Sort(distanceComparison);
            MaybeCreateSubgroup(unit, otherUnits);
            ListPool<M_Unit>.Release(otherUnits);
        }
        
        ListPool<M_Unit>.Release(readyUnits);
    }

    private bool IsReadyToCast(M_Unit unit)
    {
        if (!unit.canAct || unit.mana < model.manaCost || unit.classSkill.elapsedCooldown < unit.classSkill.cooldown)
        {
            return false;
        }

        // Enemies with the CantAttack attribute are ignored; any other enemy within triggerRadius
        // makes the unit ready.
        for (int i = 0; i < model.team.enemy.units.Count; i++)
        {
            M_Unit enemyUnit = model.team.enemy.units[i];
            if (enemyUnit.attributes.Has(Attributes.CantAttack))
            {
                continue;
            }
            if (DistanceUtils.InRadius(unit, enemyUnit, model.triggerRadius))
            {
                return true;
            }
        }

        return false;
    }
    
    private M_TankCSGroup.Subgroup MaybeCreateSubgroup(M_Unit unit, List<M_Unit> others)
    {
        M_TankCSGroup.Subgroup subgroup;
        M_Unit closest = null;
        M_Unit second = null;

        // Walks the candidates nearest first and accepts a free one within allyRadius of the unit,
        // or of the first accepted partner, so the triple can chain. For example, with allyRadius
        // 32, partners at 30 and 55 along a line from the unit: the second is 25 from the first
        // and is accepted.
        for (int i = 0; i < others.Count; i++)
        {
            if (model.busyUnits.Contains(others[i]))
            {
                continue;
            }

            if (DistanceUtils.InRadius(unit, others[i], model.allyRadius) || closest != null && DistanceUtils.InRadius(closest, others[i], model.allyRadius))
            {
                if (closest == null)
                {
                    closest = others[i];
                }
                else
                {
                    second = others[i];
                }

                if (second != null)
                {
                    break;
                }
            }
        }

        // Without two partners nothing is marked busy, and the unit stays free for a later Update.
        if (second == null)
        {
            return null;
        }

        subgroup = new M_TankCSGroup.Subgroup();
        subgroup.units = new []{unit, closest, second};

        for (int i = 0; i < 3; i++)
        {
            model.busyUnits.Add(subgroup.units[i]);
            // All three IDs point to the same subgroup, so Cast works from any member.
            model.subgroupsByUnit[subgroup.units[i].ID] = subgroup;
        }
        
        model.subgroups.Add(subgroup);

        return subgroup;
    }

    public bool ReadyToAct(M_Unit unit)
    {
        // A unit is ready exactly while it belongs to a subgroup that has not cast yet.
        return model.subgroupsByUnit.ContainsKey(unit.ID);
    }

    public void Cast(M_Unit groupLeader)
    {
        model.subgroupsByUnit.TryGetValue(groupLeader.ID, out M_TankCSGroup.Subgroup subgroup);
        // No subgroup means the group was already cast through another member or was never formed,
        // so nothing happens.
        if (subgroup == null)
        {
            return;
        }

        for (int i = 0; i < subgroup.units.Length; i++)
        {
            M_Unit unit = subgroup.units[i];
            
            // Members are released first so they can regroup in a later Update.
            model.subgroupsByUnit.Remove(unit.ID);
            model.busyUnits.Remove(unit);

            // The unit's bonus status is reused when it exists and built otherwise, then activated
            // for model.duration.
            M_CombinedStatus status = _statusController.GetStatus(unit, model) ?? ConstructStatus(unit);
            _statusController.Activate(status, model.duration);

            M_Effect effect = M_Effect.Get();
            effect.unit = unit;
            Services.PrefabEffectPool.Create(effect, "Effects/Prefabs/taunt");
            
            CList<M_Unit> enemyUnits = model.team.enemy.units;
            for (int j = 0; j < enemyUnits.Count; j++)
            {
                M_Unit enemy = enemyUnits[j];
                // Dead, hidden and non-attacking enemies are not taunted.
                if (enemy.dead || enemy.hidden || enemy.attributes.Has(Attributes.CantAttack))
                {
                    continue;
                }
                if (!DistanceUtils.InRadius(unit, enemy, model.tauntRadius))
                {
                    continue;
                }

                M_TauntedStatus tauntedStatus = _tauntedStatusController.GetStatus(enemy, null);
                // An enemy that is already taunted keeps its status and radius and gains this unit
                // as another target. A new status takes tauntRadius as its radius.
                if (tauntedStatus == null)
                {
                    tauntedStatus = _tauntedStatusController.CreateStatus(enemy, StatusScope.Timed, StatusPriority.Temporary, null, null, true);
                    tauntedStatus.radius = model.tauntRadius;
                }
                tauntedStatus.AddTarget(unit);
                enemy.defaultAttack.lastSortTime = float.NegativeInfinity;
                enemy.defaultAttack.target = null;

                // The taunt is activated once per taunting member, each time with model.duration.
                _tauntedStatusController.Activate(tauntedStatus, model.duration);
            }
        }

        model.subgroups.Remove(subgroup);
    }
}
