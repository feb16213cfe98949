using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Scene-held registry of shared visuals: car materials and sprites, paint jobs, trail gradients,
/// camera curves, effect and marker prefabs and the day-time mask. The fields are filled in the
/// scene; the helpers below build on them.
/// </summary>
public class GraphicsResources : MonoBehaviour
{
    public static GraphicsResources Instance;

    /// <summary>
    /// Seconds an effect instance lives before it is destroyed.
    /// </summary>
    const float EffectLifetime = 5f;

    public AnimationCurve CameraVelocityDistanceCurve = AnimationCurve.Linear(0f, 1f, 20f, 1f);
    public AnimationCurve CameraZoomMultiplierCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

    public Gradient TarmacTrail = new Gradient();
    public Gradient DirtTrail = new Gradient();
    public Gradient GrassTrail = new Gradient();
    public Gradient SnowTrail = new Gradient();
    public Gradient OilTrail = new Gradient();
    public Gradient BloodTrail = new Gradient();

    public Color Gold = new Color(1f, 0.84f, 0f);
    public Color Silver = new Color(0.75f, 0.75f, 0.75f);
    public Color Bronze = new Color(0.8f, 0.5f, 0.2f);
    public Color ShadowColor = new Color(0f, 0f, 0f, 0.5f);
    public Sprite AvatarNotFoundImage;
    public Sprite[] PaintJobs = new Sprite[0];
    public SpriteRenderer DayTimeMask;

    public Material CarBody;
    public Material CarOverlay;
    public Material CarWindow;
    public Material UICarBody;
    /// <summary>
    /// Shared shadow materials, one per whole unit of shadow height.
    /// </summary>
    public Material[] ShadowMaterials = new Material[0];

    public TargetMarker TargetMarkerPrefab;
    public TargetCompass TargetCompassPrefab;
    public GameObject TreeHitEffect;
    public GameObject TreeBreakEffect;
    public GameObject BushHitEffect;
    public GameObject ExplosionEffect;
    public GameObject GlassBreakEffect;

    readonly Dictionary<string, Sprite> carSprites = new Dictionary<string, Sprite>();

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

    void OnEnable()
    {
        Msg.Subscribe("msg.on_day_time_changed", new UnityAction<int>(OnDayTime));
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_day_time_changed", new UnityAction<int>(OnDayTime));
    }

    /// <summary>
    /// Day time 0 is day; any later time of day darkens the scene with the mask.
    /// </summary>
    public void OnDayTime(int dayTime)
    {
        DayTimeMask.gameObject.SetActive(dayTime > 0);
    }

    /// <summary>
    /// Sets the renderer's sprite to the cached car part, drawn at the car's pixels per unit.
    /// </summary>
    public void SetCarSprite(SpriteRenderer renderer, string graphicsType, string part, float pixelsPerUnit)
    {
        renderer.sprite = CarSprite(graphicsType, part, pixelsPerUnit);
    }

    public void SetCarSprite(Sprite[] sprites, int index, string graphicsType, string part, float pixelsPerUnit)
    {
        sprites[index] = CarSprite(graphicsType, part, pixelsPerUnit);
    }

    /// <summary>
    /// The cached part sprite, or a copy of it at the given pixels per unit; null when the part is
    /// not cached.
    /// </summary>
    Sprite CarSprite(string graphicsType, string part, float pixelsPerUnit)
    {
        var sprite = CachedResources.GetCarPartSprite(graphicsType, part);
        if (sprite == null || pixelsPerUnit <= 0 || Mathf.Approximately(sprite.pixelsPerUnit, pixelsPerUnit))
        {
            return sprite;
        }
        var key = graphicsType + part + pixelsPerUnit;
        Sprite scaled;
        if (!carSprites.TryGetValue(key, out scaled) || scaled == null)
        {
            scaled = Sprite.Create(sprite.texture, sprite.rect, new Vector2(0.5f, 0.5f), pixelsPerUnit);
            scaled.name = sprite.name;
            carSprites[key] = scaled;
        }
        return scaled;
    }

    public static Material CarBodyMaterial()
    {
        return NewMaterial(Instance.CarBody);
    }

    public static Material CarOverlayMaterial()
    {
        return NewMaterial(Instance.CarOverlay);
    }

    public static Material CarWindowMaterial()
    {
        return NewMaterial(Instance.CarWindow);
    }

    public static Material UICarBodyMaterial()
    {
        return NewMaterial(Instance.UICarBody);
    }

    /// <summary>
    /// Each car gets its own copy, since it sets its own paint job on it.
    /// </summary>
    static Material NewMaterial(Material source)
    {
        return source != null ? new Material(source) : null;
    }

    /// <summary>
    /// The shared shadow material for that height, or null when there is none.
    /// </summary>
    public static Material ShadowMaterial(float height)
    {
        var index = Mathf.RoundToInt(height);
        var materials = Instance.ShadowMaterials;
        if (index < 0 || index >= materials.Length)
        {
            return null;
        }
        return materials[index];
    }

    public static Color RandomColor => new Color(Random.value, Random.value, Random.value, 1f);

    public static Sprite RandomPaintJob()
    {
        return Instance.PaintJobs.RandomFrom();
    }

    public static IEnumerator LoadExternalImage(Image target, string path)
    {
        return ResourceUtils.SetStreamingSpriteFullPath(target, path, 100);
    }

    public static TargetMarker CreateTargetMarker()
    {
        return Instantiate(Instance.TargetMarkerPrefab);
    }

    public static TargetCompass CreateTargetCompass()
    {
        return Instantiate(Instance.TargetCompassPrefab);
    }

    public static void TreeHitEffectAt(Vector3 position)
    {
        EffectAt(Instance.TreeHitEffect, position, Quaternion.identity);
    }

    public static void TreeBreakEffectAt(Vector3 position)
    {
        EffectAt(Instance.TreeBreakEffect, position, Quaternion.identity);
    }

    public static void BushHitEffectAt(Vector3 position)
    {
        EffectAt(Instance.BushHitEffect, position, Quaternion.identity);
    }

    public static void AddExplosionAt(Vector3 position)
    {
        EffectAt(Instance.ExplosionEffect, position, Quaternion.identity);
    }

    /// <summary>
    /// The glass flies off along the hit's relative velocity.
    /// </summary>
    public static void GlassBreakFxAt(Vector3 position, Vector3 relativeVelocity)
    {
        EffectAt(Instance.GlassBreakEffect, position, Quaternion.FromToRotation(Vector3.up, relativeVelocity));
    }

    static void EffectAt(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        var effect = Instantiate(prefab, position, rotation, Instance.transform);
        Destroy(effect, EffectLifetime);
    }
}
