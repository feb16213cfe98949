/*
 * Resets race state on start, then polls every 17th frame until Steam stats have been received or
 * Steam is flagged broken, and cached resources have finished loading. At that point it fades out
 * the loading screen and makes the Steam buttons interactable only if Steam is initialised and not
 * broken.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : BaseMenu
{
    public Button[] SteamButtons;
    bool isReady;

    void Start()
    {
        GameRuntime.SetParam(Const.PARAM_LOAD_NEW_SCENE, false);
        Campaign.Unload();
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
    }

    protected override void OnSwitchedIn()
    {
        Msg.Trigger("msg.on_discord_activity", "In Main Menu", null);
    }

    protected override void OnSwitchedOut()
    {
    }

    void Update()
    {
        if (!isReady && (Time.frameCount % 17) == 0)
        {
            var isReady = true;

            isReady = SteamStats.Instance.IsStatsReceived || SteamStats.Instance.SteamIsBroken;

            if (CachedResources.IsLoading || !isReady)
                return;
            
            // Setting the field stops further polling, so the fade and the button setup run a
            // single time.
            this.isReady = true;

            LoadingScreen.Instance.FadeOutIfNecessary();

            var steamIsAvailable = SteamStats.Instance.IsInitialized && !SteamStats.Instance.SteamIsBroken;
            for (int i = 0; i < SteamButtons.Length; i++)
            {
                SteamButtons[i].interactable = steamIsAvailable;
            }
        }
    }

    void OnEnable()
    {
        SubscribeMenuEvents();
    }

    void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
        UnsubscribeMenuEvents();
    }
}
