/*
 * Base for class skills whose cooldown and mana cost come from a shared group model. Init runs
 * inside the base constructor; it stores the typed group and subscribes to the group's cooldown.
 * Each change is copied into this model, and outside fights the elapsed cooldown is set to match,
 * so the skill shows ready. The subscription is released when either the model or the unit is
 * disposed.
 */
using Newtonsoft.Json.Linq;
using Zenject;

public abstract class C_ClassSkill<TModel, TGroupModel> : C_Action<TModel>, IC_ClassSkill where TModel : M_CSkill where TGroupModel : M_CSGroup
{
    protected TGroupModel csGroup;

    public override int priority => (int)ActionPriority.ClassSkill;

    public C_ClassSkill(TModel model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {
        // csGroup is already set here, because the base constructor has run Init.
        OnClassCooldownChanged(csGroup.cooldown);
    }

    public C_ClassSkill(TModel model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {
    }

    protected override void Init()
    {
        base.Init();
        csGroup = (TGroupModel)_model.csGroup;
        _cdSubscription = _model.csGroup.Get(M_CSGroup._cooldown).Subscribe(OnClassCooldownChanged);
        unit.OnDispose += OnUnitDispose;
    }

    /// <summary>
    /// During a fight only the cooldown changes and the elapsed time is kept. Outside a fight both
    /// are set to the new value.
    /// </summary>
    protected virtual void OnClassCooldownChanged(float csCooldown)
    {
        _model.cooldown = csCooldown;
        _model.Commit(M_Action._cooldown);
        if (session.stage != SessionStage.Fight)
        {
            _model.elapsedCooldown = _model.cooldown;
            _model.Commit(M_Action._elapsedCooldown);
        }
    }

    ISubscriptionToken _cdSubscription;

    protected override void OnDispose()
    {
        base.OnDispose();
        _cdSubscription?.Unsubscribe();
    }

    void OnUnitDispose()
    {
        _cdSubscription?.Unsubscribe();
    }

    /// <summary>
    /// Sealed so group skills check only the group cost, with no CantCast check. For example, 30
    /// mana against a cost of 30 is enough.
    /// </summary>
    sealed public override bool IsEnoughMana() => unit.mana >= csGroup.manaCost;

    sealed protected override void ApplyManaCost()
    { 
        unit.Set(M_Unit._mana, unit.mana - csGroup.manaCost);
    }

    public virtual bool InProgress() => false;

    public virtual void Channel()
    {
            
    }
}
