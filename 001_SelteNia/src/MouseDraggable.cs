using UnityEngine;

/// <summary>
/// Lets the mouse grab an object of the menu demo and drag it around. The first grab unlocks the
/// menu grab achievement unless EnableAchievement is off.
/// </summary>
public class MouseDraggable : MonoBehaviour
{
    public bool EnableAchievement = true;

    Vector2 grabOffset;
    Rigidbody rb;
    bool isDragged;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    static Vector2 MouseWorldPosition
    {
        get
        {
            var cam = MenuDemoCamera.Instance != null ? MenuDemoCamera.Instance.Cam : Camera.main;
            return cam.ScreenToWorldPoint(Input.mousePosition);
        }
    }

    void OnMouseDown()
    {
        isDragged = true;
        // The grab point is kept under the cursor instead of snapping the centre to it.
        grabOffset = (Vector2)transform.position - MouseWorldPosition;
        if (EnableAchievement)
        {
            SteamStats.UnlockAchievement("ACH_MENU_GRAB_CAR");
        }
    }

    void OnMouseDrag()
    {
        if (!isDragged)
        {
            return;
        }
        var pos = MouseWorldPosition + grabOffset;
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.MovePosition(transform.position);
        }
    }

    void OnMouseUp()
    {
        isDragged = false;
    }
}
