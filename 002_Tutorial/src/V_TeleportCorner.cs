/*
 * Mirrors an on/off flag into the Animator's "active" bool, fires "origin" before a teleport and
 * restarts the "destination" state from its start on layer 0 afterwards.
 */
using UnityEngine;

public class V_TeleportCorner : MonoBehaviour
{
    private bool active; 
    private Animator anim;

    private static readonly int destinationHash = Animator.StringToHash("destination");

    private void Awake()
    {
        anim = GetComponent<Animator>();
    }
    public void Activate(bool value)
    {
        active = value;
        anim.SetBool("active", value);
    }
    public void BeforeTeleport()
    {
        anim.SetTrigger("origin");
    }
    public void AfterTeleport()
    {
        anim.Play(destinationHash, 0, 0f);
    }
    /// <summary>
    /// Awake has already set anim by now; the stored flag is sent to the Animator again on every
    /// enable.
    /// </summary>
    private void OnEnable() => Activate(active);
}
