/*
 * Plays idle and ends with failure on every update.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class Idle : BTAction {
    
    protected override void OnUpdate() {
        view.animator.Play("idle");
        EndAction(false);
    }
}
