using MEC;

public class V_ShopFoodPack : V_ShopItem
{
    public override bool OnLeftClick(InputState state)
    {
        if (!(Global.Root.session.rooms.current.shop is M_FoodShop shopItems)) return true;

        // Check if the pack has been depleted after buying
        if ((shopItems.controller as C_FoodShop).Buy(index) && shopItems.quantities[index] <= 0)
        {
            MECUtils.Delay(() => GetComponent<Navigable>().NavigateAway(), Segment.Update);
        }

        return true;
    }

    // Since the food shop items don't move, everything is handled internally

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
