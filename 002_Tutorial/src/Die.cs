/*
 * Plays "de-spawn" when the unit is de-spawning and has that clip, otherwise "death", then records
 * when the clip ends.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class Die : BTAction {
    
    protected override void OnUpdate() {
        float endTime = model.traits.Has(Traits.DeSpawning) && view.animator.HasClip("de-spawn") ?
            view.animator.Play("de-spawn"):
            view.animator.Play("death");
        // The float from Play is added to the clock of the current stage, the same clock
        // WaitForAnimation checks.
        model.animEndTime = (session.stage == SessionStage.Fight ? C_Fight.time : C_Session.time) + endTime;
        model.fightController.Die();
        EndAction(true);
    }
}
