/*
 * Shows one inventory item as an icon and lets the player hand it to a unit, either by
 * ctrl-clicking or by dragging. SetItem binds the model and loads the sprite, asynchronously if
 * the icon container isn't loaded yet. It also swaps the image to a shared gradient material while
 * the item can't be given. Every item view reuses one shared floating copy of the dragged prefab:
 * OnLeftDown starts a drag, OnLeftDrag moves the copy, and OnLeftDragEnd hides it and stops the
 * player service awaiting an item. A drag starts only while the session stage is Dungeon and the
 * item can be given.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class V_Item : Clickable, INavigable, IInteractable, IInteractor
{
    static Material defaultMaterial;
    [SerializeField] Material disabledMaterial;
    [SerializeField] Texture2D disabledGradient;
    [SerializeField] float disabledInterpolation = 1;
    static Material gradientMaterial;

    /// <summary>
    /// Subscription to the current item's cantBeGiven flag, replaced on each SetItem so that only
    /// the latest item drives the material.
    /// </summary>
    SubscriptionToken cantBeGivenSub;

    [SerializeField] GameObject draggedItemPrefab;
    [SerializeField] Image img;

    /// <summary>
    /// Static and shared by every view; Interact sets it to the item this view shows.
    /// </summary>
    public static M_Item selectedItem;
    public M_Item item;

    /// <summary>
    /// Gates the start of a drag; it is updated from the session stage and is true only in the
    /// Dungeon stage.
    /// </summary>
    bool active = true;

    [System.NonSerialized]
    public V_Items items;

    void Awake()
    {
        Global.Root?.session?.Get<SessionStage>(M_Session._stage).Subscribe(OnStageChange);

        // Only the first view to wake builds the shared gradient material and records its own
        // image material as the default for every view, so the disabled settings on later views
        // are not used.
        if (gradientMaterial == null)
        {
            defaultMaterial = img.material;
            gradientMaterial = new Material(disabledMaterial);
            gradientMaterial.name = "disabledMaterial";
            gradientMaterial.SetTexture("_GradientMap", disabledGradient);
            gradientMaterial.SetFloat("_LerpPercent", disabledInterpolation);
        }
    }

    void OnStageChange(SessionStage stage)
    {
        active = stage == SessionStage.Dungeon;
    }

    public void SetItem(M_Item _item)
    {
        item = _item;
        GetComponent<Tooltip>().Attach(item.tooltip);
        var ac = MultiAssetContainer<Sprite>.Get("Icons/Items");

        // If the icon container already holds its asset, render now; otherwise load it and render
        // when the load completes, without awaiting here.
        if (ac.asset != null)
        {
            Render(ac);
        }
        else
        {
            _Render().Forget();
        }

        // Drop the previous item's subscription before subscribing to the new one, so a reused
        // view no longer reacts to the old item.
        cantBeGivenSub.Unsubscribe();
        cantBeGivenSub = item.Get<bool>(M_Item._cantBeGiven).Subscribe(OnCantBeGiven);

        // Both handlers are also called directly, so the material and the active flag match the
        // current values right away.
        OnCantBeGiven(item.cantBeGiven);
        OnStageChange(Global.Root.session.stage);
    }

    void OnCantBeGiven(bool value)
    {
        if (value)
        {
            img.material = gradientMaterial;
        }
        else
        {
            img.material = defaultMaterial;
        }
    }

    async UniTaskVoid _Render()
    {
        var ac = MultiAssetContainer<Sprite>.Get("Icons/Items");
        await ac.LoadAsync();

        Render(ac);
    }

    void Render(MultiAssetContainer<Sprite> ac)
    {
        // Icons are looked up by the item's name in the Icons/Items container.
        var sprite = ac.Find(item.name);
        img.sprite = sprite;
        img.enabled = true;
    }

    public override bool OnLeftClick(InputState state)
    {
        // Ctrl-click gives the item to the first Novice in team order that is neither upgrading
        // nor marked for sacrifice; if none matches, nothing is given. Any drag in progress is
        // then ended as a failed drop.
        if (state.ctrl)
        {
            var team = Global.Root.session.team;
            for (int i = 0; i < team.units.Count; i++)
            {
                var unit = team.units[i];
                if (unit.classValue == Class.Novice && !unit.isUpgrading && !unit.toBeSacrificed)
                {
                    Services.Items.GiveItem(item, unit);
                    break;
                }
            };

            OnLeftDragEnd(false);
            return true;
        }
        return false;
    }

    static RectTransform dragged, canvas;
    static SpriteRenderer imgDragged;
    Vector2 mousePosition;

    public override bool OnLeftDown(InputState state)
    {
        // Refuse the press, and with it any drag, outside the Dungeon stage or when the item can't
        // be given.
        if (!active || item.cantBeGiven) return false;

        dragging = true;
        mousePosition = state.viewportMousePos;
        StartDrag(this);
        return true;
    }

    void StartDrag(V_Item view)
    {
        if (view == null) return;

        // The dragged copy and the canvas are static: they are created from the first view that
        // drags and reused by every later view.
        if (dragged == null)
        {
            if (canvas == null)
            {
                canvas = view.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            }
            dragged = GameObject.Instantiate(draggedItemPrefab, view.transform.position, Quaternion.identity, canvas).GetComponent<RectTransform>();
            imgDragged = dragged.GetComponent<SpriteRenderer>();
        }

        // While dragging, the source icon is hidden and the floating copy is shown at the item's
        // position with the same sprite.
        view.img.enabled = !view.dragging;
        dragged.position = view.transform.position;
        dragged.gameObject.SetActive(view.dragging);
        imgDragged.sprite = view.img.sprite;

        Global.Root.session.triggers.Set<bool>(M_SessionTriggers._itemIsDragged, true);

        if (view.dragging)
        {
            Services.Player.AwaitItem();
        }
    }

    public override void OnLeftDrag(InputState state)
    {
        if (dragged == null) return;

        // The viewport delta is scaled to canvas units by Const.Width and Const.Height; with a
        // width of W, a horizontal move of 0.1 shifts the copy by 0.1·W.
        var dPos = state.viewportMousePos - mousePosition;
        var rectDelta = new Vector3(dPos.x * Const.Width, dPos.y * Const.Height, 0);

        dragged.position += rectDelta;
        mousePosition = state.viewportMousePos;
    }

    bool dragging;
    public override void OnLeftDragEnd(bool success)
    {
        // Only a view that started a drag ends it, so repeated calls, or the call from a
        // ctrl-click without a drag, do nothing.
        if (!dragging) return;

        dragging = false;
        Services.Player.StopAwaitItem();

        dragged?.gameObject.SetActive(false);
        // On a failed drop the source icon is shown again and the dropped trigger is set; on
        // success the icon stays hidden here.
        if (!success)
        {
            img.enabled = true;

            Global.Root.session.triggers.Set<bool>(M_SessionTriggers._itemWasDropped, true);
        }
    }

    bool INavigable.CanNavigateTo()
    {
        return true;
    }

    void INavigable.NavigateTo()
    {
        // Navigating to an item scrolls the list so the item is visible and stops the dungeon
        // controller from awaiting an item.
        items.ScrollTo(this);

        var dungeonController = Global.Root.session.player.selected.dungeonController;
        dungeonController.StopAwaitItem();
    }

    void INavigable.NavigateFrom()
    {
    }

    void IInteractor.Press(IInteractable interactable)
    {

    }

    void IInteractor.Release(IInteractable interactable)
    {

    }

    void IInteractor.Interact(IInteractable interactable)
    {
        // Records this item as the globally selected one, selects the first Novice in the current
        // room's layout, makes the dungeon controller await an item, and then issues the give-item
        // command.
        selectedItem = item;

        var session = Global.Root.session;

        session.rooms.current.unitLayout.view.SelectFirstInClass(Class.Novice);

        var dungeonController = session.player.selected.dungeonController;
        dungeonController.AwaitItem();

        Services.Navigator.Command("give-item");
    }
}
