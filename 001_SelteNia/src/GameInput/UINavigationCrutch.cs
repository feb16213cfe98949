/*
 * Keeps keyboard, gamepad and mouse control of the Unity UI consistent by deciding each frame
 * whether the cursor shows, and by keeping some menu element selected while a controller drives
 * the menus. Start routes Rewired button events from each playing player to OnInputUpdate, which
 * hides the cursor and selects something, and to OnRacePausePressed. Update hides the cursor after
 * inactivity, shows it again on clicks or movement, and clears selections that became hidden.
 * Input categories and dialog visibility arrive as Msg events and are kept in private flags. The
 * static helpers wrap EventSystem selection with one modal rule.
 */
using System;
using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameInput
{
	public class UINavigationCrutch : MonoBehaviour
	{
		public static bool IsTrailerMode;

		/// <summary>
		/// Seconds of race time left before the cursor may auto-hide during a race. It counts down
		/// in HideCursorIfNeeded and is reset to 3 whenever the cursor is found over UI.
		/// </summary>
		private float hideCursorDelay = 3f;
		/// <summary>
		/// Cleared by OnApplicationFocus; while false, Update and OnInputUpdate do nothing.
		/// </summary>
		private bool hasFocus = true; // We have to assume we have it, news about this are either too old or non-existent
		private GraphicRaycaster raycaster;
		/// <summary>
		/// Mouse position captured on each frame the cursor is visible. After hiding, it holds the
		/// spot where the cursor was last seen, which HideCursorIfNeeded compares against to detect
		/// renewed movement.
		/// </summary>
		private Vector3 lastMouseCoords;
		/// <summary>
		/// Each flag is a plain bool, so one deactivate message clears it however many activate
		/// messages came before. dialogVisible is shared by the input mapper messages and the
		/// general dialog messages, so either hidden message clears it.
		/// </summary>
		private bool menuActive, raceActive, editorActive, pedestrianActive, photoActive, dialogVisible;
		private RewiredStandaloneInputModule inputModule;
		/// <summary>
		/// Display name of the controller element mapped to action 16, which OnInputUpdate treats
		/// as back. It is rewritten on each handled UI input and read through BackButtonName.
		/// </summary>
		private static string backButtonName = "ESC";

		public static string ActiveInputs;
		/// <summary>
		/// Holds the cursor state of the previous menu frame, so EnsureJoystickSelection toggles
		/// allowMouseInput only on a change. It starts false, so mouse input stays allowed until
		/// the cursor has been seen visible and then hidden.
		/// </summary>
		private bool cursorWasVisible;

		private bool isSubscribedToPlayerEvents;

		private bool menuOrEditorActive => menuActive || editorActive;

		public static string BackButtonName => backButtonName;

		/// <summary>
		/// False while a dialog or the tutorial panel is visible; each selection helper called
		/// without isDialogue refuses to act then.
		/// </summary>
		public static bool CanSelectNonModalGameObject => !DialogInput.Instance.IsVisible && !TutorialPanel.IsVisible;
		public static bool IsAnythingSelected => EventSystem.current.currentSelectedGameObject != null;

		public static GameObject CurrentlySelected => EventSystem.current.currentSelectedGameObject;

		/// <summary>
		/// Unity's implicit bool check is false for both null and destroyed objects, so neither
		/// reaches the Selectable lookup. Non-dialog callers are rejected while something modal is
		/// up; otherwise the call forwards to the Selectable overload.
		/// </summary>
		public static bool SelectObject(GameObject obj, bool isDialogue = false)
		{
			if (!obj)
			{
				Debug.LogWarningFormat(obj, "Not selecting disabled object: {0}", obj == null ? "null" : obj.name);
				return false;
			}

			if (!isDialogue && !CanSelectNonModalGameObject)
			{
				Debug.LogWarningFormat(obj, "Not selecting non-modal object!: {0}", obj.name);
				return false;
			}

			return SelectObject(obj.GetComponent<Selectable>(), isDialogue);
		}

		/// <summary>
		/// Returns true only when the selection was actually set: the modal rule passes and the
		/// Selectable is interactable, active and enabled.
		/// </summary>
		public static bool SelectObject(Selectable sel, bool isDialogue = false)
		{
			if (!isDialogue && !CanSelectNonModalGameObject)
			{
				Debug.LogWarningFormat(sel, "Not selecting non-modal object!: {0}", sel.name);
				return false;
			}

			if (!sel.interactable || !sel.isActiveAndEnabled)
			{
				Debug.LogWarningFormat(sel, "Not selecting inactive / disabled selectable: {0}", sel.name);
				return false;
			}

			EventSystem.current.SetSelectedGameObject(sel.gameObject);

			return true;
		}

		/// <summary>
		///     Only use if it is intended to select the currently selected object. Is a waste of time, otherwise.
		/// </summary>
		public static bool SelectIfNotSelected(GameObject selectable, bool isDialogue = false)
		{
			// Short-circuits, so an object that is already selected returns false without calling
			// SelectObject; callers cannot tell this false apart from a rejected selection.
			return EventSystem.current.currentSelectedGameObject != selectable && SelectObject(selectable, isDialogue);
		}

		/// <summary>
		///     Only use if it is intended to select the currently selected object. Is a waste of time, otherwise.
		/// </summary>
		public static bool SelectIfNotSelected(Selectable selectable, bool isDialogue = false)
		{
			return EventSystem.current.currentSelectedGameObject != selectable.gameObject &&
			       SelectObject(selectable, isDialogue);
		}

		/// <summary>
		/// Clears the selection only when no dialog or tutorial is visible, and reports whether it
		/// did.
		/// </summary>
		public static bool DeselectIfPossible()
		{
			if (CanSelectNonModalGameObject)
			{
				EventSystem.current.SetSelectedGameObject(null);
				return true;
			}

			return false;
		}

		private void Start()
		{
			// The RewiredStandaloneInputModule must sit on the current EventSystem's object; mouse
			// input starts enabled.
			inputModule = EventSystem.current.gameObject.GetComponent<RewiredStandaloneInputModule>();
			inputModule.allowMouseInput = true;

			hasFocus = Application.isFocused;

			// The system player is switched off before subscribing, so only regular players that
			// are playing feed the handlers below.
			SetupRewired();

			// The flag keeps the six delegates from being added twice; OnDisable removes the same
			// six and clears it. Actions 3 and 26 both open the pause panel, and action 16 goes to
			// OnInputUpdate along with the navigation actions.
			if (!isSubscribedToPlayerEvents)
			{
				isSubscribedToPlayerEvents = true;
				foreach (var p in ReInput.players.Players)
				{
					if (p.isPlaying)
					{
						p.AddInputEventDelegate(OnInputUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
							(int) Actions.UIUp);
						p.AddInputEventDelegate(OnInputUpdate, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed,
							(int) Actions.UILeft);
						p.AddInputEventDelegate(OnInputUpdate, UpdateLoopType.Update, InputActionEventType.ButtonDown,
							(int) Actions.UIRight);
						p.AddInputEventDelegate(OnInputUpdate, UpdateLoopType.Update, InputActionEventType.ButtonDown,
							16);
						p.AddInputEventDelegate(OnRacePausePressed, UpdateLoopType.Update, InputActionEventType.ButtonDown,
							3);
						p.AddInputEventDelegate(OnRacePausePressed, UpdateLoopType.Update, InputActionEventType.ButtonDown,
							26);
					}
				}
			}

			lastMouseCoords = Input.mousePosition;
			// Its raycaster is switched on and off with cursor visibility in HideCursorIfNeeded.
			raycaster = GameObject.FindGameObjectWithTag("MainCanvas").GetComponent<GraphicRaycaster>();
			if (!raycaster)
			{
				Debug.LogWarning("No raycaster found!");
			}
		}

		private void Update()
		{
			if (!hasFocus)
			{
				return;
			}

			// Cursor handling runs even during dialogs and loading screens; only the selection
			// repairs below are skipped then.
			HideCursorIfNeeded();

			if (dialogVisible || LoadingScreen.Instance.IsVisible)
			{
				return;
			}

			if (menuOrEditorActive)
			{
				EnsureJoystickSelection();
			}

			// Hidden or disabled selections are cleared only on every tenth frame.
			if (Time.frameCount % 10 == 0)
			{
				DeselectHidden();
			}
		}

		/// <summary>
		/// Drops the selection when its object is inactive in the hierarchy, or when its Selectable
		/// is disabled or not interactable, so navigation never continues from an element the
		/// player cannot see or use.
		/// </summary>
		private void DeselectHidden()
		{
			var current = EventSystem.current.currentSelectedGameObject;
			if (current == null)
			{
				return;
			}

			if (!current.activeInHierarchy)
			{
				EventSystem.current.SetSelectedGameObject(null);
				return;
			}

			var s = current.GetComponent<Selectable>();
			if (!s.isActiveAndEnabled)
			{
				EventSystem.current.SetSelectedGameObject(null);
				return;
			}

			if (!s.interactable)
			{
				EventSystem.current.SetSelectedGameObject(null);
				return;
			}
		}

		/// <summary>
		/// Runs in menus or the editor. A visible cursor means mouse mode: mouse input to the UI is
		/// enabled again and the selection is left alone. With the cursor hidden, mouse input is
		/// turned off and the selection must be an interactable, active MenuObject; otherwise it is
		/// cleared and SelectSomething picks a new one.
		/// </summary>
		private void EnsureJoystickSelection()
		{
			if (Cursor.visible)
			{
				if (!cursorWasVisible)
				{
					cursorWasVisible = true;
					inputModule.allowMouseInput = true;
				}

				return;
			}

			if (cursorWasVisible)
			{
				cursorWasVisible = false;
				inputModule.allowMouseInput = false;
			}

			MenuObject current = null;
			if (EventSystem.current.currentSelectedGameObject)
			{
				current = EventSystem.current.currentSelectedGameObject.GetComponent<MenuObject>();
			}

			if (!current || !current.Interactable || !current.gameObject.activeInHierarchy)
			{
				EventSystem.current.SetSelectedGameObject(null);
				SelectSomething();
				return;
			}

			// A Button whose image is not showing its selected sprite gets OnSelect again, so the
			// highlight matches the selection, unless the MenuObject opts out.
			if (!current.DoNotFixSelectedSprite)
			{
				var btn = current.GetComponent<Button>();
				if (btn != null)
				{
					if (btn.image.sprite != btn.spriteState.selectedSprite)
					{
						btn.OnSelect(null);
					}
				}
			}
		}

		/// <summary>
		/// Decides the cursor's visibility for the frame. The local visible follows every change,
		/// so later steps see the updated state, and at the end the raycaster and the UseMouse
		/// parameter both follow it.
		/// </summary>
		private void HideCursorIfNeeded()
		{
			var visible = Cursor.visible;
			if (visible)
			{
				lastMouseCoords = Input.mousePosition;
			}

			// In a race with no menu open and the show-cursor option off, the delay counts down in
			// unscaled time multiplied by the configured time scale. At scale 1 and 60 fps, 3
			// seconds take about 180 frames. After that the cursor shows only while the pointer is
			// over UI, and showing it restarts the 3-second delay.
			if (raceActive && !menuActive && !GameRuntime.GetBool(Const.ShowCursorInRace))
			{
				if (hideCursorDelay > 0f)
				{
					hideCursorDelay -= Time.unscaledDeltaTime * ConfigurationState.TimeScale;
				}
				else
				{
					Cursor.visible = visible = EventSystem.current.IsPointerOverGameObject();
					if (visible)
					{
						hideCursorDelay = 3f;
					}
				}
			}

			// Any held mouse button brings the cursor back, unlocked, and marks mouse use.
			if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
			{
				if (!visible)
				{
					Cursor.visible = visible = true;
					Cursor.lockState = CursorLockMode.None;
				}

				GameRuntime.SetParam(Const.UseMouse, true);
			}

			// While the cursor is visible, a selected MenuButton is dropped so a controller-style
			// highlight does not stay under the pointer.
			if (menuOrEditorActive && visible)
			{
				if (EventSystem.current.currentSelectedGameObject)
				{
					HideSelectedMenuButton();
				}
			}

			// With the cursor hidden and not locked, it comes back only when the pointer is on
			// screen and has moved from lastMouseCoords past the 100 threshold; small jitter
			// leaves it hidden.
			if (menuOrEditorActive && !visible && Cursor.lockState != CursorLockMode.Locked)
			{
				GameRuntime.SetParam(Const.UseMouse, false);
				var screenRect = new Rect(0, 0, Screen.width, Screen.height);
				if (screenRect.Contains(Input.mousePosition))
				{
					Cursor.visible = visible = Vectors.QuickSqrMagnitude(lastMouseCoords, Input.mousePosition) > 100f;
				}

				if (visible)
				{
					HideSelectedMenuButton();
					GameRuntime.SetParam(Const.UseMouse, true);
					Cursor.lockState = CursorLockMode.None;
				}
			}

			// If no step above marked mouse use, the cursor is hidden again.
			if (!GameRuntime.GetBool(Const.UseMouse) && visible)
			{
				Cursor.visible = visible = false;
			}

			raycaster.enabled = visible;

			// Mouse use here overrides the joystick flag that OnInputUpdate sets.
			if (GameRuntime.GetBool(Const.UseMouse))
			{
				ConfigurationState.LastUsedMenuInputIsJoystick = false;
			}

			GameRuntime.SetParam(Const.UseMouse, visible);
		}

		/// <summary>
		/// Leaves the selection alone while a dialog is visible or when the selected object has no
		/// MenuButton.
		/// </summary>
		public void HideSelectedMenuButton()
		{
			if (EventSystem.current.currentSelectedGameObject && !dialogVisible &&
			    EventSystem.current.currentSelectedGameObject.GetComponent<MenuButton>())
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		/// <summary>
		/// Blocked during dialogs and mission briefings; otherwise requests the pause panel,
		/// passing the pressing player's descriptive name.
		/// </summary>
		private void OnRacePausePressed(InputActionEventData data)
		{
			if (dialogVisible || MissionBriefingPanel.IsVisible)
			{
				return;
			}

			Msg.Trigger("msg.on_show_pause_panel", data.player.descriptiveName);
		}

		/// <summary>
		/// Makes sure something is selected, hides the cursor, records whether the input came from
		/// a joystick, and locks the cursor in that case.
		/// </summary>
		private void OnInputUpdate(InputActionEventData data)
		{
			if (dialogVisible || !hasFocus)
			{
				return;
			}

			if (!EventSystem.current.currentSelectedGameObject
			    || !EventSystem.current.currentSelectedGameObject.activeInHierarchy
			    || !EventSystem.current.currentSelectedGameObject.activeSelf)
			{
				SelectSomething();
			}

			Cursor.visible = false;
			ConfigurationState.LastUsedMenuInputIsJoystick = data.IsCurrentInputSource(ControllerType.Joystick);
			if (ConfigurationState.LastUsedMenuInputIsJoystick)
			{
				Cursor.lockState = CursorLockMode.Locked;
			}

			backButtonName = data.player.controllers.maps.GetFirstElementMapWithAction(16, true)
				.elementIdentifierName;

			// Action 16 acts as back: it plays the cancel sound and broadcasts msg.on_menu_back.
			if (data.actionId == 16)
			{
				MenuSounds.PlayUICancel();
				Msg.Trigger("msg.on_menu_back");
			}
		}

		/// <summary>
		/// Picks a selection by priority. Nothing happens while the tutorial is visible. In editor
		/// mode the last L2 menu button wins. Next comes the current SwitchableMenu: with
		/// SkipAutoSelect it chooses its own object, otherwise FirstToSelect is used if it and the
		/// menu are active and interactable. Failing that, the first usable MenuObject under that
		/// menu is taken, or the first in the whole scene when there is no current menu.
		/// </summary>
		public static void SelectSomething()
		{
			if (TutorialPanel.IsVisible)
			{
				return;
			}

			// Special case for track editor, since we don't use panels there

			if (GameRuntime.GetBool(Const.IsEditorMode)
			    && TrackEditorL2MenuButton.LastSelected != null)
			{
				EventSystem.current.SetSelectedGameObject(TrackEditorL2MenuButton.LastSelected.gameObject);
				return;
			}

			if (SwitchableMenu.Current != null)
			{
				if (SwitchableMenu.Current.SkipAutoSelect)
				{
					var go = SwitchableMenu.Current.SelectGameObject();
					EventSystem.current.SetSelectedGameObject(go);
					return;
				}

				if (SwitchableMenu.Current.FirstToSelect)
				{
					if (SwitchableMenu.Current.FirstToSelect.Interactable
					    && SwitchableMenu.Current.gameObject.activeInHierarchy
					    && SwitchableMenu.Current.FirstToSelect.gameObject.activeInHierarchy)
					{
						EventSystem.current.SetSelectedGameObject(SwitchableMenu.Current.FirstToSelect.gameObject);
					}
					else
					{
						SelectFirstActiveMenuButton(SwitchableMenu.Current);
					}
				}
				else
				{
					SelectFirstActiveMenuButton(SwitchableMenu.Current);
				}
			}
			else
			{
				SelectFirstActiveMenuButton();
			}
		}

		/// <summary>
		/// With a root, only MenuObjects under an active root are searched, in child order; an
		/// inactive root selects nothing. Without a root, the first match in FindObjectsOfType's
		/// array is taken, and Unity does not guarantee that order.
		/// </summary>
		private static void SelectFirstActiveMenuButton(SwitchableMenu root = null)
		{
			if (root)
			{
				if (root.gameObject.activeInHierarchy)
				{
					var firstOrDefault =
						root.GetComponentsInChildren<MenuObject>().FirstOrDefault(b =>
							b.Interactable && b.gameObject.activeInHierarchy);
					if (firstOrDefault)
					{
						firstOrDefault.Select();
					}
				}
			}
			else
			{
				var all = FindObjectsOfType<MenuObject>();
				var admo = all.FirstOrDefault(b => b.Interactable && b.gameObject.activeInHierarchy);
				if (admo)
				{
					admo.Select();
				}
			}
		}

		/// <summary>
		/// Unknown category names are ignored.
		/// </summary>
		private void OnActivateCategory(string name)
		{
			switch (name)
			{
				case "Menu":
					menuActive = true;
					break;
				case "Race":
					raceActive = true;
					break;
				case "Editor":
					editorActive = true;
					break;
				case "Pedestrian":
					pedestrianActive = true;
					break;
				case "Photo":
					photoActive = true;
					break;
			}
		}

		private void OnDeactivateCategory(string name)
		{
			switch (name)
			{
				case "Menu":
					menuActive = false;
					break;
				case "Race":
					raceActive = false;
					break;
				case "Editor":
					editorActive = false;
					break;
				case "Pedestrian":
					pedestrianActive = false;
					break;
				case "Photo":
					photoActive = false;
					break;
			}
		}

		private void OnShowDialog()
		{
			dialogVisible = true;
		}

		private void OnHideDialog()
		{
			dialogVisible = false;
		}

		/// <summary>
		/// Unity calls this when the window gains or loses focus.
		/// </summary>
		private void OnApplicationFocus(bool hasFocus)
		{
			this.hasFocus = hasFocus;
		}

		/// <summary>
		/// Disables the Rewired system player and each of its maps, so none of its bindings produce
		/// input.
		/// </summary>
		private void SetupRewired()
		{
			ReInput.players.SystemPlayer.isPlaying = false;
			foreach (var map in ReInput.players.SystemPlayer.controllers.maps.GetAllMaps())
			{
				map.enabled = false;
			}
		}

		private void OnEnable()
		{
			Msg.Subscribe("msg.on_input_activate_cat", OnActivateCategory);
			Msg.Subscribe("msg.on_input_deactivate_cat", OnDeactivateCategory);
			Msg.Subscribe("msg.on_input_mapper_visible", OnShowDialog);
			Msg.Subscribe("msg.on_input_mapper_hidden", OnHideDialog);

			Msg.Subscribe("msg.on_dialog_visible", OnShowDialog);
			Msg.Subscribe("msg.on_dialog_hidden", OnHideDialog);
		}

		private void OnDisable()
		{
			if (isSubscribedToPlayerEvents)
			{
				isSubscribedToPlayerEvents = false;
				// When ReInput is no longer ready, no delegates are removed and only the flag is
				// cleared.
				var players = ReInput.isReady ? ReInput.players.Players : null;
				if (players != null)
				{
					foreach (var p in players)
					{
						if (p.isPlaying)
						{
							p.RemoveInputEventDelegate(OnInputUpdate, UpdateLoopType.Update,
								InputActionEventType.ButtonJustPressed, (int) Actions.UIUp);
							p.RemoveInputEventDelegate(OnInputUpdate, UpdateLoopType.Update,
								InputActionEventType.ButtonJustPressed, (int) Actions.UILeft);
							p.RemoveInputEventDelegate(OnInputUpdate, UpdateLoopType.Update,
								InputActionEventType.ButtonDown, (int) Actions.UIRight);
							p.RemoveInputEventDelegate(OnInputUpdate, UpdateLoopType.Update,
								InputActionEventType.ButtonDown, 16);
							p.RemoveInputEventDelegate(OnRacePausePressed, UpdateLoopType.Update,
								InputActionEventType.ButtonDown, 3);
							p.RemoveInputEventDelegate(OnRacePausePressed, UpdateLoopType.Update,
								InputActionEventType.ButtonDown, 26);
						}
					}
				}
			}

			Msg.Unsubscribe("msg.on_input_activate_cat", OnActivateCategory);
			Msg.Unsubscribe("msg.on_input_deactivate_cat", OnDeactivateCategory);
			Msg.Unsubscribe("msg.on_input_mapper_visible", OnShowDialog);
			Msg.Unsubscribe("msg.on_input_mapper_hidden", OnHideDialog);
			Msg.Unsubscribe("msg.on_dialog_visible", OnShowDialog);
			Msg.Unsubscribe("msg.on_dialog_hidden", OnHideDialog);
		}
	}
}
