/// <summary>
/// State for the King of the Hill mode: the last mode, loading, first-entry and in-progress flags,
/// server and client season strings, place, guid, the current and previous enemy entries, and a
/// leaderboard. Each value is declared once as a static property descriptor and accessed by passing
/// this to Get and Set. Strings use ReactiveStringProperty and nested models use ModelProperty. The
/// two enemy properties are built with link set to true, while the leaderboard is not. Log.Send
/// reads guid and enemy.guid whenever the session mode is KingOfTheHill.
/// </summary>
public class M_KingOfTheHill : Model {
    public static ReactiveProperty<GameMode> _lastMode = new ReactiveProperty<GameMode>();
    public static ReactiveProperty<bool> _loading = new ReactiveProperty<bool>();
    public static ReactiveProperty<bool> _firstEntry = new ReactiveProperty<bool>();
    public static ReactiveProperty<bool> _inProgress = new ReactiveProperty<bool>();
    public static ReactiveStringProperty _serverSeason = new ReactiveStringProperty();
    public static ReactiveStringProperty _clientSeason = new ReactiveStringProperty();
    public static ReactiveProperty<int> _place = new ReactiveProperty<int>();
    public static ReactiveStringProperty _guid = new ReactiveStringProperty();
    public static ModelProperty<M_KothEntry> _enemy = new ModelProperty<M_KothEntry> { link = true };
    public static ModelProperty<M_KothEntry> _prevEnemy = new ModelProperty<M_KothEntry> { link = true };
    public static ModelProperty<M_Leaderboard> _leaderboard = new ModelProperty<M_Leaderboard> { };

    public GameMode lastMode {
        get => _lastMode.Get(this);
        set => _lastMode.Set(this, value);
    }

    public bool loading {
        get => _loading.Get(this);
        set => _loading.Set(this, value);
    }

    public bool firstEntry {
        get => _firstEntry.Get(this);
        set => _firstEntry.Set(this, value);
    }

    public bool inProgress {
        get => _inProgress.Get(this);
        set => _inProgress.Set(this, value);
    }

    public string serverSeason {
        get => _serverSeason.Get(this);
        set => _serverSeason.Set(this, value);
    }

    public string clientSeason {
        get => _clientSeason.Get(this);
        set => _clientSeason.Set(this, value);
    }

    public int place {
        get => _place.Get(this);
        set => _place.Set(this, value);
    }

    public string guid {
        get => _guid.Get(this);
        set => _guid.Set(this, value);
    }

    public M_KothEntry enemy {
        get => _enemy.Get(this);
        set => _enemy.Set(this, value);
    }

    public M_KothEntry prevEnemy {
        get => _prevEnemy.Get(this);
        set => _prevEnemy.Set(this, value);
    }

    public M_Leaderboard leaderboard {
        get => _leaderboard.Get(this);
        set => _leaderboard.Set(this, value);
    }
}
