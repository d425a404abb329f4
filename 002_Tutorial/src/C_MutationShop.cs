/*
 * Runs the mutation shop. Offered slots are filled with simple mutations from the team's mutation
 * controller, and each one stays reserved while on offer and is unreserved on a reroll or when the
 * shop closes. Rolls and purchases are limited by rollCount and buyCount as well as by gold. The
 * shop closes when buys run out, when a roll yields nothing, or on leaving once no unbought offer
 * is left. The one-argument constructor runs the fromSave constructor with false, then opens the
 * shop and adds blank slots.
 */
using Newtonsoft.Json.Linq;

public class C_MutationShop : C_Shop<M_MutationShop>
{
    public C_MutationShop(M_MutationShop model) : this(model, false)
    {
        model.type = ShopType.Mutations;
        model.open = true;

        for (var i = 0; i < model.quantity; i++) model.items.Add(new M_Mutation());

    }

    /// <summary>
    /// When loading, the saved tooltip's class parameter is a string, so it is converted back to a
    /// Class before the tooltip is rebuilt; blank slots with no name are skipped.
    /// </summary>
    public C_MutationShop(M_MutationShop model, bool fromSave = false) : base(model)
    {
        if (!fromSave)
            model.level = 1;
        else
            for (var i = 0; i < model.items.Count; i++)
            {
                var item = model.items[i];
                if (item.name != null)
                {
                    if (item.tooltip.parameters.ContainsKey("class"))
                        item.tooltip.parameters["class"] =
                            EnumUtils.ToEnum<Class>((string) item.tooltip.parameters["class"]);
                    C_Mutations.CreateTooltip(item);
                }
            }
        new C_RerollTooltip(model);
        
    }


    private void UnregisterMutations()
    {
        // Every slot is unreserved, including blank or bought ones.
        var controller = session.team.mutations.controller;
        for (var i = 0; i < model.items.Count; i++)
        {
            var item = model.items[i];
            controller.UnreserveMutation(item);
        }
    }

    private void CreateMutations()
    {
        int i;
        var controller = session.team.mutations.controller;
        // Fills slots from the first until quantity is reached, the controller runs out of
        // treasure parameters, or it refuses a reservation; slots from the stopping point on keep
        // what they held.
        for (i = 0; i < model.quantity; i++)
        {
            if (!controller.TryGetTreasureParameters(out var parameters))
                break;
            var mutation = controller.CreateSimpleMutation(parameters, true);
            if (!controller.ReserveMutation(mutation))
                break;
            model.items[i] = mutation;
        }

        // If no mutation was produced at all, the shop closes instead of committing.
        if (i == 0)
        {
            CloseShop();
            return;
        }

        model.Commit(M_Shop<M_Mutation>._items);
    }
        
    public override void Roll(bool free = false)
    {
        // A paid roll needs both gold and a remaining rollCount; a free roll skips these checks
        // and spends neither.
        if (!free)
            if (session.gold < model.rollCost || model.rollCount <= 0)
                return;
        if (!free)
            session.Set(M_Session._gold,    session.gold - model.rollCost);
        if (!free)
            model.Set(M_MutationShop._rollCount, model.rollCount - 1);

        // Current offers are unreserved before new ones are reserved.
        UnregisterMutations();
        CreateMutations();
        session.triggers.Set(M_SessionTriggers._reroll, true);
    }

    /// <summary>
    /// Upgrading has no effect for this shop.
    /// </summary>
    public override void Upgrade()
    {
    }

    public bool Buy(int index)
    {
        var item = model.items[index];
        if (item.bought)
            return false;
        // Each purchase also spends one buyCount; e.g. with buyCount 1 the first purchase drops it
        // to 0, which closes the shop and releases the other offers.
        if (session.gold < item.cost || 
            model.buyCount <= 0)
            return false;
        session.Set(M_Session._gold, session.gold - item.cost);
        model.Set(M_MutationShop._buyCount, model.buyCount - 1);

        Services.Mutations.CreateController(item, false);
        Services.Mutations.AddSimpleMutation(item);
        item.Set<bool>(M_Mutation._bought, true);
        Services.SoundFX.PlayOneShot("coins");
        if (model.buyCount <= 0)
            CloseShop();
        return true;
    }

    /// <summary>
    /// Closes on leaving only if the shop is still open, buys are used up and no named, unbought
    /// mutation remains.
    /// </summary>
    public override void LeaveRoom()
    {
        if (!model.open)
            return;
        if (model.buyCount > 0)
            return;
        var somethingLeft = false;
        for (var i = 0; i < model.items.Count; i++)
        {
            if (model.items[i].name != null && !model.items[i].bought)
            {
                somethingLeft = true;
                break;
            }
        }
        if (!somethingLeft)
            CloseShop();
    }

    public void CloseShop()
    {
        model.Set(M_Shop._open, false);
        UnregisterMutations();
    }
}
