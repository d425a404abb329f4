/*
 * A clickable Unity view for a room shrine that holds one reserved mutation, which the player can
 * claim once. Init binds the view to a room and reuses the shrine model stored on that room, or
 * creates one with a treasure mutation. Open waits until no team unit stands near the shrine,
 * clears nearby corpses, rescans pathfinding and plays the open animation. The navigation
 * callbacks set isOpen. A click then passes the mutation to the mutations service and strips the
 * shrine and treasure flags from the room.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class V_Shrine : Clickable, INavigable, IInteractable, IInteractor
{

    /// <summary>
    /// Set by OnOpened and cleared in OnDisable; together with model.isClicked it gates hover,
    /// navigation and the claim click.
    /// </summary>
    private bool isOpen;
    private bool isHovered;

    [SerializeField] private SpriteRenderer srMain = default;
    [SerializeField] private SpriteRenderer srHover = default;

    private Animator anim;
    private BoxCollider2D col;

    private M_Session session;
    private M_Shrine model;
    private M_Room room;

    private PaletteSwap swap;

    private void Awake()
    {
        srHover.enabled = false;
        anim = GetComponent<Animator>();
        col = GetComponent<BoxCollider2D>();
        swap = transform.Find("icon").GetComponent<PaletteSwap>();
    }

    public void Init(M_Room _room)
    {
        session = Global.Root.session;
        room = _room;
        CreateShrine();
        // A fight result of 1 is the only case that enables the collider here. Playing idle at
        // normalized time 1 jumps straight to the animation's end. A shrine that was already
        // claimed only runs OnClosing.
        if (room.fightResult == 1)
        {
            if (!model.isClicked)
            {
                anim.Play("shrine-idle", 0, 1);
                col.enabled = true;
                if (model.mutation != null) GetComponentInChildren<Tooltip>().Attach(model.mutation.tooltip);
                SetSprite().Forget();
            }
            else if (model.mutation != null) OnClosing();
        }
    }

    private void CreateShrine()
    {
        model = room.shrine;
        var controller = session.team.mutations.controller;
        // The new model is stored on the room so that later Init calls reuse it. If no treasure
        // parameters are available, the model keeps a null mutation, and later code checks for
        // that null.
        if (model == null)
        {
            model = room.shrine = new M_Shrine();
            if (!controller.TryGetTreasureParameters(out JObject parameters)) return;
            model.mutation = controller.CreateSimpleMutation(parameters, true);
            controller.ReserveMutation(model.mutation);
        }
        else if (model.mutation != null)
        {
            // When the model is restored, the "class" tooltip parameter is read as a string and
            // turned back into a Class enum value before the mutation is rebuilt.
            if (model.mutation.tooltip.parameters.ContainsKey("class"))
                model.mutation.tooltip.parameters["class"] = EnumUtils.ToEnum<Class>((string)model.mutation.tooltip.parameters["class"]);
            controller.CreateSimpleMutation(model.mutation, true);
        }
    }

    private void OnEnable()
    {
        if (room == null) return;
        if (room.fightResult == 1 && !model.isClicked) anim.Play("shrine-idle", 0, 1);
    }

    private void OnDisable()
    {
        isOpen = false;
    }

    private void OnDestroy()
    {
        // Disposal is skipped while the app quits or the root is loading.
        if (Global.quitting || Global.Root.isLoading) return;
        if (model.mutation != null) model.mutation.Dispose();
    }

    public async UniTaskVoid Open()
    {
        var _room = session.rooms.current;

        col.enabled = true;

        var units = session.team.units;
        var bounds = col.bounds;
        // Unity's Bounds.Expand grows the size by 16 on each axis, so the box gets 8 units of
        // margin per side.
        bounds.Expand(16);
        bool wait;
        // The loop polls once per frame until no team unit is inside the expanded box. It stops
        // early if the room is disposed.
        do
        {
            wait = false;
            for (int i = units.Count - 1; i >= 0; i--)
                if (bounds.Contains(units[i].view.tr.position))
                {
                    wait = true;
                    break;
                }

            if (wait) await UniTask.Yield();

            if (_room.disposed) return;
        } while (wait);

        await UniTask.Yield();

        // The corpse removal starts now but is awaited only after the pathfinding update.
        var task = RemoveCorpses();

        // This block runs only if the player is still in the same room. It rescans the graph over
        // the collider and teleports each unit to its own current position.
        if (_room == session.rooms.current)
        {
            CS_Paths.astar.UpdateGraphs(col.bounds);

            await UniTask.Yield();

            var teamUnits = session.team.units;
            for (int i = teamUnits.Count - 1; i >= 0; i--)
                teamUnits[i].view.pathfinder.Teleport(teamUnits[i].view.tr.position, false, true);

            await task;

            if (_room.disposed) return;

            anim.SetTrigger("open");
        }

        // The tooltip and icon are set even if the room has changed.
        if (model.mutation != null) GetComponentInChildren<Tooltip>().Attach(model.mutation.tooltip);
        SetSprite().Forget();
    }

    private async UniTaskVoid SetSprite()
    {
        if (model.mutation == null) return;
        var container = MultiAssetContainer<Sprite>.Get("Icons/Skills");
        await container.LoadAsync();
        var sprite = container.Find(model.mutation.icon);
        swap.swap = sprite;
        swap.Swap();
    }

    public async UniTask RemoveCorpses()
    {
        var bounds = col.bounds;
        bounds.Expand(16);
        var corpses = session.rooms.current.corpses;
        // Iterating backward keeps RemoveAt from skipping entries.
        for (int i = corpses.Count - 1; i >= 0; i--)
        {
            var corpse = corpses[i];
            if (!bounds.Contains(corpse.pos)) continue;
            Destroy(corpse.view.gameObject);
            corpses.RemoveAt(i);
            corpse.Dispose();
        }
        await UniTask.Yield();
    }

    #region Events

    public override Cursor OverCursor => Cursor.Pointer;

    public override void OnEnter(InputState state)
    {
        isHovered = true;
        // isHovered is recorded even while the shrine is closed, so OnOpened can apply the hover
        // state later.
        if (!isOpen || model.isClicked) return;
        srMain.enabled = false;
        srHover.enabled = true;
    }

    public override void OnExit(InputState state)
    {
        if (room.disposed) return;
        isHovered = false;
        srMain.enabled = true;
        srHover.enabled = false;
    }

    public override bool OnOver(InputState state) => true;

    public override bool OnLeftDown(InputState state)
    {
        if (isOpen && !model.isClicked)
        {
            V_MutationIcon.block = true;

            anim.SetTrigger("pressed");

            model.isClicked = true;

            OnExit(MouseInput.state);
            col.enabled = false;
            GetComponentInChildren<Tooltip>().GetComponent<BoxCollider2D>().enabled = false;

            Services.SoundFX.PlayOneShot("shrine_click");
            Services.Navigator.Command("back", "Shop");

            // The mutation is handed to the service before model.mutation is nulled. The null
            // reference keeps OnDestroy from disposing the claimed mutation.
            Services.Mutations.CreateController(model.mutation, false);
            Services.Mutations.AddSimpleMutation(model.mutation);
            model.mutation = null;

            // Both flags are cleared, and only the type field is committed.
            room.type &= ~(RoomType.Shrine | RoomType.Treasure);
            room.Commit(M_Room._type);
        }
        return true;
    }

    public override bool OnLeftClick(InputState state) => true;

    #endregion

    #region Navigation

    public void OnOpened()
    {
        isOpen = true;
        if (isHovered) OnEnter(MouseInput.state);
    }

    public void OnClosing()
    {
        V_MutationIcon.block = false;
    }

    public bool CanNavigateTo() => isOpen && !model.isClicked;

    public void NavigateTo() => OnEnter(MouseInput.state);

    public void NavigateFrom() => OnExit(MouseInput.state);

    #endregion

    #region Interactable Events

    /// <summary>
    /// Pressing through the interaction system runs the same one-time claim as a left-click.
    /// </summary>
    public void Press(IInteractable interactable) => OnLeftDown(MouseInput.state);

    public void Release(IInteractable interactable) { }

    public void Interact(IInteractable interactable) { }

    #endregion

}
