/*
 * Starts the game, then sets up and tears down play sessions. On Awake it waits for Steam and
 * preloads assets. It then reads metadata.json and the "Common" JSON, CSV and language data, and
 * additively loads every scene the metadata lists before opening the menus. Data is loaded per
 * mode into dataStore and csvDataStore and then copied into the public data and csvData maps, so a
 * mode entry overwrites a common entry with the same key. Replacing a running session goes through
 * StopSession and _Reload, which rebuild the common data and reload only the Fight scene. A
 * SessionLoader is created once Fight is loaded and active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MEC;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour {
    public enum ActionOnLoad {
        MainMenu,
        NewGame,
        LoadGame
    }

    /// <summary>
    /// Filled once by LoadScenes. The Fight entry is replaced by _Load after each reload so it
    /// refers to the newly loaded scene.
    /// </summary>
    public static Dictionary<string, Scene> scenes = new Dictionary<string, Scene>();
    /// <summary>
    /// Merged view of the current data: common entries first, then mode entries overwriting by key.
    /// _Reload clears it.
    /// </summary>
    public static Dictionary<string, JToken> data = new Dictionary<string, JToken>();

    /// <summary>
    /// Mode name to file key to parsed JSON. Inner maps are created on first use by GetStoreForMode
    /// and keep their entries across reloads.
    /// </summary>
    static Dictionary<string, Dictionary<string, JToken>> dataStore = new Dictionary<string, Dictionary<string, JToken>>();
    public static Dictionary<string, string> csvData = new Dictionary<string, string>();
    static Dictionary<string, Dictionary<string, string>> csvDataStore = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// RootLoader.LoadData result per mode name, overwritten by each new game in that mode.
    /// </summary>
    static Dictionary<string, M_Data> processedData = new Dictionary<string, M_Data>();

    /// <summary>
    /// Language key to string table, each table passed through Merge with languageNames.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
    public static Dictionary<string, string> languageNames = new Dictionary<string, string>();
    static List<string> sceneNames;
    public static JToken metadata;

    [SerializeField]
    ActionOnLoad onLoad;

    /// <summary>
    /// Set by LoadGame, LoadGameFromData and Restart so that repeat calls return early. It is
    /// cleared once a SessionLoader is built, or when loading a save fails.
    /// </summary>
    static bool restartInProgress;

    /// <summary>
    /// Services, Global and Steam are created synchronously. The async part is fire-and-forget, so
    /// Awake returns before loading ends.
    /// </summary>
    void Awake() {
        BaseServices.Instance = Services.Instance = new Services();
        Global global = new Global();
        new Steam();
        _Awake(global).Forget();
    }

    /// <summary>
    /// The order matters. Metadata must come first because both store loads read metadata["Modes"],
    /// and LoadCommonData indexes the "Common" stores they fill. Scenes are loaded before Publish
    /// and the navigator commands, and the loading flag is cleared last.
    /// </summary>
    async UniTaskVoid _Awake(Global global) {
        // Polls once per frame until Steam reports it is initialized.
        while(!SteamManager.Initialized) {
            await UniTask.Yield();
        }
        global.Init();
        await Addressables.LoadAssetsAsync<UnityEngine.Object>("Preload", null);

        await _LoadMetadata();
        await _LoadDataIntoStore(dataStore, "Common", "Files", JToken.Parse);
        await _LoadDataIntoStore(csvDataStore, "Common", "CSV", str => str);
        LoadCommonData();
        await _LoadLanguages();
        RootLoader loader = new RootLoader();
        await LoadScenes();

        loader.Publish();
        Services.Navigator.Command("game-menu");
        Services.Navigator.Command("main-menu");
        Global.Root.Set(M_Root._isLoading, false);
        Services.MusicFX.PlayMusic(Savegame.GetSavedLevel(null));
    }

    static async UniTask _LoadMetadata() {
        var asset = await Addressables.LoadAssetAsync<TextAsset>("GameData/" + "metadata.json").Task;
        metadata = JToken.Parse(asset.text);
        sceneNames = SerializationUtils.Get(metadata, "Scenes", default(JToken)).ToObject<List<string>>();
    }

    /// <summary>
    /// Reads _languages.json and skips entries without a "file" field. Every remaining file is
    /// loaded at once. keys and tasks are filled in step, so result[i] belongs to keys[i]. Both
    /// pooled lists are released at the end.
    /// </summary>
    static async UniTask _LoadLanguages() {
        System.Globalization.CultureInfo[] cultureInfos = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
        var tasks = ListPool<UniTask<string>>.Claim(8);
        var keys = ListPool<string>.Claim(8);

        foreach(var kv in JObject.Parse(await FS.LoadAsync(Path.Combine(Application.streamingAssetsPath, "Languages/_languages.json")))) {
            if(((JObject)kv.Value).ContainsKey("file")) {
                var name = kv.Value.Value<string>("name");
                System.Globalization.CultureInfo cultureInfo = null;

                // Takes the first culture whose Name starts with the language key. For example,
                // key "pt" picks whichever culture starting with "pt" comes first in the array.
                for(int i = 0; i < cultureInfos.Length; i++) {
                    if(cultureInfos[i].Name.StartsWith(kv.Key)) {
                        cultureInfo = cultureInfos[i];
                        break;
                    }
                }

                // Upper-cases only the first letter using that culture's rules. For example,
                // "español" becomes "Español".
                name = name.Substring(0, 1).ToUpper(cultureInfo) + name.Substring(1);
                languageNames[kv.Key] = name;
                keys.Add(kv.Key);
                tasks.Add(FS.LoadAsync(Path.Combine(Application.streamingAssetsPath, "Languages/" + kv.Value.Value<string>("file"))));
            }
        }

        var result = await UniTask.WhenAll(tasks);

        for(int i = 0; i < keys.Count; i++) {
            languages[keys[i]] = JToken.Parse(result[i]).ToObject<Dictionary<string, string>>().Merge(languageNames);
        }

        BaseServices.Language.SetLanguage(null);
        ListPool.Release(tasks);
        ListPool.Release(keys);
    }

    /// <summary>
    /// Returns the inner map for mode, creating and storing an empty one the first time a mode is
    /// seen.
    /// </summary>
    static Dictionary<string, T> GetStoreForMode<T>(Dictionary<string, Dictionary<string, T>> store, string mode) {
        Dictionary<string, T> modeStore;

        if(!store.TryGetValue(mode, out modeStore)) {
            modeStore = new Dictionary<string, T>();
            store[mode] = modeStore;
        }

        return modeStore;
    }

    /// <summary>
    /// A null mode falls back to the ModeOnLaunch string in the metadata, converted with ToEnum.
    /// </summary>
    static GameMode GetMode(GameMode? mode) {
        if(!mode.HasValue) {
            mode = metadata.Value<string>("ModeOnLaunch").ToEnum<GameMode>();
        }

        return mode.Value;
    }

    /// <summary>
    /// metadata.Modes[mode][subKey] maps a data key to a file name. For example, {"Units":
    /// "units.json"} loads "GameData/units.json" and stores the parsed text under "Units". All
    /// loads start before any is awaited. Existing keys are overwritten and other keys are kept.
    /// </summary>
    static async UniTask _LoadDataIntoStore<T>(Dictionary<string, Dictionary<string, T>> store, string mode, string subKey, Func<string, T> parser) {
        var dataKeys = ((IDictionary<string, JToken>)metadata["Modes"][mode][subKey]);
        var keys = new string[dataKeys.Count];
        var tasks = new UniTask<TextAsset>[dataKeys.Count];
        int count = 0;

        foreach(var key in dataKeys.Keys) {
            keys[count] = key;
            tasks[count] = Addressables.LoadAssetAsync<TextAsset>("GameData/" + dataKeys[key]).ToUniTask();
            count++;
        }

        var assets = await UniTask.WhenAll(tasks);
        var modeStore = GetStoreForMode(store, mode);

        for(int i = 0; i < count; i++) {
            modeStore[keys[i]] = parser(assets[i].text);
        }
    }

    static void LoadCommonData() {
        foreach(var keyValue in dataStore["Common"]) {
            data[keyValue.Key] = keyValue.Value;
        }

        foreach(var keyValue in csvDataStore["Common"]) {
            csvData[keyValue.Key] = keyValue.Value;
        }
    }

    /// <summary>
    /// Runs after the common data is in place, so if both define "Units" the mode's value wins.
    /// Throws if that mode was never loaded into the stores.
    /// </summary>
    static void LoadModeData(string mode) {
        foreach(var keyValue in dataStore[mode]) {
            data[keyValue.Key] = keyValue.Value;
        }

        foreach(var keyValue in csvDataStore[mode]) {
            csvData[keyValue.Key] = keyValue.Value;
        }
    }

    /// <summary>
    /// Scenes that are already loaded are reused. The others are loaded additively, one at a time,
    /// in metadata order. Dictionary.Add throws on a repeated name, so scene names must be unique
    /// and this runs only from _Awake.
    /// </summary>
    static async UniTask LoadScenes() {
        for(int i = 0; i < sceneNames.Count; i++) {
            var scene = SceneManager.GetSceneByName(sceneNames[i]);
            scenes.Add(sceneNames[i], scene);

            if(!scene.isLoaded) {
                await SceneManager.LoadSceneAsync(sceneNames[i], LoadSceneMode.Additive);
                // The handle is fetched again after loading so it reflects the loaded scene.
                scene = SceneManager.GetSceneByName(sceneNames[i]);
                scenes[sceneNames[i]] = scene;
            }
        }

        // Waits for any scene not yet loaded, then points every Canvas, including inactive ones,
        // at the main camera.
        foreach(var scene in scenes.Values) {
            while(!scene.isLoaded) {
                await UniTask.Yield();
            }

            ApplyToScene<Canvas>(scene, (canvas) => { canvas.worldCamera = MainCamera.Instance.camera; });
        }
    }

    /// <summary>
    /// Hides the main menu if it is showing.
    /// </summary>
    public static void NewGame(GameMode? mode = null, Action afterDataLoad = null) {
        if(Global.Root.uiState == "Main Menu") {
            Services.UIScreens.Disable("mainmenu");
        }

        if(Global.Root.hasActiveSession) {
            // A running session is restarted in the mode that was passed in, or in the mode from
            // ModeOnLaunch if none was.
            Loader.Restart(GetMode(mode), afterDataLoad);
            return;
        }

        _NewGame(GetMode(mode), afterDataLoad).Forget();
    }

    /// <summary>
    /// Waits a frame, then loads the mode data. afterDataLoad runs after that data is merged and
    /// before RootLoader.LoadData reads it. The game waits for Fight and makes it the active scene,
    /// then clears the flag set by Restart.
    /// </summary>
    static async UniTaskVoid _NewGame(GameMode mode, Action afterDataLoad = null) {
        await UniTask.Yield();

        string sMode = EnumUtils.ToString(mode);
        await _LoadDataIntoStore(dataStore, sMode, "Files", JToken.Parse);
        await _LoadDataIntoStore(csvDataStore, sMode, "CSV", str => str);

        LoadModeData(sMode);
        if(afterDataLoad != null) {
            afterDataLoad();
        }
        processedData[sMode] = Services.RootLoader.LoadData();

        while(!scenes["Fight"].isLoaded) {
            await UniTask.Yield();
        }

        SceneManager.SetActiveScene(scenes["Fight"]);
        new SessionLoader(mode);
        restartInProgress = false;
    }

    public static void LoadGame(string name = null) {
        if(restartInProgress) {
            return;
        }

        if(Global.Root.uiState == "Main Menu") {
            Services.UIScreens.Disable("mainmenu");
        }

        // Set before the async work starts, so calls made while it runs are ignored.
        restartInProgress = true;
        _LoadGame(name).Forget();
    }

    public static void LoadGameFromData(string data) {
        if(restartInProgress) {
            return;
        }

        restartInProgress = true;
        _LoadGameFromData(data).Forget();
    }

    static async UniTaskVoid _LoadGame(string name) {
        await UniTask.Yield();
        string data = null;

        // If reading the save fails, the error is logged, the flag cleared and the main menu shown
        // again. The current session is left untouched.
        try {
            data = Savegame.Load(name);
        } catch(Exception e) {
            Debug.LogException(e);
            restartInProgress = false;
            Services.UIScreens.Enable("mainmenu");
            return;
        }

        await _LoadGameFromData(data);
    }

    static async UniTask _LoadGameFromData(string data) {
        // A running session is torn down and Fight reloaded before the save is applied.
        if(Global.Root.hasActiveSession) {
            StopSession();
            await _Reload();
        }

        while(!scenes["Fight"].isLoaded) {
            await UniTask.Yield();
        }

        SceneManager.SetActiveScene(scenes["Fight"]);
        new SessionLoader(data);
        restartInProgress = false;
    }

    /// <summary>
    /// The UI already being on "Main Menu" is treated as a loss. In that case the loading flag is
    /// not raised, and the value goes to UIScreens.Reset. The steps stop coroutines and the
    /// session, reset the UI and static path caches, and finally resume game time.
    /// </summary>
    static void StopSession() {
        bool didWeLose = Global.Root.uiState == "Main Menu";

        if(!didWeLose) {
            Global.Root.Set(M_Root._isLoading, true);
        }

        Services.Navigator.Reset();
        Timing.KillCoroutines();
        Services.Session?.StopSession();
        Global.Root?.session?.Dispose();
        Global.Root.session = null;
        Services.UIScreens.Reset(didWeLose);
        Services.UIScreens.Disable("mainmenu");
        Services.Dialogs.Reset();
        C_UnitDungeon.Reset();
        CS_Paths.Clear();
        CS_Paths.ResetNodeSets();
        Services.GameTime.Resume();
    }

    /// <summary>
    /// Waits until PostLateUpdate so the current frame finishes. Then it returns to the main menu
    /// without starting a new session.
    /// </summary>
    public static async UniTaskVoid FinishGame() {
        await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);

        StopSession();
        Services.UIScreens.Enable("mainmenu");
        await _Reload();
        Services.Options.Awake();
    }

    /// <summary>
    /// Restarts in the current session's mode. Expects Global.Root.session to be set.
    /// </summary>
    public static void Restart() {
        if(restartInProgress) {
            return;
        }

        Restart(Global.Root.session.mode);
    }

    public static void Restart(GameMode mode, Action afterDataLoad = null) {
        if(restartInProgress) {
            return;
        }

        restartInProgress = true;
        _Restart(mode, afterDataLoad).Forget();
    }

    /// <summary>
    /// Tears down and reloads, then calls NewGame. restartInProgress stays set until _NewGame
    /// clears it.
    /// </summary>
    static async UniTaskVoid _Restart(GameMode? mode, Action afterDataLoad = null) {
        await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);

        StopSession();

        await _Reload();
        Services.Options.Awake();
        NewGame(mode, afterDataLoad);
    }

    /// <summary>
    /// Unloads Fight and clears data, then reloads metadata, the common stores and languages. It
    /// copies the common data and loads Fight again. Other scenes stay loaded.
    /// </summary>
    static async UniTask _Reload() {
        await _Unload();
        data.Clear();
        await _LoadMetadata();
        await _LoadDataIntoStore(dataStore, "Common", "Files", JToken.Parse);
        await _LoadDataIntoStore(csvDataStore, "Common", "CSV", str => str);
        await _LoadLanguages();
        LoadCommonData();
        await _Load();
    }

    static async UniTask _Unload() {
        await SceneManager.UnloadSceneAsync("Fight");
    }

    static async UniTask _Load() {
        await SceneManager.LoadSceneAsync("Fight", LoadSceneMode.Additive);
        scenes["Fight"] = SceneManager.GetSceneByName("Fight");
    }

    /// <summary>
    /// Saves unless the session ended in a loss. quitting is set before Root is disposed.
    /// </summary>
    void OnApplicationQuit() {
        if(Global.Root.hasActiveSession && Global.Root.session.result != SessionResult.Loss) {
            Services.SessionLoader.Save(null, false, true);
        }

        Global.quitting = true;
        Global.Root.Dispose();
    }

    /// <summary>
    /// Skips scenes that are not loaded. Walks every root object's children, including inactive
    /// ones.
    /// </summary>
    static void ApplyToScene<T>(Scene scene, Action<T> action) {
        if(!scene.isLoaded) {
            return;
        }

        foreach(var go in scene.GetRootGameObjects()) {
            foreach(var comp in go.GetComponentsInChildren<T>(true)) {
                action(comp);
            }
        }
    }

    public static void ApplyToAll<T>(Action<T> action) {
        foreach(var scene in scenes.Values) {
            ApplyToScene(scene, action);
        }
    }
}
