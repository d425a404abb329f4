/*
 * Serves as the abstract base for status controllers. Subclasses implement parameterless hooks and
 * typed create, query and get methods. Each explicit IC_Status member casts the incoming M_Status
 * to TStatusModel and passes it, together with the matching hook, to the inherited Distribute. The
 * typed IC_Status<TStatusModel> members call the abstract methods directly, without Distribute. A
 * model of another status type makes the cast throw InvalidCastException.
 */
using UnityEngine;

public abstract class StatusAdapter<TStatusModel> : BaseControllerAdapter<TStatusModel>, IC_Status<TStatusModel>, IC_Status, IController
    where TStatusModel : M_Status
{
    #region Abstract Methods
    // Implement status-owner-type specific creation logic inside the derived class.
    protected abstract TStatusModel CreateStatus(M_Unit statusOwner, StatusScope scope, StatusPriority priority, IModel referenceModel, string source, bool commit);
    protected abstract bool HasStatus(M_Unit unit, IModel referenceModel = null);
    protected abstract TStatusModel GetStatus(M_Unit unit, IModel referenceModel = null);


    protected abstract string Icon { get; }

    protected abstract void Restore();
    protected abstract void Activate(float duration);
    protected abstract void OnTimer();
    protected abstract void Deactivate();
    protected abstract void ApplyStatus();
    protected abstract void RemoveStatus();
    protected abstract void BeforeFight();
    protected abstract void AfterFight();
    protected abstract void DetachFromUnit(bool commit);
    protected abstract void Dispose();
    #endregion
    /// <summary>
    /// Typed entry points forward straight to the subclass and never go through Distribute.
    /// </summary>
    TStatusModel IC_Status<TStatusModel>.CreateStatus(M_Unit statusOwner, StatusScope scope, StatusPriority priority, IModel referenceModel, string source, bool commit)
    {
        return this.CreateStatus(statusOwner, scope, priority, referenceModel, source, commit);
    }

    bool IC_Status<TStatusModel>.HasStatus(M_Unit unit, IModel referenceModel)
    {
        return this.HasStatus(unit, referenceModel);
    }

    TStatusModel IC_Status<TStatusModel>.GetStatus(M_Unit unit, IModel referenceModel)
    {
        return this.GetStatus(unit, referenceModel);
    }

    #region IC_Status interface
    string IC_Status.GetIcon(M_Status model)
    {
        // Uses the value-returning form of Distribute, so the icon string comes back to the
        // caller.
        return this.Distribute<string>((TStatusModel)model, GetIcon);
    }

    /// <summary>
    /// Wraps the Icon property as a method so it can be passed as a method group.
    /// </summary>
    private string GetIcon()
    {
        return this.Icon;
    }

    void IC_Status.Restore(M_Status model)
    {
        this.Distribute((TStatusModel)model, Restore);
    }

    void IC_Status.Activate(M_Status model, float duration)
    {
        // The duration is passed on through Distribute to the parameterised hook.
        this.Distribute((TStatusModel)model, Activate, duration);
    }

    void IC_Status.OnTimer(M_Status model)
    {
        this.Distribute((TStatusModel)model, OnTimer);
    }

    void IC_Status.Deactivate(M_Status model)
    {
        this.Distribute((TStatusModel)model, Deactivate);
    }

    void IC_Status.ApplyStatus(M_Status model)
    {
        this.Distribute((TStatusModel)model, ApplyStatus);
    }

    void IC_Status.RemoveStatus(M_Status model)
    {
        this.Distribute((TStatusModel)model, RemoveStatus);
    }

    void IC_Status.BeforeFight(M_Status model)
    {
        this.Distribute((TStatusModel)model, BeforeFight);
    }

    void IC_Status.AfterFight(M_Status model)
    {
        this.Distribute((TStatusModel)model, AfterFight);
    }

    void IC_Status.DetachFromUnit(M_Status model, bool commit)
    {
        // The commit flag is forwarded through Distribute unchanged.
        this.Distribute((TStatusModel)model, DetachFromUnit, commit);
    }

    void IC_Status.Dispose(M_Status model)
    {
        this.Distribute((TStatusModel)model, Dispose);
    }
    #endregion
}
