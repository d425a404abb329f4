/*
 * Quest model with a reactive status, linked main and extra rooms, and linked actor units. Plain
 * fields hold two layout strings, direction priorities, an array of grid positions, a free-form
 * variable bag, an enemy pack, counters and flags, and a jagged array of dialog events. The
 * controller and speedWasIncreased are marked JsonIgnore, so only the other members go through a
 * JSON round trip.
 */
using System.Collections.Generic;
using UnityEngine;

public class M_Quest : Model
{
    [Newtonsoft.Json.JsonIgnore] public C_Quest controller;
    public static ReactiveProperty<QuestStatus> _status = new ReactiveProperty<QuestStatus>();
    public QuestStatus status
    {
        get => _status.Get(this);
        set => _status.Set(this, value);
    }
    public static ModelProperty<M_Room> _room = new ModelProperty<M_Room>() { link = true };
    public M_Room room
    {
        get => _room.Get(this);
        set => _room.Set(this, value);
    }
    public static ModelProperty<M_Room> _extraRoom = new ModelProperty<M_Room>() { link = true };
    public M_Room extraRoom
    {
        get => _extraRoom.Get(this);
        set => _extraRoom.Set(this, value);
    }
    /// <summary>
    /// Actors use link = true, as do both rooms, unlike M_Room's door dictionary.
    /// </summary>
    public static ModelPropertyList<M_Unit> _actors = new ModelPropertyList<M_Unit>() { link=true };
    public CList<M_Unit> actors
    {
        get => _actors.Get(this);
        set => _actors.Set(this, value);
    }
    public string layout;
    public string extraLayout;

    public Direction horizontalPriority;
    public Direction verticalPriority;
    public Vector2Int[] guaranteedPositions;

    /// <summary>
    /// Values are typed object. Under Newtonsoft's default settings, without type names, an int
    /// stored here reads back as a long after a JSON round trip, so readers should convert rather
    /// than cast.
    /// </summary>
    public Dictionary<string, object> variables = new Dictionary<string, object>();

    public M_EnemyPack extraRoomEnemyPack;

    public int animationState;
    public bool hasZombie;
    public bool gaveZombieAway;

    public Dialogs.Events.M_Event[][] events;

    /// <summary>
    /// Not serialized, so after deserialization it is false whatever it held before saving.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public bool speedWasIncreased;
}
