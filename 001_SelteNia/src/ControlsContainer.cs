/*
 * Shows an on-screen list of the bindings for one racer's controller in the current context. Load
 * picks a controller and calls Reload, which rebuilds ControlsContainerItem children for the
 * matching Rewired actions. Update rebuilds again when the last active controller or the
 * photo-mode flag changes. After each rebuild, the layout group and size fitter stay on for a few
 * frames and are then switched off. The race end and input mapper messages trigger Hide and
 * ForceReload.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;

public class ControlsContainer : MonoBehaviour
{
    public TMP_Text ControllerNameText;
    public ControlsContainerItem ItemPrefab;
    CanvasGroup cg;
    Controller lastController;
    bool shouldNotLoad
    {
        get
        {
            // True when temporary disable is set or the controls option is 0; the object then
            // deactivates itself.
            return GameRuntime.GetBool(Const.IsTemporaryDisable) || ConfigurationState.ShowControls == 0;
        }
    }
    [SerializeField]
    ContentSizeFitter fitter;
    [SerializeField]
    VerticalLayoutGroup layout;
    /// <summary>
    /// The frame countdown for the layout pass: 1 after a rebuild, 0 on the next Update, then -1
    /// with layout off on the one after.
    /// </summary>
    int fitFrames;
    Racer racer;
    Player player;
    public bool IsForEvenPlayerNumber;
    bool forceHide;
    bool photoMode;

    void Start() {
        HideIfUnnecessary();
        if(shouldNotLoad)
        {
            gameObject.SetActive(false);
        }
    }

    public void Load(Racer racer, Player player) {
        this.racer = racer;
        this.player = player;
        // For AI racers or under temporary disable, every later method returns early, so nothing
        // is built or shown.
        forceHide = racer.IsAI || GameRuntime.GetBool(Const.IsTemporaryDisable);

        if (forceHide) {
            return;
        }

        Controller controller = player.controllers.GetLastActiveController();

        // Order of choice: a last active controller that differs from the stored one, otherwise
        // the first joystick, otherwise the keyboard. A repeated last active controller therefore
        // falls through to the joystick branch.
        if (controller != null && controller != lastController) {
            lastController = controller;
        } else if (player.controllers.joystickCount > 0) {
            lastController = player.controllers.Joysticks[0];
        } else {
            lastController = player.controllers.Keyboard;
        }

        Reload();
    }

    public void Show() {
        if (forceHide) {
            return;
        }

        if (cg == null)
        {
            cg = GetComponent<CanvasGroup>();
        }
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);

            if (child == transform)
            {
                continue;
            }

            child.gameObject.SetActive(true);
        }
        cg.alpha = 1f;
        gameObject.SetActive(true);
    }

    public void HideIfUnnecessary() {
        if (ConfigurationState.ShowControls == 0) {
            Hide();
        }
        if (shouldNotLoad)
        {
            gameObject.SetActive(false);
        }
    }

    void Hide()
    {
        if (cg == null)
        {
            cg = GetComponent<CanvasGroup>();
        }
        cg.alpha = 0f;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);

            if (child == transform)
            {
                continue;
            }

            child.gameObject.SetActive(false);
        }
    }

    void Update() {
        if (forceHide || player == null) {
            return;
        }

        // A rebuild triggered in this Update gets fitFrames 1, so the layout runs on the next two
        // frames before being disabled.
        if (fitFrames == 0) {
            fitFrames = -1;
            layout.enabled = false;
            fitter.enabled = false;
        } else if (fitFrames > 0) {
            fitFrames--;
        }

        bool renewPhotoMode = GameRuntime.GetBool(Const.Photo);
        Controller controller = player.controllers.GetLastActiveController();

        if (controller != null) {
            // A changed photo flag forces a rebuild, because ShowActiveActionSource filters by
            // that flag.
            if (controller != lastController || renewPhotoMode != photoMode) {
                lastController = controller;
                Reload();
            }
        }

        photoMode = renewPhotoMode;
    }

    void Reload() {
        if (forceHide) {
            return;
        }

        ForceReload();
    }

    void ForceReload() {
        if (forceHide || player == null) {
            return;
        }

        fitFrames = 1;
        fitter.enabled = true;
        layout.enabled = true;

        // Old rows are destroyed before new ones are added, so repeated reloads do not pile up
        // items.
        ControlsContainerItem[] items = GetComponentsInChildren<ControlsContainerItem>();
        foreach (ControlsContainerItem item in items)
        {
            Destroy(item.gameObject);
        }

        ControllerNameText.SetText(lastController.name);

        // Each mapped action is offered; ShowActiveActionSource decides which ones produce rows.
        for (int i = 0; i < ReInput.mapping.Actions.Count; ++i) {
            ShowActiveActionSource(ReInput.mapping.Actions[i]);
        }
    }

    void ShowActiveActionSource(InputAction action) {
        // Photo mode takes precedence over the pedestrian check, which takes precedence over race.
        if (GameRuntime.GetBool(Const.Photo)) {
            // Show only photo
            if (action.categoryId != 5) {
                return;
            }
        } else if (racer.IsPedestrian) {
            // Show only on_foot
            if (action.categoryId != 4) {
                Debug.LogFormat("Action {1} category {0} is not ped!", action.categoryId, action.descriptiveName);
                return;
            }
        } else if (action.categoryId != 2) {
            // Show only race
            return;
        }

        List<ActionElementMap> result = new List<ActionElementMap>();
        // Collects every element map on the chosen controller type that is bound to this action,
        // so one action can yield several rows.
        player.controllers.maps.GetElementMapsWithAction(lastController.type, action.id, false, result);

        ActionElementMap element = null;
        for (int j = 0; j < result.Count; ++j) {
            element = result[j];
            // alt-fire is disabled
            bool isFireAlt = element.actionId == 27 || element.actionId == 44;
            // Actions 27 and 44 are left out in time attack and in races outside a championship.
            if (isFireAlt && (RaceMode.IsTimeAttack || (RaceMode.IsRace && !GameRuntime.GetBool(Const.Championship)))) {
                continue;
            }

            // Action 18 is left out in time attack or under temporary disable.
            bool isStarter = element.actionId == 18 && (RaceMode.IsTimeAttack || GameRuntime.GetBool(Const.IsTemporaryDisable));
            if (isStarter) {
                continue;
            }

            ControlsContainerItem item = Instantiate(ItemPrefab, transform);
            item.transform.localScale = Vector3.one;
            item.Load(element.elementIdentifierName, element.actionDescriptiveName, IsForEvenPlayerNumber);
        }
    }

    void OnEnable()
    {
        // On race end the list is hidden, and closing the input mapper rebuilds it with the new
        // bindings.
        Msg.Subscribe("msg.on_race_end", Hide);
        Msg.Subscribe("msg.on_input_mapper_hidden", ForceReload);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_race_end", Hide);
        Msg.Unsubscribe("msg.on_input_mapper_hidden", ForceReload);
    }
}
