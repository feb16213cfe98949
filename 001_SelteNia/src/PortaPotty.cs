/*
 * Toilet prop that tips over when hit hard enough. SetUpright swaps the upright and sideways
 * sprites and colliders, plays a randomly chosen fall animation on the sideways sprite, and
 * consumes its HittableObject 0.1 s later. Each tipping hit also sends a speed-boost message with
 * value 5 to whatever hit it. Leaving an editor test drive stands it back up.
 */
using System.Collections;
using System.Collections.Generic;
using SelteNia;
using UnityEngine;

public class PortaPotty : MonoBehaviour, ITrackObject {
    [SerializeField] ParticleSystem fecalExplosionFX;
    [SerializeField] ParticleSystem fecalTrailFX;

    public GameObject UprightSprite, SidewaysSprite;
    public SpriteRenderer SidewaysSR;
    public Collider UprightCollider, SidewaysCollider;
    public float TipOverSpeedKMH = 50f;
    [SerializeField] Sprite[] FallSpritesBack, FallSpritesBackClosed, FallSpritesFront, 
        FallSpritesFrontNoFlap, FallSpritesLeft, FallSpritesRight;
    [SerializeField] float frameDuration = 0.02f;
    public HittableObject Hittable;
    bool isUpright = true;
    public bool IsPendingAddition;
    const string ColdWeaponTag = "ColdWeapon";
    bool isSub;

    void Awake()
    {
        SetUpright(true);
    }

    /// <summary>
    /// Called from Awake, from the test-drive reset and on a hit, so both values must leave sprites
    /// and colliders consistent.
    /// </summary>
    void SetUpright(bool upright) {
        isUpright = upright;

        UprightSprite.SetActive(isUpright);
        SidewaysSprite.SetActive(!isUpright);
        UprightCollider.enabled = isUpright;
        SidewaysCollider.enabled = !isUpright;
        // The effects are toggled only on a 40% roll. A fall may show no mess, and a failed roll
        // on reset leaves them as they were.
        if (UnityEngine.Random.value > 0.6f && fecalExplosionFX != null && fecalTrailFX != null)
        {
            fecalExplosionFX.gameObject.SetActive(!upright);
            fecalTrailFX.gameObject.SetActive(!upright);
        }
        if (!upright) {
            StartCoroutine(AnimateFall());
            // Invoke looks the method up by name, so renaming Consume breaks this call without a
            // compile error.
            Invoke("Consume", 0.1f);
        }
    }

    IEnumerator AnimateFall() {
        Sprite[] spriteSet;
        // The int overload returns 0 to 5, one value per sprite set.
        switch (UnityEngine.Random.Range(0, 6))
        {
            case 0:
                spriteSet = FallSpritesFront;
                break;
            case 1:
                spriteSet = FallSpritesLeft;
                break;
            case 2:
                spriteSet = FallSpritesRight;
                break;
            case 3:
                spriteSet = FallSpritesBack;
                break;
            case 4:
                spriteSet = FallSpritesFrontNoFlap;
                break;
            case 5:
                spriteSet = FallSpritesBackClosed;
                break;
            default:
                spriteSet = FallSpritesFront;
                break;
        }
        // Each frame shows for frameDuration; for example, 10 frames at 0.02 s take 0.2 s. An
        // empty set leaves the current sprite.
        for (int i = 0; i < spriteSet.Length; i++)
        {
            SidewaysSR.sprite = spriteSet[i];
            yield return new WaitForSeconds(frameDuration);
        }
    }
    void Consume() {
        if (!Hittable.IsConsumed) {
            Hittable.Consume(null);
        }
    }

    void OnCollisionEnter(Collision other) {
        if (!isUpright) {
            return;
        }
        if (IsPendingAddition) {
            return;
        }
        if (other.gameObject == gameObject) {
            return;
        }
        // Example: a relative speed of 10 gives about 108 and tips it over; from a body under mass
        // 3 it drops to about 21.6, below the default 50.
        float relVel = other.relativeVelocity.magnitude * 10.799999f;
        if (!other.rigidbody || other.rigidbody.mass < 3f) {
            relVel *= 0.2f;
        }
        if (relVel > TipOverSpeedKMH || other.gameObject.CompareTag(ColdWeaponTag)) {
            SetUpright(false);
            Msg.Trigger("msg.on_car_speed_boost", other.gameObject, 5);
        }
    }
    public void SetPendingAddition(bool pending) {
        IsPendingAddition = pending;
        // Only the upright collider is toggled; the sideways one stays as SetUpright left it.
        UprightCollider.enabled = !pending;
    }
    public float GetRadius() {
        return 1f;
    }
    void OnTestDrive(bool isTestDrive, bool isAi) {
        if (!isTestDrive) {
            SetUpright(true);
        }
    }
    void OnEnable() {
        if (!isSub) {
            isSub = true;
            Msg.SubscribeBool(Msg.ON_ED_TEST_DRIVE, OnTestDrive);
        }
    }
    private void OnDestroy() {
        Msg.UnsubscribeBool(Msg.ON_ED_TEST_DRIVE, OnTestDrive);
    }
}
