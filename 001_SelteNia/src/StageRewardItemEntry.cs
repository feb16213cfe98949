/*
 * Renders one reward line. Load fills the texts and picks an icon by the type's index in
 * rewardIconTypes. It takes the background colour from the parallel ColoredRewardTypes and
 * RewardTypeColors arrays. Types listed in PulsatingRewardTypes get a colour pulse in Update and
 * an added PulsateScale component.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StageRewardItemEntry : MonoBehaviour
{
  [SerializeField]
  public Image RewardTypeIcon;
  [SerializeField]
  private Image RewardBackgroundImage;
  [SerializeField]
  private Sprite[] RewardIcons;
  [SerializeField]
  private TMP_Text WhatText;
  [SerializeField]
  private TMP_Text HowMuchText;
  [SerializeField]
  private TMP_Text CashText;
  [SerializeField]
  private TMP_Text XPText;
  [SerializeField]
  private StageReward.Type[] ColoredRewardTypes;
  [SerializeField]
  private Color[] RewardTypeColors;
  [SerializeField]
  private Color DefaultBackgroundColor;
  [SerializeField]
  private StageReward.Type[] PulsatingRewardTypes;
  [SerializeField]
  private StageReward.Type[] rewardIconTypes = (StageReward.Type[]) Enum.GetValues(typeof (StageReward.Type));
  private Color colorA;
  private bool IsPulsating;

  public void Load(StageReward r)
  {
    this.WhatText.SetText(r.Reward);
    this.HowMuchText.SetText("");
    this.RewardTypeIcon.sprite = null;
    for (int index = 0; index < this.rewardIconTypes.Length; ++index)
    {
      if (r.RewardType == this.rewardIconTypes[index])
        this.RewardTypeIcon.sprite = this.RewardIcons[index];
    }
    if (r.XP > 0)
      this.XPText.SetText(string.Format("{0} XP", TextUtils.XP(r.XP)));
    else
      this.XPText.SetText("");
    switch (r.Cash)
    {
      case 0:
        this.CashText.SetText("");
        break;
      case int cash:
        // Zero shows nothing. Other amounts show the sign before the dollar and the absolute
        // value, so -300 becomes "-$300".
        this.CashText.SetText(cash >= 0 ? "${0}" : "-${0}", r.Cash >= 0 ? r.Cash : Mathf.Abs(r.Cash));
        break;
    }
    if (string.IsNullOrWhiteSpace(r.AmountFormat))
      this.HowMuchText.SetText("");
    else
      this.HowMuchText.SetText(r.AmountFormat, r.AmountValue);
    // colorA keeps the type colour as the starting point of the pulse.
    this.RewardBackgroundImage.color = this.colorA = this.ColorFor(r.RewardType);
    this.SetPulsating(r.RewardType);
  }

  private void Update()
  {
    if (!this.IsPulsating)
      return;
    // The colour swings between the type colour and the default by |sin t|, which repeats about
    // every 3.14 seconds.
    this.RewardBackgroundImage.color = Color.Lerp(this.colorA, this.DefaultBackgroundColor, Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad)));
  }

  private Color ColorFor(StageReward.Type rewardType)
  {
    for (int index = 0; index < this.ColoredRewardTypes.Length; ++index)
    {
      // The first matching type wins, and its colour comes from the same index.
      if (this.ColoredRewardTypes[index] == rewardType)
        return this.RewardTypeColors[index];
    }
    return this.DefaultBackgroundColor;
  }

  private void SetPulsating(StageReward.Type rewardType)
  {
    // The flag is cleared first, then set on the first match.
    this.IsPulsating = false;
    for (int index = 0; index < this.PulsatingRewardTypes.Length; ++index)
    {
      if (this.PulsatingRewardTypes[index] == rewardType)
      {
        this.IsPulsating = true;
        PulsateScale pulsate = this.gameObject.AddComponent<PulsateScale>();
        pulsate.Speed = 5f;
        pulsate.Amplitude = -0.01f;
        return;
      }
    }
  }
}
