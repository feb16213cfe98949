using UnityEngine;

/// <summary>
/// The camera that films the menu's background demo race.
/// </summary>
public class MenuDemoCamera : MonoBehaviour
{
    public static MenuDemoCamera Instance;

    public Camera Cam;

    void Awake()
    {
        Instance = this;
        if (Cam == null)
        {
            Cam = GetComponent<Camera>();
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
