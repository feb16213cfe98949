/*
 * Keeps the weather effects camera on the player-1 follow camera. On race start it chooses a
 * target, and LateUpdate copies the target's position and rotation each frame with z fixed at -10.
 */
using UnityEngine;
using System.Linq;

public class WeatherFXCamera : MonoBehaviour
{
    public Transform target;
    public WeatherFXRain Rain;
    public WeatherFXSnow Snow;

    void LateUpdate()
    {
        if (target == null)
            return;
        Vector3 pos = target.position;
        pos.z = -10;
        transform.position = pos;
        transform.rotation = target.rotation;
    }

    void OnRaceStart()
    {
        // Deactivating here also runs OnDisable, which unsubscribes from race start.
        if (ConfigurationState.ShowWeatherEffects == 0)
            gameObject.SetActive(false);

        // Prefers the follow camera for player 1, then the main camera, then any camera in the
        // scene.
        CameraFollow cam = Object.FindObjectsOfType<CameraFollow>().FirstOrDefault(c => c.ForPlayer == 1);
        if (cam)
        {
            target = cam.transform;
        }
        else
        {
            Camera c = Camera.main;
            if (c != null)
            {
                target = c.transform;
            }
            else
            {
                target = Object.FindObjectOfType<Camera>().transform;
            }
        }

        if (target == null)
        {
            Debug.LogWarning("Cannot find a camera for weather fx target, disabling weather FX");
            gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_race_start", OnRaceStart);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_start", OnRaceStart);
    }
}
