/*
 * Plays "fear-idle" if the unit has that clip, otherwise idle, and succeeds at once.
 */
using ParadoxNotion.Design;

[Category("Units/Panic")]
public class PanicInPlace : BTAction {
    
    protected override void OnUpdate() {
        if(view.animator.HasClip("fear-idle")) view.animator.Play("fear-idle");
        else view.animator.Play("idle");
        EndAction(true);
    }
}
