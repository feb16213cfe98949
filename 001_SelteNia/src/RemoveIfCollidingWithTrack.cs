/*
 * Keeps props off the road. Outside track editing, Start waits until track generation and the road
 * colliders are ready. It then removes the object if a sphere of radius 1.5 touches the Track
 * layer, or disables this component if not. In the editor, each play-mode message rechecks the
 * overlap, counts invalid objects in a shared counter, places an error marker and tints the
 * sprites. Leaving play mode restores their color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoveIfCollidingWithTrack : MonoBehaviour {
    RoadCreator RoadCreator;
    static int invalidObjectCount = 0;
    static readonly Color InvalidColor = new Color(1, 0, 0, 0.5f);
    static readonly Color InvisibleColor = new Color(1, 1, 1, 0);
    static readonly Color RegularColor = new Color(1, 1, 1, 1);
    public static int InvalidObjectCount => invalidObjectCount;
    SpriteRenderer[] renderers;
    bool isSubscribedToOnPlayMode;
    bool isColored;
    bool isInEditor;
    bool isSub;

    /// <summary>
    /// RoadCreator is assigned only in Start, so both coroutines need Start to have passed its
    /// early return.
    /// </summary>
    bool IsLoading => GenerateTrack.IsGeneratingOrLoading || !RoadCreator.ColliderPiecesUpdated;

    void Start() {
        isInEditor = GameRuntime.GetBool(Const.BOOL_IN_EDITOR);
        // While editing, except during screenshots, nothing is removed automatically.
        if (isInEditor && TrackEditor.IsEditingMode && !ScreenshotCamera.IsTakingScreenshot) {
            return;
        }
        RoadCreator = Track.Current.rc;
        StartCoroutine(RemoveIfColliding());
    }
    /// <summary>
    /// Resets the shared count, which OnPlayMode only ever increments.
    /// </summary>
    public static void ClearCounter() {
        invalidObjectCount = 0;
    }
    IEnumerator RemoveIfColliding() {
        while (IsLoading) {
            yield return null;
        }
        if (IsCollidingWithTrack()) {
            if (isInEditor) {
                // In the editor the object is only deactivated; elsewhere it is removed through
                // ObjectsEditor.
                gameObject.SetActive(false);
            }
            else {
                ObjectsEditor.Instance.Remove(gameObject, false);
            }
        }
        else {
            this.enabled = false;
        }
    }
    bool IsCollidingWithTrack() {
        // Trigger colliders on the Track layer count as overlaps too.
        return Physics.CheckSphere(transform.position, 1.5f, LayerMask.GetMask("Track"), QueryTriggerInteraction.Collide);
    }
    IEnumerator ColorIfColliding() {
        while (IsLoading) {
            yield return null;
        }
        if (renderers == null) {
            renderers = GetComponentsInChildren<SpriteRenderer>();
        }
        // Invalid objects turn half-transparent red, or fully transparent while a screenshot is
        // taken.
        Color color = ScreenshotCamera.IsTakingScreenshot ? InvisibleColor : InvalidColor;
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].color = color;
        }
    }
    void RestoreColor() {
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].color = RegularColor;
        }
    }

    void OnPlayMode(bool isPlayMode) {
        if (!gameObject.activeInHierarchy) {
            return;
        }
        if (isPlayMode && IsCollidingWithTrack()) {
            invalidObjectCount++;
            isColored = true;
            TrackValidator.AddErrorMarkerAt(transform.position);
            StartCoroutine(ColorIfColliding());
        }
        else if (isColored && renderers != null) {
            RestoreColor();
        }
    }

    void OnEnable() {
        if (!isSub) {
            isSub = true;
            // isSub is set first, so this check runs only once; outside the editor, no play-mode
            // subscription is made.
            if (!GameRuntime.GetBool(Const.BOOL_IN_EDITOR)) {
                return;
            }
            isSubscribedToOnPlayMode = true;
            Msg.SubscribeBool(Msg.ON_PLAY_MODE, OnPlayMode);
        }
    }
    void OnDisable() {
        // A disabled object drops any wait in progress, so it is neither removed nor tinted.
        StopAllCoroutines();
    }

    void OnDestroy() {
        if (isSubscribedToOnPlayMode) {
            Msg.UnsubscribeBool(Msg.ON_PLAY_MODE, OnPlayMode);
        }
    }
}
