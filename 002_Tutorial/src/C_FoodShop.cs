/*
 * Runs the food shop. Food packs from the game's room data give each slot a food size and a gold
 * cost, level data sets how many of each pack are stocked, and buying turns gold into food. A
 * fresh shop is built from config by the levelData constructor, while a saved one only gets its
 * tooltips rebuilt. The shop closes itself once every quantity is used up, checked after each
 * purchase and on leaving the room.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;


public class C_FoodShop : C_Shop<M_FoodShop>
{
    /// <summary>
    /// Display names appended to model.names and read by index alongside sizes, costs and
    /// quantities.
    /// </summary>
    private static readonly string[] names =
    {
        "food-burger",
        "food-chips",
        "food-stolen-sweet-roll",
        "food-mammoth",
        "food-burger",
        "food-burger"
    };


    public C_FoodShop(M_FoodShop _model, JToken levelData) : base(_model)
    {
        model.type = ShopType.Food;
        model.open = true;

        // Each pack is read as [size, cost] and becomes one slot whose quantity stays 0 until
        // DetermineQuantities runs.
        var packs = session.data.game.roomsData["Shops"]["Food"]["Packs"].Value<JArray>();
        var i = 0;
        foreach (var pack in packs)
        {
            model.sizes.Add(pack[0].Value<float>());
            model.costs.Add(pack[1].Value<float>());
            model.quantities.Add(0);
            new C_FoodItemTooltip(model, i);
            i++;

        }
        model.names.AddRange(names);
        DetermineQuantities(levelData);
    }

    /// <summary>
    /// Used when loading: sizes, costs, names and quantities stay as saved, and only the tooltips
    /// are recreated.
    /// </summary>
    public C_FoodShop(M_FoodShop _model, bool fromSave) : base(_model)
    {
        for (int i = 0; i < model.sizes.Count; i++)
        {
            new C_FoodItemTooltip(model, i);
        }
    }

    /// <summary>
    /// A free roll is silently ignored; only a paid roll logs the warning.
    /// </summary>
    public override void Roll(bool free = false)
    {
        if (!free)
            Debug.LogWarning("Food shop doesn't support re-rolling");
    }

    public override void Upgrade()
    {
        Debug.LogWarning("Food shop doesn't support upgrading");
    }

    public override void LeaveRoom()
    {
        CheckEmptiness();
    }



    public void DetermineQuantities(JToken levelData)
    {
        // The food budget per shop is the level total split evenly, e.g. TotalFood 30 over 2
        // FoodShops gives 15.
        var foodTotal = levelData.Value<float>("TotalFood") / levelData.Value<float>("FoodShops");

        for (int i = 0; i < model.quantities.Count; i++)
        {
            model.quantities[i] = 0;
        }
        // Each pass buys one of every affordable pack in order until the budget is gone, but pack
        // 0 is bought on every pass even when unaffordable, so the budget can end below zero. With
        // costs [4, 10] and budget 15, pass one buys both (15-4-10=1) and pass two buys only pack
        // 0 (1-4=-3), giving quantities [2, 1].
        while (foodTotal > 0)
        {
            for (int i = 0; i < model.sizes.Count; i++)
            {
                if ((model.costs[i] <= foodTotal || i == 0))
                {
                    model.quantities[i]++;
                    foodTotal -= model.costs[i];
                }
            }
        }
        model.Commit(M_FoodShop._quantities);
    }

    public bool Buy(int index)
    {
        // Fails without charging when the pack is sold out or gold is short; on success gold,
        // stock and food change together and the shop may close.
        if (model.quantities[index] <= 0)
            return false;
        var cost = model.costs[index];

        if (session.gold < cost)
            return false;
        session.Set(M_Session._gold, session.gold - cost);

        model.quantities[index] -= 1;
        model.Commit(M_FoodShop._quantities);
                                
        Services.Food.AddFood(model.sizes[index]);
        Services.SoundFX.PlayOneShot("coins");
        CheckEmptiness();
        return true;
    }

    /// <summary>
    /// Closes the shop only when no quantity is above zero; an empty quantity list also closes it.
    /// </summary>
    private void CheckEmptiness()
    {
        for (int i = 0; i < model.quantities.Count; i++)
        {
            if (model.quantities[i] > 0)
                return;
        }
        model.Set(M_Shop._open, false);
    }

}
