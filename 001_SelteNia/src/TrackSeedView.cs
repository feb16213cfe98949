/*
 * Shows the current track's name and length, plus the camera mode when there is one player, on an
 * overlay that appears with the pause panel and hides with it. It listens for show, back and hide
 * messages while enabled, and it starts invisible at alpha 0.
 */
using System;
using SelteNia;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TrackSeedView : MonoBehaviour
{
    private CanvasGroup cg;

    public TMP_Text SeedText;

    public TMP_Text NameText;

    private GameObject background;

    private void Start()
    {
        cg = GetComponent<CanvasGroup>();
        cg.alpha = 0.0f;
        // GetComponentInChildren also checks this object itself, so the first Image found here or
        // below is used as the background.
        background = GetComponentInChildren<Image>().gameObject;
    }

    private void OnPausePanelHide()
    {
        // Hide messages are ignored while the tutorial panel is visible.
        if (TutorialPanel.IsVisible)
        {
            return;
        }

        background.SetActive(false);
        cg.alpha = 0.0f;
    }

    private void OnPausePanelShow(string player)
    {
        if (TutorialPanel.IsVisible || GenerateTrack.IsGeneratingOrLoading)
        {
            return;
        }

        try
        {
            TrackData data = Track.Current.Data;
            var name = data.Title;
            if (string.IsNullOrWhiteSpace(name))
            {
                // A blank title falls back to the generation template. Length is shown in
                // kilometres with two decimals, so 12345 metres shows as 12.35 KM.
                name = $"Random ({data.TrackGenerationTemplate})";
            }
            if (data.WorkshopId > 0)
            {
                name += $" (WORKSHOP)";
            }
            NameText.SetText($"<uppercase>{name} ({data.Path.LengthMeters / 1000f:0.00} KM)");

            if (Car.PlayerCars.Count == 0)
            {
                SeedText.SetText("PEDESTRIAN MODE");
                // This return comes before the alpha and background are set, so both stay as they
                // were.
                return;
            }
            // theres bug when p1 camera is null and p2 is not, handle that
            if (Car.PlayerCars.Count == 1 && CameraFollow.P1Camera != null)
            {
                SeedText.SetText($"CAMERA: {CameraFollow.P1Camera.CameraModeName()} / {CameraFollow.P1Camera.CameraZoomName()}");
            }
            else
            {
                // With two or more player cars the camera line is left empty.
                SeedText.SetText("");
            }
            cg.alpha = 1.0f;
            background.SetActive(true);
        }
        catch (Exception exc)
        {
            // Exceptions are logged, so a failure reading track or camera data doesn't escape the
            // message handler.
            Debug.LogException(exc);
        }
    }

    private void OnEnable()
    {
        Msg.Subscribe("msg.on_show_pause_panel", OnPausePanelShow);
        Msg.Subscribe("msg.on_menu_back", OnPausePanelHide);
        Msg.Subscribe("msg.on_hide_pause_panel", OnPausePanelHide);
    }

    private void OnDisable()
    {
        Msg.Unsubscribe("msg.on_show_pause_panel", OnPausePanelShow);
        Msg.Unsubscribe("msg.on_menu_back", OnPausePanelHide);
        Msg.Unsubscribe("msg.on_hide_pause_panel", OnPausePanelHide);
    }
}
