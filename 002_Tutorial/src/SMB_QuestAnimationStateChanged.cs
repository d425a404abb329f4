/*
 * When this animator state is entered, tells the parent V_Quest, which enables the bubble waiting
 * for it.
 */
using UnityEngine;

public class SMB_QuestAnimationStateChanged: StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInParent<V_Quest>().AnimationStateChanged();
    }
}
