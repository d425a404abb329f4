/*
 * On leaving the animator state, asks the nearest IDestroyable on the animator's object or its
 * ancestors to destroy itself, caching it once found, and throws when there is none.
 */
using System;
using UnityEngine;

public class SMB_DestroyParentOnExit : StateMachineBehaviour {
   private IDestroyable destroyable;

   override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
      if (destroyable == null) {
         destroyable = animator.GetComponentInParent<IDestroyable>();
      }

      if (destroyable != null) {
         destroyable.DoDestroy();
      } else {
         throw new Exception("No parent IDestroyable to destroy");
      }
   }
}
