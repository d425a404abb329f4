/// <summary>
/// Holds test switches and registers itself in Services on Awake. Awake also resets four switches
/// to fixed values, which overrides their scene values.
/// </summary>
public class Options : UnityEngine.MonoBehaviour
{
    public bool unrestrictedTeleport;
    public bool delayFight = true;
    public string dialogToTest;
    public bool noFightsAtAll;
    public bool simulateNoConnection;

    public void Awake()
    {
        Services.Options = this;
        unrestrictedTeleport = false;
        delayFight = true;
        noFightsAtAll = false;
        simulateNoConnection = false;
    }
}
