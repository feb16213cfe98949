/*
 * Shows editable handles for the track path: one sprite per path point, kept in ControlPoints by
 * point index, and black lines in Lines from each anchor to its neighbouring control points.
 * Points with an index divisible by 3 are anchors. Messages drive everything: editor actions
 * switch between full and anchor-only handles, a moved handle updates the path and rebuilds nearby
 * handles, and a deleted handle removes a segment. Subscriptions exist only while the component is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadEditorControlls : MonoBehaviour {
    public GameObject ControlPointPrefab;
    public GameObject TrackPointPrefab;

    public Transform ControlsParent;

    public PathCreator pathCreator;

    CurvePath path => pathCreator.path;

    public Dictionary<int, GameObject> ControlPoints = new Dictionary<int, GameObject>();
    public Dictionary<string, GameObject> Lines = new Dictionary<string, GameObject>();

    /// <summary>
    /// With fullHandles false only anchors get handles, e.g. 7 points give handles 0, 3 and 6, and
    /// the control lines are removed.
    /// </summary>
    public void RecreateControls(bool fullHandles) {
        foreach (var obj in ControlPoints.Values) {
            Destroy(obj);
        }
        ControlPoints.Clear();

        for (int i = 0; i < path.NumPoints; i += 1) {
            if (fullHandles || i % 3 == 0)
                CreateHandleAt(i);
        }
        if (fullHandles) {
            RecreateHandleLines();
        }
        else {
            RemoveHandleLines();
        }
    }
    
    /// <summary>
    /// Rebuilds up to two handles on each side of index, wrapping modulo the handle count, so they
    /// pick up the new path positions. With 10 handles and index 0 the candidates are 8, 9, 1 and
    /// 2. Indices without a handle are skipped.
    /// </summary>
    void RecreateControlsAround(int index) {
        int n = ControlPoints.Count;
        List<int> around = new List<int> {(n + index - 2) % n,  (n + index - 1) % n, (n + index + 1) % n,  (n + index + 2) % n};
        foreach (var i in around) {
            if (ControlPoints.ContainsKey(i)) {
                Destroy(ControlPoints[i]);
                ControlPoints.Remove(i);
                CreateHandleAt(i);
            }
        }
    }

    void CreateHandleAt(int i) {
        var isAnchor = i % 3 == 0;
        var cpObj = Instantiate(isAnchor ? TrackPointPrefab : ControlPointPrefab, new Vector3(path[i].x, path[i].y, -15), Quaternion.identity);
        var rend = cpObj.GetComponent<SpriteRenderer>();
        // Colours are applied in order: anchors are yellow, index 0 ends up green, and the last
        // point turns red only if it is an anchor.
        if (isAnchor)
            rend.color = Color.yellow;
        if (i == 0)
            rend.color = Color.green;
        if (i == path.NumPoints - 1 && isAnchor)
            rend.color = Color.red;
        cpObj.transform.SetParent(ControlsParent, false);
        ControlPoints.Add(i, cpObj);
        cpObj.GetComponent<ControlHandle>().PointIndex = i;
    }

    void RemoveHandleLines() {
        foreach (var gameObject in Lines.Values) {
            Destroy(gameObject);
        }
        Lines.Clear();
    }

    /// <summary>
    /// For each segment, draws points[1] to anchor points[0] and points[2] to anchor points[3],
    /// keyed "i-1" and "i-2". Old lines are cleared first because Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    void RecreateHandleLines() {
        RemoveHandleLines();
        for (int i = 0; i < path.NumSegments; i += 1) {
            var points = path.GetPointsInSegment(i);
            var a = DrawLine(points[1], points[0], Color.black);
            var b = DrawLine(points[2], points[3], Color.black);
            Lines.Add(i+"-1", a);
            Lines.Add(i+"-2", b);
        }
    }

    GameObject DrawLine(Vector3 start, Vector3 end, Color color) {
        // Each line gets its own new Sprites/Diffuse material, sorting layer DynamicObjects at
        // order 8, a width of 0.1 and z -0.2.
        GameObject myLine = new GameObject { layer = LayerMask.NameToLayer("TransparentFX") };
        myLine.AddComponent<DistanceScaler>();
        myLine.transform.SetParent(ControlsParent);
        myLine.transform.position = start;
        myLine.AddComponent<LineRenderer>();
        LineRenderer lr = myLine.GetComponent<LineRenderer>();
        lr.sharedMaterial = new Material(Shader.Find("Sprites/Diffuse"));
        lr.sortingLayerName = "DynamicObjects";
        lr.sortingOrder = 8;
        lr.startColor = color;
        lr.endColor = color;
        lr.startWidth = 0.1f;
        lr.endWidth = 0.1f;
        lr.SetPosition(0, new Vector3(start.x, start.y, -0.2f));
        lr.SetPosition(1, new Vector3(end.x, end.y, -0.2f));
        return myLine;
    }

    void DisableControls() {
        ToggleControls(false, true);
    }

    /// <summary>
    /// Disabling destroys all handles and lines; in both cases the virtual cursor's visibility
    /// follows enable.
    /// </summary>
    void ToggleControls(bool enable, bool fullHandles = true) {
        if (enable) {
            RecreateControls(fullHandles);
        }
        else {
            foreach (GameObject go in ControlPoints.Values) {
                Destroy(go);
            }
            ControlPoints.Clear();
            foreach (var go in Lines.Values) {
                Destroy(go);
            }
            Lines.Clear();
        }
        VirtualCursor.SetVisibleIfControllerInUse(enable);
    }

    /// <summary>
    /// EditTrackPath shows full handles; DeleteTrackPath and InsertTrackPath show anchors only; any
    /// other action hides the controls.
    /// </summary>
    private void OnPathEdit(MsgObject mso) {
        if (mso.ObjectType != "EditorAction")
            return;
        var msga = (EditorAction)mso;
        if (msga.ActionName == "EditTrackPath") {
            ToggleControls(true, true);
        } else if (msga.ActionName == "DeleteTrackPath" || msga.ActionName == "InsertTrackPath") {
            ToggleControls(true, false);
        } else {
            ToggleControls(false, true);
        }
    }

    /// <summary>
    /// Moves the point, rebuilds its neighbouring handles, expires the evenly spaced point cache so
    /// it no longer reflects the old shape, then announces the update.
    /// </summary>
    void HandleMoved(Vector3 newPos, int pointIndex) {
        path.MovePoint(pointIndex, newPos);
        RecreateControlsAround(pointIndex);
        path.ExpireEvenlySpacedPointsCache();
        Msg.Trigger("msg.on_ed_track_update");
    }

    /// <summary>
    /// Refuses with a shaking information dialog when ControlPointCount is below 3. Otherwise it
    /// deletes the segment at pointIndex, rebuilds anchor-only handles and fires the update and
    /// save-state messages.
    /// </summary>
    void HandleDeleted(int pointIndex) {
        if (path.ControlPointCount  < 3) {
            DialogInput.Instance.ShowInformationDialog("Cannot delete last two path points!", null);
            DialogInput.Instance.Shake();
            return;
        }
            path.DeleteSegment(pointIndex);
        RecreateControls(false);
        Msg.Trigger("msg.on_ed_track_update");
        Msg.Trigger("msg.on_ed_save_state");
    }

    /// <summary>
    /// Each Subscribe here is matched by an Unsubscribe in OnDisable; a new handler needs both.
    /// </summary>
    private void OnEnable() {
        Msg.Subscribe("msg.on_ed_track_handle_moved", HandleMoved);
        Msg.Subscribe("msg.on_ed_track_handle_deleted", HandleDeleted);
        Msg.Subscribe("msg.on_ed_action", OnPathEdit);
        Msg.Subscribe("msg.on_ed_no_action", DisableControls);
        Msg.Subscribe("msg.on_ed_recreate_handle_lines", RecreateHandleLines);
        Msg.SubscribeBool("msg.on_ed_recreate_handles", RecreateControls);
    }

    private void OnDisable() {
        Msg.Unsubscribe("msg.on_ed_track_handle_moved", HandleMoved);
        Msg.Unsubscribe("msg.on_ed_track_handle_deleted", HandleDeleted);
        Msg.Unsubscribe("msg.on_ed_action", OnPathEdit);
        Msg.Unsubscribe("msg.on_ed_no_action", DisableControls);
        Msg.Unsubscribe("msg.on_ed_recreate_handle_lines", RecreateHandleLines);
        Msg.UnsubscribeBool("msg.on_ed_recreate_handles", RecreateControls);
    }
}
