/*
 * Door model holding a state and a room reference. The view field is marked JsonIgnore, so
 * Newtonsoft.Json neither writes nor reads it.
 */
using UnityEngine;

public class M_Door : Model
{
    [Newtonsoft.Json.JsonIgnore] public V_Door view;

    public static ReactiveProperty<DoorState> _state = new ReactiveProperty<DoorState>();
    public DoorState state
    {
        get => _state.Get(this);
        set => _state.Set(this, value);
    }

    /// <summary>
    /// The door reaches its room through a link = true property, while M_Room holds its doors in a
    /// dictionary without that flag.
    /// </summary>
    public static ModelProperty<M_Room> _room = new ModelProperty<M_Room>() { link = true };
    public M_Room room
    {
        get => _room.Get(this);
        set => _room.Set(this, value);
    }

}
