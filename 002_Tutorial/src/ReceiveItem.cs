/*
 * Calls the dungeon controller's ReceiveItem, plays idle and succeeds at once.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class ReceiveItem : BTAction {

    protected override void OnUpdate() {
        model.dungeonController.ReceiveItem();
        view.animator.Play("idle", -1, -1);
        EndAction(true);
    }
}
