/// <summary>
/// Callback that receives the session model when a session ends.
/// </summary>
public interface ISessionEnd
{
    void OnSessionEnd(M_Session session);
}
