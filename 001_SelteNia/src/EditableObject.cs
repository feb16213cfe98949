/*
 * Lets a placed track object be moved, rotated, deleted or copied with the mouse or a virtual
 * cursor while the track editor is in editing mode. OnMouseDown reads the current EditorAction and
 * records what the action needs: the grab offset for a move, or the starting cursor position for a
 * rotate. OnMouseDrag then applies the move or rotation. OnMouseUp clears the pending-addition
 * flag on the attached ITrackObject and sends "msg.on_ed_save_state". Deleting by hovering only
 * sets a static flag shared by every instance, and Update turns that flag into one save message
 * after the left mouse button is released.
 */
using Rewired;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class EditableObject : MonoBehaviour {
  /// <summary>
  /// Static, so it is shared by every EditableObject: a hover-delete on any instance sets it, and
  /// the first enabled instance whose Update sees the button released sends the save message and
  /// clears it.
  /// </summary>
  static bool isSavePending;
  const string RotateObjectAction = "RotateObject";
  /// <summary>
  /// May be null when the object has no ITrackObject component, so each use is null-checked.
  /// </summary>
  ITrackObject iTO;
  bool isBeingDragged;
  bool isBeingRotated;
  /// <summary>
  /// World-space cursor position from the previous drag frame; the vertical change since then
  /// becomes rotation degrees.
  /// </summary>
  Vector2 previousMousePosition;
  float previousRotationAngle;
  /// <summary>
  /// Offset from the cursor to the object, captured on mouse down, so a drag keeps the grab point
  /// instead of snapping the object's centre to the cursor.
  /// </summary>
  Vector2 dragDelta;
  VirtualCursorTarget virtualCursorTarget;

  /// <summary>
  /// Read by EditorAction.SetFromObject to copy the object and by FileActionHandler when saving
  /// object types.
  /// </summary>
  [NonSerialized] public string PrefabName; // e.g., HayBale03

  void Awake() {
    iTO = GetComponent<ITrackObject>();
  }

  void Start() {
    // The VirtualCursorTarget is only added in editing mode; Update reads it without a null check,
    // and disabling the component here stops Update from running.
    if (GameRuntime.GetBool(Const.TrackEditor) && TrackEditor.IsEditingMode) {
      virtualCursorTarget = gameObject.AddComponent<VirtualCursorTarget>();
    } else {
      enabled = false;
    }
  }

  void OnMouseDrag() {
    if (EditorAction.CurrentlyIs("MoveObject")) {
      isBeingDragged = true;

      if(iTO != null) {
        iTO.SetPendingAddition(true);
      }

      // ScreenToWorldPoint returns a Vector3; assigning it to a Vector2 drops z, and the object's
      // own z is kept below.
      Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      mousePosition += dragDelta;

      gameObject.transform.position = new Vector3(mousePosition.x, mousePosition.y, gameObject.transform.position.z);
    }

    // Drag rotation applies only without the virtual cursor; with it, clicks and Update do the
    // rotating.
    if (EditorAction.CurrentlyIs(RotateObjectAction) && !VirtualCursor.InUse) {
      isBeingRotated = true;

      if(iTO != null) {
        iTO.SetPendingAddition(true);
      }

      Vector3 newPosition = VirtualCursor.WorldPosition;
      float speedModifier = 4.0f * InputUtils.ShiftModifier;
      // Example: the cursor moves down 0.5 world units with a ShiftModifier of 1, giving 0.5 * 4 =
      // 2 degrees.
      float degreesToRotate = (previousMousePosition.y - newPosition.y) * speedModifier;
      DoRotate(degreesToRotate);

      previousMousePosition = newPosition;
    }

  }

  void DoRotate(float degrees) {
    // Near-zero amounts are skipped, so Update's per-frame call does nothing when there is no
    // rotation input.
    if (Mathf.Abs(degrees) > 0.001f) {
      gameObject.transform.Rotate(0, 0, degrees);
    }
  }

  void Update() {
    // Controller path: while the rotate tool is active and this object is under the virtual
    // cursor, the amount from ObjectsEditor is applied every frame.
    if (EditorAction.CurrentlyIs(RotateObjectAction) && virtualCursorTarget.IsBelowVirtualCursor) {
      DoRotate(ObjectsEditor.GetObjectRotation());
    }

    // Waits for the left button to be released, so sweeping across many objects to delete them
    // produces one save message instead of one per object.
    if (isSavePending && !Input.GetMouseButton(0)) {
      isSavePending = false;
      Msg.Trigger("msg.on_ed_save_state");
    }
  }

  void OnMouseUp() {
    // Only a release that ends a drag or a rotate sends a save message; a plain click sends
    // nothing here.
    if (isBeingDragged) {
      isBeingDragged = false;
      if(iTO != null) {
        iTO.SetPendingAddition(false);
      }
      Msg.Trigger("msg.on_ed_save_state");
    }
    else if (isBeingRotated) {
      isBeingRotated = false;
      if(iTO != null) {
        iTO.SetPendingAddition(false);
      }
      Msg.Trigger("msg.on_ed_save_state");
    }
  }

  void OnMouseEnter() {
    // Hover deletion needs editing mode and the place-object input held; it is the sweep-to-erase
    // path.
    if (!TrackEditor.IsEditingMode || !ObjectsEditor.IsPlaceObjectPressed()) {
      return;
    }

    if (GenerateTrack.IsGeneratingOrLoading) {
      return;
    }

    // && binds tighter than ||, so this reads: delete tool active, or no tool selected and the
    // delete modifier held.
    if (EditorAction.CurrentlyIs("DeleteObject") || EditorAction.Current == null && ObjectsEditor.IsDeleteModifierPressed()) {
      // Only objects in the editor's list are deleted, so a second enter event on an already
      // removed object does nothing.
      if (TrackEditor.Instance.ObjectsEd.Objects.Contains(gameObject)) {
        TrackEditor.Instance.ObjectsEd.Objects.Remove(gameObject);

        gameObject.SetActive(false);
        // Deactivated first so it vanishes at once, because Destroy only takes effect at the end
        // of the frame.
        Destroy(gameObject);
        isSavePending = true;
      }
    }
  }

  void OnMouseDown() {
    if (!TrackEditor.IsEditingMode) {
      // Let clicks pass through when not editing
      return;
    }

    try {
      if(EventSystem.current.IsPointerOverGameObject()) {
        // Let UI parent handle click
        Msg.Trigger("msg.on_ed_no_action");
        return;
      }

      if (GenerateTrack.IsGeneratingOrLoading) {
        return;
      }

      // With no tool active and the copy modifier held, a click selects this object's prefab as
      // the placement tool and carries over its rotation.
      if (EditorAction.Current == null && ObjectsEditor.IsCopyModifierPressed()) {
        EditorAction.SetFromObject(this);
        ObjectsEditor.SetPendingRotation(transform.rotation);
        return;
      }

      if (EditorAction.CurrentlyIs("DeleteObject") || EditorAction.Current == null && ObjectsEditor.IsDeleteModifierPressed()) {
        if (TrackEditor.Instance.ObjectsEd.Objects.Contains(gameObject)) {
          TrackEditor.Instance.ObjectsEd.Objects.Remove(gameObject);

          gameObject.SetActive(false);
          Destroy(gameObject);
          // Unlike hover deletion, a click deletion sends its save message immediately.
          Msg.Trigger("msg.on_ed_save_state");
        }
        return;
      }

      if (EditorAction.CurrentlyIs(RotateObjectAction)) {
        if(VirtualCursor.InUse) {
          // With a controller, each click rotates a fixed 15 degrees.
          DoRotate(15);
        } else {
          previousMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
          previousRotationAngle = transform.rotation.eulerAngles.z;
        }
        return;
      }

      if (EditorAction.CurrentlyIs("MoveObject")) {
        var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Example: an object at (3,2) clicked at (2.5,2) gives dragDelta (0.5,0), so dragging the
        // cursor to (5,5) places the object at (5.5,5).
        dragDelta = transform.position - mousePos;
        return;
      }

      // With no tool chosen and the second toolbar hidden, a click opens the object-editing
      // toolbar and selects MoveObject, so that a following drag moves the object.
      if (!ToolbarL2.IsVisible && EditorAction.Current == null) {
        // Simulate Move Objects action click (if possible)
        var editObjectsButton = TrackEditorToggleButton.AllByName["msg.on_ed_edit_object"];
        if (editObjectsButton.gameObject.activeInHierarchy) {
          editObjectsButton.InvokeClick();
          if (ToolbarL2.CurrentActionsByName.ContainsKey("MoveObject")) {
            ToolbarL2.CurrentActionsByName["MoveObject"].TriggerEvent();
            var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            dragDelta = transform.position - mousePos;
          }
        }
      }
    }
    catch (Exception e) {
      // Any exception is logged with its message and stack trace and is not rethrown.
      Debug.LogErrorFormat("Recovered: Exception in EditableObject.OnMouseDown: {0}", e.Message);
      Debug.LogException(e);
    }
  }
}
