/*
 * Shows the current track's validation errors in a fading panel and places marker objects at the
 * failing locations. Any track update schedules a recheck one second later. The recheck reads the
 * path's validity and either fills the text, respawns markers and shows the panel, or hides it. A
 * static instance lets other code add a marker directly, which also flags the track invalid. The
 * panel hides itself while the stage-select or runtime menu is open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class TrackValidator : MonoBehaviour
{
	private static TrackValidator instance;

	/// <summary>
	/// Written by Recheck and by AddErrorMarkerAt.
	/// </summary>
	public static bool IsValidNow = false;
	
	public TMP_Text ErrorsText;
	Transform ValidationMarkerContainer;
 
	public TrackValidationErrorMarker MarkerPrefab;
	
	private CanvasGroup cg;

	public Button RevalidateButton;
	private void Awake()
	{
		// The most recently awakened validator serves the static AddErrorMarkerAt.
		instance = this;
		
		cg = GetComponent<CanvasGroup>();

		RevalidateButton.onClick.AddListener(FullRevalidate);
	}

	private void OnDestroy()
	{
		instance = null;
	}

	private void Update()
	{
		if (GameRuntime.GetBool(Const.SELECT_STAGE_MENU_GO) ||
		    GameRuntime.GetBool(Const.RUNTIME_MENU_GO))
		{
			if (cg.alpha > 0.1f)
			{
				Hide();
			}
		}
	}

	private void Start()
	{
		// Markers are parented under this container on the current track, so cleanup only needs
		// its children.
		ValidationMarkerContainer = new GameObject("ValidationMarkerContainer").transform;
		ValidationMarkerContainer.SetParent(Track.Current.transform);
		Hide();
	}

	void Show()
	{
		cg.alpha = 1;
		cg.interactable = true;
		cg.blocksRaycasts = true;
		RevalidateButton.gameObject.SetActive(false);
	}

	void Hide()
	{
		cg.alpha = 0;
		cg.interactable = false;
		cg.blocksRaycasts = false;
		RevalidateButton.gameObject.SetActive(false);
		CleanupValidationErrorMarkers();
	}

	void RecheckWithDelay()
	{
		// Invoke by name does not cancel earlier calls, so several updates within a second queue
		// several rechecks, each reading the state at its own time.
		Invoke("Recheck", 1.0f);
	}
	
	/// <summary>
	/// Hides first so stale markers are removed; the triggered update reaches RecheckWithDelay
	/// through the subscription as well, so two delayed rechecks are queued.
	/// </summary>
	void FullRevalidate()
	{
		Hide();
		Msg.Trigger("msg.on_ed_track_update");
		RecheckWithDelay();
	}

	void Recheck()
	{
		IsValidNow = Track.Current.pc.path.IsValid;
		if(!IsValidNow)
		{
			SetErrors(Track.Current.pc.path.LastValidationErrors );
			SpawnValidationErrorMarkers();

			Show();
		}
		else
		{
			Hide();
		}
	}

	void SpawnValidationErrorMarkers()
	{
		CleanupValidationErrorMarkers();

		foreach (var invalidLocation in Track.Current.pc.path.LastValidationErrorLocations)
		{
			AddMarkerAt(invalidLocation);
		}
	}

	void AddMarkerAt(Vector2 position)
	{
		var marker = Instantiate(MarkerPrefab, (Vector3)position, Quaternion.identity);
		marker.transform.SetParent(ValidationMarkerContainer);
	}
	/// <summary>
	/// Needs a live instance. Only the first marker after a valid state replaces the text and shows
	/// the panel; later ones just add markers.
	/// </summary>
	public static void AddErrorMarkerAt(Vector2 position)
	{
		instance.AddMarkerAt(position);

		if (IsValidNow)
		{
			IsValidNow = false;
			instance.ErrorsText.SetText("Some objects are too close to the track");
			instance.Show();
		}
	}

	void CleanupValidationErrorMarkers()
	{
		var markers = ValidationMarkerContainer.GetComponentsInChildren<TrackValidationErrorMarker>();
		foreach(var o in markers)
		{
			Destroy(o.gameObject);
		}
	}

	void SetErrors(List<string> errors)
	{
		var sb = new StringBuilder();
		foreach(var s in errors)
		{
			sb.Append(s);
			sb.Append(". ");
		}
		// Each error is followed by ". "; for example ["A","B"] gives "A. B. ".
		this.ErrorsText.SetText(sb);
	}

	private void OnEnable()
	{
		Msg.Subscribe("msg.on_ed_track_update", new UnityAction(RecheckWithDelay));
		Msg.Subscribe("msg.on_ed_validate_track", new UnityAction(Recheck));
		Msg.Subscribe("msg.on_ed_validate_clear", new UnityAction(Hide));
	}

	private void OnDisable()
	{
		Msg.Unsubscribe("msg.on_ed_track_update", new UnityAction(RecheckWithDelay));
		Msg.Unsubscribe("msg.on_ed_validate_track", new UnityAction(Recheck));
		Msg.Unsubscribe("msg.on_ed_validate_clear", new UnityAction(Hide));
	}
}
