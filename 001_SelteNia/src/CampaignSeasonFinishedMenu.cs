  /*
   * The end-of-season rewards screen. On its first switch-in, if the season is already marked
   * finished, the campaign moves straight to the next season. Otherwise it marks the season
   * finished, ranks the living racers by total points and applies rewards by rank. It works out
   * whether a human finished in the top three, sets up the end buttons, and saves. Continue starts
   * a new season. End pays 500000 and ends the campaign as a success. Fail ends it as a failure.
   */
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.Events;
  
  public class CampaignSeasonFinishedMenu : BaseRewardsMenu {
      int switchedInCount;
      
      public Button ContinueCampaignButton;
      public Button EndCampaignButton;
      public Button FailCampaignButton;
      
      public void Start () {
          Clean();
          
          ToggleButton.onClick.AddListener(OnToggle);
          ContinueCampaignButton.onClick.AddListener(OnNewSeason);
          EndCampaignButton.onClick.AddListener(OnEndCampaign);
          FailCampaignButton.onClick.AddListener(OnFailCampaign);
      }
      
      protected override void OnSwitchedIn () {
          switchedInCount++;
          
          if (switchedInCount > 1) {
              Debug.LogWarningFormat("Switched into campaign season finished menu more than once: {0}", switchedInCount);
              return;
          }
          
          StartCoroutine(SteamLeaderboards.PrepareLeaderboardNames());
          
          // The finished flag is saved below on the first pass. A later switch-in that sees it
          // skips the rewards and advances the season.
          if (Campaign.Current.IsSeasonFinished) {
              Campaign.AdvanceSeason();
              
          } else {
              Campaign.Current.IsSeasonFinished = true;
              
              stageRewardItems = new System.Collections.Generic.Dictionary<Racer, StageRewardItem>();
              var deadRacers = new List<Racer>();
              // Only living racers get a rank. For example, in points order A (dead), B, C: B is
              // position 1 and C is position 2.
              var position = 0;
              var hasNextSeason = false;
              
              var racers = Campaign.Current.Racers.OrderByDescending(r => r.PointsTotal);
              foreach (var racer in racers) {
                  // Dead racers get no rank and no rewards.
                  if (racer.IsDead) {
                      deadRacers.Add(racer);
                      
                  } else {
                      position++;
                      
                      // Positions 1 to 3 count as the top three. If any human reaches them, a next
                      // season is available.
                      if (position < 4 && racer.IsHuman) { 
                          hasNextSeason = true;
                      }
                      
                      ApplyInitialRewards(racer, position);
                  }
              }
              
              if (Toggle(false) == 0) {
                  Toggle(all: false);
              }
              
              HandleEndButtons(hasNextSeason);
              
              Campaign.SaveState();
              Msg.Trigger("msg.on_campaign_refresh_top_bar");
          }
      }
      
      /// <summary>
      /// Continue is shown only when a next season is available. If the player can afford 500000,
      /// Fail is hidden. Otherwise Fail is shown only when there is no next season. With no next
      /// season the campaign is marked game over. For example, a player outside the top three
      /// without the cash sees Fail and not Continue.
      /// </summary>
      void HandleEndButtons (bool nextSeasonAvailable) {
          ContinueCampaignButton.gameObject.SetActive(nextSeasonAvailable);
          
          if (Racer.Player.CanAfford(500000f)) {
              FailCampaignButton.gameObject.SetActive(false);
              
          } else {
              FailCampaignButton.gameObject.SetActive(!nextSeasonAvailable);
          }
          
          
          if (!nextSeasonAvailable) {
              Campaign.Current.IsGameOver = true;
          }
      }
      
      void ApplyInitialRewards (Racer racer, int position) {
          var rewards = StageReward.GetInitialRewardsForCampaign(racer, position);
          ApplyRewards(rewards, racer, showRacerTotalPoints: true);
          SortEntries();
      }
      
      void OnNewSeason () {
          Campaign.AdvanceSeason();
      }
      
      void OnFailCampaign () {
          DialogInput.Instance.ShowInformationDialog(
              "I'm sorry to say this, but you have to be in Top 3 to continue the campaign. "+
              "And since you don't seem to have $500000 to repay your debt, it's GAME OVER for you, my friend.",
              _ => {
                  // Runs when the dialog is closed: the campaign ends as a failure and the failure
                  // achievement is unlocked.
                  Campaign.EndCampaign(false);
                  SteamStats.UnlockAchievement("ACH_FAIL_CAMPAIGN");
              }
          );
      }
      
      void OnEndCampaign () {
          // Affordability is checked again at click time. The 500000 is taken in the dialog
          // callback, just before the campaign ends as a success.
          if (Racer.Player.CanAfford(500000f)) {
              DialogInput.Instance.ShowInformationDialog(
                  "Congratulations! You are now a free man!", 
                  _ => {
                      SteamStats.UnlockAchievement("ACH_FREEDOM");
                          
                      Racer.Player.TakeCash(500000);
                      Campaign.EndCampaign(success: true);
                  });
              
          } else {
              // When the player is short on cash, the dialog callback does nothing, and the dialog
              // shakes as a cue.
              DialogInput.Instance.ShowInformationDialog("I'm sorry, you're short on cash! Go to next season and earn some more!", _ => { });
              DialogInput.Instance.Shake();
          }
      }
  }
