/*
 * Switches the OS cursor, and the virtual cursor sprite when one is given, between normal, pipette
 * and delete images. The choice comes from the editor's current action and modifier keys, polled
 * every frame in Update. The two is-flags remember what is showing, so SetCursor runs only on a
 * change and not on every frame. Over UI, a dialog or the track selection panel, the normal cursor
 * is forced back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorSelector : MonoBehaviour
{
    [SerializeField] Texture2D normal, pipette, delete;
    [SerializeField] Sprite vNormal, vPipette, vDelete;
    [SerializeField] Vector2 hotspotNormal, hotspotPipette, hotspotDelete;
    [SerializeField] Vector2 vHotspotNormal, vHotspotPipette, vHotspotDelete;

    bool isPipette;
    bool isDelete;
    bool wantsDelete;
    bool wantsPipette;

    void Update()
    {
        if (EventSystem.current.IsPointerOverGameObject() || DialogInput.Instance.IsVisible || TrackSelectionPanel.IsVisible)
        {
            if (isPipette || isDelete)
            {
                isPipette = false;
                isDelete = false;
                SetCursor(normal, hotspotNormal, vNormal, vHotspotNormal);
            }
            return;
        }

        wantsDelete = EditorAction.CurrentlyIs("DeleteObject") || (EditorAction.Current == null && ObjectsEditor.IsDeleteModifierPressed());
        wantsPipette = (EditorAction.Current == null && ObjectsEditor.IsCopyModifierPressed());

        // If delete and pipette are both wanted, none of the three branches match and the cursor
        // keeps its current image.
        if (!wantsDelete && wantsPipette && !isPipette)
        {
            isPipette = true;
            isDelete = false;
            SetCursor(pipette, hotspotPipette, vPipette, vHotspotPipette);
        }
        else if (!wantsPipette && wantsDelete && !isDelete)
        {
            isDelete = true;
            isPipette = false;
            SetCursor(delete, hotspotDelete, vDelete, vHotspotDelete);
        }
        else if (!wantsDelete && !wantsPipette && (isDelete || isPipette))
        {
            isDelete = false;
            isPipette = false;
            SetCursor(normal, hotspotNormal, vNormal, vHotspotNormal);
        }
    }

    private void SetCursor(Texture2D cursor, Vector2 hotspot, Sprite vCursor, Vector2 vHotspot)
    {
        Cursor.SetCursor(cursor, hotspot, CursorMode.Auto);
        if (vCursor != null)
        {
            VirtualCursor.SetCursorImage(vCursor, vHotspot);
        }
    }

    void OnDestroy()
    {
        // A null sprite skips the virtual cursor, so on destroy only the hardware cursor is reset.
        SetCursor(normal, hotspotNormal, null, Vector2.zero);
    }
}
