/// <summary>
/// Bomb ability group whose per-level stats come from five parameter lists that Init caches;
/// Activate copies the entries for the current level into the model's mana cost, cooldown, range,
/// damage and radius.
/// </summary>
public class C_BombCSGroup : C_CSGroup<M_BombCSGroup> {

    private CList<float> manaCosts;
    private CList<float> cooldowns;
    private CList<float> ranges;
    private CList<float> damages;
    private CList<float> radiuses;

    public C_BombCSGroup(M_BombCSGroup _model) : base(_model) { }
    public C_BombCSGroup(M_BombCSGroup _model, bool fromSave) : base(_model, fromSave) { }

    protected override void Init() {
        base.Init();

        manaCosts = model.param1;
        cooldowns = model.param2;
        ranges = model.param3;
        damages = model.param4;
        radiuses = model.param5;
    }

    protected override void Deactivate() { }

    protected override void Activate() {
        // model.level indexes every table, so each list needs an entry for each reachable level.
        model.manaCost = manaCosts[model.level];
        model.cooldown = cooldowns[model.level];
        model.range = ranges[model.level];
        model.damage = damages[model.level];
        model.radius = radiuses[model.level];
    }
}
