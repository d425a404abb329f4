using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Shops, items, food and mutations through the host's setup: a new game, then the shop panels'
// slots and buttons (Assets/Prefabs/UI) as a click reaches them, the items panel and the unit
// layout for giving, the HUD's Feed and Mutations buttons, the pit for a sacrifice and the
// mutation screen's grid. Then the price, reroll, hunger and item-bonus rules.
public class ShopTests
{
    static M_Session session => Global.Root.session;
    static M_ItemShop itemShop => session.itemShop;
    static M_Food food => session.food;

    static void NewGame(float gold)
    {
        Assert.True(GameHost.StartNewGame(), "no session; ui state " + Global.Root?.uiState);
        session.Set(M_Session._gold, gold);
    }

    static Transform Panel(Navigator navigator) => navigator.transform;

    // A HUD or panel button's click.
    static void Click(Transform button) => button.GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);

    static void Click(Navigator panel, string button) => Click(Panel(panel).Find(button));

    // A shop slot's left click, with Ctrl held when asked: the mouse moves onto the screen and
    // MouseInput reads the keyboard's modifiers on the next frame.
    static void ClickSlot(Navigator panel, string slot, bool ctrl = false)
    {
        if (ctrl)
        {
            Mouse.current.MoveTo(new Vector2(Screen.width / 2 + Time.frameCount % 7, Screen.height / 2));
            Keyboard.current.Press(Key.LeftCtrl);
            UnityPlayer.Frame();
            Assert.True(MouseInput.state.ctrl);
        }
        Panel(panel).Find(slot).GetComponent<V_ShopItem>().OnLeftClick(MouseInput.state);
        if (ctrl)
        {
            Keyboard.current.Release(Key.LeftCtrl);
            UnityPlayer.Frame();
        }
    }

    static bool Done(UniTask task, int maxFrames = 1200)
    {
        bool done = false;
        async UniTaskVoid Wait() { await task; done = true; }
        Wait().Forget();
        return UnityPlayer.RunUntil(() => done, maxFrames);
    }

    // Into a room through the portal's path (C_Rooms.TeleportTo), then the room won as a won fight ends it.
    static M_Room WinRoom(RoomType type) => WinRoom(session.rooms.rooms.Values.First(r => r.type.Has(type) && !r.type.Has(RoomType.Start)));

    static M_Room WinRoom(M_Room room)
    {
        Assert.True(Done(session.rooms.controller.TeleportTo(room)), "no teleport to the " + room.type);
        Assert.Same(room, session.rooms.current);
        room.controller.AfterFight(true);
        UnityPlayer.Frame();
        return room;
    }

    static bool Upgraded(M_Unit novice) => novice.disposed && !C_UnitDungeon.HasChangingUnits();

    static string Offers() => string.Join(", ", itemShop.items.Take(itemShop.quantity).Select(i => $"{i.name}:{i.cost}{(i.bought ? " bought" : "")}"));

    [Fact]
    public void ItemShopBuysRerollsUpgradesGivesAndRecruits()
    {
        NewGame(100f);
        var shop = Services.Navigator.itemShopNavigator;
        Assert.True(shop.gameObject.activeSelf, "the start room's item shop is not shown");
        Assert.Equal(3, itemShop.quantity);
        Debug.Log("[shops] offers " + Offers());

        // A slot's click buys its item into the stash; a bought slot sells nothing more.
        var offer = itemShop.items[0];
        ClickSlot(shop, "Item 0");
        Assert.Equal(100f - offer.cost, session.gold);
        Assert.True(offer.bought);
        var bought = Assert.Single(session.items.items);
        Assert.Equal((offer.name, offer.classValue), (bought.name, bought.classValue));
        ClickSlot(shop, "Item 0");
        Assert.Single(session.items.items);
        Assert.Equal(100f - offer.cost, session.gold);
        UnityPlayer.RunFrames(2);
        Assert.NotNull(bought.view);

        // Reroll: the roll's price, a fresh stock; Upgrade: the next level's price, more slots.
        float gold = session.gold;
        Click(shop, "Reroll");
        Assert.Equal(gold - 2f, session.gold);
        Assert.All(itemShop.items, i => Assert.False(i.bought));
        Click(shop, "Upgrade");
        Assert.Equal(gold - 2f - 15f, session.gold);
        Assert.Equal(2, itemShop.level);
        Assert.Equal(4, itemShop.quantity);
        Assert.Equal(30f, itemShop.upgradeCost);
        UnityPlayer.Frame();
        Assert.True(Panel(shop).Find("Item 3").gameObject.activeSelf, "the fourth slot is not shown at level 2");
        Assert.False(Panel(shop).Find("Item 4").gameObject.activeSelf);
        Debug.Log("[shops] after reroll and upgrade " + Offers());

        // The stash item given from the items panel: Interact picks it and a novice (the give-item
        // command), the layout's Interact gives it; the novice becomes the item's class.
        var novice = session.team.units.First(u => u.classValue == Class.Novice);
        var (name, level, experience) = (novice.name, novice.level, novice.experience);
        ((IInteractor)bought.view).Interact(null);
        Assert.Equal(RootNavigator.STATES.GIVE_ITEM_STATE, Services.Navigator.currentState);
        Assert.Same(novice, session.player.selected);
        var layout = session.rooms.current.unitLayout.view;
        ((IInteractor)Services.ControllerPool.LookForController(typeof(V_UnitLayout))).Interact(layout);
        Assert.Empty(session.items.items);
        Assert.True(UnityPlayer.RunUntil(() => Upgraded(novice), 600), "the novice did not take the item");
        var upgraded = session.team.units.Single(u => u.item == bought);
        Assert.Equal(bought.classValue, upgraded.classValue);
        Assert.Equal((name, level, experience), (upgraded.name, upgraded.level, upgraded.experience));
        Assert.Equal(RootNavigator.STATES.DEFAULT_STATE, Services.Navigator.currentState);

        // Ctrl-click: bought and handed straight to the first novice.
        novice = session.team.units.First(u => u.classValue == Class.Novice);
        name = novice.name;
        offer = itemShop.items[1];
        gold = session.gold;
        ClickSlot(shop, "Item 1", ctrl: true);
        Assert.Equal(gold - offer.cost, session.gold);
        Assert.Empty(session.items.items);
        Assert.True(UnityPlayer.RunUntil(() => Upgraded(novice), 600), "the ctrl-bought item was not given");
        Assert.Contains(session.team.units, u => u.classValue == offer.classValue && u.name == name);
        Assert.DoesNotContain(session.team.units, u => u.classValue == Class.Novice);

        // The recruit slot: a new novice in the layout for the human cost.
        int count = session.team.units.Count;
        gold = session.gold;
        ClickSlot(shop, "Human");
        Assert.True(UnityPlayer.RunUntil(() => session.team.units.Count == count + 1, 600), "no recruit");
        Assert.Equal(gold - itemShop.humanCost, session.gold);
        var recruit = session.team.units.Single(u => u.classValue == Class.Novice);
        Assert.True(session.rooms.current.unitLayout.controller.TryGetCellByUnit(recruit, out _));

        // A slot dragged onto the recruit (its selector takes the drop): bought and given to it.
        offer = itemShop.items[2];
        gold = session.gold;
        name = recruit.name;
        MouseInput.state.captured = Panel(shop).Find("Item 2").GetComponent<V_ShopItem>();
        Assert.True(recruit.view.GetComponentInChildren<V_UnitSelector>().OnLeftDrop(MouseInput.state));
        MouseInput.state.captured = null;
        Assert.Equal(gold - offer.cost, session.gold);
        Assert.True(UnityPlayer.RunUntil(() => Upgraded(recruit), 600), "the dropped item was not given");
        Assert.Contains(session.team.units, u => u.name == name && u.item?.name == offer.name && u.classValue == offer.classValue);
        Assert.Equal(count + 1, session.team.units.Count);

        // Without enough gold nothing is bought, rerolled or recruited.
        Click(shop, "Reroll");
        session.Set(M_Session._gold, 1f);
        var offers = Offers();
        ClickSlot(shop, "Item 2");
        ClickSlot(shop, "Item 2", ctrl: true);
        Click(shop, "Reroll");
        ClickSlot(shop, "Human");
        UnityPlayer.RunFrames(10);
        Assert.Equal(1f, session.gold);
        Assert.Equal(offers, Offers());
        Assert.Empty(session.items.items);
        Assert.Equal(count + 1, session.team.units.Count);
        UnityPlayer.Quit();
    }

    [Fact]
    public void FoodShopHungerFeedingAndSacrifice()
    {
        NewGame(100f);
        var room = WinRoom(RoomType.FoodShop);
        Assert.Equal(100f + room.goldReward, session.gold, 3);   // the won room's reward, through goldUpdater
        float gold = session.gold;
        var shop = Services.Navigator.foodShopNavigator;
        var foodShop = (M_FoodShop)room.shop;
        Assert.True(shop.gameObject.activeSelf, "the food shop is not shown");
        Assert.False(Services.Navigator.itemShopNavigator.gameObject.activeSelf);

        // A pack's click: its price for its food, one pack fewer; a sold-out pack sells nothing.
        float amount = food.amount;
        int stock = foodShop.quantities[0];
        ClickSlot(shop, "Grid/Pack 0");
        Assert.Equal(gold - foodShop.costs[0], session.gold);
        Assert.Equal(amount + foodShop.sizes[0], food.amount);
        Assert.Equal(stock - 1, foodShop.quantities[0]);
        int soldOut = foodShop.quantities.IndexOf(0);
        ClickSlot(shop, $"Grid/Pack {soldOut}");
        Assert.Equal(amount + foodShop.sizes[0], food.amount);
        Assert.Equal(gold - foodShop.costs[0], session.gold);

        // Each move through a door eats one of the moves; hunger comes with its penalties.
        var units = session.team.units.ToList();
        var dir = room.doors.Keys.First();
        Services.Rooms.InstantMove(dir).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current != room && session.stage == SessionStage.Dungeon, 600), "no move");
        Assert.Equal(food.maxMoves - 1, food.movesLeft);
        Assert.Equal(0, food.hungerLevel);
        while (food.hungerLevel == 0)
            Services.Food.Move();
        Assert.Equal(5, food.movesLeft);
        Assert.All(units, u => Assert.Equal((0.85f, 0.85f), (u.damageMult, u.armorMult)));
        Debug.Log($"[shops] hungry after {food.maxMoves - food.movesLeft} moves: food {food.amount}, needed {food.needed}");

        // The HUD's Feed: one food a unit, the moves back, no more penalties.
        amount = food.amount;
        Click(Services.Navigator.transform.Find("Feed"));
        Assert.Equal(amount - units.Count, food.amount);
        Assert.Equal(food.maxMoves, food.movesLeft);
        Assert.Equal(0, food.hungerLevel);
        Assert.All(units, u => Assert.Equal((1f, 1f), (u.damageMult, u.armorMult)));

        // A unit sent to the pit (selected, right click on the pit) is sacrificed for food.
        var victim = units.Last();
        var layout = session.rooms.current.unitLayout.view;
        Services.Player.Select(victim);
        MouseInput.state.point = layout.CellToWorldCoords(layout.SacrificialPit.position);
        ((IRightClickHandler)Services.ControllerPool.LookForController(typeof(V_UnitLayout))).OnRightClick(layout, MouseInput.state);
        Assert.True(victim.toBeSacrificed);
        amount = food.amount;
        Assert.True(UnityPlayer.RunUntil(() => !session.team.units.Contains(victim), 60 * 20), "the unit did not reach the pit");
        Assert.Equal(amount + food.foodPerSacrifice, food.amount);
        Assert.Equal(units.Count - 1, session.team.units.Count);
        Assert.Equal(units.Count - 1, food.needed);
        UnityPlayer.Quit();
    }

    [Fact]
    public void MutationShopAndTheUpgradeGrid()
    {
        NewGame(100f);
        var room = WinRoom(RoomType.MutationShop);
        float gold = session.gold;
        var shop = Services.Navigator.mutationShopNavigator;
        var mutationShop = (M_MutationShop)room.shop;
        var mutations = session.team.mutations;
        Assert.True(shop.gameObject.activeSelf, "the mutation shop is not shown");
        Assert.All(mutationShop.items, m => Assert.True(m.name != null && m.cost > 0));
        Debug.Log("[shops] mutation offers " + string.Join(", ", mutationShop.items.Select(m => $"{m.name} {m.subType} {m.classValue}:{m.cost}")));

        // Reroll: one of the shop's rolls, for its roll cost (none here); then one buy, after which it closes.
        var before = mutationShop.items.ToList();
        Click(shop, "Reroll");
        Assert.Equal(1, mutationShop.rollCount);
        Assert.Equal(gold - mutationShop.rollCost, session.gold);
        Assert.True(mutationShop.items.Any(m => !before.Contains(m)), "no new offers");
        var offer = mutationShop.items[0];
        gold = session.gold;
        ClickSlot(shop, "Mutation 0");
        Assert.Equal(gold - offer.cost, session.gold);
        Assert.Same(offer, Assert.Single(mutations.simpleMutations));
        Assert.True(offer.bought && offer.controller != null);
        Assert.False(mutationShop.open);
        UnityPlayer.Frame();
        Assert.False(shop.gameObject.activeSelf);

        // The HUD's Mutations button opens the screen; a grid cell's button buys its next level:
        // +10% health for every unit, and its right neighbour unlocked.
        Click(Services.Navigator.transform.Find("Mutations"));
        Assert.True(Global.Root.uiScreens["mutations"].active);
        Assert.Equal(RootNavigator.STATES.MUTATIONS_STATE, Services.Navigator.currentState);
        var cells = Services.Navigator.navDictionary["mutations"].transform.Find("Inner/Grid").GetComponentsInChildren<V_Mutation>();
        Assert.Equal(mutations.width * mutations.height, cells.Length);
        var health = mutations.upgradableMutations[0];
        Assert.False(mutations.upgradableMutations[1].available);
        var maxHealth = session.team.units.ToDictionary(u => u, u => u.totalMaxHealth);
        gold = session.gold;
        Click(cells[0].transform.Find("Button"));
        Assert.Equal(1, health.level);
        Assert.Equal(gold - 10f, session.gold);
        Assert.Equal(20f, health.cost);
        Assert.True(mutations.upgradableMutations[1].available);
        Assert.All(session.team.units, u => Assert.Equal(maxHealth[u] * 1.1f, u.totalMaxHealth, 3));

        // Without enough gold the next level is not bought.
        session.Set(M_Session._gold, 5f);
        Click(cells[0].transform.Find("Button"));
        Assert.Equal((1, 5f), (health.level, session.gold));
        Click(Services.Navigator.transform.Find("Mutations"));
        Assert.False(Global.Root.uiScreens["mutations"].active);
        UnityPlayer.Quit();
    }

    // Prices and rolls: offers at their template's cost and class; a won room's roll is free, a
    // paid one costs the shop level's roll cost; each level draws qualities by its probabilities;
    // the grid's cheap reroll, item discount and greed change those prices and the gold earned.
    [Fact]
    public void ItemShopPriceAndRerollRules()
    {
        NewGame(1000f);
        var controller = (C_ItemShop)itemShop.controller;
        var items = session.data.items;
        var meta = Loader.data["Meta"]["Items"];
        int Quality(M_Item item) => items.templates[item.name].Value<int>("Quality");

        foreach (var item in itemShop.items)
        {
            Assert.Equal(items.templates[item.name].Value<float>("Cost"), item.cost);
            Assert.Equal(meta[item.name].Value<string>("UnitClass"), item.classValue.ToString());
        }

        // A won item-shop room rolls the shared shop for free; a paid roll charges the roll cost.
        Assert.NotNull(controller.Buy(0, true));
        float gold = session.gold;
        var room = WinRoom(RoomType.ItemShop);
        Assert.Same(itemShop, room.shop);
        Assert.Equal(gold + room.goldReward, session.gold, 3);
        Assert.All(itemShop.items, i => Assert.False(i.bought));
        gold = session.gold;
        controller.Roll();
        Assert.Equal(gold - 2f, session.gold);

        // Level 1 never draws quality 3; level 3 stocks five and draws it.
        var qualities = new System.Collections.Generic.HashSet<int>();
        for (int i = 0; i < 100; i++)
        {
            controller.Roll(true);
            qualities.UnionWith(itemShop.items.Select(Quality));
        }
        Assert.Equal(new[] { 1, 2 }, qualities.OrderBy(q => q));
        controller.Upgrade();
        controller.Upgrade();
        Assert.Equal((3, 5, 3f, 0f), (itemShop.level, itemShop.quantity, itemShop.rollCost, itemShop.upgradeCost));
        qualities.Clear();
        for (int i = 0; i < 100; i++)
        {
            controller.Roll(true);
            qualities.UnionWith(itemShop.items.Select(Quality));
        }
        Assert.Contains(3, qualities);

        // Cheap reroll (grid [2, 1]) takes its discount off the roll cost.
        var grid = session.team.mutations.upgradableMutations;
        grid[5].controller.Upgrade(true);
        UnityPlayer.Frame();
        Assert.Equal(2f, itemShop.rollCost);
        gold = session.gold;
        controller.Roll();
        Assert.Equal(gold - 2f, session.gold);

        // Item discount (grid [1, 1]): each roll marks one offer down by its percent, at least 1.
        grid[4].controller.Upgrade(true);
        UnityPlayer.RunFrames(6);
        controller.Roll(true);
        var discounted = Assert.Single(itemShop.items, i => i.discount);
        float cost = items.templates[discounted.name].Value<float>("Cost");
        Assert.Equal(Mathf.Round(cost - Mathf.Max(cost * 0.2f, 1f)), discounted.cost);

        // Greed (grid [1, 0]) adds its percent to the gold earned.
        grid[1].controller.Upgrade(true);
        gold = session.gold;
        session.goldUpdater.Update(50f, true);
        Assert.Equal(gold + 55f, session.gold, 3);
        UnityPlayer.Quit();
    }

    // Hunger: the moves run down through the stages of Game.json's "moves", each stage with its
    // damage and armour penalties (also on units joining later); at none left the team cannot
    // move; feeding needs a food per unit.
    [Fact]
    public void HungerRules()
    {
        NewGame(100f);
        var units = session.team.units;
        Assert.Equal((8, 8, 0), (food.maxMoves, food.movesLeft, food.hungerLevel));
        var stages = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 8; i++)
        {
            Services.Food.Move();
            stages.Add(food.hungerLevel);
        }
        Assert.Equal(new[] { 0, 0, 1, 1, 1, 2, 2, 2 }, stages);
        Assert.Equal((30f, 30f), (food.damagePenalty, food.armorPenalty));
        UnityPlayer.Frame();   // tooltips are rebuilt at the end of the frame
        Assert.Equal((2, 30f, 30f), ((int)food.tooltip.parameters["hungerLevel"], (float)food.tooltip.parameters["damagePenalty"], (float)food.tooltip.parameters["armorPenalty"]));
        Assert.Contains("2", food.tooltip.text);
        Assert.Contains("-30%", food.tooltip.text);   // in the settings' language
        Assert.Contains("3", food.sacrificeTooltip.text);
        Assert.All(units, u => Assert.Equal((0.7f, 0.7f), (u.damageMult, u.armorMult)));
        Assert.False(Services.Food.CanMove());

        // No move through an open door without moves left.
        var start = session.rooms.current;
        Services.Rooms.InstantMove(start.doors.Keys.First()).Forget();
        UnityPlayer.RunFrames(30);
        Assert.Same(start, session.rooms.current);
        Assert.Equal(0, food.movesLeft);

        // A recruit joins hungry.
        Assert.True(Done(((C_ItemShop)itemShop.controller).BuyHuman()));
        Assert.Equal(5, units.Count);
        Assert.All(units, u => Assert.Equal(0.7f, u.damageMult, 3));

        // Six food for five units feeds them; then one food is not enough for the next meal.
        Assert.Equal(6f, food.amount);
        Services.Food.Feed();
        Assert.Equal((1f, 8, 0), (food.amount, food.movesLeft, food.hungerLevel));
        Assert.All(units, u => Assert.Equal((1f, 1f), (u.damageMult, u.armorMult)));
        Services.Food.Move();
        Services.Food.Feed();
        Assert.Equal((1f, 7), (food.amount, food.movesLeft));
        UnityPlayer.Quit();
    }

    // An item's bonuses grow by their per-level percent, compounded from level 1: a level-2 novice
    // given a sword gets the novice's level-2 stats plus the sword's damage and health times 1.1.
    [Fact]
    public void ItemBonusRules()
    {
        NewGame(100f);
        var novice = session.team.units.First(u => u.classValue == Class.Novice);
        CS_Units.LevelUp(novice);
        Assert.Equal(2, novice.level);
        var template = session.data.units.templates[Class.Novice][2];
        var sword = session.data.items.templates["Sword"];
        Services.Items.AddItem("Sword");
        UnityPlayer.RunFrames(2);
        Assert.True(Services.Items.GiveItem(session.items.items[0], novice));
        Assert.True(UnityPlayer.RunUntil(() => Upgraded(novice), 600), "no upgrade");
        var warrior = session.team.units.Single(u => u.item?.name == "Sword" && u.level == 2);
        Assert.Equal(Class.Warrior, warrior.classValue);
        Assert.Equal(template.Value<float>("Damage") + sword.Value<float>("Damage") * 1.1f, warrior.damage, 3);
        Assert.Equal(template.Value<float>("Health") + sword.Value<float>("Health") * 1.1f, warrior.totalMaxHealth, 3);
        UnityPlayer.Quit();
    }
}
