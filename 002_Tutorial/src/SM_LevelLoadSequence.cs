

/// <summary>
/// Animator state-machine behaviours that pass animator state events on to view components attached
/// to the same GameObject as the animator. The door behaviour sets the door's open flag when its
/// state is entered and clears it when the state is left. The pipes behaviour marks the pipes open
/// on enter, and the two shrine behaviours notify the shrine on opened and closing. Each one looks
/// up its component on every call.
/// </summary>
public class SMB_DoorOpen : UnityEngine.StateMachineBehaviour
{
    public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Animators on objects named Cover or Floor return here, so the GetComponent lookup below
        // is never made for them; the same check guards exit.
        if (animator.name == "Cover" || animator.name == "Floor")
            return;
        animator.GetComponent<V_Door>().SetOpen(true);
    }

    public override void OnStateExit(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator.name == "Cover" || animator.name == "Floor")
            return;
        animator.GetComponent<V_Door>().SetOpen(false);
    }
}

public class SMB_PipesOpen : UnityEngine.StateMachineBehaviour
{
    public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<V_Pipes>().isOpen = true;
    }
}

public class SMB_ShrineOpened : UnityEngine.StateMachineBehaviour
{
    public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<V_Shrine>().OnOpened();
    }
}

public class SMB_ShrineClosing : UnityEngine.StateMachineBehaviour
{
    public override void OnStateEnter(UnityEngine.Animator animator, UnityEngine.AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<V_Shrine>().OnClosing();
    }
}
