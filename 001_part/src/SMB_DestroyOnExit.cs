/*
 * On leaving the animator state, destroys through an IDestroyable on the animator's object when
 * one exists, and otherwise destroys the object itself; a component once found is cached.
 */
using UnityEngine;

public class SMB_DestroyOnExit : StateMachineBehaviour {
   private IDestroyable destroyable;

   override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
      if (destroyable == null) {
         destroyable = animator.GetComponent<IDestroyable>();
      }

      if (destroyable != null) {
         destroyable.DoDestroy();
      } else {
         Destroy(animator.gameObject);
      }
   }
}
