/*
 * Root model of a game session. It carries header fields, the shared layouts and a gold modifier,
 * then reactive state such as mode, time, result, stage and gold, and nested models for the team,
 * levels, rooms, fight, items, effects, player, food, item shop and tutorial. Nested models and
 * lists go through ModelProperty descriptors, while scalar values go through ReactiveProperty.
 * Serialization uses Newtonsoft.Json: the controller, began and triggers are left out, and Order
 * attributes put the header fields first. Proxy and grid lookups plus a JSON game log ride along
 * as plain collections.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tutorial;

public class M_Session : Model
{
    [JsonIgnore]
    public C_Session controller;
    /// <summary>
    /// Lower Order values are written earlier, so version, objectID, kothStage and kothGuid lead
    /// the JSON in that order. levels (Order -2) follows them, ahead of members that have no Order.
    /// </summary>
    [JsonProperty(Order = -1000)]
    public Version version;
    [JsonProperty(Order = -999)]
    public int objectID;
    [JsonProperty(Order = -998)]
    public KOTHStage kothStage;
    [JsonProperty(Order = -997)]
    public string kothGuid;
    /// <summary>
    /// restoreCount, the layouts and goldUpdater are plain public fields. They bypass the reactive
    /// descriptors but are still serialized.
    /// </summary>
    public int restoreCount;

    public M_UnitLayout standardUnitLayout;
    public M_RoomLayout standardRoomLayout;
    
    /// <summary>
    /// A modifier typed to this session. Its type argument ties it to a float property on
    /// M_Session, and it is kept alongside gold.
    /// </summary>
    public FloatPropertyModifier<M_Session> goldUpdater;

    // Properties.

    public static ReactiveProperty<GameMode> _mode = new ReactiveProperty<GameMode>();
    public GameMode mode
    {
        get => _mode.Get(this);
        set => _mode.Set(this, value);
    }

    public static ReactiveProperty<bool> _began = new ReactiveProperty<bool>();
    /// <summary>
    /// The attribute sits on the property, so began is never saved and a reloaded session reads
    /// whatever the descriptor yields for an unset value.
    /// </summary>
    [JsonIgnore]
    public bool began
    {
        get => _began.Get(this);
        set => _began.Set(this, value);
    }

    public static ReactiveProperty<float> _time = new ReactiveProperty<float>();
    public float time
    {
        get => _time.Get(this);
        set => _time.Set(this, value);
    }

    public static ReactiveProperty<SessionResult> _result = new ReactiveProperty<SessionResult>();
    public SessionResult result
    {
        get => _result.Get(this);
        set => _result.Set(this, value);
    }

    public static ReactiveProperty<SessionStage> _stage = new ReactiveProperty<SessionStage>();
    public SessionStage stage
    {
        get => _stage.Get(this);
        set => _stage.Set(this, value);
    }

    public static ModelProperty<M_Team> _team = new ModelProperty<M_Team>();
    public M_Team team
    {
        get => _team.Get(this);
        set => _team.Set(this, value);
    }

    public static ModelProperty<M_Levels> _levels = new ModelProperty<M_Levels>();
    [JsonProperty(Order = -2)]
    public M_Levels levels
    {
        get => _levels.Get(this);
        set => _levels.Set(this, value);
    }

    public static ModelProperty<M_Rooms> _rooms = new ModelProperty<M_Rooms>();
    public M_Rooms rooms
    {
        get => _rooms.Get(this);
        set => _rooms.Set(this, value);
    }

    public static ModelProperty<M_Fight> _fight = new ModelProperty<M_Fight>();
    public M_Fight fight
    {
        get => _fight.Get(this);
        set => _fight.Set(this, value);
    }

    public static ModelProperty<M_Items> _items = new ModelProperty<M_Items>();
    public M_Items items
    {
        get => _items.Get(this);
        set => _items.Set(this, value);
    }

    public static ModelPropertyList<M_Effect> _effects = new ModelPropertyList<M_Effect>();
    public CList<M_Effect> effects
    {
        get => _effects.Get(this);
        set => _effects.Set(this, value);
    }

    /// <summary>
    /// The player is owned here as a ModelProperty without the link flag, while the player's own
    /// selected unit is marked link.
    /// </summary>
    public static ModelProperty<M_Player> _player = new ModelProperty<M_Player>();
    public M_Player player
    {
        get => _player.Get(this);
        set => _player.Set(this, value);
    }

    public static ReactiveProperty<float> _gold = new ReactiveProperty<float>();
    public float gold
    {
        get => _gold.Get(this);
        set => _gold.Set(this, value);
    }

    public static ReactiveProperty<float> _rewardMultiplier = new ReactiveProperty<float>();
    public float rewardMultiplier
    {
        get => _rewardMultiplier.Get(this);
        set => _rewardMultiplier.Set(this, value);
    }

    public static ModelProperty<M_Food> _food = new ModelProperty<M_Food>();
    public M_Food food
    {
        get => _food.Get(this);
        set => _food.Set(this, value);
    }

    public static ModelProperty<M_ItemShop> _itemShop = new ModelProperty<M_ItemShop>();
    public M_ItemShop itemShop
    {
        get => _itemShop.Get(this);
        set => _itemShop.Set(this, value);
    }

    public static ModelProperty<M_Tutorial> _tutorial = new ModelProperty<M_Tutorial>();
    public M_Tutorial tutorial
    {
        get => _tutorial.Get(this);
        set => _tutorial.Set(this, value);
    }

    /// <summary>
    /// data is an ordinary auto-property, unlike its neighbours. It does not go through a static
    /// descriptor.
    /// </summary>
    public M_Data data { get; set; }

    public static ModelProperty<M_SessionTriggers> _triggers = new ModelProperty<M_SessionTriggers>();
    /// <summary>
    /// Triggers are excluded from JSON, so after a reload they come back only if some code assigns
    /// them again.
    /// </summary>
    [JsonIgnore]
    public M_SessionTriggers triggers
    {
        get => _triggers.Get(this);
        set => _triggers.Set(this, value);
    }

    /// <summary>
    /// Keys are Model objects rather than strings, so serialization of this map goes through
    /// DictionaryConverter. The map starts as an empty dictionary, never null.
    /// </summary>
    [JsonConverter(typeof(DictionaryConverter<Model, MBProxy>))]
    public Dictionary<Model, MBProxy> proxies { get; set; } = new();
    /// <summary>
    /// Both levels start empty. Inner dictionaries have to be created per location before an ID can
    /// be added.
    /// </summary>
    public Dictionary<string, Dictionary<int, C_Grid>> grids = new(); // Location - Object IDs.
    /// <summary>
    /// Starts as an empty JArray and is serialized with the session.
    /// </summary>
    public JArray gameLog = new JArray();
}
