/*
 * Controller for a skill that, once mana and cooldown allow, activates a status with the model's
 * multiplier and makes the next damage the unit creates a critical hit. The model's isActive flag
 * marks the armed state. While it is set, Update does not cast again, and the first created damage
 * or the end of the fight deactivates the status and unsubscribes.
 */
using Newtonsoft.Json.Linq;

public class C_SuperPunchSkill : C_ActiveSkill<M_SuperPunchSkill>
{
    public override string BTName => null;

    private const string _statusKey = "SuperPunch";

    private static readonly IC_Status<M_SuperPunchStatus> _statusController = M_Status.LookForController<M_SuperPunchStatus>();

    /// <summary>
    /// Kept in a field so subscribing and unsubscribing use one delegate instance.
    /// </summary>
    private C_Unit.DamageCreatedDelegate damageCreatedDelegate;

    public C_SuperPunchSkill(M_SuperPunchSkill model, M_Unit _unit, JObject parameters = null) : base(model, _unit, parameters)
    {
        damageCreatedDelegate = OnDamageCreated;
    }

    /// <summary>
    /// When restored while armed, only the damage subscription is renewed; this constructor does
    /// not activate the status.
    /// </summary>
    public C_SuperPunchSkill(M_SuperPunchSkill model, M_Unit _unit, bool fromSave) : base(model, _unit, fromSave)
    {
        damageCreatedDelegate = OnDamageCreated;

        if (_model.isActive)
            unit.fightController.OnDamageCreated += damageCreatedDelegate;
    }

    public override void Update()
    {
        base.Update();

        var canCast = IsEnoughMana()
                   && IsNotOnCooldown()
                   && !_model.isActive;

        if (canCast)
        {
            MaybeCommitCast(C_Action<M_SuperPunchSkill>.CommitPoint.Irrelevant);

            // A status already on the unit is reused instead of a second one being created.
            var status = _statusController.GetStatus(unit) ?? _statusController.CreateStatus(unit, StatusScope.Fight, StatusPriority.Temporary, _model, _statusKey, true);

            status.mult = _model.mult;

            _statusController.Activate(status);
            unit.fightController.OnDamageCreated += damageCreatedDelegate;

            _model.isActive = true;
        }
    }

    private void OnDamageCreated(M_Damage damage)
    {
        damage.crit = true;

        Reset();
    }

    public override void AfterFight()
    {
        base.AfterFight();

        if (_model.isActive)
            Reset();
    }

    private void Reset()
    {
        var status = _statusController.GetStatus(unit);
        if (status != null)
            _statusController.Deactivate(status);

        unit.fightController.OnDamageCreated -= damageCreatedDelegate;
        _model.isActive = false;
    }
}
