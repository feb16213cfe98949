/*
 * A menu with no setup on entry; it only subscribes to menu events while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialMenu : BaseMenu
{
  protected override void OnSwitchedIn()
  {
  }

  private void OnEnable() => this.SubscribeMenuEvents();

  private void OnDisable() => this.UnsubscribeMenuEvents();
}
