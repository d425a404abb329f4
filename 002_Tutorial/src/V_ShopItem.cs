/*
 * Shop slot view that buys entry index from the current room's item shop, either by a click or by
 * dragging a copy of its sprite onto a unit. Pointer hover and navigation both drive the child
 * icon's hover effect, and Activate gates dragging and the pointer cursor. One drag proxy is
 * created under the parent canvas on first use, kept in static fields and reused by every shop
 * item. A drag runs from OnLeftDown through OnLeftDrag to OnLeftDragEnd, which the buy paths call
 * to hide the proxy and show the slot's own sprite again.
 */
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class V_ShopItem : Clickable, IActivatable, INavigable, IInteractable, IInteractor
{
    private static RectTransform dragged;
    private static RectTransform canvas;
    private static SpriteRenderer imgDragged;

    public int index;
    public GameObject draggedItemPrefab;
    
    private V_ShopItemIcon icon;
    private SpriteRenderer img;

    private bool active;
    
    #region Inputs
    public bool CanNavigateTo()
    {
        if (!gameObject.activeSelf || !icon.gameObject.activeSelf) return false;
        return true;
    }

    public void NavigateTo()
    {
        OnEnter(MouseInput.state);
    }

    public void NavigateFrom()
    {
        OnExit(MouseInput.state);
    }

    public void Press(IInteractable interactable)
    {
    }

    public void Release(IInteractable interactable)
    {
    }
    
    public void Interact(IInteractable interactable)
    {
        
        OnLeftClick(MouseInput.state);
    }
    #endregion
    
    private Vector2 mousePosition;
    private bool dragging;
    
    void Awake()
    {
        icon = GetComponentInChildren<V_ShopItemIcon>();
        img = icon.GetComponent<SpriteRenderer>();
    }
    
    public override void OnEnter(InputState state)
    {
        icon?.StartHover(active);
    }
    
    public override void OnExit(InputState state)
    {
        icon?.EndHover(false);
    }
    
    public override bool OnLeftClick(InputState state)
    {
        // With Ctrl held, the second argument is false and the bought item is placed by the code
        // below.
        var item = ((C_ItemShop)Global.Root.session.rooms.current.shop.controller).Buy(index, !state.ctrl);
        
        // If CTRL is pressed give the item to the first available Novice
        if (item != null && state.ctrl)
        {
            foreach (var unit in Global.Root.session.team.units)
            {
                // Novices that are upgrading or marked for sacrifice are passed over; the first
                // remaining Novice gets the item.
                if (unit.classValue != Class.Novice || unit.isUpgrading || unit.toBeSacrificed) continue;
                
                Services.Items.GiveItem(item, unit);
                item = null;
                break;
            }
            
            // If no Novice is available, add it to the inventory
            if (item != null) Global.Root.session.items.controller.AddItem(item);
        }
        
        if (item != null)
        {
            MECUtils.Delay(() => GetComponent<Navigable>().NavigateAway(), Segment.Update);
        }

        OnLeftDragEnd(false);
        return true;
    }

    public virtual void BuyAndGive(M_Unit unit)
    {
        // A unit that already holds an item or is not a Novice ends the drag as a failure, and
        // nothing is bought.
        if (unit.item != null || unit.classValue != Class.Novice)
        {
            OnLeftDragEnd(false);
            return;
        }
        
        var item = (Global.Root.session.rooms.current.shop.controller as C_ItemShop).Buy(index, false);
        
        // The item is given, and the drag ended with the result, one frame after the purchase. A
        // failed purchase ends the drag with false.
        MECUtils.Delay(() =>
        {
            var res = item != null && Services.Items.GiveItem(item, unit);
            OnLeftDragEnd(res);
        }, frames: 1);
    }

    public virtual void BuyAndGive()
    {
        if (Global.Root.session.player.selected.item != null)
        {
            OnLeftDragEnd(false);
            return;
        }
        
        var item = (Global.Root.session.rooms.current.shop.controller as C_ItemShop).Buy(index, false);
        var res = item != null && Services.Items.GiveItemToSelected(item);
        OnLeftDragEnd(res);
    }

    public override bool OnOver(InputState state)
    {
        return true;
    }

    public void Activate(bool _active)
    {
        active = _active;
        if (!active) icon?.EndHover(true);
    }

    public override Cursor OverCursor => active ? Cursor.Pointer : Cursor.Default;
    
    public override bool OnLeftDown(InputState state)
    {
        if (!active) return false;

        // Without a prefab the press is still consumed, but no drag starts.
        if (draggedItemPrefab == null) return true;

        dragging = true;
        mousePosition = state.viewportMousePos;
        StartDrag(this);
        return true;
    }

    public override void OnLeftDrag(InputState state)
    {
        if (!dragging || dragged == null) return;
        
        // Viewport deltas are fractions of the screen, so they are scaled by Const.Width and
        // Const.Height. A move of 0.1 across shifts the proxy by 0.1 × Const.Width units.
        var diff = (Vector3)(state.viewportMousePos - mousePosition);
        var screenDiff = new Vector3(diff.x * Const.Width, diff.y * Const.Height);

        dragged.position += screenDiff;
        mousePosition = state.viewportMousePos;
    }

    public sealed override void OnLeftDragEnd(bool success)
    {
        // The buy paths can call this unconditionally, because it does nothing unless a drag is in
        // progress.
        if (!dragging) return;
        
        dragging = false;
        OnFinishDragging();

        dragged?.gameObject.SetActive(false);
        img.enabled = true;
    }
    
    void StartDrag(V_ShopItem view)
    {
        if (view == null) return;
        
        if (dragged == null)
        {
            if (canvas == null)
                canvas = view.GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            
            dragged = Instantiate(draggedItemPrefab, view.transform.position, Quaternion.identity, canvas)
                .GetComponent<RectTransform>();
            imgDragged = dragged.GetComponent<SpriteRenderer>();
        }

        // OnLeftDown sets dragging before this call, so the slot's sprite hides and the proxy
        // appears at the icon with the same sprite.
        view.img.enabled = !view.dragging;
        dragged.position = icon.transform.position;
        dragged.gameObject.SetActive(view.dragging);

        imgDragged.sprite = view.img.sprite;
        
        if (view.dragging)
        {
            OnStartDragging();
        }
    }

    protected virtual void OnStartDragging()
    {
        Services.Player.AwaitItem();
    }

    protected virtual void OnFinishDragging()
    {
        Services.Player.StopAwaitItem();
    }
}
