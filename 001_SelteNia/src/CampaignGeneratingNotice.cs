  /*
   * A full-screen overlay that says "hold on" while a track is being generated or loaded. It is
   * shown or hidden by setting its CanvasGroup alpha. It responds to generation stage messages and
   * also polls GenerateTrack.IsGeneratingOrLoading from FixedUpdate. Show cancels any pending
   * delayed Hide, so a hide queued just before a new stage cannot blank the overlay. A separate
   * message fills in the detail text.
   */
  using UnityEngine;
  using UnityEngine.UI;
  using TMPro;
  
  public class CampaignGeneratingNotice : MonoBehaviour {
      public Image BlurBgImage;
      CanvasGroup cg;
  
      [SerializeField]
      TMP_Text text;
  
      [SerializeField]
      TMP_Text detailText;
  
      public PulsateScale Pulsate;
      public ConstantRotator Rotate;
  
      /// <summary>
      /// Hide sets alpha to 0 and Show sets it to 1. Any value above 0.9 counts as showing.
      /// </summary>
      bool isShowing => cg.alpha > 0.9f;
  
      void Awake () {
          cg = GetComponent<CanvasGroup>();
          // Starts hidden, with the animations and the blurred background turned off.
          Hide();
      }
  
      void Hide () {
          cg.alpha = 0;
          Pulsate.enabled = false;
          Rotate.enabled = false;
          BlurBgImage.gameObject.SetActive(false);
      }
      
      void HideDelayed () {
          // Runs Hide by name after 0.2 s. Show cancels this if it runs first.
          Invoke("Hide", 0.2f);
      }
  
      void Show () {
          CancelInvoke("Hide");
          
          // The split-screen runtime flag picks the "LOADING" wording, otherwise "GENERATING" is
          // shown. Either way the detail text is cleared.
          if (GameRuntime.GetBool(Const.RuntimeSplitScreen)) {
              text.SetText("HOLD ON\nLOADING");
              detailText.SetText("");
          } else {
              text.SetText("HOLD ON\nGENERATING");
              detailText.SetText("");
          }
          
          Pulsate.enabled = true;
          Rotate.enabled = true;
          BlurBgImage.gameObject.SetActive(true);
          
          cg.alpha = 1;
      }
  
      void OnGenStage (int w, int s) {
          Show();
      }
      
      void OnDoneGenStage (int w, int s) {
          HideDelayed();
      }
      
      void FixedUpdate() {
          // Time.frameCount counts rendered frames, not physics steps. So the poll only runs on
          // fixed steps that fall in frames whose number is a multiple of 5.
          if (Time.frameCount % 5 != 0) {
              return;
          }
          
          var isAlreadyGenerating = GenerateTrack.IsGeneratingOrLoading;
          
          if (isAlreadyGenerating) {
              if (!isShowing) { 
                  Show();
              }
          
          } else { 
              if (isShowing) {
                  // While the track-by-seed flag is set, polling never hides the overlay. In that
                  // case it is hidden only by the stage-generated message.
                  if (!GameRuntime.GetBool(Const.RuntimeTrackGenBySeed)) {
                      HideDelayed();
                  }
              }
          }
     }
  
      void OnGenDetail (string what) {
          detailText.SetText(what);
      }
  
      void OnEnable() {
          Msg.Subscribe("msg.on_generate_stage", OnGenStage);
          Msg.Subscribe("msg.on_campaign_gen_detail", OnGenDetail);
          Msg.Subscribe("msg.on_campaign_stage_generated", OnDoneGenStage);
      }
      
      void OnDisable() {
          Msg.Unsubscribe("msg.on_generate_stage", OnGenStage);
          Msg.Unsubscribe("msg.on_campaign_gen_detail", OnGenDetail);
          Msg.Unsubscribe("msg.on_campaign_stage_generated", OnDoneGenStage);
      }
  
  }
