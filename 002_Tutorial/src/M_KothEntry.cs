/*
 * Reactive model for one leaderboard row: a guid and the M_User it belongs to, filled in by
 * C_LeaderBoard.
 */
using Newtonsoft.Json;

public class M_KothEntry : Model
{
    public static ReactiveStringProperty _guid = new ReactiveStringProperty();
    public string guid { get { return _guid.Get( this ); } set { _guid.Set( this, value ); } }

    public static ModelProperty<M_User> _user = new ModelProperty<M_User>() { link = true };
    public M_User user { get { return _user.Get( this ); } set { _user.Set( this, value ); } }
}
