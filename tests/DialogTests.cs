using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Cysharp.Threading.Tasks;

// Dialogs and quests through the host's setup.
public class DialogTests
{
    static DialogTests()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-dialog-tests-" + Guid.NewGuid().ToString("N")));
    }

    static M_Session session => Global.Root.session;
    static M_Dialogs dialogs => session.data.dialogs;
    static M_DialogScreen screen => (M_DialogScreen)Global.Root.uiScreens["dialog"];

    static void NewGame() => Assert.True(GameHost.StartNewGame(), "no session; ui state " + Global.Root?.uiState);

    static void Tap(Key key)
    {
        Keyboard.current.Press(key);
        UnityPlayer.Frame();
        Keyboard.current.Release(key);
        UnityPlayer.Frame();
    }

    static string[] Rows() => GameObject.Find("Screen dialog/Inner/Choices").GetComponentsInChildren<V_DialogChoice>()
        .Select(r => r.GetComponent<TMPro.TextMeshProUGUI>().text).ToArray();
    static string Title => GameObject.Find("Screen dialog/Inner/Title").GetComponent<TMPro.TextMeshProUGUI>().text;
    static string Text => GameObject.Find("Screen dialog/Inner/Text").GetComponent<TMPro.TextMeshProUGUI>().text;
    static bool Shown(string title) => dialogs.current?.title == title && screen.shown && Global.Root.uiState == RootNavigator.STATES.DIALOG_STATE;

    [Fact]
    public void Explore()
    {
        NewGame();
        session.levels.randomDialogs.Remove("Gamble");
        session.levels.randomDialogs.Insert(0, "Gamble");
        session.levels.levelWon = true;
        session.levels.controller.ChangeLevel().Forget();
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Title"), 600), $"no dialog; current {dialogs.current?.title} shown {screen.shown} state {Global.Root.uiState}");
        Debug.Log($"[dialog] {Title}: {Text} | {string.Join(" | ", Rows())} gold {session.gold}");
        Tap(Key.Digit2);
        UnityPlayer.RunFrames(5);
        Debug.Log($"[dialog] {dialogs.current?.text} {Title}: {Text} | {string.Join(" | ", Rows())} gold {session.gold} shown {screen.shown} state {Global.Root.uiState}");
        Tap(Key.Digit1);
        UnityPlayer.RunFrames(5);
        Debug.Log($"[dialog] {dialogs.current?.text} {Title}: {Text} | {string.Join(" | ", Rows())} gold {session.gold} shown {screen.shown} state {Global.Root.uiState}");
        Tap(Key.Digit1);
        UnityPlayer.RunFrames(5);
        Debug.Log($"[dialog] {dialogs.current?.text} gold {session.gold} shown {screen.shown} state {Global.Root.uiState}");
    }

    static V_Bubble ShownBubble(V_Quest quest) => quest.GetComponentsInChildren<V_Bubble>().FirstOrDefault(b => !(b is V_ChoiceBubble));
    static string Describe(V_Quest quest) => string.Join(" | ", quest.GetComponentsInChildren<V_Bubble>().Select(b => b.name + ": " + b.GetComponent<TMPro.TextMeshProUGUI>().text));

    [Fact]
    public void ExploreQuest()
    {
        NewGame();
        session.levels.randomDialogs.Remove("Gamble");
        session.levels.randomDialogs.Insert(0, "Gamble");
        session.levels.levelWon = true;
        session.levels.controller.ChangeLevel().Forget();
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Title"), 600));
        Tap(Key.Digit3);
        Assert.True(UnityPlayer.RunUntil(() => dialogs.current == null && Global.Root.uiState == "Default", 60));
        var quest = session.rooms.quest;
        Assert.NotNull(quest);
        Debug.Log($"[quest] room {quest.room.position} {quest.room.type} extra {quest.extraRoom.position} {quest.extraRoom.type} status {quest.status}");
        Services.Rooms.TeleportTo(quest.room).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == quest.room && quest.room.view?.quest != null && ShownBubble(quest.room.view.quest) != null, 600), "no bubble");
        var view = quest.room.view.quest;
        Debug.Log($"[quest] {Describe(view)}");
        view.transform.Find("Choices/Accept").GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        UnityPlayer.RunFrames(120);
        Debug.Log($"[quest] status {quest.status} extra state {quest.extraRoom.state}; {Describe(view)}");
        Services.Rooms.TeleportTo(quest.extraRoom).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == quest.extraRoom && session.stage == SessionStage.Dungeon, 600), "extra room not entered");
        foreach (var unit in session.team.units)
            unit.damage = 500f;
        Debug.Log($"[quest] extra room: fight result {quest.extraRoom.fightResult}, team {session.team.units.Count}");
        Tap(Key.F);
        Assert.True(UnityPlayer.RunUntil(() => session.stage == SessionStage.Fight, 600), $"no fight; stage {session.stage}");
        Debug.Log($"[quest] enemies {string.Join(", ", session.fight.team2.units.Select(u => u.classValue))}");
        Assert.True(UnityPlayer.RunUntil(() => session.stage != SessionStage.Fight, 60 * 60), "fight not over");
        Debug.Log($"[quest] fight over: {session.stage} result {session.rooms.current.fightResult}");
        V_Quest extra = null;
        Assert.True(UnityPlayer.RunUntil(() => (extra = quest.extraRoom.view.GetComponentInChildren<V_Quest>()) != null && ShownBubble(extra) != null, 60 * 30), $"no extra quest; stage {session.stage}");
        Debug.Log($"[quest] extra: {Describe(extra)}; actors {string.Join(", ", quest.actors.Select(u => u.classValue))}");
        extra.OnLeftClick(null);
        Assert.True(UnityPlayer.RunUntil(() => ShownBubble(extra)?.name == "Bitten", 600), "not bitten");
        Debug.Log($"[quest] extra: {Describe(extra)}; actors {string.Join(", ", quest.actors.Select(u => u.classValue + (u.questUnit ? "*" : "")))}; team {string.Join(", ", session.team.units.Select(u => u.classValue))}");
        extra.OnLeftClick(null);
        UnityPlayer.RunFrames(120);
        Debug.Log($"[quest] status {quest.status}; doors {string.Join(", ", quest.extraRoom.doors.Select(d => d.Key + " " + d.Value.state))}");
        Services.Rooms.TeleportTo(quest.room).Forget();
        Assert.True(UnityPlayer.RunUntil(() => session.rooms.current == quest.room && ShownBubble(view) != null, 600), "no bubble on return");
        Debug.Log($"[quest] back: {Describe(view)}; gold {session.gold}");
        view.transform.Find("Choices/GiveZombie").GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        Assert.True(UnityPlayer.RunUntil(() => ShownBubble(view)?.name == "Thanks", 600), "no thanks");
        Debug.Log($"[quest] thanks: {Describe(view)}; gold {session.gold}");
        view.OnLeftClick(null);
        UnityPlayer.RunFrames(120);
        Debug.Log($"[quest] status {quest.status}; gold {session.gold}; team {string.Join(", ", session.team.units.Select(u => u.classValue))}");
    }

    static (Dialogs.Events.C_Event[] events, bool enabled) Prepare(string json)
    {
        var events = Newtonsoft.Json.Linq.JArray.Parse(json).Select(e => DataLoaders.Dialogs.CreateEvent((Newtonsoft.Json.Linq.JObject)e)).ToArray();
        var (controllers, enabled, _) = Services.Dialogs.PrepareEvents(events, 0);
        return (controllers, enabled);
    }

    [Fact]
    public void ExploreEvents()
    {
        NewGame();
        void Try(string json)
        {
            try
            {
                var (c, enabled) = Prepare(json);
                Services.Dialogs.ApplyEvents(c);
                UnityPlayer.RunFrames(30);
                Debug.Log($"[event] {json}: enabled {enabled}; gold {session.gold} food {session.food.amount} items [{string.Join(", ", session.items.items.Select(x => x.name))}] team [{string.Join(", ", session.team.units.Select(u => u.classValue + (u.item != null ? "+" + u.item.name : "") + " " + u.health))}] mutations {session.team.mutations.simpleMutations.Count} vars [{string.Join(", ", screen.variables.Select(kv => kv.Key + "=" + kv.Value))}] internal [{string.Join(", ", dialogs.internalData.Select(kv => kv.Key + "=" + kv.Value))}]");
            }
            catch (Exception e)
            {
                Debug.Log($"[event] {json}: {e}");
            }
        }
        Try("[{\"className\":\"PlusGold\",\"parameters\":{\"amount\":10}}]");
        Try("[{\"className\":\"MinusGold\",\"parameters\":{\"amount\":5}}]");
        Try("[{\"className\":\"CheckGold\",\"parameters\":{\"amount\":500}}]");
        Try("[{\"className\":\"PlusFood\",\"parameters\":{\"amount\":2}}]");
        Try("[{\"className\":\"MinusFood\",\"parameters\":{\"amount\":1.5}}]");
        Try("[{\"className\":\"CheckFood\",\"parameters\":{\"amount\":100}}]");
        Try("[{\"className\":\"CheckItem\"}]");
        Try("[{\"className\":\"GiveItem\",\"parameters\":{\"item\":\"Bombs\"}}]");
        Try("[{\"className\":\"CheckItem\"}]");
        Try("[{\"className\":\"RemoveItem\",\"parameters\":{\"prioritizeName\":\"Bombs\"}}]");
        Try("[{\"className\":\"RemoveItem\",\"parameters\":{\"prioritizeClass\":\"Warrior\"}}]");
        Try("[{\"className\":\"GiveUnit\",\"parameters\":{\"classes\":[\"Novice\"],\"items\":[\"Sword\"],\"names\":[\"Name.Male.4\"],\"genders\":[true]}}]");
        Try("[{\"className\":\"GetNames\",\"parameters\":{\"number\":2}},{\"className\":\"RemoveUnit\",\"parameters\":{\"id\":2}}]");
        Try("[{\"className\":\"GiveMutation\",\"parameters\":{\"id\":1}}]");
        Try("[{\"className\":\"GiveMutation\",\"parameters\":{\"id\":2}}]");
        Try("[{\"className\":\"DefineVariables\",\"parameters\":{\"pot\":10}},{\"className\":\"AddToVariable\",\"parameters\":{\"name\":\"pot\",\"value\":5}},{\"className\":\"MultiplyVariable\",\"parameters\":{\"name\":\"pot\",\"value\":2}},{\"className\":\"CompareVariable\",\"parameters\":{\"name\":\"pot\",\"op\":\">\",\"value\":20}}]");
        Try("[{\"className\":\"PlusGold\",\"parameters\":{\"fromVariable\":\"pot\"}}]");
        Try("[{\"className\":\"Ambush\"}]");
        Debug.Log($"[event] room fight {session.rooms.current.fightResult}");
        Try("[{\"className\":\"KingOfTheHill_End\"}]");
        Try("[{\"className\":\"KingOfTheHill_OldSeason\"}]");
        Debug.Log($"[event] ui {Global.Root.uiState}");
        Try("[{\"className\":\"DejaVu\"}]");
        var s0 = session;
        Try("[{\"className\":\"Restart\"}]");
        UnityPlayer.RunUntil(() => GameHost.SessionBegan && session != s0, 1200);
        Debug.Log($"[event] restarted {session != s0} {session.mode}");
        Try("[{\"className\":\"Quit\"}]");
        Debug.Log($"[event] quit {UnityPlayer.QuitRequested}");
    }

    [Fact]
    public void ExploreRestart()
    {
        foreach (var json in new[] {
            "[{\"className\":\"GiveItem\",\"parameters\":{\"item\":\"Bombs\"}}]",
            "[{\"className\":\"RemoveItem\",\"parameters\":{\"prioritizeClass\":\"Warrior\"}}]",
            "[{\"className\":\"GiveUnit\",\"parameters\":{\"classes\":[\"Novice\"],\"items\":[\"Sword\"],\"names\":[\"Name.Male.4\"],\"genders\":[true]}}]",
            "[{\"className\":\"GetNames\",\"parameters\":{\"number\":2}},{\"className\":\"RemoveUnit\",\"parameters\":{\"id\":2}}]",
            "[{\"className\":\"Ambush\"}]",
            "[{\"className\":\"KingOfTheHill_OldSeason\"}]",
        })
        {
            NewGame();
            var s0 = session;
            var (g, _) = Prepare(json);
            Services.Dialogs.ApplyEvents(g);
            UnityPlayer.RunFrames(30);
            var (c, _) = Prepare("[{\"className\":\"Restart\"}]");
            Services.Dialogs.ApplyEvents(c);
            UnityPlayer.RunUntil(() => GameHost.SessionBegan && session != s0, 1200);
            Debug.Log($"[event] {json} restarted {session != s0} {session.mode} team {session.team.units.Count}");
        }
    }

    [Fact]
    public void ExploreReload()
    {
        NewGame();
        session.levels.randomDialogs.Remove("Gamble");
        session.levels.randomDialogs.Insert(0, "Gamble");
        session.levels.levelWon = true;
        session.levels.controller.ChangeLevel().Forget();
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Title"), 600));
        Tap(Key.Digit2);
        Assert.True(UnityPlayer.RunUntil(() => Shown("Dialog.Gamble.Title") && dialogs.current.text == "Dialog.Gamble.Raised", 60));
        UnityPlayer.Quit();
        GameHost.Start();
        Assert.True(UnityPlayer.RunUntil(() => GameHost.InMainMenu, 1200));
        GameObject.Find("Screen mainmenu/Inner/Continue").GetComponent<CButton>().OnPointerClick(CButton.dummyEvent);
        var ok = UnityPlayer.RunUntil(() => GameHost.SessionBegan, 1200);
        Debug.Log($"[reload] began {ok} current {dialogs?.current?.text} shown {screen.shown} state {Global.Root.uiState} level {session?.levels.currentLevel}");
        UnityPlayer.RunFrames(10);
        Debug.Log($"[reload] current {dialogs?.current?.text} shown {screen.shown} state {Global.Root.uiState} {Title}: {Text} | {string.Join(" | ", Rows())}");
        foreach (var o in dialogs.current.outcomes[0])
            Debug.Log($"[reload] outcome {o.text} w {o.weight} choices {o.choices?.Length} outcomes {o.outcomes?.Length} sums {string.Join(",", dialogs.current.cSums[0])}");
        float gold = session.gold;
        Tap(Key.Digit1);
        UnityPlayer.RunFrames(10);
        Debug.Log($"[reload] current {dialogs?.current?.text} gold {gold} -> {session.gold} shown {screen.shown} state {Global.Root.uiState}");
    }
}
