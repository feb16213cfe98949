/*
 * Reads Rewired input for one racer on foot: the movement axes, the photo button, and zoom and
 * wave callbacks that are forwarded on the message bus. Initialize must run first, because it
 * picks the Rewired player, switches the active input categories to Pedestrian and checks the
 * bindings. Update also drives a shared fast-forward of Time.timeScale. A static count of the
 * players holding the button keeps one player's release from slowing time while another player
 * still holds it.
 */
using UnityEngine;
using Rewired;
using System.Collections;

public class PedestrianInput : MonoBehaviour
{
	const int FAST_FORWARD_BINDING_ACTION = 26;

	public Player Player;
	public Racer Racer;

	public bool IsLocked;

	public AnimationCurve AccelerationCurve;

	float myTimeScale = 1;
	static int playersUsingFastForward = 0; // static to make it global among players
	bool isControllerInUse;
	bool wasUsingFastForward;

	int rewiredPLayerNumber;
	bool isSubscribedInputChange;

	public void Initialize()
	{
		if(Racer.PlayerNumber > 0) {

			// Rewired players are indexed from zero, so racer number 1 maps to player 0.
			rewiredPLayerNumber = Racer.PlayerNumber - 1;

			Player = ReInput.players.GetPlayer(rewiredPLayerNumber);

			Msg.Trigger("msg.on_input_deactivate_cat", "Race");
			Msg.Trigger("msg.on_input_deactivate_cat", "Menu");

			Msg.Trigger("msg.on_input_activate_cat", "Pedestrian");

			Player.AddInputEventDelegate(OnChangeCameraZoom, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, const_int.ACTION_PEDESTRIAN_CAMERA_ZOOM);
			Player.AddInputEventDelegate(OnWave, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, const_int.ACTION_PEDESTRIAN_WAVE);

			ValidateBindings();

			isSubscribedInputChange = true;
			Msg.Subscribe("msg.on_input_mapper_hidden", OnInputChanged);
		}
	}

	void OnInputChanged()
	{
		Player = ReInput.players.GetPlayer(rewiredPLayerNumber);
	}

	void ValidateBindings()
	{
		var elementMaps = new System.Collections.Generic.List<ActionElementMap>();
		// Each check counts the element maps bound to the action, with disabled maps skipped; a
		// zero count for any of them shows the dialog.
		bool verticalExists = Player.controllers.maps.GetElementMapsWithAction(const_int.ACTION_PEDESTRIAN_MOVE_VERTICAL, true, elementMaps) > 0;
		bool horizontalExists = Player.controllers.maps.GetElementMapsWithAction(const_int.ACTION_PEDESTRIAN_MOVE_HORIZONTAL, true, elementMaps) > 0;
		bool screenshotExists = Player.controllers.maps.GetElementMapsWithAction(const_int.ACTION_PEDESTRIAN_TAKE_PHOTO, true, elementMaps) > 0;
		bool fastForwardExists = Player.controllers.maps.GetElementMapsWithAction(FAST_FORWARD_BINDING_ACTION, true, elementMaps) > 0;

		if (!verticalExists || !horizontalExists || !screenshotExists || !fastForwardExists)
			StartCoroutine(ShowMissingInputDialog());
	}

	IEnumerator ShowMissingInputDialog()
	{
		yield return new WaitForSeconds(1);

		// Polls every 0.1 s until no loading screen, dialog, tutorial or pause is showing, so the
		// warning doesn't open on top of them.
		while (LoadingScreen.Instance.IsVisible || DialogInput.Instance.IsVisible || TutorialPanel.IsVisible || GameRuntime.GetBool(const_bool.ON_PAUSE))
			yield return new WaitForSeconds(0.1f);

		Msg.Trigger("msg.on_show_pause_panel", "Missing Controls");
		// A realtime wait still elapses when the pause panel has stopped game time.
		yield return new WaitForSecondsRealtime(0.2f);
		DialogInput.Instance.ShowInformationDialog(string.Format("Hey, looks like Player {0} ({1}) is missing some key bindings! Go to Settings > Input and review Pedestrian controls to fix this!", Racer.PlayerNumber, Racer.Name));
		DialogInput.Instance.Shake();
	}

	void Update()
	{
		// Skips everything while the input is locked or while game time is nearly stopped.
		if (IsLocked || Time.timeScale < 0.01f)
			return;

		if (Time.frameCount % 30 == 0)
			isControllerInUse = Player.controllers.GetLastActiveController() != null && Player.controllers.GetLastActiveController().type == ControllerType.Joystick;

		float targetTimeScale = ConfigurationState.TimeScale;

		if (Player.GetButton(const_int.ACTION_RACE_FAST_FORWARD))
		{
			if (!wasUsingFastForward)
			{
				playersUsingFastForward++;
				wasUsingFastForward = true;
			}

			// Ramps toward 10x at 5 units per real second times the configured scale. With a scale
			// of 1, going from 1x to 10x takes 1.8 seconds, whatever the current time scale.
			myTimeScale = Mathf.MoveTowards(myTimeScale, 10, Time.unscaledDeltaTime * 5 * targetTimeScale);
			Msg.Trigger("msg.on_hud_message", gameObject, "Time scale", string.Format("{0:0.0}x", myTimeScale));
			Time.timeScale = myTimeScale;
		}
		else
		{
			if (wasUsingFastForward)
			{
				wasUsingFastForward = false;
				playersUsingFastForward--;
			}

			// Only the last player to release brings time back down, at 20 units per real second;
			// with a scale of 1, 10x returns to 1x in 0.45 seconds.
			if (myTimeScale > 1 && playersUsingFastForward == 0)
			{
				myTimeScale = Mathf.MoveTowards(myTimeScale, targetTimeScale, Time.unscaledDeltaTime * 20 * targetTimeScale);
				Msg.Trigger("msg.on_hud_message", gameObject, "Time scale", string.Format("{0:0.0}x", myTimeScale));
				Time.timeScale = myTimeScale;
			}
		}
	}

	public void Vibrate(float amount, float duration = 0.2f)
	{
		if (isControllerInUse && ConfigurationState.Vibration == const_int.VIBRATION_ENABLE && Player != null)
		{
			// Motors 0 and 1 get the same strength and duration.
			Player.SetVibration(0, amount, duration);
			Player.SetVibration(1, amount, duration);
		}
	}

	void FastForwardTime(InputActionEventData data)
	{
		if (IsLocked) return;
		Msg.Trigger("msg.on_reset_car", gameObject);
	}

	void OnWave(InputActionEventData data)
	{
		if (IsLocked) return;
		Msg.Trigger("msg.on_show_car_in_race", gameObject);
	}

	void OnChangeCameraZoom(InputActionEventData data)
	{
		if (IsLocked) return;
		// The callbacks pass gameObject so that listeners can tell which player acted, and they do
		// nothing while the input is locked.
		Msg.Trigger("msg.on_switch_zoom", gameObject);
	}

	public Vector2 Direction()
	{
		var v = Player.GetAxis(const_int.ACTION_PEDESTRIAN_MOVE_VERTICAL);
		var h = Player.GetAxis(const_int.ACTION_PEDESTRIAN_MOVE_HORIZONTAL);

		return new Vector2(h, v);
	}

	public bool TakePhoto()
	{
		return Player.GetButton(const_int.ACTION_PEDESTRIAN_TAKE_PHOTO);
	}

	void OnDestroy()
	{
		// Removes this player's count from the shared counter, since a player destroyed while
		// holding would otherwise leave it stuck above zero.
		if (wasUsingFastForward)
		{
			wasUsingFastForward = false;
			playersUsingFastForward--;
		}

		if (Player != null)
		{
			Player.RemoveInputEventDelegate(OnChangeCameraZoom);
			Player.RemoveInputEventDelegate(OnWave);
		}
	}

	void OnPause(string who)
	{
		// Stops rumble when the pause panel opens, but only if this player has a joystick.
		if (Player != null && Player.controllers.joystickCount > 0)
			Player.StopVibration();
	}

	void OnEnable()
	{
		Msg.Subscribe("msg.on_show_pause_panel", OnPause);
	}

	void OnDisable()
	{
		Msg.Unsubscribe("msg.on_show_pause_panel", OnPause);

		// The input-mapper subscription exists only if Initialize took the branch for a player
		// number above zero.
		if (isSubscribedInputChange)
			Msg.Unsubscribe("msg.on_input_mapper_hidden", OnInputChanged);
	}
}
