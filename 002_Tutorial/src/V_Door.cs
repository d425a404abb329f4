/*
 * Drives a door view from a door model. Awake reads the real clip lengths from the animator
 * controller into a pooled per-door dictionary keyed by state hash. Init binds the model and room,
 * hides the door while the neighbouring quest-extra room is locked, and keeps the indicator sprite
 * green or red to match the model's state. Open marks the model open, sets the animator's opened
 * bool and returns how many seconds the animation will take from its current state. The animator's
 * state behaviour calls SetOpen to toggle the floor object, and the pooled dictionary is released
 * in OnDestroy.
 */
using MEC;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;



public class V_Door : MonoBehaviour
{
    /// <summary>
    /// State-name hashes are computed once and shared by every door, so Awake and Open look them up
    /// by name instead of rehashing.
    /// </summary>
    private static Dictionary<string, int> hashes = new()
    {
        { "partial", Animator.StringToHash("partial") },
        { "reveal", Animator.StringToHash("reveal") },
        { "reveal-reversed", Animator.StringToHash("reveal-reversed") },

        { "closed", Animator.StringToHash("closed") },
        { "opening", Animator.StringToHash("opening") },
        { "closing", Animator.StringToHash("closing") },

        { "opened", Animator.StringToHash("opened") },
    };

    /// <summary>
    /// Template passed to the pool when each door claims its own clipLengths; it has no entry for
    /// reveal-reversed, whose time Open derives from the reveal clip.
    /// </summary>
    private static Dictionary<int, float> _clipLengths = new()
    {
        { hashes["partial"], 0 },
        { hashes["reveal"], 0 },
        { hashes["closed"], 0 },
        { hashes["opening"], 0 },
        { hashes["closing"], 0 },
        { hashes["opened"], 0 },
    };

    [NonSerialized]
    public bool isOpen;

    [NonSerialized]
    public bool isClosed = true;

    public M_Door model;

    [SerializeField]
    private BoxCollider2D blockingCollider;

    [SerializeField]
    private SpriteRenderer srIndicator;

    [SerializeField]
    private Sprite greenSprite;

    [SerializeField]
    private Sprite redSprite;

    [SerializeField]
    private GameObject goFloor;

    private Animator anim;

    private M_Room room;

    private GameObject withDoorFragment;

    private GameObject withoutDoorFragment;

    private Dictionary<int, float> clipLengths;

    public Direction direction;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        goFloor?.Ref()?.SetActive(false);
        clipLengths = DictionaryPool<int, float>.Claim(_clipLengths);
        var clips = anim.runtimeAnimatorController.animationClips;
        // Clips are matched by name suffix: a clip named door-opening fills the opening entry. A
        // clip ending in reveal-reversed matches no branch and is skipped.
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i].name.EndsWith("partial"))
                clipLengths[hashes["partial"]] = clips[i].length;
            else if (clips[i].name.EndsWith("closed"))
                clipLengths[hashes["closed"]] = clips[i].length;
            else if (clips[i].name.EndsWith("opened"))
                clipLengths[hashes["opened"]] = clips[i].length;
            else if (clips[i].name.EndsWith("opening"))
                clipLengths[hashes["opening"]] = clips[i].length;
            else if (clips[i].name.EndsWith("closing"))
                clipLengths[hashes["closing"]] = clips[i].length;
            else if (clips[i].name.EndsWith("reveal"))
                clipLengths[hashes["reveal"]] = clips[i].length;
        }
    }

    public void Init(M_Door model, M_Room room, GameObject withDoorFragment, GameObject withoutDoorFragment)
    {
        this.model = model;
        this.room = room;
        this.withDoorFragment = withDoorFragment;
        this.withoutDoorFragment = withoutDoorFragment;
        // The room on the other side of this door, in the direction the door faces.
        var from = room.neighbors[direction];
        // The door stays hidden while that neighbour is a locked quest-extra room and is shown
        // once the neighbour becomes Unexplored. The subscription never hides it again.
        if (from.type.Has(RoomType.QuestExtra) && from.state == RoomState.Locked)
        {
            SetVisible(false);
            from.Get(M_Room._state).Subscribe(state =>
            {
                if (state == RoomState.Unexplored)
                    SetVisible(true);
            });
        }
        else
            SetVisible(true);

        if (model.state == DoorState.Open)
            Allow();

        // Each model state change reapplies the indicator, reading model.state rather than the
        // callback argument.
        model.Get(M_Door._state).Subscribe(state =>
        {
            if (model.state == DoorState.Open)
                Allow();
            else
                Disallow();
        });
    }

    /// <summary>
    /// Exactly one of the two room fragments is active: the one with a door when the door is
    /// visible, the one without when it is not.
    /// </summary>
    private void SetVisible(bool doorIsVisible)
    {
        gameObject.SetActive(doorIsVisible);
        withDoorFragment?.Ref()?.SetActive(doorIsVisible);
        withoutDoorFragment?.Ref()?.SetActive(!doorIsVisible);
    }

    public float GetDistance(Vector3 pos)
    {
        // The closest point on the collider bounds is flattened to 2D, and the result is 0 when
        // pos lies inside the bounds.
        var closest = (Vector2)blockingCollider.bounds.ClosestPoint(pos);
        return Vector2.Distance(pos, closest);
    }

    public float Open()
    {
        // The state is read before the opened bool is set, so the returned time reflects where the
        // animation is now.
        var stateHash = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
        model.Set(M_Door._state, DoorState.Open);
        anim.SetBool("opened", true);
        Services.SoundFX.PlayOneShot(transform.position, "open_door");
        // If reveal is 0.5 s and opening is 0.3 s, a door in partial returns 0.8 and one in
        // reveal-reversed returns 1.3. A door already opened returns 0, and an unlisted state
        // throws.
        if (stateHash == hashes["partial"] || stateHash == hashes["reveal"])
            return clipLengths[hashes["reveal"]] + clipLengths[hashes["opening"]];
        else if (stateHash == hashes["reveal-reversed"])
            return clipLengths[hashes["reveal"]] * 2 + clipLengths[hashes["opening"]];
        else if (stateHash == hashes["opening"] || stateHash == hashes["closed"])
            return clipLengths[hashes["opening"]];
        else if (stateHash == hashes["closing"])
            return clipLengths[hashes["closing"]] + clipLengths[hashes["opening"]];
        else if (stateHash == hashes["opened"])
            return 0;
        else
            throw new Exception("Unknown animator state");
    }

    /// <summary>
    /// Only the animator and sound are affected; the model's state is left unchanged.
    /// </summary>
    public void Close()
    {
        anim.SetBool("opened", false);
        Services.SoundFX.PlayOneShot(transform.position, "close_door");
    }

    public void Block()
    {
        blockingCollider.enabled = true;
    }

    public void Unblock()
    {
        blockingCollider.enabled = false;
    }

    public void Hover(bool hover)
    {
        // anim is null until Awake has run.
        if (anim != null)
            anim.SetBool("hovered", hover);
    }

    public void Allow()
    {
        srIndicator.sprite = greenSprite;
    }

    public void Disallow()
    {
        srIndicator.sprite = redSprite;
    }

    public void SetOpen(bool value)
    {
        isOpen = value;
        goFloor?.Ref()?.SetActive(value);
    }

    public void SetClosed(bool value)
    {
        isClosed = value;
    }

    private void OnEnable()
    {
        // model is null until Init, so the first enable before Init skips this.
        if (model != null && model.state == DoorState.Open)
            Allow();
    }

    private void OnDestroy()
    {
        DictionaryPool.Release<int, float>(clipLengths);
    }
}
