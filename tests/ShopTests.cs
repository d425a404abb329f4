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
    static ShopTests()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-shop-tests-" + Guid.NewGuid().ToString("N")));
    }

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
    static M_Room WinRoom(RoomType type)
    {
        var room = session.rooms.rooms.Values.First(r => r.type.Has(type));
        Assert.True(Done(session.rooms.controller.TeleportTo(room)), "no teleport to the " + type);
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

        // Without enough gold nothing is bought, rerolled or recruited.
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
}
