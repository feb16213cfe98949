/*
 * Gives four buttons that start the quick-race scene with preset demo setups: one or two players,
 * with or without weapons. Each button goes through NewRace, which drops any current custom
 * session, rolls a random difficulty, forces Race mode and passes player count and weapons as
 * override params before asking for the scene switch.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoExampleRaceMenu : BaseMenu
{
    [SerializeField] private Button demoRace1PButton;

    [SerializeField] private Button demoRaceWeapons1PButton;

    [SerializeField] private Button demoRace2PButton;

    [SerializeField] private Button demoRaceWeapons2PButton;

    private void Start()
    {
        GameRuntime.SetParam(Const.IS_QUICK_RACE, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, false);

        demoRace1PButton.onClick.AddListener(() =>
        {
            NewRace(1);
        });
        demoRace2PButton.onClick.AddListener(() =>
        {
            NewRace(2);
        });
        demoRaceWeapons1PButton.onClick.AddListener(() =>
        {
            NewRace(1, weapons: true);
        });
        demoRaceWeapons2PButton.onClick.AddListener(() =>
        {
            NewRace(2, weapons: true);
        });
    }

    protected override void OnSwitchedIn()
    {
        Msg.Trigger(Msgs.ON_DISCORD_ACTIVITY, "In Example Race Menu", null);
        GameRuntime.SetParam(Const.IS_QUICK_RACE, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, false);
        GameRuntime.SetParam(Const.DAILY_CHALLENGE, false);
    }

    private void NewRace(int playerCount, bool weapons = false)
    {
        // Clearing QuickRace.Current drops any custom session before the override params are set.
        QuickRace.Current = null;
        ConfigurationState.DemoMode = 0;
        // Unity's float Random.Range includes both ends, so difficulty lands anywhere from 0.5 to
        // 1.
        ConfigurationState.Difficulty = Random.Range(0.5f, 1f);
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
        GameRuntime.SetParam(Const.Override_PLAYER_COUNT, playerCount);
        GameRuntime.SetParam(Const.Override_WEAPONS, weapons);
        Msg.Trigger(Msgs.ON_SWITCH_SCENE, SceneNames.QUICK_RACE);
    }

    private void OnEnable()
    {
        SubscribeMenuEvents();
    }

    private void OnDisable()
    {
        // Pending invokes, coroutines and menu subscriptions are all dropped, so a disabled menu
        // reacts to nothing.
        CancelInvoke();
        StopAllCoroutines();
        UnsubscribeMenuEvents();
    }
}
