/*
 * Moves a unit along its path, starting the run clip when a fresh path exists. Otherwise it
 * requests a new search once none is pending and nextSearchTime has passed.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Category("Units")]
public class FollowPath : BTAction {

    protected override void OnUpdate() {
        if(model.hasNewPath) {
            model.dungeonController.Move();
            view.animator.Play("run");
            model.isRunning = true;
        }else if(model.searching) return;
        // Also reached right after starting a move, so a search can follow in the same update.
        if(C_Session.time < model.nextSearchTime) return;
        model.dungeonController.Search();
    }

    /// <summary>
    /// Setting nextSearchTime to negative infinity lets the next run search at once.
    /// </summary>
    protected override void OnStop() {
        if(model != null && !model.disposed) {
            model.searching = false;
            model.nextSearchTime = float.NegativeInfinity;
        }
        if(model != null) model.isRunning = false;
    }
}
