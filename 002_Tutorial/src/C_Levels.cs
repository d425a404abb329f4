/*
 * Sets up the run's sequence of levels and moves the session from one level to the next. A new run
 * shuffles the dialog pool and reads per-level treasure ids. It gives each level a distinct style
 * from its allowed range, retrying until the assignment is complete and differs from those
 * recorded in a static list by earlier instances. LoadLevelRooms advances the level counter and
 * builds fresh rooms. ChangeLevel does that after a won level, carries the layout over, teleports
 * units, starts one dialog and returns to the dungeon stage. Level keys are 1-based, so level n
 * uses index n - 1 in the styles and treasures arrays.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class C_Levels {
    private M_Session session;
    private M_Levels model;
    private Dictionary<int, JToken> levelData;

    public C_Levels(M_Levels _model) {
        session = Global.Root.session;
        model = _model;
        model.controller = this;
        levelData = session.data.levels.templates;
        LoadDialogs();
        LoadTreasureIds();
        var attempts = 0;
        // Incomplete arrays count as used, so this loop also retries assignments that ran out of
        // styles.
        while (StyleWasUsed(model.styles)) {
            DetermineLevelStyles();
            // After 1000 failed tries the recorded history is cleared and styles reset to null, so
            // the loop goes on against an empty history.
            if (++attempts > 1000) {
                attempts = 0;
                usedStyles.Clear();
                model.styles = null;
            }
        }
        // Recorded statically, so later C_Levels instances avoid this exact assignment.
        usedStyles.Add(model.styles);
        LoadLevelRooms();
    }

    /// <summary>
    /// Restored run: keeps the saved styles and level, and only rebuilds the rooms controller from
    /// the saved rooms.
    /// </summary>
    public C_Levels(M_Levels _model, bool fromSave) {
        session = Global.Root.session;
        model = _model;
        model.controller = this;
        levelData = session.data.levels.templates;
        Services.Rooms = new C_Rooms(session.rooms, true);
    }
    
    public void LoadLevelRooms() {
        // currentLevel is incremented first, so a fresh model at 0 loads level 1 with styles[0].
        model.Set(M_Levels._currentLevel, model.currentLevel + 1);
        model.Set(M_Levels._biom, levelData[model.currentLevel].Value<string>("Biom").ToEnum<Biom>());
        session.rooms = new M_Rooms();
        Services.Rooms = new C_Rooms(session.rooms, model.currentLevel, model.styles[model.currentLevel - 1]);
    }

    public void WinLevel() {
        // levelWon is what lets ChangeLevel proceed.
        model.levelWon = true;
        // With no template for the next level this is the last one, so winning it wins the
        // session.
        if (IsLastLevel()) {
            session.Set(M_Session._result, SessionResult.Win);
        }
        // Opens the current room's pipes view when the reference resolves; the open is not
        // awaited.
        MBUtils.Ref<V_Pipes>(session.rooms.current.view.pipes)?.Open().Forget();
    }

    public bool IsLastLevel() {
        return !levelData.ContainsKey(model.currentLevel + 1);
    }

    public async UniTask ChangeLevel() {
        // Without a won level the call does nothing, unless the unrestricted teleport option is
        // on.
        if (model.levelWon || Services.Options.unrestrictedTeleport) {
            model.levelWon = false;
            var prevRoom = session.rooms.current;
            session.rooms.controller.Dispose();
            LoadLevelRooms();
            await session.rooms.controller.Init();
            // The levels model may be disposed during an await; if so, the rest is abandoned.
            if (model.disposed) { return; }
            session.Commit(M_Session._rooms);
            // The new room takes the previous room's layout before units are teleported into it.
            session.rooms.current.controller.CopyLayout(prevRoom);
            await session.rooms.current.unitLayout.controller.TeleportUnitsToLayoutPosition();
            if (model.disposed) { return; }
            // On the first launch, reaching level 2 always shows WheelOfFortune and removes it
            // from the random pool.
            if (model.currentLevel == 2 && Global.Root.settings.firstLaunch) {
                Services.Settings.Set(M_Settings._firstLaunch, false);
                Services.Dialogs.StartDialog("WheelOfFortune");
                model.randomDialogs.Remove("WheelOfFortune");
            }
            else {
                var dialogStarted = false;
                // Takes the first shuffled dialog that actually starts and removes only that one;
                // if none starts, the placeholder is shown.
                for (var i = 0; i < model.randomDialogs.Count; i++) {
                    dialogStarted = Services.Dialogs.StartDialog(model.randomDialogs[i]);
                    if (dialogStarted) {
                        model.randomDialogs.RemoveAt(i);
                        break;
                    }
                }
                if (!dialogStarted) {
                    Services.Dialogs.StartDialog("NoDialogsPlaceholder");
                }
            }
            session.Set(M_Session._stage, SessionStage.Dungeon);
        }
    }
    
    private void DetermineLevelStyles() {
        // Maps each style id, as a string, to the levels whose MinStyleID..MaxStyleID range
        // includes it; level 1 with 1..2 and level 2 with 2..3 give "1":[1], "2":[1,2], "3":[2].
        var styleToLevels = DictionaryPool<string, List<int>>.Claim(levelData.Count);
        foreach (var kvp in levelData) {
            var levelIndex = kvp.Key;
            var min = kvp.Value.Value<int>("MinStyleID");
            var max = kvp.Value.Value<int>("MaxStyleID");
            for (int i = min; i <= max; ++i) {
                styleToLevels.TryGetValue(i.ToString(), out var list);
                if (list == null) {
                    list = ListPool<int>.Claim(8);
                    styleToLevels.Add(i.ToString(), list);
                }
                list.Add(levelIndex);
            }
        }
        model.styles = new string[levelData.Count];
        for (int i = 0; i < levelData.Count;) {
            // If styles run out before every level has one, the array keeps null entries.
            if (styleToLevels.Count == 0) { return; }
            var candidateStyles = ListPool<string>.Claim(styleToLevels.Count);
            int min = int.MaxValue;
            foreach (var kvp in styleToLevels) {
                // Collects each key whose level count is at or below the smallest count seen so
                // far in the scan; one of them is then drawn at random.
                if (kvp.Value.Count <= min) {
                    min = kvp.Value.Count;
                    candidateStyles.Add(kvp.Key);
                }
            }
            var key = Global.rnd.Element(candidateStyles);
            ListPool.Release(candidateStyles);
            var list = styleToLevels[key];
            // A style whose levels are all taken is dropped without assigning anything; otherwise
            // a random level gets it and is struck from every other style's list.
            if (list.Count > 0) {
                var level = Global.rnd.Element(list);
                foreach (var kvp in styleToLevels) {
                    kvp.Value.Remove(level);
                }
                model.styles[level - 1] = key;
                ++i;
            }
            ListPool<int>.Release(list);
            // Each style is removed after one draw, so no two levels share a style.
            styleToLevels.Remove(key);
        }
        DictionaryPool<string, List<int>>.Release(styleToLevels);
    }
    
    static List<string[]> usedStyles = new List<string[]>();
    private bool StyleWasUsed(string[] styles) {
        // A null array or any null entry counts as used.
        if (styles == null) { return true; }
        for (var i = 0; i < styles.Length; i++) {
            if (styles[i] == null) {
                return true;
            }
        }
        var result = false;
        // Otherwise compares element by element with each recorded array of the same length; any
        // exact match counts as used.
        for (var i = 0; i < usedStyles.Count; i++) {
            if (styles.Length == usedStyles[i].Length) {
                var equals = true;
                for (var j = 0; j < styles.Length; j++) {
                    if (styles[j] != usedStyles[i][j]) {
                        equals = false;
                    }
                }
                if (equals) {
                    result = true;
                }
            }
        }
        return result;
    }
    
    private void LoadDialogs() {
        model.randomDialogs = JsonConvert.DeserializeObject<List<string>>(Loader.data["Game"]["Dialogs"].ToString());
        // Shuffled once per new run, which fixes the order in which ChangeLevel tries dialogs.
        Global.rnd.Shuffle(model.randomDialogs);
    }
    
    private void LoadTreasureIds() {
        model.treasures = new int[levelData.Count][];
        foreach (var kvp in levelData) {
            var str = kvp.Value.Value<string>("Treasures");
            // Levels without a Treasures entry keep a null slot; entries are comma-separated
            // integers, and int.Parse throws on any that is not.
            if (str != null) {
                var split = str.Split(',');
                var ints = new int[split.Length];
                for (int i = 0; i < split.Length; i++) {
                    ints[i] = int.Parse(split[i].Trim());
                }
                model.treasures[kvp.Key - 1] = ints;
            }
        }
    }
}
