// Stand-in for Steamworks.NET's SteamManager: the MonoBehaviour singleton, made on first use, that initializes
// the (always present) Steam client and runs its callbacks each frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager s_instance;

    bool m_bInitialized;

    static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
            return s_instance;
        }
    }

    public static bool Initialized => Instance.m_bInitialized;

    void Awake()
    {
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_bInitialized = SteamAPI.Init();
    }

    void Update()
    {
        SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (s_instance != this)
            return;
        s_instance = null;
        SteamAPI.Shutdown();
    }
}
