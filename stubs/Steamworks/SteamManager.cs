// Stand-in for the Steamworks.NET sample script SteamManager (the Steam client is not available here): the first read
// of Initialized creates the kept-on-load object, whose Awake starts the client and whose Update runs the callbacks.
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    bool initialized;

    static SteamManager() { Host.OnReset += () => instance = null; }

    public static bool Initialized
    {
        get
        {
            if (instance == null) new GameObject("SteamManager").AddComponent<SteamManager>();
            return instance.initialized;
        }
    }

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void Update()
    {
        if (initialized) SteamAPI.RunCallbacks();
    }
}
