/*
 * On entering the animator state, disables the SpriteRenderer on the animator's object, which
 * hides it.
 */
using UnityEngine;

public class SMB_HideOnEnter : StateMachineBehaviour {
   override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
      animator.GetComponent<SpriteRenderer>().enabled = false;
   }
}
