/*
 * Ends a knockback by idling the unit and letting the fight controller finalize it. It then moves
 * the unit to a free spot on the "units" grid, away from both teams' units.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class AfterKnockbackFlyOutAnimation : BTAction {

    protected override void OnUpdate() {
        view.animator.Play("idle");
        model.fightController.FinalizeKnockback();
        view.tr.position = C_Grid.Get("units", 6).GetFreePosition(model, view.tr.position, model.team.units, model.team.enemy.units);
        EndAction(true);
    }
}
