/*
 * Tells the V_Door on the animated object that it is closed while this animator state is active,
 * and that it is not closed when the state is left.
 */
using UnityEngine;

public class SMB_DoorClosed : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Animators on objects named Cover or Floor exit early and make no SetClosed call.
        if (animator.name == "Cover" || animator.name == "Floor") return;

        animator.GetComponent<V_Door>().SetClosed(true);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.name == "Cover" || animator.name == "Floor") return;

        animator.GetComponent<V_Door>().SetClosed(false);
    }
}
