/*
 * Room model holding name, state, type, quest kind and grid position, plus neighboring rooms and
 * doors keyed by direction. It also holds layouts, shrine, shop, gold reward and corpses.
 * Controller, view, instantiated and expectedPower are marked JsonIgnore, so Newtonsoft.Json
 * leaves them out and they hold defaults after loading. The shop setter writes two descriptors and
 * records item shops only in the linked one.
 */
using Dialogs.Events;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class M_Room : Model
{
    [Newtonsoft.Json.JsonIgnore] public C_Room controller;
    [Newtonsoft.Json.JsonIgnore] public V_Room view;
    
    public static ReactiveStringProperty _name = new ReactiveStringProperty();
    public string name
    {
        get => _name.Get(this);
        set => _name.Set(this, value);
    }

    public static ReactiveProperty<bool> _instantiated = new ReactiveProperty<bool>();
    /// <summary>
    /// The attribute sits on the property, so Newtonsoft.Json skips this member when writing or
    /// reading a room.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public bool instantiated
    {
        get => _instantiated.Get(this);
        set => _instantiated.Set(this, value);
    }

    public static ReactiveProperty<RoomState> _state=new ReactiveProperty<RoomState>();
    public RoomState state
    {
        get => _state.Get(this);
        set => _state.Set(this, value);
    }

    public static ReactiveProperty<RoomType> _type=new ReactiveProperty<RoomType>();
    public RoomType type
    {
        get => _type.Get(this);
        set => _type.Set(this, value);
    }

    public static ReactiveProperty<Quest> _questType=new ReactiveProperty<Quest>();
    public Quest questType
    {
        get => _questType.Get(this);
        set => _questType.Set(this, value);
    }

    /// <summary>
    /// A plain float vector kept apart from the integer grid position below. Setting one does not
    /// update the other.
    /// </summary>
    public Vector2 pos;

    public static ReactiveProperty<Vector2Int> _position = new ReactiveProperty<Vector2Int>();
    public Vector2Int position
    {
        get => _position.Get(this);
        set => _position.Set(this, value);
    }

    /// <summary>
    /// Neighbors use link = true while the doors dictionary does not. M_Door refers back to its
    /// room through its own link property.
    /// </summary>
    public static ModelPropertyDictionary<Direction, M_Room> _neighbors = new ModelPropertyDictionary<Direction, M_Room>() { link = true };
    public Dictionary<Direction, M_Room> neighbors
    {
        get => _neighbors.Get(this);
        set => _neighbors.Set(this, value);
    }

    public static ModelPropertyDictionary<Direction, M_Door> _doors = new ModelPropertyDictionary<Direction, M_Door>();
    public Dictionary<Direction, M_Door> doors
    {
        get => _doors.Get(this);
        set => _doors.Set(this, value);
    }

    public M_UnitLayout unitLayout;
    public M_RoomLayout roomLayout;

    /// <summary>
    /// Starts empty rather than null, so a new room can take lookups and inserts before anything is
    /// assigned.
    /// </summary>
    public Dictionary<string, string> randomizedFragments = new Dictionary<string, string>();
    public static ReactiveProperty<int> _fightResult = new ReactiveProperty<int>();
    public int fightResult
    {
        get => _fightResult.Get(this);
        set => _fightResult.Set(this, value);
    }

    /// <summary>
    /// Not serialized, so after loading it is 0 until code sets it again.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public float expectedPower;

    public M_Shrine shrine;

    public static ModelProperty<M_Shop> _shop = new ModelProperty<M_Shop>() { link = true };
    public static ModelProperty<M_Shop> _shopStorage = new ModelProperty<M_Shop>();
    public M_Shop shop
    {
        get => _shop.Get(this);
        // Writes storage first, then the linked descriptor. An M_ItemShop leaves storage null
        // while shop holds it. Any other shop, or null, goes into both. In every case the getter
        // returns the value just set.
        set {
            _shopStorage.Set(this, value is M_ItemShop ? null : value); // don't need to store item shops.
            _shop.Set(this, value);
        }
    }

    public static ReactiveProperty<float> _goldReward = new ReactiveProperty<float>();
    public float goldReward
    {
        get => _goldReward.Get(this);
        set => _goldReward.Set(this, value);
    }
    public static ModelPropertyList<M_Corpse> _corpses = new ModelPropertyList<M_Corpse>();
    public CList<M_Corpse> corpses
    {
        get => _corpses.Get(this);
        set => _corpses.Set(this, value);
    }
}
