/*
 * Places and sizes the minimap panel by human count and the configured scale and position. It
 * refreshes on the minimap-changed message and fades to invisible at race end. The CanvasGroup
 * added in Start does not block pointer raycasts.
 */
using UnityEngine;

public class RaceMinimapView : MonoBehaviour {
    public Vector2[] Pivots;
    public Vector2[] PivotsSingleplayer;

    public Vector2[] AnchorMinMax;
    public Vector2[] AnchorMinMaxSingleplayer;

    public Vector2[] MinimapSizes;

    public RectTransform MinimapTransform;
    private CanvasGroup cg;

    private void Start() {
        cg = gameObject.AddComponent<CanvasGroup>();
        cg.blocksRaycasts = false;

        OnMinimapChanged(0);
    }

    private void Hide() {
        cg.alpha = 0;
    }

    /// <summary>
    /// The argument is unused, and settings are read from ConfigurationState. Training or slalom
    /// leaves the layout untouched.
    /// </summary>
    private void OnMinimapChanged(int a) {
        if (GameRuntime.GetBool(Const.TrainingOrSlalom)) return;

        var ms = ConfigurationState.MinimapScale;
        if (ms == 0) {
            cg.alpha = 0;
        } else {
            cg.alpha = 1;
        }

        var rt = GetComponent<RectTransform>();

        // Takes the human count minus one, floored at 0. One human uses the configured
        // single-player position, and three humans use index 2.
        var numHumans = Mathf.Max(BaseRace.HumanCount - 1, 0);

        Debug.LogFormat("Humans in race for camera: {0}", numHumans + 1);

        if (numHumans == 0) {
            var pos = ConfigurationState.MinimapPosition;
            rt.pivot = PivotsSingleplayer[pos];
            rt.anchorMin = AnchorMinMaxSingleplayer[pos];
            rt.anchorMax = AnchorMinMaxSingleplayer[pos];
        } else {
            rt.pivot = Pivots[numHumans];
            rt.anchorMin = AnchorMinMax[numHumans];
            rt.anchorMax = AnchorMinMax[numHumans];
        }

        rt.anchoredPosition = Vector2.zero;
        // Size scales with the setting, so scale 0 collapses the panel to zero size as well as
        // hiding it.
        rt.sizeDelta = MinimapSizes[numHumans] * ms;

        MinimapTransform.anchoredPosition = Vector2.zero;
        MinimapTransform.sizeDelta = MinimapSizes[numHumans] * ms;
    }

    private void OnEnable() {
        Msg.Subscribe<int>("msg.on_minimap_changed", OnMinimapChanged);
        Msg.Subscribe("msg.on_race_end", Hide);
    }

    private void OnDisable() {
        Msg.Unsubscribe<int>("msg.on_minimap_changed", OnMinimapChanged);
        Msg.Unsubscribe("msg.on_race_end", Hide);
    }
}
