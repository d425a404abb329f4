/*
 * Panic variant of the move-or-search loop in FollowPath, which uses "run-panic" whenever the unit
 * has that clip.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units/Panic")]
public class PanicFollowPath : BTAction {

    protected override void OnUpdate() {
        if(model.hasNewPath) {
            model.dungeonController.Move();
            if(view.animator.HasClip("run-panic")) view.animator.Play("run-panic");
            else view.animator.Play("run");
            model.isRunning = true;
        }else if(model.searching) return;
        if(C_Session.time < model.nextSearchTime) return;
        model.dungeonController.Search();
    }

    /// <summary>
    /// Sends the interrupted variant to the same cleanup.
    /// </summary>
    protected override void OnStop(bool interrupted) {
        OnStop();
    }

    /// <summary>
    /// When action exists and isn't disposed, this clears its search flag and sets lastSortTime to
    /// negative infinity. isRunning is cleared whenever model exists.
    /// </summary>
    protected override void OnStop() {
        if(action != null && !action.disposed) {
            action.searching = false;
            action.lastSortTime = float.NegativeInfinity;
        }
        if(model != null) model.isRunning = false;
    }
}
