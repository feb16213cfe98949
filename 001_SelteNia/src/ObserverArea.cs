/*
 * Spawns a small crowd of Observer objects around this area, plus an occasional porta-potty and,
 * on snow tracks, a snowman. It then drives the crowd's looping sound and its minimap marker.
 * Awake picks the audio clip and prefabs, and Start sizes the crowd and creates the children, each
 * holding a back reference through ObArea and leaving through RemovePedestrian. FixedUpdate looks
 * for the nearest car on one random timer and, on a second timer, rescales the marker and starts
 * or stops the loop by distance. The static PlayingAreaCount is shared by all areas to limit how
 * many loops play at once.
 */
using System.Collections.Generic;
using SelteNia;
using UnityEngine;

public class ObserverArea : MonoBehaviour {
    /// <summary>
    /// Live crowd members; RemovePedestrian takes entries out, and OnDestroy destroys whatever is
    /// left.
    /// </summary>
    private List<Observer> children = new List<Observer>();
    private List<GameObject> otherStuff = new List<GameObject>();
    private AudioSource audioSource;
    private SphereCollider areaCollider;
    private Observer ObserverPrefab;
    private PortaPotty PortaPottyPrefab;
    private SnowMan SnowmanPrefab;
    /// <summary>
    /// Starts below zero so the first FixedUpdate searches for the nearest car at once.
    /// </summary>
    private float timeToLookForClosestCar = -1f;
    /// <summary>
    /// Delays the first marker and sound update by about one second of fixed steps.
    /// </summary>
    private float timeTillNextUpdate = 1.0f;
    private float pedMarkerScale = 1f;
    public float MarkerScale = 0.2f;
    public int AliveChildren;
    public Car ClosestCar;
    public Vector3 ClosestCarPos;

    public List<Car> AvailableCars => Car.CarsInGame;
    public bool HasClosestCar;
    /// <summary>
    /// Shared by every area: FixedUpdate starts no new crowd loop while it is 5 or more.
    /// </summary>
    public static int PlayingAreaCount = 0;
    bool isPaused;
    const int MinObservers = 3;
    const int MaxObservers = 7;
    /// <summary>
    /// Incremented in each area's Awake; Start shrinks the crowd when more than 20 or 50 areas
    /// exist.
    /// </summary>
    public static int Count;
    public float PitchVariation;
    public Transform MinimapMarker;
    bool diedOff;
    bool isEditor;
    bool isGenerating;
    bool isSubscribed;
    int executeOnFrame = 10;
    float lastPitch = -1f;

    void Awake()
    {
        executeOnFrame = UnityEngine.Random.Range(8, 16);
        // Random per-area factor in 0.95–1.05; Update multiplies it by Time.timeScale.
        PitchVariation = UnityEngine.Random.Range(0.95f , 1.05f);
        audioSource = GetComponent<AudioSource>();
        audioSource.clip = AudioResources.Instance.RandomCrowdLoop();
        ObserverPrefab = GameResources.Instance.ObserverPrefab;
        PortaPottyPrefab = GameResources.Instance.PortaPottyPrefab;
        SnowmanPrefab = GameResources.Instance.SnowmanPrefab;

        audioSource.loop = true;
        // The loop stays stopped until FixedUpdate finds a car near enough.
        audioSource.Stop();

        var cars = Car.CarsInGame;
        // Seeds the first car so HasClosestCar is set before the first search, which replaces it
        // with the nearest one.
        if(cars.Count > 0)
        {
            ClosestCar = cars[0];
            HasClosestCar = true;
        }
        areaCollider = GetComponent<SphereCollider>();
        Track t = Track.Current;
        AliveChildren = 0;
        Count++;
    }

    void Start()
    {
        OnMinimapZoom(RaceMinimapCamera.Zoom);
        // While the minimap is being generated, no crowd or props are spawned.
        if (GameRuntime.GetBool(Const.BOOL_IS_GENERATING_MINIMAP))
        {
            return;
        }
        // Each area that starts resets these shared counters.
        PlayingAreaCount = 0;
        Observer.ScreamingPeopleCount = 0;
        // The int overload gives 3 to 6, excluding the upper bound. Example: 6, halved at quality
        // level 0 to 3, times 0.7 when Count is 30 gives 2.1, clamped to 1..8, then rounded to 2
        // observers.
        float r = UnityEngine.Random.Range(MinObservers, MaxObservers);
        int quality = QualitySettings.GetQualityLevel();
        if (quality == 0)
        {
            r /= 2f;
        }
        if (Count > 50)
        {
            r *= 0.4f;
        }
        else if (Count > 20)
        {
            r *= 0.7f;
        }
        if (GameRuntime.GetBool(Const.BOOL_CAMPAIGN))
        {
            r = Mathf.RoundToInt(r * Campaign.PedestrianDensity);
        }
        r = Mathf.Min(Mathf.Max(1f, r), MaxObservers + 1);

        int count = Mathf.RoundToInt(r);
        for (var i = 0; i < count; i++)
        {
            children.Add(CreateObserver());
            AliveChildren++;
        }
        // Each extra prop has about a 10% chance.
        if(Random.value > 0.9f)
        {
            otherStuff.Add(CreatePortaPotty());
        }
        if (Track.Current.GroundSurface.SurfaceType == TrackData.Surface.Snow)
        {
            if (Random.value > 0.9f)
            {
                otherStuff.Add(CreateSnowman());
            }
        }

    }
    /// <summary>
    /// Scans every car, comparing Vectors.QuickSqrMagnitude on the 2D positions. The first car
    /// seeds the best result, and only a strictly smaller value replaces it, so ties keep the
    /// earlier car. The fields are written only when the result differs from ClosestCar, so with no
    /// cars a set ClosestCar is cleared and HasClosestCar becomes false.
    /// </summary>
    void FocusOnClosestCar()
    {
        Car closestCar = null;
        float sqrDist = 0f;

        bool hasCar = false;
        for (int i = 0; i < AvailableCars.Count; i++)
        {
            Car car = AvailableCars[i];
            if (!closestCar)
            {
                hasCar = true;
                closestCar = car;
                sqrDist = Vectors.QuickSqrMagnitude((Vector2)closestCar.transform.position, (Vector2)transform.position);
            }
            else
            {
                float newDist = Vectors.QuickSqrMagnitude((Vector2)car.transform.position, (Vector2)transform.position);
                if(sqrDist > newDist)
                {
                    closestCar = car;
                    sqrDist = newDist;
                    hasCar = true;
                }
            }
        }
        if(ClosestCar != closestCar)
        {
            HasClosestCar = hasCar;
            ClosestCar = closestCar;
        }
    }

    Observer CreateObserver()
    {
        // Random point within the collider radius plus up to 0.1 of jitter. SetParent with
        // worldPositionStays false turns that point into an offset from the area.
        Vector2 rPos = UnityEngine.Random.insideUnitCircle * areaCollider.radius;
        Observer nP = Instantiate(ObserverPrefab);
        
        nP.transform.position = (Vector3)(rPos + new Vector2(Random.Range(-0.1f, 0.1f), Random.Range(-0.1f, 0.1f)));
        nP.transform.SetParent(transform,false);
        // Forward fixed on Z with a random up vector in the XY plane gives a random heading about
        // the Z axis.
        nP.transform.rotation = Quaternion.LookRotation(Vector3.forward, (Vector3)Random.insideUnitCircle);

        nP.ObArea = this;
        return nP;
    }
    GameObject CreatePortaPotty()
    {
        // Placed within three times the area radius and registered in BaseRace's hittable count,
        // which snowmen are not.
        Vector2 rPos = UnityEngine.Random.insideUnitCircle * areaCollider.radius * 3f;
        var potty = Instantiate(PortaPottyPrefab);
        potty.GetComponent<TestDriveable>().InitializePostTestDrive();
        potty.transform.position = (Vector3)(rPos);
        potty.transform.SetParent(transform, false);
        potty.transform.rotation = Quaternion.LookRotation(Vector3.forward, (Vector3)Random.insideUnitCircle);

        BaseRace.IncrementHittableObjectCount(potty.gameObject);
        return potty.gameObject;
    }
    GameObject CreateSnowman()
    {
        Vector2 rPos = UnityEngine.Random.insideUnitCircle * areaCollider.radius * 10f;
        var sm = Instantiate(SnowmanPrefab);
        sm.GetComponent<TestDriveable>().InitializePostTestDrive();
        sm.transform.position = (Vector3)(rPos);
        sm.transform.SetParent(transform, false);
        sm.transform.rotation = Quaternion.LookRotation(Vector3.forward, (Vector3)Random.insideUnitCircle);
        return sm.gameObject;
    }

    void FixedUpdate()
    {
        // Runs once, after the last child is removed: it decrements PlayingAreaCount, stops the
        // loop and hides the marker, and from then on every call returns early.
        if (AliveChildren == 0 && !diedOff) {
            diedOff = true;
            PlayingAreaCount--;
            if (audioSource.isPlaying) {
                audioSource.Stop();
            }
            MinimapMarker.gameObject.SetActive(false);
        }

        if (isPaused || diedOff) {
            return;
        }

        if (HasClosestCar) {
            // A destroyed car compares as false under Unity's object rules, so tracking stops
            // until the next search.
            if (!ClosestCar) {
                HasClosestCar = false;
            }
            else {
                ClosestCarPos = ClosestCar.transform.position;
            }
        }

        if (timeToLookForClosestCar <= 0f) {
            FocusOnClosestCar();
            timeToLookForClosestCar = Random.Range(0.4f, 1.2f);
        }
        else {
            timeToLookForClosestCar -= Time.fixedDeltaTime;
        }

        // The code below runs only on the step where this timer expires; the timer is then
        // re-armed to 0.5–1 s.
        if(timeTillNextUpdate <= 0f)
        {
            timeTillNextUpdate = Random.Range(0.5f, 1f);
        }
        else {
            timeTillNextUpdate -= Time.fixedDeltaTime;
            return;
        }

        // The marker grows with the crowd and the zoom scale, capped at 100. For example, a scale
        // of 1 with 4 alive gives 1 × 8 × 0.5 = 4.
        MinimapMarker.localScale = Vector3.one * Mathf.Min(100f, pedMarkerScale * (AliveChildren + 4) * 0.5f);

        // With no car tracked, this default is under the 2500 threshold, so the loop may still
        // start.
        var carDist = 400f;
        if(HasClosestCar) {
            carDist = Vectors.QuickSqrMagnitude(((Vector2)transform.position), (Vector2)ClosestCar.transform.position);
        }

        if (carDist < 2500 || GameRuntime.GetBool(Const.BOOL_TELEPORT_TRICK))
        {
            if (!audioSource.isPlaying && PlayingAreaCount < 5)
            {
                PlayingAreaCount++;
                // PlayingAreaCount counts the loop as soon as it is scheduled, even though it
                // starts after a random 0–4 s.
                audioSource.PlayDelayed(Random.Range(0f, 4f));
            }
        }
        else if(audioSource.isPlaying)
        {
            PlayingAreaCount--;
            audioSource.Stop();
        }
    }

    private void Update() {
        // Pitch follows Time.timeScale, so it drops to 0 at a time scale of 0. A lastPitch of -1
        // forces the first write, and later writes happen only on change.
        float curPitch = PitchVariation * Time.timeScale;
        if(lastPitch != curPitch) {
            lastPitch = curPitch;
            audioSource.pitch = curPitch;
        }
    }

    /// <summary>
    /// Reparenting to this area's parent keeps the child in the scene when the area is destroyed.
    /// When AliveChildren reaches 0, FixedUpdate shuts the area down.
    /// </summary>
    public void RemovePedestrian(Observer ped)
    {
        AliveChildren--;
        ped.transform.SetParent(transform.parent);
        children.Remove(ped);
    }

    void OnDestroy()
    {
        // Children and props are hidden at once and destroyed after a random delay under one
        // second. Unsubscribing follows the flags set in OnEnable.
        audioSource.Stop();
        AliveChildren = 0;
        foreach (var ob in children)
        {
            if (!!ob)
            {
                ob.gameObject.SetActive(false);
                Destroy(ob, Random.value);
            }
        }
        foreach (var ob in otherStuff)
        {
            if (!!ob)
            {
                ob.gameObject.SetActive(false);
                Destroy(ob, Random.value);
            }
        }
        Msg.Unsubscribe<int>(Msg.ON_MINIMAP_ZOOM, OnMinimapZoom);
        if (isEditor) {
            Msg.UnsubscribeBool(Msg.ON_ED_TEST_DRIVE, OnTestDrive);
        }
        if (!isGenerating) {
            Msg.Unsubscribe(Msg.ON_PAUSE, OnPause);
            Msg.Unsubscribe(Msg.ON_UNPAUSE, OnUnpause);
        }
    }

    /// <summary>
    /// isPaused also makes FixedUpdate return early until unpaused.
    /// </summary>
    void OnPause() {
        isPaused = true;
        audioSource.Pause();
    }
    void OnUnpause() {
        audioSource.UnPause();
        isPaused = false;
    }
    void OnTestDrive(bool enabled, bool isAi) {
        
    }

    /// <summary>
    /// The scale grows with zoom but never drops below 1. For example, MarkerScale 0.2, zoom 20 and
    /// MinimapScale 2 give 2. A zero MinimapScale keeps the previous value.
    /// </summary>
    void OnMinimapZoom(int zoom) {
        if(ConfigurationState.MinimapScale != 0) {
            pedMarkerScale = Mathf.Max(MarkerScale * zoom / ConfigurationState.MinimapScale, 1f);
        }
    }

    void OnEnable() {
        // Subscribes once per object; nothing unsubscribes before OnDestroy, so handlers stay
        // registered while the area is disabled.
        if (!isSubscribed) {
            isSubscribed = true;
            Msg.Subscribe<int>(Msg.ON_MINIMAP_ZOOM, OnMinimapZoom);
            if (GameRuntime.GetBool(Const.BOOL_EDITING_MODE)) {
                isEditor = true;
                Msg.SubscribeBool(Msg.ON_ED_TEST_DRIVE, OnTestDrive);
            }
            if (GameRuntime.GetBool(Const.BOOL_IS_GENERATING_MINIMAP)) {
                isGenerating = true;
            }
            else {
                Msg.Subscribe(Msg.ON_PAUSE, OnPause);
                Msg.Subscribe(Msg.ON_UNPAUSE, OnUnpause);
            }
        }
    }
}
