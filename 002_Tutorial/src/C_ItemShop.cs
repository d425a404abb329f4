/*
 * Runs the item shop. Each paid or free roll fills the offered slots with item templates whose
 * quality is drawn by weights for the current shop level. Buying charges gold and passes the
 * template to the item service, and upgrades raise the level and with it roll cost, slot count and
 * quality odds. A separate purchase creates a Novice unit for a fixed human cost. The one-argument
 * constructor first runs the fromSave constructor for shared setup, then loads fresh prices and
 * blank slots.
 */
using System;

using Cysharp.Threading.Tasks;

using Newtonsoft.Json.Linq;

using UnityEngine;

public class C_ItemShop : C_Shop<M_ItemShop>
{
    private M_ItemData itemData;
    /// <summary>
    /// Weighted picker over the quality keys of templatesByQuality, reweighted by FillWeightedList
    /// whenever the level changes.
    /// </summary>
    private WeightedList<int> weightedQualities;


    public C_ItemShop(M_ItemShop _model) : this(_model, false)
    {
        model.type = ShopType.Items;
        model.open = true;

        //load params
        model.humanCost = session.data.game.roomsData["Shops"]["Items"]["HumanCost"].Value<float>();

        var itemShopData = session.data.itemShopData;

        // The chained constructor has already set level 1, so upgradeCost takes prices[1], the
        // price of reaching level 2, which matches Upgrade later reading prices[level].
        model.upgradeCost = itemShopData.prices[1];
        model.rollCost = itemShopData.rollCosts[0];
        model.quantity = itemShopData.quantities[0];
        model.maxLevel = itemShopData.levelCount;

        // Slots start as blank M_Item objects, and Roll overwrites them in place.
        for (int i = 0; i < model.quantity; i++)
            model.items.Add(new M_Item());
    }

    public C_ItemShop(M_ItemShop _model, bool fromSave) : base(_model)
    {
        itemData = session.data.items;

        // A saved shop keeps its stored level; only a fresh shop starts at 1.
        if (!fromSave)
        {
            //first creation
            model.level = 1;

        }

        FillWeightedList();

        for (int i = 0; i < model.items.Count; i++)
        {
            new C_ItemTooltip(model.items[i]);
        }

        new C_RerollTooltip(model);
        new C_UpgradeTooltip(model);
    }


    private void FillWeightedList()
    {
        // Levels and qualities are both 1-based, so quality q at level L weighs probabilities[L-1,
        // q-1]; e.g. quality 2 at level 3 reads [2, 1].
        Func<int, float> getWeight = quality =>
                                     session.data.itemShopData.probabilities[model.level - 1, quality - 1];
        // The list is built once and afterwards only reweighted, keeping the same set of quality
        // keys.
        if (weightedQualities == null)
            weightedQualities = new WeightedList<int>(itemData.templatesByQuality.Keys, itemData.templatesByQuality.Count,
                                                      getWeight);
        else weightedQualities.Recalculate(getWeight);
    }


    public override void LeaveRoom()
    {
        model.Set(M_Shop._open, false);
    }


    public override void Roll(bool free = false)
    {
        // A free roll skips both the gold check and the charge.
        if (!free && session.gold < model.rollCost)
            return;
        if (!free)
            session.Set(M_Session._gold, session.gold - model.rollCost);
        // Only the first quantity slots are refilled; each one draws a quality by weight, then a
        // random template of that quality.
        for (var i = 0; i < model.quantity; i++)
        {
            var quality  = weightedQualities.GetRandomElement();
            var template = Global.rnd.Element(itemData.templatesByQuality[quality]);
            CreateItem(model.items[i], template);
        }

        // Commit publishes the in-place slot changes, and the reroll trigger is set for paid and
        // free rolls alike.
        model.Commit(M_Shop<M_Item>._items);
        session.triggers.Set(M_SessionTriggers._reroll, true);
    }

    public M_Item CreateItem(M_Item item, JToken tpl)
    {
        item.classValue = EnumUtils.ToEnum<Class>(tpl["meta"].Get<string>("UnitClass"));
        // Stats are zeroed before Populate because the M_Item is reused, so a stat missing from
        // the new template would otherwise keep the old template's value.
        item.damage = item.armor = item.health = item.mana = item.attackSpeed = item.speed = item.range = item.resistance = 0;
        item.damagePerLevel = item.armorPerLevel = item.healthPerLevel = item.manaPerLevel = item.attackSpeedPerLevel = item.speedPerLevel = item.rangePerLevel = item.resistancePerLevel = 0;
        Model.Populate<M_Item>(item, tpl);

        item.template = tpl;
        // A refilled slot is offered fresh, neither bought nor discounted, and its class model
        // comes from the team's class skills.
        item.bought = item.discount = false;
        item.classModel = session.team.controller.classSkills[item.classValue].classModel;

        //this is needed to reset created tooltips
        item.tooltip?.Dispose();
        item.tooltip = null;
        new C_ItemTooltip(item);
        return item;
    }

    public M_Item Buy(int index, bool addToStash)
    {

        var item = model.items[index];

        // Returns null and charges nothing if the slot was already bought or gold is short.
        if (item.bought)
        {
            return null;
        }


        if (session.gold < item.cost)
            return null;

        session.Set(M_Session._gold, session.gold - item.cost);

        // The returned item is the one the item service creates from the template; the shop slot
        // stays in place and is only marked bought, so it cannot be bought again.
        var createdItem = Services.Items.AddItem(model.items[index].template, addToStash);
        
        
        item.Set(M_Item._bought, true);
        Services.SoundFX.PlayOneShot("coins");
        return createdItem;
    }


    public async UniTask<M_Unit> BuyHuman(Vector2Int? desiredCell = null)
    {
        // Returns null if gold is short, or if CreateUnit returns no unit. Gold is charged only
        // when a unit is created, so a failed creation costs nothing.
        if (session.gold < model.humanCost)
            return null;

        var unit = await Services.Player.CreateUnit(Class.Novice, null, 1, desiredCell);
        if (unit != null)
        {
            session.Set(M_Session._gold, session.gold - model.humanCost);
            Services.SoundFX.PlayOneShot("coins");
        }
        return unit;
    }



    public override void Upgrade()
    {
        var itemShopData = session.data.itemShopData;
        if (model.level == itemShopData.levelCount) //already max
            return;
        if (session.gold < model.upgradeCost)
            return;
        model.Set(M_ItemShop._level, model.level + 1);
        // Gold is charged after the balance check above.
        session.Set(M_Session._gold, session.gold - model.upgradeCost);
        FillWeightedList();
        // At the top level the upgrade cost becomes 0. Otherwise prices is indexed by the new
        // level, e.g. reaching level 2 reads prices[2], the cost of reaching 3, while roll cost
        // and slot count use index level-1.
        if (model.level == itemShopData.levelCount)
        {
            model.Set(M_ItemShop._upgradeCost, 0f);
        } else model.Set(M_ItemShop._upgradeCost, itemShopData.prices[model.level]);
        model.Set(M_Shop._rollCost, itemShopData.rollCosts[model.level - 1]);
        var count = itemShopData.quantities[model.level - 1];
        // Slots are only ever added, and new ones stay blank M_Item objects until the next roll
        // fills them.
        while (count > model.items.Count)
            model.items.Add(new M_Item());
        model.Set(M_ItemShop._quantity, count);
        Services.SoundFX.PlayOneShot("coins");
    }
}
