using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

// ReSharper disable once InconsistentNaming

/// <summary>
/// It does things like:
///   - place an object in the world when you click on the mouse.
///   - manage the object that can be placed next
/// <br/>
/// It needs a few assets to reference:
///   - ObjectsContainer is a child of the Track and contains other children for objects
///   - an array of objects placeable in the editor
/// </summary>
/// <seealso cref="ObjectGrid"/>
public class ObjectsEditor : MonoBehaviour
{

	private GameObject lastPlacedPrefab;
	public GameObject[] PrefabsFrom, PrefabsTo;

	// Generic data:
	private ObjectGrid objectGrid;
	private float objectRotationSpeed = 100;

	/// <summary>
	/// Tricky objects. Ban them in editor.
	/// </summary>
	/// <remarks>
	/// Automatically add objects to this set if:
	///   - They mess up the camera
	///   - They throw errors often
	///   - We don't have the code/time to support them
	/// </remarks>
	private readonly HashSet<string> IgnoredObjects = new HashSet<string>
	{
		"SoccerBall",
	};

	/// <summary>
	/// If the copy mode was activated by an object group, this holds the name of that group
	/// </summary>
	/// <remarks>
	/// Needed because ObjectGroups look like Prefabs when generating a track and thus would be copied as Prefabs instead of groups
	/// </remarks>
	private string groupPrefabName;

	/// <summary>
	/// true if an ObjectGroupTemplate was copied using ctrl+c (and thus determines the next object placed from the groupPrefabName)
	/// </summary>
	private bool isCopyingGroup;

	private bool isRacing;
	private bool everPlacedObject;
	public static ObjectsEditor Instance;

	/// <summary>
	/// is the user in the mode where they can select an object and place it?
	/// </summary>
	private bool isPlacementEnabled;

	/// <summary>
	/// true if this is in the process of clearing or if it has been cleared already -- everything needs to stop putting stuff back in it.
	/// </summary>
	/// <remarks>prevents objects from changing the list while it's being cleared and getting a race condition -
	/// mostly important if we stop destroying objects instantly</remarks>
	private bool isBeingCleared;

	public static bool IsBusy => Instance.isBeingCleared;

	public Transform ObjectsContainer;

	/// <summary>
	/// Root objects added including child objects. If child objects are added to a parent, this includes only the parent.
	/// </summary>
	public List<GameObject> Objects = new List<GameObject>();

	private BoxCollider boxCollider;
	private Quaternion lastObjRotation = Quaternion.identity;

	private float z;

	/// <summary>
	/// this object moves around to show you where you're going to place the next object
	/// </summary>
	private GameObject pendingAddition;

	/// <summary>
	/// If the pending object gives us a radius out or the pending object,
	/// this will be that, so we don't place them too close together.
	/// </summary>
	private ITrackObject radiusProvider = null;

	/// <summary>
	/// The next editor action uses this group's name instead of choosing a random compatible
	/// template.
	/// </summary>
	internal static void CopyObjectGroup(EditableObject editableObject)
	{
		Instance.groupPrefabName = editableObject.PrefabName;
		Instance.isCopyingGroup = true;
	}

	/// <summary>
	/// Sets the rotation of the object that the user can still change before placing.
	/// If no pending object is set, this is ignored.
	/// </summary>
	public static void SetPendingRotation(Quaternion rotation)
	{
		if (Instance.pendingAddition != null)
		{
			Instance.pendingAddition.transform.rotation = rotation;
			Instance.lastObjRotation = rotation;
		}
	}

	private void OnEditorAction(MsgObject mso)
	{
		// The flag lets exactly one editor action through after a group copy. That action keeps
		// groupPrefabName, and any later action clears it so the next ObjectGroup is chosen again.
		if (isCopyingGroup)
		{
			isCopyingGroup = false;
		}
		else
		{
			groupPrefabName = null;
		}

		if (mso.ObjectType != "EditorAction")
		{
			return;
		}

		EditorAction action = (EditorAction)mso;
		if (action.ActionName == "DeleteAllObjects")
		{
			Clear();
			Msg.Trigger("msg.on_ed_save_state");
			return;
		}

		isPlacementEnabled = action.ActionName == "AddObject";

		if (pendingAddition != null)
		{
			pendingAddition.SetActive(false);
			// Deactivating first hides the object at once. The destroy is delayed by a random
			// fraction of a second, so many destroys are spread across frames.
			Destroy(pendingAddition, Random.value);
			
			// The saved angle is reset, so a newly chosen object starts unrotated.
			lastObjRotation = Quaternion.identity;
		}

		if (isPlacementEnabled)
		{
			CreatePendingObject(action.Value);
		}
	}

	public void ChangeSize(Vector2 offset2, float size)
	{
		Vector3 offset = new Vector3(offset2.x, offset2.y, 0);
		foreach (GameObject obj in Objects)
		{
			float zpos = obj.transform.position.z;
			// This scales each object's x and y about the offset point and keeps its z. For
			// example, with offset (1, 1) and size 2, (3, 1) becomes (5, 1).
			Vector2 origin = (Vector2)(((obj.transform.position - offset) * size) + offset);
			obj.transform.position = new Vector3(origin.x, origin.y, zpos);
		}
	}

	public void Clear()
	{
		if (isBeingCleared)
		{
			return;
		}

		foreach (GameObject obj in Objects)
		{
			if (obj)
			{
				obj.SetActive(false);
				// Objects are hidden now and destroyed one second later. The list is emptied right
				// away, so later adds start fresh.
				Destroy(obj, 1);
			}
		}

		Objects.Clear();
	}

	public void Recenter(Vector2 center)
	{
		for (int i = 0; i < Objects.Count; i++)
		{
			Objects[i].transform.position -= (Vector3)center;
		}
	}

	public void Rotate(float degrees)
	{
		for (int i = 0; i < Objects.Count; i++)
		{
			// Objects rotate about the world origin, clockwise for positive degrees because the
			// axis is Vector3.back.
			Objects[i].transform.RotateAround(Vector2.zero, Vector3.back, degrees);

			LimitRotation[] limiters = Objects[i].GetComponentsInChildren<LimitRotation>();
			foreach (LimitRotation limiter in limiters)
			{
				if (limiter.enabled)
				{
					// Enabled limiters are asked to reapply their rotation, so the RotateAround
					// above does not leave them at the wrong angle.
					limiter.ForceRotationAfterUpdate();
				}
			}
		}
	}

    public static float GetObjectRotation()
    {
	    return -Instance.player.GetAxis(RewiredConsts.Action.ObjectRotation);
    }

	public static bool IsDeleteModifierPressed()
	{
		if (Instance?.player == null)
		{
			return false;
		}
		return Instance.player.GetButton(RewiredConsts.Action.DeleteObjectModifier);
    }
	
	public static bool IsCopyModifierPressed()
	{
		if (Instance?.player == null)
		{
			return false;
		}
		// Holding delete together with copy counts as delete, never as copy.
		return Instance.player.GetButton(RewiredConsts.Action.CopyObjectModifier)
			   && !Instance.player.GetButton(RewiredConsts.Action.DeleteObjectModifier);
    }
	
	public static bool IsPlaceObjectPressed()
	{
		if (Instance?.player == null)
        {
            return false;
        }
        return Input.GetMouseButton(0) || Instance.player.GetButton(RewiredConsts.Action.PlaceObject);
	}

	//A function that clears the scene asynchronously
	public IEnumerator ClearAsync()
	{
		if (!isBeingCleared)
		{
			// The flag is held for the whole coroutine, so AddInLocation, Remove and RemoveAfter
			// are ignored until every object has been queued for destruction and the list is
			// emptied.
			isBeingCleared = true;

			foreach (GameObject obj in Objects)
			{
				if (!MiscUtils.IsDestroyed(obj))
				{
					obj.gameObject.SetActive(false);
					Destroy(obj.gameObject, Random.value);

					// Yielding lets a large track be cleared over several frames. Objects must not
					// change during this time, or the foreach would throw.
					if (FrameTimer.HasToYield())
					{
						yield return null;
					}
				}
			}
		
			Objects.Clear();
			isBeingCleared = false;
		}
	}


	public void Clear<T>()
	{
		if (isBeingCleared)
		{
			return;
		}
		isBeingCleared = true;

		// Removals are collected first, because removing from Objects inside its own foreach would
		// throw.
		List<GameObject> destroyed = new List<GameObject>();
		foreach (GameObject obj in Objects)
		{
			if (obj.GetComponent<T>() != null)
			{
				obj.gameObject.SetActive(false);
				Destroy(obj.gameObject, Random.value);
				destroyed.Add(obj.gameObject);
			}
		}

		foreach (GameObject destroyedObject in destroyed)
		{
			Objects.Remove(destroyedObject);
		}
	
		isBeingCleared = false;
	}

	private void UpdateRotation()
	{
		// Rewired method
		float objAxis = player.GetAxis(RewiredConsts.Action.ObjectRotation);
        // The small dead zone keeps axis noise from slowly turning the pending object.
        if (Mathf.Abs(objAxis) > 0.01f)
        {
	        pendingAddition.transform.RotateAround(pendingAddition.transform.position, Vector3.back,
		        objAxis * InputUtils.ShiftModifier * Time.deltaTime * objectRotationSpeed);
	        // The rotation is saved, so the next pending object is created with the same angle.
	        lastObjRotation = pendingAddition.transform.rotation;
        }
	}

	/// <summary>
	/// Adds an object in the world, and sets its position/rotation to the desired amounts respectively.
	/// </summary>
	public GameObject AddInLocation(string prefabName, Vector3 pos, Quaternion rot)
	{
		if (IgnoredObjects.Contains(prefabName))
		{
			return null;
		}
		
		GameObject prefab = GetPrefabFor(prefabName, out _);
		if (prefab == null)
		{
			Debug.LogErrorFormat("Could not load prefab: {0}", prefabName);
			return null;
		}

		return AddInLocation(prefab, pos, rot);
	}

	/// <summary>
	/// Adds an object in the world, and sets its position/rotation to the desired amounts respectively.
	/// </summary>
	public GameObject AddInLocation(GameObject prefab, Vector3 pos, Quaternion rot)
	{
		if (isBeingCleared)
		{
			return null;
		}
		GameObject gameObject = Instantiate(prefab, pos, rot);
		gameObject.transform.SetParent(ObjectsContainer);

		InitializeWithRandomRotation randomRotation = gameObject.GetComponent<InitializeWithRandomRotation>();
		// Placed objects keep the rotation they were given, because the random rotation component
		// is turned off before it can run.
		if (randomRotation != null)
		{
			randomRotation.enabled = false;
		}

		// The name is stored from the prefab actually instantiated, which may be a flipped
		// variant.
		gameObject.GetComponent<EditableObject>().PrefabName = prefab.name;
		Objects.Add(gameObject);

		// A group template registers its child EditableObjects with the grid, but not itself.
		// Objects still holds only the root, so Remove must walk the same children.
		if (gameObject.TryGetComponent<ObjectGroupTemplate>(out var template))
		{
			EditableObject[] allEditables = template.GetComponentsInChildren<EditableObject>();
			foreach (EditableObject editable in allEditables)
			{
				GameObject childObject = editable.gameObject;
				if (childObject != gameObject)
				{
					objectGrid.Add(childObject);
				}
			}
		}
		else
		{
			objectGrid.Add(gameObject);
		}

		return gameObject;
	}

	/// <summary>
	/// removeSpecialMarkers is passed false by the track generator; the editor keeps no special
	/// markers, so it changes nothing. withSave records an undo state once the object is gone.
	/// </summary>
	public void Remove(GameObject obj, bool disableInsteadOfDestroy = false, bool removeSpecialMarkers = true, bool withSave = false)
	{
		if (isBeingCleared)
		{
			return;
		}
		Objects.Remove(obj);

		if (obj.TryGetComponent<ObjectGroupTemplate>(out var template))
		{
			EditableObject[] allEditables = template.GetComponentsInChildren<EditableObject>();
			foreach (EditableObject editable in allEditables)
			{
				GameObject childObject = editable.gameObject;
				if (childObject != obj)
				{
					objectGrid.Remove(childObject);
				}
			}
		}
		else
		{
			objectGrid.Remove(obj);
		}	

		// Objects are always hidden at once. Destroying them is optional and happens one second
		// later.
		obj.SetActive(false);
		if (!disableInsteadOfDestroy)
		{
			Destroy(obj, 1);
		}
		if (withSave)
		{
			Msg.Trigger("msg.on_ed_save_state");
		}
	}

	private IEnumerator RemoveAfterDelay(GameObject obj, float seconds)
	{
		if (isBeingCleared)
		{
			yield break;
		}
		yield return new WaitForSeconds(seconds);
		if (isBeingCleared)
		{
			yield break;
		}
		Objects.Remove(obj);
		obj.SetActive(false);
		Destroy(obj);
	}

	public void RemoveAfter(GameObject obj, float seconds)
	{
		if (isBeingCleared)
		{
			return;
		}
		// The object leaves the grid at once but stays in Objects until the delay ends.
		objectGrid.Remove(obj);
		StartCoroutine(RemoveAfterDelay(obj, seconds));
	}

	private void OnEditorNoAction()
	{
		if (isPlacementEnabled || pendingAddition != null)
		{
			isPlacementEnabled = false;
			if (pendingAddition != null)
			{
				Destroy(pendingAddition.gameObject);
				pendingAddition = null;
			}
		}
	}

	private GameObject GetPrefabFor(string goname, out string objectName, bool flip = false)
	{
		if (goname == "ObjectGroup")
		{
			// With no copied group name, one compatible template is picked at random by shuffling
			// on Random.value. First() throws if no template matches the ground surface.
			if (string.IsNullOrWhiteSpace(groupPrefabName))
			{
				groupPrefabName = GameResources.Instance.ObjectGroupTemplates
					.Where(t => t.IsCompatibleWith(Track.Current.GroundSurface.surfaceType))
					.OrderBy(p => Random.value).First().name;
			}
			goname = groupPrefabName;
		}

		GameObject prefab = CachedResources.LoadGameObject("Prefabs/Objects", goname);

		// Inherit rotation - believe it or not, this works even for object groups.
		if (flip && lastPlacedPrefab == prefab)
		{
			for (int i = 0; i < PrefabsFrom.Length; i++)
			{
				if (PrefabsFrom[i] == prefab)
				{
					prefab = PrefabsTo[i];
					break;
				}
			}
		}

		// The name reported is the name of the loaded or flipped prefab. For groups it is the
		// template name, not "ObjectGroup".
		objectName = prefab.name;
		return prefab;
	}

	/// <summary>
	/// Creates a "Next Obj" pending object to add to the world soon.
	/// </summary>
	/// <remarks>Only call this if placement is enabled! <seealso cref="isPlacementEnabled"/></remarks>
	private void CreatePendingObject(string actionName)
	{
		GameObject prefab = GetPrefabFor(actionName, out string objectName, true);
		pendingAddition = Instantiate(prefab, MousePosition(), lastObjRotation);
		pendingAddition.GetComponent<EditableObject>().PrefabName = objectName;
		ITrackObject iTrackObjectComponent = pendingAddition.GetComponent<ITrackObject>();
		if (iTrackObjectComponent != null)
		{
			iTrackObjectComponent.SetPendingAddition(true);
			radiusProvider = iTrackObjectComponent;
		}
		// parent specifically to objects container, not the entire track, so that cars don't hit it
		pendingAddition.transform.SetParent(ObjectsContainer);

		lastPlacedPrefab = prefab;
	}

	#region Placing objects while mouse down

	// Sometimes pressing at the extreme end of the ground triggers, but not this, so trying this method.
	// I like the other one more but meh.
	private void OnMouseDown()
	{
		// Clicks that land on UI do not start placement.
		if (EventSystem.current.IsPointerOverGameObject()) { return; }

		StartObjectPlacement();
	}

	private void OnMouseUp()
	{
		EndObjectPlacement();
	}

	private void StartObjectPlacement()
	{
		if (!isPlacementEnabled) { return; }
		isPlacementRunning = true;
		hasSuccessfullyPlacedAnyObject = true;

		// Prevent a bug where placing the first time doesn't register maybe:
		lastPlacedObjectPosition = (Vector2)MousePosition() + Vector2.one * objectPlacementGap * 2f;
	}

	private bool isPlacementRunning;

	/// <summary>
	/// When you click and hold the mouse, we place objects! The "gap" preference determines how close together these can be placed.
	/// </summary>
	private void DoPlaceObject()
	{
		if (!isPlacementRunning) { return; }

		Vector3 pos = MousePosition();

		// Holding the button over one spot places nothing more until the mouse has moved a full
		// gap from the last placed position.
		if (Vector2.Distance(lastPlacedObjectPosition, pos) < objectPlacementGap)
		{
			return;
		}

		if (pendingAddition != null)
		{
			pendingAddition.transform.position = pos;

			ITrackObject iTrackObjectComponent = pendingAddition.GetComponent<ITrackObject>();
			if (iTrackObjectComponent != null) iTrackObjectComponent.SetPendingAddition(false);

			somethingWasPlaced = true;
			// The pending object is already in the scene and parented, so placing it only means
			// adding it to Objects and the grid. A fresh pending object is then created below to follow the
			// mouse.
			Objects.Add(pendingAddition);
			if (pendingAddition.TryGetComponent<ObjectGroupTemplate>(out var template))
			{
				foreach (EditableObject editable in template.GetComponentsInChildren<EditableObject>())
				{
					if (editable.gameObject != pendingAddition)
					{
						objectGrid.Add(editable.gameObject);
					}
				}
			}
			else
			{
				objectGrid.Add(pendingAddition);
			}
			everPlacedObject = true;
		}
		else
		{
			// At this stage, the user has initiated placement, but we don't have a "next object" to place. Generally this shouldn't happen.
			Debug.LogWarning("Mouse down but pending object null!");
		}

		// CreatePendingObject will check what's in EditorAction.Current and produce an object,
		// which will be shown when we release the mouse once.
		CreatePendingObject(EditorAction.Current.Value);

		lastPlacedObjectPosition = pos;
	}

	/// <summary>
	/// true if an object was placed since the current placement started; the state is saved when placement ends.
	/// </summary>
	private bool somethingWasPlaced;

	private void EndObjectPlacement()
	{
		isPlacementRunning = false;

		if (somethingWasPlaced)
		{
			// The editor state is saved once per drag, and only if at least one object was placed.
			Msg.Trigger("msg.on_ed_save_state");
			somethingWasPlaced = false;
		}
	}

	/// <summary>
	/// The mouse has to travel at least this many units to place a new object
	/// </summary>
	private float objectPlacementGap => radiusProvider == null ? ShowObjectPlacementTutorialAfter : radiusProvider.GetRadius();

	private void OnStartPlacement(Rewired.InputActionEventData data)
	{
		StartObjectPlacement();
	}

	private void OnEndPlacement(Rewired.InputActionEventData data)
	{
		EndObjectPlacement();
	}

	private void Start()
	{
		objectGrid = GetComponent<ObjectGrid>();
		boxCollider = GetComponent<BoxCollider>();

		isRacing = !GameRuntime.GetBool(Const.RACING);
		boxCollider.enabled = false;
	}

	private void Update()
	{
		if (isRacing)
		{
			return;
		}

		// Update dragging area
		boxCollider.enabled = isPlacementEnabled;

		// While the copy modifier is held, placement and pending-object cleanup are skipped for
		// this frame, but the collider state above is still updated.
		if (IsCopyModifierPressed())
		{
			// Ignore the input if we're holding down the copy modifier
			return;
		}

		if (isPlacementEnabled)
		{
			// Move the pending addition around if one exists
			if (pendingAddition != null)
			{
				pendingAddition.transform.position = MousePosition();
				UpdateRotation();
				DoPlaceObject();
			}
		}

		// Clean up & cancel/back out of placement if action in EditorMenu is reset. This can happen if you press again to back.
		if (pendingAddition != null && EditorAction.Current == null)
		{
			Destroy(pendingAddition);
			pendingAddition = null;
			EndObjectPlacement();
		}

		ShowObjectPlacementTutorial();
	}

	private bool hasSuccessfullyPlacedAnyObject;
	private bool wasObjectPlacementTutorialShown;
	private float timeSinceObjectPlacementHasStarted;
	private const float ShowObjectPlacementTutorialAfter = 10f;

	private void ShowObjectPlacementTutorial()
	{
		if (wasObjectPlacementTutorialShown) { return; }
		if (hasSuccessfullyPlacedAnyObject) { return; }
		// The timer only counts while placement mode is on, and it restarts from zero each time
		// the mode is left.
		if (!isPlacementEnabled) { timeSinceObjectPlacementHasStarted = 0f; return; }

		timeSinceObjectPlacementHasStarted += Time.deltaTime;
		if (timeSinceObjectPlacementHasStarted > ShowObjectPlacementTutorialAfter)
		{
			wasObjectPlacementTutorialShown = true;
			// The tutorial is checked at most once per instance, after 10 seconds in placement
			// mode with nothing placed.
			if (!everPlacedObject &&
				!Progression.IsTutorialSeen(TutorialItemId.TRACK_EDITOR_OBJECT_PLACEMENT))
			{
				StartCoroutine(TutorialPanel.ShowTutorial(
					TutorialItemId.TRACK_EDITOR_OBJECT_PLACEMENT,
					0f, true));
			}
		}
	}

	#endregion Placing objects while mouse down

	private Vector3 MousePosition()
	{
		Vector3 res = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		// The world position uses the stored z instead of the camera's depth, so every object
		// lands on the same plane.
		return new Vector3(res.x, res.y, z);
	}

	/// <summary>
	/// Used at the stage where a new object tries to appear too close to another one and it waits until the user moves
	/// far enough to place it.
	/// </summary>
	private Vector2 lastPlacedObjectPosition;

	private void OnEnable()
	{
		// The static Instance is the most recently enabled editor. It is set to null on disable,
		// and the static helpers that read player check for that.
		Instance = this;

		if (GameRuntime.GetBool(Const.RACING))
		{
			// This should never be disabled!
			player = Rewired.ReInput.players.GetPlayer(0);
			player.AddInputEventDelegate(OnStartPlacement, Rewired.UpdateLoopType.Update,
				Rewired.InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject);
			player.AddInputEventDelegate(OnEndPlacement, Rewired.UpdateLoopType.Update,
				Rewired.InputActionEventType.ButtonJustReleased, RewiredConsts.Action.PlaceObject);
		}

		Msg.Subscribe("msg.on_ed_action", OnEditorAction);
		Msg.Subscribe("msg.on_ed_no_action", OnEditorNoAction);
	}

	private void OnDisable()
	{
		if (player != null)
		{
			player.RemoveInputEventDelegate(OnStartPlacement, Rewired.UpdateLoopType.Update,
				Rewired.InputActionEventType.ButtonJustPressed, RewiredConsts.Action.PlaceObject);
			player.RemoveInputEventDelegate(OnEndPlacement, Rewired.UpdateLoopType.Update,
				Rewired.InputActionEventType.ButtonJustReleased, RewiredConsts.Action.PlaceObject);
		}

		Instance = null;

		Msg.Unsubscribe("msg.on_ed_action", OnEditorAction);
		Msg.Unsubscribe("msg.on_ed_no_action", OnEditorNoAction);

		// Having placed any object marks the tutorial as seen, so it never shows in later
		// sessions.
		if (everPlacedObject)
		{
			Progression.MarkTutorialAsSeen(TutorialItemId.TRACK_EDITOR_OBJECT_PLACEMENT);
		}
	}

	private Rewired.Player player;
}
