/*
 * Base for menu behaviours that attach to a SwitchableMenu on the same object or, failing that, on
 * a parent, and receive its switch-in and switch-out callbacks through virtual hooks. Subclasses
 * must call SubscribeMenuEvents before using MenuName or IsSwitchedIn, since both read the field
 * that call sets; UnsubscribeMenuEvents clears the callbacks again.
 */
using UnityEngine;

public abstract class BaseMenu : MonoBehaviour
{
#region Fields
	protected SwitchableMenu SwitchableMenu;
#endregion

#region Properties
	protected string MenuName => SwitchableMenu.MenuName;
	/// <summary>
	/// True only when the static current menu has the same name as this one, so two menus sharing a
	/// name both count as switched in.
	/// </summary>
	protected bool IsSwitchedIn => SwitchableMenu.Current != null && SwitchableMenu.Current.MenuName == MenuName;
#endregion

#region Public methods
	public void SwitchToMenu(string menuName) => Msg.Trigger("msg.on_switch_menu", menuName);
	public void SwitchToScene(string sceneName) => Msg.Trigger("msg.on_switch_scene", sceneName);
#endregion

#region Event methods
	protected virtual void OnSwitchedIn()
	{ }

	protected virtual void OnSwitchedOut()
	{ }
#endregion

#region Helpers
	protected void SubscribeMenuEvents()
	{
		SwitchableMenu = GetComponent<SwitchableMenu>();

		// Hack
		if (SwitchableMenu == null)
			SwitchableMenu = GetComponentInParent<SwitchableMenu>();

		if (SwitchableMenu != null)
		{
			SwitchableMenu.OnSwitchedIn(OnSwitchedIn);
			SwitchableMenu.OnSwitchedOut(OnSwitchedOut);
		}
		else
			Debug.LogWarningFormat(gameObject, "SwitchableMenu component missing on {0}", name);
	}

	protected void UnsubscribeMenuEvents()
	{
		if (SwitchableMenu != null)
		{
			// Passing null replaces the single stored callback on the SwitchableMenu, which
			// detaches this menu's hooks.
			SwitchableMenu.OnSwitchedIn(null);
			SwitchableMenu.OnSwitchedOut(null);
		}
	}
#endregion
}
