/*
 * Holds the whole room set: rooms by string key, the current room, a queue of rooms, grid size and
 * the active quest. Controller, view and expectedPower are marked JsonIgnore and are not written
 * to JSON.
 */
using System.Collections.Generic;
using UnityEngine;

public class M_Rooms : Model
{
    [Newtonsoft.Json.JsonIgnore] public C_Rooms controller;
    [Newtonsoft.Json.JsonIgnore] public V_Rooms view;

    /// <summary>
    /// Of the room holders here, only this dictionary lacks link = true, like quest. Current and
    /// queue are separate link properties, and this class does not check that they point at rooms
    /// in the dictionary.
    /// </summary>
    public static ModelPropertyDictionary<string, M_Room> _rooms = new ModelPropertyDictionary<string, M_Room>();
    public Dictionary<string, M_Room> rooms
    {
        get => _rooms.Get(this);
        set => _rooms.Set(this, value);
    }

    public static ModelProperty<M_Room> _current = new ModelProperty<M_Room>() { link = true };
    public M_Room current
    {
        get => _current.Get(this);
        set => _current.Set(this, value);
    }

    public static ModelPropertyList<M_Room> _queue = new ModelPropertyList<M_Room>() { link = true };
    public CList<M_Room> queue
    {
        get => _queue.Get(this);
        set => _queue.Set(this, value);
    }

    public static ReactiveProperty<Vector2Int> _size=new ReactiveProperty<Vector2Int>();
    public Vector2Int size
    {
        get => _size.Get(this);
        set => _size.Set(this, value);
    }

    public static ModelProperty<M_Quest> _quest = new ModelProperty<M_Quest>();
    public M_Quest quest
    {
        get => _quest.Get(this);
        set => _quest.Set(this, value);
    }
    /// <summary>
    /// Not serialized, so it is 0 after loading, the same as the room-level expectedPower.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public float expectedPower;
}
