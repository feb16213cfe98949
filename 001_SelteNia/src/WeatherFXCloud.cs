/*
 * A single drifting cloud with its shadow. It picks a random sprite, size and rotation, takes a
 * spawn point from WeatherFXClouds, moves with the wind and fades with camera zoom through two
 * curves. Every 250 frames it checks whether it has left the track bounds. If it has, it fades out
 * over 10 seconds, respawns elsewhere and fades back in; inTransition blocks further checks until
 * that finishes.
 */
using UnityEngine;

public class WeatherFXCloud : MonoBehaviour
{
    public Sprite[]       CloudSprites;
    public SpriteRenderer Cloud;
    public SpriteRenderer CloudShadow;
    public AnimationCurve CameraSizeToTransparencyCurve;
    public AnimationCurve CameraSizeToScaleCurve;
    public Vector2        Offset;
    public Vector2        Wind;
    public WeatherFXClouds Clouds;
    public float          WindStrength;
    public Bounds         Bounds;
    public Camera         Cam;

    private float alphaMultiplier = 1f;
    private bool  inTransition;
    private float shadowAlpha;
    private float scale;

    void Start()
    {
        shadowAlpha = CloudShadow.color.a;
        // Normalized so that WindStrength alone sets the speed in units per second.
        Wind.Normalize();
        RandomizeCloud();
    }

    void RandomizeCloud()
    {
        int cloudNum = Random.Range(0, CloudSprites.Length);
        Cloud.sprite = CloudSprites[cloudNum];
        CloudShadow.sprite = CloudSprites[cloudNum];

        // The integer Range excludes its upper bound, giving a whole size from 3 to 14. The spawn
        // check also uses this value for spacing.
        scale = Random.Range(3, 15);
        transform.position = Clouds.SafePositionFor(this, scale);
        float rotation = Random.Range(0,360);

        Cloud.transform.localRotation = Quaternion.Euler(0,0,rotation);
        CloudShadow.transform.localRotation = Quaternion.Euler(0,0,rotation);

        // This scale lasts only until the first Update, which rescales the cloud by the zoom
        // curve. The shadow keeps this scale and its offset.
        Cloud.transform.localScale = Vector3.one * scale * 2f;
        Cloud.transform.localPosition = Vector3.zero;
        CloudShadow.transform.localScale = Vector3.one * scale;
        CloudShadow.transform.localPosition = Offset;
    }

    void Update()
    {
        transform.Translate(Wind * WindStrength * Time.deltaTime);
        float size = Cam.orthographicSize;
        Cloud.transform.localScale = new Vector3(1,1,1) * scale * CameraSizeToScaleCurve.Evaluate(size);
        
        Color c = Cloud.color;
        // alphaMultiplier is the fade factor set by FadeAlpha, so zoom transparency and the
        // recycle fade combine.
        c.a = CameraSizeToTransparencyCurve.Evaluate(size) * alphaMultiplier;
        Cloud.color = c;
        if (inTransition)
            return;

        // Throttles the bounds test, so a cloud can drift outside the bounds for up to 249 frames
        // before it is recycled.
        if (Time.frameCount % 250 != 0)
            return;
        
        if (!Bounds.Contains(transform.position)) Recycle();
    }

    void Recycle()
    {
        inTransition = true;
        LTDescr tween = LeanTween.value(gameObject, 1,0, 10);
        tween.setOnUpdate(FadeAlpha);
        tween.setOnComplete(Respawn);

    }

    void FadeAlpha(float val)
    {
        alphaMultiplier = val;
        Color c = CloudShadow.color;
        // Shadow alpha is scaled from its starting value, so a full fade-in restores the original
        // alpha.
        c.a = shadowAlpha * val;
        CloudShadow.color = c;
    }

    void Respawn()
    {
        RandomizeCloud();
        LTDescr tween = LeanTween.value(gameObject, 0, 1, 10);
        tween.setOnUpdate(FadeAlpha);
        tween.setOnComplete(FinishRespawn);
    }

    void FinishRespawn()
    {
        inTransition = false;
    }
}
