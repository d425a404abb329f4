/*
 * Starts a game session, either new for a given mode or imported from a save string, and registers
 * itself in Services. Both paths create the M_Session and C_Session with commits disabled.
 * AfterLoad then notifies subscribers, re-enables commits, marks the root as having an active
 * session, begins the session and watches its began and result values. Loading a save pauses game
 * time while restoring, then resumes any King of the Hill stage reached after a win.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;

public class SessionLoader {
    private M_Session session;

    public SessionLoader(GameMode? mode) {
        Services.SessionLoader = this;

        // mode must hold a value; Nullable.Value throws otherwise.
        LoadNewGame(mode.Value);
        AfterLoad(false);
    }

    public SessionLoader(string save) {
        Services.SessionLoader = this;

        // The load continues asynchronously after the constructor returns.
        LoadSavedGame(save).Forget();
    }

    private void AfterLoad(bool fromSave) {
        // ISessionRestart subscribers are notified only for new games; start subscribers are
        // notified in both cases.
        if (!fromSave) Loader.ApplyToAll<ISessionRestart>(sub => sub.OnSessionRestart(session));

        for (var i = 0; i < Services.RootLoader.sessionSubs.Count; i++)
            Services.RootLoader.sessionSubs[i].OnSessionStart(session);

        Loader.ApplyToAll<ISessionStart>(sub => sub.OnSessionStart(session));

        // Commits were disabled during loading and are re-enabled before the session is committed.
        Model.allowCommit = true;
        Global.Root.session.Commit();

        Global.Root.Set(M_Root._hasActiveSession, true);

        // A new game outside King of the Hill deletes the existing save.
        if (session.mode != GameMode.KingOfTheHill && session.kothStage == KOTHStage.None && !fromSave)
            Savegame.Delete();

        Global.Root.Set(M_Root._savegameIsAvailable, false);

        HideMainMenu();

        if (!fromSave)
            session.controller.Begin().Forget();
        else
            session.controller.Begin(true).Forget();

        session.Get(M_Session._began).Subscribe(OnSessionBegan);
        session.Get(M_Session._result).Subscribe(OnSessionResult);

        Services.Navigator.Command("force-default");

        // King of the Hill starts its fight immediately.
        if (session.mode == GameMode.KingOfTheHill) session.controller.StartFight().Forget();
    }

    private void LoadNewGame(GameMode mode) {
        Global.Root.session = session = new M_Session { mode = mode, version = Global.Root.version };
        Global.Root.Commit();
        session.data = Global.Root.data;
        Model.allowCommit = false;
        Services.Session = new C_Session(session);
    }

    private async UniTaskVoid LoadSavedGame(string save) {
        Services.GameTime.Pause();

        session = Global.Root.session = Model.Import<M_Session>(save);
        // Counts how many times this save has been restored.
        session.restoreCount++;
        Global.Root.Commit();

        Model.allowCommit = false;
        Services.Session = new C_Session(session, true);

        await Services.Session.Restore();

        AfterLoad(true);

        Services.GameTime.Resume();

        // Only a won session resumes its King of the Hill stage.
        if (session.result == SessionResult.Win)
            switch (session.kothStage) {
                case KOTHStage.Starting:
                    Services.Dialogs.StartDialog("KingOfTheHill_Start");
                    break;
                case KOTHStage.PlacedUnits:
                    Services.KingOfTheHill.InitFromSave();
                    Services.KingOfTheHill.FirstFight().Forget();
                    break;
                case KOTHStage.GotGuid:
                    Services.KingOfTheHill.InitFromSave();
                    Services.KingOfTheHill.Resume().Forget();
                    break;
            }
    }

    /// <summary>
    /// King of the Hill mode never saves; after a King of the Hill stage starts in another mode,
    /// only forced saves go through.
    /// </summary>
    public void Save(string name = null, bool force = false, bool instant = false) {
        if (session.mode == GameMode.KingOfTheHill) return;

        if (session.kothStage != KOTHStage.None && !force) return;

        Savegame.Save(session, name, instant);
    }

    private void OnSessionBegan(bool value) {
        if (!value) return;

        if (session.mode == GameMode.Prologue) Services.Dialogs.StartDialog("Introduction");

        Global.isFirstLaunch = false;
    }

    private void OnSessionResult(SessionResult result) {
        var mode = session.mode;

        if (mode == GameMode.KingOfTheHill) {
            Services.KingOfTheHill.NextFight().Forget();
            return;
        }

        switch (result) {
            case SessionResult.Win:
                // The save is forced because a stage other than None would otherwise block Save.
                session.kothStage = KOTHStage.Starting;
                Save(force: true);
                Services.Dialogs.StartDialog("KingOfTheHill_Start");
                break;
            case SessionResult.Loss:
                Services.Dialogs.StartDialog(session.data.game.lossDialog);
                break;
        }
    }

    private void HideMainMenu() {
        // Marks the root as loading and navigates back from the main menu.
        Global.Root.Set(M_Root._isLoading, true);
        Services.Navigator.Command("back", "Main Menu");
    }
}
