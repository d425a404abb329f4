/*
 * Action that calls the fight controller's corpse handling and succeeds at once.
 */
using ParadoxNotion.Design;

[Category("Units")]
public class BecomeCorpse : BTAction {

    protected override void OnUpdate() {
        model.fightController.BecomeCorpse();
        EndAction(true);
    }
}
