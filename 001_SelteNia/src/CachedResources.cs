/*
 * Keeps one long-lived instance that loads game content into in-memory dictionaries and answers
 * later lookups from them instead of reading disk or Resources again. The content covers factory,
 * custom and Workshop cars with their part textures, paint jobs, avatars, tracks with preview
 * images, and Steam avatars. Awake sets the static Instance and calls LoadEverything, which
 * creates the user data folders and starts one coroutine per content kind. Each coroutine clears
 * its own loaded flag, adds to a shared progress total and sets the flag again when done.
 * IsLoading stays true until every flag is set and no Steam mod download is running. The static
 * accessors all read Instance, so they need Awake to have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SelteNia;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Caches often-used resources, such as cars and tracks, from resource directory.
/// This way there is no need to load them every time they are needed, saving CPU and main thread hicups.
/// Helps loading speed.
/// Pregenerates texture mip levels. Avoids hicups during car loading and texture glow effects.
/// </summary>
public class CachedResources : MonoBehaviour
{
    /// <summary>
    /// Each user content path is rebuilt from Application.persistentDataPath on every read. The
    /// Demo variants add " Demo" to the end of that path, so they point at a sibling folder, not at
    /// a subfolder.
    /// </summary>
    public static string CustomDataDir => Application.persistentDataPath + "/Data/";
    public static string CustomTrackDir => Application.persistentDataPath + "/Data/Tracks/";
    public static string CustomTrackDirDemo => Application.persistentDataPath + " Demo/Data/Tracks/";
    public static string CustomCarsDir => Application.persistentDataPath + "/Data/Cars/";
    public static string CustomCarsDirDemo => Application.persistentDataPath + " Demo/Data/Cars/";
    public static string CustomPaintJobsDir => Application.persistentDataPath + "/Data/PaintJobs/";
    public static string CustomAvatarsDir => Application.persistentDataPath + "/Data/Avatars/";

    /// <summary>
    /// CustomDataDir already ends in "/", so the Saves path has a doubled slash, which the file
    /// system reads as a single separator.
    /// </summary>
    public static void EnsureCustomDataDir()
    {
        if (!Directory.Exists(CustomDataDir))
            Directory.CreateDirectory(CustomDataDir);
        if (!Directory.Exists(CustomDataDir + "/Saves/"))
            Directory.CreateDirectory(CustomDataDir + "/Saves/");
    }

    /// <summary>
    /// The readme is written only when the folder is first created, so a user who deletes or edits
    /// it does not get it back on the next start.
    /// </summary>
    public static void EnsureCustomAvatarsDir()
    {
        if (!Directory.Exists(CustomAvatarsDir))
        {
            Directory.CreateDirectory(CustomAvatarsDir);
            FileUtils.WriteText(CustomAvatarsDir + "/readme.txt", "Place 240x320 JPG files here to get new in-game avatars, or look in Steam Workshop. Female avatar file names must end with F, i.e.: 'AliceF.jpg'");
        }
    }

    public static void EnsureCustomTrackDir()
    {
        if (!Directory.Exists(CustomTrackDir))
        {
            Directory.CreateDirectory(CustomTrackDir);
            FileUtils.WriteText(CustomTrackDir + "/readme.txt", "Use in-game Track Editor or Steam Workshop to get custom tracks");
        }
    }

    /// <summary>
    /// The flag is set and saved before anything is copied, so the copy is tried at most once per
    /// saved state, even if it throws partway through. State is loaded first when it is still null,
    /// since the flag lives in the progression state.
    /// </summary>
    public static void MigrateDemoDirectory()
    {
        if (Progression.State == null)
            Progression.LoadState();
        if (Progression.State.MigratedDemoDirectory)
            return;
        Progression.State.MigratedDemoDirectory = true;
        Progression.SaveState();
        if (Directory.Exists(CustomTrackDirDemo))
            FileUtils.CopyDirectory(CustomTrackDirDemo, CustomTrackDir);
        if (Directory.Exists(CustomCarsDirDemo))
            FileUtils.CopyDirectory(CustomCarsDirDemo, CustomCarsDir);
    }

    public static void EnsureCustomCarsDir()
    {
        if (!Directory.Exists(CustomCarsDir))
        {
            Directory.CreateDirectory(CustomCarsDir);
            FileUtils.WriteText(CustomCarsDir + "/readme.txt", "Use in-game Car Editor or Steam Workshop to get custom cars");
        }
    }

    public static void EnsureCustomPaintJobsDir()
    {
        if (!Directory.Exists(CustomPaintJobsDir))
        {
            Directory.CreateDirectory(CustomPaintJobsDir);
            FileUtils.WriteText(CustomPaintJobsDir + "/readme.txt",
                "Place PNG files in here, other formats will be ignored.\nRecommended dimensions are 1024x2048. \n" +
                "Typically a paint job will consist of transparency with white shapes that will be colored in-game. \n" +
                "But you can always go crazy.");
        }
    }

    /// <summary>
    /// Null or empty names become "Untitled". Custom tracks resolve to
    /// "&lt;CustomTrackDir&gt;&lt;name&gt;/item.track". Factory tracks resolve to a JSON file under
    /// the Resources folder of Application.dataPath.
    /// </summary>
    public static string TrackSavePath(string trackName, bool isCustom)
    {
        if (string.IsNullOrEmpty(trackName))
            trackName = "Untitled";

        if (isCustom)
            return CustomTrackSavePath(trackName, "track");
        return $"{Application.dataPath}/Resources/Tracks/{trackName}.json";
    }

    /// <summary>
    /// Only the three Workshop dictionaries are cleared. Workshop car IDs stay in allCarsById until
    /// LoadCars rebuilds it and re-adds the (now empty) Workshop set.
    /// </summary>
    public static void ClearWorkshop()
    {
        Instance.workshopTracks.Clear();
        Instance.workshopTrackImages.Clear();
        Instance.workshopCars.Clear();
    }

    public static string CarSavePath(string carId)
    {
        return $"{CustomCarsDir}/{carId}";
    }

    public static void EnsureTrackDir(string trackName)
    {
        FileUtils.EnsureDir(CustomTrackSavePath(trackName));
    }

    /// <summary>
    /// With an extension the path points at the item file inside the track's folder, for example
    /// "Tracks/Foo/item.jpg". Without one it is the folder itself, which EnsureTrackDir and the
    /// migration use to create the directory.
    /// </summary>
    public static string CustomTrackSavePath(string trackName, string ext = null)
    {
        if (ext != null)
            return $"{CustomTrackDir}{trackName}/item.{ext}";
        else
            return $"{CustomTrackDir}{trackName}";
    }

    /// <summary>
    /// Post-increment means the bar shows the count from before this call. With itemsToLoad at 10,
    /// the first call shows 0/10 and the second shows 1/10. Both counters only grow, so every
    /// reload adds its own items on top of the earlier totals.
    /// </summary>
    private void IncrementItemsLoaded()
    {
        if (LoadingScreen.Instance == null)
            return;
        if (itemsToLoad > 0)
            LoadingScreen.Instance.Progress = (float)itemsLoaded++ / itemsToLoad;
        else
            LoadingScreen.Instance.Progress = 0;
    }

    public static int CustomTrackCount => Instance.customTracks.Count;
    public static int WorkshopTrackCount => Instance.workshopTracks.Count;
    public static int WorkshopCarCount => Instance.workshopCars.Count;
    public static int CustomCarCount => Instance.customCars.Count;

    /// <summary>
    /// Each loader coroutine clears its own flag at the start and sets it at the end, so any reload
    /// in progress, or a running Steam mod download, makes the cache report itself as still
    /// loading.
    /// </summary>
    private bool IsLoaded =>
        carsLoaded &&
        carTexturesLoaded &&
        paintJobsLoaded &&
        tracksLoaded &&
        trackImagesLoaded &&
        isMiscLoaded &&
        avatarsLoaded &&
        !SteamMods.IsDownloading;

    /// <summary>
    /// Stays true until Awake registers the singleton. This lets IsLoading answer before any
    /// instance exists, instead of dereferencing a null Instance.
    /// </summary>
    private static bool instanceIsNull = true;
    public static bool IsLoading => instanceIsNull || !Instance.IsLoaded;

    /// <summary>
    /// Only the first instance is kept and survives scene changes. Later copies destroy their own
    /// GameObject, so scenes can each hold the prefab without loading anything twice.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            instanceIsNull = false;
            DontDestroyOnLoad(gameObject);
            LoadEverything();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Runs the full load again. The GameObject cache is replaced with an empty one, and the
    /// Workshop dictionaries, which LoadEverything does not reset, keep their entries.
    /// </summary>
    public static void ReloadAll()
    {
        Instance.LoadEverything();
    }

    /// <summary>
    /// Loads all the game resources, such as track and cars.
    /// </summary>
    private void LoadEverything()
    {
        // High priority speeds up the Resources.LoadAsync calls that the coroutines below poll, at
        // the cost of main thread frame time during loading.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        gameObjects = new Dictionary<string, GameObject>();

        // The folders must exist before the coroutines start, because LoadAvatars, LoadCars and
        // LoadCarPaintJobs list them and LoadTracks opens CustomTrackDir directly.
        EnsureCustomDataDir();
        EnsureCustomAvatarsDir();
        EnsureCustomCarsDir();
        EnsureCustomPaintJobsDir();
        EnsureCustomTrackDir();
        MigrateDemoDirectory();

        // The five coroutines run interleaved on the main thread, one step per frame each. They
        // share itemsToLoad, so the progress total keeps growing while early items are already
        // being counted.
        StartCoroutine(LoadMisc());
        StartCoroutine(LoadAvatars());
        StartCoroutine(LoadCars());
        StartCoroutine(LoadCarPaintJobs());
        StartCoroutine(LoadTracks());
    }

    /// <summary>
    /// Copies the custom track's data and preview into the current campaign folder under
    /// stage-based names. For week 2 and stage 3 the files become "stage_2_3.track" and
    /// "stage_2_3.jpg".
    /// </summary>
    public static void CopyCustomTrackToCampaign(string track, int weekNum, int stageNum)
    {
        var trackFileName = CustomTrackSavePath(track, "track");
        var jpgFileName = CustomTrackSavePath(track, "jpg");
        var folder = Campaign.SaveDir(Campaign.Current);
        var newPath = $"{folder}/stage_{weekNum}_{stageNum}";
        FileUtils.CopyFile(trackFileName, $"{newPath}.track");
        FileUtils.CopyFile(jpgFileName, $"{newPath}.jpg");
    }

    public static void CopyWorkshopTrackToCampaign(string track, int weekNum, int stageNum)
    {
        // Called with isCustom false, LoadTrackData finds the name among Workshop titles and
        // returns the cached entry, whose WorkshopDirectory holds the downloaded item files.
        var trackData = LoadTrackData(track, false);

        var trackFileName = Path.Combine(trackData.WorkshopDirectory, "item.track");
        var jpgFileName = Path.Combine(trackData.WorkshopDirectory, "item.jpg");
        var folder = Campaign.SaveDir(Campaign.Current);
        var newPath = $"{folder}/stage_{weekNum}_{stageNum}";
        FileUtils.CopyFile(trackFileName, $"{newPath}.track");
        FileUtils.CopyFile(jpgFileName, $"{newPath}.jpg");
    }

    /// <summary>
    /// Results are cached by the combined path, so each prefab goes through Resources.Load once per
    /// LoadEverything. A path that fails to load is cached as null and returned as null from then
    /// on.
    /// </summary>
    public static GameObject LoadGameObject(string path, string goname)
    {
        var fullPath = System.IO.Path.Combine(path, goname);
        GameObject go = null;
        if (!Instance.gameObjects.TryGetValue(fullPath, out go))
        {
            go = Resources.Load<GameObject>(fullPath);
            Instance.gameObjects.Add(fullPath, go);
        }

        return go;
    }

    /// <summary>
    /// Reloads all cars
    /// </summary>
    public static void ReloadCars()
    {
        Instance.DoReloadCars();
    }

    /// <summary>
    /// Adds or replaces the car under its Id in both maps, then reloads its ten textures with
    /// overwrite on, so edited textures from the car editor replace older ones.
    /// </summary>
    public static void EnsureCustomCarLoaded(CarSO so)
    {
        if (Instance.customCars.ContainsKey(so.Id))
            Instance.customCars[so.Id] = so;
        else
            Instance.customCars.Add(so.Id, so);
        Instance.allCarsById[so.Id] = so;
        Instance.StartCoroutine(Instance.LoadCarTextures(so, true));
    }

    public static void ReloadAvatars()
    {
        Instance.DoReloadAvatars();
    }

    /// <summary>
    /// Clearing both flags first makes IsLoading true right away, before the coroutine takes its
    /// first step.
    /// </summary>
    private void DoReloadCars()
    {
        carsLoaded = false;
        carTexturesLoaded = false;
        StartCoroutine(LoadCars());
    }

    /// <summary>
    /// When avatarsLoaded is already false, a load is still running. Starting a second one would
    /// rebuild the dictionaries that the first one is filling, so the call is skipped.
    /// </summary>
    private void DoReloadAvatars()
    {
        if (!avatarsLoaded)
        {
            Debug.LogWarning("Trying to double reload avatars, will skip");
            return;
        }

        avatarsLoaded = false;
        StartCoroutine(LoadAvatars());
    }

    /// <summary>
    /// AllFactoryCars returns a fresh list, so the AddRange calls do not change the serialized
    /// FactoryCars array. The campaign's two flags decide which of the Workshop and custom cars are
    /// added on top.
    /// </summary>
    public static List<CarSO> CampaignCars
    {
        get
        {
            var cars = AllFactoryCars;
            if (Campaign.Current.IsWorkshopAllowed)
                cars.AddRange(WorkshopCars);
            if (Campaign.Current.IsCustomAllowed)
                cars.AddRange(CustomCars);
            return cars;
        }
    }

    public static List<CarSO> AllCars
    {
        get
        {
            var lst = new List<CarSO>(Instance.FactoryCars);
            lst.AddRange(WorkshopCars);
            lst.AddRange(CustomCars);
            return lst;
        }
    }

    public static List<CarSO> AllFactoryCars => new List<CarSO>(Instance.FactoryCars);

    public static List<string> AllTrackNames
    {
        get
        {
            var lst = new List<string>(FactoryTracks.Names);
            lst.AddRange(WorkshopTrackNames);
            lst.AddRange(CustomTrackNames);
            return lst;
        }
    }

    /// <summary>
    /// Uses the passable Workshop list, which keeps every Workshop track, instead of
    /// WorkshopTrackNames. Custom tracks are left out.
    /// </summary>
    public static List<string> AllFactoryAndWorkshopTrackNames
    {
        get
        {
            var lst = new List<string>(FactoryTracks.Names);
            lst.AddRange(AllPassableWorkshopTrackNames);
            return lst;
        }
    }

    /// <summary>
    /// Searches only factory track names, in their listed order, and returns the first whose name
    /// starts with the given text. Returns null when nothing matches.
    /// </summary>
    public static TrackData FindTrackByTitleStart(string titleStart)
    {
        foreach (var track in FactoryTracks.Names)
            if (track.StartsWith(titleStart))
                return LoadTrackData(track, false);
        Debug.LogFormat("Cannot find track by title start: {0}", titleStart);
        return null;
    }

    /// <summary>
    /// Zero is handled as "no Workshop item" and returns null without scanning. Otherwise this is a
    /// linear search over the cached Workshop tracks.
    /// </summary>
    public static TrackData FindTrackByWorkshopId(ulong workshopId)
    {
        if (workshopId == 0)
            return null;
        var trs = Instance.workshopTracks.Values.ToArray();
        foreach (var track in trs)
            if (track.WorkshopId == workshopId)
                return track;
        Debug.LogFormat("Cannot find track by workshop id: {0}", workshopId);
        return null;
    }

    public static CarSO FindCarByWorkshopId(ulong workshopId)
    {
        if (workshopId == 0)
            return null;
        var cars = Instance.workshopCars.Values.ToArray();
        foreach (var car in cars)
            if (car.WorkshopId == workshopId)
                return car;
        Debug.LogFormat("Cannot find car by workshop id: {0}", workshopId);
        return null;
    }

    /// <summary>
    /// Sorted by ascending SpeedIndex, so anything that takes the first match from this list, such
    /// as FindCarByModelNameStart, prefers the lowest SpeedIndex car among the matches.
    /// </summary>
    public static List<CarSO> AllFactoryAndWorkshopCars
    {
        get
        {
            var lst = new List<CarSO>(AllFactoryCars);
            lst.AddRange(WorkshopCars);
            return lst.OrderBy(c => c.SpeedIndex).ToList();
        }
    }

    public static List<string> AllFactoryAndWorkshopCarNames
    {
        get { return AllFactoryAndWorkshopCars.Select(c => c.Model).ToList(); }
    }

    public static CarSO FindCarByModelNameStart(string nameStart)
    {
        var cars = AllFactoryAndWorkshopCars;
        for (var index = 0; index < cars.Count; index++)
        {
            var car = cars[index];
            if (car.Model.StartsWith(nameStart))
                return car;
        }

        Debug.LogWarningFormat("Cannot find car by model name start: {0}", nameStart);

        return null;
    }

    /// <summary>
    /// Custom tracks must have passed CalculateValidity. The surface variant also needs a fast path
    /// longer than 100. Workshop tracks are listed without the validity check but do get the same
    /// length limit.
    /// </summary>
    public static List<string> AllPassableCustomTrackNames => Instance.customTracks.Where(t => t.Value.IsValid).Select(t => t.Key).ToList();

    public static List<string> AllPassableCustomTrackNamesForSurface(TrackData.Surface surface) => Instance.customTracks
        .Where(t => t.Value.IsValid && t.Value.GroundSurface == surface && t.Value.Path.FastLength > 100).Select(t => t.Key).ToList();

    public static List<string> AllPassableWorkshopTrackNames => Instance.workshopTracks.Select(t => t.Key).ToList();

    public static List<string> AllPassableWorkshopTrackNamesForSurface(TrackData.Surface surface) => Instance.workshopTracks
        .Where(t => t.Value.GroundSurface == surface && t.Value.Path.FastLength > 100).Select(t => t.Key).ToList();

    /// <summary>
    /// Keys starting with "_Gvmt" are left out of both avatar lists, but LoadAvatar still returns
    /// them by exact name.
    /// </summary>
    public static List<Sprite> AllAvatars => Instance.avatars.Where(a => !a.Key.StartsWith("_Gvmt")).Select(a => a.Value).ToList();
    public static List<string> AllAvatarNames => Instance.avatars.Keys.Where(k => !k.StartsWith("_Gvmt")).ToList();
    public static string[] CustomTrackNames => Instance.customTracks.Keys.ToArray();
    public static string[] WorkshopTrackNames => Instance.workshopTracks.Keys.ToArray();
    public static List<CarSO> CustomCars => new List<CarSO>(Instance.customCars.Values);
    public static List<CarSO> WorkshopCars => new List<CarSO>(Instance.workshopCars.Values);

    /// <summary>
    /// Custom names come first, so a custom paint job that shares a name with a factory one is
    /// loaded first. The later load of the same key then replaces it inside LoadPaintJob.
    /// </summary>
    public static List<string> AllPaintJobNames
    {
        get
        {
            var lst = new List<string>();
            lst.AddRange(CustomPaintJobs);
            lst.AddRange(Instance.FactoryPaintJobs.Select(pj => pj.name));
            return lst;
        }
    }

    public static List<string> CustomPaintJobs => new List<string>(Instance.paintJobs);

    /// <summary>
    /// Looks up factory, custom and Workshop cars by Id. A missing Id logs a warning and returns
    /// null.
    /// </summary>
    public static CarSO GetCar(string carId)
    {
        CarSO car = null;
        if (!Instance.allCarsById.TryGetValue(carId, out car))
            Debug.LogWarningFormat("Trying to get non-existent custom car: {0}", carId);

        return car;
    }

    /// <summary>
    /// Factory cars are searched before Workshop cars, so a Workshop car whose model matches a
    /// factory model is never returned here. The match is exact, not a prefix match.
    /// </summary>
    public static CarSO GetFactoryOrWorkshopCarByModel(string carModel)
    {
        var fcars = AllFactoryCars;
        for (var index = 0; index < fcars.Count; index++)
        {
            var car = fcars[index];
            if (car.Model == carModel)
                return car;
        }

        var wcars = WorkshopCars;
        for (var index = 0; index < wcars.Count; index++)
        {
            var car = wcars[index];
            if (car.Model == carModel)
                return car;
        }

        Debug.LogWarningFormat("Cannot find factory or workshop car by model name: {0}", carModel);
        return null;
    }

    /// <summary>
    /// OrderBy computes one random key per car, which shuffles the sequence. FirstOrDefault then
    /// takes one car, or null when no cars are loaded.
    /// </summary>
    public static CarSO GetRandomCar()
    {
        return Instance.allCarsById.Values.OrderBy(c => UnityEngine.Random.value).FirstOrDefault();
    }

    public static CarSO GetRandomFactoryCar()
    {
        return Instance.FactoryCars.Where(c => c.IsCarUnlockedOutsideCampaign(Progression.State.MaxRacerLevel)).OrderBy(c => UnityEngine.Random.value)
            .FirstOrDefault();
    }

    /// <summary>
    /// Picks at random among the three unlocked factory cars with the highest RequiredLevel. With
    /// unlocked levels 1, 4, 7 and 9, the pick is among the cars at 9, 7 and 4.
    /// </summary>
    public static CarSO GetRandomBalancedCar()
    {
        return Instance.FactoryCars.Where(c => c.IsCarUnlockedOutsideCampaign(Progression.State.MaxRacerLevel))
            .OrderByDescending(c => c.RequiredLevel).Take(3).OrderBy(c => UnityEngine.Random.value).FirstOrDefault();
    }

    public static CarSO GetRandomDemoCar()
    {
        return Instance.DemoRaceCars.OrderBy(c => UnityEngine.Random.value).FirstOrDefault();
    }

    /// <summary>
    /// Seeding from the day's stable hash makes the pick the same for everyone on the same day, in
    /// every run. The global Random state is saved and restored so other
    /// random users are left undisturbed. The Tuning is written onto the shared factory asset
    /// itself.
    /// </summary>
    public static CarSO GetDailyChallengeCar(string day)
    {
        UnityEngine.Random.State storedState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(day.StableHashCode());
        var car = Instance.FactoryCars.OrderBy(c => UnityEngine.Random.value).FirstOrDefault();
        car.Tuning = CarTuning.Random;
        UnityEngine.Random.state = storedState;
        return car;
    }

    /// <summary>
    /// The same seed-and-restore pattern as the daily car. The pool comes from the names
    /// FactoryTracks allows before the given day.
    /// </summary>
    public static TrackData GetDailyChallengeTrack(string day)
    {
        UnityEngine.Random.State storedState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(day.StableHashCode());
        var ts = FactoryTracks.DailyChallengeNamesBefore(day).OrderBy(t => UnityEngine.Random.value).FirstOrDefault();
        // The reroll loop is deterministic because it draws from the same seeded state. The
        // counter runs from 0 to 4 before failing, so there are at most five rerolls. After that,
        // an excluded track can still be returned.
        var rc = 0;
        while (FactoryTracks.ChallengeExclusionList.Contains(ts) && rc++ < 5/*no infinities*/)
        {
            Debug.LogWarningFormat("Rerolling challenge track, it was in exclusion list: {0}", ts);
            ts = FactoryTracks.Names.OrderBy(t => UnityEngine.Random.value).FirstOrDefault();
        }
        UnityEngine.Random.state = storedState;
        return LoadTrackData(ts, false);
    }

    /// <summary>
    /// The mipmapped dictionary is used by default. Blank names and unknown names both fall back to
    /// the shared not-found image, so callers never get null.
    /// </summary>
    public static Sprite LoadAvatar(string avName, bool mipMapped = true)
    {
        var dict = mipMapped ? Instance.avatarsMipMapped : Instance.avatars;
        if (string.IsNullOrWhiteSpace(avName))
        {
            Debug.LogWarning("Trying to load null or blank avatar!");
            return GraphicsResources.Instance.AvatarNotFoundImage;
        }

        Sprite sp = null;
        if (!dict.TryGetValue(avName, out sp))
        {
            Debug.LogWarningFormat("Cannot load avatar {0}", avName);
            return GraphicsResources.Instance.AvatarNotFoundImage;
        }

        return sp;
    }

    /// <summary>
    /// Any name not in the factory list counts as custom, including names that are not loaded at
    /// all.
    /// </summary>
    public static bool IsAvatarCustom(string avName)
    {
        return !Instance.factoryAvatarNames.Contains(avName);
    }

    /// <summary>
    /// The key is the graphics type with the part name appended and no separator. Graphics type
    /// "Coupe" with part "Base" gives "CoupeBase", the key that the texture loaders store under.
    /// </summary>
    public static Texture GetCarPartTexture(string graphicsType, string partName)
    {
        Texture tex = null;
        var key = graphicsType + partName;
        if (!Instance.carTextures.TryGetValue(key, out tex))
            Debug.LogErrorFormat("Could not get cached car part: {0} ({1}/{2})", key, graphicsType, partName);

        return tex;
    }
    public static Sprite GetCarPartSprite(string graphicsType, string partName)
    {
        Sprite sp = null;
        var key = graphicsType + partName;
        if (!Instance.carSprites.TryGetValue(key, out sp))
            Debug.LogErrorFormat("Could not get cached car part: {0} ({1}/{2})", key, graphicsType, partName);

        return sp;
    }

    public static Texture GetPaintJobTexture(string pj)
    {
        Texture tex = null;
        if (!Instance.paintJobTextures.TryGetValue(pj, out tex))
            Debug.LogErrorFormat("Could not get cached paint job: {0}", pj);

        return tex;
    }

    public static Sprite GetPaintJobSprite(string pj)
    {
        Sprite tex = null;
        if (!Instance.paintJobSprites.TryGetValue(pj, out tex))
            Debug.LogErrorFormat("Could not get cached paint job: {0}", pj);

        return tex;
    }

    /// <summary>
    /// Counts two progress units: one after the random texts finish loading and one after an extra
    /// frame.
    /// </summary>
    private IEnumerator LoadMisc()
    {
        isMiscLoaded = false;
        itemsToLoad += 2;
        Msg.Trigger("msg.on_loading_detail", "Loading random insults");
        yield return RandomText.LoadTextsAsync();
        IncrementItemsLoaded();
        yield return null;
        IncrementItemsLoaded();
        isMiscLoaded = true;
    }

    /// <summary>
    /// Custom JPGs load first, then factory sprites. A factory name equal to a custom one replaces
    /// the custom entry, because only the custom loader renames duplicates.
    /// </summary>
    private IEnumerator LoadAvatars()
    {
        avatarsLoaded = false;
        itemsToLoad++;

        avatars = new Dictionary<string, Sprite>();
        avatarsMipMapped = new Dictionary<string, Sprite>();
        factoryAvatarNames = new List<string>();

        var customNames = FileUtils.ListDirectoryFiles(CustomAvatarsDir, ".jpg", true);
        itemsToLoad += customNames.Count;

        foreach (var avatar in customNames)
        {
            yield return LoadAvatarAsync(avatar);
            IncrementItemsLoaded();
        }

        Msg.Trigger("msg.on_loading_detail", "Loading factory avatars");
        // Factory sprites are copied with mipmaps for the mipmapped dictionary, so the originals
        // in avatars stay unchanged.
        foreach (var spr in Resources.LoadAll<Sprite>("Avatars"))
        {
            avatars[spr.name] = spr;
            avatarsMipMapped[spr.name] = ResourceUtils.CopySpriteMipMapped(spr);
            factoryAvatarNames.Add(spr.name);
        }
        yield return null;
        IncrementItemsLoaded();

        avatarsLoaded = true;
    }

    /// <summary>
    /// Reads the local JPG through UnityWebRequest after MiscUtils.FixUrl turns the path into a
    /// request URL. This loads the file without blocking the main thread while it is decoded.
    /// </summary>
    private IEnumerator LoadAvatarAsync(String avatar)
    {
        Msg.Trigger("msg.on_loading_detail", string.Format("Loading custom avatar: {0}", avatar));

        var url = Path.Combine(CustomAvatarsDir, avatar + ".jpg");
        url = MiscUtils.FixUrl(url);

        UnityWebRequest req = UnityWebRequestTexture.GetTexture(url);
        yield return req.SendWebRequest();

        var iterator = 0;
        // Polls until the request is done or fails, and gives up after 10000 frames without
        // storing anything.
        while (!req.isDone && !req.isNetworkError && !req.isHttpError)
        {
            if (++iterator > 10000)
            {
                Debug.LogError("Could not download url for 10k yields: " + url);
                yield break;
            }

            yield return null;
        }

        if (req.isNetworkError || req.isHttpError)
        {
            Debug.LogWarningFormat("Failed loading car texture: {0}. Error: {1}", url, req.error);
            yield break;
        }

        var spr = ResourceUtils.TextureToSprite(ResourceUtils.DownloadedTexture(req, false));
        spr.name = avatar;
        // The sprite keeps the original name, and only the dictionary key gets "_1" appended. Both
        // dictionaries use the same key, so the mipmapped lookup matches the plain one.
        if (avatars.ContainsKey(avatar))
        {
            Debug.LogWarningFormat("Duplicate avatar key: {0}, renaming", avatar);
            avatar = avatar + "_1";
        }

        avatars.Add(avatar, spr);
        avatarsMipMapped.Add(avatar, ResourceUtils.CopySpriteMipMapped(spr));
    }

    /// <summary>
    /// customCars and allCarsById are rebuilt here, but Workshop cars are added elsewhere. Already
    /// loaded Workshop cars are put back into allCarsById on a reload.
    /// </summary>
    private IEnumerator LoadCars()
    {
        Msg.Trigger("msg.on_loading_detail", "Loading factory cars");
        carsLoaded = false;

        // Both dictionaries are replaced, not cleared, so code that still holds the old ones keeps
        // a stable snapshot while the new ones fill.
        customCars = new Dictionary<string, CarSO>();
        allCarsById = new Dictionary<string, CarSO>();

        // Factory cars go in first, so a custom car that reuses a factory Id is dropped as a
        // duplicate further down.
        foreach (var skin in FactoryCars)
            allCarsById.Add(skin.Id, skin);

        itemsToLoad += allCarsById.Count * 11 /*textures*/;

        // Each custom car lives in its own subfolder with a zipped JSON "item.car". Missing or
        // blank files are skipped without counting progress.
        var dirs = FileUtils.ListSubdirectories(CustomCarsDir);
        foreach (var dir in dirs)
        {
            var carFile = $"{dir}/item.car";
            if (!File.Exists(carFile))
            {
                Debug.LogWarningFormat("Cannot load custom car: {0}", carFile);
                continue;
            }

            var text = FileUtils.ReadTextZipped(carFile);
            if (string.IsNullOrWhiteSpace(text))
            {
                Debug.LogWarningFormat("Skipping custom car, JSON file is blank: {0}", carFile);
                continue;
            }

            // The JSON is written over a fresh ScriptableObject, so fields missing from the file
            // keep CarSO's defaults. The asset name comes from the folder name, not from the JSON.
            CarSO skin = ScriptableObject.CreateInstance<CarSO>();
            skin.name = dir.Name;

            JsonUtility.FromJsonOverwrite(text, skin);
            if (!skin.Valid)
            {
                Debug.LogWarningFormat("Car {0} is old version {1}. Supported version: {2}", dir, skin.EditorVersion, 3);
                continue;
            }

            if (string.IsNullOrWhiteSpace(skin.Id))
            {
                Debug.LogWarning("Car does not have an ID assigned: " + skin.Model);
                // The fallback Id comes from the model name's hash, so two Id-less cars with the
                // same model collide, and the second one is skipped as a duplicate.
                skin.Id = "fallback-car-id-" + skin.Model.GetHashCode();
            }

            if (allCarsById.ContainsKey(skin.Id))
            {
                Debug.LogWarning("Duplicate model id found!, skipping: " + skin.Id);
            }
            else
            {
                customCars.Add(skin.Id, skin);
                allCarsById.Add(skin.Id, skin);
            }
            IncrementItemsLoaded();
            // Yields once per accepted custom car, so parsing many cars is spread across frames.
            yield return null;
        }

        // Workshop cars are loaded by separate coroutines and kept across reloads. Putting them
        // back here keeps GetCar working for them after allCarsById was replaced.
        foreach (var car in workshopCars.Values)
            allCarsById[car.Id] = car;

        yield return LoadCarTextures();

        carsLoaded = true;
    }

    /// <summary>
    /// Loads the ten part textures one after another. The second argument decides whether an
    /// existing cache entry is replaced or kept with a warning.
    /// </summary>
    private IEnumerator LoadCarTextures(CarSO car, bool overwrite)
    {
        yield return LoadCarTexture(car, "Base", overwrite);
        yield return LoadCarTexture(car, "WheelF", overwrite);
        yield return LoadCarTexture(car, "WheelR", overwrite);
        yield return LoadCarTexture(car, "Preview", overwrite);
        yield return LoadCarTexture(car, "Interior_Forward", overwrite);
        yield return LoadCarTexture(car, "Interior_Left", overwrite);
        yield return LoadCarTexture(car, "Interior_Right", overwrite);
        yield return LoadCarTexture(car, "PaintMask", overwrite);
        yield return LoadCarTexture(car, "WindowMask", overwrite);
        yield return LoadCarTexture(car, "Lines", overwrite);
    }

    /// <summary>
    /// The dictionaries are kept across reloads, so the Workshop cars' textures survive. Other
    /// textures are overwritten by this pass.
    /// </summary>
    private IEnumerator LoadCarTextures()
    {
        carTexturesLoaded = false;
        // The dictionaries are created here only when missing. Workshop loaders wait for
        // carTextures to become non-null, so this line is what lets them start.
        carTextures = carTextures ?? new Dictionary<string, Texture>();
        carSprites = carSprites ?? new Dictionary<string, Sprite>();
        foreach (var car in AllCars)
            yield return LoadCarTextures(car, true);
        carTexturesLoaded = true;
    }

    /// <summary>
    /// Polls once a real-time second, independent of time scale, until LoadCarTextures has created
    /// the dictionaries, since Workshop downloads can finish before the first car load.
    /// </summary>
    private IEnumerator LoadWorkshopCarTextures(CarSO car, string directory)
    {
        while (carTextures == null)
        {
            Debug.LogWarningFormat("Waiting for car textures to get initialized to load car: {0}", car.Model);
            yield return new WaitForSecondsRealtime(1);
        }

        yield return LoadWorkshopCarTexture(car, directory, "Base");
        yield return LoadWorkshopCarTexture(car, directory, "WheelF");
        yield return LoadWorkshopCarTexture(car, directory, "WheelR");
        yield return LoadWorkshopCarTexture(car, directory, "Preview");
        yield return LoadWorkshopCarTexture(car, directory, "Interior_Forward");
        yield return LoadWorkshopCarTexture(car, directory, "Interior_Left");
        yield return LoadWorkshopCarTexture(car, directory, "Interior_Right");
        yield return LoadWorkshopCarTexture(car, directory, "PaintMask");
        yield return LoadWorkshopCarTexture(car, directory, "WindowMask");
        yield return LoadWorkshopCarTexture(car, directory, "Lines");
    }

    /// <summary>
    /// Workshop textures come only from the item's own folder as
    /// "&lt;directory&gt;/&lt;type&gt;.png" and always replace existing entries. Missing files are
    /// logged and skipped.
    /// </summary>
    private IEnumerator LoadWorkshopCarTexture(CarSO car, string directory, string texType)
    {
        Msg.Trigger("msg.on_loading_detail", string.Format("Loading workshop car texture: {0}/{1}", car.Model, texType));
        var fname = $"{directory}/{texType}.png";
        if (File.Exists(fname))
            yield return LoadCarTextureAsync(car, texType, fname, true);
        else
            Debug.LogWarningFormat("Cannot load WS car texture: {0} {1}: {2}", car.GraphicsType, texType, fname);
    }

    /// <summary>
    /// The Resources path is built from the graphics type twice. For "Coupe" and "Base" it is
    /// "Cars/Coupe/Coupe_Base". A texture found there wins. Otherwise the PNG at
    /// "&lt;CustomCarsDir&gt;Coupe/Base.png" is tried.
    /// </summary>
    private IEnumerator LoadCarTexture(CarSO car, string texType, bool overwrite = false)
    {
        Msg.Trigger("msg.on_loading_detail", string.Format("Loading car texture: {0}/{1}", car.Model, texType));

        // load from resources first, those won't change
        var path = $"Cars/{car.GraphicsType}/{car.GraphicsType}_{texType}";
        var texReq = Resources.LoadAsync<Texture>(path);
        while (!texReq.isDone)
            yield return null;
        var tex = (Texture)texReq.asset;
        if (tex)
        {
            var key = car.GraphicsType + texType;
            // The same path is loaded a second time as a Sprite, so that both the raw texture and
            // the UI sprite for the part are cached.
            var sprReq = Resources.LoadAsync<Sprite>(path);
            while (!sprReq.isDone)
                yield return null;

            var spr = (Sprite)sprReq.asset;

            if (carTextures.ContainsKey(key))
            {
                if (overwrite)
                    carTextures[key] = tex;
                else
                    Debug.LogWarningFormat("Trying to re-add car texture: {0} {1}", car.Model, key);
            }
            else
                carTextures.Add(key, tex);

            if (carSprites.ContainsKey(key))
            {
                if (overwrite)
                    carSprites[key] = spr;
                else
                    Debug.LogWarningFormat("Trying to re-add car sprite: {0} {1}", car.Model, key);
            }
            else
                carSprites.Add(key, spr);
        }
        else
        {
            var fname = $"{car.GraphicsType}/{texType}.png";
            var url = Path.Combine(CustomCarsDir, fname);
            if (File.Exists(url))
                yield return LoadCarTextureAsync(car, texType, url, overwrite);
            else
                Debug.LogWarningFormat("Cannot load car texture: {0} {1}: {2}, {3}", car.GraphicsType, texType, fname, url);
        }
        // Counts one progress unit per texture type, whether it came from Resources, from disk, or
        // was not found.
        IncrementItemsLoaded();
    }

    /// <summary>
    /// Stores only the texture. Callers add the matching sprite themselves.
    /// </summary>
    private void LoadCarTexture(Texture2D tex, string key, bool overwrite)
    {
        if (carTextures == null)
            Debug.LogErrorFormat("Trying to load car texture when car textures are not ready! {0}", key);

        if (carTextures.ContainsKey(key))
        {
            if (overwrite)
                carTextures[key] = tex;
        }
        else
            carTextures.Add(key, tex);
    }

    private IEnumerator LoadCarTextureAsync(CarSO car, string texType, string url, bool overwrite)
    {
        url = MiscUtils.FixUrl(url);

        UnityWebRequest req = UnityWebRequestTexture.GetTexture(url);
        yield return req.SendWebRequest();

        var iterator = 0;
        while (!req.isDone && !req.isNetworkError && !req.isHttpError)
        {
            if (iterator++ > 10000)
            {
                Debug.LogError("Could not download url for 10k yields: " + url);
                yield break;
            }

            yield return null;
        }

        if (req.isNetworkError || req.isHttpError)
        {
            Debug.LogWarningFormat("Failed loading car texture: {0}. Error: {1}", url, req.error);
            yield break;
        }

        // The downloaded texture has no mip levels. It is copied into a new texture with mipmaps
        // and clamped wrapping, then Apply builds the mip chain and Compress(false) compresses it
        // at normal quality, so later rendering does not stall on mip generation.
        var tex = ((DownloadHandlerTexture)req.downloadHandler).texture;

        var compressedTex = new Texture2D(tex.width, tex.height, tex.format, true);
        compressedTex.wrapMode = TextureWrapMode.Clamp;
        compressedTex.SetPixels(tex.GetPixels());
        compressedTex.Apply();
        compressedTex.Compress(false);
        tex = compressedTex;

        var key = car.GraphicsType + texType;
        LoadCarTexture(tex, key, overwrite);
        // The sprite is built from the compressed copy using the car's pixels per unit, so it
        // matches the car's world scale.
        if (carSprites.ContainsKey(key))
        {
            if (overwrite)
                carSprites[key] = ResourceUtils.TextureToSprite(tex, car.SpritePixelsPerUnit);
        }
        else
            carSprites.Add(key, ResourceUtils.TextureToSprite(tex, car.SpritePixelsPerUnit));
    }

    /// <summary>
    /// The custom listing is refreshed first because AllPaintJobNames reads it. Both dictionaries
    /// are then recreated with room for every name, so a reload drops entries that no longer exist.
    /// </summary>
    private IEnumerator LoadCarPaintJobs()
    {
        paintJobsLoaded = false;
        paintJobs = FileUtils.ListDirectoryFiles(CustomPaintJobsDir, ".png", true);
        var allPaintJobs = AllPaintJobNames;
        itemsToLoad += allPaintJobs.Count;
        paintJobSprites = new Dictionary<string, Sprite>(allPaintJobs.Count);
        paintJobTextures = new Dictionary<string, Texture>(allPaintJobs.Count);
        foreach (var pj in allPaintJobs)
        {
            yield return LoadPaintJob(pj);
            IncrementItemsLoaded();
        }

        paintJobsLoaded = true;
    }

    /// <summary>
    /// Custom PNGs are awaited too, so paintJobsLoaded is only set once their textures are added.
    /// </summary>
    private IEnumerator LoadPaintJob(string pj)
    {
        if (pj == null)
        {
            Debug.LogWarning("Trying to load a null paint job!");
            yield break;
        }

        Msg.Trigger("msg.on_loading_detail", string.Format("Loading car paint job: {0}", pj));

        // load from resources first, those won't change
        var path = $"PaintJobs/{pj}";
        // A Resources asset with the same name is checked first. Only when none exists is the
        // custom PNG under CustomPaintJobsDir used.
        var texReq = Resources.LoadAsync<Texture>(path);
        while (!texReq.isDone)
            yield return null;
        var tex = (Texture)texReq.asset;
        if (tex)
        {
            var sprReq = Resources.LoadAsync<Sprite>(path);
            while (!sprReq.isDone)
                yield return null;

            var spr = (Sprite)sprReq.asset;

            // Assigned by key instead of added, so a factory load can replace an entry that was
            // stored earlier under the same name.
            paintJobTextures[pj] = tex;
            paintJobSprites[pj] = spr;
        }
        else
        {
            var fname = $"{pj}.png";
            var url = Path.Combine(CustomPaintJobsDir, fname);
            if (File.Exists(url))
                yield return LoadPaintJobAsync(pj, url);
            else
                Debug.LogWarningFormat("Cannot load paint job texture: {0}: {1}", pj, url);
        }
    }

    /// <summary>
    /// Mipmaps are requested for the downloaded texture. The texture and sprite are stored only
    /// after an extra frame has passed.
    /// </summary>
    private IEnumerator LoadPaintJobAsync(string pj, string url)
    {
        url = MiscUtils.FixUrl(url);

        UnityWebRequest req = UnityWebRequestTexture.GetTexture(url);
        yield return req.SendWebRequest();

        var iterator = 0;
        while (!req.isDone && !req.isNetworkError && !req.isHttpError)
        {
            if (++iterator > 10000)
            {
                Debug.LogError("Could not download url for 10k yields: " + url);
                yield break;
            }

            yield return null;
        }

        if (req.isNetworkError || req.isHttpError)
        {
            Debug.LogWarningFormat(
                "Failed loading paint job texture: {0}. Error: {1}", url, req.error);
            yield break;
        }

        var tex = ResourceUtils.DownloadedTexture(req, true);

        yield return null;

        // Add, unlike the indexer in LoadPaintJob, expects the key to be absent. Each name is
        // loaded once per pass into freshly created dictionaries.
        paintJobTextures.Add(pj, tex);
        paintJobSprites.Add(pj, ResourceUtils.TextureToSprite(tex));

        yield return null;
    }

    /// <summary>
    /// Builds a new TrackData from the campaign stage's own track file each time. The result is not
    /// stored in any cache.
    /// </summary>
    public static TrackData LoadCampaignTrackData(CampaignStage stage)
    {
        Msg.Trigger("msg.on_loading_detail", string.Format("Loading campaign track: {0}", stage.TrackName));

        var data = new TrackData();
        GameResources.LoadCampaignStage(Campaign.StageFile(stage, "track"), data);
        return data;
    }

    /// <summary>
    /// Changes only the in-memory cache. The track's files and its cached image are left unchanged.
    /// </summary>
    public static void AddCustomTrack(string trackName, TrackData data)
    {
        if (Instance.customTracks.ContainsKey(trackName))
        {
            Debug.LogFormat("Cache: Replacing track: {0}", trackName);
            Instance.customTracks[trackName] = data;
        }
        else
        {
            Debug.LogFormat("Cache: Adding track: {0}", trackName);
            Instance.customTracks.Add(trackName, data);
        }
    }

    public static void RemoveCustomTrack(string trackName)
    {
        if (Instance.customTracks.ContainsKey(trackName))
        {
            Debug.LogFormat("Cache: Removing track: {0}", trackName);
            Instance.customTracks.Remove(trackName);
        }
    }

    public static void RemoveWorkshopTrack(string trackName)
    {
        if (Instance.workshopTracks.ContainsKey(trackName))
        {
            Debug.LogFormat("Cache: Removing WS track: {0}", trackName);
            Instance.workshopTracks.Remove(trackName);
        }
    }

    /// <summary>
    /// Workshop cars are keyed by their Steam title here but by Id in allCarsById, so the Id is
    /// read from the cached car before removing it from both maps.
    /// </summary>
    public static void RemoveWorkshopCar(string model)
    {
        if (Instance.workshopCars.ContainsKey(model))
        {
            Debug.LogFormat("Cache: Removing WS car: {0}", model);
            var car = Instance.workshopCars[model];
            Instance.workshopCars.Remove(model);
            Instance.allCarsById.Remove(car.Id);
        }
    }

    /// <summary>
    /// The car's textures and sprites stay in their caches, keyed by graphics type.
    /// </summary>
    public static void RemoveCustomCar(string carId)
    {
        if (Instance.customCars.ContainsKey(carId))
        {
            Debug.LogFormat("Cache: Removing car from cached cars: {0}", carId);
            Instance.customCars.Remove(carId);
        }

        if (Instance.allCarsById.ContainsKey(carId))
        {
            Debug.LogFormat("Cache: Removing car from all cars: {0}", carId);
            Instance.allCarsById.Remove(carId);
        }
    }

    /// <summary>
    /// Factory tracks are filtered to those whose Title is a public name, which leaves out the
    /// system tracks loaded with them. Every Workshop track is then added before one is picked at
    /// random.
    /// </summary>
    public static TrackData LoadRandomTimeAttackTrack()
    {
        var lst = Instance.factoryTracks.Values.Where(v => FactoryTracks.Names.Contains(v.Title)).ToList();
        lst.AddRange(Instance.workshopTracks.Values);
        return lst.OrderBy(v => UnityEngine.Random.value).FirstOrDefault();
    }

    /// <summary>
    /// TryGetValue sets its out value to null when the key is missing, so the new TrackData above
    /// is discarded and a miss returns null. Custom lookups come first when asked for. After that a
    /// Workshop title wins over a factory track with the same name.
    /// </summary>
    public static TrackData LoadTrackData(string trackName, bool isCustom = false)
    {
        var data = new TrackData();
        if (isCustom)
        {
            if (!Instance.customTracks.TryGetValue(trackName, out data))
                Debug.LogWarningFormat("Cannot find cached custom track: {0}", trackName);
        }
        else if (WorkshopTrackNames.Contains(trackName))
        {
            if (!Instance.workshopTracks.TryGetValue(trackName, out data))
                Debug.LogWarningFormat("Cannot find cached workshop track: {0}", trackName);
        }
        else
        {
            if (!Instance.factoryTracks.TryGetValue(trackName, out data))
                Debug.LogWarningFormat("Cannot find cached factory track: {0}", trackName);
        }
        return data;
    }

    /// <summary>
    /// Uses the same lookup order as LoadTrackData, and likewise returns null on a miss.
    /// </summary>
    public static Sprite LoadTrackImage(string trackName, bool isCustom = false)
    {
        Sprite tex = null;
        if (isCustom)
        {
            if (!Instance.customTrackImages.TryGetValue(trackName, out tex))
                Debug.LogWarningFormat("Could not get custom track cached image: {0}", trackName);
        }
        else
        {
            if (Instance.workshopTrackImages.ContainsKey(trackName))
            {
                if (!Instance.workshopTrackImages.TryGetValue(trackName, out tex))
                    Debug.LogWarningFormat("Could not get custom track cached image: {0}", trackName);
            }
            else
            {
                if (!Instance.factoryTrackImages.TryGetValue(trackName, out tex))
                    Debug.LogWarningFormat("Could not get factory track cached image: {0}", trackName);
            }
        }
        return tex;
    }

    public static void ReloadCustomPaintJobs()
    {
        Instance.StartCoroutine(Instance.LoadCarPaintJobs());
    }

    /// <summary>
    /// Reloads a single track from custom tracks.
    /// </summary>
    /// <param name="trackName"></param>
    public static void ReloadTrack(string trackName)
    {
        var data = new TrackData();
        if (LoadTrackDataUncached(trackName, true, data))
        {
            if (Instance.customTracks.ContainsKey(trackName))
                Instance.customTracks[trackName] = data;
            else
                Instance.customTracks.Add(trackName, data);
            AddCustomTrackImage(trackName);
        }
    }

    private IEnumerator LoadTracks()
    {
        factoryTracks = new Dictionary<string, TrackData>();
        customTracks = new Dictionary<string, TrackData>();
        var factoryNames = new List<string>();
        factoryNames.AddRange(FactoryTracks.Names);
        factoryNames.AddRange(FactoryTracks.SystemNames);
        // Two progress units per track: one for the data and one for the preview image. System
        // tracks are loaded as well, even though most public listings leave them out.
        itemsToLoad += factoryNames.Count * 2;

        var info = new DirectoryInfo(CustomTrackDir);

        var customTracksNames = new List<string>();

        Msg.Trigger("msg.on_loading_detail", "Loading custom track files");

        #region Migrate old tracks

        // Reorganize files into folder per track (each folder contains item.track and item.jpg)
        foreach (FileInfo trackFile in info.GetFiles())
        {
            try
            {
                // Loose files with this prefix are deleted instead of migrated, and same-named
                // folders are skipped below.
                if (trackFile.Name.StartsWith("CustomRaceRandom_"))
                    trackFile.Delete();
                if (trackFile.Name.EndsWith(".json")) // 1st gen
                {
                    Debug.LogWarningFormat("Migrating legacy track file: {0}", trackFile);
                    // The extension is removed to get the track name, so "Foo.json" moves to
                    // "Foo/item.track" and "Foo.jpg" to "Foo/item.jpg". Errors are caught per
                    // file, so one bad file does not stop the rest.
                    var w2 = trackFile.Name.Replace(".json", "");
                    FileUtils.EnsureDir(CustomTrackSavePath(w2));
                    trackFile.MoveTo(CustomTrackSavePath(w2, "track"));
                }
                if (trackFile.Name.EndsWith(".jpg")) // 1.9 gen
                {
                    Debug.LogWarningFormat("Migrating legacy track file: {0}", trackFile);
                    var w2 = trackFile.Name.Replace(".jpg", "");
                    FileUtils.EnsureDir(CustomTrackSavePath(w2));
                    trackFile.MoveTo(CustomTrackSavePath(w2, "jpg"));
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed while migrating: {0}: {1}", trackFile, e.Message);
                Debug.LogException(e);
            }
        }

        #endregion

        #region Properly load into cache

        // Only folders are read as custom tracks, which is why the migration above runs first and
        // moves loose files into folders.
        foreach (var customDir in info.GetDirectories())
            if (!customDir.Name.StartsWith("CustomRaceRandom_"))
                customTracksNames.Add(customDir.Name);

        itemsToLoad += customTracksNames.Count * 2;

        // Factory tracks load without yielding, so that pass runs within a single frame. Failures
        // are logged and leave the track out of factoryTracks.
        foreach (var trackName in factoryNames)
        {
            var data = new TrackData();
            if (LoadTrackDataUncached(trackName, false, data))
            {
                factoryTracks.Add(trackName, data);
                IncrementItemsLoaded();
            }
            else
            {
                Debug.LogWarningFormat("Failed to load factory track {0}", trackName);
            }
        }

        foreach (var trackName in customTracksNames)
        {
            var data = new TrackData();
            if (LoadTrackDataUncached(trackName, true, data))
            {
                customTracks.Add(trackName, data);
                IncrementItemsLoaded();
                // Yields only after a successful custom track, so each parsed file gets its own
                // frame and missing files cost none.
                yield return null;
            }
            else
            {
                Debug.LogWarningFormat("Failed to load custom track {0}", trackName);
            }
        }

        #endregion

        // tracksLoaded is set only after the images finish, so IsLoading covers the preview images
        // as well.
        yield return LoadTrackImages();

        tracksLoaded = true;
    }

    /// <summary>
    /// Factory names are checked first, so a Workshop item with a factory track's name is reported
    /// as not Workshop.
    /// </summary>
    public static bool IsTrackWorkshop(string trackName)
    {
        TrackData ret = null;
        if (FactoryTracks.Names.Contains(trackName))
            return false;
        else if (Instance.workshopTracks.TryGetValue(trackName, out ret))
            return true;
        return false;
    }

    /// <summary>
    /// These three checks compare model names, not Ids. One model can therefore belong to more than
    /// one source at once.
    /// </summary>
    public static bool IsCarFactory(string model)
    {
        return Instance.FactoryCars.Select(c => c.Model).Contains(model);
    }

    public static bool IsCarWorkshop(string model)
    {
        return Instance.workshopCars.Values.Select(c => c.Model).Contains(model);
    }

    public static bool IsCarCustom(string model)
    {
        return Instance.customCars.Values.Select(c => c.Model).Contains(model);
    }

    public static void LoadWorkshopTrack(SteamUGCDetails_t details, string folder)
    {
        Instance.StartCoroutine(Instance.LoadWorkshopTrackAsync(details, folder));
    }

    /// <summary>
    /// The preview image is loaded before the track data. The entry is keyed by the Steam item
    /// title, and that title also overwrites the Title stored in the JSON. A second item with the
    /// same title replaces the first.
    /// </summary>
    private IEnumerator LoadWorkshopTrackAsync(SteamUGCDetails_t details, string folder)
    {
        while (workshopTrackImages == null)
            yield return new WaitForSecondsRealtime(1);

        Msg.Trigger("msg.on_loading_detail", String.Format("Loading workshop track: {0}", details.m_rgchTitle));

        var track = details.m_rgchTitle;
        var url = MiscUtils.FixUrl($"{folder}/item.jpg");
        yield return LoadTrackImageAsync(track, url, workshopTrackImages);

        var data = JsonUtility.FromJson<TrackData>(FileUtils.ReadTextZipped($"{folder}/item.track"));
        data.WorkshopDirectory = folder;
        data.WorkshopId = details.m_nPublishedFileId.m_PublishedFileId;
        data.Title = details.m_rgchTitle;
        if (workshopTracks.ContainsKey(track))
            workshopTracks[track] = data;
        else
            workshopTracks.Add(track, data);
    }

    public static void LoadWorkshopCar(SteamUGCDetails_t details, string folder)
    {
        Instance.StartCoroutine(Instance.LoadWorkshopCarAsync(details, folder));
    }

    /// <summary>
    /// Waits for carTextures so the texture loads at the end have somewhere to store their results.
    /// The Steam title replaces the JSON's model name and becomes the workshopCars key. The Id from
    /// the JSON keys allCarsById.
    /// </summary>
    private IEnumerator LoadWorkshopCarAsync(SteamUGCDetails_t details, string folder)
    {
        while (carTextures == null)
            yield return new WaitForSecondsRealtime(1);

        Msg.Trigger("msg.on_loading_detail", String.Format("Loading workshop car: {0}", details.m_rgchTitle));

        var model = details.m_rgchTitle;
        var carJson = FileUtils.ReadTextZipped($"{folder}/item.car");
        var data = (CarSO)ScriptableObject.CreateInstance("CarSO");
        JsonUtility.FromJsonOverwrite(carJson, data);
        data.Model = details.m_rgchTitle;
        data.WorkshopId = details.m_nPublishedFileId.m_PublishedFileId;
        if (workshopCars.ContainsKey(model))
            workshopCars[model] = data;
        else
            workshopCars.Add(model, data);
        if (allCarsById.ContainsKey(data.Id))
            allCarsById[data.Id] = data;
        else
            allCarsById.Add(data.Id, data);

        yield return LoadWorkshopCarTextures(data, folder);
    }

    /// <summary>
    /// Loads a track data from track JSON uncached.
    /// </summary>
    /// <param name="trackName"></param>
    /// <param name="isCustom"></param>
    /// <returns>whether the track data was loaded</returns>
    public static bool LoadTrackDataUncached(string trackName, bool isCustom, TrackData target)
    {
        if (isCustom)
            Msg.Trigger("msg.on_loading_detail", string.Format("Loading custom track: {0}", trackName));
        else
            Msg.Trigger("msg.on_loading_detail", string.Format("Loading factory track: {0}", trackName));

        // Clearing first keeps values from a previous load of the same object from surviving where
        // the new JSON leaves fields out.
        target.ClearAll();

        if (isCustom)
        {
            var fileName = TrackSavePath(trackName, isCustom);
            if (!File.Exists(fileName))
            {
                Debug.LogWarning("File does not exist: " + fileName);
                return false;
            }

            JsonUtility.FromJsonOverwrite(FileUtils.ReadTextZipped(fileName), target);
            target.CalculateValidity();
        }
        else
        {
            JsonUtility.FromJsonOverwrite(
                ResourceUtils.LoadJsonText("Tracks/" + trackName)
                , target);
            target.IsValid = true;
        }

        // Copies the track's road width into its path for both sources, so both carry the same
        // width setting.
        target.Path.ExpectedWidth = target.RoadWidth;

        return true;
    }

    private IEnumerator LoadTrackImages()
    {
        factoryTrackImages = new Dictionary<string, Sprite>();
        customTrackImages = new Dictionary<string, Sprite>();

        // load factory track images
        foreach (var track in factoryTracks.Keys)
        {
            // The factory preview sprite sits at the same Resources path as the track JSON and is
            // told apart by asset type. A missing sprite is stored as null.
            var resPath = Path.Combine("Tracks", track);
            var sprReq = Resources.LoadAsync<Sprite>(resPath);
            while (!sprReq.isDone)
                yield return null;
            var spr = ((Sprite)sprReq.asset);
            factoryTrackImages.Add(track, spr);
            IncrementItemsLoaded();
        }

        // load custom track images
        foreach (var track in customTracks.Keys)
        {
            var jpgFileName = CustomTrackSavePath(track, "jpg");

            // Progress is counted before the image request, so a custom image that fails to load
            // still fills its unit.
            IncrementItemsLoaded();

            yield return LoadTrackImageAsync(track, jpgFileName, customTrackImages);
        }

        trackImagesLoaded = true;
    }

    public static void AddCustomTrackImage(String track)
    {
        var url = CustomTrackSavePath(track, "jpg");
        Debug.LogFormat("Will add custom track image: {0}: {1}", track, url);
        Instance.StartCoroutine(Instance.LoadTrackImageAsync(track, url, Instance.customTrackImages));
    }

    /// <summary>
    /// Steam avatars are cached by the string form of the Steam ID. A cache hit sets the sprite at
    /// once. Otherwise the image is fetched synchronously, and if Steam has no image yet, nothing
    /// is cached and the target keeps its current sprite.
    /// </summary>
    public static void LoadSteamAvatarImage(string nickname, CSteamID steamId, Image target)
    {
        if (Instance.steamAvatars.ContainsKey(steamId.ToString()))
        {
            if (target != null)
                target.sprite = Instance.steamAvatars[steamId.ToString()];
            return;
        }

        Instance.LoadSteamAvatar(nickname, steamId, (sprite) =>
        {
            if (target != null)
                target.sprite = sprite;
        });
    }

    /// <summary>
    /// Starts a fresh load even when the image is already cached. The result replaces the cache
    /// entry and is also assigned to the given Image once it arrives.
    /// </summary>
    public static void LoadCustomTrackImageUncached(string track, Image target)
    {
        var url = CustomTrackSavePath(track, "jpg");
        Instance.StartCoroutine(Instance.LoadTrackImageAsync(track, url, Instance.customTrackImages, (sp) => target.sprite = sp));
    }

    private void LoadSteamAvatar(string nick, CSteamID steamId, Action<Sprite> onComplete)
    {
        Msg.Trigger("msg.on_loading_detail", String.Format("Loading Steam avatar: {0}", nick));

        var tex = SteamImages.GetSteamFriendImage(nick, steamId);
        if (tex == null)
            return;
        // The Steam image is copied without mipmaps before it becomes a sprite.
        tex = ResourceUtils.CopyTextureNotMipMapped(tex);
        var spr = ResourceUtils.TextureToSprite(tex);
        var key = steamId.ToString();
        if (steamAvatars.ContainsKey(key))
            steamAvatars[key] = spr;
        else
            steamAvatars.Add(key, spr);
        if (onComplete != null)
            onComplete.Invoke(spr);
    }

    /// <summary>
    /// Loads any JPG or PNG path into the given dictionary, adding or replacing by track name. The
    /// optional callback runs only when the load succeeds, so callers are not told about failures.
    /// </summary>
    private IEnumerator LoadTrackImageAsync(String track, String url, Dictionary<string, Sprite> targetDict, Action<Sprite> onFinished = null)
    {
        if (targetDict == null)
        {
            Debug.LogErrorFormat("Tryign to load track image for {0} ({1}) into null cache!", track, url);
            yield break;
        }

        url = MiscUtils.FixUrl(url);
        Msg.Trigger("msg.on_loading_detail", String.Format("Loading custom track image: {0}", track));

        UnityWebRequest req = UnityWebRequestTexture.GetTexture(url);
        yield return req.SendWebRequest();

        var iterator = 0;
        while (!req.isDone && !req.isNetworkError && !req.isHttpError)
        {
            if (++iterator > 10000)
            {
                Debug.LogError("Could not download url for 10k yields: " + url);
                yield break;
            }

            yield return null;
        }

        if (req.isNetworkError || req.isHttpError)
        {
            Debug.LogWarningFormat("Failed loading track sprite: {0}. Error: {1}", url, req.error);
            yield break;
        }

        var sp = ResourceUtils.TextureToSprite(ResourceUtils.DownloadedTexture(req, true));
        if (targetDict.ContainsKey(track))
            targetDict[track] = sp;
        else
            targetDict.Add(track, sp);
        if (onFinished != null)
            onFinished.Invoke(sp);
    }

    /// <summary>
    /// Stopping the coroutines mid-load leaves their loaded flags false, so IsLoading keeps
    /// reporting true until something starts a reload.
    /// </summary>
    private void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
    }
    /// <summary>
    /// Every known car keyed by its Id: factory and custom cars from LoadCars, plus Workshop cars
    /// added as they download.
    /// </summary>
    private Dictionary<string, CarSO> allCarsById;

    private Dictionary<string, CarSO> customCars;

    /// <summary>
    /// Keyed by Steam item title. Created with the object, not in LoadEverything, so Workshop cars
    /// survive full reloads.
    /// </summary>
    private Dictionary<string, CarSO> workshopCars = new Dictionary<string, CarSO>();

    /// <summary>
    /// Created once and never replaced, keyed by graphics type plus part name. It stays null until
    /// the first LoadCarTextures run, which the Workshop loaders wait for.
    /// </summary>
    private Dictionary<string, Texture> carTextures;

    private Dictionary<string, Sprite> carSprites;

    private Dictionary<string, GameObject> gameObjects;

    /// <summary>
    /// Names of custom PNG paint jobs found on disk, without extension, refreshed on each paint job
    /// load.
    /// </summary>
    private List<string> paintJobs;
    private Dictionary<string, Texture> paintJobTextures;

    private Dictionary<string, Sprite> paintJobSprites;

    /// <summary>
    /// Filled in the inspector. Demo cars are only used by GetRandomDemoCar, while factory cars are
    /// the base of every car list.
    /// </summary>
    [SerializeField]
    private CarSO[] DemoRaceCars;

    [SerializeField]
    private CarSO[] FactoryCars;

    [SerializeField]
    private Sprite[] FactoryPaintJobs;

    /// <summary>
    /// Holds both public and system factory tracks, keyed by resource name.
    /// </summary>
    private Dictionary<String, TrackData> factoryTracks;

    private Dictionary<String, TrackData> customTracks;

    /// <summary>
    /// The Workshop track and image maps and the Steam avatar cache are created with the object, so
    /// LoadEverything never resets them.
    /// </summary>
    private Dictionary<String, TrackData> workshopTracks = new Dictionary<string, TrackData>();

    private Dictionary<String, Sprite> factoryTrackImages;

    private Dictionary<String, Sprite> customTrackImages;
    private Dictionary<String, Sprite> workshopTrackImages = new Dictionary<string, Sprite>();
    private Dictionary<String, Sprite> steamAvatars = new Dictionary<string, Sprite>();

    private Dictionary<string, Sprite> avatars;

    /// <summary>
    /// Holds the same keys as avatars, but each sprite is a copy with mip levels, for the default
    /// path through LoadAvatar.
    /// </summary>
    private Dictionary<string, Sprite> avatarsMipMapped;

    private List<string> factoryAvatarNames;

    /// <summary>
    /// Set by the first Awake and read by every static member, none of which checks it for null.
    /// </summary>
    private static CachedResources Instance;

    private bool avatarsLoaded = false;
    private bool carsLoaded = false;
    private bool carTexturesLoaded = false;
    private bool paintJobsLoaded = false;
    private bool tracksLoaded = false;
    private bool trackImagesLoaded = false;
    private bool isMiscLoaded = false;

    /// <summary>
    /// The shared progress total and the count done so far, which all loaders add to for the
    /// loading screen.
    /// </summary>
    private int itemsToLoad = 0;
    private int itemsLoaded = 0;
}
