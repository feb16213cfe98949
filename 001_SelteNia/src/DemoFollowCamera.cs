/*
 * Adds a follow camera at start and points it at a random car once any cars exist. Holding left
 * Control picks a new car every frame, and holding left Alt toggles the camera type every frame.
 */
using SelteNia;
using UnityEngine;

public class DemoFollowCamera : MonoBehaviour
{
    private CameraFollow cam;

    private void Start()
    {
        cam = gameObject.AddComponent<CameraFollow>();
    }

    void Update()
    {
        if (cam.Target == null && Car.CarsInGame.Count > 0)
        {
            SetRandomCar();
        }

        if (Input.GetKey(KeyCode.LeftControl))
        {
            SetRandomCar();
        }

        if (Input.GetKey(KeyCode.LeftAlt))
        {
            cam.ToggleCameraType();
        }
    }

    private void SetRandomCar()
    {
        cam.SetTarget(Car.CarsInGame[Random.Range(0, Car.CarsInGame.Count)]);
    }
}
