  /*
   * Builds and runs a horizontally scrolling row of car cards, used either for the campaign garage
   * or for choosing a quick race car, depending on IsForQuickRace. On the first switch-in it
   * creates the cards. In the campaign this waits until the racers are selected. On later
   * switch-ins it only reloads the existing cards for the current racer, and then selects a card.
   * Next and previous messages move the selection through the cards in sibling order inside
   * Container. A selection message tweens Container so the chosen card lines up in the scroll
   * view, and loads that car's stats. The cardsBeingLoaded flag stops a new switch-in while cards
   * are being built or reloaded.
   */
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.UI;
  
  public class CampaignGarageMenu : BaseMenu {
      
      public RectTransform Container;
      public CampaignCarCard CarCardPrefab;
      
      public ScrollRect Scroll;
      public CarStatsContainer StatsContainer;
      public CarPaintMenu CarPaintMenu;
      public Selectable ExitButton;
      
      public bool IsForQuickRace;
      
      /// <summary>
      /// Id of the last scroll tween that was started, or -1 before any has run. It is used to
      /// cancel the running tween so only one tween moves Container at a time.
      /// </summary>
      private int moveCardTweenId = -1;
      
      /// <summary>
      /// True from the start of a switch-in until the cards have been built or reloaded. cardsAdded
      /// stays true once cards exist, so later switch-ins reload the cards instead of rebuilding
      /// them.
      /// </summary>
      bool cardsBeingLoaded;
      bool cardsAdded;
  
      private HorizontalLayoutGroup layoutGroup;
      private ContentSizeFitter fitter;
  
      void Start () { 
          // Gives SwitchableMenu a function that picks the buy button of the selected card, or the
          // exit button when no card is selected.
          SwitchableMenu.SelectFunction = SelectGameObject;
          layoutGroup = GetComponentInChildren<HorizontalLayoutGroup>();
          fitter = GetComponentInChildren<ContentSizeFitter>();
      }
      
      GameObject SelectGameObject () {
          var selected = CampaignCarCard.Selected;
          if (selected != null) {
              return selected.BuyButton.gameObject;
          } else {
              return ExitButton.gameObject;
          }
      }
      
      protected override void OnSwitchedIn () {
          // Turns layout back on so that new or reloaded cards are laid out again.
          layoutGroup.enabled = true;
          fitter.enabled = true;
          if (cardsBeingLoaded) {
              Debug.LogWarning("Cards still being loaded, will not refresh");
              return;
          }
          
          cardsBeingLoaded = true;
          
          // The first entry builds the cards through OnReady. Later entries only reload them.
          if (!cardsAdded) {
              OnReady();
          } else {
              RefreshCards();
          }
          
          // In quick race mode, each card's car Id is compared with the selected racer's quick
          // race car. On a match that card is force-selected and the method returns, skipping the
          // first-card fallback below. If no card matches, control falls through to the fallback.
          if (IsForQuickRace) {
              Debug.LogFormat("Selected racer: {0}", Racer.Selected.Name);
              var selectedCard = Racer.Selected?.QuickRaceCar?.Id;
              foreach (var c in Container.GetComponentsInChildren<CampaignCarCard>()) {
                  if (c.Car.Id == selectedCard) {
                      c.ForceSelect();
                      Debug.LogFormat("Selecting car card: {0}", c.Car.Model);
                      return;
                  }
              }
          } else {
              // The garage tutorial is started as a coroutine only outside quick race mode, and
              // only while it is not yet marked as seen.
              if (!Progression.IsTutorialSeen(TutorialItemId.CAMPAIGN_GARAGE)) {
                  StartCoroutine(TutorialPanel.ShowTutorial(TutorialItemId.CAMPAIGN_GARAGE, 1f));
              }
          }
              
          // Selects the first card when none is selected; with no cards nothing is selected.
          if (CampaignCarCard.Selected == null) {
              var firstCard = Container.GetComponentInChildren<CampaignCarCard>();
              if (firstCard != null) firstCard.ForceSelect();
          }
      }
  
      void OnReady () {
          if (cardsAdded) { 
              return;
          }
          
          // When this returns early, cardsBeingLoaded is cleared so a later entry can try again.
          if (!IsForQuickRace && Campaign.Current?.IsRacersSelected != true) {
              cardsBeingLoaded = false;
              return;
          }
  
          // cardsAdded is set before AddCars runs, so a second OnReady call returns at the guard
          // above.
          cardsAdded = true;
          AddCars();
      }
      
      /// <summary>
      /// Reloads every card for the racer who is selected now, so ownership and tuning follow a
      /// change of racer. Then it clears the loading flag so the next switch-in is allowed.
      /// </summary>
      void RefreshCards () {
          foreach (var carCard in Container.GetComponentsInChildren<CampaignCarCard>()) {
              carCard.Reload(Racer.Selected); 
          }
          cardsBeingLoaded = false;
      }
      
      /// <summary>
      /// All cars for a quick race, campaign cars otherwise, sorted by RequiredLevel from lowest to
      /// highest. OrderBy is stable, so cars with the same level keep their source order. Because
      /// this is an expression-bodied property, each read builds a new sorted list.
      /// </summary>
      List<SelteNia.CarSO> allCars 
          => (IsForQuickRace ? CachedResources.AllCars : CachedResources.CampaignCars)
          .OrderBy(c => c.RequiredLevel)
          .ToList();
      
      /// <summary>
      /// Destroys the old cards and creates one card per car, numbered from 1. It then links each
      /// card to its neighbours. For example, with three cards A, B and C: A gets prev null and
      /// next B, B gets A and C, C gets B and null. All three use ExitButton as the exit target.
      /// </summary>
      void AddCars () {
          Cleanup();
  
          for (var i = 0; i < allCars.Count; i++) {
              LoadCar(allCars[i], i + 1);
          }
          
          // Cards removed by Cleanup are already inactive. GetComponentsInChildren skips inactive
          // objects by default, so only the new cards are linked, even though Destroy has not
          // finished yet.
          var components = Container.GetComponentsInChildren<CampaignCarCard>();
          
          for (var i = 0; i < components.Length; i++) {
              var next = i < (components.Length - 1) ? components[i + 1] : null;
              var prev = i > 0 ? components[i - 1] : null;
              
              components[i].SetNavigation(prev, next, ExitButton);
          }
          
          Msg.Trigger("msg.on_car_cards_loaded");
          
          cardsBeingLoaded = false;
      }
      
      /// <summary>
      /// Polls every real-time second until loading ends, then waits 10 more real-time seconds
      /// before turning the size fitter and layout group off. Real-time waits keep running even
      /// when timeScale is 0.
      /// </summary>
      IEnumerator DisableLayoutGroup () {
          while (cardsBeingLoaded) {
              yield return new WaitForSecondsRealtime(1);
          }
          
          yield return new WaitForSecondsRealtime(10);
  
          fitter.enabled = false;
          layoutGroup.enabled = false;
      }
      
      /// <summary>
      /// Swaps the catalog car for the selected racer's own car, if there is one, before loading
      /// the card. num is the card's 1-based position in the sorted list.
      /// </summary>
      void LoadCar (SelteNia.CarSO c, int num) {
          if (IsForQuickRace) {
              // Quick race: the catalog car is replaced by the racer's quick race car instance
              // when the Ids match. Campaign: it is replaced by the owned instance only when a
              // racer is selected and owns this car.
              if (Racer.Selected.QuickRaceCar?.Id == c.Id) {
                  c = Racer.Selected.QuickRaceCar.Car;
              }
              
          } else {
              if (Racer.Selected != null && Racer.Selected.Owns(c)) {
                  c = Racer.Selected.Owned(c).Car;
              }
          }
          
          var card = Instantiate(CarCardPrefab);
          // SetParent keeps the world transform by default, which can change the local scale under
          // a scaled canvas. That is why the scale is reset to one just after.
          card.transform.SetParent(Container);
          card.CarPaintMenu = CarPaintMenu;
          card.transform.localScale = Vector3.one;
          card.IsForQuickRace = IsForQuickRace;
          
          card.Load(c, Racer.Selected, num);
          // Every new card starts deselected. OnSwitchedIn chooses which card to select
          // afterwards.
          card.ForceDeselect();
      }
      
      void Cleanup () {
          foreach (var item in Container.GetComponentsInChildren<CampaignCarCard>()) {
              // Destroy only takes effect at the end of the frame. Deactivating the card first
              // hides it at once and keeps it out of the GetComponentsInChildren lookups that
              // follow.
              item.gameObject.SetActive(false);
              Destroy(item.gameObject);
          }
      }
      
      /// <summary>
      /// With no selection this goes to the first child. Otherwise it moves one sibling forward and
      /// stops at the last one. For example, with 5 cards and index 4 selected, the index stays 4
      /// and that card is selected again.
      /// </summary>
      void OnCarCardNext () {
          GameObject next = null;
          if (CampaignCarCard.Selected == null) {
              next = Container.GetChild(0).gameObject;
          } else {
              var currentIndex = CampaignCarCard.Selected.transform.GetSiblingIndex();
              if (currentIndex < Container.childCount - 1) currentIndex++;
              next = Container.GetChild(currentIndex).gameObject;
          }
          
          if (next != null) {
              next.GetComponent<CampaignCarCard>().ForceSelect();
          }
      }
      
      /// <summary>
      /// Works like OnCarCardNext in the other direction: the index goes down by one and stops at
      /// 0.
      /// </summary>
      void OnCarCardPrev () {
          GameObject prev = null;
          if (CampaignCarCard.Selected == null) {
              prev = Container.GetChild(0).gameObject;
          } else {
              var currentIndex = CampaignCarCard.Selected.transform.GetSiblingIndex();
              if (currentIndex > 0) currentIndex--;
              prev = Container.GetChild(currentIndex).gameObject;
          }
          
          if (prev != null) {
              prev.GetComponent<CampaignCarCard>().ForceSelect();
          }
      }
      
      /// <summary>
      /// Forces a canvas update so that the positions read below match the current layout. It then
      /// cancels any running scroll tween and starts a new 0.3 s tween of Container toward the
      /// card. Finally it loads the stats for the card's car.
      /// </summary>
      void OnCarCardSelected (GameObject card) {
          Canvas.ForceUpdateCanvases();
  
          if (moveCardTweenId != -1) {
              LeanTween.cancel(gameObject, moveCardTweenId);
          }
                  
          // The difference between Container's position and the card's position, both in Scroll's
          // local space. For example, with Container at x 0 and the card at x 600, pos.x is -600.
          // The tween then runs from the current anchoredPosition to that value.
          var pos = (Vector2)Scroll.transform.InverseTransformPoint(Container.position) - 
                      (Vector2)Scroll.transform.InverseTransformPoint(card.transform.position);
          
          var tween = LeanTween.value(gameObject, Container.anchoredPosition, pos, .3f)
              .setEaseInOutCubic()
              .setOnUpdateVector2(UpdateScrollPos);
          
          moveCardTweenId = tween.id;
          
          // A card with no car only scrolls. The stats panel is left as it was.
          var c = card.GetComponent<CampaignCarCard>().Car;
          if (c == null) {
              return;
          }
          
          StatsContainer.IsForQuickRace = IsForQuickRace;
          
          if (IsForQuickRace) {
              // Only a car that is unlocked at the highest racer level becomes the racer's quick
              // race car, wrapped in a new OwnedCar and shown with blank tuning. Selecting a
              // locked car leaves both the quick race car and the stats unchanged.
              if (c.IsCarUnlockedOutsideCampaign(Progression.State.MaxRacerLevel)) {
                  Racer.Selected.QuickRaceCar = new SelteNia.OwnedCar(c);
                  StatsContainer.Load(c, SelteNia.CarTuning.Blank);
              }
              
          } else {
              // In the campaign, an owned car shows its own tuning. A car the racer does not own
              // shows blank tuning.
              if (Racer.Selected.Owns(c)) {
                  StatsContainer.Load(c, Racer.Selected.Owned(c).Tuning);
              } else {                
                  StatsContainer.Load(c, SelteNia.CarTuning.Blank);
              }
          }
      }
      
      void UpdateScrollPos (Vector2 pos) {
          // Only x is taken from the tween. y is kept at 0, so the row only ever moves sideways.
          Container.anchoredPosition = new Vector2(pos.x, 0);
      }
      
      /// <summary>
      /// Each subscription made here is removed in OnDisable, so a disabled menu gets no card
      /// messages.
      /// </summary>
      void OnEnable () {
          SubscribeMenuEvents();
          
          Msg.Subscribe("msg.on_car_card_selected", OnCarCardSelected);
          
          Msg.Subscribe("msg.on_car_select_next", OnCarCardNext);
          Msg.Subscribe("msg.on_car_select_prev", OnCarCardPrev);
      }
      
      void OnDisable () {
          UnsubscribeMenuEvents();
          
          Msg.Unsubscribe("msg.on_car_card_selected", OnCarCardSelected);
      
          Msg.Unsubscribe("msg.on_car_select_next", OnCarCardNext);
          Msg.Unsubscribe("msg.on_car_select_prev", OnCarCardPrev);
      }
  }
