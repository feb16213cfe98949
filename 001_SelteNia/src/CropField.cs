/*
 * Shows the snow or regular field sprite once at start, depending on the current track's ground
 * surface, and reports a fixed radius of 4.
 */
using UnityEngine;

public class CropField : MonoBehaviour, ITrackObject {
    public SpriteRenderer Sprite;
    public Sprite RegularSprite;
    public Sprite SnowSprite;

    void Start() {
        SetSprites();
    }

    private void SetSprites() {
        if (Track.Current.Data.GroundSurface == TrackData.Surface.Snow) {
            Sprite.sprite = SnowSprite;
        } else {
            Sprite.sprite = RegularSprite;
        }
    }

    public void SetPendingAddition(bool pending) {}

    public float GetRadius() {
        return 4.0f;
    }
}
