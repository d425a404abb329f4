/*
 * Shop base classes. The plain class takes the session at construction and declares the roll,
 * upgrade and leave actions. The generic class links the model and controller both ways, and
 * leaving does nothing by default.
 */
using Newtonsoft.Json.Linq;

public abstract class C_Shop
{
    protected M_Session session;
    public abstract void Roll(bool free = false);
    public abstract void Upgrade();
    public abstract void LeaveRoom();

    public C_Shop()
    {
        session = Global.Root.session;
    }
}


public abstract class C_Shop<TShopModel> : C_Shop
    where TShopModel : M_Shop
{
    protected TShopModel model;

    public C_Shop(TShopModel model) 
    {
        this.model = model;
        model.controller = this;
    }
    
    public override void LeaveRoom()
    { }
}
