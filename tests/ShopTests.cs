using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Cysharp.Threading.Tasks;

public class ShopTests
{
    static ShopTests()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-shop-tests-" + Guid.NewGuid().ToString("N")));
    }

    static M_Session session => Global.Root.session;
    static string Team() => string.Join(", ", session.team.units.Select(u => $"{u.classValue}:{u.name} L{u.level} dmg{u.damage} hp{u.totalMaxHealth} item {u.item?.name}"));

    [Fact]
    public void Explore()
    {
        Assert.True(GameHost.StartNewGame());
        var room = session.rooms.current;
        Debug.Log($"[x] panels item {Services.Navigator.itemShopNavigator.gameObject.activeSelf} food {Services.Navigator.foodShopNavigator.gameObject.activeSelf} mut {Services.Navigator.mutationShopNavigator.gameObject.activeSelf}");
        var shop = session.itemShop;
        var c = (C_ItemShop)shop.controller;
        Debug.Log($"[x] items: {string.Join(", ", shop.items.Select(i => $"{i.name}/{i.classValue}/{i.cost}/{i.bought}"))} lvl {shop.level} roll {shop.rollCost} upg {shop.upgradeCost} human {shop.humanCost}");
        var item = c.Buy(0, true);
        Debug.Log($"[x] bought {item?.name} gold {session.gold} stash {session.items.items.Count}");
        UnityPlayer.RunFrames(2);
        Debug.Log($"[x] item view {item.view != null}");
        c.Roll();
        Debug.Log($"[x] rolled gold {session.gold}: {string.Join(", ", shop.items.Select(i => $"{i.name}/{i.classValue}/{i.cost}/{i.bought}"))}");
        session.gold += 100;
        c.Upgrade();
        Debug.Log($"[x] upgraded gold {session.gold} lvl {shop.level} q {shop.quantity} items {shop.items.Count}");
        var novice = session.team.units.First(u => u.classValue == Class.Novice);
        Debug.Log("[x] team " + Team());
        Debug.Log($"[x] give {Services.Items.GiveItem(item, novice)}");
        var ok = UnityPlayer.RunUntil(() => session.team.units.All(u => u.classValue != Class.Novice || u != novice) && !C_UnitDungeon.HasChangingUnits(), 600);
        Debug.Log($"[x] upgraded {ok} team " + Team());
        M_Unit human = null; bool done = false;
        Cysharp.Threading.Tasks.UniTaskExtensions.Forget(Cysharp.Threading.Tasks.UniTaskExtensions.ContinueWith(c.BuyHuman(), u => { human = u; done = true; }));
        ok = UnityPlayer.RunUntil(() => done, 600);
        Debug.Log($"[x] human {ok} gold {session.gold} team " + Team());
        foreach (var r in session.rooms.rooms.Values)
            Debug.Log($"[x] room {r.position} {r.type} shop {r.shop?.GetType().Name} enemies {r.roomLayout?.enemies.Count} fight {r.fightResult} pit {r.roomLayout?.sacrificialPit}");
        Debug.Log($"[x] food {session.food.amount} moves {session.food.movesLeft}/{session.food.maxMoves} needed {session.food.needed}");
        Debug.Log($"[x] mutations: {string.Join(", ", session.team.mutations.upgradableMutations.Select(m => m == null ? "-" : $"{m.name}/{m.level}/{m.cost}/{m.available}"))}");
        void Go(RoomType type)
        {
            var target = session.rooms.rooms.Values.First(r => r.type.Has(type));
            bool d = false;
            async Cysharp.Threading.Tasks.UniTaskVoid T() { await session.rooms.controller.TeleportTo(target); d = true; }
            T().Forget();
            Debug.Log($"[x] teleport {type} {UnityPlayer.RunUntil(() => d, 1200)} stage {session.stage}");
            target.controller.AfterFight(true);
            UnityPlayer.RunFrames(5);
        }
        Go(RoomType.FoodShop);
        Debug.Log($"[x] panels item {Services.Navigator.itemShopNavigator.gameObject.activeSelf} food {Services.Navigator.foodShopNavigator.gameObject.activeSelf} mut {Services.Navigator.mutationShopNavigator.gameObject.activeSelf}");
        var fs = (M_FoodShop)session.rooms.current.shop;
        Debug.Log($"[x] foodshop open {fs.open} sizes {string.Join(",", fs.sizes)} costs {string.Join(",", fs.costs)} q {string.Join(",", fs.quantities)}");
        Debug.Log($"[x] buy food {((C_FoodShop)fs.controller).Buy(0)} gold {session.gold} food {session.food.amount}");
        for (int i = 0; i < 7; i++) { Services.Food.Move(); Debug.Log($"[x] move: left {session.food.movesLeft} hunger {session.food.hungerLevel} canmove {session.food.canMove} canfeed {session.food.canFeed} team {Team()}"); }
        Services.Food.Feed();
        Debug.Log($"[x] fed: food {session.food.amount} left {session.food.movesLeft} hunger {session.food.hungerLevel} team {Team()}");
        Go(RoomType.MutationShop);
        Debug.Log($"[x] panels item {Services.Navigator.itemShopNavigator.gameObject.activeSelf} food {Services.Navigator.foodShopNavigator.gameObject.activeSelf} mut {Services.Navigator.mutationShopNavigator.gameObject.activeSelf}");
        UIInput.Instance.Mutations(); UnityPlayer.RunFrames(3);
        Debug.Log($"[x] mutation screen {Global.Root.uiScreens["mutations"].active} state {Services.Navigator.currentState} cells {GameObject.FindObjectsOfType<V_Mutation>().Length}");
        var ms = (M_MutationShop)session.rooms.current.shop;
        Debug.Log($"[x] mutshop open {ms.open} {string.Join(", ", ms.items.Select(m => $"{m?.name}/{m?.subType}/{m?.classValue}/{m?.cost}"))} buy {ms.buyCount} roll {ms.rollCount}/{ms.rollCost}");
        Debug.Log($"[x] buy mut {((C_MutationShop)ms.controller).Buy(0)} gold {session.gold} simple {session.team.mutations.simpleMutations.Count} team {Team()}");
        Services.Session.UpgradeMutation(0);
        Debug.Log($"[x] upgraded mut gold {session.gold} {string.Join(", ", session.team.mutations.upgradableMutations.Select(m => m == null ? "-" : $"{m.name}/{m.level}/{m.cost}/{m.available}"))} team {Team()}");
        UnityPlayer.Quit();
    }
}
