/*
 * Represents one toolbar button of the track editor, built from a TrackMenuItemData, and keeps the
 * active tool in the static Current. Clicking the button runs TriggerEvent. It sets Current for
 * tool buttons and clears it for others, then sends the item's own click message and
 * "msg.on_ed_action" with the button as payload. For move, rotate and delete it also shows the
 * virtual cursor. SetFromObject lets a scene object select the placement button that matches its
 * prefab name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditorAction : MonoBehaviour, MsgObject {
  // Contains instance of current tool action
  public static EditorAction Current;

  /// <summary>
  /// Actions for which the virtual cursor is shown when a controller is in use.
  /// </summary>
  static readonly string[] VirtualCursorActions = new string[] {
    "MoveObject", "RotateObject", "DeleteObject"
  };

  public static void SetFromObject(EditableObject editableObject) {
    Debug.LogFormat("Setting object from {0}", editableObject?.PrefabName);
    // An object without a prefab name cannot be copied; a cancel sound plays instead.
    if(editableObject.PrefabName == null) {
      MenuSounds.PlayUICancel();
      return;
    }
    // Clicks the add-objects button before the lookups below, which search ToolbarL2's current
    // actions by prefab name.
    TrackEditorToggleButton.AllByName["msg.on_ed_add_objects"].InvokeClick();

    EditorAction ed;
    if (ToolbarL2.CurrentActionsByName.TryGetValue(editableObject.PrefabName, out ed)) {
      ed.TriggerEvent();
    }
    else if (ToolbarL2.CurrentActionsByName.TryGetValue("ObjectGroup", out ed)) {
      ObjectsEditor.CopyObjectGroup(editableObject);
      ed.TriggerEvent();
    }
  }

  public static bool CurrentlyIs(string name) {
    // Returns false whenever no tool is active.
    return Current != null && Current.ActionName == name;
  }

  public string ActionName;
  public Image image;
  public TMP_Text title;
  public bool IsTool;
  public string Tooltip;

  string eventName;
  string eventValue;

  public string ObjectType => "EditorAction";
  /// <summary>
  /// Exposed to message listeners through MsgObject; set from ClickEventValue.
  /// </summary>
  public string Value => eventValue;

  public void Initialize(TrackMenuItemData data) {
    ActionName = data.EditorAction;
    IsTool = data.IsTool;
    image.sprite = Resources.Load<Sprite>(data.Image);
    title.text = data.Name;
    eventName = data.ClickEvent;
    Tooltip = data.Tooltip;
    if(!string.IsNullOrWhiteSpace(Tooltip)) {
      gameObject.AddComponent<WithTooltip>().Tooltip = Tooltip;
    }
    eventValue = data.ClickEventValue;
    GetComponent<Button>().onClick.AddListener(TriggerEvent);
  }

  public void TriggerEvent() {
    // Ignored while a track is generating or loading, so Current is left unchanged.
    if (GenerateTrack.IsGeneratingOrLoading) {
      return;
    }

    // Non-tool buttons clear Current, so no tool stays selected after they run.
    if(IsTool) {
      Current = this;
    } else {
      Current = null;
    }

    if (!string.IsNullOrEmpty(eventName)) {
      Msg.TriggerObj(eventName, this);
    }

    Msg.TriggerObj("msg.on_ed_action", this);
    ToggleVirtualCursor();
  }

  void ToggleVirtualCursor() {
    if(IsVirtualCursorRequired(ActionName)) {
      VirtualCursor.SetVisibleIfControllerInUse(true);
    }
  }

  bool IsVirtualCursorRequired(string action) {
    for(int i = 0; i < VirtualCursorActions.Length; i++) {
      if(action == VirtualCursorActions[i]) {
        return true;
      }
    }

    return false;
  }
}
