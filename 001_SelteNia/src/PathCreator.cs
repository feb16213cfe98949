/*
 * Keeps the track editor's CurvePath and changes it in answer to editor actions arriving as
 * "msg.on_ed_action" messages, subscribed only while the component is enabled. Size, centre and
 * rotation changes go to both the path and the ObjectsEditor found in Awake, so placed objects
 * stay aligned with the road. After a change it triggers "msg.on_ed_track_update" and then
 * "msg.on_ed_save_state" so listeners rebuild and record the new path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PathCreator : MonoBehaviour
{
    public CurvePath path;
    ObjectsEditor obj;

	void Awake()
	{
		obj = FindObjectOfType<ObjectsEditor>();
	}

    /// <summary>
    /// Starts a fresh path at this object's position, replacing any path held before.
    /// </summary>
    public void CreatePath(float width)
    {
        path = new CurvePath(transform.position, width, false);
    }

    public void RandomizeRotations(float minDist, float maxAngle, float minAngle)
    {
        path.AutoRandomize(minDist, maxAngle, minAngle);
    }

    /// <summary>
    /// Needs at least one point, since points[0] seeds the first two path points. With auto control
    /// points on, each point is appended as a segment, the two leading segments are deleted, and
    /// anchor i is then moved through index i*3.
    /// </summary>
    public void CreatePath(List<Vector2> points, float expectedWidth, bool isClosed)
    {
        path = new CurvePath(Vector2.zero, expectedWidth, false);
        path.IsClosed = isClosed;
        path.MovePoint(0, points[0]);
        path.MovePoint(1, points[0]);
        path.AutoSetControlPoints = true;

        foreach (Vector2 p in points)
            path.AddSegment(p);

        path.DeleteSegment(0);
        path.DeleteSegment(0);

        for (int i = 0; i < points.Count; i++)
            path.MovePoint(i * 3, points[i] + Random.insideUnitCircle * Random.Range(0.01f, 0.02f));

        path.ExpireEvenlySpacedPointsCache();

        // Auto control points stay on only while the path is built here.
        path.AutoSetControlPoints = false;
    }

    /// <summary>
    /// Moves the start through every control point index with Shift(1), which returns a width, and
    /// snapshots the path each time that width beats the best so far; Load then restores the
    /// snapshot. For widths 3, 5, 4 the state at 5 is kept. If no width exceeds 0, Save is never
    /// called in this loop.
    /// </summary>
    public void ShiftToBestStartPosition()
    {
        float maxWidth = 0f;
        float ww = 0f;
        for (int i = 0; i < path.ControlPointCount; i++)
        {
            ww = path.Shift(1);
            if (ww > maxWidth)
            {
                maxWidth = ww;
                path.Save();
            }
        }
        path.Load();
    }
    void OnEditorAction(MsgObject mso)
    {
        if (mso.ObjectType != "EditorAction")
            return;

        // The ObjectType check above is what lets this cast succeed.
        EditorAction action = (EditorAction)mso;
        if (action.ActionName == "ToggleClosedTrackPath")
        {
            path.IsClosed = !path.IsClosed;
            path.ExpireEvenlySpacedPointsCache();
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
        else if (action.ActionName == "AutoSmoothTrackPath")
        {
            // Auto control points are on for the smoothing and the update message, then switched
            // off before the save message.
            path.AutoSetControlPoints = true;
            path.AutoSmooth(0.01f, 0.02f);
            Msg.Trigger("msg.on_ed_track_update");
            path.AutoSetControlPoints = false;
            Msg.Trigger("msg.on_ed_save_state");
        }
        else if (action.ActionName == "RandomizeTrackPath")
        {
            path.AutoRandomize(20f, 30f, 10f);
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
        else if (action.ActionName == "SharpenAngles")
        {
            // The IsPathResizing flag blocks a second sharpen while one runs; it is set before the
            // coroutine starts and cleared only in the completion callback, after the update and
            // save messages.
            if (GameRuntime.GetBool(Const.IsPathResizing))
                return;

            GameRuntime.SetParam(Const.IsPathResizing, true);
            StartCoroutine(path.AutoRandomizeSharpenAsync(1f, 60f, delegate ()
            {
                Msg.Trigger("msg.on_ed_track_update");
                Msg.Trigger("msg.on_ed_save_state");
                GameRuntime.SetParam(Const.IsPathResizing, false);
            }));
        }
        else if (action.ActionName == "RecenterTrack")
        {
            RecenterTrack();
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
        else if (action.ActionName == "RotateTrack")
        {
            RotateTrack();
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
        else if (action.ActionName == "GrowTrackPath")
        {
            Bounds nb = path.TrackBounds;
            // Growth is refused once either half-extent exceeds 200; the objects are scaled about
            // the centre that ChangeSize returns, by the same 1.1 factor.
            if (nb.extents.x <= 200f && nb.extents.y <= 200f)
            {
                Bounds bounds = path.ChangeSize(1.1f);
                obj.ChangeSize(bounds.center, 1.1f);
                Msg.Trigger("msg.on_ed_track_update");
                Msg.Trigger("msg.on_ed_save_state");
            }

        }
        else if (action.ActionName == "ShrinkTrackPath")
        {
            Bounds bb = path.TrackBounds;
            // Shrinking needs both half-extents at 15 or more, and scales the objects by the same
            // 0.9 factor about the returned centre.
            if (bb.extents.x >= 15f && bb.extents.y >= 15f)
            {
                Bounds bounds = path.ChangeSize(0.9f);
                obj.ChangeSize(bounds.center, 0.9f);
                Msg.Trigger("msg.on_ed_track_update");
                Msg.Trigger("msg.on_ed_save_state");
            }
        }
        else if (action.ActionName == "MoveStartPosition")
        {
            // Open tracks get an information dialog and a shake, and no update or save message is
            // sent.
            if (!path.IsClosed)
            {
                DialogInput.Instance.ShowInformationDialog("Cannot move start position for an open track!");
                DialogInput.Instance.Shake();
                return;
            }
            path.Shift(1);
            Msg.Trigger("msg.on_ed_track_update");
            Msg.Trigger("msg.on_ed_save_state");
        }
    }

    /// <summary>
    /// Samples the path every 10 units from a freshly expired cache, takes the centre of the box
    /// around those samples and passes it to both path and objects. If no samples come back, the
    /// box stays default and the centre is zero.
    /// </summary>
    void RecenterTrack()
    {
        path.ExpireEvenlySpacedPointsCache();
        // The box starts at the first sampled point, so only track points are encapsulated.
        Bounds bounds = new Bounds();
        bool first = true;
        foreach (Vector2 p in path.CalculateEvenlySpacedPoints(10f, 1))
        {
            if (first)
            {
                bounds = new Bounds(p, Vector3.zero);
                first = false;
            }
            else
                bounds.Encapsulate(p);
        }

        Vector2 center = bounds.center;

        Debug.LogFormat("Will recenter track to: {0}", center);
        path.Recenter(center);
        obj.Recenter(center);
    }

    /// <summary>
    /// Path and objects turn by the same 45 degrees so they stay aligned.
    /// </summary>
    void RotateTrack()
    {
        Debug.LogFormat("Will rotate track by 45 degrees");

        path.Rotate(45f);
        obj.Rotate(45f);
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_ed_action", OnEditorAction);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_ed_action", OnEditorAction);
    }

}
