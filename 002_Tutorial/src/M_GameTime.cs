/// <summary>
/// Game clock state as reactive properties: a time scale plus fast, paused, modal and stopped
/// flags. Each field is a static ReactiveProperty shared by all instances, and each instance
/// property passes this to Get and Set, so values are read and written for that specific model.
/// </summary>
public class M_GameTime : Model {
    public static ReactiveProperty<float> _timeScale = new ReactiveProperty<float>();
    public static ReactiveProperty<bool> _fast = new ReactiveProperty<bool>();
    public static ReactiveProperty<bool> _paused = new ReactiveProperty<bool>();
    public static ReactiveProperty<bool> _modal = new ReactiveProperty<bool>();
    public static ReactiveProperty<bool> _stopped = new ReactiveProperty<bool>();

    public float timeScale {
        get => _timeScale.Get(this);
        set => _timeScale.Set(this, value);
    }

    public bool fast {
        get => _fast.Get(this);
        set => _fast.Set(this, value);
    }

    public bool paused {
        get => _paused.Get(this);
        set => _paused.Set(this, value);
    }

    public bool modal {
        get => _modal.Get(this);
        set => _modal.Set(this, value);
    }

    public bool stopped {
        get => _stopped.Get(this);
        set => _stopped.Set(this, value);
    }
}
