/*
 * Keeps up to 50 snapshots of the track in a ring buffer for undo and redo. Saving copies the live
 * TrackData through a JSON round trip, fills its object lists from the placed editor objects,
 * writes it at ringBufferIndex and clears redo. Undo and redo copy a stored snapshot back into
 * Track.Current.Data and send reload messages. Requests come from Ctrl+Z / Ctrl+R in Update, from
 * Rewired actions and from editor action messages. Save, undo and redo do nothing while generation
 * or loading runs. Init must come first, since saving without a buffer only logs an error.
 */
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TrackEditorUndo : MonoBehaviour
{
	private TrackData[]			undoTrackData;
	private RoadCreator			roadCr;
	private ObjectsEditor		objectEditor;

	/// <summary>
	/// Slot the next save writes to; the newest snapshot sits one slot before it.
	/// </summary>
	private int					ringBufferIndex;
	private const int			UndoLevels = 50;
	/// <summary>
	/// Both counts are capped at UndoLevels - 1 = 49, since one slot holds the state now shown.
	/// </summary>
	private int					canUndoTimes;
	private int					canRedoTimes;
	private float				lastAutoSaveAt;

	private Player player;

	private Track track => Track.Current;

	private bool IsWorking => GenerateTrack.IsGeneratingOrLoading;

	private void Awake()
	{
		this.roadCr = FindObjectOfType<RoadCreator>();
		this.objectEditor = FindObjectOfType<ObjectsEditor>();
	}

	void SetWorking(bool working)
	{
		GameRuntime.SetParam(Const.TRACK_BUILD_IN_PROGRESS, working);
	}

	void OnInitState()
	{
		StartCoroutine(InitState());
	}

	IEnumerator InitState()
	{
		// A track that is still loading its objects is waited for, so the base holds them.
		while (IsWorking)
			yield return null;
		// The first save becomes the base state. The counters are zeroed after it so the base
		// cannot itself be undone. OnSaveState has no yield return, so it finishes before the
		// zeroing runs.
		this.undoTrackData = new TrackData[UndoLevels];
		this.ringBufferIndex = 0;
		this.OnSaveStateSync();
		this.canUndoTimes = 0;
		this.canRedoTimes = 0;
	}

	void OnSaveStateSync()
	{
		StartCoroutine(OnSaveState());
	}

	IEnumerator OnSaveState()
	{
		if (this.track.Data == null)
		{
			yield break;
		}

		// Ends without saving if generation or loading is running; it does not wait.
		while (IsWorking == true)
		{
			yield break;
		}

		SetWorking(true);

		// The JSON round trip yields a separate copy, so later edits to the live data leave the
		// snapshot unchanged.
		var tmp = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(this.track.Data));

		tmp.RoadWidth = this.roadCr.RoadWidth;
		// Any saved edit clears the initial lap record in both the snapshot and the live track;
		// OnLapTime sets it again.
		tmp.InitialLapRecord = 0f;
		this.track.Data.InitialLapRecord = 0f;

		// Object lists are rebuilt from the objects placed in the scene rather than copied from
		// the track data.
		tmp.ObjectTypes.Clear();
		tmp.ObjectPositions.Clear();
		tmp.ObjectRotations.Clear();

		this.SaveObjectPositions(tmp);
		this.WriteUndoState(tmp);
		SetWorking(false);

		yield break;
	}

	private void SaveObjectPositions(TrackData td)
	{
		foreach (var go in objectEditor.Objects)
		{
			this.SaveObjectPosition(td, go);
		}
		Debug.LogFormat("Objects: {0}", this.objectEditor.Objects.Count);
	}

	private void SaveObjectPosition(TrackData td, GameObject go)
	{
		var pname = go.GetComponent<EditableObject>().PrefabName;
		td.ObjectTypes.Add(pname);
		td.ObjectPositions.Add(go.transform.position);
		td.ObjectRotations.Add(go.transform.rotation.eulerAngles);
	}

	private void WriteUndoState(TrackData td)
	{
		if (this.undoTrackData == null)
		{
			Debug.LogErrorFormat("Trying to write undo state while undoTrackData is not initialized!");
			return;
		}
		if (this.undoTrackData.Length < this.ringBufferIndex || this.ringBufferIndex < 0)
		{
			Debug.LogErrorFormat("Trying to write undo state with index: {0} when state count is: {1}", 
				this.ringBufferIndex, 
				this.undoTrackData.Length);

			if (this.undoTrackData.Length != 0)
			{
				Debug.LogError("Recovering from undo state inconsistency, setting ring buffer index to 0");
				this.ringBufferIndex = 0;
			}
		}

		try
		{
			this.undoTrackData[this.ringBufferIndex] = td;
			if (this.canUndoTimes < (UndoLevels-1))
			{
				this.canUndoTimes += 1;
			}
			this.canRedoTimes = 0;
			// Example: writing at slot 49 moves the index to 0, so the next save overwrites the
			// oldest snapshot.
			this.ringBufferIndex = ((this.ringBufferIndex + 1) % UndoLevels);
		}
		catch(Exception ex)
		{
			Debug.LogErrorFormat("Crash while setting undoTrackData[{0}] (len: {1}). Ex: {2}", 
				this.ringBufferIndex,
				this.undoTrackData.Length,
				ex.Message);
			Debug.LogException(ex);
			// attempt recovery
			this.ringBufferIndex = 0;
			this.canUndoTimes = 0;
		}
	}

	private void OnControllerUndo(InputActionEventData data)
	{
		Msg.Trigger(Msg.ED_UNDO_STATE);
	}

	private void OnControllerRedo(InputActionEventData data)
	{
		Msg.Trigger(Msg.ED_REDO_STATE);
	}

	void OnUndoState()
	{
		if (IsWorking)
		{
			Debug.LogWarning("Trying to undo state while still working!");
			return;
		}

		if (this.canUndoTimes <= 0)
		{
			return;
		}

		SetWorking(true);

		// The newest snapshot is at index-1, so the one before it is at index-2; adding UndoLevels
		// keeps the value non-negative. Example: after saves to slots 0 and 1 the index is 2. Undo
		// loads slot 0 and sets the index to 1, so slot 1 becomes the redo target.
		var idx = ((TrackEditorUndo.UndoLevels + this.ringBufferIndex - 2) % TrackEditorUndo.UndoLevels);
		if (this.undoTrackData == null)
		{
			Debug.LogErrorFormat("Trying to load undo state while undoTrackData is not initialized!");
			return;
		}
		if (this.undoTrackData.Length < idx || idx < 0)
		{
			Debug.LogErrorFormat("Trying to load undo state with index: {0} when state count is: {1}",
				idx,
				this.undoTrackData.Length);

			return;
		}
		--this.canUndoTimes;
		// Loads a copy rather than the stored object, so edits after an undo leave the buffer
		// intact.
		this.track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(this.undoTrackData[idx]));
		this.ringBufferIndex = (idx + 1) % TrackEditorUndo.UndoLevels;
		if (this.canRedoTimes < (TrackEditorUndo.UndoLevels-1))
		{
			this.canRedoTimes += 1;
		}
		Msg.Trigger(Msg.ED_RELOAD_TRACK_NO_ZOOM);
		Msg.Trigger(Msg.ED_NO_ACTION);
		Msg.Trigger(Msg.ED_TRACK_UPDATE);

		SetWorking(false);
	}

	void OnRedoState()
	{
		if (IsWorking)
		{
			Debug.LogWarning("Trying to redo state while still working!");
			return;
		}

		if (this.canRedoTimes <= 0)
		{
			return;
		}
		SetWorking(true);

		// After an undo the index points at the slot just after the shown state, which holds the
		// newest undone snapshot.
		var idx = ((TrackEditorUndo.UndoLevels + this.ringBufferIndex) % TrackEditorUndo.UndoLevels);
		if (this.undoTrackData == null)
		{
			Debug.LogErrorFormat("Trying to load undo state while undoTrackData is not initialized!");
			return;
		}
		if (this.undoTrackData.Length < idx || idx < 0)
		{
			Debug.LogErrorFormat("Trying to load undo state with index: {0} when state count is: {1}",
				idx,
				this.undoTrackData.Length);

			return;
		}
		--this.canRedoTimes;
		this.track.Data = JsonUtility.FromJson<TrackData>(JsonUtility.ToJson(this.undoTrackData[idx]));
		this.ringBufferIndex = (idx + 1) % TrackEditorUndo.UndoLevels;
		if (this.canUndoTimes < (TrackEditorUndo.UndoLevels-1))
		{
			this.canUndoTimes += 1;
		}
		Msg.Trigger(Msg.ED_RELOAD_TRACK_NO_ZOOM);
		Msg.Trigger(Msg.ED_NO_ACTION);
		Msg.Trigger(Msg.ED_TRACK_UPDATE);

		SetWorking(false);
	}

	private void OnEditorAction(MsgObject mso)
	{
		// Only messages whose ObjectType is EditorAction are cast and read.
		if (mso.ObjectType != "EditorAction")
		{
			return;
		}
		var ed = (EditorAction)mso;
		if (ed.ActionName == "Undo")
		{
			Msg.Trigger(Msg.ED_UNDO_STATE);
		}
		else if (ed.ActionName == "Redo")
		{
			Msg.Trigger(Msg.ED_REDO_STATE);
		}
	}


	void OnLapTime(float lapTime)
	{
		// A record under 0.01 counts as unset and takes the first lap. After that, only laps
		// longer than one second and faster than the record replace it.
		if (track.Data.InitialLapRecord < 0.01f)
		{
			track.Data.InitialLapRecord = lapTime;
		}
		else
		{
			if (lapTime > 1.0f && lapTime < track.Data.InitialLapRecord)
			{
				track.Data.InitialLapRecord = lapTime;
			}
		}
	}

	private void OnEnable()
	{
		// keyboard ctrl-z is handled in Update()
		if (player == null)
		{
			player = ReInput.players.GetPlayer(0);
		}
		// Rewired actions 39 and 40 on player 0 send the same undo and redo messages as the
		// keyboard.
		player.AddInputEventDelegate(this.OnControllerUndo, UpdateLoopType.Update, InputActionEventType.ButtonPressed, 39);
		player.AddInputEventDelegate(this.OnControllerRedo, UpdateLoopType.Update, InputActionEventType.ButtonPressed, 40);

		Msg.Subscribe(Msg.ED_INIT_STATE, OnInitState);
		Msg.Subscribe(Msg.ED_SAVE_STATE, OnSaveStateSync);
		Msg.Subscribe(Msg.ED_UNDO_STATE, OnUndoState);
		Msg.Subscribe(Msg.ED_REDO_STATE, OnRedoState);
		Msg.Subscribe(Msg.ED_ACTION, OnEditorAction);
		Msg.SubscribeFloat(Msg.ED_TRACK_LAP_TIME, OnLapTime);
	}
	private void OnDisable()
	{
		StopAllCoroutines();

		player?.RemoveInputEventDelegate(this.OnControllerUndo, UpdateLoopType.Update, InputActionEventType.ButtonPressed, 39);
		player?.RemoveInputEventDelegate(this.OnControllerRedo, UpdateLoopType.Update, InputActionEventType.ButtonPressed, 40);

		Msg.Unsubscribe(Msg.ED_INIT_STATE, OnInitState);
		Msg.Unsubscribe(Msg.ED_SAVE_STATE, OnSaveStateSync);
		Msg.Unsubscribe(Msg.ED_UNDO_STATE, OnUndoState);
		Msg.Unsubscribe(Msg.ED_REDO_STATE, OnRedoState);
		Msg.Unsubscribe(Msg.ED_ACTION, OnEditorAction);
		Msg.UnsubscribeFloat(Msg.ED_TRACK_LAP_TIME, OnLapTime);
	}

	private void Update()
	{
		KeyCode ADDEV_KC_Z = KeyCode.Z;
		KeyCode ADDEV_KC_R = KeyCode.R;
		// Ctrl + Z = one undo
		if (Input.GetKeyDown(ADDEV_KC_Z))
		{
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				Msg.Trigger(Msg.ED_UNDO_STATE);
				// Returning here means a frame with both shortcuts pressed only undoes.
				return;
			}
		}
		if (Input.GetKeyDown(ADDEV_KC_R))
		{
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				Msg.Trigger(Msg.ED_REDO_STATE);
			}
		}
	}
}
