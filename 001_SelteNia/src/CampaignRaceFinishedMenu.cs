  /*
   * The rewards screen after a campaign race. On its first switch-in it counts one more attempt
   * for each racer not announced dead and one more for the stage. It applies the initial rewards,
   * clears each racer's mission, moves the campaign to the next stage and saves. After that it
   * clears the race-finished flag, so CampaignMainMenu opens the dashboard next time. The
   * stage-rewards tutorial is marked as seen only when this object is destroyed, and only if it
   * was started here.
   */
  using System.Linq;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;
  
  public class CampaignRaceFinishedMenu : BaseRewardsMenu {
      int switchedInCount;
      bool seenTutorial;
      
      public void Start () {
          ToggleButton.onClick.AddListener(OnToggle);
      }
      
      protected override void OnSwitchedIn () {
          switchedInCount++;
          
          // The second and later switch-ins return here, so attempts and rewards are applied only
          // once per instance.
          if (switchedInCount > 1) {
              Debug.LogWarningFormat("Switched into campaign race finished menu more than once: {0}", switchedInCount);
              return;
          }
          
          Clean();
          
          var stage = CampaignStage.Current;
          stageRewardItems = new System.Collections.Generic.Dictionary<Racer, StageRewardItem>();
          
          // Racers announced dead get no attempt, no reward and keep their mission.
          foreach (var racer in Campaign.Current.Racers.Where(r => !r.IsAnnouncedDead)) {
              var result = racer.GetResult(stage);
              if (racer.IsHuman) {
                  Debug.LogFormat("Will increase attempts for res from {0} to +1", result.Attempts);
              }
              // For example, a result with 2 attempts goes to 3. The debug log only reports this
              // for human racers.
              result.Attempts++;
              
              ApplyInitialRewards(result, racer);
              
              racer.Mission = null;
          }
              
          stage.Attempts++;
          Campaign.ToNextStage(stage);
          
          Campaign.SaveState();
          
          GameRuntime.SetParam(Const.RuntimeCampaignRaceFinished, false);
          
          if (Toggle(false) == 0) {
              Toggle(all: true);
          }
          
          if (!Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_STAGE_REWARDS)) {
              // Set only when the tutorial is started here. OnDestroy checks it before marking the
              // tutorial as seen.
              seenTutorial = true;
              StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_STAGE_REWARDS, 1f));
          }
          
          Msg.Trigger("msg.on_campaign_refresh_top_bar");
      }
          
      void ApplyInitialRewards (StageResult res, Racer racer) {
          var rewards = StageReward.GetInitialRewardsForStage(res, racer);
          ApplyRewards(rewards, racer, showRacerTotalPoints: false);
          SortEntries();
      }
      
      void OnDestroy () {
          if (seenTutorial) {
              Progression.MarkTutorialAsSeen(TutorialItemId.CAMPAIGN_STAGE_REWARDS);
          }
      }
  }
