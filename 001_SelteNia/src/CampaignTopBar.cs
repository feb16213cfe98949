  /*
   * The top bar of the campaign scene, showing the player's stats and offering Settings and Main
   * Menu buttons. It refreshes on the campaign-updated and refresh-top-bar messages, and hides
   * itself when there is no player. 0.1 s after each menu switch, it disables both buttons while a
   * stacking menu is current or the current menu's name ends with "Finished Menu".
   */
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;
  using TMPro;
  
  public class CampaignTopBar : MonoBehaviour {
      public GameObject TopBarContainer;
      public TMP_Text CashText;
      public TMP_Text LevelText;
      public TMP_Text KillsText;
      public TMP_Text DriftsText;
      public TMP_Text VictoriesText;
      public TMP_Text RacesText;
      public GameObject CashTeamIcon;
      public TMP_Text CashTeamText;
      public Button MainMenuButton;
      public Button SettingsButton;
  
      void Start () {
          SettingsButton.onClick.AddListener(ShowSettings);
          MainMenuButton.onClick.AddListener(ExitCampaign);
      }
      
      void ExitCampaign () {
          DialogInput.Instance.ShowConfirmationDialog(
              "Are you sure you want to exit this Campaign? Progress will be saved.", 
              OnConfirmExit
          );
      }
      
      /// <summary>
      /// Saves before the scene switch so that leaving keeps progress. The dialog's string argument
      /// is not used.
      /// </summary>
      void OnConfirmExit (string _) {
          Campaign.SaveState();
          Msg.Trigger("msg.on_switch_scene", "MainMenu");
      }
      
      void ShowSettings () {
          // A click is ignored while the current menu is a stacking one.
          var isShowingMenu = SwitchableMenu.Current != null;
          var shouldIgnoreClick = isShowingMenu && SwitchableMenu.Current.IsStacking;
          
          if (!shouldIgnoreClick) {
              Msg.Trigger("msg.on_switch_menu", "Settings Menu");
          }
      }
  
      void OnSomeMenuSwitched (string menuName) {
          // Runs 0.1 s after the switch message, so the check reads SwitchableMenu.Current as it
          // is at that later time.
          Invoke("CheckIfSettingsCanBeShown", 0.1f);
      }
  
      void CheckIfSettingsCanBeShown () {
          // With no current menu, the buttons keep whatever state they had.
          if (SwitchableMenu.Current != null) {
              // A name such as "Campaign Race Finished Menu" ends with "Finished Menu", so both
              // buttons are locked on that screen.
              var canBeShown = !SwitchableMenu.Current.IsStacking 
                  && !SwitchableMenu.Current.MenuName.EndsWith("Finished Menu");
                  
              SettingsButton.interactable = canBeShown;
              MainMenuButton.interactable = canBeShown;
          }
      }
      
      void Refresh () {
          if (Racer.Player == null) {
              TopBarContainer.SetActive(false);
              return;
          }
          
          TopBarContainer.SetActive(true);
          // The cash shown is UsableCash.
          CashText.SetText(Racer.Player.UsableCash.ToString());
          LevelText.SetText(Racer.Player.Level.ToString());
          KillsText.SetText(Racer.Player.Kills.ToString());
          DriftsText.SetText(Racer.Player.Drifts.ToString());
          VictoriesText.SetText(Racer.Player.Victories.ToString());
          RacesText.SetText(Racer.Player.Races.ToString());
      }
      
      void OnEnable () {
          // Both campaign messages lead to the same Refresh. These subscriptions are removed in
          // OnDisable.
          Msg.Subscribe("msg.on_campaign_updated", Refresh);
          Msg.Subscribe("msg.on_campaign_refresh_top_bar", Refresh);
          Msg.Subscribe("msg.on_switch_menu", OnSomeMenuSwitched);
      }
      
      void OnDisable () {
          Msg.Unsubscribe("msg.on_campaign_updated", Refresh);
          Msg.Unsubscribe("msg.on_campaign_refresh_top_bar", Refresh);
          Msg.Unsubscribe("msg.on_switch_menu", OnSomeMenuSwitched);
      }
  }
