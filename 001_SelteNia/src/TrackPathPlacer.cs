/*
 * Lets the editor append points to the end of a track path while the AddTrackPath editor action is
 * active, drawing a preview line from the last point to the cursor. Editor action messages turn
 * placement on or off. On entry it remembers whether the path was closed and opens it so segments
 * can be appended, and leaving writes that state back. A click, from the mouse or the PlaceObject
 * input, adds a segment at the cursor unless the pointer is over UI, then announces a track update
 * and a save. A click near the first point instead closes the loop and ends placement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Rewired;

public class TrackPathPlacer : MonoBehaviour
{
	/// <summary>
	/// True only from an AddTrackPath editor action until the next other action, no-action message
	/// or loop closing.
	/// </summary>
	private bool isPlacementEnabled;

	// stores the same flag in PathCreator but when user have not yet confirmed
	private bool wasClosed; 
	public PathCreator pathCreator;

	public RoadCreator roadCreator;

	
	private BoxCollider GroundCollider; // Area in which the path can be drawn

	/// <summary>
	/// Preview segment built in OnAddPath; point 0 is the last placed point and point 1 follows the
	/// cursor each frame.
	/// </summary>
	LineRenderer line;



	Rewired.Player player;

	void Start()
	{
		GroundCollider = 	GetComponent<BoxCollider>();
	}


	/// <summary>
	/// Input-event path to the same placement as a mouse click, skipped when the pointer is over
	/// UI.
	/// </summary>
	void OnPlaceObject(Rewired.InputActionEventData data)
	{
		if(EventSystem.current.IsPointerOverGameObject()) return;
		DoPlacePath();
	}

	/// <summary>
	/// While the virtual cursor is in use, placement comes only from OnPlaceObject, not from this
	/// mouse callback.
	/// </summary>
	private void OnMouseDown()
	{
		// if the mouse click was on the UI and not actually on the track!
		if(VirtualCursor.InUse) return;
		if(EventSystem.current.IsPointerOverGameObject()) return;

		DoPlacePath();
	}

	/// <summary>
	/// Shared by both input paths and does nothing outside placement mode; a click close to the
	/// first control point ends placement instead of adding a point.
	/// </summary>
	void DoPlacePath()
	{
		if (!isPlacementEnabled) return;
		
		Vector2 placementPosition = VirtualCursor.WorldPosition;
		
		if(CheckIfItWasAnAttemptToMakeAClosedLoop(placementPosition))
		{
			DisablePlacing();
			return;
		}

		var AutoSetControlPoints = pathCreator.path.AutoSetControlPoints;

		// Disable AutoSetControlPoints so it doesn't mess with the control points every time we add one
		pathCreator.path.AutoSetControlPoints = false;
		pathCreator.path.AddSegment( placementPosition );

		// Back to the way it was
		pathCreator.path.AutoSetControlPoints = AutoSetControlPoints;
		// Moves the preview's anchor to the new end so the next segment is previewed from it.
		line.SetPosition(0, placementPosition);
		
		// The track update also makes TrackValidator schedule a delayed recheck.
		Msg.Trigger("msg.on_ed_track_update");
		Msg.Trigger("msg.on_ed_save_state");
	}

	/// <summary>
	/// Example: with the first control point at (0,0), a click at (6,8) is exactly 10 away and is
	/// not a closing attempt, while (6,7.9) is about 9.92 away and is. It returns true even when
	/// OnHelpCloseTrack returns early.
	/// </summary>
	bool CheckIfItWasAnAttemptToMakeAClosedLoop(Vector2 pos)
	{
		Vector2 firstPoint = pathCreator.path.ControlPoint(0);
		if (Vector2.Distance(pos, firstPoint) < 10f)
		{

			OnHelpCloseTrack();
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Also reached through the help_close_track message; records the path as closed in wasClosed
	/// and pushes that onto the path before the dialog opens.
	/// </summary>
	void OnHelpCloseTrack()
	{
		if(!isPlacementEnabled || wasClosed)
		{
			return;
		}
		wasClosed = true;
		RestorePathClosedness(true);
		StartCoroutine(ShowCloseDialogue());
	}


	IEnumerator ShowCloseDialogue()
	{
		// Waits 0.1 s of unscaled time, so a zero time scale does not hold the dialog back.
		yield return new WaitForSecondsRealtime(0.1f);
		DialogInput.Instance.ShowInformationDialog("Looks like you are trying to close the loop. You can use \"Open / Close\" tool, but I closed it for you this time. Meow!", null );
	}
	
	/// <summary>
	/// Destroys the preview once placement ends; while placing, hides it over UI, otherwise tints
	/// it green inside the ground collider's bounds and red outside, and moves its end to the
	/// cursor.
	/// </summary>
	void Update()
	{
		if(isPlacementEnabled == false && line != null)
		{
			GameObject.Destroy(line.gameObject);
			line = null;
		}

		if(isPlacementEnabled && line != null)
		{
			if(EventSystem.current.IsPointerOverGameObject())
			{
				line.gameObject.SetActive(false);
				return;
			}
			var WorldPosition = VirtualCursor.WorldPosition;

			// The cursor point converts with z = 0, so the box bounds must span z = 0 for any
			// point to count as inside.
			if (GroundCollider.bounds.Contains(WorldPosition))
			{
				line.startColor = Color.green;
			}
			else
			{
				line.startColor = Color.red;
			}

			line.endColor = line.startColor;

			line.gameObject.SetActive( true );
			line.SetPosition( 1, WorldPosition );
		}
	}

	/// <summary>
	/// Handles every editor action message; objects other than an EditorAction are ignored.
	/// </summary>
	void OnAddPath(MsgObject mso)
	{	
		if (mso.ObjectType != "EditorAction") return;
		EditorAction ea = (EditorAction)mso;
		
		// Runs before the flag changes so it sees the old state: the remembered closedness is
		// written back only if placement was on and the new action is a different one.
		RestorePathClosedness(ea.ActionName != "AddTrackPath");
		isPlacementEnabled = ea.ActionName == "AddTrackPath";

		// Selecting AddTrackPath again while the preview exists keeps the earlier wasClosed
		// instead of reading the path, which is open at that point.
		if (!isPlacementEnabled || line != null)  return;


		// Segments are appended after the last point, so a closed path is opened first and its
		// original state kept for later.
		wasClosed = pathCreator.path.IsClosed;
		if(wasClosed)
		{
			pathCreator.path.IsClosed = false;
			Msg.Trigger("msg.on_ed_track_update");
		}

		var go = new GameObject();
		go.layer = LayerMask.NameToLayer("TransparentFX");
		CurvePath path = pathCreator.path;
		// The preview starts at the path's last point, index NumPoints - 1.
		go.transform.position = path[pathCreator.path.NumPoints -1];
		go.name = "NewRoadPieceLine";
		
		line = go.AddComponent<LineRenderer>();

		line.material = new Material(Shader.Find("Sprites/Diffuse"));
		line.startColor = Color.green;

		line.sortingLayerName = "DynamicObjects";
		line.sortingOrder = 1;

		line.endColor = Color.green;
		
		line.alignment = LineAlignment.TransformZ;
		line.startWidth = roadCreator.RoadWidth;
		// Width tapers from the full road width at the anchor to half of it at the cursor end.
		line.endWidth =  roadCreator.RoadWidth / 2;

		line.SetPosition( 0, go.transform.position );

		var mousePos = (Vector3)VirtualCursor.WorldPosition;

		// The cursor end keeps the anchor's z so both ends lie in one plane.
		var nextPointPos = new Vector3( 
			mousePos.x, 
			mousePos.y, 
			go.transform.position.z);

		line.SetPosition( 1, nextPointPos );
	}

	/// <summary>
	/// Restoration runs first, while isPlacementEnabled is still true; reversed,
	/// RestorePathClosedness would do nothing.
	/// </summary>
	void DisablePlacing()
	{
		RestorePathClosedness(true);
		isPlacementEnabled = false;
	}
	 
	/// <summary>
	/// Writes wasClosed back only when placement is active and being left; once placement is off,
	/// further calls do nothing.
	/// </summary>
	void RestorePathClosedness(bool isBeingDisabled)
	{
		if (isPlacementEnabled & isBeingDisabled)
		{
			pathCreator.path.IsClosed = wasClosed;
			Msg.Trigger("msg.on_ed_track_update");
		}
	}

	private void OnEnable()
	{
		if (player == null)
		{
			// Get the Rewired Player object for this player.
			player = ReInput.players.GetPlayer(0);
		}
		// PlaceObject is also the split and virtual click button, so one press reaches every
		// listener that is enabled.
		player.AddInputEventDelegate(OnPlaceObject, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject);

		Msg.Subscribe("msg.on_ed_action", new UnityAction<MsgObject>(OnAddPath));
		Msg.Subscribe("msg.on_ed_no_action", new UnityAction(DisablePlacing));
		Msg.Subscribe("msg.on_ed_help_close_track", new UnityAction(OnHelpCloseTrack));
	}


	private void OnDisable()
	{
		if (player != null)
		{
			player.RemoveInputEventDelegate(OnPlaceObject, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject);
		}

		Msg.Unsubscribe("msg.on_ed_action", new UnityAction<MsgObject>(OnAddPath));
		Msg.Unsubscribe("msg.on_ed_no_action", new UnityAction(DisablePlacing));
		Msg.Unsubscribe("msg.on_ed_help_close_track", new UnityAction(OnHelpCloseTrack));
	}
}
