using UnityEngine;

/// <summary>
/// The track in the scene: holds its TrackData and applies it to the path, the road and the
/// surfaces beside it on the same GameObject (PathCreator, RoadCreator, RacingPath, GenerateTrack).
/// Placed objects are put in by the callers through ObjectsEditor.
/// </summary>
public class Track : MonoBehaviour
{
    public static Track Current;

    public TrackData Data = new TrackData();

    public DrivableSurface TrackSurface;
    public DrivableSurface GroundSurface;
    /// <summary>
    /// Shows the ground sprite named by the data, if the scene has one.
    /// </summary>
    public SpriteRenderer GroundRenderer;

    public bool IsBeingDestroyed { get; private set; }

    public PathCreator pc => GetComponent<PathCreator>();
    public RoadCreator rc => GetComponent<RoadCreator>();
    public RacingPath RacingPath => GetComponent<RacingPath>();

    private string loadedSprites;

    void Awake()
    {
        Current = this;
        Data.ClearAll();
    }

    void OnDestroy()
    {
        IsBeingDestroyed = true;
    }

    /// <summary>
    /// Applies Data: path, road width, surfaces and the road and ground images (loaded again only
    /// when they changed or forceLoad), then rebuilds the road unless generateRoad is false.
    /// A track for the menu demo loads the same way.
    /// </summary>
    public void Load(bool forceLoad = false, bool generateRoad = true, bool forDemoGame = false)
    {
        if (Data.Path == null)
            Data.Path = new CurvePath(Vector2.zero, Data.RoadWidth);
        pc.path = Data.Path;
        rc.RoadWidth = Data.RoadWidth;
        Data.Path.ExpectedWidth = Data.RoadWidth;
        TrackSurface.SurfaceType = Data.RoadSurface;
        GroundSurface.SurfaceType = Data.GroundSurface;

        string sprites = Data.RoadSpriteName + "|" + Data.GroundSpriteName;
        if (forceLoad || sprites != loadedSprites)
        {
            loadedSprites = sprites;
            var roadRenderer = rc.GetComponent<MeshRenderer>();
            if (roadRenderer.sharedMaterial != null)
                roadRenderer.sharedMaterial.mainTexture = Resources.Load<Texture2D>("Images/TrackEditor/Track/" + Data.RoadSpriteName);
            if (GroundRenderer != null)
                GroundRenderer.sprite = Resources.Load<Sprite>("Images/TrackEditor/Ground/" + Data.GroundSpriteName);
        }

        if (generateRoad)
            rc.UpdateRoad();
    }

    /// <summary>
    /// Copies the live path and road width back into Data.
    /// </summary>
    public void Save()
    {
        Data.Path = pc.path;
        Data.RoadWidth = rc.RoadWidth;
    }
}
