/*
 * Entry menu for quick races. It loads the saved session to decide whether Continue is enabled and
 * wires buttons for a new session and three random modes. A new session is created empty, saved,
 * and the setup scene is opened; each random mode sets the quick-race flag and its mode-specific
 * flags before switching to the quick-race scene. On switch-in, a pending track leaderboard
 * reference opens the leaderboard menu after a short delay.
 */
using SelteNia;
using UnityEngine;
using UnityEngine.UI;

public class QuickRaceMainMenu : BaseMenu
{
    public Button ContinueSessionButton;
    public Button NewSessionButton;
    public Button RandomRaceButton;
    public Button RandomTimeAttackButton;
    public Button RandomBattleButton;

    private void Start()
    {
        GameRuntime.SetParam(Const.IS_QUICK_RACE, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, false);
        QuickRace.Load();
        // Continue is enabled only when a session loaded and it holds at least one racer.
        ContinueSessionButton.interactable = QuickRace.Current != null && QuickRace.Current.RacerCount > 0;
        NewSessionButton.onClick.AddListener(NewSession);
        RandomRaceButton.onClick.AddListener(NewRandomRace);
        RandomTimeAttackButton.onClick.AddListener(NewRandomTimeAttack);
        RandomBattleButton.onClick.AddListener(NewRandomBattle);
    }
    
    protected override void OnSwitchedIn()
    {
        Msg.Trigger(Msgs.ON_DISCORD_ACTIVITY, "In Main Menu", null);
        GameRuntime.SetParam(Const.IS_QUICK_RACE, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, false);
        GameRuntime.SetParam(Const.DAILY_CHALLENGE, false);

        if (!string.IsNullOrWhiteSpace(GameRuntime.GetString(Const.OPEN_LEADERBOARD_REF)))
        {
            // The switch runs 0.1 s later through Invoke by name; CancelInvoke in OnDisable drops
            // it if the menu is disabled first.
            Invoke(nameof(ShowTrackLeaderboard), 0.1f);
        }
    }

    private void ShowTrackLeaderboard()
    {
        SwitchToMenu("Track Leaderboard Menu");
    }

    private void NewSession()
    {
        QuickRace.CreateNew();
        // The new session is saved before the scene switch, so the setup scene loads it from
        // storage.
        QuickRace.Save();
        Msg.Trigger(Msgs.ON_SWITCH_SCENE, SceneNames.QUICK_RACE_SETUP);
    }

    private void NewRandomRace()
    {
        ConfigurationState.DemoMode = 0;
        ConfigurationState.Difficulty = Random.Range(0.5f, 1f);
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
        GameRuntime.SetParam(Const.IS_QUICK_RACE, true);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, false);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, false);
        Msg.Trigger(Msgs.ON_SWITCH_SCENE, SceneNames.QUICK_RACE);
    }

    private void NewRandomTimeAttack()
    {
        // Unlike the race and battle modes, difficulty is not rolled again here, so the previous
        // value remains.
        ConfigurationState.DemoMode = 0;
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.TimeAttack;
        GameRuntime.SetParam(Const.IS_QUICK_RACE, true);
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK, true);
        Msg.Trigger(Msgs.ON_SWITCH_SCENE, SceneNames.QUICK_RACE);
    }

    private void NewRandomBattle()
    {
        ConfigurationState.DemoMode = 0;
        ConfigurationState.Difficulty = Random.Range(0.5f, 1f);
        ConfigurationState.RaceModeType = RaceMode.RaceModeType.CarBattle;
        GameRuntime.SetParam(Const.IS_QUICK_RACE, true);
        // Battle is marked with the CW flag, while time attack uses SCORE_ATTACK_TRACK.
        GameRuntime.SetParam(Const.SCORE_ATTACK_TRACK_CW, true);
        Msg.Trigger(Msgs.ON_SWITCH_SCENE, SceneNames.QUICK_RACE);
    }

    private void OnEnable()
    {
        SubscribeMenuEvents();
    }

    private void OnDisable()
    {
        CancelInvoke();
        StopAllCoroutines();
        UnsubscribeMenuEvents();
    }
}
