/// <summary>
/// Reactive model holding the list of entries that C_LeaderBoard appends to.
/// </summary>
public class M_Leaderboard : Model
{
    public static ModelPropertyList<M_KothEntry> _entries = new ModelPropertyList<M_KothEntry>();
    public CList<M_KothEntry> entries { get { return _entries.Get( this ); } set { _entries.Set( this, value ); } }
}
