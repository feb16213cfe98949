/*
 * Gives each bush a random size and tint, and scales its sphere and box colliders to match. In
 * play mode, a car faster than DestroySpeedKMH hides the bush and removes it through the objects
 * editor, while a slower car only shakes the sprite. A play-mode message toggles the static flag
 * and the box collider, and on leaving play mode it restores anything a hit had hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using static GraphicsResources;

public class BushObject : MonoBehaviour, ITrackObject
{

    public SpriteRenderer SpriteRenderer;
    public float MinSize = 5.0f;
    public float MaxSize = 10.0f;
    public float DestroySpeedKMH = 30.0f;
    public Color TintFrom = Color.white;
    public Color TintTo = Color.white;

    private SphereCollider col;
    private WithShadow ws;
    /// <summary>
    /// The -1 and zero values mean the sizes are not yet captured. The prefab's collider sizes are
    /// therefore read only on the first RedrawTexture, so later redraws scale from them instead of
    /// compounding.
    /// </summary>
    private float originalCircleRadius = -1.0f;
    private Vector2 originalBoxSize = Vector2.zero;
    private float originalBoxDepth;
    private bool isSubscribed;

    void Awake()
    {
        col = GetComponent<SphereCollider>();
        ws = GetComponentInChildren<WithShadow>();
        RedrawTexture();
    }

    public void RedrawTexture()
    {
        var size = Random.Range(MinSize, MaxSize);
        // The scale makes the sprite's bounds diagonal equal the random size. For example, a
        // diagonal of 2 with a size of 8 gives scale 4, which is applied to the sprite and both
        // colliders.
        var scale = size / SpriteRenderer.sprite.bounds.size.magnitude;
        SpriteRenderer.transform.localScale = Vector3.one * scale;
        SpriteRenderer.color = Color.Lerp(TintFrom, TintTo, Random.value);
        if (originalCircleRadius < 0.0f)
        {
            originalCircleRadius = col.radius;
        }
        if (originalBoxSize == Vector2.zero)
        {
            var boxSize = GetComponent<BoxCollider>().size;
            originalBoxSize = boxSize;
            originalBoxDepth = boxSize.z;
        }
        col.radius = originalCircleRadius * scale;
        GetComponent<BoxCollider>().size = new Vector3(originalBoxSize.x, originalBoxSize.y, originalBoxDepth) * scale;
    }

    // Play mode only
    void OnCollisionEnter(Collision other)
    {
        if (other.gameObject.CompareTag("Car"))
        {
            var carPhysics = other.gameObject.GetComponent<SelteNia.CarPhysics>();
            if (carPhysics != null && carPhysics.SpeedKMH > DestroySpeedKMH)
            {
                BushHitEffectAt(transform.position);
                SpriteRenderer.enabled = false;
                if (ws != null) ws.gameObject.SetActive(false);
                col.enabled = false;
                ObjectsEditor.Instance.Remove(gameObject, false);
            }
            else
            {
                // The shake offset is the collision's relative velocity times 0.02, so a 10 m/s
                // impact nudges the sprite by 0.2 units over half a second.
                LeanTween.moveLocal(SpriteRenderer.gameObject, other.relativeVelocity * 0.02f, 0.5f).setEase(LeanTweenType.easeShake);
            }
        }
    }

    void OnPlayMode(bool isPlayMode) {
        gameObject.isStatic = isPlayMode;
        GetComponent<BoxCollider>().enabled = !isPlayMode; // Except for EditorCenterScene, box collider is the same as center scene
        if (!isPlayMode) {
            SpriteRenderer.enabled = true;
            col.enabled = true;
            if (ws != null) ws.gameObject.SetActive(true);
        }
    }

    void OnEnable()
    {
        // The flag stops repeated enable calls from adding the handler twice; the handler is
        // removed only in OnDestroy.
        if (!isSubscribed)
        {
            isSubscribed = true;
            Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        }
    }

    void OnDestroy()
    {
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
        LeanTween.cancel(gameObject);
    }

    public void SetPendingAddition(bool pending) {
        col.enabled = !pending;
        GetComponent<BoxCollider>().enabled = !pending;
    }

    public float GetRadius()
    {
        return 1.5f;
    }
}
