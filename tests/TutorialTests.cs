using System;
using System.IO;
using System.Linq;
using TMPro;
using Tutorial;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static TestRun;

// The Prologue's tutorial from the host's start: its tips in order on the tutorial screen, closed
// by a click or cancel, moved on by a shop purchase and a fight, their progress kept for the next game.
public class TutorialTests
{
    static M_Tutorial Tutorial => Global.Root.session.tutorial;

    // The key of the tip shown, or None.
    static TutorialKey Shown => Tutorial.tips.FirstOrDefault(t => t.Value == Tutorial.activeTip && t.Value.active).Key;

    static string TipText => GameObject.Find("Screen tutorial").transform.Find("Inner/Text").GetComponent<TMP_Text>().text;

    static void AssertShown(TutorialKey key, string text)
    {
        Assert.Equal(key, Shown);
        Assert.True(Global.Root.uiScreens["tutorial"].active);
        Assert.True(Tutorial.activeTip.view.gameObject.activeSelf);
        Assert.Equal(text, TipText);
    }

    // A click in the middle of the screen, where the tutorial screen takes it.
    static void Click()
    {
        Mouse.current.MoveTo(new Vector2(Screen.width / 2f - 1, Screen.height / 2f));
        UnityPlayer.Frame();
        Mouse.current.MoveTo(new Vector2(Screen.width / 2f, Screen.height / 2f));
        UnityPlayer.Frame();
        Mouse.current.Press(MouseButton.Left);
        UnityPlayer.Frame();
        Mouse.current.Release(MouseButton.Left);
        UnityPlayer.RunFrames(2);
    }

    // The navigation cancel, as the cancel action (Backspace) calls it on the root navigator.
    // (Pressed keys would reach the actions of every earlier start in this process as well.)
    static void Cancel()
    {
        Services.Navigator.Cancel();
        UnityPlayer.RunFrames(2);
    }

    static string Describe(M_Team team) => team == null ? "-" : string.Join(", ", team.units.Select(u => $"{u.classValue} {u.health:0}/{u.totalMaxHealth:0} at {u.view?.tr.position} dead {u.dead} corpse {u.corpse}"));

    [Fact]
    public void PrologueTutorialStepsInOrder()
    {
        // As a new process (GameHost.Start seeds Unity's random numbers with 0); in English and with
        // no tip seen yet (the settings are kept for the whole test run), a new Prologue game.
        var session = NewGame(GameMode.Prologue, () => Services.Settings.Set(M_Settings._tutorialProgress, new System.Collections.Generic.Dictionary<TutorialKey, bool>()));
        var progress = Global.Root.settings.tutorialProgress;
        Assert.Equal(31, Tutorial.tips.Count);
        AssertShown(TutorialKey.Intro1, "This is your team.");
        Assert.True(Tutorial.hideShop && Tutorial.blockFight);

        // Over the prologue's introduction dialog, cancel closes the first tip before the dialog;
        // the second follows, in the language chosen.
        Assert.Equal("Dialog", Global.Root.uiState);
        Cancel();
        Assert.True(Tutorial.tips[TutorialKey.Intro1].finished);
        Assert.Equal("Dialog", Global.Root.uiState);
        AssertShown(TutorialKey.Intro2, "Beat every room to reach the boss.");
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "de");
        UnityPlayer.Frame();   // the text setter writes at the end of the frame
        Assert.Equal("Besiegt jeden Raum bis zum Boss.", TipText);
        Services.Settings.Set(M_Settings._twoLetterISOLanguageName, "en");

        // The dialog answered, a click closes the second tip; the shop opens for the purchase tip.
        Services.Dialogs.Choose(0);
        UnityPlayer.RunFrames(2);
        Click();
        AssertShown(TutorialKey.BuyItemInShop, "Buy an item in the shop.");
        Assert.True(progress[TutorialKey.Intro2]);
        Assert.False(Tutorial.hideShop || Tutorial.blockShop);

        // A purchase (the shop slot's click: the item to the stash) moves it on to giving the item.
        var item = ((C_ItemShop)session.rooms.current.shop.controller).Buy(0, true);
        Assert.NotNull(item);
        UnityPlayer.Frame();
        AssertShown(TutorialKey.ItemDragAndDrop, "Drag the item onto a novice.");
        Assert.True(progress[TutorialKey.BuyItemInShop]);

        // The item dropped on the novice: the novice becomes its class, and the next tip shows.
        Assert.True(Services.Items.GiveItem(item, session.team.units.First(u => u.classValue == Class.Novice)));
        Assert.True(UnityPlayer.RunUntil(() => Shown == TutorialKey.BuyMoreItems, 300), "no BuyMoreItems tip; shown: " + Shown);
        Assert.Equal("Buy more items to grow stronger.", TipText);
        Assert.DoesNotContain(session.team.units, u => u.classValue == Class.Novice);
        Click();
        Assert.Equal(TutorialKey.None, Shown);
        Assert.False(Global.Root.uiScreens["tutorial"].active);
        Assert.True(progress[TutorialKey.Intro1] && progress[TutorialKey.BuyMoreItems]);
        UnityPlayer.Frame();

        // Through a door (its click: the move the tips allow) into a room with enemies: the unit
        // tip; a unit moved on the layout (a drag's drop) moves it on to the Fight button's tip.
        var start = session.rooms.current;
        var dir = start.doors.Keys.First(d => start.controller.GetNeighbor(d).fightResult == 0);
        var room = start.controller.GetNeighbor(dir);
        Assert.True(M_SessionTriggers._allowMove.Confirm(session.triggers));
        Services.Rooms.Move(dir).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == room && session.stage == SessionStage.Dungeon, 1200), "room not entered; stage " + session.stage);
        AssertShown(TutorialKey.MoveUnit, "Drag a unit to move it.");
        var layout = room.unitLayout;
        Assert.True(layout.controller.TryGetCellByUnit(session.team.units[0], out var cell));
        layout.view.SelectUnitAtCell(cell);
        layout.view.MoveUnitsToCell(layout.controller.GetEmptyCell(1).Value, false);
        UnityPlayer.Frame();   // the text setter writes at the end of the frame
        AssertShown(TutorialKey.PressFight, "Press Fight when ready.");
        Assert.False(Tutorial.blockFight);

        // The fight: its start ends the tip, its win shows the next one.
        Services.Navigator.fight.GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), "no fight; stage " + session.stage);
        Assert.True(progress[TutorialKey.PressFight] && progress[TutorialKey.MoveUnit]);
        Assert.Equal(TutorialKey.None, Shown);
        Assert.True(UnityPlayer.RunUntil(() => Shown == TutorialKey.Win, 60 * 120), "no Win tip; stage " + session.stage + ", result " + room.fightResult + "; " + Describe(session.fight?.team1) + " against " + Describe(session.fight?.team2));
        UnityPlayer.Frame();   // the text setter writes at the end of the frame
        Assert.Equal("Victory! Pick a door to go on.", TipText);
        Cancel();
        Assert.Equal(TutorialKey.None, Shown);
        Assert.True(progress[TutorialKey.Win]);
        UnityPlayer.Frame();

        // Progress is kept: the next game, after a restart, shows none of these tips.
        NewGame(GameMode.Prologue);
        Assert.True(Global.Root.settings.tutorialProgress[TutorialKey.Intro1]);
        Assert.Equal(TutorialKey.None, Shown);
        Assert.True(Tutorial.tips[TutorialKey.Intro1].finished);
        Assert.False(Global.Root.uiScreens["tutorial"].active);
        UnityPlayer.Quit();
    }
}
