/*
 * Toggle buttons for editor tools. A click or shortcut key flips the state and, when turning on,
 * asks every other enabled button to turn off through a shared untoggle message. It then switches
 * the collider set and broadcasts the button's own Message with the new state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TrackEditorToggleButton : MonoBehaviour
{
	public static Dictionary<string, TrackEditorToggleButton> AllByName = new Dictionary<string, TrackEditorToggleButton>();

	public string Message;
	public string SwitchCollider;
	public string Shortcut;

	private KeyCode ShortcutKeyCode;
	private Button button;
	private bool isEnabled;
	private bool isDestroyed;
	public Image Icon;

	void Awake()
	{
		this.button = GetComponent<Button>();
		this.button.onClick.AddListener(OnPointerClick);
	}

	public void InvokeClick()
	{
		if (isDestroyed == true)
		{
			return;
		}
		OnPointerClick();
	}

	/// <summary>
	/// Must be called once Message and Shortcut are set. The first button per Message stays
	/// registered while it exists (a button of an earlier editor visit is replaced); later ones with
	/// the same name are ignored.
	/// </summary>
	public void Initialize()
	{
		if (AllByName.ContainsKey(Message) == false || AllByName[Message] == null)
		{
			AllByName[Message] = this;
		}
		
		if (string.IsNullOrWhiteSpace(this.Shortcut) == false)
		{
			// Enum.Parse throws if Shortcut is not a KeyCode name.
			this.ShortcutKeyCode = (KeyCode)System.Enum.Parse(typeof(KeyCode), this.Shortcut);
		}
	}

	public void OnPointerClick()
	{
		try
		{
			if (GenerateTrack.IsGeneratingOrLoading == true)
			{
				return;
			}

			// The state flips before the activeSelf check, so a click on an inactive button
			// changes isEnabled without sending any message.
			isEnabled = !isEnabled;

			if (gameObject.activeSelf == false)
			{
				return;
			}

			Debug.LogWarningFormat("Switched {2} is enabled from {0} to {1}", !isEnabled, isEnabled, Message);

			GameInput.UINavigationCrutch.SelectIfNotSelected(gameObject, false);

			if (isEnabled)
			{
				// Passes itself as the triggerer so that Untoggle skips this button.
				Msg.Trigger(Msg.ED_UNTOGGLE_OTHERS, gameObject);
				Msg.Trigger(Msg.ED_COLLIDER_SWITCH, SwitchCollider);
			}
			else
			{
				Msg.Trigger(Msg.ED_COLLIDER_SWITCH, "");
				Msg.Trigger(Msg.ED_NO_ACTION);
			}
			
			Msg.Trigger(Message, isEnabled);
		}
		catch (System.Exception ex)
		{
			// Errors from the click or its listeners are logged and swallowed here.
			Debug.LogErrorFormat("Recovered: Exception in TrackEditorToggleButton.OnPointerClick: {0}", ex.Message);
			Debug.LogException(ex);
		}
	}

	private void Untoggle(GameObject triggerer)
	{
		// Other buttons only report false on their own Message; the collider and no-action
		// messages come from the clicked button alone.
		if (triggerer != gameObject && isEnabled)
		{
			isEnabled = false;
			Msg.Trigger(Message, false);
		}
	}

	private void Update()
	{
		if(Input.GetKeyDown(ShortcutKeyCode))
		{
			InvokeClick();
		}
	}

	private void OnDestroy()
	{
		isDestroyed = true;
	}

	private void OnEnable()
	{
		Msg.Subscribe(Msg.ED_UNTOGGLE_OTHERS, Untoggle);
	}

	private void OnDisable()
	{
		Msg.Unsubscribe(Msg.ED_UNTOGGLE_OTHERS, Untoggle);
	}
}
