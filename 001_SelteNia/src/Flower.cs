/*
 * Disables the flower's collider during play mode and re-enables it outside play mode. The
 * collider is fetched on the first play-mode message, and the subscription made on first enable
 * lasts until destroy.
 */
using UnityEngine;

public class Flower : MonoBehaviour, ITrackObject {
    private Collider col;
    private bool isSubscribed;


    public void SetPendingAddition(bool pending) {}

    public float GetRadius() {
        return 2.0f;
    }

    void OnPlayMode(bool isPlayMode) {
        if (col == null) {
            col = GetComponent<Collider>();
        }
        col.enabled = !isPlayMode;
    }

    void OnEnable()
    {
        if (!isSubscribed)
        {
            isSubscribed = true;
            Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);
        }
    }

    void OnDestroy()
    {
        Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
    }
}
