  /*
   * The campaign options side panel, driven by menu-switch and section messages. When "Campaign
   * Options Menu" opens, it shows section 0 and makes Continue and Load clickable only when saves
   * exist. Opening section 2 rebuilds the list of load buttons from the saves.
   */
  using System.Linq;
  using UnityEngine;
  using UnityEngine.UI;
  
  public class CampaignOptionsMenuPanel : MenuWithSidePanel {
      public CampaignContinueButton ContinueButton;
      public Button LoadButton;
      
      public LoadCampaignButton LoadCampaignButtonPrefab;
      public Transform LoadCampaignButtonsContainer;
      
      void OnMenuSwitched (string menuName) {
          if (menuName == "Campaign Options Menu") {
              // This object also listens for this message, so section 0 is opened through
              // ActivateSectionWrapped.
              Msg.Trigger("msg.on_menu_campaign_section", 0);
              
              var hasSaves = Campaign.AvailableSaves.Count > 0;
              
              if (hasSaves) {
                  ContinueButton.SetText();
              
              } else {
                  ContinueButton.SetBlankText();
              }
              
              ContinueButton.Button.interactable = hasSaves;
              LoadButton.interactable = hasSaves;
          }
      }
      
      void ActivateSectionWrapped (int section) {
          // For section 2, the load buttons are rebuilt and the continue button is reloaded before
          // the base ActivateSection runs.
          if (section == 2) {
              PrepareCampaignLoadButtons();
              ContinueButton.Reload();
          }
          
          ActivateSection(section);
      }
      
      void PrepareCampaignLoadButtons () {
          // GetComponentsInChildren<Transform> also returns the container itself, which is why it
          // is skipped. Every deeper descendant is destroyed as well. Destroy takes effect at the
          // end of the frame, so the old buttons stay in place until then.
          foreach (var btn in LoadCampaignButtonsContainer.GetComponentsInChildren<Transform>()) {
              if (btn != LoadCampaignButtonsContainer) {
                  Destroy(btn.gameObject);
              }
          }
          
          // Newest saves come first, so the top button loads the most recently updated save.
          var saves = Campaign.AvailableSaves
              .OrderByDescending(s => s.UpdatedAt);
          
          foreach (var save in saves) {
              var btn = Instantiate(LoadCampaignButtonPrefab);
              btn.transform.SetParent(LoadCampaignButtonsContainer);
              btn.transform.localScale = Vector3.one;
              btn.Load(save);
          }
      }
      
      void OnEnable () {
          Msg.Subscribe("msg.on_switch_menu", OnMenuSwitched);
          Msg.Subscribe("msg.on_menu_campaign_section", ActivateSectionWrapped);
      }
      
      void OnDisable () {
          Msg.Unsubscribe("msg.on_switch_menu", OnMenuSwitched);
          Msg.Unsubscribe("msg.on_menu_campaign_section", ActivateSectionWrapped);
      }
  }
