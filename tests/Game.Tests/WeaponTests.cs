using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Weapons and battle mode: pickups from the zones, firing from the pools, hits, drops, the powerups, the battle's timer
/// and results.
public class WeaponTests : GameTest
{
    readonly List<string> log = new List<string>();
    Transform prefabs;
    Car carPrefab;
    GameResources res;

    public WeaponTests()
    {
        Application.logMessageReceived += OnLog;
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        base.Dispose();
    }

    void OnLog(string message, string stack, LogType type) => log.Add(type + ": " + message + (type == LogType.Exception ? "\n" + stack : ""));

    // ---- What the scene and its prefabs hold (engine data), assembled as the engine would. ----

    static GameObject Obj(string name, Component parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (Type t in components) Fill(go.AddComponent(t));
        return go;
    }

    static T Add<T>(string name, Component parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

    /// Every unset serialized field holding an engine part (renderer, particles, text, transform, object) gets a child
    /// object of its own, as the prefab's hierarchy would give it.
    static Component Fill(Component c)
    {
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(c) as UnityEngine.Object != null) continue;
                if (ft == typeof(GameObject)) f.SetValue(c, Obj(f.Name, c));
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && (ft.Namespace ?? "").Split('.')[0] is "UnityEngine" or "TMPro")
                {
                    GameObject go = Obj(f.Name, c);
                    f.SetValue(c, ft == typeof(Transform) ? go.transform : Fill(go.AddComponent(ft == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : ft)));
                }
                else if (ft == typeof(Sprite[])) f.SetValue(c, new[] { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) });
            }
        return c;
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static AnimationCurve Flat(float v) => AnimationCurve.Constant(0f, 1000f, v);

    /// The car template as the race scene's resources hold it.
    Car CarPrefab()
    {
        var root = Obj("Car", prefabs, typeof(Rigidbody), typeof(CapsuleCollider), typeof(CarPhysics), typeof(CarHealth),
            typeof(Checkpoints), typeof(CarInput));
        root.tag = "Car";
        root.layer = LayerMask.NameToLayer("Car");
        var physics = root.GetComponent<CarPhysics>();
        physics.AccelerationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        physics.WindResistanceCurve = Flat(1f);
        Set(physics, "offRoadDragCurve", Flat(0f));
        Add<CarGraphics>("Graphics", root.transform).CarShadow = Obj("Shadow", root.transform, typeof(SpriteRenderer), typeof(WithShadow)).GetComponent<WithShadow>();
        Add<CarSounds>("Sounds", root.transform);
        var wheels = Add<CarWheels>("Wheels", root.transform);
        Obj("Pebbles", wheels.TireDustPrefab, typeof(ParticleSystem));
        CarWheel Wheel(string n) => Obj(n, wheels, typeof(BoxCollider), typeof(CarWheel)).GetComponent<CarWheel>();
        (wheels.WheelFL, wheels.WheelFR, wheels.WheelRL, wheels.WheelRR) = (Wheel("FL"), Wheel("FR"), Wheel("RL"), Wheel("RR"));
        Add<CarLights>("Lights", root.transform);
        Add<CameraTarget>("CameraTarget", root.transform).VelocityDistanceCurves = new[] { Flat(0f), Flat(0f), Flat(0f) };
        for (int i = 0; i < 2; i++) Obj("Exhaust" + i, root.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(CarExhaustSmoke));
        var car = (Car)Fill(root.AddComponent<Car>());
        Set(car, "aiDistanceTargetingCurve", AnimationCurve.Linear(0f, 5f, 20f, 15f));
        car.Weapon = Add<CarWeapon>("Weapon", root.transform);
        car.SpeechBubble = Add<CarSpeechBubble>("SpeechBubble", root.transform);
        Obj("SkidPoint", root.transform, typeof(BoxCollider)).layer = LayerMask.NameToLayer("CarSkidPoint");
        return car;
    }

    static CarGearboxSO Gearbox()
    {
        var g = ScriptableObject.CreateInstance<CarGearboxSO>();
        g.MaxAccelerationByGearCurve = AnimationCurve.Linear(0f, 1f, 6f, 0.6f);
        g.DriftBySpeedMultiplierCurve = Flat(1f);
        g.VelocityToRPMByGearCurve = Enumerable.Range(0, 7).Select(_ => AnimationCurve.Linear(0f, 0.2f, 1f, 1f)).ToArray();
        return g;
    }

    /// A weapon prefab: its sprite, its own parts, and the bullet and shell prefabs its gun fires.
    T Weapon<T>() where T : BaseWeapon
    {
        var w = (T)Obj(typeof(T).Name, prefabs, typeof(T)).GetComponent<T>();
        switch (w)
        {
            case WeaponM2 m2:
                m2.BulletPrefab = Bullet();
                m2.ShellPrefab = Obj("Shell", prefabs, typeof(Rigidbody), typeof(BoxCollider)).GetComponent<Rigidbody>();
                break;
            case WeaponShield shield:
                shield.ForceField = Add<WeaponShieldForceField>("ForceField", shield);
                Obj("Glow", shield.ForceField, typeof(ParticleSystem));
                break;
            case WeaponSaw saw:
                saw.SawDisc = Obj("Disc", saw, typeof(Rigidbody), typeof(SphereCollider), typeof(HingeJoint), typeof(AudioSource), typeof(WeaponSawDisc)).GetComponent<WeaponSawDisc>();
                (saw.SawDisc.SawRB, saw.SawDisc.Attachment, saw.SawDisc.SawAudio) =
                    (saw.SawDisc.GetComponent<Rigidbody>(), saw.SawDisc.GetComponent<HingeJoint>(), saw.SawDisc.GetComponent<AudioSource>());
                break;
        }
        return w;
    }

    WeaponBullet Bullet()
    {
        var b = Obj("Bullet", prefabs, typeof(Rigidbody), typeof(BoxCollider), typeof(WeaponBullet)).GetComponent<WeaponBullet>();
        b.tag = "Bullet";
        b.HandleCollision = true;
        return b;
    }

    /// The battle scene: resources, the track, the battle area wall, the tracker and the results panel.
    void LoadBattleScene()
    {
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.CarBattle;
        var scene = new GameObject("Battle Scene");
        scene.SetActive(false);
        prefabs = Obj("Prefabs", scene.transform).transform;
        prefabs.gameObject.SetActive(false);

        res = Add<GameResources>("Game Resources", scene.transform);
        res.CarTemplatePrefab = carPrefab = CarPrefab();
        res.Gearbox = Gearbox();
        res.EngineSounds = Resources.LoadAll<CarSO>("Cars").Select(c => c.SoundType).Distinct()
            .Select(s => { var e = Add<RealisticEngineSound>(s, prefabs); e.name = s; return e; }).ToArray();
        res.TurboSounds = new[] { Add<TurboCharger>("Turbo", prefabs) };
        res.TurboSounds[0].name = "Turbo";
        res.FirearmPrefabs = new BaseWeapon[] { Weapon<WeaponM2>() };
        res.BattleWeaponPrefabs = res.FirearmPrefabs;
        Add<GraphicsResources>("Graphics Resources", scene.transform).PaintJobs = Resources.LoadAll<Sprite>("PaintJobs");

        var cache = Add<CachedResources>("Cached Resources", scene.transform);
        Set(cache, "FactoryCars", Resources.LoadAll<CarSO>("Cars"));
        Set(cache, "DemoRaceCars", new CarSO[0]);
        Set(cache, "FactoryPaintJobs", Resources.LoadAll<Sprite>("PaintJobs"));

        var track = Obj("Track", scene.transform, typeof(PathCreator), typeof(Track));
        track.GetComponent<PathCreator>().path = new CurvePath(Vector2.zero, RoadCreator.DefaultRoadWidth);
        var t = track.GetComponent<Track>();
        (t.TrackSurface, t.GroundSurface) = (Add<DrivableSurface>("Road", t), Add<DrivableSurface>("Ground", t));

        scene.SetActive(true);
        Assert.True(Host.RunUntil(() => !CachedResources.IsLoading));
    }

    Car SpawnCar(string name, Vector2 at, int carIndex = 0)
    {
        var car = UnityEngine.Object.Instantiate(carPrefab);
        car.CarSO = Resources.LoadAll<CarSO>("Cars")[carIndex];
        car.Racer = new Racer { Name = name, AiSkill = 0.5f };
        car.MoveTo(at, Quaternion.identity);
        car.CarIntelligence = car.gameObject.AddComponent<CarIntelligenceBattle>();
        car.Initialize();
        car.gameObject.AddComponent<Driftometer>().Target = car;
        return car;
    }

    static Collider SkidPoint(Car c) => c.transform.Find("SkidPoint").GetComponent<Collider>();
    static Collider Body(Car c) => c.GetComponent<CapsuleCollider>();

    [Fact]
    public void Experiment()
    {
        LoadBattleScene();
        var a = SpawnCar("Ann", new Vector2(0, 0));
        var b = SpawnCar("Bob", new Vector2(0, 20), 1);
        Host.RunFrames(5);
        Assert.Equal(2, Car.CarsInGame.Count);
        Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
    }
}
