/*
 * Does nothing while the unit is awaiting an item. Afterwards it idles and fails if no item came,
 * or plays the receive clip, records its end time and succeeds.
 */
using ParadoxNotion.Design;


[Category("Units")]
public class OnAwaitingItem : BTAction {

    protected override void OnUpdate() {
        if(model.isAwaiting) return;
        if(model.item == null) {
            view.animator.Play("idle", -1, -1);
            EndAction(false);
            return;
        }
        
        float endTime = view.animator.Play("recive-item");
        model.animEndTime = C_Session.time + endTime;
        EndAction(true);
    }
}
