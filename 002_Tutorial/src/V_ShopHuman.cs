/*
 * Clicking starts the item shop's human purchase without awaiting it, then ends any drag. If the
 * current shop's controller is not a C_ItemShop, no purchase starts.
 */
using Cysharp.Threading.Tasks;

public class V_ShopHuman : V_ShopItem
{
    public override bool OnLeftClick(InputState state)
    {
        (Global.Root.session.rooms.current.shop.controller as C_ItemShop)?.BuyHuman().Forget();
        OnLeftDragEnd(false);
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
