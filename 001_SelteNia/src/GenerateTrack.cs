/*
 * Builds a random race track in the scene: it picks road and ground surfaces, asks a path provider
 * for candidate road paths and keeps the best-scoring one, then scatters props around the road
 * using noise fields and physics overlap tests. Editor messages reach OnEditorAction, which starts
 * one coroutine per action; each clears one object kind from both the track data and the object
 * editor, regenerates it, reloads the track and rebuilds the road. A full run goes
 * DoGenerateTrack, then OnGenerateRoad, then DoGenerateObjects, under a seeded Unity random state
 * that is restored afterwards. Progress is shared through the static IsGenerating flag and
 * GameRuntime boolean params, which OnDisable resets, and long loops yield whenever
 * FrameTimer.HasToYield says so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;


using UnityEngine;

using Rewired;


/// <summary>
/// Expects track, roadCr, pc and objectEditor to be assigned before any generation starts; Params
/// may begin unset, because the road and full-track coroutines choose random params when it is
/// missing.
/// </summary>
public class GenerateTrack : MonoBehaviour {
    #region Param-related members

    /// <summary>
    /// Number of items to yield when yield-based items are done. Cached for performance.
    /// Larger yield sizes should make things run faster, but there will be lower FPS during generation.
    /// Need a balance between the two.
    /// </summary>
    private static int yieldSize = 10_000;

    /// <summary>
    /// Params name their path provider; the providers are registered once, before any generation.
    /// </summary>
    static GenerateTrack() {
        // Registration lives in the type's static constructor, so it runs once, before the first
        // instance method or static member such as Yield is used.
        DefaultTrackPathProvider.Register();
        OpenTrackPathProvider.Register();
    }

    /// <summary>
    /// Read-only view of yieldSize; nothing in this class writes that field after its initializer,
    /// so it keeps its initial value.
    /// </summary>
    public static int Yield {
        get {
            return GenerateTrack.yieldSize;
        }
    }

    /// <summary>
    /// Whether the campaign mode is being generated. We should change parameters
    /// for such track types.
    /// </summary>
    public bool IsCampaignMode;

    /// <summary>
    /// Track parameters to use.
    /// </summary>
    public TrackGenerationParamsSO Params;

    /// <summary>
    /// Expected (pre-chosen) number of laps.
    /// </summary>
    public int ExpectedLapCount;

    #endregion Param-related members

    /// <summary>
    /// Track data to generate.
    /// </summary>
    [SerializeField]
    private Track track;

    /// <summary>
    /// Road creator to use.
    /// </summary>
    public RoadCreator roadCr;

    /// <summary>
    /// Path creator to use.
    /// </summary>
    public PathCreator pc;

    /// <summary>
    /// Objects editor.
    /// </summary>
    public ObjectsEditor objectEditor;

    /// <summary>
    /// Seed to generate with. 0 for a random seed.
    /// </summary>
    public int TrackSeed;

    /// <summary>
    /// For manual testing: checkbox to generate manually.
    /// </summary>
    public bool ToggleGenerate;

    /// <summary>
    /// Previous state of the toggle checkbox.
    /// </summary>
    private bool prevToggleGenerate = false;

    /// <summary>
    /// Whether the track is being generated at the moment.
    /// </summary>
    public static bool IsGenerating = false;

    /// <summary>
    /// Time.realtimeSinceStartup stamp written at the start of each generation coroutine, marking
    /// when the current run began.
    /// </summary>
    private float genTime;

    /// <summary>
    /// Both layer masks are fetched from the GameResources singleton on every access instead of
    /// being stored on this component.
    /// </summary>
    private LayerMask everythingLayerMask {
        get {
            return GameResources.Instance.EverythingLayerMask;
        }
    }

    private LayerMask raceTrackLayerMask {
        get {
            return GameResources.Instance.RaceTrackLayerMask;
        }
    }

    /// <summary>
    /// True while any of five GameRuntime flags is set. Unlike the static IsGenerating field, these
    /// flags live in GameRuntime; OnDisable clears the road-only, full and objects-only ones but
    /// not IsLoadingTrack or IsGeneratingObjectsAndRoad.
    /// </summary>
    public static bool IsGeneratingOrLoading {
        get {
            return GameRuntime.GetBool(Const.IsLoadingTrack) || GameRuntime.GetBool(Const.IsGeneratingObjectsAndRoad) || GameRuntime.GetBool(Const.IsGenerating) || GameRuntime.GetBool(Const.IsGeneratingObjectsOnly) || GameRuntime.GetBool(Const.IsGeneratingRoadOnly);
        }
    }

    /// <summary>
    /// Delegates to the road creator's curve path, so it reflects whichever path was last built
    /// into the road.
    /// </summary>
    public int TrackLength => roadCr.CurvePath.Length;

    /// <summary>
    /// GenerateWalls picks one of these per call, so every wall in one pass shares a prefab;
    /// "Wall07" gets quarter spacing and gap distances there.
    /// </summary>
    private readonly string[] wallPrefabs = new[] { "Wall01", "Wall02", "Wall03", "Wall04", "Wall05", "Wall06", "Wall07" };

    private List<Vector2> lastPoints = new List<Vector2>();

    private List<Vector2> convexPoints = new List<Vector2>();
    private List<Vector2> initPoints = new List<Vector2>();
    private List<Vector2> movedPoints = new List<Vector2>();
    private List<Vector2> islandOffsets = new List<Vector2>();

    /// <summary>
    /// Start only logs the yield size; subscription to editor actions happens in OnEnable instead.
    /// </summary>
    private void Start() {

        Debug.LogFormat("Setting generation yield to {0}", Yield);
    }

    /// <summary>
    /// Handler for "msg.on_ed_action", subscribed in OnEnable. Messages whose ObjectType is not
    /// "EditorAction" are ignored before the cast. Each case checks the matching GameRuntime flag
    /// first, so a repeat request while that kind of generation runs is dropped rather than queued;
    /// unknown action names fall through to default and do nothing.
    /// </summary>
    private void OnEditorAction(MsgObject obj) {
        if (obj.ObjectType != "EditorAction") {
            return;
        }
        string action = ((EditorAction) obj).ActionName;
        switch (action) {
            // Both road actions clear grid editor validation, refuse to start while a road-only
            // run is active, draw fresh params (closed track here, open in the next case) and
            // clear every placed object before regenerating the road.
            case "GenerateRoadAction":
                if (GameRuntime.GetBool(Const.GridEditorEnabled)) {
                    Msg.Trigger("msg.on_ed_validate_clear");
                }
                if (GameRuntime.GetBool(Const.IsGeneratingRoadOnly)) {
                    return;
                }
                // Params is replaced before OnGenerateRoad starts, so its own null check does not
                // keep the previous asset.
                Params = GameResources.Instance.RandomGenParams();
                // Placed objects are cleared because they were laid out around the old road.
                objectEditor.Clear();
                StartCoroutine(this.OnGenerateRoad());
                break;
            case "GenerateRoadOpenAction":
                if (GameRuntime.GetBool(Const.GridEditorEnabled)) {
                    Msg.Trigger("msg.on_ed_validate_clear");
                }
                if (GameRuntime.GetBool(Const.IsGeneratingRoadOnly)) {
                    return;
                }
                Params = GameResources.Instance.RandomGenParams(isOpen: true);
                objectEditor.Clear();
                StartCoroutine(this.OnGenerateRoad());
                break;
            // Every object and delete action shares the single IsGeneratingObjectsOnly guard, so
            // while any one of them runs, all other object actions are ignored.
            case "GenerateObjectsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateObjects());
                break;
            case "GenerateForestsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateForests());
                break;
            case "DeleteForestsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                // Delete actions pass the component type to clear from the object editor plus the
                // stored names to clear from track data; the names must match those the generators
                // clear, for example bushes are stored as "Bush" while their component is
                // BushObject.
                StartCoroutine(this.OnDeleteObjectsOfType<Forest>(nameof(Forest)));
                break;
            case "GenerateFlowersAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateFlowers());
                break;
            case "DeleteFlowersAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<Flowers>(nameof(Flowers)));
                break;
            case "GenerateBushesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateBushes());
                break;
            case "DeleteBushesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<BushObject>("Bush"));
                break;
            case "GenerateTiresAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateTires());
                break;
            case "DeleteTiresAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<Tire>(nameof(Tire)));
                break;
            case "GenerateConesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateCones());
                break;
            case "DeleteConesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<TrafficCone>(nameof(TrafficCone)));
                break;
            case "GenerateWallsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateWalls());
                break;
            case "DeleteWallsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<Wall>(nameof(Wall)));
                break;
            case "GenerateCrowdAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateCrowd());
                break;
            case "DeleteCrowdAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<CrowdCircle>(nameof(CrowdCircle)));
                break;
            case "GenerateStreetLampsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateStreetLamps());
                break;
            case "DeleteStreetLampsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<StreetLamp>(nameof(StreetLamp)));
                break;
            case "GenerateHousesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateHouses());
                break;
            case "DeleteHousesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                // These five names are the same set OnGenerateHouses clears, covering every prefab
                // family GenerateHouses can place.
                StartCoroutine(this.OnDeleteObjectsOfType<Building>(nameof(Building), "CityBuilding", "Silo", "Vault", "SolarPanels"));
                break;
            case "GenerateTemplatesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateTemplates());
                break;
            case "DeleteTemplatesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<ObjectGroupTemplate>(nameof(ObjectGroupTemplate)));
                break;
            case "GenerateRocksAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateRocks());
                break;
            case "DeleteRocksAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                // Rocks clear both names because PlaceRocks picks desert rocks on dirt ground and
                // regular rocks elsewhere.
                StartCoroutine(this.OnDeleteObjectsOfType<Rock>(nameof(Rock), nameof(DesertRock)));
                break;
            case "GeneratePuddlesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGeneratePuddles());
                break;
            case "DeletePuddlesAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<Puddle>(nameof(Puddle)));
                break;
            case "GenerateRampsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnGenerateRamps());
                break;
            case "DeleteRampsAction":
                if (GameRuntime.GetBool(Const.IsGeneratingObjectsOnly)) {
                    return;
                }
                StartCoroutine(this.OnDeleteObjectsOfType<Ramp>(nameof(Ramp)));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Template for the single-kind coroutines below: stamp time, raise the objects-only flag and
    /// IsGenerating, clear the kind from track data and editor, generate, reload the track, rebuild
    /// the road, drop IsGenerating, save editor state when the grid editor is on, and lower the
    /// flag last.
    /// </summary>
    public IEnumerator OnGenerateCrowd() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(CrowdCircle));
        this.objectEditor.Clear<CrowdCircle>();

        // Crowds go on both sides: the default direction 1 first, then -1 for the opposite offset
        // from the centre line.
        yield return this.GeneratePedestrians();
        this.LogGenStage("Gen Peds 1");

        yield return this.GeneratePedestrians(direction: -1);
        this.LogGenStage("Gen Peds 2");

        // Load runs only after both passes, so the track is reloaded once with both sides in
        // place.
        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        // The second argument is the default used when the param is absent, so the save only
        // happens when the grid editor is known to be on.
        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        // Cleared last, after IsGenerating, so the guard in OnEditorAction stays closed through
        // the whole sequence including the save message.
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Same sequence as OnGenerateCrowd with street lamps, placed on the direction 1 side first and
    /// then direction -1.
    /// </summary>
    public IEnumerator OnGenerateStreetLamps() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(StreetLamp));
        this.objectEditor.Clear<StreetLamp>();
        this.LogGenStage("Clear Async street lamps");

        yield return this.GenerateStreetLamps();
        this.LogGenStage("Gen Lamps 1");

        yield return this.GenerateStreetLamps(direction: -1);
        this.LogGenStage("Gen Lamps 2");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Same sequence as OnGenerateCrowd; GenerateTires has no default direction, so both sides are
    /// passed explicitly.
    /// </summary>
    public IEnumerator OnGenerateTires() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Tire));
        this.objectEditor.Clear<Tire>();
        this.LogGenStage("Clear Async tires");

        yield return this.GenerateTires(1);
        this.LogGenStage("Gen Tires 1");

        yield return this.GenerateTires(-1);
        this.LogGenStage("Gen Tires 2");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Same sequence as OnGenerateCrowd for walls; each GenerateWalls call picks its own wall
    /// prefab, so the two sides can differ.
    /// </summary>
    public IEnumerator OnGenerateWalls() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Wall));
        this.objectEditor.Clear<Wall>();

        yield return this.GenerateWalls();
        this.LogGenStage("Gen Walls 1");

        yield return this.GenerateWalls(direction: -1);
        this.LogGenStage("Gen Walls 2");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Same sequence as OnGenerateCrowd for traffic cones, which GenerateCones places right at the
    /// road edge.
    /// </summary>
    public IEnumerator OnGenerateCones() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(TrafficCone));
        this.objectEditor.Clear<TrafficCone>();
        this.LogGenStage("Clear Async cones");

        yield return this.GenerateCones(1);
        this.LogGenStage("Gen Cones 1");

        yield return this.GenerateCones(-1);
        this.LogGenStage("Gen Cones 2");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Removes objects without generating anything. Every entry of names is cleared from track
    /// data, then editor objects of type T are removed and the track and road are rebuilt. With an
    /// empty names array only the editor objects of T go. The joined list in the log reads, for
    /// example, "Rock, DesertRock".
    /// </summary>
    private IEnumerator OnDeleteObjectsOfType<T>(params string[] names) {
        IsGenerating = true;
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        foreach (string name in names) {
            this.track.Data.ClearObjects(name);
        }
        this.objectEditor.Clear<T>();
        this.track.Load();
        var objectNames = String.Join(", ", names);
        this.LogGenStage($"Load Track after deleting objects: {objectNames}");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage($"Update road async after deleting objects: {objectNames}");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// On any surface but tarmac plain forests are generated; on tarmac city trees are generated
    /// instead, which also places CityTreeSquare tiles.
    /// </summary>
    private IEnumerator OnGenerateForests() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Forest));
        this.objectEditor.Clear<Forest>();

        if (this.track.Data.GroundSurface != TrackData.Surface.Tarmac) {
            Debug.LogFormat("Ground surface is not tarmac, will generate simple forst: {0}", this.track.Data.GroundSurface);

            yield return this.GenerateForests();
            this.LogGenStage("Gen forests");
        } else {
            // City trees bring tiles with them, so the stored "CityTreeSquare" entries and
            // CitySquare editor objects are cleared too, or old tiles would remain under new
            // trees.
            this.track.Data.ClearObjects("CityTreeSquare");
            this.objectEditor.Clear<CitySquare>();

            yield return this.GenerateCityTrees();
            this.LogGenStage("Gen city trees");
        }

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    public IEnumerator OnGenerateTemplates() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(ObjectGroupTemplate));
        this.objectEditor.Clear<ObjectGroupTemplate>();

        // The chance is drawn between 0.2 and 0.5; a random value of 0.5 gives 0.35, so roughly
        // 35% of grid cells become candidate points.
        yield return this.GenerateTemplateGroups(chance: UnityEngine.Mathf.Lerp(0.2f, 0.5f, UnityEngine.Random.value));
        this.LogGenStage("Gen templates");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    public IEnumerator OnGenerateRocks() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        // Both rock names are cleared in data, while the editor is cleared by the Rock type.
        this.track.Data.ClearObjects(nameof(Rock));
        this.track.Data.ClearObjects(nameof(DesertRock));
        this.objectEditor.Clear<Rock>();

        yield return this.GenerateRocks();
        this.LogGenStage("Gen rocks");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    public IEnumerator OnGeneratePuddles() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Puddle));
        this.objectEditor.Clear<Puddle>();

        yield return this.GeneratePuddles();
        this.LogGenStage("Gen puddles");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    public IEnumerator OnGenerateRamps() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Ramp));
        this.objectEditor.Clear<Ramp>();

        yield return this.GenerateRamps();
        this.LogGenStage("Gen ramps");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }


    /// <summary>
    /// On tarmac this exits before any flag is raised or anything is cleared, so existing bushes
    /// stay.
    /// </summary>
    public IEnumerator OnGenerateBushes() {
        if (this.track.Data.GroundSurface == TrackData.Surface.Tarmac) {
            yield break;
        }

        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects("Bush");
        this.objectEditor.Clear<BushObject>();

        // Bushes go on the -1 side first, then the +1 side, each pass drawing its own spacing, run
        // length, distance and prefab.
        yield return this.GenerateBushes(-1);
        yield return this.GenerateBushes(1);
        this.LogGenStage("Gen bushes");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }


    /// <summary>
    /// Exits early on tarmac like OnGenerateBushes. DoGenerateObjects only generates flowers on
    /// grass, while this runs on any surface other than tarmac.
    /// </summary>
    public IEnumerator OnGenerateFlowers() {
        if (this.track.Data.GroundSurface == TrackData.Surface.Tarmac) {
            yield break;
        }

        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Flowers));
        this.objectEditor.Clear<Flowers>();

        yield return this.GenerateFlowers();
        this.LogGenStage("Gen flowers");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Clears the five stored house names before regenerating, since GenerateHouses draws from city
    /// buildings, regular buildings, silos, vaults and solar panels.
    /// </summary>
    public IEnumerator OnGenerateHouses() {
        this.genTime = Time.realtimeSinceStartup;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        IsGenerating = true;

        this.track.Data.ClearObjects(nameof(Building));
        this.track.Data.ClearObjects("CityBuilding");
        this.track.Data.ClearObjects("Silo");
        this.track.Data.ClearObjects("Vault");
        this.track.Data.ClearObjects("SolarPanels");
        this.objectEditor.Clear<Building>();

        yield return this.GenerateHouses();
        this.LogGenStage("Gen houses");

        this.track.Load();
        this.LogGenStage("Load Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        IsGenerating = false;

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }

        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
    }

    /// <summary>
    /// Generate track basically synchronously.
    /// </summary>
    public void Generate() {
        // Runs with the default forceSeed of 0, so DoGenerateTrack takes the seed from TrackSeed
        // or draws a random one.
        Msg.Trigger("msg.on_loading_detail", "Generating Random Track");
        Coroutines.WaitForCoroutine(this.DoGenerateTrack());
    }

    #region Road path generation

    /// <summary>
    /// Generates only the road path and rebuilds the road mesh; also called as the second stage of
    /// DoGenerateTrack.
    /// </summary>
    public IEnumerator OnGenerateRoad() {
        GameRuntime.SetParam(Const.IsGeneratingRoadOnly, true);
        Msg.Trigger("msg.on_campaign_gen_detail", "Paving The Road");
        IsGenerating = true;
        if (!Params) {
            Params = GameResources.Instance.RandomGenParams();
        }

        // The float overload of Random.Range includes both ends; the width is also written to
        // track data so it stays with the track.
        this.roadCr.RoadWidth = UnityEngine.Random.Range(Params.MinRoadWidth, Params.MaxRoadWidth);
        this.track.Data.RoadWidth = this.roadCr.RoadWidth;

        // Setting current generation template to be used for bribes.
        this.track.Data.TrackGenerationTemplate = this.Params.name;

        // The provider writes each candidate into pc.path; the loops below read pc.path after
        // every yielded GeneratePath call.
        var provider = this.Params.PathProvider;
        provider.Initialize(this.Params, this.roadCr, this.pc);

        // Three tiers follow: up to 5 attempts aiming for a curvature score of 30; if none was
        // valid, up to attempt 10 aiming for 20; if still none, retries until any path is valid;
        // and finally a cached time-attack path.
        int attempts = 0;
        List<Vector2> winner = new List<Vector2>();
        float bestScore = -1000;

        // First try until a sufficiently good path is generated.
        while (bestScore < 30f && attempts < 5) {
            // The post-increment passes the current count, so the first call receives attempt 0
            // together with TrackSeed.
            yield return provider.GeneratePath(attempts++, TrackSeed);
            if (this.pc.path.IsValid) {
                float curvatureScore = this.pc.path.CurvatureScore;
                if (curvatureScore > bestScore) {
                    // The winner's points are kept because later attempts overwrite pc.path, so
                    // the best path must be restored afterwards.
                    winner = this.pc.path.FullPoints;
                    bestScore = curvatureScore;
                }
            }
        }

        // pc.path still holds the last attempt, which need not be the best one, so the winner is
        // restored onto it.
        if (winner.Count > 0) {
            this.pc.path.RestoreFullPoints(winner);
        } else {
            // Reached only when no attempt was valid, so bestScore is still -1000 and this loop
            // runs until a valid path scores 20 or attempts reaches 10.
            Msg.Trigger("msg.on_campaign_gen_detail", "Deunionizing Road Workers");
            // Trying again a few times to find anything.
            while (bestScore < 20f && attempts < 10) {
                // We could not generate a sufficiently good path, but will still
                // look for anything.
                yield return provider.GeneratePath(attempts++, TrackSeed);
                if (this.pc.path.IsValid) {
                    float curvatureScore = this.pc.path.CurvatureScore;
                    if (curvatureScore > bestScore) {
                        winner = this.pc.path.FullPoints;
                        bestScore = curvatureScore;
                    }
                }
            }
        }

        // Checked again after the second tier; when the first tier already succeeded this restores
        // the same winner once more.
        if (winner.Count > 0) {
            this.pc.path.RestoreFullPoints(winner);
        } else {
            // This tier does no scoring and only waits for pc.path to become valid. attempts
            // advances in the condition and again in the call: entering at 10, the calls receive
            // 11, 13 and so on up to 99, 45 tries in all.
            Msg.Trigger("msg.on_campaign_gen_detail", "Firing Road Workers");
            // Trying even more times to force anything.
            while (!this.pc.path.IsValid && attempts++ < 100) {
                // Still cannot generate a good path.
                Debug.LogWarning("Generate track path attempt: " + attempts);
                yield return provider.GeneratePath(attempts++, TrackSeed);
            }
            // If nothing became valid, a random cached time-attack track supplies the path;
            // bestScore stays -1000 in the log below.
            if (!this.pc.path.IsValid) {
                // Okay, falling back to preset path and default params.
                this.pc.path = CachedResources.LoadRandomTimeAttackTrack().Path;
            }
        }

        // Argument {0} is the attempt count and {1} the kept score; -1000 means no scored path was
        // kept.
        Debug.LogFormat("Generated road path with score {1} in {0} attempts", attempts, bestScore);

        Msg.Trigger("msg.on_campaign_gen_detail", "Bribing Road Inspectors");

        // Only closed tracks are shifted to their best start position; open tracks keep the start
        // they were generated with.
        if (!this.Params.IsOpen) {
            this.pc.ShiftToBestStartPosition();
        }
        // Track data takes the chosen path, and its closed flag is set as the inverse of the
        // params' IsOpen.
        this.track.Data.Path = this.pc.path;
        this.track.Data.Path.IsClosed = !this.Params.IsOpen;

        // The road is rebuilt from the new path before the flags drop, so IsGeneratingRoadOnly
        // covers the whole mesh update.
        yield return this.roadCr.UpdateRoadAsync(this.gameObject);

        IsGenerating = false;
        GameRuntime.SetParam(Const.IsGeneratingRoadOnly, false);
        // When called from DoGenerateTrack, these messages fire here after the road and again at
        // the end of the full run.
        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_track_generated");
            Msg.Trigger("msg.on_ed_save_state");
        }
    }

    #endregion Road path generation

    /// <summary>
    /// Full generation: clear data, seed the random generator, set surfaces, generate the road,
    /// then the objects. forceSeed 0 falls back to TrackSeed, and if that is also 0 a random seed
    /// is drawn.
    /// </summary>
    public IEnumerator DoGenerateTrack(int forceSeed = 0) {
        GameRuntime.SetParam(Const.IsGenerating, true);
        Msg.Trigger("msg.on_campaign_gen_detail", "Looking For Location");

        IsGenerating = true;

        // Only when Params is missing is IsOpen set from ExpectedLapCount, where one lap means an
        // open track; supplied Params keep their own IsOpen.
        if (!this.Params) {
            this.Params = GameResources.Instance.RandomGenParams();
            this.Params.IsOpen = this.ExpectedLapCount == 1;
        }

        this.track.Data.ClearAll();

        // The previous random state is saved so the seed governs only this run; it is restored
        // after the objects are generated.
        var prevRnd = UnityEngine.Random.state;
        if (forceSeed == 0) {
            forceSeed = this.TrackSeed;
        }
        // Example: forceSeed 0 and TrackSeed 42 give a fixed seed of 42, which is also recorded in
        // track data.
        if (forceSeed != 0) {
            Debug.Log("Generating with fixed seed: " + forceSeed);
            UnityEngine.Random.InitState(forceSeed);
            this.track.Data.Seed = forceSeed;
        } else {
            // The drawn seed comes from the current random state and is recorded in track data
            // just like a fixed one.
            int seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
            Debug.Log("Generating with random seed: " + seed);
            UnityEngine.Random.InitState(seed);
            this.track.Data.Seed = seed;
        }

        // Setting current generation template to be used for bribes.
        this.track.Data.TrackGenerationTemplate = this.Params.name;

        this.genTime = Time.realtimeSinceStartup;

        Msg.Trigger("msg.on_campaign_gen_detail", "Evicting Previous Residents");

        // All editor objects are removed before new surfaces and a new road are chosen.
        yield return this.objectEditor.ClearAsync();
        this.LogGenStage("Clear Async road");

        // SetTrackType must run before SetGroundType, because ground selection filters on the
        // RoadSurface it writes.
        this.SetTrackType();
        this.LogGenStage("Set Track Type");

        this.SetGroundType();
        this.LogGenStage("Set Ground Type");


        // The cleared data and new surfaces are loaded and the road rebuilt before OnGenerateRoad
        // replaces the path.
        this.track.Load();
        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Load Track");

        // OnGenerateRoad sets IsGenerating to false when it ends; DoGenerateObjects sets it true
        // again as it starts.
        yield return this.OnGenerateRoad();
        this.LogGenStage("Gen Road");

        yield return this.DoGenerateObjects();
        this.LogGenStage("Gen Objects");

        // Restored after all seeded work, so random calls made after generation are no longer tied
        // to the track seed.
        UnityEngine.Random.state = prevRnd;

        GameRuntime.SetParam(Const.IsGenerating, false);

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_track_generated");
            Msg.Trigger("msg.on_ed_save_state");
            LogGenStage("Editor after gen sync processing");
        }
    }

    /// <summary>
    /// Generates every prop kind in a fixed order. Order matters because later placers test against
    /// what is already placed: flowers are removed where they touch forests, houses remove any
    /// non-ground object they overlap, and template groups remove whatever lies inside their
    /// radius.
    /// </summary>
    private IEnumerator DoGenerateObjects() {
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, true);

        Msg.Trigger("msg.on_campaign_gen_detail", "Planting Grass");

        IsGenerating = true;

        // Without arguments every object kind is cleared from track data, unlike the single-kind
        // coroutines.
        this.track.Data.ClearObjects();
        genTime = Time.realtimeSinceStartup;
        yield return this.objectEditor.ClearAsync();

        this.LogGenStage("Clear Async obj");

        // Off tarmac the scene gets forests and bushes on both sides; on tarmac it gets city trees
        // with tiles and street lamps on both sides.
        if (this.track.Data.GroundSurface != TrackData.Surface.Tarmac) {
            Msg.Trigger("msg.on_campaign_gen_detail", "Planting Forests");

            yield return this.GenerateForests();
            this.LogGenStage("Gen forests");

            Msg.Trigger("msg.on_campaign_gen_detail", "Planting Bushes");
            yield return this.GenerateBushes(-1);
            yield return this.GenerateBushes(1);
        } else {
            Msg.Trigger("msg.on_campaign_gen_detail", "Growing Parks");
            yield return this.GenerateCityTrees();
            this.LogGenStage("Gen city trees");

            Msg.Trigger("msg.on_campaign_gen_detail", "Placing Street Lamps");
            yield return this.GenerateStreetLamps(direction: -1);
            yield return this.GenerateStreetLamps();
            this.LogGenStage("Gen street lamps");
        }

        // Flowers are limited to grass here, a narrower rule than in OnGenerateFlowers.
        if (this.track.Data.GroundSurface == TrackData.Surface.Grass) {
            Msg.Trigger("msg.on_campaign_gen_detail", "Planting Flowers");
            yield return this.GenerateFlowers();
            this.LogGenStage("Gen flowers");
        }

        Msg.Trigger("msg.on_campaign_gen_detail", "Cloning Pedestrians");
        yield return this.GeneratePedestrians();
        this.LogGenStage("Gen Peds 1");

        Msg.Trigger("msg.on_campaign_gen_detail", "Cloning More Pedestrians");
        yield return this.GeneratePedestrians(direction: -1);
        this.LogGenStage("Gen Peds 2");

        Msg.Trigger("msg.on_campaign_gen_detail", "Building Walls");
        yield return this.GenerateWalls();
        this.LogGenStage("Gen Walls 1");

        Msg.Trigger("msg.on_campaign_gen_detail", "Building More Walls");
        yield return this.GenerateWalls(direction: -1);

        // Ramps, barrels and puddles are placed on the road surface itself rather than beside it.
        Msg.Trigger("msg.on_campaign_gen_detail", "Placing Ramps");
        yield return this.GenerateRamps();

        Msg.Trigger("msg.on_campaign_gen_detail", "Placing Explosive Barrels");
        yield return this.GenerateBarrels();

        Msg.Trigger("msg.on_campaign_gen_detail", "Spilling Puddles");
        yield return this.GeneratePuddles();

        this.LogGenStage("Gen Walls 2");

        Msg.Trigger("msg.on_campaign_gen_detail", "Ordering Cones And Tires");

        // One combined pass per side decides cone or tire from a single noise sample per point.
        yield return this.GenerateConesAndTires(1);
        this.LogGenStage("Gen Cones Tires 1");

        yield return this.GenerateConesAndTires(-1);
        this.LogGenStage("Gen Cones Tires 2");

        // Rocks share the tarmac exclusion of forests and bushes.
        if (this.track.Data.GroundSurface != TrackData.Surface.Tarmac) {
            Msg.Trigger("msg.on_campaign_gen_detail", "Sourcing Organic Rocks");
            yield return this.GenerateRocks();
            this.LogGenStage("Gen Rocks");
        }

        Msg.Trigger("msg.on_campaign_gen_detail", "Constructing Buildings");

        // Houses come after most props because each house removes non-ground objects inside its
        // expanded bounds.
        yield return this.GenerateHouses();
        this.LogGenStage("Gen Houses");

        Msg.Trigger("msg.on_campaign_gen_detail", "Building Special Locations");
        // Template groups come last among the placers, so their removal of overlapped objects and
        // groups has the final say.
        yield return this.GenerateTemplateGroups(chance: UnityEngine.Mathf.Lerp(0.2f, 0.5f, UnityEngine.Random.value));
        this.LogGenStage("Gen template groups");

        Msg.Trigger("msg.on_campaign_gen_detail", "Paiting Road Markings");

        this.track.Load();
        this.LogGenStage("Load Track");

        Msg.Trigger("msg.on_campaign_gen_detail", "Test Driving The Track");

        yield return this.roadCr.UpdateRoadAsync(this.gameObject);
        this.LogGenStage("Update road async");

        Msg.Trigger("msg.on_campaign_gen_detail", "Taking Drone Photos");

        // IsGenerating is dropped before the objects-only flag, the same order as in the
        // single-kind coroutines.
        IsGenerating = false;
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);

        if (GameRuntime.GetBool(Const.GridEditorEnabled, false)) {
            Msg.Trigger("msg.on_ed_save_state");
        }
    }

    /// <summary>
    /// The body is empty, so stage logging costs only building each message string, such as the
    /// interpolated ones in OnDeleteObjectsOfType.
    /// </summary>
    private void LogGenStage(string msg) {
    }

    /// <summary>
    /// Returns at once while any generation holds the static IsGenerating flag; seed is passed
    /// through as forceSeed.
    /// </summary>
    public IEnumerator OnGenerateTrack(int seed = 0) {
        if (IsGenerating) {
            yield break;
        }

        yield return this.DoGenerateTrack(seed);
    }

    /// <summary>
    /// Same re-entry guard as OnGenerateTrack, around object generation only.
    /// </summary>
    private IEnumerator OnGenerateObjects() {
        if (IsGenerating) {
            yield break;
        }
        yield return this.DoGenerateObjects();
    }

    #region Generate placed assets

    /// <summary>
    /// Samples the road every 10 units and places a ramp where Vectors.AnglesBetween for the
    /// previous, current and next point exceeds 150 and noise at 1.7 times the wall noise scale
    /// exceeds 0.8. Only the first qualifying point of a run places a ramp; the 201st qualifying
    /// point after it resets the counter, so at most one ramp comes per 202 qualifying points.
    /// </summary>
    private IEnumerator GenerateRamps() {
        // The prefab is picked once per call, so all ramps in one pass share it.
        string prefab = UnityEngine.Random.value > 0.5f ? "Ramp01" : "Ramp02";
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(10f, trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.WallNoiseType);
        int curSequence = 0;
        int curPauseSequence = 0;

        for (int i = 1; i < trackPoints.Count - 1; i++) {
            Vector2 point = trackPoints[i];
            if (Vectors.AnglesBetween(trackPoints[i - 1], point, trackPoints[i + 1]) > 150
                && fn.GetNoise(point.x * this.Params.WallNoiseScale * 1.7f, point.y * this.Params.WallNoiseScale * 1.7f) > 0.8f) {
                if (curSequence++ < 1) {
                    curPauseSequence = 0;
                    // Lateral offset is road width times a random side times 0.1 to 0.75; with
                    // width 10 a ramp sits 1 to 7.5 units from the centre line on either side.
                    float x = roadCr.RoadWidth * (UnityEngine.Random.value > 0.5f ? 1 : -1) * UnityEngine.Random.Range(0.1f, 0.75f);

                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[i + 1] - point).normalized * (x);
                    // The prefab's up axis is turned along the road direction toward the next
                    // point.
                    Quaternion rotation = Quaternion.FromToRotation(UnityEngine.Vector3.up, trackPoints[i + 1] - point);
                    // Points within 40 units of the first sample are skipped, comparing squared
                    // distances against 1600; the run counter was already advanced, so this still
                    // counts as the run's one placement.
                    if (Vectors.QuickSqrMagnitude(spawnPoint, trackPoints[0]) <= 40 * 40) {
                        continue;
                    }
                    this.PlaceRamp(prefab, spawnPoint, rotation);
                } else if (curPauseSequence++ >= 200) {
                    curSequence = 0;
                }
            }
        }
    }

    /// <summary>
    /// Runs with about a 70% chance, since values above 0.7 exit immediately.
    /// </summary>
    private IEnumerator GenerateBarrels() {
        if (UnityEngine.Random.value > 0.7f) {
            yield break;
        }

        string prefab = "Barrel";

        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.ConeSpacing * 3f, trackPoints);
        // Fewer than 10 samples exits, because the loop skips four points at each end.
        if (trackPoints.Count < 10) {
            yield break;
        }

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ConeNoiseType);
        int curSequence = 0;
        int curPauseSequence = 0;

        // Integer Random.Range excludes the upper bound, so this is 1 to 9; the inclusive check
        // below lets a run place one more, for example a limit of 3 gives 4 barrels.
        int maxBarrelsPerTrack = UnityEngine.Random.Range(1, 10);

        List<Vector2> barrelSpawnPoint = new List<Vector2>();
        // Barrels sit 0.45 to 0.65 road widths from the centre line on a random side; that
        // distance is redrawn for each new run.
        float distFromEdge = roadCr.RoadWidth * (UnityEngine.Random.value > 0.5f ? 1 : -1) * UnityEngine.Random.Range(0.45f, 0.65f);

        for (int i = 4; i < trackPoints.Count - 4; i++) {
            Vector2 point = trackPoints[i];
            if (fn.GetNoise(point.x * this.Params.ConeNoiseScale * 1.5f, point.y * this.Params.ConeNoiseScale * 1.5f) > this.Params.ConeCellularFactor) {
                if (curSequence++ <= maxBarrelsPerTrack) {
                    curPauseSequence = 0;
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[i + 1] - point).normalized
                        * (distFromEdge);
                    barrelSpawnPoint.Add(spawnPoint);
                } else if (curPauseSequence++ >= 150) {
                    curSequence = 0;
                    distFromEdge = roadCr.RoadWidth * (UnityEngine.Random.value > 0.5f ? 1 : -1) * UnityEngine.Random.Range(0.45f, 0.65f);
                }
            }
        }

        if (barrelSpawnPoint.Count > 0) {
            // Barrels are placed without collision checks.
            yield return this.PlaceObjects(barrelSpawnPoint, prefab, doCollisionChecks: false);
        }
    }

    /// <summary>
    /// Water puddles use ice prefabs on snow ground and rain prefabs elsewhere; any puddle may
    /// instead become oil, at most twice per pass.
    /// </summary>
    private IEnumerator GeneratePuddles() {
        string[] prefabsOil = new[] { "PuddleOil01", "PuddleOil02", "PuddleOil03" };
        string[] prefabsWater;
        if (this.track.Data.GroundSurface == TrackData.Surface.Snow) {
            prefabsWater = new[] { "PuddleIce01", "PuddleIce02" };
        } else {
            prefabsWater = new[] { "RainPuddle01", "RainPuddle02" };
        }

        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.WallSpacing, trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.WallNoiseType);
        int oilsMax = 2;
        // Oil chance starts between 0 and 0.5 and halves after each oil puddle: 0.4 gives 0.4 for
        // the first oil and 0.2 for the second.
        float oilSpawnChance = UnityEngine.Random.value * 0.5f;
        float noiseFloor = UnityEngine.Random.value;

        int curSequence = 0;
        int curPauseSequence = 0;

        for (int i = 1; i < trackPoints.Count - 1; i++) {
            Vector2 point = trackPoints[i];
            if (fn.GetNoise(point.x * this.Params.WallNoiseScale * 1.7f, point.y * this.Params.WallNoiseScale * 1.7f) > 0.6f) {
                // One puddle per run; the counter resets on the 31st qualifying point after it, so
                // puddles are spread apart along the road.
                if (curSequence++ < 1) {
                    curPauseSequence = 0;
                    // Offset 0.05 to 0.5 road widths from the centre line on a random side, with a
                    // random whole-degree spin.
                    float distFromEdge = roadCr.RoadWidth * (UnityEngine.Random.value > 0.5f ? 1 : -1) * UnityEngine.Random.Range(0.05f, 0.5f);
                    Quaternion rot = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
                    string prefab = MiscUtils.RandomFrom(prefabsWater);
                    if (oilsMax > 0 && UnityEngine.Random.value < oilSpawnChance) {
                        oilsMax--;
                        oilSpawnChance *= 0.5f;
                        prefab = MiscUtils.RandomFrom(prefabsOil);
                    }
                    Vector2 spawnPos = point + Vector2.Perpendicular(trackPoints[i + 1] - point).normalized * (distFromEdge);
                    // Like ramps, puddles within 40 units of the first sample are skipped, squared
                    // distance against 1600.
                    if (Vectors.QuickSqrMagnitude(spawnPos, trackPoints[0]) <= 40 * 40) {
                        continue;
                    }
                    this.PlacePuddle(prefab, spawnPos, rot);
                } else if (curPauseSequence++ >= 30) {
                    curSequence = 0;
                }
            }
        }
    }

    /// <summary>
    /// Lays a coarse grid over the road bounds, jitters each cell point by ForestPositionRand and
    /// keeps it with probability chance; PlaceTemplateGroups then decides which points actually get
    /// a group.
    /// </summary>
    private IEnumerator GenerateTemplateGroups(float chance) {
        Bounds trackBounds = this.roadCr.TrackBounds;
        // With enlarge at 1 the grid covers exactly the road bounds.
        float enlarge = 1f;
        List<Vector2> templatePoints = new List<Vector2>();
        // The step is a fifth of the half-size, at least 50. Example: extents.x of 400 gives steps
        // of 80 and 10 columns across the 800-unit width; extents of 100 would give 20, raised to
        // 50.
        float stepX = trackBounds.extents.x / 5f;
        float stepY = trackBounds.extents.y / 5f;
        stepX = Mathf.Max(stepX, 50f);
        stepY = Mathf.Max(stepY, 50f);

        for (float x = trackBounds.min.x * enlarge; x < trackBounds.max.x * enlarge; x += stepX) {
            for (float y = trackBounds.min.y * enlarge; y < trackBounds.max.y * enlarge; y += stepY) {
                float noiseX = x + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);
                float noiseY = y + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);

                if (UnityEngine.Random.value < chance) {
                    templatePoints.Add(new Vector2(noiseX, noiseY));
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }

        yield return this.PlaceTemplateGroups(templatePoints);
    }

    /// <summary>
    /// Walks sampled road points, starts runs where noise exceeds WallCellularFactor, and places
    /// walls offset from the road by road width times direction times WallDistanceModifier. Runs
    /// end on large gaps or sharp turns, and after a run fills, MinPauseBetweenWallSequence
    /// qualifying points must pass before a new one starts.
    /// </summary>
    private IEnumerator GenerateWalls(int direction = 1) {
        string prefab = this.wallPrefabs[UnityEngine.Random.Range(0, this.wallPrefabs.Length)];
        List<Vector2> trackPoints = new List<Vector2>();
        float spacing = this.Params.WallSpacing;
        float minDist = this.Params.WallGapDistance;
        float maxDist = this.Params.WallGapDistanceMax;
        float distanceModifier = this.Params.WallDistanceModifier;
        // "Wall07" uses a quarter of the spacing and gap limits, so it is laid four times as
        // densely.
        if (prefab == "Wall07") {
            spacing *= 0.25f;
            minDist *= 0.25f;
            maxDist *= 0.25f;
        }
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(spacing, trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.WallNoiseType);
        int curSequence = 0;
        int curPauseSequence = 0;

        // The upper bound is raised by one because integer Random.Range excludes it, making
        // MaxWallSequenceMax itself reachable.
        int maxWallSequence = UnityEngine.Random.Range(this.Params.MaxWallSequenceMin, this.Params.MaxWallSequenceMax + 1);

        // prevPoint starts at the first sample, so that sample is at distance 0 and is skipped
        // whenever WallGapDistance is above zero.
        Vector2 prevPoint = trackPoints[0];
        float prevAngle = -1;

        int i = 0;
        foreach (var point in trackPoints) {
            // i is one ahead of the current index, so the direction target (i + 1) is the sample
            // two places ahead, wrapping to the start near the end of the list.
            i++;

            // Samples closer than the minimum gap to the last accepted point are skipped without
            // touching the counters.
            if (Vector2.Distance(point, prevPoint) < minDist) {
                continue;
            }
            if (Vector2.Distance(point, prevPoint) > maxDist) {
                // Setting the counter to its limit lets at most one more wall through the
                // inclusive check below before the pause phase begins.
                curSequence = maxWallSequence;
            }
            prevPoint = point;
            if (fn.GetNoise(point.x * this.Params.WallNoiseScale, point.y * this.Params.WallNoiseScale) > this.Params.WallCellularFactor) {
                // The inclusive comparison allows maxWallSequence + 1 walls per run; a limit of 3
                // places four walls, for counter values 0 to 3.
                if (curSequence++ <= maxWallSequence) {
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * roadCr.RoadWidth * direction * distanceModifier;

                    // The rotation points the wall's up axis from the spawn point back toward the
                    // road.
                    Quaternion rot = Quaternion.FromToRotation(UnityEngine.Vector3.up, point - spawnPoint);

                    // -1 is the marker for no previous wall; the first wall of a run takes its own
                    // angle, so its difference check passes.
                    if (Mathf.Approximately(prevAngle, -1f)) {
                        prevAngle = rot.eulerAngles.z;
                    }
                    // Angles are compared as raw eulerAngles.z values in [0, 360), so 350 followed
                    // by 10 counts as a 340-degree difference.
                    if (Mathf.Abs(prevAngle - rot.eulerAngles.z) > this.Params.WallMaxAngleDiff) {
                        // We are breaking significantly, putting a bigger gap.
                        curSequence = maxWallSequence;
                        prevAngle = -1f;
                        continue;
                    }

                    // PlaceWall may remove the wall again right away; prevAngle and the pause
                    // counter below are updated either way.
                    this.PlaceWall(prefab, spawnPoint, rot);

                    if (FrameTimer.HasToYield()) {
                        yield return null;
                    }

                    prevAngle = rot.eulerAngles.z;
                    curPauseSequence = 0;
                } else {
                    // The pause counter only advances on noise-passing samples after a run is
                    // full, not on every sample.
                    curPauseSequence++;
                    if (curPauseSequence >= this.Params.MinPauseBetweenWallSequence) {
                        curSequence = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every lamp uses the same "StreetLamp01" prefab.
    /// </summary>
    private void PlaceLamp(Vector2 point, Quaternion rot) {
        string prefab = "StreetLamp01";
        this.objectEditor.AddInLocation(prefab, point, rot);
    }

    private void PlacePuddle(string prefab, Vector2 point, Quaternion rot) {
        this.objectEditor.AddInLocation(prefab, point, rot);
    }

    /// <summary>
    /// Places one ramp and, with a 25% chance, a second ramp 1.5 units along the first one's local
    /// right axis with the same rotation.
    /// </summary>
    private void PlaceRamp(string prefab, Vector2 point, Quaternion rot) {
        var gameObject = this.objectEditor.AddInLocation(prefab, point, rot);

        if (UnityEngine.Random.value <= 0.75f) {
            return;
        }

        Vector2 spawnPoint = point + (Vector2) gameObject.transform.right * 1.5f;
        this.objectEditor.AddInLocation(prefab, spawnPoint, rot);
    }

    /// <summary>
    /// Places a wall, then removes it when its collider box overlaps another wall whose bounds
    /// centre lies within 3 units, or overlaps the racetrack, a TrackCheckpoint or the finish.
    /// </summary>
    private void PlaceWall(string prefab, Vector2 point, Quaternion rot) {
        var gameObject = this.objectEditor.AddInLocation(prefab, point, rot);
        var collider = gameObject.GetComponent<Collider>();
        var rect = collider.bounds;

        // The box uses the collider's world-space bounds extents together with the wall's local
        // rotation.
        Collider[] colliders = Physics.OverlapBox(rect.center, rect.extents, gameObject.transform.localRotation);
        foreach (var col in colliders) {
            if (col.CompareTag("Wall") && col != collider) {
                // The Vector3 centres convert to Vector2, so the 3-unit test ignores z.
                if (Vector2.Distance(col.bounds.center, collider.bounds.center) < 3) {
                    this.objectEditor.Remove(gameObject, removeSpecialMarkers: false);
                }
            } else if (col.CompareTag("Racetrack") || col.GetComponent("TrackCheckpoint") || col.CompareTag("Finish")) {
                this.objectEditor.Remove(gameObject, removeSpecialMarkers: false);
            }
        }
    }

    /// <summary>
    /// House count comes from [MinHouses, MaxHouses), the upper bound excluded; on tarmac it is
    /// multiplied by 5 to 9, so 10 becomes 50 to 90. Houses sit at random path samples, offset
    /// sideways from the centre line.
    /// </summary>
    private IEnumerator GenerateHouses() {
        int houseCount = UnityEngine.Random.Range(this.Params.MinHouses, this.Params.MaxHouses);
        bool isTarmac = this.track.Data.GroundSurface == TrackData.Surface.Tarmac;
        string[] prefabs;
        if (isTarmac) {
            prefabs = new[] { "CityBuilding01", "CityBuilding02", "CityBuilding03", "CityBuilding04", "Vault01", "SolarPanels01" };
            houseCount *= UnityEngine.Random.Range(5, 10);
        } else {
            if (this.track.Data.GroundSurface == TrackData.Surface.Snow) {
                prefabs = new[] { "Building01", "Building02", "Building03", "Building04" };
            } else {
                prefabs = new[] { "Building01", "Building02", "Building03", "Building04", "Building05", "Building06", "Building07",
                "Building08", "Building09", "Building10", "Building11", "SolarPanels01", "Silo01", "Vault01" };
            }
        }

        List<Vector2> points = new List<Vector2>();
        // Samples come from pc.path rather than the road creator's curve path, 10 units apart.
        yield return this.pc.path.CalculateEvenlySpacedPointsAsync(10f, points);

        for (int i = 0; i < houseCount; i++) {
            int index = UnityEngine.Random.Range(0, points.Count);
            Quaternion rot = Quaternion.identity;
            Vector2 point = points[index];
            Vector2 dir = Vector2.Perpendicular(points[(index + 1) % points.Count] - point).normalized;
            // Offset is half the road width times a factor from MinHouseDist to MaxHouseDist on a
            // random side; width 10 and factor 3 put a house 15 units from the centre. Mathf.Sign
            // gives 1 for zero, so a value of exactly 0.5 selects the positive side.
            point = point + dir * this.roadCr.RoadWidth / 2f * UnityEngine.Random.Range(this.Params.MinHouseDist, this.Params.MaxHouseDist) *
                Mathf.Sign(UnityEngine.Random.value - 0.5f);
            // Off tarmac a house faces the road; on tarmac it keeps identity rotation.
            if (!isTarmac) {
                rot = Quaternion.FromToRotation(UnityEngine.Vector3.up, points[index] - point);
            }
            // The first house and every 200th after take the coroutine path, which can yield a
            // frame; the others are placed synchronously.
            if (i % 200 == 0) {
                yield return this.PlaceHouse(prefabs[UnityEngine.Random.Range(0, prefabs.Length)], point, rot, i, isTarmac);
            } else {
                this.PlaceHouseSync(prefabs[UnityEngine.Random.Range(0, prefabs.Length)], point, rot, isTarmac);
            }
        }
    }

    /// <summary>
    /// Samples a grid of ForestStep over the road bounds, jitters each point and keeps it where a
    /// random draw falls under RockProbability and forest-style noise exceeds RockCellularFactor;
    /// PlaceRocks then filters by distance to the road.
    /// </summary>
    private IEnumerator GenerateRocks() {
        // Generating rocks.
        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ForestNoiseType);

        Bounds trackBounds = this.roadCr.TrackBounds;
        float enlarge = 1f;
        List<Vector2> rockPoints = new List<Vector2>();
        for (float x = trackBounds.min.x * enlarge; x < trackBounds.max.x * enlarge; x += this.Params.ForestStep) {
            for (float y = trackBounds.min.y * enlarge; y < trackBounds.max.y * enlarge; y += this.Params.ForestStep) {
                float noiseX = x + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);
                float noiseY = y + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);

                if (UnityEngine.Random.value < this.Params.RockProbability && fn.GetNoise(noiseX * this.Params.ForestNoiseScale,
                    noiseY * this.Params.ForestNoiseScale) > this.Params.RockCellularFactor) {
                    rockPoints.Add(new Vector2(noiseX, noiseY));
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }

        yield return this.PlaceRocks(rockPoints);
    }

    /// <summary>
    /// Picks the ground surface and an optional second blended ground layer from the track editor
    /// menu items.
    /// </summary>
    private void SetGroundType() {
        var groundSprites = GameResources.Instance.GetTrackMenuItems("ground_type");
        var groundSprites2 = GameResources.Instance.GetTrackMenuItems("ground_type_2");
        var usableSprites = new List<TrackMenuItemData>();
        foreach (var itemData in groundSprites) {
            // With a forced ground surface, items whose ClickEventValue differs from the forced
            // name are skipped before the road-based filter.
            if (this.Params.ForceGroundSurface) {
                if (this.Params.ForcedGroundSurface.ToString() != itemData.ClickEventValue) {
                    continue;
                }
                usableSprites.Add(itemData);
            }
            // Road-based filter: a Snow road admits only Snow ground, a Gravel road admits any
            // ground except Tarmac, and other roads admit everything.
            switch (this.track.Data.RoadSurface) {
                case TrackData.Surface.Snow:
                    if (itemData.ClickEventValue == "Snow") {
                        usableSprites.Add(itemData);
                    }
                    break;
                case TrackData.Surface.Gravel: {
                        if (itemData.ClickEventValue != "Tarmac") {
                            usableSprites.Add(itemData);
                        }
                        break;
                    }
                default:
                    usableSprites.Add(itemData);
                    break;
            }
        }
        groundSprites = usableSprites;
        // At least one item must pass the filters, because the pick indexes the filtered list
        // directly.
        var data = groundSprites[UnityEngine.Random.Range(0, groundSprites.Count)];
        this.track.Data.GroundSpriteName = data.Image.Replace("Images/TrackEditor/Ground/", "");
        // ClickEventValue must spell a TrackData.Surface member name for Enum.Parse to succeed.
        this.track.Data.GroundSurface = (TrackData.Surface) Enum.Parse(typeof(TrackData.Surface), data.ClickEventValue);

        var data2 = groundSprites2[UnityEngine.Random.Range(0, groundSprites2.Count)];
        // Only items whose ClickEvent is "msg.on_ed_ground2_set" add a second layer, with blend 0
        // to 0.4 and noise scale 0.0005 to 0.02; any other pick clears the layer.
        if (data2.ClickEvent == "msg.on_ed_ground2_set") {
            this.track.Data.GroundSprite2Name = data2.Image.Replace("Images/TrackEditor/Ground/", "");
            this.track.Data.GroundSprite2Blend = UnityEngine.Random.Range(0f, 0.4f);
            this.track.Data.GroundSprite2NoiseScale = UnityEngine.Random.Range(0.0005f, 0.02f);
        } else {
            this.track.Data.GroundSprite2Name = null;
            this.track.Data.GroundSprite2Blend = 0f;
            this.track.Data.GroundSprite2NoiseScale = 0f;
        }
    }

    /// <summary>
    /// Picks the road sprite and surface, optionally limited to a forced road surface, and steers
    /// the pick toward a road that the forced ground can pair with in SetGroundType.
    /// </summary>
    private void SetTrackType() {
        var trackSprites = GameResources.Instance.GetTrackMenuItems("track");

        if (this.Params.ForceTrackSurface) {
            trackSprites = trackSprites.Where(t => t.ClickEventValue == this.Params.ForcedTrackSurface.ToString()).ToList();
        }

        var data = trackSprites[UnityEngine.Random.Range(0, trackSprites.Count)];

        // Forced Tarmac ground needs a Tarmac road, because Snow roads admit only Snow ground and
        // Gravel roads exclude Tarmac ground; up to 50 re-picks, after which the last pick stands.
        if (this.Params.ForceGroundSurface && this.Params.ForcedGroundSurface == TrackData.Surface.Tarmac) {
            int attempts = 50;
            while (data.ClickEventValue != "Tarmac" && attempts-- > 0) {
                data = trackSprites[UnityEngine.Random.Range(0, trackSprites.Count)];
            }
        } else if (this.Params.ForceGroundSurface && this.Params.ForcedGroundSurface != TrackData.Surface.Snow) {
            int attempts = 50;
            while (data.ClickEventValue == "Snow" && attempts-- > 0) {
                data = trackSprites[UnityEngine.Random.Range(0, trackSprites.Count)];
            }
        }

        // The path prefix is stripped so only the sprite's own name is stored.
        this.track.Data.RoadSpriteName = data.Image.Replace("Images/TrackEditor/Track/", "");
        this.track.Data.RoadSurface = (TrackData.Surface) Enum.Parse(typeof(TrackData.Surface), data.ClickEventValue);
    }

    /// <summary>
    /// Grid of ForestStep over the road bounds, jittered by ForestPositionRand and kept where noise
    /// exceeds ForestCellularFactor; PlaceForests then applies distance and spacing rules.
    /// </summary>
    private IEnumerator GenerateForests() {
        var fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ForestNoiseType);

        Bounds trackBounds = this.roadCr.TrackBounds;
        float enlarge = 1f;
        List<Vector2> treePoints = new List<Vector2>();
        for (float x = trackBounds.min.x * enlarge; x < trackBounds.max.x * enlarge; x += this.Params.ForestStep) {
            for (float y = trackBounds.min.y * enlarge; y < trackBounds.max.y * enlarge; y += this.Params.ForestStep) {
                float noiseX = x + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);
                float noiseY = y + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);
                if (fn.GetNoise(noiseX * this.Params.ForestNoiseScale, noiseY * this.Params.ForestNoiseScale)
                    > this.Params.ForestCellularFactor) {
                    treePoints.Add(new Vector2(noiseX, noiseY));
                }
                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }

        yield return this.PlaceForests(treePoints, false);
    }

    /// <summary>
    /// Same sampling as GenerateForests, but each forest also gets a city tile and stricter track
    /// clearance in PlaceForests.
    /// </summary>
    private IEnumerator GenerateCityTrees() {
        var fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ForestNoiseType);

        Bounds trackBounds = this.roadCr.TrackBounds;
        float enlarge = 1f;
        List<Vector2> treePoints = new List<Vector2>();
        float step = this.Params.ForestStep;
        for (float x = trackBounds.min.x * enlarge; x < trackBounds.max.x * enlarge; x += step) {
            for (float y = trackBounds.min.y * enlarge; y < trackBounds.max.y * enlarge; y += step) {
                float noiseX = x + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);
                float noiseY = y + UnityEngine.Random.Range(-this.Params.ForestPositionRand, this.Params.ForestPositionRand);
                if (fn.GetNoise(noiseX * this.Params.ForestNoiseScale, noiseY * this.Params.ForestNoiseScale)
                    > this.Params.ForestCellularFactor) {
                    treePoints.Add(new Vector2(noiseX, noiseY));
                }
                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }

        yield return this.PlaceForests(treePoints, placeCityTile: true);
    }

    /// <summary>
    /// Same grid sampling as forests, driven by the Flower step, jitter, noise scale and threshold
    /// params.
    /// </summary>
    private IEnumerator GenerateFlowers() {
        var fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ForestNoiseType);

        Bounds trackBounds = this.roadCr.TrackBounds;
        float enlarge = 1f;
        List<Vector2> flPoints = new List<Vector2>();
        for (float x = trackBounds.min.x * enlarge; x < trackBounds.max.x * enlarge; x += this.Params.FlowerStep) {
            for (float y = trackBounds.min.y * enlarge; y < trackBounds.max.y * enlarge; y += this.Params.FlowerStep) {
                float noiseX = x + UnityEngine.Random.Range(-this.Params.FlowerPositionRand, this.Params.FlowerPositionRand);
                float noiseY = y + UnityEngine.Random.Range(-this.Params.FlowerPositionRand, this.Params.FlowerPositionRand);
                if (fn.GetNoise(noiseX * this.Params.FlowerNoiseScale, noiseY * this.Params.FlowerNoiseScale)
                    > this.Params.FlowerCellularFactor) {
                    flPoints.Add(new Vector2(noiseX, noiseY));
                }
                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }

        yield return PlaceFlowers(flPoints);
    }

    /// <summary>
    /// Samples the road every LampSpacing and places lamps in runs where noise exceeds
    /// LampCellularFactor, using only every other sample. Lamps sit 0.6 road widths (1.2 times half
    /// the width) from the centre line on the side given by direction.
    /// </summary>
    private IEnumerator GenerateStreetLamps(int direction = 1) {
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.LampSpacing,
                              trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.LampNoiseType);
        List<Vector2> lampPoints = new List<Vector2>();
        int curSequence = 0;
        int curPauseSequence = 0;
        int i = 0;
        // One limit per pass; the inclusive check below lets a run hold maxObSequence + 1 lamps.
        int maxObSequence = UnityEngine.Random.Range(this.Params.MaxLampSequenceMin, this.Params.MaxLampSequenceMax + 1);

        foreach (var point in trackPoints) {
            i++;
            // i is incremented first, so i % 2 == 0 selects the samples at odd list indexes 1, 3,
            // 5 and so on.
            if (fn.GetNoise(point.x * this.Params.LampNoiseScale, point.y * this.Params.LampNoiseScale) > this.Params.LampCellularFactor && i % 2 == 0) {
                if (curSequence++ <= maxObSequence) {
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * 1.2f * roadCr.RoadWidth / 2f * direction;

                    lampPoints.Add(spawnPoint);
                    Quaternion rot = Quaternion.identity;
                    // fuUnity adds 180 degrees for direction 1, so lamps on opposite sides face
                    // opposite ways.
                    int fuUnity = direction == -1 ? 0 : 180;
                    // Lamps are turned 90 degrees off the direction toward a later sample; near
                    // the end of the list the previous sample is used with -90 degrees instead.
                    if (i < trackPoints.Count - 1) {
                        rot = Quaternion.FromToRotation(UnityEngine.Vector3.up, trackPoints[i + 1] - point);
                        rot = Quaternion.Euler(0, 0, rot.eulerAngles.z + 90f + fuUnity);
                    } else {
                        rot = Quaternion.FromToRotation(UnityEngine.Vector3.up, trackPoints[i - 1] - point);
                        rot = Quaternion.Euler(0, 0, rot.eulerAngles.z - 90f + fuUnity);
                    }

                    this.PlaceLamp(spawnPoint, rot);
                    curPauseSequence = 0;
                } else {
                    curPauseSequence++;
                    if (curPauseSequence >= this.Params.MinPauseBetweenLampSequence) {
                        curSequence = 0;
                    }
                }
            }
            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Tires are placed where noise falls below TireNoiseFloor, the opposite end of the noise range
    /// from cones. Each run starts by choosing one or two rows, and the rows go into separate lists
    /// so PlaceTires can colour them differently.
    /// </summary>
    private IEnumerator GenerateTires(int direction) {
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.ConeSpacing,
                              trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ConeNoiseType);

        List<Vector2> tire1RowPoints = new List<Vector2>();
        List<Vector2> tire2RowPoints = new List<Vector2>();
        int curSequence = 0;
        int curPauseSequence = 0;
        int i = 0;
        int maxConeSequence = UnityEngine.Random.Range(this.Params.MaxTireSequenceMin, this.Params.MaxTireSequenceMax + 1);

        int numRows = 1;
        foreach (var point in trackPoints) {
            if (fn.GetNoise(point.x * this.Params.ConeNoiseScale, point.y * this.Params.ConeNoiseScale) < this.Params.TireNoiseFloor) {
                if (curSequence == 0) {
                    // Integer Random.Range(1, 3) yields 1 or 2.
                    numRows = UnityEngine.Random.Range(1, 3);
                }
                if (curSequence++ <= maxConeSequence) {
                    // Single-row tires sit 0.65 road widths from the centre line; a double row
                    // adds a second tire at 0.7 widths, stored right after the first so the list
                    // holds inner/outer pairs.
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * 1.3f * roadCr.RoadWidth / 2f * direction;

                    if (numRows == 1) {
                        tire1RowPoints.Add(spawnPoint);
                    } else {
                        tire2RowPoints.Add(spawnPoint);
                        spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * 1.4f * roadCr.RoadWidth / 2f * direction;

                        tire2RowPoints.Add(spawnPoint);
                    }

                    curPauseSequence = 0;
                } else {
                    curPauseSequence++;
                    if (curPauseSequence >= this.Params.MinPauseBetweenTireSequence) {
                        curSequence = 0;
                    }
                }
            }
            // i is incremented at the end, so (i + 1) refers to the next sample.
            i++;
        }

        yield return this.PlaceTires(tire1RowPoints, rows: 1);
        yield return this.PlaceTires(tire2RowPoints, rows: 2);
    }

    /// <summary>
    /// Cones go right at the road edge (half the width) on every other sample where noise exceeds
    /// ConeCellularFactor, in runs of up to maxConeSequence + 1 with pauses between runs.
    /// </summary>
    private IEnumerator GenerateCones(int direction) {
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.ConeSpacing,
                              trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ConeNoiseType);

        List<Vector2> conePoints = new List<Vector2>();
        int curSequence = 0;
        int curPauseSequence = 0;
        int i = 0;
        int maxConeSequence = UnityEngine.Random.Range(this.Params.MaxConeSequenceMin, this.Params.MaxConeSequenceMax + 1);

        foreach (var point in trackPoints) {
            if (fn.GetNoise(point.x * this.Params.ConeNoiseScale, point.y * this.Params.ConeNoiseScale) > this.Params.ConeCellularFactor && i % 2 == 0) {
                if (curSequence++ <= maxConeSequence) {
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * roadCr.RoadWidth / 2f * direction;

                    conePoints.Add(spawnPoint);

                    curPauseSequence = 0;
                } else {
                    curPauseSequence++;
                    if (curPauseSequence >= this.Params.MinPauseBetweenConeSequence) {
                        curSequence = 0;
                    }
                }
            }
            i++;
        }

        yield return this.PlaceCones(conePoints);
    }

    /// <summary>
    /// Bushes draw their own spacing (0.5 to 2.5), run length (10 to 29), distance (1.1 to 3 times
    /// half the width) and noise cutoff (0 to 0.5) per pass, while reusing the cone noise type,
    /// scale and pause param.
    /// </summary>
    private IEnumerator GenerateBushes(int direction) {
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(UnityEngine.Random.Range(0.5f, 2.5f),
                              trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ConeNoiseType);

        List<Vector2> bushPoints = new List<Vector2>();
        int curSequence = 0;
        int curPauseSequence = 0;
        int i = 0;
        int maxConeSequence = UnityEngine.Random.Range(10, 30);
        float distanceMultiplier = UnityEngine.Random.Range(1.1f, 3f);
        float noiseCutOff = UnityEngine.Random.Range(0f, 0.5f);

        foreach (var point in trackPoints) {
            if (fn.GetNoise(point.x * this.Params.ConeNoiseScale, point.y * this.Params.ConeNoiseScale) > noiseCutOff) {
                if (curSequence++ <= maxConeSequence) {
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * roadCr.RoadWidth / 2f * direction * distanceMultiplier;

                    bushPoints.Add(spawnPoint);

                    curPauseSequence = 0;
                } else {
                    curPauseSequence++;
                    if (curPauseSequence >= this.Params.MinPauseBetweenConeSequence) {
                        curSequence = 0;
                    }
                }
            }
            i++;
        }

        string[] prefabs = {
            "Bush01", "Bush02", "Bush03", "Bush04", "Bush05", "Bush06"
        };

        // One bush prefab is picked for the whole pass, and placement runs with collision checks
        // against walls, trees and the track.
        yield return this.PlaceObjects(bushPoints, Arrays.RandomFrom(prefabs), doCollisionChecks: true);
    }
    /// <summary>
    /// A single noise sample per point decides between a cone (above ConeCellularFactor, even i
    /// only) and a tire (below TireNoiseFloor); points in between get nothing. Cones and tires keep
    /// separate run and pause counters, so their runs are independent.
    /// </summary>
    private IEnumerator GenerateConesAndTires(int direction = 1) {
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.ConeSpacing,
                              trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ConeNoiseType);

        List<Vector2> conePoints = new List<Vector2>();
        List<Vector2> tire1RowPoints = new List<Vector2>();
        List<Vector2> tire2RowPoints = new List<Vector2>();

        int curSequence = 0;
        int curPauseSequence = 0;
        int curTireSequence = 0;
        int curPauseTireSequence = 0;
        int i = 0;
        int maxConeSequence = UnityEngine.Random.Range(this.Params.MaxConeSequenceMin, this.Params.MaxConeSequenceMax + 1);
        int maxTireSequence = UnityEngine.Random.Range(this.Params.MaxTireSequenceMin, this.Params.MaxTireSequenceMax + 1);

        int numRows = 1;
        foreach (var point in trackPoints) {
            float noise = fn.GetNoise(point.x * this.Params.ConeNoiseScale, point.y * this.Params.ConeNoiseScale);
            if (noise > this.Params.ConeCellularFactor) {
                // Odd-index samples above the cone threshold neither place a cone nor advance the
                // cone counters.
                if (i % 2 == 0) {

                    if (curSequence++ <= maxConeSequence) {
                        Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                            * roadCr.RoadWidth / 2f * direction;

                        conePoints.Add(spawnPoint);

                        curPauseSequence = 0;
                    } else {
                        curPauseSequence++;
                        if (curPauseSequence >= this.Params.MinPauseBetweenConeSequence) {
                            curSequence = 0;
                        }
                    }
                }
            } else if (noise < this.Params.TireNoiseFloor) {
                if (curTireSequence == 0) {
                    numRows = UnityEngine.Random.Range(1, 3);
                }
                if (curTireSequence++ <= maxTireSequence) {
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * 1.3f * roadCr.RoadWidth / 2f * direction;

                    if (numRows == 1) {
                        tire1RowPoints.Add(spawnPoint);
                    } else {
                        tire2RowPoints.Add(spawnPoint);
                        spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * 1.4f * roadCr.RoadWidth / 2f * direction;

                        tire2RowPoints.Add(spawnPoint);
                    }

                    curPauseTireSequence = 0;
                } else {
                    curPauseTireSequence++;
                    if (curPauseTireSequence >= this.Params.MinPauseBetweenTireSequence) {
                        curTireSequence = 0;
                    }
                }
            }
            i++;
        }

        // Direction 1 is reported as "On The Left", any other value as "On The Right".
        string msgLeftRight = direction == 1 ? "On The Left" : "On The Right";

        Msg.Trigger("msg.on_campaign_gen_detail", "Aligning Cones " + msgLeftRight);

        yield return this.PlaceCones(conePoints);

        Msg.Trigger("msg.on_campaign_gen_detail", "Placing Tires " + msgLeftRight);

        yield return this.PlaceTires(tire1RowPoints, rows: 1);
        yield return this.PlaceTires(tire2RowPoints, rows: 2);
    }

    /// <summary>
    /// Places crowd circles 0.75 road widths from the centre line in runs where noise exceeds
    /// ObserverCellularFactor.
    /// </summary>
    private IEnumerator GeneratePedestrians(int direction = 1) {
        List<Vector2> trackPoints = new List<Vector2>();
        yield return this.roadCr.CurvePath.CalculateEvenlySpacedPointsAsync(this.Params.ObserverSpacing,
                              trackPoints);

        FastNoise fn = new FastNoise(UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue));
        fn.SetNoiseType(this.Params.ObserverNoiseType);

        List<Vector2> conePoints = new List<Vector2>();
        int curSequence = 0;
        int curPauseSequence = 0;
        int i = 0;
        int maxObSequence;
        foreach (var point in trackPoints) {
            // The run limit is redrawn on every sample rather than once per pass, so the end of a
            // run depends on the draw at each point.
            maxObSequence = UnityEngine.Random.Range(this.Params.MaxObserverSequenceMin, this.Params.MaxObserverSequenceMax + 1);
            if (fn.GetNoise(point.x * this.Params.ObserverNoiseScale, point.y * this.Params.ObserverNoiseScale) > this.Params.ObserverCellularFactor) {
                if (curSequence++ <= maxObSequence) {
                    Vector2 spawnPoint = point + Vector2.Perpendicular(trackPoints[(i + 1) % trackPoints.Count] - point).normalized
                        * roadCr.RoadWidth / 2f * 1.5f * direction;

                    conePoints.Add(spawnPoint);

                    curPauseSequence = 0;
                } else {
                    curPauseSequence++;
                    if (curPauseSequence >= this.Params.MinPauseBetweenObserverSequence) {
                        curSequence = 0;
                    }
                }
            }
            i++;
        }

        yield return this.PlaceObserverAreas(conePoints);
    }

    /// <summary>
    /// Crowd circles are added at identity rotation with no collision checks.
    /// </summary>
    private IEnumerator PlaceObserverAreas(List<Vector2> points) {
        foreach (var point in points) {
            this.objectEditor.AddInLocation("CrowdCircle", point, Quaternion.identity);

            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Off tarmac a house gets an extra 45 degrees with 15% chance and an extra 90 degrees with 30%
    /// chance; both can apply, giving 135. It is then checked against everything inside its
    /// combined collider bounds.
    /// </summary>
    private IEnumerator PlaceHouse(string prefab, Vector2 point, Quaternion rot, int iterator, bool isTarmac) {
        GameObject house = this.objectEditor.AddInLocation(prefab, point, rot);
        if (!isTarmac) {
            if ((UnityEngine.Random.value) < 0.15f) {
                house.transform.localRotation = Quaternion.Euler(
                    house.transform.localEulerAngles.x, house.transform.localEulerAngles.y,
                    house.transform.localEulerAngles.z + 45f);
            }
            if ((UnityEngine.Random.value) < 0.3f) {
                house.transform.localRotation = Quaternion.Euler(
                    house.transform.localEulerAngles.x, house.transform.localEulerAngles.y,
                    house.transform.localEulerAngles.z + 90f);
            }
        }

        if (FrameTimer.HasToYield()) {
            yield return null;
        }

        Collider[] cols = house.GetComponents<Collider>();
        // The house needs at least one collider on its root; all of them are merged into one box.
        Bounds b = cols[0].bounds;
        for (int i = 1; i < cols.Length; i++) {
            b.Encapsulate(cols[i].bounds);
        }
        // Bounds.Expand adds 1.3 to the size, so each extent grows by 0.65.
        b.Expand(1.3f);
        foreach (var col in Physics.OverlapBox(b.center, b.extents)) {
            // Touching the track, a checkpoint or the finish removes the new house; any other
            // non-ground object it touches is removed instead, so newer houses displace earlier
            // props.
            if (col.CompareTag("Racetrack") || col.GetComponent<TrackCheckpoint>() || col.CompareTag("Finish")) {
                this.objectEditor.Remove(house, removeSpecialMarkers: false);
            } else if (col.gameObject != house && !col.CompareTag("Ground")) {
                this.objectEditor.Remove(col.gameObject, removeSpecialMarkers: false);
            }
        }
    }

    /// <summary>
    /// Same placement and overlap rules as PlaceHouse, without the frame yield.
    /// </summary>
    private void PlaceHouseSync(string prefab, Vector2 point, Quaternion rot, bool isTarmac) {
        GameObject house = this.objectEditor.AddInLocation(prefab, point, rot);
        if (!isTarmac) {
            if ((UnityEngine.Random.value) < 0.15f) {
                house.transform.localRotation = Quaternion.Euler(
                    house.transform.localEulerAngles.x, house.transform.localEulerAngles.y,
                    house.transform.localEulerAngles.z + 45f);
            }
            if ((UnityEngine.Random.value) < 0.3f) {
                house.transform.localRotation = Quaternion.Euler(
                    house.transform.localEulerAngles.x, house.transform.localEulerAngles.y,
                    house.transform.localEulerAngles.z + 90f);
            }
        }

        Collider[] cols = house.GetComponents<Collider>();
        Bounds b = cols[0].bounds;
        for (int i = 1; i < cols.Length; i++) {
            b.Encapsulate(cols[i].bounds);
        }
        b.Expand(1.3f);
        foreach (var col in Physics.OverlapBox(b.center, b.extents)) {
            if (col.CompareTag("Racetrack") || col.GetComponent<TrackCheckpoint>() || col.CompareTag("Finish")) {
                this.objectEditor.Remove(house, removeSpecialMarkers: false);
            } else if (col.gameObject != house && !col.CompareTag("Ground")) {
                this.objectEditor.Remove(col.gameObject, removeSpecialMarkers: false);
            }
        }
    }

    /// <summary>
    /// Places one prefab type at every point with a random z rotation; the optional collision check
    /// runs after any frame yield.
    /// </summary>
    private IEnumerator PlaceObjects(List<Vector2> points, string type, bool doCollisionChecks = true) {
        foreach (var point in points) {
            var obPoint = this.objectEditor.AddInLocation(type, point, Quaternion.identity);
            obPoint.transform.localRotation = Quaternion.Euler(obPoint.transform.localEulerAngles.x, obPoint.transform.localEulerAngles.y,
                    UnityEngine.Random.Range(0f, 360f));

            if (FrameTimer.HasToYield()) {
                yield return null;
            }

            if (!doCollisionChecks) {
                continue;
            }


            this.DoCollisionCheck(obPoint, point);
        }
    }

    /// <summary>
    /// Tests a 0.1-radius sphere at the spawn point and removes the object if it touches a wall, a
    /// tree, the racetrack, a checkpoint or the finish.
    /// </summary>
    private void DoCollisionCheck(GameObject obPoint, Vector2 point) {
        foreach (var col in Physics.OverlapSphere(point, 0.1f)) {
            if (col.CompareTag("Wall") || col.CompareTag("Tree")) {
                this.objectEditor.Remove(obPoint, removeSpecialMarkers: false);
            } else if (col.CompareTag("Racetrack") || col.GetComponent("TrackCheckpoint") || col.CompareTag("Finish")) {
                this.objectEditor.Remove(obPoint, removeSpecialMarkers: false);
            }
        }
    }

    /// <summary>
    /// Cones are placed at identity rotation with no collision checks.
    /// </summary>
    private IEnumerator PlaceCones(List<Vector2> points) {
        foreach (var point in points) {
            this.objectEditor.AddInLocation("TrafficCone", point, Quaternion.identity);

            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Places at most one instance of each ground-compatible template. A point gets a random unused
    /// template, and only if the racetrack lies within the template's MaxDistanceToTrack plus its
    /// sphere radius. The new group clears other objects inside its radius, removing whole groups
    /// where it hits one, and is itself removed if the area holds the track or a checkpoint.
    /// </summary>
    private IEnumerator PlaceTemplateGroups(List<Vector2> points) {
        TrackData.Surface groundSurface = this.track.Data.GroundSurface;
        // The filtered templates are an unevaluated query, so Count() and the Where below run it
        // again on each point.
        var usablePrefabs = GameResources.Instance.ObjectGroupTemplates.Where(t => t.IsCompatibleWith(groundSurface));
        List<ObjectGroupTemplate> usedPrefabs = new List<ObjectGroupTemplate>();
        foreach (var point in points) {
            ObjectGroupTemplate prefab;

            // A count of zero means no template matches this ground at all.
            if (usablePrefabs.Count() == 0) {
                Debug.LogWarning("No usable track object group prefabs left!");
                break;
            }

            // Ordering by a fresh Random.value per element shuffles the unused templates;
            // FirstOrDefault gives null once every compatible template has been used.
            prefab = usablePrefabs.Where(t => !usedPrefabs.Contains(t)).OrderBy(t => UnityEngine.Random.value).FirstOrDefault();
            if (prefab == null) {
                Debug.LogWarningFormat("No more group template prefabs available!");
                break;
            }

            // The template asset's sphere collider defines its footprint, used both for the reach
            // test and for the clearance test.
            var col2 = prefab.GetComponent<SphereCollider>();
            bool closeEnough = false;
            foreach (var col in Physics.OverlapSphere(point, prefab.MaxDistanceToTrack + col2.radius)) {
                if (col && col.CompareTag("Racetrack")) {
                    closeEnough = true;
                    break;
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }

            if (!closeEnough) {
                continue;
            }

            var obPoint = this.objectEditor.AddInLocation(prefab.gameObject, point, Quaternion.identity);
            bool wasAdded = true;
            var obt = obPoint.GetComponent<ObjectGroupTemplate>();
            // Random rotation applies only to templates that allow it, and never on tarmac.
            if (obt.CanSetRandomRotation && groundSurface != TrackData.Surface.Tarmac) {
                obPoint.transform.localRotation = Quaternion.Euler(obPoint.transform.localEulerAngles.x, obPoint.transform.localEulerAngles.y,
                    UnityEngine.Random.Range(0f, 360f));
            }

            // Sync components of the new prefab right after the add.
            Physics.SyncTransforms();

            foreach (var col in Physics.OverlapSphere(point, col2.radius)) {
                // Null, inactive and ground colliders do not block or get removed.
                if (col == null || !col.gameObject.activeInHierarchy || col.CompareTag("Ground")) {
                    continue;
                }

                // Don't generate anything on top of the track, or collectibles and stuff.
                if (col.CompareTag("Racetrack") || col.gameObject.layer == LayerMask.NameToLayer("Checkpoint")) {
                    this.objectEditor.Remove(obPoint, removeSpecialMarkers: false);
                    wasAdded = false;
                    break;
                }

                GameObject colGo = col.gameObject;
                var otherObt = colGo.GetComponentInParent<ObjectGroupTemplate>();
                // Colliders belonging to the new group itself are skipped.
                if (otherObt == obt) {
                    continue;
                }

                // If that's a template group, remove entire parent.
                if (otherObt != null) {
                    this.objectEditor.Remove(otherObt.gameObject, removeSpecialMarkers: false);
                }
                // .. otherwise just the existing object.
                else {
                    this.objectEditor.Remove(colGo, removeSpecialMarkers: false);
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }

            // Doing the final collisions check.
            foreach (var obt2 in
                obPoint.GetComponentsInChildren<RemoveIfCollidesWithAnythingAtGeneration>()) {
                // Each marked child checks its own collisions and removes through the object
                // editor.
                obt2.CheckCollisionsAndRemove(this.objectEditor);
                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }

            // Only groups that survived the track and checkpoint test count as used, so a rejected
            // template stays available for later points.
            if (wasAdded) {
                usedPrefabs.Add(prefab);
            }
            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }
    }


    /// <summary>
    /// Dirt ground uses desert rocks, all other grounds regular rocks. A rock is added only where
    /// the racetrack lies within RockMaxDistToTrack / 2 and is removed again if the track lies
    /// within a random 4 to 6 units, so rocks end up in a band around the road; with 30 that band
    /// is about 4-6 to 15 units.
    /// </summary>
    private IEnumerator PlaceRocks(List<Vector2> points) {
        string[] prefabsGroup;
        if (this.track.Data.GroundSurface == TrackData.Surface.Dirt) {
            prefabsGroup = new[] { "RockDesert01", "RockDesert02" };
        } else {
            prefabsGroup = new[] { "Rock01", "Rock02", "Rock03", "Rock04" };
        }
        Func<float> minDistanceToTrack = () => {
            return UnityEngine.Random.Range(4, 6f);
        };
        foreach (var point in points) {
            bool closeEnough = false;
            foreach (var col in Physics.OverlapSphere(point, this.Params.RockMaxDistToTrack / 2f)) {
                if (col && col.CompareTag("Racetrack")) {
                    closeEnough = true;
                    break;
                }
            }
            if (closeEnough) {
                string prefab = prefabsGroup[UnityEngine.Random.Range(0, prefabsGroup.Length)];
                GameObject obPoint = this.objectEditor.AddInLocation(prefab, point, Quaternion.identity);
                obPoint.transform.localRotation = Quaternion.Euler(obPoint.transform.localEulerAngles.x, obPoint.transform.localEulerAngles.y,
                    UnityEngine.Random.Range(0f, 360f));

                foreach (var col in Physics.OverlapSphere(point, minDistanceToTrack())) {
                    if (col && col.CompareTag("Racetrack")) {
                        this.objectEditor.Remove(obPoint, removeSpecialMarkers: false);
                        break;
                    }
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Colours alternate through i % 2. With one row, i rises on every tire: red, blue, red and so
    /// on. With two rows, skip toggles per point, so i rises only on every other point, giving
    /// blue, red, red, blue, blue, red; each inner/outer pair gets two colours and the order flips
    /// from pair to pair.
    /// </summary>
    private IEnumerator PlaceTires(List<Vector2> points, int rows = 1) {
        int i = 0;

#pragma warning disable 0219
        bool skip = false;
#pragma warning restore 0219

        foreach (var point in points) {
            if (rows == 2) {
                skip = !skip;
            }
            if (!skip) {
                i++;
            }
            GameObject obPoint = this.objectEditor.AddInLocation(i % 2 == 0 ? "TireBlue" : "TireRed", point, Quaternion.identity);

            // A new tire is removed if a sphere of this radius at its point touches the racetrack
            // or any other tire.
            float tireR = 0.195f;
            foreach (var col in Physics.OverlapSphere(point, tireR)) {
                if (col.CompareTag("Racetrack") || col.CompareTag("Tire")) {
                    if (obPoint != col.gameObject) {
                        this.objectEditor.Remove(obPoint, removeSpecialMarkers: false);
                        break;
                    }
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// A forest is kept only where the racetrack lies within ForestMaxDistToTrack / 2 of the point.
    /// It is removed again if another Forest among the colliders in its radius has its centre
    /// closer than 1.5 radii, or if the track touches that radius; a city tile is added and removed
    /// along with it.
    /// </summary>
    private IEnumerator PlaceForests(List<Vector2> points, bool placeCityTile = false) {
        foreach (var point in points) {
            bool closeEnough = false;
            foreach (var col in Physics.OverlapSphere(point, this.Params.ForestMaxDistToTrack / 2f)) {
                if (col.CompareTag("Racetrack")) {
                    closeEnough = true;
                    break;
                }

                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }

            if (!closeEnough) {
                continue;
            }

            var forest = this.objectEditor.AddInLocation("Forest01", point, Quaternion.identity);

            GameObject forestTile = null;
            if (placeCityTile) {
                forestTile = this.objectEditor.AddInLocation("CityTreeSquare03", point, Quaternion.identity);
            }

            var forestCol = forest.GetComponent<SphereCollider>();
            bool isRemoved = false;
            foreach (var col in Physics.OverlapSphere(point, forestCol.radius)) {
                if (col != forestCol) {
                    var col2 = col.GetComponent<Forest>();
                    if (col2) {
                        if (Vector2.Distance(col2.transform.position, point) < forestCol.radius * 1.5f) {
                            this.objectEditor.Remove(forest, removeSpecialMarkers: false);
                            if (placeCityTile) {
                                this.objectEditor.Remove(forestTile, removeSpecialMarkers: false);
                            }
                            isRemoved = true;
                            break;
                        }
                    } else if (col.CompareTag("Racetrack")) {
                        this.objectEditor.Remove(forest, removeSpecialMarkers: false);
                        if (placeCityTile) {
                            this.objectEditor.Remove(forestTile, removeSpecialMarkers: false);
                        }
                        isRemoved = true;
                        break;
                    }
                }
                if (FrameTimer.HasToYield()) {
                    yield return null;
                }
            }

            // Forests with city tiles also need the track to stay clear of 1.4 radii, wider than
            // plain forests.
            if (placeCityTile && !isRemoved) {
                foreach (var col in Physics.OverlapSphere(point, forestCol.radius * 1.4f)) {
                    if (col.CompareTag("Racetrack")) {
                        this.objectEditor.Remove(forest, removeSpecialMarkers: false);
                        this.objectEditor.Remove(forestTile, removeSpecialMarkers: false);
                        break;
                    }

                    if (FrameTimer.HasToYield()) {
                        yield return null;
                    }
                }
            }
            if (FrameTimer.HasToYield()) {
                yield return null;
            }
            forestTile = null;
        }
    }

    /// <summary>
    /// Flowers reach the full FlowerMaxDistToTrack rather than half of it as forests do. A new
    /// circle is removed if it touches any forest, another flower circle closer than its radius, or
    /// the racetrack; the forest check comes first and also catches its own collider, should that
    /// carry a Forest.
    /// </summary>
    private IEnumerator PlaceFlowers(List<Vector2> points) {
        foreach (var point in points) {
            bool closeEnough = false;
            foreach (var col in Physics.OverlapSphere(point, this.Params.FlowerMaxDistToTrack)) {
                if (col.CompareTag("Racetrack")) {
                    closeEnough = true;
                    break;
                }
            }

            if (!closeEnough) {
                continue;
            }

            var fl = this.objectEditor.AddInLocation("FlowerCircle", point, Quaternion.identity);
            var flCol = fl.GetComponent<SphereCollider>();
            foreach (var col in Physics.OverlapSphere(point, flCol.radius)) {
                if (col.GetComponent<Forest>()) {
                    this.objectEditor.Remove(fl, removeSpecialMarkers: false);
                    break;
                }
                if (col != flCol) {
                    var col2 = col.GetComponent<Flowers>();
                    if (col2) {
                        if (Vector2.Distance(col2.transform.position, point) < flCol.radius) {
                            this.objectEditor.Remove(fl, removeSpecialMarkers: false);
                            break;
                        }
                    } else if (col.CompareTag("Racetrack")) {
                        this.objectEditor.Remove(fl, removeSpecialMarkers: false);
                        break;
                    }
                }
            }

            if (FrameTimer.HasToYield()) {
                yield return null;
            }
        }
    }

    #endregion Generate placed assets

    /// <summary>
    /// Subscription is paired with the unsubscribe in OnDisable, so the handler only receives
    /// actions while the component is enabled.
    /// </summary>
    private void OnEnable() {
        Msg.Subscribe<MsgObject>("msg.on_ed_action", this.OnEditorAction);
    }

    /// <summary>
    /// Stopping all coroutines can interrupt a generation mid-run before it clears its own flags,
    /// so the GameRuntime flags are reset here.
    /// </summary>
    private void OnDisable() {
        base.CancelInvoke();
        base.StopAllCoroutines();
        GameRuntime.SetParam(Const.IsGeneratingRoadOnly, false);
        GameRuntime.SetParam(Const.IsGenerating, false);
        GameRuntime.SetParam(Const.IsGeneratingObjectsOnly, false);
        GameRuntime.SetParam(Const.IsPreLoadingTrack, false);
        Msg.Unsubscribe<MsgObject>("msg.on_ed_action", this.OnEditorAction);
    }
}
