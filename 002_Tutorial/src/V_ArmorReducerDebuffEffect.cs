/*
 * Delayed debuff view that enables once a front spreading from the source position at spreadSpeed
 * reaches the unit. It aborts instead if the unit cannot be attacked at that moment.
 */
using UnityEngine;

public class V_ArmorReducerDebuffEffect : V_DelayedEffect<M_DelayedDebuffEffect>
{
    [SerializeField] private float spreadSpeed;
    
    protected override bool AbortCondition => !model.unit.canBeAttacked;

    protected override bool EnableCondition => DistanceUtils.Distance(model.unit, model.sourcePosition) <= (Time.time - model.creationTime) * spreadSpeed;
}
