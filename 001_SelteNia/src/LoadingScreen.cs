/*
 * Keeps one loading overlay alive across scene loads. Awake makes the first instance the shared
 * Instance and shows it at once. ShowNow picks an animation and starts the tips; FadeOut tweens
 * the canvas alpha to zero, and DeactivateAnim then hides everything. canFadeOut links the two
 * halves: ShowNow sets it and FadeOut clears it, so each show allows one fade. While enabled, the
 * overlay writes loading-detail messages, scene loads and error logs into its detail text and
 * progress bar, and it turns menu sounds off while shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public class LoadingScreen : MonoBehaviour
{
    public static LoadingScreen Instance;
    public CanvasGroup cg;
    [SerializeField] Canvas canvas;
    public TMP_Text LoadingText;
    public TMP_Text LoadingDetailText;
    public GameObject[] AnimatedLoadingScreens;
    GameObject currentAnim;
    /// <summary>
    /// Shared across instances. It holds the last hint set through SetText, and ClearText empties
    /// it.
    /// </summary>
    public static string Text = "";
    public Color NormalHintColor;
    public Color ErrorColor;

    /// <summary>
    /// Index of the animation picked last time. It stays -1 until ShowNow first runs, so the first
    /// pick may be any index.
    /// </summary>
    public int lastScreen = -1;

    Slider slider;

    bool canFadeOut;
    bool isVisible;

    public bool IsVisible { get { return isVisible; } }
    public void HideProgress()
    {
    }

    public void ShowProgress()
    {
    }

    /// <summary>
    /// Adds 0.1 before clamping, so the bar never shows less than a tenth: 0.5 shows 0.6, and
    /// anything from 0.9 up shows full.
    /// </summary>
    public float Progress { set { slider.value = Mathf.Clamp01(value + 0.1f); } }

    public void IncreaseProgress(float by = 0.002f)
    {
        slider.value += by;
    }

    public void SetText(string text)
    {
        Text = text;
        LoadingText.color = NormalHintColor;
        LoadingText.SetText(Text);
    }

    void Awake()
    {
        // The first instance becomes the shared one and survives scene changes; any later copy
        // destroys itself.
        if (Instance == null)
        {
            Instance = this;
            this.slider = GetComponentInChildren<Slider>();
            // All animations start hidden so that only the one ShowNow picks is visible.
            foreach (var child in AnimatedLoadingScreens)
            {
                child.SetActive(false);
            }
            ShowNow();
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }

    public void FadeOutIfNecessary()
    {
        if (canFadeOut)
            FadeOut();
    }

    public void ShowNow()
    {
        LoadingDetailText.SetText("Loading...");
        int randomScreen = UnityEngine.Random.Range(0, AnimatedLoadingScreens.Length);
        // With more than one animation, it draws again until the pick differs from last time. For
        // example, with three animations and lastScreen 1, only 0 or 2 is kept. The int
        // Random.Range excludes its upper bound.
        if (AnimatedLoadingScreens.Length > 1)
        {
            while (randomScreen == lastScreen)
            {
                randomScreen = UnityEngine.Random.Range(0, AnimatedLoadingScreens.Length);
            }
        }
        lastScreen = randomScreen;
        currentAnim = AnimatedLoadingScreens[randomScreen];
        currentAnim.SetActive(true);
        slider.gameObject.SetActive(true);
        cg.alpha = 1f;
        isVisible = true;
        canvas.gameObject.SetActive(true);
        canFadeOut = true;
        // The first tip appears at once, and tips then change every 10 seconds until
        // DeactivateAnim cancels them.
        StartCoroutine(DisableMenuSounds());
        InvokeRepeating("CycleRandomTip", 0f, 10f);
    }

    private IEnumerator DisableMenuSounds()
    {
        // Waits one frame before marking menu sounds not ready. DeactivateAnim sets them ready
        // again.
        yield return null;
        MenuSounds.Instance.Ready = false;
    }

    void CycleRandomTip()
    {
        SetText(RandomText.Tip);
    }

    public void FadeOut()
    {
        // canFadeOut stays false from the start of a fade until ShowNow runs again.
        if (!canFadeOut)
        {
            Debug.LogWarning("Loading Screen: Trying to fade out while it cannot be done!");
            return;
        }
        canFadeOut = false;
        // Drops any tween still running on this object, so two fades never write alpha at once.
        LeanTween.cancel(gameObject);
        // Delay and duration are divided by TimeScale and run on real time. At TimeScale 2, the
        // fade waits 0.05 s and lasts 0.25 s.
        LeanTween.value(gameObject, 1f, 0f, 0.5f / ConfigurationState.TimeScale).setDelay(0.1f / ConfigurationState.TimeScale).setIgnoreTimeScale(true).setEaseOutCubic()
                .setOnUpdate(UpdateAlpha)
                .setOnComplete(DeactivateAnim);
    }
    public void DeactivateAnim()
    {
        canvas.gameObject.SetActive(false);
        isVisible = false;
        currentAnim?.SetActive(false);
        slider.gameObject.SetActive(false);
        CancelInvoke("CycleRandomTip");
        LoadingDetailText.SetText("");
        MenuSounds.Instance.Ready = true;
    }
    public void ClearText()
    {
        Text = "";
        LoadingText.SetText("");
    }

    void UpdateAlpha(float v)
    {
        cg.alpha = v;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Fills the bar, because Progress clamps 1.1 to 1.
        Progress = 1f;
    }

    void OnLoadingDetail(string detailText)
    {
        LoadingDetailText.SetText(detailText);
    }

    void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        // Only errors reach the detail line; warnings and plain logs are ignored.
        if (type == LogType.Error)
        {
            LoadingDetailText.SetText(condition);
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_loading_detail", new UnityAction<string>(OnLoadingDetail));
        SceneManager.sceneLoaded += OnSceneLoaded;
        Application.logMessageReceived += OnLogMessage;
    }

    void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
        isVisible = false;
        Msg.Unsubscribe("msg.on_loading_detail", new UnityAction<string>(OnLoadingDetail));
        SceneManager.sceneLoaded -= OnSceneLoaded;
        Application.logMessageReceived -= OnLogMessage;
    }
}
