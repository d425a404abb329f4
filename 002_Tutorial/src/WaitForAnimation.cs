/*
 * Keeps running until the current stage's clock reaches model.animEndTime, then succeeds.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class WaitForAnimation : BTAction {

    protected override void OnUpdate() {
        if((session.stage == SessionStage.Fight ? C_Fight.time : C_Session.time) < model.animEndTime) return;
        EndAction(true);
    }
    
    
}
