/*
 * Runs the paint job picker panel. Show opens it with a callback and the caller that gets focus
 * back, rebuilding the buttons first when reloadRequired is set. A pick, the no-paint-job button,
 * a back message or losing focus closes it through Hide. Update watches the UI selection and
 * closes the panel after a short delay once focus leaves it. isShowing changes one frame after
 * Show and Hide through SetShowing, so IsVisible and Update lag by a frame. LockCG is shown while
 * the panel is hidden and hidden while it is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
public class PaintJobChoiceView : MonoBehaviour
{
    /// <summary>
    /// Set at start, after opening the folder or the Steam button, and on focus loss, so the next
    /// Show rebuilds the list.
    /// </summary>
    public bool reloadRequired;
    /// <summary>
    /// Set by the latest Awake and cleared on destroy. IsVisible reads it.
    /// </summary>
    public static PaintJobChoiceView Instance;
    void Awake()
    {
        Instance = this;
    }
    private void OnDestroy()
    {
        Instance = null;
    }
    bool somethingWasEverSelected;
    public static bool IsVisible
    {
        get
        {
            return Instance != null && Instance.isShowing;
        }
    }

    bool prevSelectedWasPartOfThisPanel;
    bool isHidingSoon;

    System.Action<string> onSelectedAction;
    private CanvasGroup cg;
    bool isShowing;
    public CanvasGroup LockCG;

    public Button NoPaintJobButton;
    public GameObject NoPaintJobSelectedActive;
    public Button OpenFolderButton;
    public Button SteamBrowseButton;
    public PaintJobPatternSelectButton ButtonPrefab;

    public Transform Container;
    public bool IsForQuickRace = false;
    Selectable callerButton = null;

    void Start()
    {
        isShowing = false;
        cg = GetComponent<CanvasGroup>();
        HideCanvas(cg);
        NoPaintJobButton.onClick.AddListener(SelectNoTexture);
        OpenFolderButton.onClick.AddListener(OpenPaintJobFolder);
        SteamBrowseButton.onClick.AddListener(OpenSteamworks);
        reloadRequired = true;
    }

    /// <summary>
    /// Rebuilds every button once the cache has read the paint-job folder again. Quick race uses
    /// the highest racer level, otherwise the selected racer's level, never below 1.
    /// </summary>
    IEnumerator Reload(string selectedName)
    {
        reloadRequired = false;
        CachedResources.ReloadCustomPaintJobs();
        // Waits until the cache has finished reading before the old buttons are replaced.
        while (CachedResources.IsLoading)
            yield return null;
        Cleanup();
        int numLevels = IsForQuickRace ? Progression.State.MaxRacerLevel : Racer.Selected.Level;
        numLevels = Mathf.Max(1, numLevels);
        int numUnlocked = ProgressionLock.UnlockedPaintJobs(numLevels);

        List<string> paintjobPatterns = CachedResources.AllPaintJobNames;
        int unlockedIdx = 0;
        for (int i = 0; i < paintjobPatterns.Count; i++)
        {
            string name = paintjobPatterns[i];
            bool isCustom = CachedResources.CustomPaintJobs.Contains(name);
            var newButton = Instantiate(ButtonPrefab, Container, false);
            // Names starting with _Workshop_ get the Steam icon.
            newButton.SetMetadata(isCustom, name.StartsWith("_Workshop_"));
            newButton.AddListener(name, OnSelectPaintJob);
            newButton.PaintJobImage.sprite = CachedResources.GetPaintJobSprite(name);
            // Custom paint jobs are never locked, and because of the short-circuit they do not
            // advance unlockedIdx. For example, with 2 unlocked and the list custom, A, B, C, the
            // custom one plus A and B are usable and C is locked.
            newButton.SetLocked((!isCustom) && !(unlockedIdx++ < numUnlocked));
        }
        SetSelected(selectedName);
    }

    void Hide()
    {
        somethingWasEverSelected = false;
        HideCanvas(cg);
        ShowCanvas(LockCG);
        StartCoroutine(SetShowing(false));
        if (callerButton != null)
        {
            // Gives UI focus back to the button that opened the panel.
            GameInput.UINavigationCrutch.SelectObject(callerButton, false);
            callerButton = null;
        }
    }

    IEnumerator SetShowing(bool showing)
    {
        yield return null;
        this.isShowing = showing;
    }

    void Update()
    {
        if (!isShowing || isHidingSoon)
            return;


        GameObject sel = GameInput.UINavigationCrutch.CurrentlySelected;

        // No selection after focus was inside the panel means something else was clicked.
        if (sel == null)
        {
            if (prevSelectedWasPartOfThisPanel)
            {
                prevSelectedWasPartOfThisPanel = false;
                // Was deselected, that means some other canvas was clicked lets close this canvas
                StartCoroutine(HideAsync());
            }
            return;
        }
        var component = sel.GetComponentInParent<PaintJobChoiceView>();
        // Focus on an object outside this panel closes it, but only once something inside was
        // selected since Show. The frames before focus first lands in the panel therefore do not
        // close it.
        if (component == null)
        {
            if (somethingWasEverSelected)
            {
                StartCoroutine(HideAsync());
                return;
            }
        }
        else
        {
            prevSelectedWasPartOfThisPanel = true;
            somethingWasEverSelected = true;
        }
    }

    IEnumerator HideAsync()
    {
        somethingWasEverSelected = false;
        prevSelectedWasPartOfThisPanel = false;
        isHidingSoon = true;
        // isHidingSoon keeps Update from starting a second hide during this 0.1 s real-time wait.
        yield return new WaitForSecondsRealtime(0.1f);
        Hide();
        isHidingSoon = false;
    }
    void HideCanvas(CanvasGroup c)
    {
        // A null group is ignored.
        if (c != null)
        {
            c.alpha = 0f;
            c.interactable = false;
            c.blocksRaycasts = false;
        }
    }

    void ShowCanvas(CanvasGroup c)
    {
        c.alpha = 1f;
        c.interactable = true;
        c.blocksRaycasts = true;
    }

    public void Show(string selectedName, System.Action<string> onSelected, Selectable callerButton)
    {
        this.callerButton = callerButton;
        somethingWasEverSelected = false;
        // The reload runs up to its first wait right here. When it finishes, it marks selectedName
        // on the new buttons itself.
        if (reloadRequired)
            StartCoroutine(Reload(selectedName));
        HideCanvas(LockCG);
        ShowCanvas(cg);
        // Marks the current choice on the buttons already present. An empty name shows the
        // no-paint-job marker instead.
        SetSelected(selectedName);
        onSelectedAction = onSelected;
        StartCoroutine(SetShowing(true));
    }

    void OnSelectPaintJob(string texname)
    {
        if (onSelectedAction != null)
        {
            onSelectedAction(texname);
        }
        Hide();
    }

    void SelectNoTexture()
    {
        // Passes null to the callback to mean no paint job.
        SetSelected(null);
        OnSelectPaintJob(null);
    }

    void OpenPaintJobFolder()
    {
        FileUtils.OpenOSFolder(CachedResources.CustomPaintJobsDir);
        reloadRequired = true;
    }

    void OpenSteamworks()
    {
        reloadRequired = true;
    }

    public void SetSelected(string texname)
    {
        if (string.IsNullOrEmpty(texname))
        {
            NoPaintJobSelectedActive.SetActive(true);
        }
        else
        {
            NoPaintJobSelectedActive.SetActive(false);
        }

        // Each button shows its marker only when texname equals its own name.
        foreach (var button in Container.GetComponentsInChildren<PaintJobPatternSelectButton>())
        {
            button.MaybeSelect(texname);
        }
    }

    void Cleanup()
    {
        foreach (var button in Container.GetComponentsInChildren<PaintJobPatternSelectButton>())
        {
            Destroy(button.gameObject);
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing application focus marks the list for rebuild and closes the panel.
        if (!focusStatus)
        {
            reloadRequired = true;
            Hide();
        }
    }

    void OnBack()
    {
        if (isShowing)
        {
            Hide();
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_menu_back", OnBack);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_menu_back", OnBack);
        // Clearing the flags and stopping coroutines drops any pending SetShowing, HideAsync or
        // Reload.
        isShowing = false;
        isHidingSoon = false;
        CancelInvoke();
        StopAllCoroutines();
    }

}
