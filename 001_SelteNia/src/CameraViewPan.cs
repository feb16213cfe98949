/*
 * Moves and zooms an orthographic camera from mouse drag, mouse wheel and Rewired controller axes.
 * It also eases the camera onto the generated road when the track-generated message arrives.
 * Update skips all input while a dialog or the track selection panel is visible; otherwise it runs
 * mouse pan, stick pan and zoom, in that order, each frame. The input handlers and the tweens
 * share the camera position and orthographic size. The tween callback pins the camera z to -20.
 */
using UnityEngine;
using SelteNia;
using Rewired;

public class CameraViewPan : MonoBehaviour
{
    /// <summary>
    /// Rewired axis indices read from player 0: one axis for zoom and two for panning.
    /// </summary>
    private const int HeaveAxis     = 7;
    private const int HorizPanAxis  = 9;
    private const int VertPanAxis   = 10;

    public int MinOrthoSize = 4;
    public int MaxOrthoSize = 600;
    private float mouseZoomSpeed = 50f;
    private float controllerZoomSpeed = -5f;

    [SerializeField]
    private float controllerPanSpeed = 10f;
    private float wantedOrthoSize;

    private Vector3 lastMousePosition;
    private Quaternion initialRotation;

    private Camera cam;

    [SerializeField]
    private RoadCreator Road;
    private Player player;

    void Start()
    {
        if (cam == null)
        {
            cam = GetComponent<Camera>();
        }
        // Seeding the last cursor position here keeps the first mouse-pan frame from jumping by
        // the full cursor offset.
        lastMousePosition    = MousePosition();
        wantedOrthoSize      = cam.orthographicSize;
        initialRotation      = cam.transform.rotation;

        transform.position = new Vector3(transform.position.x, transform.position.y, -20);

        player = ReInput.players.GetPlayer(0);
    }

    void Update()
    {
        if (DialogInput.Instance.IsVisible || TrackSelectionPanel.IsVisible)
            return;
        HandleMousePan();
        HandlePan();
        HandleZoom();
    }

    void HandleMousePan()
    {
        Vector3 pointerDelta = Vector2.zero;

        if (Input.GetMouseButton(2) || Input.GetMouseButton(1))
        {
            // The delta is the old cursor world position minus the new one. Dragging right
            // therefore moves the camera left, and the world point under the cursor stays in
            // place.
            pointerDelta = (lastMousePosition - MousePosition());
            pointerDelta = new Vector3(pointerDelta.x, pointerDelta.y, 0);

            transform.position += pointerDelta;
        }
        
        // This is updated every frame, whether or not a button is held, so a new drag starts with
        // zero delta.
        lastMousePosition     = MousePosition();
    }
    
    void HandleZoom()
    {
        // The controller axis is the default zoom input. A nonzero wheel delta below replaces it
        // rather than adding to it.
        float scale = player.GetAxis(HeaveAxis) * controllerZoomSpeed;

        // mouse zoom should happen only if mouse is inside the camera view and not the HUD
        if (cam.pixelRect.Contains(Input.mousePosition) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            // Wheel up gives a positive y, which is negated here so the size shrinks and the view
            // zooms in. For example, a delta of 1 gives a scale of -50.
            float change = -Input.mouseScrollDelta.y;
            if (Mathf.Abs(change)  > 0.001f) scale = change * mouseZoomSpeed;
        }

        if (Mathf.Abs(scale) > 0.001f)
        {
            cam.orthographicSize += (CameraUtils.OrthographicScale(cam)) * scale * InputUtils.ShiftModifier * Time.deltaTime;
            cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, MinOrthoSize, MaxOrthoSize);
        }
    }
    void HandlePan()
    {
        // Pan speed grows with orthographic size, so panning feels the same at any zoom. At size
        // 80, with the stick fully over and controllerPanSpeed at 10, the camera moves 80/8*10 =
        // 100 units per second before the shift modifier.
        transform.position += new Vector3(player.GetAxis(HorizPanAxis), player.GetAxis(VertPanAxis)) * cam.orthographicSize / 8 * InputUtils.ShiftModifier * controllerPanSpeed * Time.deltaTime;
    }

    Vector3 MousePosition()
    {
        return VirtualCursor.WorldPosition;
    }

    void OnTrackGenrated()
    {
        Bounds b = Road.GetComponent<MeshRenderer>().bounds;
        LeanTween.value(gameObject, cam.transform.position, new Vector3(b.center.x,b.center.y,cam.transform.position.z), 1).setOnUpdateVector3(UpdateCamPosition).setEaseInOutSine();
        // The target size is the larger half-extent of the road mesh plus a 20% margin, clamped to
        // the zoom limits. Road extents of 100 by 60 give a target of 120. Both tweens last one
        // second.
        LeanTween.value(gameObject, cam.orthographicSize, Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.y) * 1.2f, MinOrthoSize, MaxOrthoSize), 1).setOnUpdate(UpdateCamOrtoSize).setEaseInOutSine();
    }

    void UpdateCamPosition(Vector3 pos)
    {
        // OnEnable runs before Start, so cam can still be unset when this is first called from
        // there.
        if (cam == null)
        {
            cam = GetComponent<Camera>();
        }
        cam.transform.position = new Vector3(pos.x, pos.y, -20);
    }

    void UpdateCamOrtoSize(float val)
    {
        wantedOrthoSize = val;
        cam.orthographicSize = val;
    }

    void OnEnable()
    {
        if(cam != null)
        {
            // On the first enable cam is still null and this is skipped. Later enables restore the
            // rotation captured in Start.
            cam.transform.localRotation = initialRotation;
        }
        Msg.Subscribe("msg.on_track_generated", OnTrackGenrated);
        UpdateCamPosition(transform.position);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_track_generated", OnTrackGenrated);
    }
}
