/*
 * Places a bobbing marker over a player's car or pedestrian in that player's camera view. SetCar
 * or SetPedestrian picks the camera by player number. Show makes the marker visible for five
 * seconds, and LateUpdate counts that down while moving the marker each frame. Pause messages show
 * it and photo-mode messages hide it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerCarMarker : MonoBehaviour
{
    public int PlayerNumber;

    public TMP_Text Text;

    SelteNia.Car car;
    public CanvasGroup cg;
    public RectTransform ImgRekt;
    public RectTransform ParentRekt;

    RectTransform rekt;

    Vector2 imgLocalPos;
    Camera playerCam;
    bool hasPlayerCam;
    Canvas c;
    /// <summary>
    /// A countdown, not elapsed time: Show sets it to 5, and LateUpdate hides the marker when it
    /// reaches 0.
    /// </summary>
    public float timeSinceCarWasSet;

    public void Show()
    {
        cg.alpha = 1f;
        timeSinceCarWasSet = 5f;
    }

    void Hide()
    {
        cg.alpha = 0f;
    }
    void Start()
    {
        imgLocalPos = ImgRekt.anchoredPosition;

        this.c = GameObject.FindGameObjectWithTag("MainCanvas").GetComponent<Canvas>();
        this.rekt = GetComponent<RectTransform>();

        cg.interactable = false;
        cg.blocksRaycasts = false;
    }

    private void LateUpdate()
    {
        if (!hasPlayerCam)
        {
            return;
        }

        // With no time left, the marker is neither moved nor animated.
        if (timeSinceCarWasSet <= 0f)
            return;
        timeSinceCarWasSet -= Time.deltaTime;
        if (timeSinceCarWasSet <= 0f)
        {
            cg.alpha = 0f;
        }

        float scaleFactor = c.scaleFactor;
        // |sin(4t)| * 15 swings between 0 and 15 about every 0.79 s, shifting the image left and
        // up by that amount.
        float anim = Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 4f)) * 15f;
        ImgRekt.anchoredPosition = imgLocalPos + new Vector2(-anim, anim);

        var tPos = TargetPosition();

        // Gives the pixel size of this camera's screen rect, so a split-screen view maps
        // correctly. For example, a 960 px wide view with tPos.x 0.5 gives 480.
        Vector3 cVP1 = playerCam.ViewportToScreenPoint(new Vector3(1f, 1f, 0f));
        Vector3 cVP0 = playerCam.ViewportToScreenPoint(new Vector3(0f, 0f, 0f));
        var pos = new Vector2((cVP1.x - cVP0.x) * tPos.x, (cVP1.y - cVP0.y) * tPos.y);

        // Dividing by the canvas scale factor turns pixels into canvas units: 480 at scale 2
        // becomes 240.
        rekt.anchoredPosition = pos/scaleFactor;
    }

    SelteNia.Pedestrian ped;

    Vector3 TargetPosition()
    {
        // The car wins when both are set.
        if (car != null)
        {
            return playerCam.WorldToViewportPoint(car.transform.position);
        }
        else if (ped != null)
        {
            return playerCam.WorldToViewportPoint(ped.transform.position);
        }
        Debug.LogWarning("Both ped and car not set on player car marker!", gameObject);
        return Vector3.zero;
    }

    public void SetCar(SelteNia.Car car)
    {
        this.car = car;
        this.PlayerNumber = car.PlayerNumber;

        if (RaceCameras.Instance)
        {
            // Player numbers start at 1, while the camera list starts at 0.
            playerCam = RaceCameras.Instance.Cameras[PlayerNumber - 1].Cam;
            hasPlayerCam = true;
        }

        SetCarColor();
    }

    void SetCarColor()
    {
        ImgRekt.GetComponent<Image>().color = car.CarGraphics.PaintJob.CarColor;

    }

    public void SetPedestrian(SelteNia.Pedestrian ped)
    {
        this.ped = ped;
        this.PlayerNumber = ped.PlayerNumber;

        if (RaceCameras.Instance)
        {
            playerCam = RaceCameras.Instance.Cameras[PlayerNumber - 1].Cam;
            hasPlayerCam = true;
        }
    }

    void OnEnable()
    {
        Msg.Subscribe("msg.on_pause", Show);
        Msg.Subscribe("msg.on_camera_photo_mode", Hide);
    }

    void OnDisable()
    {
        Msg.Unsubscribe("msg.on_pause", Show);
        Msg.Unsubscribe("msg.on_camera_photo_mode", Hide);
    }
}
