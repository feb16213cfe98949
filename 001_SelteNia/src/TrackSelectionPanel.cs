/*
 * Track picker menu that fills its container with track cards and filters them. Update waits until
 * CachedResources has finished loading, then starts a coroutine once. The coroutine adds factory,
 * workshop and custom track cards one per frame, and the first factory card becomes the menu's
 * first selection. Search text and Refresh hide cards whose names fail TrackNameMatches. Reload
 * destroys the cards and loads them again. In the track editor the toggle button sends a menu-back
 * message; otherwise it flips the other panels.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TrackSelectionPanel : MonoBehaviour
{
    public RaceTrackCard RaceTrackCardPrefab;
    public Transform Container;
    public TMP_InputField SearchInput;
    public GameObject[] OtherPanels;
    public Button AllTracksToggleButton;
    [System.NonSerialized]
    public bool ShowOnlyCustom = false;
    public bool IsForTrackEditor = false;

    SwitchableMenu swMenu;

    /// <summary>
    /// True only while the current switchable menu is the quick-race track menu.
    /// </summary>
    public static bool IsVisible => SwitchableMenu.Current?.MenuName == "Quick Race Tracks Menu";

    private void Awake()
    {
        swMenu = GetComponentInParent<SwitchableMenu>();
    }

    private void Start()
    {
        SearchInput.onValueChanged.AddListener(OnTextChanged);
        AllTracksToggleButton.onClick.AddListener(ToggleAllTracks);
    }

    private void ToggleAllTracks()
    {
        // In the track editor the toggle button acts as a back button.
        if (IsForTrackEditor)
        {

            Msg.Trigger("msg.on_menu_back");
            return;
        }

        foreach (var panel in OtherPanels)
        {
            // Flips each panel's active state, so pressing twice restores the layout.
            panel.SetActive(!panel.activeSelf);
        }
    }

    private void OnTextChanged(string query)
    {
        // Shows only cards whose name matches the query, with the custom-only flag applied.
        for (int i = 0; i < Container.childCount; i++)
        {
            var card = Container.GetChild(i).GetComponent<RaceTrackCard>();
            card.gameObject.SetActive(card.TrackNameMatches(query, ShowOnlyCustom));
        }
    }

    bool isLoaded = false;

    void Update()
    {
        // Loading starts once; nothing here resets isLoaded.
        if (isLoaded) return;
        if (CachedResources.IsLoading) return;

        isLoaded = true;
        StartCoroutine(LoadAllCards());
    }

    public void Refresh()
    {
        RaceTrackCard first = null;

        for (int i = 0; i < Container.childCount; i++)
        {
            var card = Container.GetChild(i).GetComponent<RaceTrackCard>();
            // An empty query tests only the custom-only filter. The first visible card becomes the
            // menu's first selection, or the toggle button if none is visible.
            bool predicate = card.TrackNameMatches("", ShowOnlyCustom);
            card.gameObject.SetActive(predicate);
            if (predicate && first == null) first = card;
        }

        if (first != null)
            swMenu.FirstToSelect = first.Button.GetComponent<MenuButton>();
        else
            swMenu.FirstToSelect = AllTracksToggleButton.GetComponent<MenuButton>();
    }

    public void Reload(System.Action callback = null)
    {
        for (int i = 0; i < Container.childCount; i++)
            Destroy(Container.GetChild(i).GetComponent<RaceTrackCard>().gameObject);
        // Cleared so the first factory card loaded next becomes the first selection.
        swMenu.FirstToSelect = null;
        StartCoroutine(LoadAllCards(callback));
    }

    /// <summary>
    /// Yields after each card, spreading instantiation over frames. The callback runs only after
    /// all three lists are loaded.
    /// </summary>
    IEnumerator LoadAllCards(System.Action callback = null)
    {
        // Factory tracks
        foreach (var trackName in FactoryTracks.Names)
        {
            var card = Instantiate(RaceTrackCardPrefab, Container);
            card.IsForTrackEditor = IsForTrackEditor;
            card.transform.localScale = Vector3.one;
            card.Load(trackName, false, false);
            if (swMenu.FirstToSelect == null)
                swMenu.FirstToSelect = card.Button.GetComponent<MenuButton>();
            yield return null;
        }

        // workshop tracks
        foreach (var trackName in CachedResources.WorkshopTrackNames)
        {
            var card = Instantiate(RaceTrackCardPrefab, Container);
            card.IsForTrackEditor = IsForTrackEditor;
            card.transform.localScale = Vector3.one;
            card.Load(trackName, false, true);
            yield return null;
        }

        // custom tracks
        foreach (var trackName in CachedResources.CustomTrackNames)
        {
            var card = Instantiate(RaceTrackCardPrefab, Container);
            card.IsForTrackEditor = IsForTrackEditor;
            card.transform.localScale = Vector3.one;
            card.Load(trackName, true, false);
            yield return null;
        }

        callback?.Invoke();
    }

    private void OnBack()
    {
        // Opens the other panels again on back if the first of them is hidden. This needs at least
        // one entry in OtherPanels.
        if (!OtherPanels[0].activeSelf)
            ToggleAllTracks();
    }

    private void OnEnable()
    {
        // Only the non-editor panel listens for menu back. In the editor, ToggleAllTracks sends
        // that message itself.
        if (!IsForTrackEditor) Msg.Subscribe("msg.on_menu_back", OnBack);
    }

    private void OnDisable()
    {
        if (!IsForTrackEditor) Msg.Unsubscribe("msg.on_menu_back", OnBack);
    }

}
