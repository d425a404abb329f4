/// <summary>
/// Callback that receives the root model on root load.
/// </summary>
public interface IRootLoaded
{
    void OnRootLoaded(M_Root root);
}
