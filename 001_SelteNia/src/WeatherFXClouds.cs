/*
 * Spawns and places the cloud layer for a race. On race start, when clouds are enabled, it builds
 * padded bounds around the road. It then creates a number of clouds scaled to track size, sharing
 * one wind direction and strength, and hands each its camera, the bounds and a back reference.
 * Each cloud calls SafePositionFor from its own Start, which runs after the Clouds array is
 * filled. That call picks a spawn point upwind of the center and away from the other clouds.
 */
using UnityEngine;


public class WeatherFXClouds : MonoBehaviour
{
    private int MinClouds = 0;
    private int MaxClouds = 10;

    public float MinWindforce = 0.5f;
    public float MaxWindforce = 3f;

    private int numClouds;
    public Camera Cam;
    public RoadCreator road;
    private Bounds trackBounds;
    private float trackWidth;
    public WeatherFXCloud CloudPrefab;
    public WeatherFXCloud[] Clouds;
    private Vector2 wind;

    void Start()
    {
        if (ConfigurationState.ShowClouds == 0)
            return;

       
        // When a MenuDemoLogic exists, clouds set themselves up 0.1 s later without waiting for
        // the race start message. The wind below is assigned before that call runs.
        if(FindObjectOfType<MenuDemoLogic>()) Invoke("OnRaceStart", .1f);

        wind = Random.insideUnitCircle.normalized;
    }

    void InitializeClouds()
    {
        transform.position = Vector3.zero;
        // The integer Range gives 0 to 9, scaled by track width over 100. A width of 200 and a
        // roll of 6 gives 12 clouds, while a small track can round down to none.
        numClouds = Mathf.RoundToInt(Random.Range(MinClouds, MaxClouds)* (trackWidth / 100));
        Clouds = new WeatherFXCloud[numClouds];
        float windforce = Random.Range(MinWindforce, MaxWindforce);
        for (int i = 0; i < numClouds; i++)
        {
            Clouds[i] = Instantiate(CloudPrefab, transform);
            Clouds[i].Wind = wind;
            Clouds[i].WindStrength = windforce;
            Clouds[i].Clouds = this;
            Clouds[i].Cam = Cam;
            Clouds[i].Bounds = trackBounds;
        }
    }



    void OnRaceStart()
    {
        if (ConfigurationState.ShowClouds == 0)
            return;
        InitializeRoad();
        InitializeClouds();
    }

    void InitializeRoad()
    {
        if(Cam == null)
        {
            CameraFollow mainCamFollow = FindObjectOfType<CameraFollow>();
            if(mainCamFollow == null)
            {
                Cam = FindObjectOfType<Camera>();
            }
            else
            {
                Cam = mainCamFollow.GetComponent<Camera>();
            }
        }
        
        trackBounds = road.TrackBounds;
        // The size grows by 1.1 on each axis. Encapsulating a 50-unit cube around the center then
        // guarantees at least 50 units per axis.
        trackBounds.Expand(1.1f);
        trackBounds.Encapsulate(new Bounds(trackBounds.center, new Vector3(50,50,50)));
        trackWidth = Mathf.Max(trackBounds.size.x, trackBounds.size.y) * 0.5f;
    }

    public Vector3 SafePositionFor(WeatherFXCloud cloud, float scale)
    {
        Vector3 position = new Vector3(0, 0, 0);
        // try 5 times to find a candidate position
        for (int iter = 0; iter < 5; ++iter)
        {
            bool safe = true;
            // A random point within trackWidth of the center, shifted half a width against the
            // wind so the cloud drifts across the track.
            position = trackBounds.center + (Vector3)(Random.insideUnitCircle * trackWidth) - (Vector3)(wind * trackWidth * 0.5f);

            for (int i = 0; i < Clouds.Length; ++i)
            {
                if (Clouds[i] == cloud)
                    continue;

                // Minimum spacing is three times the scale, capped at 20: scale 5 needs 15 units,
                // and scale 10 needs 20.
                if (Vector3.Distance(position, Clouds[i].transform.position) < Mathf.Min(scale * 3, 20))
                {
                    safe = false;
                    break;
                }
            }
            if (safe) return position;
        }
        // After five crowded attempts the cloud is deactivated and keeps the last candidate
        // position.
        cloud.gameObject.SetActive(false);
        return position;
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
