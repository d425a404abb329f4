/*
 * Food and hunger state: amount, move counters, hunger level, lists of moves, ratios and
 * penalties, the current penalties, feed and move flags, and two tooltips. Every value lives in a
 * static reactive descriptor and is read and written through it with this instance, so the class
 * has no backing fields of its own. The controller reference is left out of JSON.
 */
using Newtonsoft.Json;


public class M_Food : Model
{
    // Список состояний
    [JsonIgnore] public            C_Food controller;
    /// <summary>
    /// The property pairs that follow share one shape: a public static descriptor shared by every
    /// M_Food, and an instance property that passes this to the descriptor's Get and Set.
    /// </summary>
    public static ReactiveProperty<float> _amount           = new ReactiveProperty<float>();
    public        float                   amount            { get => _amount.Get(this); set => _amount.Set(this, value); }
    public static ReactiveProperty<int>   _movesLeft        = new ReactiveProperty<int>();
    /// <summary>
    /// Nothing here keeps movesLeft within maxMoves or amount against needed; those ranges are up
    /// to the code that writes them.
    /// </summary>
    public        int                     movesLeft         { get => _movesLeft.Get(this); set => _movesLeft.Set(this, value); }
    public static ReactiveProperty<int>   _maxMoves         = new ReactiveProperty<int>();
    public        int                     maxMoves          { get => _maxMoves.Get(this); set => _maxMoves.Set(this, value); }
    public static ReactiveProperty<int>   _movesPerStage    = new ReactiveProperty<int>();
    public        int                     movesPerStage     { get => _movesPerStage.Get(this); set => _movesPerStage.Set(this, value); }
    public static ReactiveProperty<int>   _hungerLevel      = new ReactiveProperty<int>();
    public        int                     hungerLevel       { get => _hungerLevel.Get(this); set => _hungerLevel.Set(this, value); }
    public static ReactiveProperty<int>   _needed           = new ReactiveProperty<int>();
    public        int                     needed            { get => _needed.Get(this); set => _needed.Set(this, value); }
    
    /// <summary>
    /// List properties hold a CList through a list descriptor, and assigning one replaces the whole
    /// list through Set.
    /// </summary>
    public static ReactivePropertyList<int>   _moves        = new ReactivePropertyList<int>();
    public        CList<int>                  moves         { get => _moves.Get(this); set => _moves.Set(this, value); }
    public static ReactivePropertyList<float> _ratios       = new ReactivePropertyList<float>();
    public        CList<float>                ratios        { get => _ratios.Get(this); set => _ratios.Set(this, value); }
    /// <summary>
    /// The penalty lists and the scalar damagePenalty and armorPenalty below are separate values;
    /// this class does not derive one from the other.
    /// </summary>
    public static ReactivePropertyList<float> _damagePenalties = new ReactivePropertyList<float>();
    public        CList<float>                damagePenalties { get => _damagePenalties.Get(this); set => _damagePenalties.Set(this, value); }
    public static ReactivePropertyList<float> _armorPenalties    = new ReactivePropertyList<float>();
    public        CList<float>                armorPenalties     { get => _armorPenalties.Get(this); set => _armorPenalties.Set(this, value); }
    
    public static ReactiveProperty<float>     _damagePenalty    = new ReactiveProperty<float>();
    public        float                       damagePenalty     { get => _damagePenalty.Get(this); set => _damagePenalty.Set(this, value); }
    public static ReactiveProperty<float>     _armorPenalty     = new ReactiveProperty<float>();
    public        float                       armorPenalty      { get => _armorPenalty.Get(this); set => _armorPenalty.Set(this, value); }
    /// <summary>
    /// canFeed and canMove are stored flags, not computed from the counters.
    /// </summary>
    public static ReactiveProperty<bool>      _canFeed          = new ReactiveProperty<bool>();
    public        bool                        canFeed           { get => _canFeed.Get(this); set => _canFeed.Set(this, value); }
    public static ReactiveProperty<bool>      _canMove          = new ReactiveProperty<bool>();
    public        bool                        canMove           { get => _canMove.Get(this); set => _canMove.Set(this, value); }
    public static ReactiveProperty<float>     _foodPerSacrifice = new ReactiveProperty<float>();
    public        float                       foodPerSacrifice  { get => _foodPerSacrifice.Get(this); set => _foodPerSacrifice.Set(this, value); }

    /// <summary>
    /// Tooltips are models held through ModelProperty rather than value descriptors; the empty
    /// initializer sets nothing.
    /// </summary>
    public static ModelProperty<M_Tooltip> _tooltip = new ModelProperty<M_Tooltip>(){};
    public        M_Tooltip                  tooltip   { get => _tooltip.Get(this); set => _tooltip.Set(this, value); }

    public static ModelProperty<M_Tooltip> _sacrificeTooltip = new ModelProperty<M_Tooltip>(){};
    public        M_Tooltip                  sacrificeTooltip    { get => _sacrificeTooltip.Get(this); set => _sacrificeTooltip.Set(this, value); }
}
