/// <summary>
/// Controller contract for statuses, where each call takes the M_Status model it acts on, so one
/// controller can serve many statuses. The generic form creates, checks and fetches a unit's
/// status, optionally matched by a reference model. Activate defaults duration to -1, and commit
/// defaults to true.
/// </summary>
public interface IC_Status : IController {
    string GetIcon(M_Status model);
    void Restore(M_Status model);
    void Activate(M_Status model, float duration = -1);

    void OnTimer(M_Status model);

    void Deactivate(M_Status model);
    void ApplyStatus(M_Status model);

    void RemoveStatus(M_Status model);
    void BeforeFight(M_Status model);

    void AfterFight(M_Status model);
    void DetachFromUnit(M_Status model, bool commit = true);

    void Dispose(M_Status model);
}

public interface IC_Status<out TStatusModel> : IC_Status where TStatusModel : M_Status {
    TStatusModel CreateStatus(M_Unit statusOwner, StatusScope scope, StatusPriority priority = StatusPriority.None, IModel referenceModel = null, string source = null, bool commit = true);
    bool HasStatus(M_Unit unit, IModel referenceModel = null);
    TStatusModel GetStatus(M_Unit unit, IModel referenceModel = null);
}
