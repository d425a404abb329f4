/*
 * Mutation shop slot. A left click asks the mutation shop controller to buy entry index and, if
 * that succeeds, navigates away one update later. Presses are always consumed and no drag starts,
 * so the buy-and-give paths only end the drag.
 */
using MEC;

public class V_MutationShopItem : V_ShopItem
{
    public override bool OnLeftDown(InputState state)
    {
        return true;
    }

    public override bool OnLeftClick(InputState state)
    {
        if (!(Global.Root.session.rooms.current.shop is M_MutationShop shopItems)) return true;

        if ((shopItems.controller as C_MutationShop).Buy(index))
        {
            MECUtils.Delay(() => GetComponent<Navigable>().NavigateAway(), Segment.Update);
        }

        return true;
    }

    protected override void OnStartDragging()
    {
    }

    protected override void OnFinishDragging()
    {
    }
    
    public override void BuyAndGive()
    {
        OnLeftDragEnd(false);
    }

    public override void BuyAndGive(M_Unit unit)
    {
        OnLeftDragEnd(false);
    }
}
