/*
 * Drives a controller-operated cursor image and routes its clicks and drags to VirtualCursorTarget
 * objects. While the hardware cursor is locked and no track is generating or loading,
 * MousePosition is this object's screen position instead of the mouse. Targets near it report
 * themselves through SignalTarget, and the closest wins. A PlaceObject press and release become
 * mouse-down and mouse-up on that target, and movement while pressed becomes drags. A static
 * instance backs the static members, so most of them need a live cursor.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.Events;

public class VirtualCursor : MonoBehaviour
{
    /// <summary>
    /// SetDistance is the half-width of the square, scaled by the orthographic scale, in which a
    /// target counts as under the cursor. UnsetDistance is the larger circular radius beyond which
    /// a held target is dropped. With scale 2, targets are picked within 1 unit per axis and
    /// dropped beyond 1.2 units.
    /// </summary>
    private const float SetDistance = 0.5f;
    /// <summary>
    /// World distance the cursor must move between frames while pressed before a drag is sent.
    /// </summary>
    private float dragThreshold = 0.001f;
    private const float UnsetDistance = 0.6f;

    /// <summary>
    /// Refreshed at the end of each Update and read by IsTargetBelow, so that test uses the
    /// previous frame's scale.
    /// </summary>
    private float cameraOrthoScale = 1;
    
    private static VirtualCursor instance;

    private VirtualCursorTarget currentTarget;
    
    private Image image;
    private Player player;

    public static VirtualCursorTarget CurrentTarget
    {
        get => instance.currentTarget;
        set => instance.currentTarget = value;
    }
    
    /// <summary>
    /// A locked hardware cursor means the virtual cursor is in use, except while a track is
    /// generating or loading.
    /// </summary>
    public static bool InUse => Cursor.lockState == CursorLockMode.Locked && !GenerateTrack.IsGeneratingOrLoading;

    public static bool IsCurrent(VirtualCursorTarget target)
    {
        return target != null && target == instance.currentTarget;
    }

    /// <summary>
    /// True only in editing mode with the cursor in use. The test is a per-axis square: at scale 1,
    /// a target offset by (0.4, 0.4) counts as below although it is about 0.57 away, while (0.5, 0)
    /// does not.
    /// </summary>
    public static bool IsTargetBelow(Vector2 position)
    {
        if ( !InUse )
        {
            return false;
        }

        if ( !TrackEditor.IsEditingMode )
        {
            return false;
        }
        
        var currCursorPos = WorldPosition;
        float dist = SetDistance * instance.cameraOrthoScale;

        bool val = Mathf.Abs( position.x - currCursorPos.x ) < dist && Mathf.Abs( position.y - currCursorPos.y ) < dist;


        return val;
    }

    /// <summary>
    /// Does nothing when no instance exists.
    /// </summary>
    public static void UnsetIfCurrentIs( VirtualCursorTarget target )
    {
        if ( instance != null && instance.currentTarget == target )
        {
            instance.currentTarget = null;
        }
    }
    
    bool isClicked;
    Vector2 lastWorldPosition;

    Camera cam;
    public static Vector2 WorldPosition => instance.cam.ScreenToWorldPoint( MousePosition );
    /// <summary>
    /// Screen-space position; WorldPosition converts it through the camera captured in Awake.
    /// </summary>
    public static Vector2 MousePosition => InUse ? (Vector2)instance.transform.position : (Vector2)Input.mousePosition;

    /// <summary>
    /// Ignored while pressed, so a drag keeps its target. An empty slot goes to the first target
    /// that signals. After that, a target replaces the current one only when strictly closer to the
    /// cursor: 0.3 away beats 0.4, and a tie keeps the current target.
    /// </summary>
    public static void SignalTarget( VirtualCursorTarget target )
    {
        if ( !InUse )
        {
            return;
        }
        
        if ( instance.isClicked )
        {
            return;
        }

        if ( instance.currentTarget == target )
        {
            return;
        }
        
        if ( instance.currentTarget == null )
        {
            instance.currentTarget = target;
            return;
        }

        Vector2 currCursorPos = WorldPosition;
        var currDist = Vector2.Distance( currCursorPos, instance.currentTarget.transform.position );
        var newDist = Vector2.Distance( currCursorPos, target.transform.position );

        if ( currDist > newDist )
        {
            Debug.LogFormat( "Changing target to: {0}", target.name );
            instance.currentTarget = target;
        }
    }


    /// <summary>
    /// Only the first cursor becomes the static instance, but every instance subscribes to the
    /// press and release of PlaceObject and starts hidden.
    /// </summary>
    void Awake()
    {
        if ( instance == null )
        {
            instance = this;
        }

        cam = Camera.main;

        image = GetComponent<Image>();

        player = ReInput.players.GetPlayer( 0 );
        player.AddInputEventDelegate( OnVirtualClick, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject );
        player.AddInputEventDelegate( OnVirtualClick, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, RewiredConsts.Action.PlaceObject );
        SetVisible( false );
    }

    /// <summary>
    /// A press records the drag baseline and sends mouse-down; a release sends mouse-up to
    /// whichever target is current at that moment.
    /// </summary>
    void OnVirtualClick( InputActionEventData data )
    {
        if ( !InUse )
        {
            return;
        }
        if ( data.eventType == InputActionEventType.ButtonJustPressed )
        {
            isClicked = true;
            lastWorldPosition = WorldPosition;

            currentTarget?.DoMouseDown();
        }
        else if ( data.eventType == InputActionEventType.ButtonJustReleased )
        {
            isClicked = false;
            currentTarget?.DoMouseUp();
        }
    }

    /// <summary>
    /// Order matters: visibility first, then dropping a distant target, which is skipped while the
    /// image is hidden, then drags, and finally the scale refresh.
    /// </summary>
    void Update()
    {
        if ( InUse )
        {
            // Shown while requested, while a target is held, or while a copy or delete modifier is
            // down.
            image.enabled = shouldBeVisible || currentTarget != null ||
                       ObjectsEditor.IsCopyModifierPressed() ||
                       ObjectsEditor.IsDeleteModifierPressed();
        }
        else
        {
            if ( image.enabled )
                image.enabled = false;
        }
        
        UnsetDistantTarget();

        HandleDrag();

        cameraOrthoScale = CameraUtils.OrthographicScale(cam);
    }

    /// <summary>
    /// Compares against the previous frame's position, not the press point, and then updates it.
    /// </summary>
    void HandleDrag()
    {
        if ( isClicked && currentTarget != null )
        {
            var coords = WorldPosition;


            if ( Vector2.Distance( coords, lastWorldPosition ) > dragThreshold )
            {
                currentTarget.DoMouseDrag();
            }

            lastWorldPosition = coords;
        }
    }

    /// <summary>
    /// Drops the target once it is farther than UnsetDistance times the current orthographic scale.
    /// </summary>
    void UnsetDistantTarget()
    {
        if ( currentTarget == null || !image.enabled )
        {
            return;
        }

        if ( Vector2.Distance( currentTarget.transform.position, WorldPosition ) > UnsetDistance * CameraUtils.OrthographicScale( instance.cam ) )
        {
            currentTarget = null;
        }
    }


    /// <summary>
    /// Sizes the image to the sprite's rect and uses hotspot as the pivot, in normalised 0 to 1
    /// coordinates.
    /// </summary>
    public static void SetCursorImage( Sprite image, Vector2 hotspot )
    {
        instance.image.sprite = image;
        RectTransform rt = instance.image.rectTransform;
        rt.sizeDelta = image.rect.size;
        rt.pivot = hotspot;
    }

    /// <summary>
    /// Showing requires a locked cursor; hiding happens regardless.
    /// </summary>
    public static void SetVisibleIfControllerInUse(bool enable)
    {
        if (enable)
        {
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                SetVisible(true);
            }
        }
        else
        {
            SetVisible(false);
        }
    }
    
    public static void SetVisible( bool visible )
    {
        // The stored request is what Update combines with the other reasons to show the image.
        instance.shouldBeVisible = visible;
        instance.image.enabled = visible;
    }

    private bool shouldBeVisible;
    
    /// <summary>
    /// Removes both input delegates and clears the static instance.
    /// </summary>
    private void OnDestroy()
    {
        player?.RemoveInputEventDelegate( OnVirtualClick, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject );
        player?.RemoveInputEventDelegate( OnVirtualClick, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, RewiredConsts.Action.PlaceObject );
        
        instance = null;
    }
}
