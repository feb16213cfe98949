using System.Collections.Generic;
using System.Linq;
using SelteNia;
using UnityEngine;

/// <summary>
/// Scene-held registry of the game's templates, weapon prefabs, engine sound presets, track
/// generation params and layer masks. The fields are filled in the scene; the lookups below pick
/// from them.
/// </summary>
public class GameResources : MonoBehaviour
{
    public static GameResources Instance;

    public Car CarTemplatePrefab;
    public CarGhost CarGhostPrefab;
    public Pedestrian PedestrianTemplatePrefab;
    public CarBattleWeaponZone CarBattleWeaponZonePrefab;
    public CarGearboxSO Gearbox;

    public BaseWeapon[] FirearmPrefabs = new BaseWeapon[0];
    public BaseWeapon[] BattleWeaponPrefabs = new BaseWeapon[0];
    public BaseWeapon[] HelicopterWeaponEasyPrefabs = new BaseWeapon[0];
    public BaseWeapon[] HelicopterWeaponPrefabs = new BaseWeapon[0];
    public BaseWeapon[] HelicopterWeaponHardPrefabs = new BaseWeapon[0];
    public WeaponShield WeaponShieldPrefab;
    public WeaponMadFax WeaponMadFaxPrefab;

    public HittableObject[] HittableObjectPrefabs = new HittableObject[0];
    public ObjectGroupTemplate[] ObjectGroupTemplates = new ObjectGroupTemplate[0];
    public Observer ObserverPrefab;
    public PortaPotty PortaPottyPrefab;
    public SnowMan SnowmanPrefab;
    public Color[] PedHairColors = new Color[0];
    public Color[] PedBodyColors = new Color[0];

    public RealisticEngineSound[] EngineSounds = new RealisticEngineSound[0];
    public Muffler[] MufflerSounds = new Muffler[0];
    public SuperCharger[] SuperChargerSounds = new SuperCharger[0];
    public TurboCharger[] TurboSounds = new TurboCharger[0];

    public TrackGenerationParamsSO[] GenParams = new TrackGenerationParamsSO[0];
    public LayerMask EverythingLayerMask;
    public LayerMask RaceTrackLayerMask;
    public LayerMask TrackCollidersLayerMask;

    /// <summary>
    /// The editor menu data, read by LoadTrackEditorData from Resources/TrackEditorData.
    /// </summary>
    public TrackEditorData TrackEditorData;

    /// <summary>
    /// Holds the debug markers drawn by AI prediction; cleared by CleanupDebugObjects.
    /// </summary>
    public Transform DebugObjectsParent;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The layer that only player N's camera renders (players 1 to 4).
    /// </summary>
    public static int GetPlayerCameraLayer(int playerNumber)
    {
        return LayerMask.NameToLayer("Player" + playerNumber);
    }

    public static int GetPlayerCameraLayer(Car car)
    {
        return GetPlayerCameraLayer(car.PlayerNumber);
    }

    /// <summary>
    /// A new instance of a random firearm; the caller picks it up onto a car.
    /// </summary>
    public BaseWeapon RandomFirearmInstance => Instantiate(FirearmPrefabs.RandomFrom());

    /// <summary>
    /// A random battle weapon prefab, picked anew on each read.
    /// </summary>
    public BaseWeapon RandomBattleWeaponPrefab => BattleWeaponPrefabs.RandomFrom();

    public WeaponShield WeaponShieldInstance => Instantiate(WeaponShieldPrefab);

    public WeaponMadFax WeaponMadFaxInstance => Instantiate(WeaponMadFaxPrefab);

    /// <summary>
    /// Slowest and fastest factory cars by speed index; CarSO.RequiredLevel places a car between them.
    /// </summary>
    public CarSO WorstCar => CachedResources.AllFactoryCars.OrderBy(c => c.SpeedIndex).First();

    public CarSO BestCar => CachedResources.AllFactoryCars.OrderByDescending(c => c.SpeedIndex).First();

    public List<CarSO> AllCustomCars()
    {
        return CachedResources.CustomCars;
    }

    public CarSO GetRandomDemoCar()
    {
        return CachedResources.GetRandomDemoCar();
    }

    public Color RandomPedHairColor()
    {
        return PedHairColors.RandomFrom();
    }

    public Color RandomPedBodyColor()
    {
        return PedBodyColors.RandomFrom();
    }

    /// <summary>
    /// Engine presets are named by sound type; a tuned engine (level 1 and up) uses the preset named
    /// type + level when there is one. Null when the type is unknown.
    /// </summary>
    public RealisticEngineSound EngineSoundByName(string soundType, int engineLevel = 0)
    {
        RealisticEngineSound tuned = null;
        if (engineLevel > 0)
        {
            tuned = EngineSounds.FirstOrDefault(s => s != null && s.name == soundType + engineLevel);
        }
        return tuned ?? EngineSounds.FirstOrDefault(s => s != null && s.name == soundType);
    }

    public Muffler MufflerSoundByName(string soundType)
    {
        return MufflerSounds.FirstOrDefault(s => s != null && s.name == soundType);
    }

    public SuperCharger SuperChargerSoundByName(string soundType)
    {
        return SuperChargerSounds.FirstOrDefault(s => s != null && s.name == soundType);
    }

    public TurboCharger TurboSoundByName(string soundType)
    {
        return TurboSounds.FirstOrDefault(s => s != null && s.name == soundType);
    }

    public string[] EngineSoundNames()
    {
        return EngineSounds.Select(s => s.name).ToArray();
    }

    public string[] MufflerSoundNames()
    {
        return MufflerSounds.Select(s => s.name).ToArray();
    }

    public string[] SuperChargerSoundNames()
    {
        return SuperChargerSounds.Select(s => s.name).ToArray();
    }

    public string[] TurboSoundNames()
    {
        return TurboSounds.Select(s => s.name).ToArray();
    }

    /// <summary>
    /// A random params set for a closed track, or for an open one when isOpen is set (any set when none is of that kind).
    /// </summary>
    public TrackGenerationParamsSO RandomGenParams(bool isOpen = false)
    {
        var matching = GenParams.Where(p => p.IsOpen == isOpen).ToArray();
        return (matching.Length > 0 ? matching : GenParams).RandomFrom();
    }

    /// <summary>
    /// The params set of that name, or null.
    /// </summary>
    public TrackGenerationParamsSO GenerationParams(string key)
    {
        return GenParams.FirstOrDefault(p => p.name == key);
    }

    /// <summary>
    /// Params sets that can make the given ground: those that force it, and those that force none.
    /// </summary>
    public TrackGenerationParamsSO[] GenParamsForGroundSurface(TrackData.Surface surface)
    {
        return GenParams.Where(p => !p.ForceGroundSurface || p.ForcedGroundSurface == surface).ToArray();
    }

    public void LoadTrackEditorData()
    {
        TrackEditorData = JsonUtility.FromJson<TrackEditorData>(ResourceUtils.LoadJsonText("TrackEditorData"));
    }

    /// <summary>
    /// The items of the editor menu group with that id, loading the menu data first if needed.
    /// </summary>
    public List<TrackMenuItemData> GetTrackMenuItems(string groupId)
    {
        if (TrackEditorData == null || TrackEditorData.MenuGroups.Count == 0)
        {
            LoadTrackEditorData();
        }
        var group = TrackEditorData.MenuGroups.FirstOrDefault(g => g.Id == groupId);
        return group != null ? group.MenuItems : new List<TrackMenuItemData>();
    }

    /// <summary>
    /// Reads a saved campaign stage track file into data.
    /// </summary>
    public static void LoadCampaignStage(string file, TrackData data)
    {
        JsonUtility.FromJsonOverwrite(FileUtils.ReadTextZipped(file), data);
        data.CalculateValidity();
        data.Path.ExpectedWidth = data.RoadWidth;
    }

    public void CleanupDebugObjects()
    {
        if (DebugObjectsParent == null)
        {
            return;
        }
        foreach (Transform child in DebugObjectsParent)
        {
            Destroy(child.gameObject);
        }
    }
}
