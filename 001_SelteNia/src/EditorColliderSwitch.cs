/*
 * In the track editor, enables or disables a collider, or all colliders under this object, based
 * on a collider name broadcast in "msg.on_ed_collider_switch". OnEnable subscribes to that message
 * and to play-mode changes, and hooks the copy and delete modifier buttons of player 0. Outside
 * editor mode the component destroys itself. Pressing either modifier with no tool active switches
 * with the name "-", which turns the colliders off unless ColliderName is "-".
 */
using Rewired;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EditorColliderSwitch : MonoBehaviour {
  public Collider Collider;
  public bool RestoreOnTestDrive;
  public string ColliderName;
  public bool ForAllUnderlyingColliders;
  public bool IsAsync;
  bool isEditor;
  Player player;

  void OnSwitchCollider(string cname) {
    // In all-children mode only an exact name match enables the colliders, and an empty name
    // disables them, unlike the single-collider branch.
    if(ForAllUnderlyingColliders) {
      if(IsAsync) {
        // Stops an earlier async switch that is still running, so two coroutines don't write to
        // the same colliders.
        StopAllCoroutines();
        StartCoroutine(SwitchAllUnderlyingCollidersAsync(cname == ColliderName));
      } else {
        SwitchAllUnderlyingColliders(cname == ColliderName);
      }
      return;
    }
    if(Collider != null) {
      // An exact match or an empty name enables the collider; any other name, such as "-",
      // disables it.
      Collider.enabled = (cname == ColliderName) || (string.IsNullOrEmpty(cname));
    } else {
      Debug.LogWarning("No collider on SwitchCollider component!", gameObject);
    }
  }

  IEnumerator SwitchAllUnderlyingCollidersAsync(bool enabled) {
    var c = GetComponentsInChildren<Collider>();
    if(c != null) {
      foreach(var cc in c) {
        // Checked for null because a child may be destroyed while the coroutine waits between
        // frames.
        if(cc != null) {
          cc.enabled = enabled;
        }
        // Yields whenever FrameTimer.HasToYield reports true, spreading a large hierarchy over
        // several frames.
        if(FrameTimer.HasToYield()) {
          yield return null;
        }
      }
    }
  }

  void SwitchAllUnderlyingColliders(bool enabled) {
    var c = GetComponentsInChildren<Collider>();
    foreach(var cc in c) {
      cc.enabled = enabled;
    }
  }

  void OnPlayMode(bool isEnabled) {
    // Any play-mode change re-enables every child collider when RestoreOnTestDrive is set;
    // isEnabled is not read.
    if (RestoreOnTestDrive) {
      SwitchAllUnderlyingColliders(true);
    }
    if (IsAsync) {
      // Stops a pending async switch so it cannot override the restored colliders later.
      StopAllCoroutines();
    }
  }

  void DisableCollider(InputActionEventData data) {
    if(EditorAction.Current == null) {
      OnSwitchCollider("-");
    }
  }

  void OnEnable() {
    if(GameRuntime.GetBool(Const.TrackEditorMode, false)) {
      isEditor = true;
      Msg.Subscribe("msg.on_ed_collider_switch", OnSwitchCollider);
      Msg.SubscribeBool("msg.on_play_mode", OnPlayMode);

      // The null check keeps the delegates from being added twice if OnEnable runs again before
      // OnDisable has cleared player.
      if(player == null) {
        player = ReInput.players.GetPlayer(0);
        player.AddInputEventDelegate(DisableCollider, UpdateLoopType.Update, InputActionEventType.ButtonPressed, RewiredConsts.Action.CopyObjectModifier);
        player.AddInputEventDelegate(DisableCollider, UpdateLoopType.Update, InputActionEventType.ButtonPressed, RewiredConsts.Action.DeleteObjectModifier);
      }

    } else {
      // Removes only this component, not the GameObject.
      Destroy(this);
    }
  }

  void OnDisable() {
    StopAllCoroutines();
    CancelInvoke();

    // isEditor is only set in OnEnable's editor branch, so only what was subscribed there is
    // removed.
    if(isEditor) {
      Msg.Unsubscribe("msg.on_ed_collider_switch", OnSwitchCollider);
      Msg.UnsubscribeBool("msg.on_play_mode", OnPlayMode);
      if(player != null) {
        player.RemoveInputEventDelegate(DisableCollider, UpdateLoopType.Update, InputActionEventType.ButtonPressed, RewiredConsts.Action.CopyObjectModifier);
        player.RemoveInputEventDelegate(DisableCollider, UpdateLoopType.Update, InputActionEventType.ButtonPressed, RewiredConsts.Action.DeleteObjectModifier);
        player = null;
      }
    }
  }
}
