using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static TestRun;

// The mouse on the UI, from the host's start: the pointer moved onto a button, slot, item or tooltip
// holder (where the camera shows it), pressed and released over frames, as MouseInput and the event
// system's input module read the mouse.
public class MouseUITests
{
    static M_Session session => Global.Root.session;
    static Camera camera => MainCamera.Instance.camera;

    // Pressed over from, moved to `to` (the same object: a click), released.
    static void Drag(Transform from, Transform to)
    {
        MoveTo(from.position);
        Mouse.current.Press(MouseButton.Left);
        UnityPlayer.Frame();
        MoveTo(Vector3.Lerp(from.position, to.position, 0.5f));
        MoveTo(to.position);
        Mouse.current.Release(MouseButton.Left);
        UnityPlayer.Frame();
    }

    static void Click(Transform target) => Drag(target, target);

    // A new game with that gold, once the camera has come to the start room.
    static void NewGame(float gold = 100f)
    {
        Assert.True(GameHost.StartNewGame(), "no session; ui state " + Global.Root?.uiState);
        session.Set(M_Session._gold, gold);
        CameraSettled();
    }

    static void CameraSettled()
    {
        var at = new Vector3(float.NaN, 0);
        Assert.True(UnityPlayer.RunUntil(() => at == (at = camera.transform.position), 600), "the camera did not settle");
    }

    static Transform Hud(string name) => Services.Navigator.transform.Find(name);

    static Transform Slot(Navigator shop, string name) => shop.transform.Find(name);

    // Into a room of that kind through the portal's path (C_Rooms.TeleportTo), then won as a won fight ends it.
    static M_Room WinRoom(RoomType type)
    {
        var room = session.rooms.rooms.Values.First(r => r.type.Has(type) && !r.type.Has(RoomType.Start));
        session.rooms.controller.TeleportTo(room).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == room && session.stage == SessionStage.Dungeon, 1200), "no teleport");
        room.controller.AfterFight(true);
        return room;
    }

    static M_Unit Novice(int n = 0) => session.team.units.Where(u => u.classValue == Class.Novice).ElementAt(n);

    [Fact]
    public void MenuAndHudButtonsAreClickedAndTheHudKeepsItsClicks()
    {
        StartToMainMenu();
        // Settings opens over the main menu, its Cancel goes back.
        Click(GameObject.Find("Screen mainmenu/Inner/Settings").transform);
        Assert.Equal("Main Menu Settings", Global.Root.uiState);
        Assert.True(UnityPlayer.RunUntil(() => Global.Root.uiScreens["settings"].shown, 60));
        UnityPlayer.Frame();   // the screen's scaler applies its scale in its first Update
        Click(GameObject.Find("Screen settings/Inner/Cancel").transform);
        Assert.Equal("Main Menu", Global.Root.uiState);
        Click(GameObject.Find("Screen mainmenu/Inner/New Game").transform);
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && Global.Root.uiState == "Dialog", 1200), "New Game's click began no Prologue");
        // The Prologue's introduction: its third row, Skip the prologue, starts the Default game.
        var prologue = session;
        UnityPlayer.RunFrames(2);
        Click(GameObject.Find("Screen dialog/Inner/Choices").GetComponentsInChildren<V_DialogChoice>()[2].transform);
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && session != prologue, 1200), "Skip the prologue began no game");
        CameraSettled();

        // A unit clicked is selected; a press on Pause over the room, dragged over the team, selects
        // nobody (no lasso) and pauses nothing (released off the button).
        var warrior = session.team.units.First(u => u.classValue == Class.Warrior);
        Click(warrior.view.tr);
        Assert.Same(warrior, session.player.selected);
        var layout = session.rooms.current.unitLayout.view;
        var corner = new GameObject("Corner").transform;
        corner.position = layout.GetComponent<BoxCollider2D>().bounds.max;
        Drag(Hud("Pause"), corner);
        Assert.Equal(new[] { warrior }, layout.selectedUnits);
        Assert.False(Global.Root.gameTime.paused);

        // Pause's click pauses the game, Resume's (in its place) goes on.
        Click(Hud("Pause"));
        Assert.True(Global.Root.gameTime.paused);
        Assert.Same(warrior, session.player.selected);
        Click(Hud("Resume"));
        Assert.False(Global.Root.gameTime.paused);
    }

    [Fact]
    public void DialogRowIsClicked()
    {
        NewGame();
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");
        Assert.True(Services.Dialogs.StartDialog("Gamble"));
        Assert.True(UnityPlayer.RunUntil(() => Global.Root.uiScreens["dialog"].shown, 300), "no dialog");
        UnityPlayer.RunFrames(2);
        var leave = GameObject.Find("Screen dialog/Inner/Choices").GetComponentsInChildren<V_DialogChoice>().Single(r => r.GetComponent<TMPro.TMP_Text>().text.EndsWith("Leave"));
        Click(leave.transform);
        Assert.True(UnityPlayer.RunUntil(() => session.data.dialogs.current == null && !Global.Root.uiScreens["dialog"].active, 300), "the dialog stayed open");
    }

    [Fact]
    public void ShopSlotsAndStashItemsAreBoughtAndGivenByMouse()
    {
        NewGame();
        var shop = Services.Navigator.itemShopNavigator;
        var items = session.itemShop.items;

        // A slot's click buys its item into the stash.
        var offer = items[0];
        Click(Slot(shop, "Item 0"));
        Assert.True(offer.bought);
        Assert.Equal(100f - offer.cost, session.gold);
        var stashed = Assert.Single(session.items.items);
        Assert.True(UnityPlayer.RunUntil(() => stashed.view != null, 10));

        // A slot dragged onto a novice: bought and given, the novice takes the item's class.
        var novice = Novice();
        var dragged = items[1];
        Drag(Slot(shop, "Item 1"), novice.view.tr);
        Assert.True(dragged.bought);
        Assert.True(UnityPlayer.RunUntil(() => novice.disposed && session.team.units.Any(u => u.item?.name == dragged.name && u.classValue == dragged.classValue), 600), "the dragged item was not given");

        // The stash item dragged onto the other novice: given, the novice takes its class.
        UnityPlayer.RunUntil(() => !C_UnitDungeon.HasChangingUnits(), 600);
        novice = Novice();
        Drag(stashed.view.transform, novice.view.tr);
        Assert.True(UnityPlayer.RunUntil(() => novice.disposed && session.team.units.Any(u => u.item == stashed && u.classValue == stashed.classValue), 600), "the stash item was not given");
        Assert.Empty(session.items.items);
    }

    [Fact]
    public void UpgradeIsDisabledWithoutItsGoldAndItsNewSlotSellsAfterAReroll()
    {
        NewGame();
        var upgrade = Slot(Services.Navigator.itemShopNavigator, "Upgrade");
        session.Set(M_Session._gold, session.itemShop.upgradeCost - 1);
        UnityPlayer.Frame();
        Click(upgrade);
        Assert.Equal((1, session.itemShop.upgradeCost - 1), (session.itemShop.level, session.gold));
        Assert.False(upgrade.GetComponent<CButton>().interactable);
        session.Set(M_Session._gold, session.itemShop.upgradeCost);
        UnityPlayer.Frame();
        Click(upgrade);
        Assert.Equal((2, 0f), (session.itemShop.level, session.gold));

        // The fourth slot, empty until the next roll, takes no click (nor throws); after a Reroll its item is bought by click.
        var fourth = upgrade.parent.Find("Item 3");
        session.Set(M_Session._gold, 100f);
        Assert.Empty(ExceptionsLoggedDuring(() => Click(fourth)));
        Assert.Equal(100f, session.gold);
        Click(upgrade.parent.Find("Reroll"));
        var offer = session.itemShop.items[3];
        Click(fourth);
        Assert.True(offer.bought);
        Assert.Equal(100f - session.itemShop.rollCost - offer.cost, session.gold);
    }

    [Fact]
    public void TooltipsShowOnHover()
    {
        NewGame();
        Click(Slot(Services.Navigator.itemShopNavigator, "Item 0"));
        var item = Assert.Single(session.items.items);
        Assert.True(UnityPlayer.RunUntil(() => item.view != null, 10));
        UnityPlayer.Frame();

        Assert.Same(item.tooltip, Hover(item.view.transform));
        Assert.Same(session.team.controller.classSkills[item.classValue].classModel.tooltip, Hover(item.view.transform.parent.parent.Find("item-class")));
        Assert.Same(session.food.tooltip, Hover(GameObject.Find("UI/HUD/Food").transform));
        Assert.Same(session.food.sacrificeTooltip, Hover(session.rooms.current.unitLayout.view.SacrificialPit.transform));

        // The shrine's mutation, once its room is won.
        var shrineRoom = WinRoom(RoomType.Shrine);
        var shrine = shrineRoom.view.shrine;
        Assert.True(UnityPlayer.RunUntil(() => shrine.CanNavigateTo(), 600), "the shrine did not open");
        // The mutation screen's class group shows its tooltip; closed, nothing of it takes the mouse there, and
        // the shrine's tooltip shows and its click takes the mutation.
        Click(Hud("Mutations"));
        UnityPlayer.Frame();
        var group = Services.Navigator.navDictionary["mutations"].transform.Find("Inner/Groups").GetChild(1).Find("mutation-class");
        var spot = group.position;
        Hover(group);
        Click(Hud("Mutations"));
        MoveTo(spot);
        UnityPlayer.RunFrames(60);
        Assert.False(Global.Root.uiScreens["tooltip"].active);
        Assert.Same(shrineRoom.shrine.mutation.tooltip, Hover(shrine.transform.Find("Tooltip")));
        Click(shrine.transform);
        Assert.True(shrineRoom.shrine.isClicked);
    }

    [Fact]
    public void MutationCellGainsOneLevelAPressAndShowsItsTooltip()
    {
        NewGame();
        var mutations = session.team.mutations;
        var health = mutations.upgradableMutations[0];
        Click(Hud("Mutations"));
        Assert.True(Global.Root.uiScreens["mutations"].active);
        UnityPlayer.Frame();
        var cell = Services.Navigator.navDictionary["mutations"].transform.Find("Inner/Grid").GetComponentsInChildren<V_Mutation>()[0].transform;
        Assert.Same(health.tooltip, Hover(cell));

        Click(cell);
        Assert.Equal((1, 90f), (health.level, session.gold));
        // The keyboard's Enter on the focused cell: one level more.
        Tap(Key.Enter);
        Assert.Equal((2, 70f), (health.level, session.gold));
    }

    [Fact]
    public void MutationIconPlaysNewWhenAMutationIsBoughtAndItsTooltipShows()
    {
        NewGame();
        WinRoom(RoomType.MutationShop);
        UnityPlayer.Frame();
        var icon = Hud("Mutations").GetComponent<Animator>();
        Assert.True(icon.GetCurrentAnimatorStateInfo(0).IsName("idle"));
        Click(Slot(Services.Navigator.mutationShopNavigator, "Mutation 0"));
        Assert.Single(session.team.mutations.simpleMutations);
        Assert.True(UnityPlayer.RunUntil(() => icon.GetCurrentAnimatorStateInfo(0).IsName("new"), 3));

        // On the mutation screen, the bought mutation shows its tooltip on hover.
        Click(Hud("Mutations"));
        UnityPlayer.Frame();
        var mutation = session.team.mutations.simpleMutations[0];
        var view = Services.Navigator.navDictionary["mutations"].transform.Find("Inner/Groups").GetComponentsInChildren<V_Mutation>().Single();
        Assert.Same(mutation.tooltip, Hover(view.transform));
    }
}
