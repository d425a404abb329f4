/*
 * Applies a stat-bonus status to units for the active level, with Param1 holding the bonus per
 * level. For an aura, the status goes to every unit on the team and follows the team list through
 * insert and delete subscriptions. Otherwise it goes only to the group's own units. Subclasses
 * supply the status controller and how to build a missing status.
 */
using UnityEngine;

public abstract class C_StatBonusCSGroup<TModel> : C_CSGroup<TModel> where TModel : M_StatBonusCSGroup
{
    private CList<float> bonuses;

    private SubscriptionToken insertedSub;
    private SubscriptionToken removedSub;

    public C_StatBonusCSGroup(TModel _model) : base(_model)
    {

    }

    public C_StatBonusCSGroup(TModel _model, bool fromSave) : base(_model, fromSave) { }

    protected abstract bool IsPercentageStat { get; }

    protected override void Init()
    {
        base.Init();

        bonuses = model.param1;

        // IsAura is read during Init, inside the base constructor, so overrides must not depend on
        // fields set by a subclass constructor.
        if (IsAura)
        {
            insertedSub = model.team.Get<CList<M_Unit>>(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToInserted(OnInserted);
            removedSub = model.team.Get<CList<M_Unit>>(M_Team._units).Cast<ListObservable<M_Unit>>().SubscribeToDeleted(OnRemoved);
        }
    }

    protected override void OnDispose()
    {
        base.OnDispose();

        insertedSub.Unsubscribe();
        removedSub.Unsubscribe();
        // The handler is detached from model.OnDispose together with the team subscriptions.
        model.OnDispose -= OnDispose;
    }

    protected override void Activate()
    {
        var units = IsAura ? model.team.units : model.units;
        for (int i = units.Count - 1; i >= 0; i--)
        {
            OnInserted(units[i]);
        }
    }

    protected override void Deactivate()
    {
        var units = IsAura ? model.team.units : model.units;
        for (int i = units.Count - 1; i >= 0; i--)
        {
            // Only units carrying a status for this model are deactivated.
            if (units[i].HasStatus(model, out M_StatBonusStatus status))
            {
                status.CallController((c, m) => c.Deactivate(m));
            }
        }
    }

    protected override void OnInserted(M_Unit unit)
    {
        var statusController = GetStatusController(unit);
        // An existing status for this model is reused; otherwise the subclass builds one.
        var status = statusController.GetStatus(unit, model) ?? ConstructStatus(statusController, unit);

        // At level -1 the status exists but is not set up or activated.
        if (model.level >= 0)
        {
            status.Setup(bonuses[model.level]);
            statusController.Activate(status, -1);
        }
    }

    protected override void OnRemoved(M_Unit unit)
    {
        if (unit.HasStatus(model, out M_StatBonusStatus status))
        {
            // Leaving the group disposes the status rather than just deactivating it.
            status.CallController((c, m) => c.Dispose(m));
        }
    }

    protected abstract IC_Status<M_StatBonusStatus> GetStatusController(M_Unit unit);

    protected abstract M_StatBonusStatus ConstructStatus(IC_Status<M_StatBonusStatus> statusController, M_Unit unit);

    protected abstract bool IsAura { get; }
}
