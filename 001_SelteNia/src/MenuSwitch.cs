/*
 * Controls which SwitchableMenu is visible. Switch requests arrive as messages and are queued, and
 * Update handles at most one per frame. Each switch turns the named menu on, turns the previously
 * current one off and records the name on a static back-navigation stack. Back pops that stack to
 * the previous entry, reload shows the top entry again, and the static SwitchToMenu lets a newly
 * loaded scene open on a chosen menu instead of FirstMenu. Menus are collected once in Awake, so
 * menus created later are never found.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class MenuSwitch : MonoBehaviour
{
	public string FirstMenu = "Main Menu";
	public bool SwitchOnStart = true;
	/// <summary>
	/// Because this is static, the history is shared by every MenuSwitch and survives the scene
	/// that built it.
	/// </summary>
	public static Stack<string> MenuStack = new Stack<string>();
	
	private SwitchableMenu[] Menus;
	private string currentMenu;
	private Queue<string> toSwitchQueue = new Queue<string>();

	public static string SwitchToMenu;
	private float loadTime;

	public static string PopMenu() => MenuStack.Pop();

#region Unity events
	private void Awake() => Menus = FindObjectsOfType<SwitchableMenu>();

	private void Start()
	{
		// Current is static and may still point at a menu from an earlier scene, so it is cleared
		// before every found menu is switched off.
		SwitchableMenu.Current = null;
		foreach (var menu in Menus)
			menu.SwitchOff(false);

		if (!SwitchOnStart)
			return;

		if (Menus.Length > 0)
		{
			string firstOne = FirstMenu;
			// A pending SwitchToMenu takes precedence over FirstMenu and is cleared, so it applies
			// to one Start only.
			if (!string.IsNullOrEmpty(SwitchToMenu))
			{
				firstOne = SwitchToMenu;
				SwitchToMenu = null;
			}

			// Sent as a message rather than a direct call, so it is queued and handled in Update
			// like any other request.
			if (!string.IsNullOrWhiteSpace(firstOne))
				Msg.Trigger("msg.on_switch_menu", firstOne);
		}
		else
			Debug.LogWarning("No menus found!");
	}

	private void Update()
	{
		// One queued request is handled per frame; for example, three requests sent in one frame
		// take three frames to apply.
		if (toSwitchQueue.Count > 0)
		{
			string menuToSwitch = toSwitchQueue.Dequeue();

			OnSwitchMenu(menuToSwitch);

			loadTime = 0;
		}
	}

	private void OnEnqueueSwitchMenu(string menuName)
	{
		toSwitchQueue.Enqueue(menuName);
	}

	private void OnSwitchMenu(string menuName)
	{
		// The target's IsStacking flag is looked up first because it decides, in the second loop,
		// how the outgoing menu is switched off.
		bool isTargetedMenuStacking = false;
		bool menuFound = false;
		for (int i = 0; i < Menus.Length; ++i)
		{
			SwitchableMenu menu = Menus[i];
			if (menu.MenuName == menuName)
			{
				isTargetedMenuStacking = menu.IsStacking;
				menuFound = true;
				break;
			}
		}

		// An unknown name logs the available names and pauses the editor, but execution continues:
		// no menu is switched on, the current one is still switched off, and currentMenu takes the
		// unknown name.
		if (!menuFound)
		{
			Debug.LogErrorFormat("Cannot find menu to switch to: {0}. Available: {1}", menuName, string.Join(", ", Menus.Select(m => m.MenuName)), gameObject);
			Debug.Break();
		}

		// The outgoing menu restores the objects it hid before the incoming menu hides its own, so
		// an object listed by both ends up hidden.
		SwitchableMenu.Current?.UnhideWhatIsNeeded();

		for (int i = 0; i < Menus.Length; ++i)
		{
			SwitchableMenu menu = Menus[i];
			if (menu.MenuName == menuName)
			{
				menu.HideWhatIsNeeded();
				menu.SwitchOn();
				Msg.Trigger("msg.on_menu_changing");

				// A menu that disables back navigation starts a fresh history containing only
				// itself.
				if (menu.DisableBackNavigation)
					MenuStack.Clear();

				// Pushing only when the top differs means switching again to the menu already on
				// top leaves the stack unchanged.
				if (MenuStack.Count == 0 || MenuStack.Peek() != menuName)
					MenuStack.Push(menuName);
			}
			else if (currentMenu == menu.MenuName)
				menu.SwitchOff(isTargetedMenuStacking);
		}

		currentMenu = menuName;
	}

	private void OnBack()
	{
		// Back is ignored while the paint-job view is visible, and a dialog with a visible cancel
		// button consumes it by clicking cancel.
		if (PaintJobChoiceView.IsVisible)
			return;

		if (DialogInput.Instance.IsVisible && DialogInput.Instance.BtnCancel.gameObject.activeSelf)
		{
			DialogInput.Instance.BtnCancel.onClick.Invoke();
			return;
		}

		if (SwitchableMenu.Current != null && SwitchableMenu.Current.DisableBackNavigation)
			return;

		// The first pop removes the current menu and the second takes the previous one, which
		// OnSwitchMenu pushes back. For example, the stack Main, Options, Audio (Audio on top)
		// switches to Options and becomes Main, Options. If only the current entry was left, the
		// switch falls back to FirstMenu.
		string toSwitchTo = FirstMenu;
		if (MenuStack.Count > 0)
			MenuStack.Pop();

		if (MenuStack.Count > 0)
			toSwitchTo = MenuStack.Pop();

		if (!string.IsNullOrWhiteSpace(toSwitchTo))
			Msg.Trigger("msg.on_switch_menu", toSwitchTo);
	}

	private void OnReload()
	{
		string toSwitchTo;
		// Peek keeps the top entry, and OnSwitchMenu does not push it twice. With an empty stack,
		// the fallback is the literal "Main Menu" name, not FirstMenu.
		if (MenuStack.Count > 0)
			toSwitchTo = MenuStack.Peek();
		else
			toSwitchTo = "Main Menu";

		Msg.Trigger("msg.on_switch_menu", toSwitchTo);
	}

	private void OnLockMenuControls(bool doLock)
	{
		SwitchableMenu.Current?.LockControls(doLock);
	}
#endregion

#region States
	private void OnEnable()
	{
		Msg.Subscribe("msg.on_switch_menu", OnEnqueueSwitchMenu);
		Msg.SubscribeBool("msg.on_lock_menu_controls", OnLockMenuControls);
		Msg.Subscribe("msg.on_menu_back", OnBack);
		Msg.Subscribe("msg.on_menu_reload", OnReload);
	}

	private void OnDisable()
	{
		CancelInvoke();
		StopAllCoroutines();
		Msg.Unsubscribe("msg.on_switch_menu", OnEnqueueSwitchMenu);
		Msg.UnsubscribeBool("msg.on_lock_menu_controls", OnLockMenuControls);
		Msg.Unsubscribe("msg.on_menu_back", OnBack);
		Msg.Unsubscribe("msg.on_menu_reload", OnReload);
	}
#endregion
}
