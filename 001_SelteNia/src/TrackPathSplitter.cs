/*
 * Inserts a point into a path segment at the pointer position while the InsertTrackPath editor
 * action is active. A mouse click on this object's collider, unless over UI, and the PlaceObject
 * input both call DoSplit. DoSplit asks the path for the closest segment within
 * MinDistanceToControlPoint and splits it there. It then announces a track update, asks for
 * handles to be rebuilt and requests a save.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Rewired;

public class TrackPathSplitter : MonoBehaviour
{
	private bool isSplittingEnabled;
	public float MinDistanceToControlPoint = 30;

	public PathCreator pathCreator;
	
	LineRenderer line;
	Rewired.Player player;
	
	private void OnMouseDown()
	{
		if(EventSystem.current.IsPointerOverGameObject())
		{
			return;
		}
		
		DoSplit();
	}

	private void DoSplit()
	{
		if (!isSplittingEnabled)
		{
			return;
		}
		
		// Both input paths read the hardware mouse here, not VirtualCursor.
		Vector2 insertPosition = (Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition);
		int closestLineIndex = pathCreator.path.FindClosestSegmentTo(insertPosition, MinDistanceToControlPoint);

		// A negative index means no segment was near enough, and the path is left unchanged.
		if(closestLineIndex < 0)
		{
			Debug.Log("Didn't find a segment close enough!");
			return;
		}
		
		pathCreator.path.SplitSegment( insertPosition, closestLineIndex);
		Msg.Trigger("msg.on_ed_track_update");
		Msg.Trigger("msg.on_ed_recreate_handles", false);
		Msg.Trigger("msg.on_ed_save_state");
	}

	void OnSplitPath(MsgObject mso)
	{
		if (mso.ObjectType != "EditorAction") return;
		EditorAction ea = (EditorAction)mso;
		// Any other editor action switches splitting off.
		isSplittingEnabled = ea.ActionName == "InsertTrackPath";
	}

	void DisablePlacing()
	{
		isSplittingEnabled = false;
	} 

	/// <summary>
	/// Unlike the mouse path, this one does not skip presses while the pointer is over UI.
	/// </summary>
	void OnInsertWithController(Rewired.InputActionEventData data)
	{
		DoSplit();
	}

	private void OnEnable()
	{
		if (player == null)
		{
			// Get the Rewired Player object for this player.
			player = ReInput.players.GetPlayer(0);

		}
		player.AddInputEventDelegate(OnInsertWithController, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject);
		Msg.Subscribe("msg.on_ed_action", new UnityAction<MsgObject>(OnSplitPath));
		Msg.Subscribe("msg.on_ed_no_action", new UnityAction(DisablePlacing));
	}
	

	private void OnDisable()
	{
		if (player != null)
		{
			player.RemoveInputEventDelegate(OnInsertWithController, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject);
		}
		
		Msg.Unsubscribe("msg.on_ed_action", new UnityAction<MsgObject>(OnSplitPath));
		Msg.Unsubscribe("msg.on_ed_no_action", new UnityAction(DisablePlacing));
	}
}
