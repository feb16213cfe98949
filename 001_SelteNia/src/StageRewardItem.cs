/*
 * Builds one racer's row on the stage-reward screen. SetRacer fills the header and resets the
 * totals, and it must come before AddReward, which reads racer. Each AddReward then adds its XP,
 * cash and points, refreshes the three total texts and spawns one StageRewardItemEntry under
 * Container.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StageRewardItem : MonoBehaviour
{
  [SerializeField]
  private StageRewardItemEntry ItemEntryPrefab;
  [SerializeField]
  private Image RacerAvatar;
  [SerializeField]
  private TMP_Text RacerName;
  [SerializeField]
  private Transform Container;
  [SerializeField]
  private RectTransform AnimationContainer;
  [SerializeField]
  private TMP_Text TotalPointsText;
  [SerializeField]
  private TMP_Text TotalXPText;
  [SerializeField]
  private TMP_Text TotalCashText;
  private int TotalXP;
  private int TotalCash;
  private int TotalPoints;
  private Racer racer;
  private bool showTotalPoints;
  public int Position;

  /// <summary>
  /// Clears entries and totals from any previous racer.
  /// </summary>
  public void SetRacer(Racer racer, bool showTotalPts)
  {
    this.RacerAvatar.sprite = CachedResources.LoadAvatar(racer.Avatar, true);
    this.RacerName.SetText(racer.Name);
    this.showTotalPoints = showTotalPts;
    this.racer = racer;
    this.TotalXP = 0;
    this.TotalCash = 0;
    this.TotalPoints = 0;
    this.Cleanup();
  }

  private void Cleanup()
  {
    // Destroy is deferred to the end of the frame, so old entries remain present until then.
    foreach (StageRewardItemEntry entry in this.Container.GetComponentsInChildren<StageRewardItemEntry>())
      UnityEngine.Object.Destroy(entry.gameObject);
  }

  public void Animate()
  {
  }

  public void AddReward(StageReward r)
  {
    this.TotalXP += r.XP;
    this.TotalCash += r.Cash;
    int num;
    // Only position-type rewards change Position. A POSITION_TOP3 reward with Position 2 sets it
    // to 2, and any other type keeps the current value.
    switch (r.RewardType)
    {
      case StageReward.Type.POSITION:
      case StageReward.Type.POSITION_1:
      case StageReward.Type.POSITION_TOP3:
        num = r.Position;
        break;
      default:
        num = this.Position;
        break;
    }
    this.Position = num;
    // Points are rounded, so 7.6 counts as 8.
    if (r.AddsPoints)
      this.TotalPoints += Mathf.RoundToInt(r.AmountValue);
    this.TotalXPText.SetText(string.Format("{0} XP", TextUtils.XP(this.TotalXP)));
    // A negative total puts the minus before the dollar sign, so -250 reads "-$250".
    if (this.TotalCash >= 0)
      this.TotalCashText.SetText("${0}", this.TotalCash);
    else
      this.TotalCashText.SetText("-${0}", -this.TotalCash);
    // In this mode the racer's stored PointsTotal replaces the running sum every time.
    if (this.showTotalPoints)
      this.TotalPoints = this.racer.PointsTotal;
    this.TotalPointsText.SetText("{0} pts", this.TotalPoints);
    StageRewardItemEntry rewardItemEntry = UnityEngine.Object.Instantiate<StageRewardItemEntry>(this.ItemEntryPrefab, this.Container);
    // The scale is reset after parenting so the container's scale does not leak into the entry.
    rewardItemEntry.transform.localScale = Vector3.one;
    rewardItemEntry.Load(r);
  }
}
