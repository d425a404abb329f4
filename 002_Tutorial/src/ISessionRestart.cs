/// <summary>
/// Callback that receives the session model when a session restarts.
/// </summary>
public interface ISessionRestart
{
    void OnSessionRestart(M_Session session);
}
