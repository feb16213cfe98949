/*
 * In editing mode, clicking the road's collider opens track path editing when the pointer is not
 * over UI and no editor action is active. It does this by clicking the track toggle button and
 * firing the EditTrackPath toolbar action. Start disables the component outside the track editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RoadClickHandler : MonoBehaviour {

    private void Start() {
        if (!GameRuntime.GetBool(Const.TrackEditor))
            enabled = false;
    }

    void OnMouseDown() {
        if (!TrackEditor.IsEditingMode) {
            Debug.LogFormat("Not in editing mode");
            return;
        }
        if (EventSystem.current.IsPointerOverGameObject()) {
            Debug.LogFormat("EventSystem pointer over");
            return;
        }
        if (EditorAction.Current == null) {
            TrackEditorToggleButton.AllByName["msg.on_ed_track_path"].InvokeClick();
            ToolbarL2.CurrentActionsByName["EditTrackPath"].TriggerEvent();
        } else {
            Debug.LogFormat("Current Editor action is {0}", EditorAction.Current.ActionName);
        }
    }
}
