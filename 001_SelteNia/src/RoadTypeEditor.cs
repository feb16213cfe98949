/*
 * Applies an editor-chosen road type. On an EditorAction message it saves the current track, sets
 * the road sprite from the action's image, and parses Value as a TrackData.Surface name, which
 * makes Enum.Parse throw on unknown names. It then reloads the track and requests a save state.
 */
using UnityEngine;

public class RoadTypeEditor : MonoBehaviour {
    void OnTrackTypeSet(MsgObject obj) {
        var track = Track.Current;
        if (obj.ObjectType != "EditorAction")
            return;
        var msg = (EditorAction)obj;

        track.Save();
        track.Data.RoadSpriteName = msg.image.sprite.name;
        track.Data.RoadSurface = (TrackData.Surface)System.Enum.Parse(typeof(TrackData.Surface), msg.Value);
        track.Load(true);
        Msg.Trigger("msg.on_ed_save_state");
    }

    private void OnEnable() {
        Msg.Subscribe("msg.on_ed_track_type_set", OnTrackTypeSet);
    }

    private void OnDisable() {
        Msg.Unsubscribe("msg.on_ed_track_type_set", OnTrackTypeSet);
    }
}
