  /*
   * The entry menu of the campaign scene. It waits for cached resources, loads the most recent
   * save when no campaign is active, and then sends the player to the right menu. LateUpdate
   * checks every tenth frame until CachedResources has finished loading. It then runs the startup
   * steps once: fade out the loading screen, load the save, clear the menu stack, broadcast the
   * ready and updated messages, and call OnSwitchedIn. OnSwitchedIn goes through a fixed order:
   * lore cutscene, racer setup, season cutscene, and finally the race-finished menu, the dashboard
   * or the racer list.
   */
  using System.Linq;
  using UnityEngine;
  
  public class CampaignMainMenu : BaseMenu {
      
      private bool isReady;
  
      void LateUpdate () {
          // isReady makes the startup run only once. OnSwitchedIn also sets it, so an earlier
          // switch-in stops the polling too.
          if (!isReady && Time.frameCount % 10 == 0) {
              if (CachedResources.IsLoading) {
                  return;
              }
              
              isReady = true;
              
              LoadingScreen.Instance.FadeOutIfNecessary();
              
              LoadIfNecessary();
              
              MenuSwitch.MenuStack.Clear();
              
              Msg.Trigger("msg.on_campaign_ready");
              Msg.Trigger("msg.on_campaign_updated");
              
              OnSwitchedIn();
          }
      }
      
      void LoadIfNecessary () {
          if (Campaign.Current == null) {
              // Picks the save with the latest UpdatedAt. With no saves at all, it logs an error
              // and goes back to the MainMenu scene.
              var save = Campaign.AvailableSaves
                  .OrderByDescending(s => s.UpdatedAt)
                  .FirstOrDefault();
              
              if (save == null) {
                  Debug.LogError("Cannot load campaign scene, no campaign saves!");
                  SwitchToScene("MainMenu");
                  return;
              }
                  
              Campaign.LoadState(save);
          }
      }
      
      protected override void OnSwitchedIn () {
          // Every switch-in resets the race mode to a normal race and clears the quick race flag.
          ConfigurationState.RaceModeType = RaceMode.RaceModeType.Race;
          GameRuntime.SetParam(Const.RuntimeQuickRace, false);
          StartCoroutine(SteamLeaderboards.PrepareLeaderboardNames());
          
          isReady = true;
          
          // With no campaign state, no menu is chosen. This happens when LoadIfNecessary found no
          // save.
          if (Campaign.Current == null) {
              Debug.LogWarning("Trying to verify if racers are added, but campasign state is not set!");
              return;
          }
          
          Msg.Trigger("msg.on_input_activate_cat", "Menu");
              
          // The flag is set before the cutscene so it plays only once. When ShowCutscenes is not
          // 1, the flag is still set and the flow goes on to the checks below.
          if (!Campaign.Current.IsLoreIntroductionMade) {
              Campaign.Current.IsLoreIntroductionMade = true;
              
              if (ConfigurationState.ShowCutscenes == 1) {
                  var cutscene = new GameLoreCutscene();
                  
                  CutsceneMenu.Show(cutscene);
                  return;
              }
          }
          
          // With no racers, the selection is cleared and the player is sent to the Add Racer Menu.
          // The rest of the chain is skipped until a racer exists.
          if (Campaign.Current.RacerCount == 0) {
              Racer.Selected = null;
              SwitchToMenu("Add Racer Menu");
              
              if (!Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_RACER_SETUP)) {
                  StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_RACER_SETUP, 1f));
              }
  
              return;
          }
          
          // The season intro flag is saved before the cutscene may be shown, so it will not play
          // again after a reload.
          if (!Campaign.Current.IsSeasonIntroductionMade) {
              Campaign.Current.IsSeasonIntroductionMade = true;
              Campaign.SaveState();
              
              if (ConfigurationState.ShowCutscenes == 1) {
                  var cutscene = new SeasonIntroductionCutscene();
                  CutsceneMenu.Show(cutscene);
                  return;
              }
          }
          
          // The race-finished flag is checked first. Otherwise the dashboard opens and a message
          // asks for the current week to be generated.
          if (Campaign.Current.IsRacersSelected) {
              if (GameRuntime.GetBool(Const.RuntimeCampaignRaceFinished)) {
                  SwitchToMenu("Campaign Race Finished Menu");
              } else {
                  SwitchToMenu("Campaign Dashboard Menu");
                  
                  Msg.Trigger("msg.on_generate_week", Campaign.Current.CurrentWeek);
              }
              
          } else {
              SwitchToMenu("Racer List Menu");
              
              if (!Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_SEASON_LINEUP)) {
                  StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_SEASON_LINEUP, 1f));
              }
          }
      }
      
      void OnEnable () {
          SubscribeMenuEvents();
      }
      
      void OnDisable () {
          // Stops pending invokes and coroutines, such as tutorial and leaderboard work, when the
          // menu is disabled.
          CancelInvoke();
          StopAllCoroutines();
          
          UnsubscribeMenuEvents();
      }
  }
