using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Dialogs.Events;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static TestRun;

// Dialogs and quests through the host's setup: a level change opens a dialog on the dialog screen,
// its choices are taken with the number keys or a click on their rows; the level's quest runs from
// its room through its extra room back to its reward. Then the rules of the dialog events, their
// checks, and the dialog data (weights, links) that the dialogs rest on.
public class DialogTests
{
    static M_Session session => Global.Root.session;
    static M_Dialogs dialogs => session.data.dialogs;
    static M_DialogScreen screen => (M_DialogScreen)Global.Root.uiScreens["dialog"];

    // The number key of a visible row (1 is the first).
    static void Press(int row) => Tap(Key.Digit1 + row - 1);

    static V_DialogChoice[] RowViews() => GameObject.Find("Screen dialog/Inner/Choices").GetComponentsInChildren<V_DialogChoice>();
    static string[] Rows() => RowViews().Select(r => r.GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();
    static string Text => GameObject.Find("Screen dialog/Inner/Text").GetComponent<TMPro.TextMeshProUGUI>().text;

    static bool Shown(string text) => dialogs.current?.text == text && screen.shown && Global.Root.uiState == RootNavigator.STATES.DIALOG_STATE;
    static bool Closed => dialogs.current == null && !screen.active && Global.Root.uiState == RootNavigator.STATES.DEFAULT_STATE;

    static void WaitShown(string text) => Assert.True(UnityPlayer.RunUntil(() => Shown(text), 600), $"{text} not shown; current {dialogs.current?.text}, queued [{string.Join(", ", dialogs.queue)}], shown {screen.shown}, "
        + $"ui state {Global.Root.uiState}, level {session.levels.currentLevel}, stage {session.stage}");

    // The level is won and the next one loaded as the pipes do it; the level's random dialog is dialog.
    static void ChangeLevelTo(string dialog)
    {
        session.levels.randomDialogs.Remove(dialog);
        session.levels.randomDialogs.Insert(0, dialog);
        session.levels.levelWon = true;
        session.levels.controller.ChangeLevel().Forget();
        WaitShown(dialogs.dialogDictionary[dialog].text);
        Assert.Equal(2, session.levels.currentLevel);
    }

    [Fact]
    public void LevelChangeOpensADialogWhoseChoicesApplyTheirEventsAndLeadOn()
    {
        NewGame();
        float gold = session.gold;
        ChangeLevelTo("Gamble");

        // The entry event defines the pot; the jackpot's check (pot > 100) fails, so its row is hidden.
        Assert.Equal("A gambler shakes his cup. The pot holds 10 gold.", Text);
        Assert.Equal(new[] { "1. Play (5 gold)", "2. Raise the stakes", "3. Leave" }, Rows());

        // Raise: its outcome's events change the pot and its dialog follows; its linked choices borrow a label or keep their own.
        Press(2);
        WaitShown("Dialog.Gamble.Raised");
        Assert.Equal("The pot now holds 30 gold.", Text);
        Assert.Equal(new[] { "1. Play (5 gold)", "2. Back to the table", "3. Leave" }, Rows());

        // A click on Play: one of its two weighted outcomes, with its events.
        RowViews()[0].GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Win") || Shown("Dialog.Gamble.Lose"), 600), "no outcome");
        bool won = dialogs.current.text == "Dialog.Gamble.Win";
        Assert.Equal(gold + (won ? 25 : -5), session.gold);
        Assert.Equal(won ? "You win 30 gold!" : "You lose.", Text);
        Assert.Equal(new[] { "1. Continue" }, Rows());

        // A dialog asked for while one is open waits for it, then follows.
        Assert.True(Services.Dialogs.StartDialog("Travellers"));
        Assert.Equal(won ? "Dialog.Gamble.Win" : "Dialog.Gamble.Lose", dialogs.current.text);
        Press(1);
        WaitShown("Dialog.Travellers.Text");
        float food = session.food.amount;
        gold = session.gold;
        Press(1);
        Assert.True(UnityPlayer.RunUntil(() => Closed, 60), "dialog not closed; ui state " + Global.Root.uiState);
        Assert.Equal(food - 3, session.food.amount);
        Assert.Equal(gold + 12, session.gold);
    }

    [Fact]
    public void ADisabledChoiceIsHiddenAndCannotBeTakenUntilItsCheckPasses()
    {
        NewGame();
        float gold = session.gold;
        ChangeLevelTo("Gamble");
        var jackpot = Array.IndexOf(dialogs.current.choices, "Dialog.Gamble.Jackpot");
        Assert.False(dialogs.current.enableds[jackpot]);
        Assert.True(dialogs.current.hiddens[jackpot]);

        // Its index (what a click on its row would send) is ignored; the third key is the third visible row.
        Services.Dialogs.Choose(jackpot);
        Assert.True(Shown("Dialog.Gamble.Text"));
        Assert.DoesNotContain("3. Claim the jackpot", Rows());

        // Raised three times (10 -> 30 -> 70 -> 150) and back to the table: the check passes now.
        for (int i = 0; i < 3; i++)
        {
            Press(2);
            WaitShown("Dialog.Gamble.Raised");
            Press(2);
            WaitShown("Dialog.Gamble.Text");
        }
        Assert.Equal(150f, (float)dialogs.internalData["pot"]);
        Assert.Equal(new[] { "1. Play (5 gold)", "2. Raise the stakes", "3. Claim the jackpot", "4. Leave" }, Rows());
        Press(3);
        Assert.True(UnityPlayer.RunUntil(() => Closed, 60), "jackpot not taken");
        Assert.Equal(gold, session.gold);
    }

    [Fact]
    public void ADialogOpenWhenTheGameQuitsContinuesAfterTheReload()
    {
        NewGame();
        ChangeLevelTo("Gamble");
        Press(2);
        WaitShown("Dialog.Gamble.Raised");
        // Escape opens the game menu over the dialog: the mouse reaches its buttons, not the rows under them.
        Tap(Key.Escape);
        DungeonTests.Click(GameObject.Find("Screen gamemenu/Inner/Help").transform.position);
        Assert.True(Global.Root.uiScreens["help"].active);

        // Quitting saves the session; the main menu's Continue loads it.
        QuitAndContinue();
        WaitShown("Dialog.Gamble.Raised");
        Assert.Equal(2, session.levels.currentLevel);
        Assert.Equal(new[] { "1. Play (5 gold)", "2. Back to the table", "3. Leave" }, Rows());

        float gold = session.gold;
        Press(1);
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Win") || Shown("Dialog.Gamble.Lose"), 600), "no outcome after the reload");
        Assert.Equal(gold + (dialogs.current.text == "Dialog.Gamble.Win" ? 25 : -5), session.gold);
    }

    static V_Bubble ShownBubble(V_Quest quest) => quest.GetComponentsInChildren<V_Bubble>().FirstOrDefault(b => !(b is V_ChoiceBubble));
    static string BubbleText(V_Bubble bubble) => bubble.GetComponent<TMPro.TextMeshProUGUI>().text;
    internal static void ClickChoice(V_Quest quest, string name) => DungeonTests.Click(quest.transform.Find("Choices/" + name).position);

    static V_Bubble WaitBubble(V_Quest quest, string name)
    {
        Assert.True(UnityPlayer.RunUntil(() => ShownBubble(quest)?.name == name, 600), $"bubble {name} not shown; shown {ShownBubble(quest)?.name}");
        return ShownBubble(quest);
    }

    [Fact]
    public void TheLevelsQuestRunsFromItsRoomThroughItsExtraRoomToItsReward()
    {
        NewGame();
        // The team at level 3, as its fights would raise it: the unit bitten later is above level 2, the
        // last level that the enemy classes' rows (and so the zombie's, once) had.
        foreach (var u in session.team.units)
            for (int i = 0; i < 2; i++)
                CS_Units.LevelUp(u);
        ChangeLevelTo("Gamble");
        Press(3);
        Assert.True(UnityPlayer.RunUntil(() => Closed, 60), "dialog not left");

        // Level 2's row names the quest: its room and its extra room are in the level.
        var quest = session.rooms.quest;
        Assert.NotNull(quest);
        Assert.Equal(Quest.Sci, quest.room.questType);
        Assert.True(quest.room.type.Has(RoomType.Quest) && quest.extraRoom.type.Has(RoomType.QuestExtra));
        Assert.Equal(QuestStatus.Uninitialized, quest.status);

        // The extra room is locked until the quest is accepted (its doors hidden: V_Door). The level's
        // start room leads only into the quest room, so the team meets the quest before it can reach them.
        Assert.Equal(RoomState.Locked, quest.extraRoom.state);
        Assert.Null(DungeonTests.MinimapCell(quest.extraRoom));
        var (side, beside) = quest.extraRoom.neighbors.First(n => !n.Value.type.Has(RoomType.Quest));
        var toExtra = side.Reverse();

        // Walked in through a door, the quest room launches its quest: the scientist asks, the choices follow.
        DungeonTests.WalkTo(quest.room);
        var view = quest.room.view.quest;
        Assert.Equal("Help! My experiment escaped!", BubbleText(WaitBubble(view, "Greeting")));
        Assert.True(view.transform.Find("Choices/Accept").gameObject.activeSelf && view.transform.Find("Choices/Decline").gameObject.activeSelf);
        ClickChoice(view, "Accept");
        Assert.Equal(QuestStatus.Accepted, quest.status);
        Assert.Equal(RoomState.Unexplored, quest.extraRoom.state);
        Assert.NotNull(DungeonTests.MinimapCell(quest.extraRoom));
        Assert.Null(ShownBubble(view));

        // The camera back, the team arranges itself there: a click on a unit, a right click on a free cell.
        Assert.True(UnityPlayer.RunUntil(() => !Global.Root.disableUI, 120), "the quest did not close");
        var unit = session.team.units[0];
        var layout = DungeonTests.layout;
        DungeonTests.Click(layout.CellToWorldCoords(DungeonTests.CellOf(unit)));
        Assert.Same(unit, session.player.selected);
        var free = Enumerable.Range(0, layout.Width * layout.Height).Select(i => new Vector2Int(i % layout.Width, i / layout.Width))
            .First(c => quest.room.unitLayout.controller.IsCellEmpty(c.x, c.y, unit.cellSize));
        DungeonTests.Click(layout.CellToWorldCoords(free), MouseButton.Right);
        Assert.Equal(free, DungeonTests.CellOf(unit));

        // Back beside the extra room, its door shows; through it (its key), the extra room's pack is fought
        // and won, and its quest (the two-units prefab) turns the weakest unit into a zombie.
        DungeonTests.WalkTo(beside);
        Assert.True(beside.doors[toExtra].view.gameObject.activeSelf);
        DungeonTests.Enter(toExtra, byKey: true);
        V_Quest extra = null;
        Assert.True(UnityPlayer.RunUntil(() => (extra = quest.extraRoom.view.GetComponentInChildren<V_Quest>()) != null && ShownBubble(extra) != null, 60 * 30), $"no extra quest; stage {session.stage}");
        Assert.Equal("two-units(Clone)", extra.name);
        var bitten = quest.actors[0];
        Assert.Equal((Class.Novice, 3), (bitten.classValue, bitten.level));
        Assert.Equal("There it is: the experiment!", BubbleText(WaitBubble(extra, "Found")));
        DungeonTests.Click(extra.transform.position);
        WaitBubble(extra, "Bitten");
        var zombie = quest.actors[0];
        Assert.True(bitten.disposed && zombie.classValue == Class.Zombie && zombie.level == 3 && zombie.questUnit && session.team.units.Contains(zombie));
        DungeonTests.Click(extra.transform.position);
        Assert.Equal(QuestStatus.Acquired, quest.status);
        Assert.All(quest.extraRoom.doors.Values, d => Assert.Equal(DoorState.Open, d.state));

        // Back in the quest room with the zombie: giving it back pays the first outcome (25 gold).
        Assert.True(UnityPlayer.RunUntil(() => !Global.Root.disableUI, 120), "the extra quest did not close");
        DungeonTests.WalkTo(quest.room);
        Assert.True(UnityPlayer.RunUntil(() => ShownBubble(view)?.name == "Zombie", 600), "no bubble on return");
        Assert.Equal($"{Services.Language.Get(zombie.name)} does not look well...", BubbleText(ShownBubble(view)));
        float gold = session.gold;
        ClickChoice(view, "GiveZombie");
        WaitBubble(view, "Thanks");
        DungeonTests.Click(view.transform.position);
        Assert.Equal(QuestStatus.Finished, quest.status);
        Assert.Equal(gold + 25, session.gold);
        Assert.True(UnityPlayer.RunUntil(() => !session.team.units.Contains(zombie), 600), "the zombie stayed");
        Assert.Empty(quest.actors);
    }

    // ---- rules ----

    static (C_Event[] events, bool enabled) Prepare(string json)
    {
        var events = JArray.Parse(json.Replace('\'', '"')).Select(e => DataLoaders.Dialogs.CreateEvent((JObject)e)).ToArray();
        var (controllers, enabled, _) = Services.Dialogs.PrepareEvents(events, 0);
        return (controllers, enabled);
    }

    static void Apply(string json)
    {
        var (events, enabled) = Prepare(json);
        Assert.True(enabled, json + " is disabled");
        Services.Dialogs.ApplyEvents(events);
        UnityPlayer.RunFrames(30);
    }

    static bool Enabled(string json) => Prepare(json).enabled;

    [Fact]
    public void EventsChangeTheSessionAsTheySay()
    {
        NewGame();
        var vars = screen.variables;
        float gold = session.gold, food = session.food.amount;

        Apply("[{'className':'PlusGold','parameters':{'amount':10}}, {'className':'MinusGold','parameters':{'amount':4.5}}]");
        Assert.Equal(gold + 5.5f, session.gold);
        Assert.Equal(4f, vars["goldLoss_1"]);   // shown rounded down
        Apply("[{'className':'PlusFood','parameters':{'amount':2.5}}, {'className':'MinusFood','parameters':{'amount':1.5}}]");
        Assert.Equal(food + 1f, session.food.amount);
        Assert.Equal(2.5f, vars["foodGain"]);
        Assert.Equal(1f, vars["foodLoss"]);

        // Items: given to the inventory; taken from it first, else from a unit of the asked class, who becomes a novice.
        Apply("[{'className':'GiveItem','parameters':{'item':'Bombs'}}]");
        Assert.Equal(new[] { "Bombs" }, session.items.items.Select(i => i.name));
        Apply("[{'className':'RemoveItem','parameters':{'prioritizeName':'Bombs'}}]");
        Assert.Empty(session.items.items);
        Assert.Equal("Bombs", vars["itemName"]);
        Apply("[{'className':'RemoveItem','parameters':{'prioritizeClass':'Warrior'}}]");
        Assert.Equal("Sword", vars["itemName"]);
        Assert.DoesNotContain(session.team.units, u => u.classValue == Class.Warrior);
        Assert.Equal(4, session.team.units.Count);

        // Units: a new one with its class, item and name; a picked one killed.
        var team = session.team.units.ToList();
        Apply("[{'className':'GiveUnit','parameters':{'classes':['Novice'],'items':['Sword'],'names':['Name.Male.4']}}]");
        var recruit = session.team.units.Except(team).Single();
        // A novice given a sword is a warrior.
        Assert.Equal((Class.Warrior, "Sword", "Name.Male.4"), (recruit.classValue, recruit.item.name, recruit.name));
        foreach (var unit in team)
            unit.name = "Name.Female.1";
        Apply("[{'className':'GetNames','parameters':{'name':'Name.Male.4'}}, {'className':'RemoveUnit','parameters':{'id':1}}]");
        Assert.Equal("{:loc:Name.Male.4}", vars["name"]);
        Assert.True(recruit.disposed || recruit.dead);

        // Mutations: each gift of the same mutation goes to a class that lacks it.
        Apply("[{'className':'GiveMutation','parameters':{'id':1}}]");
        Apply("[{'className':'GiveMutation','parameters':{'id':1}}]");
        var mutations = session.team.mutations.simpleMutations;
        Assert.Equal(2, mutations.Count);
        Assert.NotEqual(mutations[0].classValue, mutations[1].classValue);

        // Variables: defined once, added to, multiplied, then paid out.
        gold = session.gold;
        Apply("[{'className':'DefineVariables','parameters':{'pot':10}}, {'className':'AddToVariable','parameters':{'name':'pot','value':5}}, "
            + "{'className':'MultiplyVariable','parameters':{'name':'pot','value':2}}, {'className':'DefineVariables','parameters':{'pot':1}}]");
        Assert.Equal(30f, dialogs.internalData["pot"]);
        Apply("[{'className':'PlusGold','parameters':{'fromVariable':'pot'}}]");
        Assert.Equal(gold + 30, session.gold);

        // An ambush: the room's fight is to be fought again.
        Apply("[{'className':'Ambush'}]");
        Assert.Equal(0, session.rooms.current.fightResult);
    }

    [Fact]
    public void ChecksDisableTheirChoice()
    {
        NewGame();
        session.gold = 20;
        session.food.amount = 6;
        Assert.True(Enabled("[{'className':'CheckGold','parameters':{'amount':20}}]"));
        Assert.False(Enabled("[{'className':'CheckGold','parameters':{'amount':21}}]"));
        Assert.False(Enabled("[{'className':'MinusGold','parameters':{'amount':25}}, {'className':'PlusFood','parameters':{'amount':4}}]"));
        Assert.True(Enabled("[{'className':'CheckFood','parameters':{'amount':6}}]"));
        Assert.False(Enabled("[{'className':'MinusFood','parameters':{'amount':6.5}}]"));

        // An item anywhere: in the inventory or on a unit.
        Assert.True(Enabled("[{'className':'CheckItem'}]"));
        foreach (var unit in session.team.units)
            unit.item = null;
        Assert.False(Enabled("[{'className':'CheckItem'}]"));

        // Units: the named ones must be in the team, a number of them no more than it holds.
        var name = session.team.units[0].name;
        Assert.True(Enabled($"[{{'className':'GetNames','parameters':{{'names':['{name}']}}}}]"));
        Assert.False(Enabled($"[{{'className':'GetNames','parameters':{{'names':['{name}','Name.Nobody']}}}}]"));
        Assert.True(Enabled("[{'className':'GetNames','parameters':{'number':4}}]"));
        Assert.False(Enabled("[{'className':'GetNames','parameters':{'number':5}}]"));

        Apply("[{'className':'DefineVariables','parameters':{'pot':10}}]");
        foreach (var (op, value, expected) in new[] { (">", 10, false), (">=", 10, true), ("<", 11, true), ("<=", 9, false), ("==", 10, true), ("!=", 10, false) })
            Assert.Equal(expected, Enabled($"[{{'className':'CompareVariable','parameters':{{'name':'pot','op':'{op}','value':{value}}}}}]"));
    }

    [Fact]
    public void DialogDataWeightsAndLinks()
    {
        NewGame();
        var all = dialogs.dialogDictionary;

        // Outcome weights add up: a roll below 45 of 100 is the first outcome of Play.
        var gamble = all["Gamble"];
        Assert.Equal(100f, gamble.weightSums[0]);
        Assert.Equal(new[] { 45f, 100f }, gamble.cSums[0]);
        // A choice with events only is one outcome of weight 100.
        Assert.Equal(new[] { 100f }, gamble.cSums[3]);

        // Links: "1" leads where the first choice of the root leads, with its label; "#" to the
        // root itself; "3-2" to the second outcome of the third choice only.
        var raised = gamble.outcomes[1][0];
        Assert.Equal("Dialog.Gamble.Play", raised.choices[0]);
        Assert.Same(gamble.outcomes[0], raised.outcomes[0]);
        Assert.Equal("Dialog.Gamble.Back", raised.choices[1]);
        Assert.Same(gamble, raised.outcomes[1].Single());
        var escaped = all["Ambush"].outcomes[2][0];
        Assert.Same(all["Ambush"].outcomes[2][1], escaped.outcomes[1].Single());

        // Choose rolls the weights with the game's random numbers: run away from the ambush (50/50).
        Global.rnd = new RND(7);
        bool escapes = new RND(7).Next(100f) < 50f;
        Assert.True(Services.Dialogs.StartDialog("Ambush"));
        WaitShown("Dialog.Ambush.Text");
        Press(3);
        WaitShown(escapes ? "Dialog.Ambush.Escaped" : "Dialog.Ambush.Caught");
        Assert.Equal(escapes ? 1 : 0, session.rooms.current.fightResult);
    }

    [Fact]
    public void SessionEvents()
    {
        NewGame();
        var first = session;

        // The season has moved on: the navigator shows the King of the Hill screen.
        Apply("[{'className':'KingOfTheHill_OldSeason'}]");
        Assert.Equal("KOTH", Global.Root.uiState);

        // Restart: a new session of the same mode.
        Services.Dialogs.ApplyEvents(Prepare("[{'className':'Restart'}]").events);
        Assert.True(UnityPlayer.RunUntil(() => GameHost.SessionBegan && session != first, 1200), "not restarted");
        Assert.True(first.disposed);
        Assert.Equal(GameMode.Default, session.mode);
        Assert.Equal(4, session.team.units.Count);

        // Quit: the application is asked to quit.
        Services.Dialogs.ApplyEvents(Prepare("[{'className':'Quit'}]").events);
        Assert.True(UnityPlayer.QuitRequested);
    }
}
