/*
 * Picks snow or regular sprites for a building once at start, based on the current track's ground
 * surface. The chimney particles play only on snow. Colliders and the static flag are switched off
 * while the building is pending placement.
 */
using UnityEngine;

public class Building : MonoBehaviour, ITrackObject {
    public SpriteRenderer TopSprite;
    public ParticleSystem Chimney;
    public SpriteRenderer BottomSprite;
    public Sprite[] RegularSprites;
    public Sprite[] SnowSprites;

    void Start() {
        SetSprites();
    }

    private void SetSprites() {
        // Buildings with an empty SnowSprites array keep their authored sprites. Otherwise index 0
        // goes to the top renderer and index 1 to the optional bottom one.
        if (SnowSprites.Length != 0) {
            // Has snow
            if (Track.Current.Data.GroundSurface == TrackData.Surface.Snow) {
                if (Chimney) Chimney.Play();
                TopSprite.sprite = SnowSprites[0];
                if (BottomSprite != null)
                    BottomSprite.sprite = SnowSprites[1];
            } else { // Regular
                if (Chimney) Chimney.Stop();
                TopSprite.sprite = RegularSprites[0];
                if (BottomSprite != null)
                    BottomSprite.sprite = RegularSprites[1];
            }
        }
    }

    public void SetPendingAddition(bool pending) {
        gameObject.isStatic = !pending;
        foreach (var collider in GetComponentsInChildren<Collider>()) {
            collider.enabled = !pending;
        }
    }

    public float GetRadius() {
        return 10.0f;
    }
}
