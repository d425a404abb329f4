/*
 * Base controller for a group of units held in an M_BaseCSGroup model, with a non-generic subclass
 * for the plain model type. Construction links the model back to this controller. AddUnit and
 * RemoveUnit keep the unit list, the set of distinct item names and the variant count in step,
 * call the virtual hooks and then commit the model. Each fight round calls BeforeFight, then
 * AfterFight, on every member's fight controller. AfterFight also drops members that died during
 * the fight.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class C_BaseCSGroup : C_BaseCSGroup<M_BaseCSGroup> { 
    public C_BaseCSGroup(M_BaseCSGroup _model) : base(_model) { }
    public C_BaseCSGroup(M_BaseCSGroup _model, bool fromSave) : base(_model, fromSave) { }
}

public class C_BaseCSGroup<TModel> : IC_BaseCSGroup where TModel : M_BaseCSGroup {
    protected TModel model;

    /// <summary>
    /// A fresh group gets maxVariants from the number of item templates for its class; if the class
    /// has no entry, maxVariants keeps its current value.
    /// </summary>
    public C_BaseCSGroup(TModel _model) {
        this.model = _model;
        model.controller = this;
        var s = Global.Root.session;
        s.data.items.templatesByClass.TryGetValue(model.classValue, out var list);
        if (list != null) model.maxVariants = list.Count;
    }

    /// <summary>
    /// The save-restore constructor skips the template lookup, so maxVariants stays as it was
    /// saved.
    /// </summary>
    public C_BaseCSGroup(TModel _model, bool fromSave) {
        this.model = _model;
        model.controller = this;
    }

    public virtual void Restore() {
    }

    public void AddUnit(M_Unit unit) {
        model.units.Add(unit);
        var itemNames = model.itemNames;
        if (model is M_CSGroup) {
            // The count is taken before and after the add so OnHumanCountChanged fires only when
            // the name list really changed, for example not for a unit with no item.
            int present = itemNames.Count;
            if (unit.item != null) itemNames.Add(unit.item.name);
            if (itemNames.Count != present) OnHumanCountChanged(itemNames.Count, present);
            model.variants = itemNames.Count;
        }

        OnInserted(unit);

        model.Commit();
    }

    public void RemoveUnit(M_Unit unit) {
        var units = model.units;
        units.Remove(unit);
        var itemNames = model.itemNames;
        if (model is M_CSGroup && unit.item != null) {
            int present = itemNames.Count;
            bool repeated = false;
            // The unit has already been taken out of the list, so this only finds other members
            // holding an item with the same name. If two members both hold "Sword" and one leaves,
            // the name stays.
            for (int i = 0; i < units.Count; i++) {
                if (units[i].item != null && units[i].item.name == unit.item.name) {
                    repeated = true;
                    break;
                }
            }
            if (!repeated) itemNames.Remove(unit.item.name);
            if (itemNames.Count != present) OnHumanCountChanged(itemNames.Count, present);
            model.variants = itemNames.Count;
        }

        OnRemoved(unit);

        model.Commit();
    }

    protected virtual void OnInserted(M_Unit unit) { }
    protected virtual void OnRemoved(M_Unit unit) { }
    protected virtual void OnHumanCountChanged(int count, int oldCount) { }

    public virtual void BeforeFight() {
        var units = model.units;
        for (int i = 0; i < units.Count; i++) {
            units[i].fightController.BeforeFight();
        }
    }

    public virtual void Update() { }

    public virtual void AfterFight() {
        var units = model.units;
        
        // The loop runs backwards because RemoveUnit deletes from this same list, and a forward
        // index would skip the member after each removed one.
        for (int i = units.Count - 1; i >= 0; i--) {
            units[i].fightController.AfterFight();
            if (units[i].dead) RemoveUnit(units[i]);
        }
    }
}
