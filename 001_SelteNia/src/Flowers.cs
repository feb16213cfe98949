/*
 * Shows one placeholder sprite in the editor and, on entering play mode, replaces it with
 * procedurally placed flower sprites that are destroyed again on leaving. A shared simplex noise
 * chooses each field's flower sprite from its position. A position-derived random seed makes the
 * scatter, scale and rotation repeat for the same spot.
 */
using UnityEngine;

public class Flowers : MonoBehaviour, ITrackObject {
    // Have same seed for all flower fields
    private static FastNoise Noise;
    public Sprite[] FlowerSprites;
    private const float noiseScale = 3;
    public float SampleRegionSize = 3;

    public SpriteRenderer EditorSprite;
    private bool isPlayMode;

    private bool isSubscribed;

    private void Awake() {
        // Awake runs before OnEnable subscribes to the play-mode message, so isPlayMode is still
        // false here and the editor sprite starts visible.
        EditorSprite.enabled = !isPlayMode;
        if (Noise == null) {
            Noise = new FastNoise(Random.Range(int.MinValue, int.MaxValue));
            Noise.SetNoiseType(FastNoise.NoiseType.Simplex);
        }
    }

    void OnPlayMode(bool enter) {
        isPlayMode = enter;
        EditorSprite.enabled = !enter;
        GetComponent<SphereCollider>().enabled = !enter;
        if (enter) {
            GenerateFlowers();
        } else {
            RemoveFlowers();
        }
        gameObject.isStatic = enter;
    }

    private void RemoveFlowers() {
        foreach (var sprite in transform.GetComponentsInChildren<SpriteRenderer>()) {
            // The editor sprite is kept; every other child renderer is a generated flower.
            if (sprite != EditorSprite) Destroy(sprite.gameObject);
        }
    }

    private Sprite GetFlowerSprite(float noise) {
        // Noise in -1..1 maps to 0..1 and then to an index. With 4 sprites, noise 0 gives 0.5,
        // Lerp 2, so sprite 2; noise 1 would give 4, which is clamped to 3.
        noise = Mathf.InverseLerp(-1, 1, noise);
        int i = Mathf.Min(Mathf.FloorToInt(Mathf.Lerp(0, FlowerSprites.Length, noise)), FlowerSprites.Length - 1);
        return FlowerSprites[i];
    }

    private void GenerateFlowers() {
        // The global Random state is saved and restored at the end, so seeding this field does not
        // disturb other users of Random.
        var prevState = Random.state;
        // For example, position (2, 3) seeds 2 + 39 + 6 = 47.
        Random.InitState(Mathf.RoundToInt(transform.position.x + transform.position.y * 13 + transform.position.x * transform.position.y));
        var sprite = GetFlowerSprite(Noise.GetValue(transform.position.x * noiseScale, transform.position.y * noiseScale));
        var sampleCenter = new Vector2(SampleRegionSize, SampleRegionSize);
        // Sample same region as EditorSprite
        var points = PoissonDiscSampling.GeneratePoints(Random.Range(1.5f, 2.5f), sampleCenter, 30);
        for (int i = 0; i < points.Count; i++) {
            // 8x8 material definition.
            var p = points[i] - new Vector2(4, 4);
            var go = new GameObject("Flower");
            go.layer = LayerMask.NameToLayer("TransparentFX");
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sortingLayerName = "Default";
            renderer.sortingOrder = 1;
            renderer.sprite = sprite;
            go.transform.SetParent(transform, false);
            go.transform.localPosition = p;
            go.transform.localScale = Vector3.one * Random.Range(0.23f, 0.27f);
            go.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
        }
        Random.state = prevState;
    }

    public void SetPendingAddition(bool pending) {
        GetComponent<SphereCollider>().enabled = !pending;
    }

    public float GetRadius() {
        return 10.5f;
    }

    private void OnEnable()
    {
        if (!isSubscribed)
        {
            isSubscribed = true;
            Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        }
    }

    void OnDestroy()
    {
        CancelInvoke();
        StopAllCoroutines();
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }
}
