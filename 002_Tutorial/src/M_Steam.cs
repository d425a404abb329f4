/*
 * Reactive player models. M_User holds a nickname and an avatar sprite. M_SteamUser adds the Steam
 * ID, stored both as a number and as a string.
 */
using Newtonsoft.Json;
using UnityEngine;

public class M_User : Model
{
    public static ReactiveStringProperty _nickname = new ReactiveStringProperty();
    public string nickname { get { return _nickname.Get( this ); } set { _nickname.Set( this, value ); } }

    public static ReactiveRefProperty<Sprite> _avatar = new ReactiveRefProperty<Sprite>();
    /// <summary>
    /// The avatar is a runtime Sprite built by C_SteamUser, so it is left out of JSON.
    /// </summary>
    [JsonIgnore]
    public Sprite avatar { get { return _avatar.Get( this ); } set { _avatar.Set( this, value ); } }
}

public class M_SteamUser : M_User
{
    public static ReactiveProperty<ulong> _steamID = new ReactiveProperty<ulong>();
    public ulong steamID { get { return _steamID.Get( this ); } set { _steamID.Set( this, value ); } }

    public static ReactiveStringProperty _steamIDAsString = new ReactiveStringProperty();
    public string steamIDAsString { get { return _steamIDAsString.Get( this ); } set { _steamIDAsString.Set( this, value ); } }

    [JsonIgnore]
    public C_SteamUser controller;
}
