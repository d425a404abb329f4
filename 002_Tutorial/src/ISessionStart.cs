/// <summary>
/// Callback that receives the session model when a session starts.
/// </summary>
public interface ISessionStart
{
    void OnSessionStart(M_Session session);
}
