/*
 * Aura form of a percentage stat-bonus group: units inside the group get an aura status that
 * applies only before and after fights, while any other unit gets a permanent bonus status. Both
 * kinds are built at the lowest priority and start at a value of 0.
 */
using System.Linq;

public class C_ASAuraCSGroup : C_StatBonusCSGroup<M_ASAuraCSGroup> {

    protected override bool IsPercentageStat { get { return true; } }
    protected override bool IsAura { get { return true; } }

    public C_ASAuraCSGroup(M_ASAuraCSGroup _model) : base(_model) { }
    public C_ASAuraCSGroup(M_ASAuraCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    /// <summary>
    /// Membership in model.units picks the status type; ConstructStatus below makes the same
    /// membership check to pick the scope.
    /// </summary>
    protected override IC_Status<M_StatBonusStatus> GetStatusController(M_Unit unit) {
        if (!model.units.Contains(unit)) return M_Status.LookForController<M_ASBonusStatus>();
        return M_Status.LookForController<M_ASAuraStatus>();
    }

    protected override M_StatBonusStatus ConstructStatus(IC_Status<M_StatBonusStatus> statusController, M_Unit unit) {
        var scope = model.units.Contains(unit) ? StatusScope.BeforeFight | StatusScope.AfterFight : StatusScope.Permanent;
        M_StatBonusStatus status = statusController.CreateStatus(unit, scope, IsAura ? StatusPriority.Lowest : StatusPriority.Low, model, model.name, true);
        // Each status starts at 0 and is flagged as a percentage, since IsPercentageStat is always
        // true here.
        status.Setup(0, IsPercentageStat);
        return status;
    }
}
