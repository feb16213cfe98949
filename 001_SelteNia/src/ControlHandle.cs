/*
 * Draggable point handle for the track path editor. In the edit mode it follows the virtual cursor
 * and announces each move through Msg with its PointIndex. In the delete mode a click announces
 * its deletion. Releasing the mouse requests handle recreation, plus a save if the handle moved.
 * Hovering grows the handle through a DistanceScaler tween, driven both by the virtual cursor each
 * frame and by Unity mouse enter and exit.
 */
using UnityEngine;

public class ControlHandle : MonoBehaviour
{
    /// <summary>
    /// Shared by every handle: set while any handle is being dragged and cleared on any release.
    /// </summary>
    public static bool IsDragging;

    /// <summary>
    /// Set by a drag, so that only a release after a real move triggers a save.
    /// </summary>
    private bool needsSave;

    public int      PointIndex;

    private VirtualCursorTarget target;
    private bool isHovering;
    private const float initialScale = 1f;
    private const float hoveredScale = 1.5f;
    private DistanceScaler scaler;

    void Start()
    {
        name = string.Format("ControlHandle_{0}", PointIndex);

        target  = GetComponent<VirtualCursorTarget>();
        scaler  = GetComponent<DistanceScaler>();
    }

    void Update()
    {
        HandleHover();
    }

    private void HandleHover()
    {
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            return;
        
        // Virtual-cursor hover is tracked only while the cursor is in use and not over UI. The
        // isHovering checks stop the tweens from restarting every frame.
        bool inUse = VirtualCursor.InUse;
        if (!inUse) return;
        bool current = inUse ? VirtualCursor.IsCurrent(target) : false;
        if (!isHovering && current) ScaleUp();
        if (isHovering && !current) ScaleDown();
    }

    private void ScaleUp()
    {
        isHovering = true;
        // Cancelling first stops a running shrink from fighting this grow. Both tweens start from
        // the current magnification, so an interrupted tween resumes smoothly.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, scaler.ExtraMagnification, hoveredScale, 0.2f).setOnUpdate(DoScale);
    }

    private void ScaleDown()
    {
        isHovering = false;
        LeanTween.cancel(gameObject);
        // Shrinking takes 0.1 s, half the 0.2 s grow.
        LeanTween.value(gameObject, scaler.ExtraMagnification, initialScale, 0.1f).setOnUpdate(DoScale);
    }

    private void DoScale(float scale)
    {
        scaler.ExtraMagnification = scale;
    }

    void OnMouseDown()
    {
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            return;
        
        if (EditorAction.CurrentlyIs("DeleteTrackPath"))
        {
            Msg.Trigger("msg.on_ed_track_handle_deleted", PointIndex);
            return;
        }
    }

    void OnMouseUp()
    {
        IsDragging = false;
        Msg.Trigger("msg.on_ed_recreate_handles", true);

        if (EditorAction.CurrentlyIs("EditTrackPath"))
            Msg.Trigger("msg.on_ed_track_update");

        if (needsSave)
        {
            needsSave = false;
            Msg.Trigger("msg.on_ed_save_state");
        }
    }

    void OnMouseDrag()
    {
        if (!EditorAction.CurrentlyIs("EditTrackPath"))
            return;

        needsSave = true;
        IsDragging = true;

        Vector3 p = VirtualCursor.WorldPosition;
        Vector3 pos = new Vector3(p.x, p.y, transform.position.z);
        transform.position = pos;

        Msg.Trigger("msg.on_ed_track_handle_moved", pos, PointIndex);
        Msg.Trigger("msg.on_ed_recreate_handle_lines");
    }
    void OnMouseEnter() { ScaleUp(); }
    void OnMouseExit()  { ScaleDown(); }
}
