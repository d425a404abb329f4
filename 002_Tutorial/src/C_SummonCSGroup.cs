/*
 * Gathers ready casters into subgroups of three, reserves a free grid spot for each subgroup and
 * drives them through a shared summon. Update forms the subgroups, and SetTargets places the three
 * members around the spot. Start moves an Idle subgroup to Started. Summon then moves it on and
 * creates the summoned unit asynchronously. IsStillChanneling tears the subgroup down when the
 * subclass reports channeling over or a member has died. model.busyUnits and model.subgroupsByUnit
 * tie each unit to its subgroup. DestroySubgroup marks a subgroup Finished and drops it from the
 * list, but its members stay busy until InProgress is called for each.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

public abstract class C_SummonCSGroup<TModel> : C_CSGroup<TModel>, IC_SummoningCSGroup where TModel : M_SummonCSGroup
{
    /// <summary>
    /// Every subgroup has exactly this many members, and Update groups units only while at least
    /// this many are free.
    /// </summary>
    private const int _UNIT_COUNT = 3;

    protected M_Session session;
    
    /// <summary>
    /// Per-level tables are taken from model.param1 to param3 in Init and indexed by model.level in
    /// Activate.
    /// </summary>
    private CList<float> summonLevels;
    private CList<float> manaCosts;
    private CList<float> cooldowns;
    
    protected abstract Class SummonClass { get; }
    protected abstract string SummonName { get; }

    public C_SummonCSGroup(TModel _model) : base(_model)
    {
    }

    public C_SummonCSGroup(TModel _model, bool fromSave) : base(_model, fromSave)
    {
    }

    protected override void Init()
    {
        base.Init();

        session = Global.Root.session;
        
        manaCosts = model.param1;
        cooldowns = model.param2;
        summonLevels = model.param3;
    }

    protected override void Activate()
    {
        // The summon level is stored as a float and rounded, e.g. 2.5 becomes 2, because
        // Mathf.RoundToInt rounds halves to the even number.
        model.summonLevel = Mathf.RoundToInt(summonLevels[model.level]);
        model.cooldown = cooldowns[model.level];
        model.manaCost = manaCosts[model.level];
    }

    protected override void Deactivate()
    {
    }

    protected abstract void HoldSummoning(M_SummonCSGroup.Subgroup subgroup, float time);
    protected abstract void ResumeSummoning(M_SummonCSGroup.Subgroup subgroup);
    public abstract void Summon(M_Unit unit);

    /// <summary>
    /// Returns the unit's subgroup and its slot among the three members. It returns (null, -1) when
    /// the unit has no entry or its slot was cleared by InProgress. Start, Summon, Channel,
    /// SetTarget and ReadyToAct read the result directly, so they must be called only for grouped
    /// units.
    /// </summary>
    protected (M_SummonCSGroup.Subgroup, int) FindSubgroup(M_Unit unit)
    {
        if (model.subgroupsByUnit.TryGetValue(unit.ID, out M_SummonCSGroup.Subgroup subgroup))
        {
            if (subgroup != null)
            {
                for (int i = 0; i < _UNIT_COUNT; i++)
                {
                    if (subgroup.units[i] == unit)
                    {
                        return (subgroup, i);
                    }
                }
            }
        }

        return (null, -1);
    }

    public virtual bool Start(M_Unit unit)
    {
        (M_SummonCSGroup.Subgroup subgroup, int _) = FindSubgroup(unit);
        // Only an Idle subgroup can start. The first member's call commits the cast for all three,
        // and later calls from the other members return false.
        if (subgroup.state != M_SummonCSGroup.SubgroupState.Idle)
        {
            return false;
        }

        subgroup.state = M_SummonCSGroup.SubgroupState.Started;
        subgroup.startTime = C_Fight.time;

        for (int j = 0; j < subgroup.units.Length; j++)
        {
            subgroup.units[j].view.LookAt(subgroup.targetPos);
            subgroup.units[j].classSkill.controller.CommitCast();
        }

        return true;
    }

    private bool IsReadyToCast(M_Unit unit)
    {
        // A unit qualifies when it can act, holds at least the group's mana cost and its class
        // skill cooldown has run out.
        return unit.canAct && unit.mana >= model.manaCost && unit.classSkill.elapsedCooldown >= unit.classSkill.cooldown;
    }

    public override void Update()
    {
        // Fewer than three free units can never form a group, so the scan is skipped.
        if (!model.active || model.units.Count - model.busyUnits.Count < _UNIT_COUNT)
        {
            return;
        }
        
        List<M_Unit> readyUnits = ListPool<M_Unit>.Claim(model.units);
        for (int i = readyUnits.Count - 1; i >= 0; i--)
        {
            if (model.busyUnits.Contains(readyUnits[i]) || !IsReadyToCast(readyUnits[i]))
            {
                readyUnits.RemoveAt(i);
            }
        }

        if (readyUnits.Count == 0)
        {
            ListPool<M_Unit>.Release(readyUnits);
            return;
        }

        readyUnits.Sort(positionComparison);

        C_Grid grid = C_Grid.Get("pentagrams", 12);

        while (readyUnits.Count >= _UNIT_COUNT)
        {
            M_Unit first = readyUnits[0];
            // refPos holds the first unit's position while distanceComparison picks its two
            // nearest ready partners.
            refPos = first.view.tr.position;
            
            // The first unit is taken out before the partial sort so it can't be picked as its own
            // partner, then put back at index 0.
            readyUnits.Remove(first);
            
            List<M_Unit> others = SortingUtils.PartialSort(readyUnits, _UNIT_COUNT - 1, distanceComparison);
            others.Insert(0, first);

            // The spot is sought near the centroid in x and y only, with z left at 0. For example,
            // units at (0,0), (30,0) and (0,30) give (10,10).
            Vector3 average = new Vector3(others.Average(0, _UNIT_COUNT, unit=>unit.view.tr.position.x), others.Average(0, _UNIT_COUNT, unit=>unit.view.tr.position.y));
            var (target, found) = grid.GetClosestCell(average, 24, true);
            
            if (!found)
            {
                // If no free cell lies near this triple, grouping stops for this update; the
                // remaining ready units are scanned again on the next Update.
                break;
            }
            
            // Blocks a 48 radius around the spot so later subgroups pick spots further away.
            grid.Occupy(target, 48);
            
            M_SummonCSGroup.Subgroup subgroup = new M_SummonCSGroup.Subgroup();
            subgroup.targetPos = target;
            subgroup.units = new M_Unit[_UNIT_COUNT];
            subgroup.targets = new Vector3[_UNIT_COUNT];

            for (int j = 0; j < _UNIT_COUNT; j++)
            {
                M_Unit unit = others[j];
                subgroup.units[j] = unit;
                model.busyUnits.Add(unit);
                // Each member is marked busy and mapped by ID, which keeps it out of grouping
                // until InProgress or AfterFight releases it.
                model.subgroupsByUnit.Add(unit.ID, subgroup);
                readyUnits.Remove(unit);
            }

            model.subgroups.Add(subgroup);

            ListPool.Release(others);
        } 

        ListPool<M_Unit>.Release(readyUnits);
        
        SetTargets();
    }

    private void SetTargets()
    {
        C_Grid grid = C_Grid.Get("cultists", 6);

        for (int i = 0; i < model.subgroups.Count; i++)
        {
            M_SummonCSGroup.Subgroup subgroup = model.subgroups[i];
            if (subgroup.targetsAreSet)
            {
                continue;
            }
            
            // Three points 120 degrees apart form a triangle on a circle of radius 24 around the
            // spot.
            float angleOffset = 120f;

            List<Vector3> freeTargets = ListPool<Vector3>.Claim(new[]
            {
                Vector3.zero, Vector3.zero, Vector3.zero
            });
            
            // Tries 12 rotations in 30 degree steps starting at 270 degrees. With j = 0 the points
            // lie at 270, 390 and 510 degrees, the first being 24 straight down in y (cos 270 = 0,
            // sin 270 = -1).
            for (int j = 0; j < 12; j++)
            {
                bool freeTarget = true;
                float angle = 270f + 30 * j;
                for (int k = 0; k < _UNIT_COUNT; k++)
                {
                    float angleForUnit = (angle + angleOffset * k) * Mathf.Deg2Rad;
                    freeTargets[k] = subgroup.targetPos + new Vector3(24f * Mathf.Cos(angleForUnit), 24f * Mathf.Sin(angleForUnit));
                    if (freeTarget)
                    {
                        var (cell, found) = grid.GetClosestCell(freeTargets[k], 12);
                        // A point counts as free only when the nearest free cell within 12 is
                        // exactly that point.
                        if (!found || cell != freeTargets[k])
                        {
                            freeTarget = false;
                        }
                    }
                }

                if (!freeTarget)
                {
                    continue;
                }

                // The loop stops at the first rotation whose three points are all free. If none
                // is, freeTargets keeps the points of the last rotation (600, 720 and 840
                // degrees).
                break;
            }

            for (int j = 0; j < _UNIT_COUNT; j++)
            {
                float minDistance = float.PositiveInfinity;
                int closestTargetIndex = 0;

                // The first two members each take the nearest remaining point, and the last member
                // takes the one point left, at index 0.
                if (j < _UNIT_COUNT - 1)
                {
                    for (int k = 0; k < freeTargets.Count; k++)
                    {
                        float distance = DistanceUtils.Distance(freeTargets[k], subgroup.units[j]);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            closestTargetIndex = k;
                        }
                    }
                }

                subgroup.targets[j] = freeTargets[closestTargetIndex];
                subgroup.units[j].dungeonController.SetTarget(freeTargets[closestTargetIndex]);
                // Each chosen point is occupied with radius 8 and removed from the list, so no two
                // members share a point.
                grid.Occupy(freeTargets[closestTargetIndex], 8);
                freeTargets.RemoveAt(closestTargetIndex);
            }

            ListPool<Vector3>.Release(freeTargets);
            
            // Marking the targets as set keeps later Updates from placing this subgroup again.
            subgroup.targetsAreSet = true;
        }
    }

    public bool InProgress(M_Unit unit)
    {
        if (!model.busyUnits.Contains(unit))
        {
            return false;
        }
        
        var (subgroup, unitIndex) = FindSubgroup(unit);
        // A finished subgroup releases each member only when that member calls here. Its busy
        // flag, its ID entry and its slot are cleared, so it can join a new group in a later
        // Update.
        if (subgroup.state == M_SummonCSGroup.SubgroupState.Finished)
        {
            model.busyUnits.Remove(subgroup.units[unitIndex]);
            model.subgroupsByUnit.Remove(subgroup.units[unitIndex].ID);
            subgroup.units[unitIndex] = null;
            return false;
        }
            
        return true;
    }

    public void SetTarget(M_Unit unit)
    {
        var (subgroup, unitIndex) = FindSubgroup(unit);
        // The move order is re-issued only when the unit is more than 7 from its point, the same
        // tolerance IsAbleToAct uses.
        if (DistanceUtils.Distance(subgroup.targets[unitIndex], subgroup.units[unitIndex]) > 7f)
        {
            subgroup.units[unitIndex].dungeonController.SetTarget(subgroup.targets[unitIndex]);
        }
    }

    public bool ReadyToAct(M_Unit unit)
    {
        M_SummonCSGroup.Subgroup subgroup = FindSubgroup(unit).Item1;
        // Past Started, members no longer wait for each other. Before that, all three must be able
        // to act and stand within 7 of their points.
        if (subgroup.state > M_SummonCSGroup.SubgroupState.Started)
        {
            return true;
        }

        for (int i = 0; i < _UNIT_COUNT; i++)
        {
            if (!IsAbleToAct(subgroup, i))
            {
                return false;
            }
        }

        return true;
    }

    private bool IsAbleToAct(M_SummonCSGroup.Subgroup subgroup, int unitIndex)
    {
        return subgroup.units[unitIndex].canAct && DistanceUtils.Distance(subgroup.targets[unitIndex], subgroup.units[unitIndex]) <= 7f;
    }

    protected void Summon(M_Unit unit, M_SummonCSGroup.SubgroupState nextState)
    {
        (M_SummonCSGroup.Subgroup subgroup, int _) = FindSubgroup(unit);
        // Only a Started subgroup can summon, so repeated calls from the other members do nothing.
        if (subgroup.state != M_SummonCSGroup.SubgroupState.Started)
        {
            return;
        }
        
        subgroup.state = nextState;
        // Forget runs the creation without awaiting it, so subgroup.summon stays null until it
        // completes.
        Summon(subgroup).Forget();
    }
    
    private async UniTaskVoid Summon(M_SummonCSGroup.Subgroup subgroup)
    {
        M_Unit summon = await model.team.controller.CreateUnit(SummonClass, model.summonLevel, null, null, SummonName);

        // If the group was disposed or the fight ended during creation, the summon is not placed
        // and subgroup.summon stays null.
        if (model.disposed || summon.fightController.DestroyIfFightFinished(model.team))
        {
            return;
        }

        // The spawn clip runs at model.castSpeed. animEndTime is the fight clock plus the value
        // Play returns.
        summon.animEndTime = C_Fight.time + summon.view.animator.Play("spawn", -1, 0, float.PositiveInfinity, speed: model.castSpeed);
        
        // Units near the spot are pushed before the summon is placed there.
        Knockback(subgroup.targetPos);

        summon.Set(M_Unit._traits, summon.traits | Traits.Spawning | Traits.Temporary);
        summon.view.tr.position = subgroup.targetPos;
        summon.view.OccupyCurrentPosition(true);
        
        model.team.controller.AddUnit(summon, 0);
        summon.team = model.team;
        
        summon.fightController.BeforeFight();
        
        subgroup.summon = summon;
    }
    
    protected void Knockback(Vector3 pos)
    {
        List<M_Unit> knockbackTargets = ListPool<M_Unit>.Claim(8);
        
        for (int i = 0; i < model.team.units.Count; i++)
        {
            M_Unit unit = model.team.units[i];
            // Busy members of any subgroup on the own team are not pushed, so the casters stay on
            // their points. Other allies and any enemy closer than 24 are pushed.
            if (model.busyUnits.Contains(unit) || DistanceUtils.Distance(unit, pos) >= 24f)
            {
                continue;
            }
            
            knockbackTargets.Add(unit);
        }

        if (model.team.enemy != null)
        {
            for (int i = 0; i < model.team.enemy.units.Count; i++)
            {
                M_Unit unit = model.team.enemy.units[i];
                if (DistanceUtils.Distance(unit, pos) >= 24f)
                {
                    continue;
                }
            
                knockbackTargets.Add(unit);
            }
        }

        for (int i = 0; i < knockbackTargets.Count; i++)
        {
            M_Knockback knockback = M_Knockback.Get(KnockbackType.Push, 70, -150, pos, knockbackTargets[i].view.tr.position);
            knockbackTargets[i].fightController.ApplyKnockBack(knockback);
        }
        
        ListPool<M_Unit>.Release(knockbackTargets);
    }

    public void Channel(M_Unit unit)
    {
        (M_SummonCSGroup.Subgroup subgroup, int _) = FindSubgroup(unit);
        subgroup.state = M_SummonCSGroup.SubgroupState.Channeling;
    }

    bool IC_SummoningCSGroup.IsStillChanneling(M_Unit unit)
    {
        M_SummonCSGroup.Subgroup subgroup = FindSubgroup(unit).Item1;
        if (subgroup == null)
        {
            return false;
        }
        if (!IsStillChanneling(subgroup))
        {
            DestroySubgroup(subgroup);
            return false;
        }
        
        bool someoneNotAbleToAct = false;
        for (int i = 0; i < subgroup.units.Length; i++)
        {
            if (subgroup.units[i].dead)
            {
                DestroySubgroup(subgroup);
                return false;
            }

            if (!IsAbleToAct(subgroup, i))
            {
                someoneNotAbleToAct = true;
            }
        }

        // Any member that can't act or is out of place holds the summon on every check. Once all
        // members can act again, the summon resumes exactly once, tracked by isHeld.
        if (someoneNotAbleToAct)
        {
            subgroup.isHeld = true;
            HoldSummoning(subgroup, Time.deltaTime);
        }
        else if(subgroup.isHeld)
        {
            subgroup.isHeld = false;
            ResumeSummoning(subgroup);
        }

        return true;
    }
    
    protected abstract bool IsStillChanneling(M_SummonCSGroup.Subgroup subgroup);
    
    public override void AfterFight()
    {
        base.AfterFight();

        // The loop runs backwards because DestroySubgroup removes the subgroup from
        // model.subgroups.
        for (int i = model.subgroups.Count - 1; i >= 0; i--)
        {
            DestroySubgroup(model.subgroups[i]);
        }
        
        // Clearing busyUnits and subgroupsByUnit here releases all members without waiting for
        // InProgress.
        model.subgroups.Clear();
        model.subgroupsByUnit.Clear();
        model.busyUnits.Clear();
    }

    protected virtual void DestroySubgroup(M_SummonCSGroup.Subgroup subgroup)
    {
        C_Grid grid = C_Grid.Get("cultists", 6);
        for (int i = 0; i < subgroup.units.Length; i++)
        {
            // Frees the radius 12 around each member's point on the cultists grid.
            grid.Free(subgroup.targets[i], 12);
        }
        
        // InProgress looks for Finished to release each member later.
        subgroup.state = M_SummonCSGroup.SubgroupState.Finished;
        model.subgroups.Remove(subgroup);
    }
}
